/*
 * Chooses field stone textures for a block based on which neighbours have identical properties.
 * Side faces add a below-neighbour bit to two horizontal-neighbour bits to get a value from 0 to
 * 7. LUT turns that value into a letter code, and subtracting 65 gives one of 13 tile slots,
 * filled from files named after the group plus a letter. Top faces use slot 0, bottom faces use
 * slot 1, and a hash of the coordinate and face picks the variant within a slot.
 */
using System.Collections.Generic;
using System.IO;

namespace Timber_and_Stone.Texture
{
    using API;
    using Blocks;
    using Utility;

    class TextureGroupFieldStone : ATextureGroup
    {
        private List<Rectangle>[] tiles = new List<Rectangle>[13];

        public TextureGroupFieldStone(string dir, string name)
        {
            for (int i = 0; i < this.tiles.Length; i++)
            {
                this.tiles[i] = new List<Rectangle>();
            }

            this.LoadTextures(dir, name);
        }

        public TextureGroupFieldStone(string[] dirs, string name)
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
        /// Indexed by below (1) plus the two side neighbours (2 and 4). For example, no matching
        /// neighbours gives 73, which is slot 8, and all three matching gives 66, which is slot 1.
        /// </summary>
        private static int[] LUT = new int[] { 73, 72, 68, 67, 70, 71, 69, 66 };

        /// <summary>
        /// The character after name minus 'A' picks the slot; characters past the 13 slots, and
        /// files the TextureManager cannot load, are skipped.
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
            int index = 0;
            if ((bf & (BlockFaces.PositiveX | BlockFaces.NegativeX)) > 0)
            {
                // Neighbours match only when their properties compare equal with ==, not through
                // ATextureGroup.Equals, and the block above is not consulted.
                if (block.properties == block.relative(0, -1, 0).properties)
                {
                    index += 1;
                }
                if (bf == BlockFaces.PositiveX)
                {
                    if (block.properties == block.relative(0, 0, -1).properties)
                    {
                        index += 2;
                    }
                    if (block.properties == block.relative(0, 0, 1).properties)
                    {
                        index += 4;
                    }
                }
                else
                {
                    // The z offsets are mirrored for NegativeX, so bits 2 and 4 keep the same
                    // place on the face as seen from outside.
                    if (block.properties == block.relative(0, 0, 1).properties)
                    {
                        index += 2;
                    }
                    if (block.properties == block.relative(0, 0, -1).properties)
                    {
                        index += 4;
                    }
                }

                // Turns the LUT letter code into a slot by subtracting 65, matching the
                // subtraction of 'A' in LoadTextures.
                index = index < LUT.Length ? LUT[index] - 65 : 1;
            }
            else if ((bf & (BlockFaces.PositiveZ | BlockFaces.NegativeZ)) > 0)
            {
                if (block.properties == block.relative(0, -1, 0).properties)
                {
                    index += 1;
                }
                if (bf == BlockFaces.PositiveZ)
                {
                    if (block.properties == block.relative(1, 0, 0).properties)
                    {
                        index += 2;
                    }
                    if (block.properties == block.relative(-1, 0, 0).properties)
                    {
                        index += 4;
                    }
                }
                else
                {
                    if (block.properties == block.relative(-1, 0, 0).properties)
                    {
                        index += 2;
                    }
                    if (block.properties == block.relative(1, 0, 0).properties)
                    {
                        index += 4;
                    }
                }

                index = index < LUT.Length ? LUT[index] - 65 : 1;
            }
            else if ((bf & BlockFaces.PositiveY) > 0)
            {
                index = 0;
            }
            else
            {
                // Bottom faces, and any face value that matches none of the tests above, use slot
                // 1.
                index = 1;
            }

            // An empty slot yields a default STVector; otherwise the uint casts keep the hash
            // remainder non-negative.
            if (this.tiles[index].Count == 0)
            {
                return new STVector();
            }
            return new STVector(this.tiles[index][(int)((uint)TextureHash(block.coordinate, bf) % (uint)this.tiles[index].Count)]);
        }
    }
}
