/*
 * Keeps a registry of block types in a static 256-slot array indexed by block ID, and gives each
 * type default properties that subclasses such as BlockSand override. Each block instance
 * registers itself when constructed. It stores itself in the array and adds itself to the design
 * menu's block list, grouped first by construction type and then by name. The static fields create
 * the built-in blocks with fixed IDs, and the static constructor then fills every remaining slot
 * with a BlockTechnicalUnknown placeholder. Rendering goes through getBlockRenderCords, which
 * reuses or replaces the caller's model object based on its name.
 */
namespace Timber_and_Stone.Blocks {
    using System;
    using System.Collections.Generic;
    using Timber_and_Stone.API;
    using Timber_and_Stone.Texture;
    using UnityEngine;
    using Timber_and_Stone.Utility;

    public abstract class BlockProperties {
        public enum TreeTypes { PINE, FIR, OAK, BIRCH }

        /// <summary>
        /// Collects the shape variants that share one construction type and name in the design
        /// menu; the BlockProperties constructor only ever fills full or slope.
        /// </summary>
        public class BlockGroup {
            public BlockProperties full;
            public BlockProperties slope;
            public BlockProperties stair;
            public BlockProperties wedge;

            public BlockGroup() {

            }

            /// <summary>
            /// Returns the first non-null variant in the fixed order full, slope, stair, wedge, so
            /// a group with both a full and a slope block yields the full one; an empty group
            /// returns null.
            /// </summary>
            public BlockProperties getDefault() {
                if (full != null) {
                    return full;
                }
                else if (slope != null) {
                    return slope;
                }
                else if (stair != null) {
                    return stair;
                }
                else if (wedge != null) {
                    return wedge;
                }
                return null;
            }
        }

        /// <summary>
        /// Must stay declared before the block fields: static initializers run in textual order,
        /// and every block constructor below writes into this array, so it has to exist first. IDs
        /// are indexes here, so only 0 to 255 are usable and a larger ushort throws
        /// IndexOutOfRangeException in the constructor.
        /// </summary>
        public static BlockProperties[] blocks = new BlockProperties[256];

        /// <summary>
        /// Each ID passed below must be unique, since the constructor throws on a second real block
        /// with the same ID.
        /// </summary>
        public static readonly BlockAir BlockAir = new BlockAir(0);
        public static readonly BlockGrass BlockGrass = new BlockGrass(1);
        public static readonly BlockWildGrass BlockWildGrass = new BlockWildGrass(2);
        public static readonly BlockDirt0 BlockDirt = new BlockDirt0(4);
        public static readonly BlockSand BlockSand = new BlockSand(6);
        public static readonly BlockStone BlockStone = new BlockStone(8);
        public static readonly BlockBurnt BlockBurnt = new BlockBurnt(10);
        public static readonly BlockBrick1 BlockBrick1 = new BlockBrick1(13);
        public static readonly BlockBrick2 BlockBrick2 = new BlockBrick2(14);
        public static readonly BlockBrick3 BlockBrick3 = new BlockBrick3(15);
        public static readonly BlockCobble0 BlockCobble0 = new BlockCobble0(16);
        public static readonly BlockCobble1 BlockCobble1 = new BlockCobble1(17);
        public static readonly BlockFieldStone BlockFieldStone = new BlockFieldStone(18);
        public static readonly BlockFence BlockFence = new BlockFence(19);
        public static readonly BlockFlatstone BlockFlatstone = new BlockFlatstone(20);
        public static readonly BlockPavestone0 BlockPavestone0 = new BlockPavestone0(21);
        public static readonly BlockPavestone1 BlockPavestone1 = new BlockPavestone1(22);
        public static readonly BlockTimberFloor BlockTimberFloor = new BlockTimberFloor(23);
        public static readonly BlockFullTimber BlockFullTimber = new BlockFullTimber(24);
        public static readonly BlockPlaster1 BlockPlaster1 = new BlockPlaster1(25);
        public static readonly BlockPlaster2 BlockPlaster2 = new BlockPlaster2(26);
        public static readonly BlockBrick4 BlockBrick4 = new BlockBrick4(27);
        public static readonly BlockBrick5 BlockBrick5 = new BlockBrick5(28);
        public static readonly BlockPlaster3 BlockPlaster3 = new BlockPlaster3(30);
        public static readonly BlockTimberFloor2 BlockTimberFloor2 = new BlockTimberFloor2(31);
        public static readonly BlockTimberFloor3 BlockTimberFloor3 = new BlockTimberFloor3(32);
        public static readonly BlockTimberFloor4 BlockTimberFloor4 = new BlockTimberFloor4(33);

