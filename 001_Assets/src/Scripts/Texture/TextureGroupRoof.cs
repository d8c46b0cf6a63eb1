/*
 * Supplies roof textures from six slots, filled by files named after the group plus a letter.
 * GetTexture gives top faces a texture from slots 0 to 2, chosen by whether matching blocks
 * continue diagonally above and below along the direction set by the block's variant; all other
 * faces get slot 5. GetVerticalTransition draws slot 4 on a side face when the variant of the
 * block above has bits that fit that face, mirrored for one of two bit patterns. GetOverlay
 * returns slot 3.
 */
using System.Collections.Generic;
using System.IO;

namespace Timber_and_Stone.Texture
{
    using API;
    using Blocks;
    using BlockData;
    using Utility;

    class TextureGroupRoof : ATextureGroup, IVerticalTransition
    {
        /// <summary>
        /// Slot use: 0 to 2 for top faces, 3 for GetOverlay, 4 for GetVerticalTransition and 5 for
        /// all other faces.
        /// </summary>
        private List<Rectangle>[] tiles = new List<Rectangle>[6];

        public TextureGroupRoof(string dir, string name)
        {
            for (int i = 0; i < this.tiles.Length; i++)
            {
                this.tiles[i] = new List<Rectangle>();
            }

            this.LoadTextures(dir, name);
        }

        public TextureGroupRoof(string[] dirs, string name)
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
        /// The character after name minus 'A' picks the slot; characters past the six slots, and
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

            if ((bf & BlockFaces.PositiveY) > 0)
            {
                index = 1;
                var variant = block.getMeta<BlockDataVariant>();
                bool canTransitionA = false;
                bool canTransitionB = false;
                // Each listed variant names one neighbour diagonally above and one in the opposite
                // direction below; variants not listed leave both flags false and keep slot 1.
                switch ((uint)variant)
                {
                    case 1:
                    case 11:
                        canTransitionA = ATextureGroup.Equals(this, block.relative(-1, +1, -1).properties);
                        canTransitionB = ATextureGroup.Equals(this, block.relative(+1, -1, +1).properties);
                        break;
                    case 2:
                    case 7:
                        canTransitionA = ATextureGroup.Equals(this, block.relative(-1, +1, +1).properties);
                        canTransitionB = ATextureGroup.Equals(this, block.relative(+1, -1, -1).properties);
                        break;
                    case 3:
                        canTransitionA = ATextureGroup.Equals(this, block.relative(-1, +1, 0).properties);
                        canTransitionB = ATextureGroup.Equals(this, block.relative(+1, -1, 0).properties);
                        break;
                    case 4:
                    case 14:
                        canTransitionA = ATextureGroup.Equals(this, block.relative(+1, +1, +1).properties);
                        canTransitionB = ATextureGroup.Equals(this, block.relative(-1, -1, -1).properties);
                        break;
                    case 6:
                        canTransitionA = ATextureGroup.Equals(this, block.relative(0, +1, +1).properties);
                        canTransitionB = ATextureGroup.Equals(this, block.relative(0, -1, -1).properties);
                        break;
                    case 8:
                    case 13:
                        canTransitionA = ATextureGroup.Equals(this, block.relative(+1, +1, -1).properties);
                        canTransitionB = ATextureGroup.Equals(this, block.relative(-1, -1, +1).properties);
                        break;
                    case 9:
                        canTransitionA = ATextureGroup.Equals(this, block.relative(0, +1, -1).properties);
                        canTransitionB = ATextureGroup.Equals(this, block.relative(0, -1, +1).properties);
                        break;
                    case 12:
                        canTransitionA = ATextureGroup.Equals(this, block.relative(+1, +1, 0).properties);
                        canTransitionB = ATextureGroup.Equals(this, block.relative(-1, -1, 0).properties);
                        break;
                }
                // Slot 0 when both neighbours match, slot 2 when only the upper one matches, and
                // slot 1 otherwise, including when only the lower one matches. Example: variant 3
                // with a matching block at (-1,+1,0) but not at (+1,-1,0) gives slot 2.
                if (canTransitionA)
                    index = canTransitionB ? 0 : 2;
            }
            else
            {
                // Every face without the PositiveY flag, the bottom included, uses slot 5.
                index = 5;
            }

