/*
 * Loads every texture file whose name starts with the prefix into one list, then gives each block
 * one of them chosen by hashing its coordinate.
 */
using System;
using System.Collections.Generic;

namespace Timber_and_Stone.Texture {
    class TextureGroupWeeds : ATextureGroup {
        List<Utility.Rectangle> tiles = new List<Utility.Rectangle>();

        public TextureGroupWeeds(string dir, string name) {
            LoadTextures(dir, name);
        }

        void LoadTextures(string dir, string name) {
            string[] files = TextureManager.TexturesDir(dir);
            foreach (string file in files) {
                Utility.Rectangle r;
                string fileName = System.IO.Path.GetFileName(file);
                // Unlike the stone group, any suffix or none is accepted, and all matches go into
                // one list.
                if (!fileName.StartsWith(name))
                    continue;
                {
                    if (AManager<TextureManager>.getInstance().GetTexture(file, out r))
                        tiles.Add(r);
                }
            }
        }

        public override Utility.STVector GetTexture(API.IBlock block, Blocks.BlockFaces bf) {
            Utility.Rectangle rec = null;
            if (tiles.Count != 0) {
                // The hash always uses PositiveY, so every face of a block shows the same tile.
                // With no tiles loaded, an empty STVector is returned.
                rec = tiles[TextureHashMod(block.coordinate, Blocks.BlockFaces.PositiveY, tiles.Count)];
            }

            if (rec == null)
                return new Utility.STVector();
            return new Utility.STVector(rec);
        }
    }
}
