/*
 * Defines a second stone block drawn with one texture on every face, which the constructor loads
 * by path and applies through setUVAll; it drops 4 or 5 units of resource 2.
 */
using System;
using System.Collections.Generic;
using Timber_and_Stone.Texture;
using Timber_and_Stone.Utility;
using UnityEngine;

namespace Timber_and_Stone.Blocks
{
    public class BlockStone2 : ASimpleSolidBlock
    {
        public BlockStone2(ushort id) : base(id)
        {
            Rectangle uvRect = AManager<AssetManager>.getInstance().GetTexture("Vanilla/stone1_d.png");
            setUVAll(uvRect);
        }

        public override bool isBuildable()
        {
            return true;
        }

        public override string getName()
        {
            return "Stone";
        }

        public override KeyValuePair<int, uint>[] getDrops()
        {
            uint num = 4;
            // The int overload of Random.Range excludes its upper bound, so it returns 0 or 1, and
            // a drop of 5 instead of 4 happens about half the time.
            if (UnityEngine.Random.Range(0, 2) == 1)
            {
                num++;
            }
            return new KeyValuePair<int, uint>[] { new KeyValuePair<int, uint>(2, num) };
        }

        public override float getDurability()
        {
            return 15;
        }
    }
}
