/*
 * Builds stone block textures from image files that are sorted into ten lists by the letter after
 * a shared name prefix. The constructors fill the lists through LoadTextures, from one directory
 * or several in turn, and GetTexture and GetTransition then only read them. GetTexture gives top
 * and bottom faces either a whole base tile or one quarter of a larger tile spread over a 2x2
 * group of blocks. Side faces get a base tile. GetTransition picks edge overlays, some of them
 * mirrored, from the remaining lists.
 */
using System;
using System.Collections.Generic;

namespace Timber_and_Stone.Texture {
    class TextureGroupTransitionStone : ATransitionTextureGroup {
        /// <summary>
        /// Indexed by the letter right after the name prefix minus 'A', so 'A' files fill slot 0
        /// and 'J' files fill slot 9. Slot 0 holds base tiles, slot 1 the tiles split across 2x2
        /// groups, and slots 2 to 9 the transition overlays.
        /// </summary>
        List<Utility.Rectangle>[] tiles = new List<Utility.Rectangle>[10];

        public TextureGroupTransitionStone(string dir, string name) {
            for (int i = 0; i < tiles.Length; i++)
                tiles[i] = new List<Utility.Rectangle>();
            LoadTextures(dir, name);
        }

        public TextureGroupTransitionStone(string[] dirs, string name) {
            for (int i = 0; i < tiles.Length; i++)
                tiles[i] = new List<Utility.Rectangle>();
            // Files from every directory are appended to the same lists, so later directories add
            // variants rather than replacing earlier ones.
            foreach (string dir in dirs)
                LoadTextures(dir, name);
        }

        void LoadTextures(string dir, string name) {
            string[] files = TextureManager.TexturesDir(dir);
            foreach (string file in files) {
                Utility.Rectangle r;
                string fileName = System.IO.Path.GetFileName(file);
                if (!fileName.StartsWith(name))
                    continue;
                // A file named exactly the prefix has no letter to sort by and is skipped.
                if (fileName.Length <= name.Length)
                    continue;
                {
                    // For example, name "stone" and file "stoneC.png" give 'C' - 'A' = 2. A
                    // lower-case letter or a digit falls outside 0..9 and the file is dropped.
                    int charA = fileName[name.Length] - 'A';
                    if (charA < 0 || charA >= tiles.Length)
                        continue;
                    // Only textures that the manager reports as found are added; a failed lookup
                    // leaves the list unchanged.
                    if (AManager<TextureManager>.getInstance().GetTexture(file, out r))
                        tiles[charA].Add(r);
                }
            }
        }

        public override Utility.STVector GetTexture(API.IBlock block, Blocks.BlockFaces bf) {
            Vector3i coord = block.coordinate.absolute;
            Utility.Rectangle rec = null;
            // Top and bottom faces both take the 2x2 path; any other face goes to the side branch.
            if ((bf & ((Blocks.BlockFaces.PositiveY) | (Blocks.BlockFaces.NegativeY))) != 0) {
                //top
                int value = (int)(((uint)((coord.x * 2 + coord.z))) % 5);
                // The unsigned cast keeps a negative 2x + z from giving a negative remainder, so
                // value is always 0..4. A 2x2 group lines up from a value-1 block: (x,z) = (0,1)
                // gives 1, (0,2) gives 2, (1,1) gives 3 and (1,2) gives 4. Blocks with value 0
                // never join a group.
                switch (value) {
                    // Each case checks the three other blocks of its group by comparing
                    // properties. If any differs, the block drops to value 0 and shows a whole
                    // base tile.
                    case 1:
                        if (block.relative(0, 0, 1).properties != block.properties
                            || block.relative(1, 0, 0).properties != block.properties
                            || block.relative(1, 0, 1).properties != block.properties)
                            value = 0;
                        break;
                    case 2:
                        if (block.relative(0, 0, -1).properties != block.properties
                            || block.relative(1, 0, 0).properties != block.properties
                            || block.relative(1, 0, -1).properties != block.properties)
                            value = 0;
                        break;
                    case 3:
                        if (block.relative(0, 0, 1).properties != block.properties
                            || block.relative(-1, 0, 0).properties != block.properties
                            || block.relative(-1, 0, 1).properties != block.properties)
                            value = 0;
                        break;
                    case 4:
                        if (block.relative(0, 0, -1).properties != block.properties
                            || block.relative(-1, 0, 0).properties != block.properties
                            || block.relative(-1, 0, -1).properties != block.properties)
                            value = 0;
                        break;
                }
                // Cases 2 to 4 hash the coordinate of the group's value-1 corner. That way all
                // four blocks pick the same tile from slot 1, and each draws a different quarter
                // of it.
                switch (value) {
                    case 1:
                        // If slot 1 is empty, rec stays null and the face gets an empty STVector;
                        // it does not fall back to slot 0.
                        if (tiles[1].Count != 0) {
                            rec = tiles[1][TextureHashMod(block.coordinate, Blocks.BlockFaces.PositiveY, tiles[1].Count)];
                            // Value 1 takes the quarter at the rectangle's minimum corner. Values
                            // 2, 3 and 4 shift by half the height, half the width, or both.
                            rec = new Utility.Rectangle(rec.xMin, rec.yMin, rec.width / 2, rec.height / 2);
                        }
                        break;
                    case 2:
                        if (tiles[1].Count != 0) {
                            rec = tiles[1][TextureHashMod(block.coordinate + new Vector3i(0, 0, -1), Blocks.BlockFaces.PositiveY, tiles[1].Count)];
                            rec = new Utility.Rectangle(rec.xMin, rec.yMin + rec.height / 2, rec.width / 2, rec.height / 2);
                        }
                        break;
                    case 3:
                        if (tiles[1].Count != 0) {
                            rec = tiles[1][TextureHashMod(block.coordinate + new Vector3i(-1, 0, 0), Blocks.BlockFaces.PositiveY, tiles[1].Count)];
                            rec = new Utility.Rectangle(rec.xMin + rec.width / 2, rec.yMin, rec.width / 2, rec.height / 2);
                        }
                        break;
                    case 4:
                        if (tiles[1].Count != 0) {
                            rec = tiles[1][TextureHashMod(block.coordinate + new Vector3i(-1, 0, -1), Blocks.BlockFaces.PositiveY, tiles[1].Count)];
                            rec = new Utility.Rectangle(rec.xMin + rec.width / 2, rec.yMin + rec.height / 2, rec.width / 2, rec.height / 2);
                        }
                        break;
                    case 0:
                        if (tiles[0].Count != 0) {
                            rec = tiles[0][TextureHashMod(block.coordinate, Blocks.BlockFaces.PositiveY, tiles[0].Count)];
                        }
                        break;
                }
            } else {
                //sides
                if (tiles[0].Count != 0) {
                    // This uses the same arguments as case 0, hashing with PositiveY rather than
                    // bf. So every side of a block shows the same base tile as an ungrouped top.
                    rec = tiles[0][TextureHashMod(block.coordinate, Blocks.BlockFaces.PositiveY, tiles[0].Count)];
                }
            }

            // When no matching tiles were loaded, rec stays null and a default STVector is
            // returned.
            if (rec == null)
                return new Utility.STVector();
            return new Utility.STVector(rec);
        }

