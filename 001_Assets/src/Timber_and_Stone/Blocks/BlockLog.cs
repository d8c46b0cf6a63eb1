/*
 * Defines the wood log, a buildable solid block with durability 8 and flammability 0.9. It drops
 * one of item 3, needs one of resource 3 to build, and builds its texture group lazily.
 */
using System.Collections.Generic;
using Timber_and_Stone.API;
using Timber_and_Stone.Utility;
using Timber_and_Stone.Texture;
using UnityEngine;

namespace Timber_and_Stone.Blocks
{
    public class BlockLog : ATransitionSolidBlock
    {
        /// <summary>
        /// Cached per instance by getTextures and stays null until the first call.
        /// </summary>
        private ATextureGroup tex;

        public BlockLog(ushort id)
            : base(id)
        {
        }

        public override bool isBuildable()
        {
            return true;
        }
        public override string getName()
        {
            return "Wood Log";
        }
        /// <summary>
        /// Each call allocates a new one-element array, so a caller can keep or change it without
        /// affecting later calls.
        /// </summary>
        public override KeyValuePair<int, uint>[] getDrops()
        {
            return new KeyValuePair<int, uint>[]{new KeyValuePair<int, uint>(3, 1)};
        }
        public override Dictionary<Resource, ushort> getConstructingResource()
        {
            // The dictionary is built on the first call only, and later calls return that same
            // instance, so a caller's changes to it persist.
            if (constructionResources == null)
            {
                constructionResources = new Dictionary<Resource, ushort>();
                constructionResources.Add(AManager<ResourceManager>.getInstance().resources[3], 1);
            }
            return constructionResources;
        }
        public override float getDurability()
        {
            return 8;
        }
        public override float getFlamability()
        {
            return 0.9f;
        }
        public override ATextureGroup getTextures()
        {
            if (tex == null)
                tex = new TBTextureGroup( new string[]{"vanilla/log/logT0"}, new string[] { "vanilla/log/logS0" }) { name = "vanilla/log" };

            return tex;
        }
    }
}
