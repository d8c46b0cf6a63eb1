/*
 * Defines two flooring blocks, brown and grey pavestone, that differ only in display name and
 * texture folder. Both are buildable, with durability 15 and flammability 0.1. Each costs four of
 * resource 2, drops four of item 2 when broken, and caches its stone texture group on first use.
 */
using System.Collections.Generic;
using Timber_and_Stone.API;
using UnityEngine;
using Timber_and_Stone.Texture;
using Timber_and_Stone.Utility;


namespace Timber_and_Stone.Blocks
{
    public class BlockPavestone0 : ATransitionSolidBlock
    {
        /// <summary>
        /// Created lazily by getTextures and kept for the life of this block instance.
        /// </summary>
        private ATextureGroup tex;

        public BlockPavestone0(ushort id)
            : base(id)
        {
        }

        public override bool isBuildable()
        {
            return true;
        }
        public override string getName()
        {
            return "Pavestone Brown";
        }
        /// <summary>
        /// Reports flooring, where the plaster blocks report walls.
        /// </summary>
        public override eConstructionType getConstructionType()
        {
            return eConstructionType.FLOORING;
        }
        public override float getDurability()
        {
            return 15;
        }
        public override KeyValuePair<int, uint>[] getDrops()
        {
            // Uses the same key 2 and count 4 as the construction cost below.
            return new KeyValuePair<int, uint>[]{new KeyValuePair<int, uint>(2, 4)};
        }
        public override Dictionary<Resource, ushort> getConstructingResource()
        {
            // Filled only on the first call and returned as the same dictionary afterwards, so a
            // caller's changes would persist.
            if (constructionResources == null)
            {
                constructionResources = new Dictionary<Resource, ushort>();
                constructionResources.Add(AManager<ResourceManager>.getInstance().resources[2], 4);
            }
            return constructionResources;
        }

        public override float getFlamability()
        {
            return 0.1f;
        }  
        public override ATextureGroup getTextures()
        {
            if (tex == null)
                tex = new TextureGroupStone("vanilla/pavestone-brown/", "pavestone");

            return tex;
        }
    }

    public class BlockPavestone1 : ATransitionSolidBlock
    {
        private ATextureGroup tex;

        public BlockPavestone1(ushort id)
            : base(id)
        {
        }

        public override bool isBuildable()
        {
            return true;
        }
        public override string getName()
        {
            return "Pavestone Grey";
        }
        public override eConstructionType getConstructionType()
        {
            return eConstructionType.FLOORING;
        }
        public override float getDurability()
        {
            return 15;
        }
        /// <summary>
        /// Grey has the same drops and cost as brown; only the name and texture folder differ.
        /// </summary>
        public override KeyValuePair<int, uint>[] getDrops()
        {
            return new KeyValuePair<int, uint>[]{new KeyValuePair<int, uint>(2, 4)};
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

        public override float getFlamability()
        {
            return 0.1f;
        }
        public override ATextureGroup getTextures()
        {
            // Grey uses its own folder with the same second argument as brown.
            if (tex == null)
                tex = new TextureGroupStone("vanilla/pavestone-grey/", "pavestone");

            return tex;
        }
    }
}
