/*
 * Holds three stages of crop textures, loaded from files whose letter after the group name gives
 * the stage, and returns a hashed variant for a requested stage.
 */
using System.Collections.Generic;
using System.IO;

namespace Timber_and_Stone.Texture
{
    using API;
    using Blocks;
    using Utility;

    class TextureGroupCrop : ATextureGroup
    {
        private List<Rectangle>[] tiles = new List<Rectangle>[3];

        public TextureGroupCrop(string dir, string name)
        {
            for (int i = 0; i < this.tiles.Length; i++)
            {
                this.tiles[i] = new List<Rectangle>();
            }

            this.LoadTextures(dir, name);
        }

        /// <summary>
        /// Uses the same file naming as the other groups: the character after name minus 'A' picks
        /// a stage from 0 to 2, and all other files are skipped.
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

        /// <summary>
        /// Out-of-range stages and stages with no loaded files both yield a default STVector.
        /// TextureHashMod is always given PositiveY, so the face plays no part in choosing the
        /// variant.
        /// </summary>
        public STVector GetTexture(IBlock block, int stage)
        {
            Rectangle tmp = null;
            if (stage >= 0 && stage < this.tiles.Length && this.tiles[stage].Count != 0)
            {
                tmp = this.tiles[stage][TextureHashMod(block.coordinate, BlockFaces.PositiveY, this.tiles[stage].Count)];
            }
            if (tmp == null)
            {
                return new STVector();
            }
            return new STVector(tmp);
        }

        /// <summary>
        /// Reads the face flag's numeric value as the stage, so only faces whose value is 0, 1 or 2
        /// can get a texture.
        /// </summary>
        public override STVector GetTexture(IBlock block, BlockFaces bf)
        {
            return this.GetTexture(block, (int)bf);
        }
    }
}
