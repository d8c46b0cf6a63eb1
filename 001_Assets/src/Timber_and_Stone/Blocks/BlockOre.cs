/*
 * Ore blocks all share one drop rule: a mined ore yields one to three units of its own item plus
 * one unit of item 2. Each subclass supplies its name, item key, minimum required level and a
 * single-image texture group. ABlockOre only holds the cached texture field, which each subclass
 * fills lazily in getTextures. Every ore texture group is named "vanilla/stone" while pointing at
 * its own ore image.
 */
using System;
using System.Collections.Generic;
using Timber_and_Stone.API;
using UnityEngine;
using Timber_and_Stone.Texture;
using Timber_and_Stone.Utility;

namespace Timber_and_Stone.Blocks
{
    public abstract class ABlockOre : ATransitionSolidBlock
    {
        /// <summary>
        /// Protected so each subclass can cache its texture group here, and each block instance
        /// keeps its own.
        /// </summary>
        protected ATextureGroup tex;
        /// <summary>
        /// Adds no behaviour beyond its base; every subclass overrides getName, getDrops,
        /// getMinimumRequiredLevel and getTextures.
        /// </summary>
        public ABlockOre(ushort id)
            : base(id)
        {
        }
    }

    public class BlockCoalOre : ABlockOre
    {
        public BlockCoalOre(ushort id)
            : base(id)
        {
        }
        public override string getName()
        {
            return "Coal";
        }
        public override KeyValuePair<int, uint>[] getDrops()
        {
            // Starts at one. Random.Range with integer bounds excludes the upper bound, so the
            // first roll adds one with chance 1/2 and the second with chance 1/3.
            uint amt = 1;
            
            // UnityEngine.Random uses global state, so these rolls advance the same sequence as
            // other Unity random calls.
            if (UnityEngine.Random.Range(0, 2) == 1)
                amt++;

            if (UnityEngine.Random.Range(0, 3) == 1)
                amt++;

            // Worked odds give 1 unit with chance 1/3 (both rolls miss), 2 with chance 1/2 and 3
            // with chance 1/6. The second pair always gives exactly one of item 2.
            return new KeyValuePair<int, uint>[] { new KeyValuePair<int, uint>(9, amt), new KeyValuePair<int, uint>(2, 1) };
        }
        /// <summary>
        /// Coal asks for level 5, above copper's 3 but below tin's 6.
        /// </summary>
        public override int getMinimumRequiredLevel()
        {
            return 5;
        }
        public override ATextureGroup getTextures()
        {
            if (tex == null)
            {
                // Built once per instance from one image path; the name set is the shared stone
                // group name, not the ore's own.
                tex = new TextureGroupTest2(new string[] { "vanilla/ore/coal2" }) { name = "vanilla/stone" };
            }
            return tex;
        }
    }

    public class BlockCopperOre : ABlockOre
    {
        public BlockCopperOre(ushort id)
            : base(id)
        {
        }
        public override string getName()
        {
            return "Copper Ore";
        }
        public override KeyValuePair<int, uint>[] getDrops()
        {
            // Uses the same two independent rolls as coal, giving 1 to 3 units of item 20.
            uint amt = 1;

            if (UnityEngine.Random.Range(0, 2) == 1)
                amt++;

            if (UnityEngine.Random.Range(0, 3) == 1)
                amt++;

            return new KeyValuePair<int, uint>[] { new KeyValuePair<int, uint>(20, amt), new KeyValuePair<int, uint>(2, 1) };
        }
        /// <summary>
        /// This is the lowest requirement among these ores.
        /// </summary>
        public override int getMinimumRequiredLevel()
        {
            return 3;
        }
        public override ATextureGroup getTextures()
        {
            if (tex == null)
            {
                tex = new TextureGroupTest2(new string[] { "vanilla/ore/copper2" }) { name = "vanilla/stone" };
            }
            return tex;
        }
    }

    public class BlockTinOre : ABlockOre
    {
        public BlockTinOre(ushort id)
            : base(id)
        {
        }
        public override string getName()
        {
            return "Tin Ore";
        }
        public override KeyValuePair<int, uint>[] getDrops()
        {
            // Same 1 to 3 roll, here for item 19.
            uint amt = 1;

            if (UnityEngine.Random.Range(0, 2) == 1)
                amt++;

            if (UnityEngine.Random.Range(0, 3) == 1)
                amt++;

            return new KeyValuePair<int, uint>[] { new KeyValuePair<int, uint>(19, amt), new KeyValuePair<int, uint>(2, 1) };
        }
        public override int getMinimumRequiredLevel()
        {
            return 6;
        }
        public override ATextureGroup getTextures()
        {
            if (tex == null)
            {
                // Tin uses its own image under vanilla/ore but the same stone group name.
                tex = new TextureGroupTest2(new string[] { "vanilla/ore/tin2" }) { name = "vanilla/stone" };

            }
            return tex;
        }
    }

