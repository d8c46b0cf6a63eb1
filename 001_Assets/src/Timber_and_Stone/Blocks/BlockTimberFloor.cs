/*
 * Defines a buildable flooring block named Smooth Timber, with durability 10 and a flammability of
 * 1. It costs two units of resource entry 40 and drops the same amount. Its stone-style texture
 * group and its cost dictionary are each created on the first request and cached.
 */
using System;
using System.Collections.Generic;
using Timber_and_Stone.API;
using Timber_and_Stone.Blocks;
using Timber_and_Stone.Texture;
using UnityEngine;

namespace Timber_and_Stone.Blocks
{
    public class BlockTimberFloor : ATransitionSolidBlock
    {
        private ATextureGroup tex;

        public BlockTimberFloor(ushort id) : base(id)
        {
        }

        public override bool isBuildable()
        {
            return true;
        }

        public override String getName()
        {
            return "Smooth Timber";
        }

        public override eConstructionType getConstructionType()
        {
            return eConstructionType.FLOORING;
        }

        public override float getDurability()
        {
            return 10.0f;
        }

        public override KeyValuePair<int, uint>[] getDrops()
        {
            // A new array is returned on each call; the trailing comma does not add a second
            // entry.
            return new[] {new KeyValuePair<int, uint>(40, 2),};
        }

        public override Dictionary<Resource, ushort> getConstructingResource()
        {
            // Filled once, so resources must hold index 40 when this first runs. Later calls
            // return the cached dictionary.
            if (constructionResources == null)
            {
                constructionResources = new Dictionary<Resource, ushort>();
                constructionResources.Add(AManager<ResourceManager>.getInstance().resources[40], 2);
            }

            return constructionResources;
        }

        public override float getFlamability()
        {
            return 1f;
        }

        public override ATextureGroup getTextures()
        {
            // Loaded from the smoothtimber folder using the stone texture group type, built once
            // and then reused.
            if (tex == null)
                tex = new TextureGroupStone("vanilla/smoothtimber/", "smoothtimber");
            return tex;
        }
    }
}
