/*
 * Timbered brick wall block. It costs and drops a mix of two resources and is more flammable than
 * the other bricks, with its construction dictionary and textures cached per instance.
 */
using UnityEngine;
using Timber_and_Stone.Texture;
using Timber_and_Stone.API;

using System.Collections.Generic;

namespace Timber_and_Stone.Blocks {
	public class BlockBrick3 : ATransitionSolidBlock {
		public BlockBrick3 (ushort id) : base(id) {}
		
		public override bool isBuildable () {return true;}
		public override eConstructionType getConstructionType () { return eConstructionType.WALLS; }
		public override string getName () {return "Timbered Brick";}
		public override float getDurability(){ return 25f; }
		
		/// <summary>
		/// Drops two entries: 2 of resource index 45 and 1 of resource index 40, matching the
		/// construction cost.
		/// </summary>
		public override KeyValuePair<int, uint>[] getDrops() { return new KeyValuePair<int, uint>[] {
				new KeyValuePair<int,uint>(45,2),
				new KeyValuePair<int,uint>(40,1)
			};
		}
		
		/// <summary>
		/// Built on the first call with two distinct keys, so the Add calls cannot collide; later
		/// calls return the cached dictionary.
		/// </summary>
		public override Dictionary<Resource, ushort> getConstructingResource() {
			if (constructionResources == null) {
				constructionResources = new Dictionary<Resource, ushort>();
				constructionResources.Add (AManager<ResourceManager>.getInstance ().resources [45], 2);
				constructionResources.Add (AManager<ResourceManager>.getInstance ().resources [40], 1);
			}
			return constructionResources; }
		
		public override float getFlamability () { return 0.4f; }

		
		private ATextureGroup tex;
		public override ATextureGroup getTextures () {
			// The texture group is created on the first call and reused after that.
			if (tex == null) {
				tex = new TextureGroupBrick ("vanilla/wall-timberbrick/", "brick");
				tex.name = "vanilla/wall-timberbrick";
			}
			return tex;
		}
	}
}