        public static readonly BlockFarm BlockFarm = new BlockFarm(40);
        /// <summary>
        /// Each crop has a half and a full block with consecutive IDs, and both pass the same
        /// texture path and crop name.
        /// </summary>
        public static readonly BlockFarmNew BlockFarmWheatHalf = new BlockFarmNew(41, "vanilla/farm-crop", "wheat");
        public static readonly BlockFarmNew BlockFarmWheatFull = new BlockFarmNew(42, "vanilla/farm-crop", "wheat");
        public static readonly BlockFarmNew BlockFarmPotatoHalf = new BlockFarmNew(43, "vanilla/farm-crop", "potato");
        public static readonly BlockFarmNew BlockFarmPotatoFull = new BlockFarmNew(44, "vanilla/farm-crop", "potato");
        public static readonly BlockFarmNew BlockFarmTurnipHalf = new BlockFarmNew(45, "vanilla/farm-crop", "turnip");
        public static readonly BlockFarmNew BlockFarmTurnipFull = new BlockFarmNew(46, "vanilla/farm-crop", "turnip");
        public static readonly BlockFarmNew BlockFarmPumpkinHalf = new BlockFarmNew(47, "vanilla/farm-crop", "pumpkin");
        public static readonly BlockFarmNew BlockFarmPumpkinFull = new BlockFarmNew(48, "vanilla/farm-crop", "pumpkin");
        public static readonly BlockFarmNew BlockFarmFlaxHalf = new BlockFarmNew(49, "vanilla/farm-crop", "flax");
        public static readonly BlockFarmNew BlockFarmFlaxFull = new BlockFarmNew(50, "vanilla/farm-crop", "flax");
        public static readonly BlockFarmNew BlockFarmCarrotHalf = new BlockFarmNew(51, "vanilla/farm-crop", "carrot");
        public static readonly BlockFarmNew BlockFarmCarrotFull = new BlockFarmNew(52, "vanilla/farm-crop", "carrot");
        public static readonly BlockFarmNew BlockFarmCornHalf = new BlockFarmNew(53, "vanilla/farm-crop", "corn");
        public static readonly BlockFarmNew BlockFarmCornFull = new BlockFarmNew(54, "vanilla/farm-crop", "corn");
        public static readonly BlockFarmNew BlockFarmCottonHalf = new BlockFarmNew(55, "vanilla/farm-crop", "cotton");
        public static readonly BlockFarmNew BlockFarmCottonFull = new BlockFarmNew(56, "vanilla/farm-crop", "cotton");


        /// <summary>
        /// Declared as BlockScaffolding but built as the BlockScaffoldingTop subclass, so callers
        /// see only the base type.
        /// </summary>
        public static readonly BlockScaffolding BlockScaffoldingTop = new BlockScaffoldingTop(60);
        public static readonly BlockScaffolding BlockScaffolding = new BlockScaffolding(61);

        /// <summary>
        /// Shrub and tree base are two instances of the same class, told apart only by ID.
        /// </summary>
        public static readonly BlockTreeBase BlockShrubBase = new BlockTreeBase(63);
        public static readonly BlockTreeBase BlockTreeBase = new BlockTreeBase(64);
        public static readonly BlockTreeBaseBurnt BlockTreeBaseBurnt = new BlockTreeBaseBurnt(65);

        public static readonly BlockCoalOre BlockCoalOre = new BlockCoalOre(66);
        public static readonly BlockCopperOre BlockCopperOre = new BlockCopperOre(67);
        public static readonly BlockTinOre BlockTinOre = new BlockTinOre(68);
        public static readonly BlockIronOre BlockIronOre = new BlockIronOre(69);
        public static readonly BlockSilverOre BlockSilverOre = new BlockSilverOre(70);
        public static readonly BlockGoldOre BlockGoldOre = new BlockGoldOre(71);
        public static readonly BlockMithrilOre BlockMithrilOre = new BlockMithrilOre(72);
        public static readonly BlockMineTrackGrass BlockMineTrackGrass = new BlockMineTrackGrass(75);
        public static readonly BlockMineTrackStone BlockMineTrackStone = new BlockMineTrackStone(76);
        public static readonly BlockWater BlockWater = new BlockWater(80);
        public static readonly BlockWaterFlowing BlockWaterFlowing = new BlockWaterFlowing(81);

