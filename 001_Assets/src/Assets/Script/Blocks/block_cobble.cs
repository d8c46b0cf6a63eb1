/*
 * Defines grey cobblestone as a buildable flooring block with durability 15 and low flammability.
 * Its drop and its construction cost both use resource index 2 with a count of 4, and its stone
 * texture group is built once on first request and reused.
 */
using Timber_and_Stone.Utility;
using Timber_and_Stone.Texture;
using System.Collections.Generic;

namespace Timber_and_Stone.Blocks {
	public class BlockCobble1 : ATransitionSolidBlock {

		public BlockCobble1( ushort id ) : base( id ) { }
		public override bool isBuildable() { return true; }
		public override string getName() { return "Cobblestone Grey"; }
		public override eConstructionType getConstructionType() { return eConstructionType.FLOORING; }
		public override float getDurability() { return 15; }
		public override KeyValuePair<int, uint>[] getDrops() { return new KeyValuePair<int, uint>[1] { new KeyValuePair<int, uint>( 2, 4 ) }; }
		/// <summary>
		/// The cost dictionary is built on the first call and cached in the inherited field, so
		/// later calls return that same instance.
		/// </summary>
		public override Dictionary<Resource, ushort> getConstructingResource() {
			if ( constructionResources == null ) {
				constructionResources = new Dictionary<Resource, ushort>();
				constructionResources.Add( AManager<ResourceManager>.getInstance().resources[2], 4 );
			}
			return constructionResources;
		}

		public override float getFlamability() { return 0.1f; }
		private ATextureGroup tex;
		public override ATextureGroup getTextures() {
			if ( tex == null )
				tex = new TextureGroupStone( "vanilla/cobble-grey/", "cobble" );
			return tex;
		}

	}
	
}
