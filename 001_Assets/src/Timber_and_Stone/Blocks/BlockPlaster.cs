/*
 * Defines three buildable wall blocks, each returning a fixed drop of item 44 and building from a
 * lazily created two-entry resource dictionary. Timbered and mossy plaster share the same cost
 * (two of resource 44, one of 40), the same drop and durability 10. They differ in name,
 * flammability and brick texture folder. Plastered brick has durability 25, costs two of 44 and
 * two of 45, drops two of item 44 and burns least, at 0.2.
 */
using System.Collections.Generic;
using Timber_and_Stone.API;
using UnityEngine;
using Timber_and_Stone.Texture;
using Timber_and_Stone.Utility;


namespace Timber_and_Stone.Blocks
{
    public class BlockPlaster1 : ATransitionSolidBlock
    {
        /// <summary>
        /// Created on the first getTextures call and reused for this instance.
        /// </summary>
        private ATextureGroup tex;

        public BlockPlaster1(ushort id)
            : base(id)
        {
        }


        public override bool isBuildable()
        {
            return true;
        }

        public override string getName()
        {
            return "Timbered Plaster";
        }

        public override eConstructionType getConstructionType()
        {
            return eConstructionType.WALLS;
        }

        public override KeyValuePair<int, uint>[] getDrops()
        {
            // Drops one of item 44, though construction takes two of resource 44 plus one of 40.
            return new KeyValuePair<int, uint>[]{ new KeyValuePair<int, uint>(44, 1) };
        }

        public override Dictionary<Resource, ushort> getConstructingResource()
        {
            // Both entries are added together on first use, and later calls get the same
            // dictionary back.
            if (constructionResources == null)
            {
                constructionResources = new Dictionary<Resource, ushort>();
                constructionResources.Add(AManager<ResourceManager>.getInstance().resources[44], 2);
                constructionResources.Add(AManager<ResourceManager>.getInstance().resources[40], 1);
            }
            return constructionResources;
        }

        public override float getDurability()
        {
            return 10;
        }
        public override float getFlamability()
        {
            return 0.5f;
        }

        public override ATextureGroup getTextures()
        {
            if (tex == null)
            {
                // The initializer sets the name to the folder path itself.
                tex = new TextureGroupBrick("vanilla/wall-timberplaster", "brick") { name = "vanilla/wall-timberplaster" };
            }
            return tex;
        }
    }

    public class BlockPlaster2 : ATransitionSolidBlock
    {
        private ATextureGroup tex;

        public BlockPlaster2(ushort id)
            : base(id)
        {
        }

        public override eConstructionType getConstructionType()
        {
            return eConstructionType.WALLS;
        }

        public override bool isBuildable()
        {
            return true;
        }

        public override string getName()
        {
            return "Mossy Plaster";
        }

        public override KeyValuePair<int, uint>[] getDrops()
        {
            // Drops the same single unit of item 44 as timbered plaster.
            return new KeyValuePair<int, uint>[] { new KeyValuePair<int, uint>(44, 1) };
        }
        /// <summary>
        /// Costs the same as timbered plaster, though each instance keeps its own dictionary.
        /// </summary>
        public override Dictionary<Resource, ushort> getConstructingResource()
        {
            if (constructionResources == null)
            {
                constructionResources = new Dictionary<Resource, ushort>();
                constructionResources.Add(AManager<ResourceManager>.getInstance().resources[44], 2);
                constructionResources.Add(AManager<ResourceManager>.getInstance().resources[40], 1);
            }
            return constructionResources;
        }

        public override float getDurability()
        {
            return 10;
        }
        public override float getFlamability()
        {
            // Slightly more flammable than timbered plaster's 0.5.
            return 0.6f;
        }

        public override ATextureGroup getTextures()
        {
            // Brick-style group over the mossy plaster folder, named after that folder.
            if (tex == null)
                tex = new TextureGroupBrick("vanilla/wall-mossyplaster", "brick"){ name = "vanilla/wall-mossyplaster"};
            return tex;
        }
    }

    public class BlockPlaster3 : ATransitionSolidBlock
    {
        private ATextureGroup tex;

        public BlockPlaster3(ushort id)
            : base(id)
        {
        }

        public override eConstructionType getConstructionType()
        {
            return eConstructionType.WALLS;
        }

        public override bool isBuildable()
        {
            return true;
        }

        public override string getName()
        {
            return "Plastered Brick";
        }

        public override float getDurability()
        {
            // The highest durability of the three plaster walls, more than twice the 10 of the
            // other two.
            return 25;
        }

        public override KeyValuePair<int, uint>[] getDrops()
        {
            // Drops two units of item 44, twice what the other plaster walls drop.
            return new KeyValuePair<int, uint>[] { new KeyValuePair<int, uint>(44, 2) };
        }

        public override Dictionary<Resource, ushort> getConstructingResource()
        {
            if (constructionResources == null)
            {
                constructionResources = new Dictionary<Resource, ushort>();
                constructionResources.Add(AManager<ResourceManager>.getInstance().resources[44], 2);
                // Resource 45 takes the place of resource 40, so this wall needs none of resource
                // 40.
                constructionResources.Add(AManager<ResourceManager>.getInstance().resources[45], 2);
            }
            return constructionResources;
        }
        public override float getFlamability()
        {
            // The least flammable of the three plaster walls.
            return 0.2f;
        }
        public override ATextureGroup getTextures()
        {
            // Created once and reused, like the other plaster textures.
            if (tex == null)
                tex = new TextureGroupBrick("vanilla/wall-plasterbrick/", "brick") { name = "vanilla/wall-plasterbrick"};
            return tex;
        }
    }
}
