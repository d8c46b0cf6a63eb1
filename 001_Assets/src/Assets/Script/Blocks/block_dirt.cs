/*
 * Defines plain dirt as a buildable terrain block whose drop and construction cost both use
 * resource index 1 with a count of 4, the same as charred dirt and grass.
 */
using Timber_and_Stone.Texture;
using System.Collections.Generic;

namespace Timber_and_Stone.Blocks {
	public class BlockDirt0 : ATransitionSolidBlock {

		public BlockDirt0( ushort id ) : base( id ) { }
		public override string getName() { return "Dirt"; }
		public override bool isBuildable() { return true; }
		public override eConstructionType getConstructionType() { return eConstructionType.TERRAIN; }
		public override KeyValuePair<int, uint>[] getDrops() { return new KeyValuePair<int, uint>[1] { new KeyValuePair<int, uint>( 1, 4 ) }; }
		public override Dictionary<Resource, ushort> getConstructingResource() {
			if ( constructionResources == null ) {
				constructionResources = new Dictionary<Resource, ushort>();
				constructionResources.Add( AManager<ResourceManager>.getInstance().resources[1], 4 );
			}
			return constructionResources;
		}

		//	FIELDS AND PROPERTIES
		private ATextureGroup tex;
		public override ATextureGroup getTextures() {
			if ( tex == null )
				tex = new TextureGroupTransitionBasic( "vanilla/dirt", "dirt" ) { name = "vanilla/dirt", priority = 90 };
			return tex;
		}
	}

}
