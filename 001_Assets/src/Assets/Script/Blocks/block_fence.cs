/*
 * Defines the fence as a transparent, walkable utility block drawn by a prefab rather than by mesh
 * triangles. renderBlock creates the fence object once, links it to the block as metadata and sets
 * its rotation. getPreviewBlocks lays out a ring of fences for the build preview.
 */
using UnityEngine;
using System.Collections.Generic;
using Timber_and_Stone.API;

namespace Timber_and_Stone.Blocks {
	public class BlockFence : BlockProperties {
		public BlockFence( ushort id ) : base( id ) { }
		public override bool isTransparent() { return true; }
		public override bool isBuildable() { return true; }
		public override eConstructionType getConstructionType() { return eConstructionType.UTILITY; }
		public override BlockRenderCords renderBlock( IBlock block, ref Transform model ) {
			if ( model == null ) {
				model = ( GameObject.Instantiate( AManager<AssetManager>.getInstance().fence, Vector3.zero, Quaternion.identity ) as Transform );
			}
			// The component is re-linked and stored as metadata on every call, so a reused model
			// points at the current block before its rotation is set.
			Fence blockFence = model.GetComponent<Fence>();
			blockFence.block = block;
			block.setMeta( blockFence, true );

			blockFence.SetProperRotation();

			return null;
		}
		public override bool canUnitWalkOn() { return true; }
		public override string getName() { return "Fence"; }
		public override KeyValuePair<int, uint>[] getDrops() { return new KeyValuePair<int, uint>[1] { new KeyValuePair<int, uint>( 3, 2 ) }; }
		public override Dictionary<Resource, ushort> getConstructingResource() {
			if ( constructionResources == null ) {
				constructionResources = new Dictionary<Resource, ushort>();
				constructionResources.Add( AManager<ResourceManager>.getInstance().resources[3], 2 );
			}
			return constructionResources;
		}
		public override void getPreviewBlocks( int variationIndex, out BlockProperties[,,] blocks, out IBlockData[,,][] datas ) {
			datas =
				null;
			// A 3×2×3 layout: grass on the bottom layer and fences on top, with the centre cleared
			// to air so eight fences surround an empty tile. No block data is supplied.
			blocks =
				new BlockProperties[3, 2, 3];
			for ( int x = 0; x < 3; x++ ) {
				for ( int z = 0; z < 3; z++ ) {
					blocks[x, 0, z] = BlockProperties.BlockGrass;
					blocks[x, 1, z] = this;
				}
			}
			blocks[1, 1, 1] = BlockProperties.BlockAir;
		}
		public override float getDurability() { return 10; }
		public override float getFlamability() { return 0.7f; }
	}
}
