/*
 * Chooses brick textures that join up with matching neighbours. The constructors fill 18 tile
 * slots from image files, using the letter after the group name to pick the slot. GetTexture
 * builds a neighbour bitmask for the face, turns it into a letter code through LUT or
 * CalculateTexuture, and subtracts 65 to get a slot. It then picks one variant in that slot by
 * hashing the coordinate and the face. Pillar blocks look only above and below, Trimless blocks
 * use slot 0, and TextureEqual decides which neighbours count as joined.
 */
using System.Collections.Generic;
using System.IO;

namespace Timber_and_Stone.Texture
{
    using API;
    using Blocks;
    using BlockData;
    using Utility;

    class TextureGroupBrick : ATextureGroup
    {
        /// <summary>
        /// Holds one list per slot from 0 to 17; both constructors create every list before
        /// loading, so a lookup never meets a null list.
        /// </summary>
        private List<Rectangle>[] tiles = new List<Rectangle>[18];

        public TextureGroupBrick(string dir, string name)
        {
            for (int i = 0; i < this.tiles.Length; i++)
            {
                this.tiles[i] = new List<Rectangle>();
            }

            this.LoadTextures(dir, name);
        }

        /// <summary>
        /// Loads the same name from each directory in turn, so matching files from all of them pile
        /// up in the same slots.
        /// </summary>
        public TextureGroupBrick(string[] dirs, string name)
        {
            for (int i = 0; i < this.tiles.Length; i++)
            {
                this.tiles[i] = new List<Rectangle>();
            }

            foreach (string s in dirs)
            {
                this.LoadTextures(s, name);
            }
        }

        /// <summary>
        /// Indexed by a four-bit mask of the up (1), down (2) and two side neighbours (4, 8); each
        /// entry is a letter code that becomes a slot after subtracting 65. For example, mask 12
        /// (both sides, nothing above or below) gives 82, which is slot 17, and mask 15 gives 65,
        /// which is slot 0.
        /// </summary>
        private static int[] LUT = new int[] { 74, 76, 74, 75, 82, 70, 68, 69, 82, 72, 66, 73, 82, 71, 67, 65 };

        /// <summary>
        /// Takes only files named name plus at least one more character; that character minus 'A'
        /// is the slot, and characters outside the 18 slots, or files the TextureManager cannot
        /// load, are skipped without notice.
        /// </summary>
        private void LoadTextures(string dir, string name)
        {
            string[] files = TextureManager.TexturesDir(dir);
            foreach (string file in files)
            {
                string filename = Path.GetFileName(file);
                if (!filename.StartsWith(name))
                {
                    continue;
                }
                if (filename.Length <= name.Length)
                {
                    continue;
                }
                int pos = filename[name.Length] - 'A';
                if (pos < 0 || pos >= this.tiles.Length)
                {
                    continue;
                }
                Rectangle tmp;
                if (TextureManager.getInstance().GetTexture(file, out tmp))
                {
                    this.tiles[pos].Add(tmp);
                }
            }
        }

