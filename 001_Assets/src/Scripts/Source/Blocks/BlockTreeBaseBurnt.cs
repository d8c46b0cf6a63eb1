/*
 * Describes a solid transition block drawn with the char texture group at priority 95, just below
 * the tree base's 100. It keeps the same 0.3 flammability, and units can neither walk on it nor
 * walk through it.
 */
using System;
using Timber_and_Stone.API;
using Timber_and_Stone.Blocks;
using Timber_and_Stone.Texture;
using UnityEngine;

namespace Timber_and_Stone.Blocks
{
    public class BlockTreeBaseBurnt : ATransitionSolidBlock
    {
        private ATextureGroup tex;

        public BlockTreeBaseBurnt(UInt16 id) : base(id)
        {
        }

        public override ATextureGroup getTextures()
        {
            // Built on the first call and then reused by each later call.
            if (tex == null)
                tex = new TextureGroupTransitionBasic("vanilla/char", "char") { name = "vanilla/char", priority = 95f };
            return tex;
        }

        public override float getFlamability()
        {
            return (float)0.3;
        }

        public override bool canUnitWalkThrough()
        {
            return false;
        }

        public override bool canUnitWalkOn()
        {
            return false;
        }
    }
}
