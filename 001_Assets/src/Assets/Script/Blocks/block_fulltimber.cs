/*
 * Defines full timber as a buildable wall block, fully flammable at 1, whose drop and construction
 * cost both use resource index 40 with a count of 2. It is drawn with a brick-style texture group
 * that is created on first use and cached.
 */
using System.Collections.Generic;
using Timber_and_Stone.Texture;

namespace Timber_and_Stone.Blocks {
	public class BlockFullTimber : ATransitionSolidBlock {

		public BlockFullTimber( ushort id ) : base( id ) { }
		public override bool isBuildable() { return true; }
		public override string getName() { return "Full Timber"; }
		public override eConstructionType getConstructionType() { return eConstructionType.WALLS; }
		public override float getDurability() { return 15; }
		/// <summary>
		/// Key 40 and value 2 match the resources[40] entry of 2 in getConstructingResource.
		/// </summary>
		public override KeyValuePair<int, uint>[] getDrops() { return new KeyValuePair<int, uint>[1] { new KeyValuePair<int, uint>( 40, 2 ) }; }
		public override Dictionary<Resource, ushort> getConstructingResource() {
			if ( constructionResources == null ) {
				constructionResources = new Dictionary<Resource, ushort>();
				constructionResources.Add( AManager<ResourceManager>.getInstance().resources[40], 2 );
			}
			return constructionResources;
		}

		public override float getFlamability() { return 1; }
		private ATextureGroup tex;
		public override ATextureGroup getTextures() {
			if ( tex == null )
				tex = new TextureGroupBrick( "vanilla/wall-fulltimber", "fulltimber" ) { name = "vanilla/wall-fulltimber" };
			return tex;
		}

	}
}
