/*
 * Defines farm land that draws the ground through the base transition renderer and then, once the
 * block's farm metadata reports enough growth, adds a crossed pair of crop quads on top. The crop
 * texture group is built from the dir and name given to the constructor. The crop's offset and
 * turn come from a hash of the block coordinate, so each tile looks different but stays the same
 * across redraws. Display names follow the block ID as in the older farm block, and the ground
 * uses the same nine-set mud texture group.
 */
using UnityEngine;
using Timber_and_Stone.Texture;
using Timber_and_Stone.Utility;

namespace Timber_and_Stone.Blocks {
	public class BlockFarmNew : ATransitionSolidBlock {

		private ATextureGroup tex;
		/// <summary>
		/// Crop texture group, created on the first render that needs a crop and then reused.
		/// </summary>
		private TextureGroupCrop crop;
		private string dir, name;

		/// <summary>
		/// dir and name are kept for building the crop texture group later in renderBlock.
		/// </summary>
		public BlockFarmNew( ushort id, string dir, string name ) : base( id ) {
			this.dir = dir;
			this.name = name;
		}

		public override BlockRenderCords renderBlock( Timber_and_Stone.API.IBlock block, ref Transform model ) {
			//quickly generate the normal dirt things
			BlockRenderCords cords = base.renderBlock( block, ref model );
			//crops
			BlockData.BlockDataFarm data = block.getMeta<BlockData.BlockDataFarm>();
			// Growth stage: below 0.3 gives -1 (no crop drawn), below 0.6 gives stage 0, below 1.5
			// gives stage 1, otherwise stage 2. For example, 0.45 gives 0 and 1.5 gives 2. Missing
			// farm metadata also leaves -1.
			int growth = -1;
			if ( data != null ) {
				if ( data.growth < 0.3f ) { growth = -1; } else if ( data.growth < 0.6f ) { growth = 0; } else if ( data.growth < 1.5f ) {
					growth = 1;
				} else { growth = 2; }
			}
			if ( growth >= 0 ) {
				if ( crop == null ) {
					crop = new TextureGroupCrop( dir, name );
				}
				// The coordinate hash is split into bytes: b1 and b2 shift the crop within the
				// tile, and b3 sets its turn.
				uint hash = ( uint ) ATextureGroup.TextureHash( block.coordinate );
				byte b1 = ( byte ) hash;
				byte b2 = ( byte ) (hash >> 8);
				byte b3 = ( byte ) (hash >> 16);
				byte b4 = ( byte ) (hash >> 24);
				STVector crpT = crop.GetTexture( block, growth );
				// The crop texture is split into two halves of equal width, one for each crossed
				// quad; height runs from the top-left to the bottom-left corner.
				float width = ( crpT.TR.x - crpT.TL.x ) / 2, height = crpT.BL.y - crpT.TL.y;
				Rectangle crpT1 = new Rectangle( crpT.TL.x, crpT.TL.y, width, height );
				Rectangle crpT2 = new Rectangle( crpT.TL.x + width, crpT.TL.y, width, height );
				// Offsets run from 0.6 to 0.9 on x and 0.1 to 0.4 on z (b1 = 255 gives 0.6 + 0.3),
				// and the crop is raised by 1. b3 × 1.40625 gives 256 steps from 0 to about 358.6
				// degrees, covering a full turn. The y scale of 2 doubles the quad height.
				Matrix4x4 trans = Matrix4x4.TRS( new Vector3( 0.6f + b1 / 850f, 1, 0.1f + b2 / 850f ), Quaternion.Euler( new Vector3( 0, b3 * 1.40625f, 0 ) ),
				                                 new Vector3( 1f, 2f, 1f ) );
				// Points 0–3 form a 2×2 quad in the x–y plane at z = 0 using the left texture
				// half. Points 4–7 form one in the z–y plane at x = 0 using the right half, so the
				// two quads cross at the origin.
				BlockRenderCords.Vertex[] points = new BlockRenderCords.Vertex[8];
				points[0] = new BlockRenderCords.Vertex() {
					position = new Vector3( -1f, 0f, 0f ), normal = Vector3.up, color = new Color( 1, 1, 1, 1 ),
					uv0 = ( Vector3 ) new Vector2( crpT1.xMin, crpT1.yMin )
				};
				points[1] = new BlockRenderCords.Vertex() {
					position = new Vector3( -1f, 2f, 0f ), normal = Vector3.up, tangent = new Vector4( 0.7f, 0, 0.7f, -1 ), color = new Color( 1, 1,
					                                                                                                                     1, 1 ),
					uv0 = ( Vector3 ) new Vector2( crpT1.xMin, crpT1.yMax )
				};
				points[2] = new BlockRenderCords.Vertex() {
					position = new Vector3( 1f, 0, 0 ), normal = Vector3.up, color = new Color( 1, 1, 1, 1 ), uv0 = ( Vector3 ) new Vector2( crpT1.xMax,
					                                                                                                                        crpT1.yMin )
				};
				points[3] = new BlockRenderCords.Vertex() {
					position = new Vector3( 1f, 2, 0.0f ), normal = Vector3.up, color = new Color( 1, 1, 1, 1 ), uv0 = ( Vector3 ) new Vector2(
					                                                                                                                              crpT1.xMax, crpT1.yMax )
				};
				points[4] = new BlockRenderCords.Vertex() {
					position = new Vector3( 0f, 0, -1 ), normal = Vector3.up, color = new Color( 1, 1, 1, 1 ), uv0 = ( Vector3 ) new Vector2( crpT2.xMin,
					                                                                                                                        crpT2.yMin )
				};
				points[5] = new BlockRenderCords.Vertex() {
					position = new Vector3( 0f, 2, -1 ), normal = Vector3.up, tangent = new Vector4( 0.7f, 0, 0.7f, -1 ), color = new Color( 1, 1,
					                                                                                                                      1, 1 ),
					uv0 = ( Vector3 ) new Vector2( crpT2.xMin, crpT2.yMax )
				};
				points[6] = new BlockRenderCords.Vertex() {
					position = new Vector3( 0f, 0, 1 ), normal = Vector3.up, color = new Color( 1, 1, 1, 1 ), uv0 = ( Vector3 ) new Vector2( crpT2.xMax,
					                                                                                                                        crpT2.yMin )
				};
				points[7] = new BlockRenderCords.Vertex() {
					position = new Vector3( 0f, 2, 1 ), normal = Vector3.up, color = new Color( 1, 1, 1, 1 ), uv0 = ( Vector3 ) new Vector2( crpT2.xMax,
					                                                                                                                         crpT2.yMax )
				};
				// Only positions are transformed; normals stay straight up and tangents keep the
				// values set above.
				for ( int v = 0; v < 8; v++ ) {
					points[v].position = trans.MultiplyPoint3x4( points[v].position );
				}
				// Each quad is two triangles on shader 2, the same shader index the grass weeds
				// use.
				cords.triangles.Add( new BlockRenderCords.Triangle() {
					shader = 2, v0 = points[0], v1 = points[1], v2 = points[3]
				} );
				cords.triangles.Add( new BlockRenderCords.Triangle() {
					shader = 2, v0 = points[0], v1 = points[3], v2 = points[2]
				} );
				cords.triangles.Add( new BlockRenderCords.Triangle() {
					shader = 2, v0 = points[4], v1 = points[5], v2 = points[7]
				} );
				cords.triangles.Add( new BlockRenderCords.Triangle() {
					shader = 2, v0 = points[4], v1 = points[7], v2 = points[6]
				} );
			}
			return cords;
		}