        /// <summary>
        /// These blocks differ by tint colour and by flags: 96 passes CanWalkOn and 97 passes
        /// CanWalkThrough, while 95 and 98 pass none.
        /// </summary>
        public static readonly BlockProperties BlockTechnical95 = new BlockTechnical(95, new Color(1f, 0.6f, 0.6f));
        public static readonly BlockProperties BlockTechnical96 = new BlockTechnical(96, new Color(0.6f, 1f, 0.6f), BlockTechnical.Flags.CanWalkOn);
        public static readonly BlockProperties BlockTechnical97 = new BlockTechnical(97, new Color(0.6f, 0.6f, 1f), BlockTechnical.Flags.CanWalkThrough);
        public static readonly BlockProperties BlockTechnical98 = new BlockTechnical(98, new Color(1f, 1f, 1f));

        public static readonly BlockProperties SlopeStone = new SlopeStone(85);
        public static readonly BlockProperties SlopeGrass = new SlopeGrass(86);
        public static readonly BlockProperties SlopeDirt = new SlopeDirt(87);
        public static readonly BlockProperties SlopeSand = new SlopeSand(88);
        public static readonly BlockProperties SlopeCeramic = new SlopeCeramic(89);
        public static readonly BlockProperties SlopeWoodTile = new SlopeWoodTile(90);
        public static readonly BlockProperties SlopeThatch = new SlopeThatch(91);
        public static readonly BlockProperties SlopeCeramic2 = new SlopeCeramic2(92);

        private ushort blockID;

        /// <summary>
        /// Runs after all the static field initializers above, so it only fills slots no block
        /// claimed. Afterwards every ID from 0 to 255 maps to a non-null block, and an unused ID
        /// such as 3 gets a BlockTechnicalUnknown.
        /// </summary>
        static BlockProperties() {
            for (ushort i = 0; i < blocks.Length; i++) {
                if (blocks[i] == null) {
                    blocks[i] = new BlockTechnicalUnknown(i);
                }
            }
        }

        /// <summary>
        /// Once the static constructor has run, an unused ID returns its placeholder rather than
        /// null; an id outside 0 to 255 throws instead of returning null.
        /// </summary>
        public static BlockProperties fromID(int id) {
            if (blocks[id] != null) {
                return blocks[id];
            }
            return null;
        }

        /// <summary>
        /// Filled lazily by subclass overrides of getConstructingResource, as BlockSand does, so
        /// each instance builds its dictionary once.
        /// </summary>
        public Dictionary<Resource, ushort> constructionResources;
        public BlockProperties(ushort id) {
            // A placeholder slot may be claimed, which lets a block built after static
            // initialization replace a BlockTechnicalUnknown. Constructing a second real block
            // with the same ID throws.
            if (blocks[id] != null && !(blocks[id] is BlockTechnicalUnknown)) {
                throw new ArgumentException("Block ID " + id + " is already in use");
            }
            this.blockID = id;
            blocks[id] = this;
            // Registration needs the GUIManager instance to carry a DesignMenu component at the
            // moment any block is constructed, including during the class's static initialization.
            DesignMenu menu = AManager<GUIManager>.getInstance().GetComponent<DesignMenu>();
            // getConstructionType and getName are virtual calls made from the base constructor.
            // Overrides therefore run before the subclass constructor body and must not depend on
            // state it sets.
            eConstructionType type = getConstructionType();
            if (!menu.blockList.ContainsKey(type)) {
                menu.blockList.Add(type, new Dictionary<string, BlockGroup>());
            }
            string name = getName();
            if (!menu.blockList[type].ContainsKey(name)) {
                menu.blockList[type].Add(name, new BlockGroup());
            }
            // Blocks with the same construction type and name share one BlockGroup. A
            // later-constructed block of the same kind replaces the earlier one's full or slope
            // entry.
            if (this is ASlopeBlock) {
                menu.blockList[type][name].slope = this;
            }
            else {
                menu.blockList[type][name].full = this;
            }
        }

        public ushort getID() {
            return this.blockID;
        }
        public virtual eConstructionType getConstructionType() {
            return eConstructionType.NOBUILD;
        }
        public virtual float getDurability() {
            return 5f;
        }
        public virtual float getPathingCost() {
            return 1f;
        }
        public virtual int getMinimumRequiredLevel() {
            return 1;
        }
        public virtual KeyValuePair<int, uint>[] getDrops() {
            return new KeyValuePair<int, uint>[0];
        }
        public virtual Dictionary<Resource, ushort> getConstructingResource() {
            return null;
        }

