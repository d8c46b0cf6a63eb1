/*
 * Defines charred dirt, a solid block that can't be built but drops and costs the same resource
 * index and count as dirt. Its transition texture group is created once per instance on the first
 * getTextures call.
 */
using Timber_and_Stone.Texture;
using System.Collections.Generic;

namespace Timber_and_Stone.Blocks {
	public class BlockBurnt : ATransitionSolidBlock {

		public BlockBurnt( ushort id ) : base( id ) { }
		public override string getName() { return "Charred Dirt"; }
		public override bool isBuildable() { return false; }
		/// <summary>
		/// Key 1 with value 4 mirrors the resources[1] entry of 4 built in getConstructingResource.
		/// </summary>
		public override KeyValuePair<int, uint>[] getDrops() { return new KeyValuePair<int, uint>[1] { new KeyValuePair<int, uint>( 1, 4 ) }; }
		public override Dictionary<Resource, ushort> getConstructingResource() {
			if ( constructionResources == null ) {
				constructionResources = new Dictionary<Resource, ushort>();
				constructionResources.Add( AManager<ResourceManager>.getInstance().resources[1], 4 );
			}
			return constructionResources;
		}

		private ATextureGroup tex;
		public override ATextureGroup getTextures() {
			if ( tex == null )
				tex = new TextureGroupTransitionBasic( "vanilla/char", "char" ) { name = "vanilla/char", priority = 95 };
			return tex;
		}

	}
}
