/*
 * Defines two buildable roofing slopes that differ only in their display name and the texture
 * folder they load. Each one costs two units of resource entry 2, drops the same, and cannot be
 * passed through by units. Textures and the construction cost are created on the first request and
 * cached afterwards.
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
     * Creates the ceramic roof
     */
    class SlopeCeramic : ARoofSlope
    {
        private ATextureGroup tex;

        public SlopeCeramic(ushort id) : base(id) { }

        public override String getName()
        {
            return "Ceramic Roof";
        }

        public override bool isBuildable()
        {
            return true;
        }

        /// <summary>
        /// A new one-element array is created on every call. It holds 2 and 2, the same index and
        /// amount that the construction cost uses.
        /// </summary>
        public override KeyValuePair<int, uint>[] getDrops()
        {
            return new[] { new KeyValuePair<int,uint>(2, 2)};
        }

        public override eConstructionType getConstructionType()
        {
            return eConstructionType.ROOFING;
        }

        public override Dictionary<Resource, UInt16> getConstructingResource()
        {
            // The inherited dictionary is filled only once. resources must already hold an entry
            // at index 2 when this first runs, and later calls return the same cached object.
            if (constructionResources == null)
            {
                constructionResources = new Dictionary<Resource, UInt16>();
                constructionResources.Add(AManager<ResourceManager>.getInstance().resources[2], 2);
            }
            return constructionResources;
        }

        public override bool canUnitWalkThrough()
        {
            return false;
        }


        public override ATextureGroup getTextures()
        {
            // Loaded from the roof-ceramic folder. The tiles variant below uses its own folder but
            // keeps the same name.
            if(tex == null)
                tex = new TextureGroupRoof("vanilla/roof-ceramic", "ceramic") { name = "vanilla/roof-ceramic" };
            return tex;
        }
    }

    /**
     * Creates the ceramic tiles roof
     */
    class SlopeCeramic2 : ARoofSlope
    {
        private ATextureGroup tex;

        public SlopeCeramic2(ushort id) : base(id) { }

        public override String getName()
        {
            return "Ceramic Tiles";
        }

        public override bool isBuildable()
        {
            return true;
        }

        public override KeyValuePair<int, uint>[] getDrops()
        {
            return new[] { new KeyValuePair<int, uint>(2, 2) };
        }

        public override eConstructionType getConstructionType()
        {
            return eConstructionType.ROOFING;
        }

        public override Dictionary<Resource, UInt16> getConstructingResource()
        {
            if (constructionResources == null)
            {
                constructionResources = new Dictionary<Resource, UInt16>();
                constructionResources.Add(AManager<ResourceManager>.getInstance().resources[2], 2);
            }
            return constructionResources;
        }

        public override bool canUnitWalkThrough()
        {
            return false;
        }


        public override ATextureGroup getTextures()
        {
            if (tex == null)
                tex = new TextureGroupRoof("vanilla/roof-ceramictiles", "ceramic") { name = "vanilla/roof-ceramic" };
            return tex;
        }
    }
}
