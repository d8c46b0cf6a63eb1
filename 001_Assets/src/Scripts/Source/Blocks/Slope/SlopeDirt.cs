/*
 * Defines a buildable terrain slope that reuses the dirt block's textures. It costs two units of
 * resource entry 1 and drops the same.
 */
using System;
using System.Collections.Generic;
using Timber_and_Stone.API;
using Timber_and_Stone.Blocks;
using Timber_and_Stone.Texture;
using UnityEngine;

namespace Timber_and_Stone.Blocks
{
    /**
     * Creates the dirt slope
     */
    class SlopeDirt : ASlopeBlock
    {
        private ATextureGroup tex;

        public SlopeDirt(ushort id) : base(id) { }

        public override String getName()
        {
            return "Dirt";
        }

        public override bool isBuildable()
        {
            return true;
        }

        public override eConstructionType getConstructionType()
        {
            return eConstructionType.TERRAIN;
        }

        public override KeyValuePair<int, uint>[] getDrops()
        {
            // A new array is created on each call, and it matches the construction cost of index 1
            // and amount 2.
            return new[] { new KeyValuePair<int, uint>(1, 2) };
        }

        public override Dictionary<Resource, UInt16> getConstructingResource()
        {
            // Built once and cached, so resources must hold index 1 by the time of the first call.
            if (constructionResources == null)
            {
                constructionResources = new Dictionary<Resource, UInt16>();
                constructionResources.Add(AManager<ResourceManager>.getInstance().resources[1], 2);
            }
            return constructionResources;
        }

        public override bool canUnitWalkThrough()
        {
            return false;
        }


        public override ATextureGroup getTextures()
        {
            // Taken from BlockProperties.BlockDirt on the first call and kept, so later calls skip
            // the lookup and the slope looks like the dirt block.
            if(tex == null)
                tex = BlockProperties.BlockDirt.getTextures();
            return tex;
        }
    }
}