            if (this.tiles[index].Count == 0)
            {
                return new STVector();
            }
            return new STVector(this.tiles[index][(int)((uint)TextureHash(block.coordinate, bf) % (uint)this.tiles[index].Count)]);
        }

        /// <summary>
        /// Works only on side faces and reads the variant of the block above, not this one; a
        /// missing variant gives an empty STVector.
        /// </summary>
        public STVector GetVerticalTransition(IBlock block, BlockFaces bf)
        {

            if ((bf & (BlockFaces.PositiveX | BlockFaces.PositiveZ | BlockFaces.NegativeX | BlockFaces.NegativeZ)) == 0)
                return new STVector();

            // From here on, block is the upper neighbour, so the hash below uses its coordinate.
            block = block.relative(0, +1, 0);
            BlockDataVariant bdv = block.getMeta<BlockDataVariant>();
            if (bdv == null)
                return new STVector();
            uint dataVariant = bdv.variant;

            bool flipTexture = false;
            int index = 4;

            // Each face tests its own two-bit mask of the upper variant: one value draws the
            // texture as is, the other mirrors it, and anything else returns empty. Example for
            // PositiveX: variant 4 draws unmirrored, 8 draws mirrored, and 12 or 0 draws nothing.
            if ((bf & BlockFaces.PositiveX) > 0)
            {
                if ((dataVariant & 0xC) == 0x8)
                {
                    flipTexture = true;
                }
                else if ((dataVariant & 0xC) == 0x4)
                {
                }
                else
                    return new STVector();
            }

            // If bf carries several side flags, each of their tests must pass, and a mirror set by
            // any of them stays set.
            if ((bf & BlockFaces.NegativeX) > 0)
            {
                if ((dataVariant & 0x3) == 0x2)
                {
                    flipTexture = true;
                }
                else if ((dataVariant & 0x3) == 0x1)
                {
                }
                else
                    return new STVector();
            }

            if ((bf & BlockFaces.PositiveZ) > 0)
            {
                if ((dataVariant & 0x6) == 0x4)
                {
                    flipTexture = true;
                }
                else if ((dataVariant & 0x6) == 0x2)
                {
                }
                else
                    return new STVector();
            }

            if ((bf & BlockFaces.NegativeZ) > 0)
            {
                // For NegativeZ the mask is 0x9, bits 1 and 8; for example, variant 1 mirrors,
                // variant 8 draws unmirrored and 9 draws nothing.
                if ((dataVariant & 0x9) == 0x1)
                {
                    flipTexture = true;
                }
                else if ((dataVariant & 0x9) == 0x8)
                {
                }
                else
                    return new STVector();
            }

            if (this.tiles[index].Count == 0)
            {
                return new STVector();
            }

            // The hash includes the face, and the uint casts keep the remainder non-negative
            // before MirrorX is applied on request.
            STVector vec = new STVector(this.tiles[index][(int)((uint)TextureHash(block.coordinate, bf) % (uint)this.tiles[index].Count)]);
            if (flipTexture)
                vec = vec.MirrorX();
            return vec;
        }

        /// <summary>
        /// Returns a slot 3 variant hashed by coordinate only, mirrored when the caller asks; an
        /// empty slot gives a default STVector.
        /// </summary>
        public STVector GetOverlay(IBlock block, bool flipTexture)
        {
            int index = 3;
            if (this.tiles[index].Count == 0)
            {
                return new STVector();
            }

            STVector vec = new STVector(this.tiles[index][(int)((uint)TextureHash(block.coordinate) % (uint)this.tiles[index].Count)]);
            if (flipTexture)
                vec = vec.MirrorX();
            return vec;
        }
    }
}