        public override STVector GetTexture(IBlock block, BlockFaces bf)
        {
            // Stays 0 for Trimless blocks, which skip both branches below and so draw from slot 0
            // on every face.
            int index = 0;
            BlockDataTextureVariant variant = block.getMeta<BlockDataTextureVariant>();

            // Pillar side faces ignore horizontal neighbours: only above (1) and below (2) feed
            // LUT. For example, a pillar with joined blocks above and below gives LUT[3] = 75,
            // which is slot 10.
            if (variant != null && variant.checkVariant(TextureVariant.Pillar))
            {
                if ((bf & (BlockFaces.PositiveX | BlockFaces.NegativeX)) > 0)
                {
                    if (this.TextureEqual(block, 0, 1, 0))
                    {
                        index += 1;
                    }
                    if (this.TextureEqual(block, 0, -1, 0))
                    {
                        index += 2;
                    }
                    index = LUT[index];
                    index -= 65;
                }
                else if ((bf & (BlockFaces.PositiveZ | BlockFaces.NegativeZ)) > 0)
                {
                    if (this.TextureEqual(block, 0, 1, 0))
                    {
                        index += 1;
                    }
                    if (this.TextureEqual(block, 0, -1, 0))
                    {
                        index += 2;
                    }
                    index = LUT[index];
                    index -= 65;
                }
                else
                {
                    // Top and bottom faces of a pillar always use slot 12.
                    index = 12;
                }
            }
            else if (variant == null || !variant.checkVariant(TextureVariant.Trimless))
            {
                // Trimmed side faces build an eight-bit mask: up 1, down 2, the two horizontal
                // neighbours 4 and 8, the two upper diagonals 16 and 32, and the two lower
                // diagonals 64 and 128.
                if ((bf & (BlockFaces.PositiveX | BlockFaces.NegativeX)) > 0)
                {
                    if (this.TextureEqual(block, 0, 1, 0))
                    {
                        index += 1;
                    }

                    if (this.TextureEqual(block, 0, -1, 0))
                    {
                        index += 2;
                    }

                    if (bf == BlockFaces.PositiveX)
                    {
                        if (this.TextureEqual(block, 0, 0, -1))
                        {
                            index += 4;
                        }
                        if (this.TextureEqual(block, 0, 0, 1))
                        {
                            index += 8;
                        }
                        if (this.TextureEqual(block, 0, 1, -1))
                        {
                            index += 16;
                        }
                        if (this.TextureEqual(block, 0, 1, 1))
                        {
                            index += 32;
                        }
                        if (this.TextureEqual(block, 0, -1, -1))
                        {
                            index += 64;
                        }
                        if (this.TextureEqual(block, 0, -1, 1))
                        {
                            index += 128;
                        }
                    }
                    else
                    {
                        // The z offsets are mirrored against the PositiveX case because the
                        // opposite face is seen from the other side, so each bit keeps the same
                        // place on the face.
                        if (this.TextureEqual(block, 0, 0, 1))
                        {
                            index += 4;
                        }
                        if (this.TextureEqual(block, 0, 0, -1))
                        {
                            index += 8;
                        }
                        if (this.TextureEqual(block, 0, 1, 1))
                        {
                            index += 16;
                        }
                        if (this.TextureEqual(block, 0, 1, -1))
                        {
                            index += 32;
                        }
                        if (this.TextureEqual(block, 0, -1, 1))
                        {
                            index += 64;
                        }
                        if (this.TextureEqual(block, 0, -1, -1))
                        {
                            index += 128;
                        }
                    }
                    // Rewrites the eight-bit mask in place as a slot number.
                    this.CalculateTexuture(ref index);
                }
                else if ((bf & (BlockFaces.PositiveZ | BlockFaces.NegativeZ)) > 0)
                {
                    if (this.TextureEqual(block, 0, 1, 0))
                    {
                        index += 1;
                    }

                    if (this.TextureEqual(block, 0, -1, 0))
                    {
                        index += 2;
                    }

                    if (bf == BlockFaces.PositiveZ)
                    {
                        if (this.TextureEqual(block, 1, 0, 0))
                        {
                            index += 4;
                        }
                        if (this.TextureEqual(block, -1, 0, 0))
                        {
                            index += 8;
                        }
                        if (this.TextureEqual(block, 1, 1, 0))
                        {
                            index += 16;
                        }
                        if (this.TextureEqual(block, -1, 1, 0))
                        {
                            index += 32;
                        }
                        if (this.TextureEqual(block, 1, -1, 0))
                        {
                            index += 64;
                        }
                        if (this.TextureEqual(block, -1, -1, 0))
                        {
                            index += 128;
                        }
                    }
                    else
                    {
                        // Mirrored x offsets for NegativeZ, in the same way as the NegativeX
                        // branch.
                        if (this.TextureEqual(block, -1, 0, 0))
                        {
                            index += 4;
                        }
                        if (this.TextureEqual(block, 1, 0, 0))
                        {
                            index += 8;
                        }
                        if (this.TextureEqual(block, -1, 1, 0))
                        {
                            index += 16;
                        }
                        if (this.TextureEqual(block, 1, 1, 0))
                        {
                            index += 32;
                        }
                        if (this.TextureEqual(block, -1, -1, 0))
                        {
                            index += 64;
                        }
                        if (this.TextureEqual(block, 1, -1, 0))
                        {
                            index += 128;
                        }
                    }

                    this.CalculateTexuture(ref index);
                }
                else
                {
                    // Top and bottom faces of trimmed, non-pillar blocks also use slot 12.
                    index = 12;
                }
            }

            // A slot with no loaded files yields a default STVector rather than failing.
            if (this.tiles[index].Count == 0)
            {
                return new STVector();
            }
            // The hash takes the face as well as the coordinate; the uint casts keep the remainder
            // non-negative.
            return new STVector(this.tiles[index][(int)((uint)TextureHash(block.coordinate, bf) % (uint)this.tiles[index].Count)]);
        }