        public override Utility.STVector GetTransition(API.IBlock block, Blocks.BlockFaces bf, ETransition t) {
            // Unlike GetTexture, this hash includes the actual face, so different faces of one
            // block can pick different overlays. The uint cast keeps the modulo index
            // non-negative.
            uint hash = (uint)TextureHash(block.coordinate, bf);
            // Transitions A to H map to slots 2 to 9 in order. Em to Hm reuse slots 6 to 9 and
            // mirror them with MirrorXY, so they need no files of their own.
            switch (t) {
                case ETransition.A:
                    if (tiles[2].Count != 0)
                        return new Utility.STVector(tiles[2][(int)(hash % tiles[2].Count)]);
                    break;
                case ETransition.B:
                    if (tiles[3].Count != 0)
                        return new Utility.STVector(tiles[3][(int)(hash % tiles[3].Count)]);
                    break;
                case ETransition.C:
                    if (tiles[4].Count != 0)
                        return new Utility.STVector(tiles[4][(int)(hash % tiles[4].Count)]);
                    break;
                case ETransition.D:
                    if (tiles[5].Count != 0)
                        return new Utility.STVector(tiles[5][(int)(hash % tiles[5].Count)]);
                    break;
                case ETransition.E:
                    if (tiles[6].Count != 0)
                        return new Utility.STVector(tiles[6][(int)(hash % tiles[6].Count)]);
                    break;
                case ETransition.F:
                    if (tiles[7].Count != 0)
                        return new Utility.STVector(tiles[7][(int)(hash % tiles[7].Count)]);
                    break;
                case ETransition.G:
                    if (tiles[8].Count != 0)
                        return new Utility.STVector(tiles[8][(int)(hash % tiles[8].Count)]);
                    break;
                case ETransition.H:
                    if (tiles[9].Count != 0)
                        return new Utility.STVector(tiles[9][(int)(hash % tiles[9].Count)]);
                    break;
                case ETransition.Em:
                    if (tiles[6].Count != 0)
                        return new Utility.STVector(tiles[6][(int)(hash % tiles[6].Count)]).MirrorXY();
                    break;
                case ETransition.Fm:
                    if (tiles[7].Count != 0)
                        return new Utility.STVector(tiles[7][(int)(hash % tiles[7].Count)]).MirrorXY();
                    break;
                case ETransition.Gm:
                    if (tiles[8].Count != 0)
                        return new Utility.STVector(tiles[8][(int)(hash % tiles[8].Count)]).MirrorXY();
                    break;
                case ETransition.Hm:
                    if (tiles[9].Count != 0)
                        return new Utility.STVector(tiles[9][(int)(hash % tiles[9].Count)]).MirrorXY();
                    break;
            }
            // Reached when the chosen slot is empty or t matches none of the cases.
            return new Utility.STVector();
        }
    }
}