    public class BlockIronOre : ABlockOre
    {
        public BlockIronOre(ushort id)
            : base(id)
        {
        }
        public override string getName()
        {
            return "Iron Ore";
        }
        public override KeyValuePair<int, uint>[] getDrops()
        {
            // Same 1 to 3 roll, here for item 21.
            uint amt = 1;

            if (UnityEngine.Random.Range(0, 2) == 1)
                amt++;

            if (UnityEngine.Random.Range(0, 3) == 1)
                amt++;

            return new KeyValuePair<int, uint>[] { new KeyValuePair<int, uint>(21, amt), new KeyValuePair<int, uint>(2, 1) };
        }
        public override int getMinimumRequiredLevel()
        {
            // Iron and silver share level 8.
            return 8;
        }
        public override ATextureGroup getTextures()
        {
            if (tex == null)
            {
                tex = new TextureGroupTest2(new string[] { "vanilla/ore/iron2" }) { name = "vanilla/stone" };

            }
            return tex;
        }
    }

    public class BlockSilverOre : ABlockOre
    {
        public BlockSilverOre(ushort id)
            : base(id)
        {
        }
        public override string getName()
        {
            return "Silver Ore";
        }
        public override KeyValuePair<int, uint>[] getDrops()
        {
            // Same 1 to 3 roll, here for item 22.
            uint amt = 1;

            if (UnityEngine.Random.Range(0, 2) == 1)
                amt++;

            if (UnityEngine.Random.Range(0, 3) == 1)
                amt++;

            return new KeyValuePair<int, uint>[] { new KeyValuePair<int, uint>(22, amt), new KeyValuePair<int, uint>(2, 1) };
        }
        public override int getMinimumRequiredLevel()
        {
            return 8;
        }
        public override ATextureGroup getTextures()
        {
            if (tex == null)
            {
                tex = new TextureGroupTest2(new string[] { "vanilla/ore/silver2" }) { name = "vanilla/stone" };

            }
            return tex;
        }
    }

    public class BlockGoldOre : ABlockOre
    {
        public BlockGoldOre(ushort id)
            : base(id)
        {
        }
        public override string getName()
        {
            return "Gold Ore";
        }
        public override KeyValuePair<int, uint>[] getDrops()
        {
            // Same 1 to 3 roll, here for item 23.
            uint amt = 1;

            if (UnityEngine.Random.Range(0, 2) == 1)
                amt++;

            if (UnityEngine.Random.Range(0, 3) == 1)
                amt++;

            return new KeyValuePair<int, uint>[] { new KeyValuePair<int, uint>(23, amt), new KeyValuePair<int, uint>(2, 1) };
        }
        public override int getMinimumRequiredLevel()
        {
            // Gold and mithril share the highest level among these ores, 10.
            return 10;
        }
        public override ATextureGroup getTextures()
        {
            if (tex == null)
            {
                tex = new TextureGroupTest2(new string[] { "vanilla/ore/gold2" }) { name = "vanilla/stone" };

            }
            return tex;
        }
    }

    public class BlockMithrilOre : ABlockOre
    {
        public BlockMithrilOre(ushort id)
            : base(id)
        {
        }
        public override string getName()
        {
            return "Mithril Ore";
        }
        public override KeyValuePair<int, uint>[] getDrops()
        {
            // Same 1 to 3 roll, here for item 24.
            uint amt = 1;

            if (UnityEngine.Random.Range(0, 2) == 1)
                amt++;

            if (UnityEngine.Random.Range(0, 3) == 1)
                amt++;

            return new KeyValuePair<int, uint>[] { new KeyValuePair<int, uint>(24, amt), new KeyValuePair<int, uint>(2, 1) };
        }
        public override int getMinimumRequiredLevel()
        {
            return 10;
        }
        /// <summary>
        /// As with the other ores, the group is created on the first call and reused afterwards.
        /// </summary>
        public override ATextureGroup getTextures()
        {
            if (tex == null)
            {
                tex = new TextureGroupTest2(new string[] { "vanilla/ore/mithril2" }) { name = "vanilla/stone" };

            }
            return tex;
        }
    }


}
