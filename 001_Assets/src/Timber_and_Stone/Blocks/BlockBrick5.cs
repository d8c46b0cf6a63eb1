/*
 * Pale brick wall block. It uses the shared transition rendering, costs and drops 4 of resource
 * index 45, and caches its construction dictionary and texture group on first use.
 */
using UnityEngine;
using Timber_and_Stone.Texture;
using Timber_and_Stone.API;

using System.Collections.Generic;

namespace Timber_and_Stone.Blocks {
	public class BlockBrick5 : ATransitionSolidBlock {
		public BlockBrick5 (ushort id) : base(id) {}
		
		public override eConstructionType getConstructionType () { return eConstructionType.WALLS; }
		public override bool isBuildable () {return true;}
		public override string getName () {return "Pale Brick";}
		public override float getDurability(){ return 25f; }

		/// <summary>
		/// A new array is returned on each call: resource index 45, quantity 4.
		/// </summary>
		public override KeyValuePair<int, uint>[] getDrops() { return new KeyValuePair<int, uint>[] {
				new KeyValuePair<int,uint>(45,4)
			};
		}
		
		/// <summary>
		/// The dictionary is built once per instance and the same object is returned afterwards, so
		/// a change made by one caller persists.
		/// </summary>
		public override Dictionary<Resource, ushort> getConstructingResource() {
			if (constructionResources == null) {
				constructionResources = new Dictionary<Resource, ushort>();
				constructionResources.Add (AManager<ResourceManager>.getInstance ().resources [45], 4);
			}
			return constructionResources; }
		
		public override float getFlamability () { return 0.1f; }

		
		private ATextureGroup tex;
		public override ATextureGroup getTextures () {
			// Lazily creates the brick texture group from the pale brick folder and caches it.
			if (tex == null) {
				tex = new TextureGroupBrick ("vanilla/wall-palebrick/", "brick");
				tex.name = "vanilla/wall-palebrick";
			}
			return tex;
		}
	}
}