        /// <summary>
        /// The model's name records which block ID built it, for example "Block (6)" for sand. If
        /// the caller passes a model named for another ID, its GameObject is destroyed and the
        /// reference cleared, so renderBlock starts from null. The result is stamped with this
        /// block's name so the next call can keep it.
        /// </summary>
        public BlockRenderCords getBlockRenderCords(IBlock block, ref Transform model) {
            string name = "Block (" + getID() + ")";
            if (model != null && model.name != name) {
                UnityEngine.Object.Destroy(model.gameObject);
                model = null;
            }
            BlockRenderCords render = renderBlock(block, ref model);
            if (model != null) {
                model.name = name;
            }
            return render;
        }
        /// <summary>
        /// The default draws nothing and returns null; the model reference is left as given.
        /// </summary>
        public virtual BlockRenderCords renderBlock(IBlock block, ref Transform model) {
            return null;
        }

        public virtual IBlockData[][] getVariations() {
            return null;
        }
        /// <summary>
        /// Builds a 4×4×4 preview cube filled entirely with this block, indexed [x, z, y]. Every
        /// cell shares the same data array reference from the chosen variation. variationIndex is
        /// only used when getVariations returns non-null, and an out-of-range index then throws.
        /// </summary>
        public virtual void getPreviewBlocks(int variationIndex, out BlockProperties[,,] blocks, out IBlockData[,,][] datas) {
            IBlockData[][] vars = getVariations();
            IBlockData[] data = null;
            if (vars != null) {
                data = getVariations()[variationIndex];
            }
            blocks = new BlockProperties[4, 4, 4];
            datas = new IBlockData[4, 4, 4][];
            for (int y = 0; y < 4; y++) {
                for (int x = 0; x < 4; x++) {
                    for (int z = 0; z < 4; z++) {
                        blocks[x, z, y] = this;
                        datas[x, z, y] = data;
                    }
                }
            }
        }
        public virtual bool isBuildable() {
            return false;
        }

        public virtual bool isTransparent() {
            return false;
        }
        public virtual float getFlamability() {
            return 0;
        }

        public virtual bool canUnitWalkThrough() {
            return false;
        }
        public virtual bool canUnitWalkOn() {
            return false;
        }

        /// <summary>
        /// The default name includes the ID, so each block that does not override it gets its own
        /// design-menu group, and the name matches the model name used in getBlockRenderCords.
        /// </summary>
        public virtual string getName() {
            return "Block (" + this.getID() + ")";
        }

        public virtual ATextureGroup getTextures() {
            return null;
        }
    }

    public class BlockSand : ATransitionSolidBlock {
        private ATextureGroup tex;

        private Rectangle[] uv = new Rectangle[8];

        public BlockSand(ushort id)
            : base(id) {
        }

        public override string getName() {
            return "Sand";
        }
        /// <summary>
        /// Drops a single pair of key 5 with count 4; key 5 is also the resource index used for
        /// construction below.
        /// </summary>
        public override KeyValuePair<int, uint>[] getDrops() {
            return new KeyValuePair<int, uint>[] { new KeyValuePair<int, uint>(5, 4) };
        }

        /// <summary>
        /// Built on first call and cached in the inherited field, so later calls return the same
        /// dictionary instance. It requires ResourceManager's resources to have an entry at index
        /// 5.
        /// </summary>
        public override Dictionary<Resource, ushort> getConstructingResource() {
            if (constructionResources == null) {
                constructionResources = new Dictionary<Resource, ushort>();
                constructionResources.Add(AManager<ResourceManager>.getInstance().resources[5], 4);
            }
            return constructionResources;
        }
        /// <summary>
        /// Lower than the default of 5.
        /// </summary>
        public override float getDurability() {
            return 3f;
        }
        public override eConstructionType getConstructionType() {
            return eConstructionType.TERRAIN;
        }

        /// <summary>
        /// Created on first request and cached per instance with priority 80, so repeated calls
        /// return the same texture group.
        /// </summary>
        public override ATextureGroup getTextures() {
            if (tex == null) {
                tex = new TextureGroupTransitionBasic("vanilla/sand", "sand") { name = "sand", priority = 80f };
            }
            return tex;
        }
    }
}