        /// <summary>
        /// A neighbour counts as joined only when ATextureGroup.Equals accepts its properties for
        /// this group. After that, two Pillar blocks always join, and otherwise a Trimless
        /// neighbour never joins. The Pillar test comes first, so a neighbour that is both Pillar
        /// and Trimless still joins a pillar.
        /// </summary>
        private bool TextureEqual(IBlock block, int x, int y, int z)
        {
            IBlock tmp = block.relative(x, y, z);
            if (!ATextureGroup.Equals(this, tmp.properties))
            {
                return false;
            }

            BlockDataTextureVariant variantBlock = block.getMeta<BlockDataTextureVariant>();

            BlockDataTextureVariant variantTmp = tmp.getMeta<BlockDataTextureVariant>();
            if (variantTmp != null && variantTmp.checkVariant(TextureVariant.Pillar) && variantBlock != null && variantBlock.checkVariant(TextureVariant.Pillar))
            {
                return true;
            }

            if (variantTmp != null && variantTmp.checkVariant(TextureVariant.Trimless))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gives explicit cases for masks where diagonal neighbours change the result and sends
        /// every other mask to LUT, using only its four direct-neighbour bits. Every code produced
        /// lies between 65 and 82, so the final subtraction always gives a slot from 0 to 17.
        /// </summary>
        private void CalculateTexuture(ref int mask)
        {
            switch (mask)
            {
                // Example: 127 is every neighbour except the lower diagonal on bit 128, which
                // gives code 78 and slot 13.
                case 127:
                    mask = 78;
                    break;
                case 191:
                    mask = 79;
                    break;
                case 223:
                    mask = 81;
                    break;
                case 239:
                    mask = 80;
                    break;
                case 63:
                    mask = 71;
                    break;
                case 207:
                case 13:
                    mask = 67;
                    break;
                case 29:
                    mask = 70;
                    break;
                case 45:
                    mask = 72;
                    break;
                case 23:
                    mask = 70;
                    break;
                case 43:
                    mask = 72;
                    break;
                case 71:
                case 69:
                case 7:
                    mask = 68;
                    break;
                case 139:
                case 137:
                case 11:
                    mask = 66;
                    break;
                case 5:
                case 9:
                    mask = 76;
                    break;
                case 78:
                    mask = 68;
                    break;
                case 142:
                    mask = 66;
                    break;
                case 175:
                    mask = 73;
                    break;
                case 95:
                    mask = 69;
                    break;
                case 110:
                case 111:
                    mask = 68;
                    break;
                case 158:
                case 159:
                    mask = 66;
                    break;
                // A fully surrounded face, mask 255, lands here: 255 & 0xF is 15, LUT gives 65,
                // and the slot is 0, the same slot Trimless blocks use.
                default:
                    mask = LUT[mask & 0xF];
                    break;
            }
            mask -= 65;
        }
    }
}