		/// <summary>
		/// IDs 41 to 56 pair up under one crop name; 40 is seeded land and other IDs give an empty
		/// string.
		/// </summary>
		public override string getName() {
			switch ( this.getID() ) {
				case 40:
					return "Seeded Land";
				case 41:
					return "Wheat Crop";
				case 42:
					return "Wheat Crop";
				case 43:
					return "Potato Crop";
				case 44:
					return "Potato Crop";
				case 45:
					return "Turnip Crop";
				case 46:
					return "Turnip Crop";
				case 47:
					return "Pumpkin Crop";
				case 48:
					return "Pumpkin Crop";
				case 49:
					return "Flax Crop";
				case 50:
					return "Flax Crop";
				case 51:
					return "Carrot Crop";
				case 52:
					return "Carrot Crop";
				case 53:
					return "Corn Crop";
				case 54:
					return "Corn Crop";
				case 55:
					return "Cotton Crop";
				case 56:
					return "Cotton Crop";
				default:
					return string.Empty;
			}
		}

		public override float getFlamability() { return 0.6f; }

		/// <summary>
		/// Same nine sets of four mud textures as the older farm block, named farm with priority
		/// 92.5, built once per instance.
		/// </summary>
		public override ATextureGroup getTextures() {
			if ( tex == null ) {
				tex = new TextureGroupTest(
					new string[] {
					"vanilla/farm-mud/farm0", "vanilla/farm-mud/farm1", "vanilla/farm-mud/farm2", "vanilla/farm-mud/farm3"
				},
					new string[] {
					"vanilla/farm-mud/farmA0", "vanilla/farm-mud/farmA1", "vanilla/farm-mud/farmA2", "vanilla/farm-mud/farmA3"
				},
					new string[] {
					"vanilla/farm-mud/farmB0", "vanilla/farm-mud/farmB1", "vanilla/farm-mud/farmB2", "vanilla/farm-mud/farmB3"
				},
					new string[] {
					"vanilla/farm-mud/farmC0", "vanilla/farm-mud/farmC1", "vanilla/farm-mud/farmC2", "vanilla/farm-mud/farmC3"
				},
					new string[] {
					"vanilla/farm-mud/farmD0", "vanilla/farm-mud/farmD1", "vanilla/farm-mud/farmD2", "vanilla/farm-mud/farmD3"
				},
					new string[] {
					"vanilla/farm-mud/farmE0", "vanilla/farm-mud/farmE1", "vanilla/farm-mud/farmE2", "vanilla/farm-mud/farmE3"
				},
					new string[] {
					"vanilla/farm-mud/farmF0", "vanilla/farm-mud/farmF1", "vanilla/farm-mud/farmF2", "vanilla/farm-mud/farmF3"
				},
					new string[] {
					"vanilla/farm-mud/farmG0", "vanilla/farm-mud/farmG1", "vanilla/farm-mud/farmG2", "vanilla/farm-mud/farmG3"
				},
					new string[] {
					"vanilla/farm-mud/farmH0", "vanilla/farm-mud/farmH1", "vanilla/farm-mud/farmH2", "vanilla/farm-mud/farmH3"
				}
					) {
					name = "farm", priority = 92.5f
				};
			}
			return tex;
		}

	}
}
