/*
 * Picks one texture list for top and bottom faces and another for side faces, choosing a variant
 * within each by a hash of the block coordinate, so a given block gets the same variant on every
 * call.
 */
using System.Collections.Generic;

namespace Timber_and_Stone.Texture
{
    using API;
    using Blocks;
    using Utility;

    class TBTextureGroup : ATextureGroup
    {
        private List<STVector> tilesTop = new List<STVector>();
        private List<STVector> tilesSide = new List<STVector>();

        /// <summary>
        /// Either array may be null; names the TextureManager cannot resolve are skipped, so a list
        /// can end up empty.
        /// </summary>
        public TBTextureGroup(string[] tBase, string[] tSide)
        {
            TextureManager tm = TextureManager.getInstance();

            STVector tmp;

            if (tBase != null)
            {
                foreach (string s in tBase)
                {
                    if (tm.GetTexture(s, out tmp))
                    {
                        this.tilesTop.Add(tmp);
                    }
                }
            }

            if (tSide != null)
            {
                foreach (string s in tSide)
                {
                    if (tm.GetTexture(s, out tmp))
                    {
                        this.tilesSide.Add(tmp);
                    }
                }
            }
        }

        public override STVector GetTexture(IBlock block, BlockFaces bf)
        {
            // Faces with either Y flag use the top list and every other face uses the side list;
            // an empty list yields a default STVector.
            if ((bf & (BlockFaces.PositiveY | BlockFaces.NegativeY)) > 0)
            {
                if (this.tilesTop.Count == 0)
                {
                    return new STVector();
                }
                // The uint casts keep the remainder non-negative even when the hash is negative.
                return this.tilesTop[(int)((uint)TextureHash(block.coordinate) % (uint)this.tilesTop.Count)];
            }
            else
            {
                if (this.tilesSide.Count == 0)
                {
                    return new STVector();
                }
                return this.tilesSide[(int)((uint)TextureHash(block.coordinate) % (uint)this.tilesSide.Count)];
            }
        }
    }
}
