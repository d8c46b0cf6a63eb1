/*
 * Defines grass as buildable terrain that renders the base transition ground and, on some tiles
 * with air directly above, adds a crossed pair of weed quads. getTextures creates both the grass
 * group and the weeds group. Since weeds is assigned nowhere else, renderBlock relies on
 * getTextures having run before it reaches the weed step. Whether weeds appear, and their
 * placement and turn, all come from a hash of the block coordinate, so a tile's weeds stay the
 * same between redraws.
 */
using System.Collections.Generic;
using UnityEngine;
using Timber_and_Stone.Texture;
using Timber_and_Stone.Utility;

namespace Timber_and_Stone.Blocks {
	public class BlockGrass : ATransitionSolidBlock {

		public BlockGrass( ushort id ) : base( id ) { }
		public override KeyValuePair<int, uint>[] getDrops() { return new KeyValuePair<int, uint>[1] { new KeyValuePair<int, uint>( 1, 4 ) }; }
		public override string getName() { return "Grass"; }
		public override Dictionary<Resource, ushort> getConstructingResource() {
			if ( constructionResources == null ) {
				constructionResources = new Dictionary<Resource, ushort>();
				constructionResources.Add( AManager<ResourceManager>.getInstance().resources[1], 4 );
			}
			return constructionResources;
		}
		public override bool isBuildable() { return true; }
		public override eConstructionType getConstructionType() { return eConstructionType.TERRAIN; }
		public override float getFlamability() { return 0.55f; }

		private ATextureGroup tex;
		/// <summary>
		/// Assigned in getTextures; read by renderBlock for the weed texture.
		/// </summary>
		private ATextureGroup weeds;
		public override ATextureGroup getTextures() {
			if ( weeds == null )
				weeds = new TextureGroupWeeds( "vanilla/weeds", "weeds" );
			if ( tex == null )
				tex = new TextureGroupTransitionBasic( "vanilla/grass", "grass" ) { name = "vanilla/grass", priority = 100 };
			return tex;
		}

		public override BlockRenderCords renderBlock( Timber_and_Stone.API.IBlock block, ref Transform model ) {
			BlockRenderCords cords = base.renderBlock( block, ref model );
			// Weeds are skipped when anything other than air sits on top, so covered grass draws
			// ground only.
			if ( block.relative( 0, 1, 0 ).properties is BlockAir ) {
				uint hash = ( uint ) ATextureGroup.TextureHash( block.coordinate );
				// The top hash byte decides whether weeds appear: values 0 to 76 pass (76 / 255 ≈
				// 0.298, 77 / 255 ≈ 0.302), so about 30% of open tiles get weeds.
				if ( ( hash >> 24 ) / 255f <= 0.3f ) {
					byte b1 = ( byte ) hash;
					byte b2 = ( byte ) (hash >> 8);
					byte b3 = ( byte ) (hash >> 16);
					//generate weeds
					Timber_and_Stone.Utility.STVector wdsT = weeds.GetTexture( block, BlockFaces.PositiveY );
					// Unlike the farm crops, the whole weed texture is used on both quads.
					Rectangle wdsRect = new Rectangle( wdsT.TL.x, wdsT.TL.y, wdsT.TR.x - wdsT.TL.x, wdsT.BL.y - wdsT.TL.y );
					// b1 and b2 give offsets from 0.1 to about 0.9 (255 / 320 ≈ 0.797). b3 ×
					// 1.40625 gives a turn of up to about 358.6 degrees. The 0.5 x/z scale halves
					// the quads' width while the height stays 1.
					Matrix4x4 trans = Matrix4x4.TRS( new Vector3( 0.1f + b1 / 320f, 1, 0.1f + b2 / 320f ), Quaternion.Euler( new Vector3( 0, b3 * 1.40625f, 0 ) ),
					                                 new Vector3( 0.5f, 1f, 0.5f ) );
					// Points 0–3 span the diagonal from (-1,-1) to (1,1) in x–z and points 4–7
					// span the other diagonal, each one unit tall, so the two quads cross in an X.
					BlockRenderCords.Vertex[] points = new BlockRenderCords.Vertex[8];
					points[0] = new BlockRenderCords.Vertex() {
						position = new Vector3( -1f, 0f, -1f ), normal = Vector3.up, color = new Color( 1, 1, 1, 1 ),
						uv0 = ( Vector3 ) new Vector2( wdsRect.xMin, wdsRect.yMin )
					};
					points[1] = new BlockRenderCords.Vertex() {
						position = new Vector3( -1f, 1f, -1f ), normal = Vector3.up, tangent = new Vector4( 0.7f, 0, 0.7f, -1 ), color = new Color( 1, 1,
						                                                                                                                         1, 1 ),
						uv0 = ( Vector3 ) new Vector2( wdsRect.xMin, wdsRect.yMax )
					};
					points[2] = new BlockRenderCords.Vertex() {
						position = new Vector3( 1f, 0, 1 ), normal = Vector3.up, color = new Color( 1, 1, 1, 1 ), uv0 = ( Vector3 ) new Vector2(
						                                                                                                                          wdsRect.xMax,
						                                                                                                                          wdsRect.yMin )
					};
					points[3] = new BlockRenderCords.Vertex() {
						position = new Vector3( 1f, 1, 1 ), normal = Vector3.up, color = new Color( 1, 1, 1, 1 ), uv0 = ( Vector3 ) new Vector2( wdsRect.xMax,
						                                                                                                                        wdsRect.yMax )
					};
					points[4] = new BlockRenderCords.Vertex() {
						position = new Vector3( -1f, 0, 1 ), normal = Vector3.up, color = new Color( 1, 1, 1, 1 ), uv0 = ( Vector3 ) new Vector2( wdsRect.xMin,
						                                                                                                                          wdsRect.yMin )
					};
					points[5] = new BlockRenderCords.Vertex() {
						position = new Vector3( -1f, 1, 1 ), normal = Vector3.up, color = new Color( 1, 1, 1, 1 ), uv0 = ( Vector3 ) new Vector2( wdsRect.xMin,
						                                                                                                                          wdsRect.yMax )
					};
					points[6] = new BlockRenderCords.Vertex() {
						position = new Vector3( 1f, 0, -1 ), normal = Vector3.up, color = new Color( 1, 1, 1, 1 ), uv0 = ( Vector3 ) new Vector2(
						                                                                                                                          wdsRect.xMax,
						                                                                                                                          wdsRect.yMin )
					};
					points[7] = new BlockRenderCords.Vertex() {
						position = new Vector3( 1f, 1, -1 ), normal = Vector3.up, color = new Color( 1, 1, 1, 1 ), uv0 = ( Vector3 ) new Vector2( wdsRect.xMax,
						                                                                                                                         wdsRect.yMax )
					};
					// Only positions go through the matrix; normals and tangents keep the values
					// set above.
					for ( int v = 0; v < 8; v++ ) {
						points[v].position = trans.MultiplyPoint3x4( points[v].position );
					}
					// Two triangles per quad, drawn with shader index 2.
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
			}
			return cords;
		}
	}
}
