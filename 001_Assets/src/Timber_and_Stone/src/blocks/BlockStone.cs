/*
 * Defines the stone terrain block: buildable, with durability 15, and both costing and dropping 4
 * units of resource 2. Its appearance comes from a transition stone texture group that is built on
 * first request and then cached in tex.
 */
using System.Collections.Generic;
using Timber_and_Stone.Texture;
using Timber_and_Stone.Utility;
using UnityEngine;

namespace Timber_and_Stone.Blocks
{
    public class BlockStone : ATransitionSolidBlock
    {
        private Texture.ATextureGroup tex;
        private Rectangle[] uv = new Rectangle[12];

        public BlockStone(ushort id)
            : base(id)
        {
        }

        public override bool isBuildable()
        {
            return true;
        }

        public override string getName()
        {
            return "Stone";
        }

        public override eConstructionType getConstructionType()
        {
            return eConstructionType.TERRAIN;
        }

        public override KeyValuePair<int, uint>[] getDrops()
        {
            // Fixed yield of 4, matching the construction cost; BlockStone2 can drop 5 instead.
            uint num = 4;
            return new KeyValuePair<int, uint>[] { new KeyValuePair<int, uint>(2, num) };
        }

        public override Dictionary<Resource, ushort> getConstructingResource()
        {
            if (constructionResources == null)
            {
                constructionResources = new Dictionary<Resource, ushort>();
                constructionResources.Add(AManager<ResourceManager>.getInstance().resources[2], 4);
            }
            return constructionResources;
        }

        public override float getDurability()
        {
            return 15;
        }

        /// <summary>
        /// The name and priority 95 are set only when the group is first created; later calls
        /// return the cached object unchanged.
        /// </summary>
        public override ATextureGroup getTextures()
        {
            if (tex == null)
            {
                tex = new Texture.TextureGroupTransitionStone("vanilla/stone", "stone");
                tex.name = "vanilla/stone";
                tex.priority = 95;
            }
            return tex;
        }
    }
}
