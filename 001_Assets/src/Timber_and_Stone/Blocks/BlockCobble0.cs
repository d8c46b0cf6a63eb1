/*
 * Brown cobblestone block built as flooring rather than walls. It costs and drops 4 of resource
 * index 2 and has lower durability than the bricks.
 */
using UnityEngine;
using Timber_and_Stone.Utility;
using Timber_and_Stone.Texture;
using Timber_and_Stone.API;

using System.Collections.Generic;

namespace Timber_and_Stone.Blocks {
	public class BlockCobble0 : ATransitionSolidBlock {
		public BlockCobble0 (ushort id) : base(id) {}
		
		public override bool isBuildable () {return true;}
		public override string getName () {return "Cobblestone Brown";}
		public override eConstructionType getConstructionType () { return eConstructionType.FLOORING; }
		public override float getDurability () {return 15f;}
		
		/// <summary>
		/// A new array is returned on each call: resource index 2, quantity 4.
		/// </summary>
		public override KeyValuePair<int, uint>[] getDrops() { return new KeyValuePair<int, uint>[] {
				new KeyValuePair<int,uint>(2,4)
			};
		}
		
		/// <summary>
		/// Filled on the first call only, and the same dictionary object is returned on every call
		/// after that.
		/// </summary>
		public override Dictionary<Resource, ushort> getConstructingResource() {
			if (constructionResources == null) {
				constructionResources = new Dictionary<Resource, ushort>();
				constructionResources.Add (AManager<ResourceManager>.getInstance ().resources [2], 4);
			}
			return constructionResources; }
		
		public override float getFlamability () { return 0.1f; }
		
		
		private ATextureGroup tex;
		public override ATextureGroup getTextures () {
			// Uses a stone texture group rather than a brick one, and unlike the wall blocks it
			// assigns no name to the group.
			if (tex == null) {
				tex = new TextureGroupStone ("vanilla/cobble-brown/", "cobble");
			}
			return tex;
		}
	}
}
