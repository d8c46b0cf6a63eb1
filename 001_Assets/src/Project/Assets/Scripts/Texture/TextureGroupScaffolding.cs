/*
 * Chooses texture rectangles for scaffolding blocks so that blocks pair up along each axis, with
 * the pairs running odd coordinate then the next even one. Each block then draws its half or
 * quarter of a tile that the pair shares. The constructors sort loaded images into six lists by
 * the letter after the group name, A to F. GetTexture reads nearby blocks through block.relative
 * to choose a list. Top faces use D, or E as a bridge. Side faces use B or C, and fall back to A
 * when the vertical pair test fails, and any other face uses F. Each branch returns an empty
 * STVector when its list is empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Timber_and_Stone.API;
using Timber_and_Stone.Blocks;
using Timber_and_Stone.Utility;

namespace Timber_and_Stone.Texture
{
	class TextureGroupScaffolding : ATextureGroup
	{
		/// <summary>
		/// One list per file letter: index 0 holds name+'A' files and index 5 holds name+'F' files.
		/// Any list can stay empty when no matching file loads, which is why every lookup checks
		/// Count first.
		/// </summary>
		private List<Rectangle>[] tiles = new List<Rectangle>[6];

		public TextureGroupScaffolding(string dir, string name)
		{
			for (int i = 0; i < this.tiles.Length; ++i)
			{
				this.tiles[i] = new List<Rectangle>();
			}

			this.LoadTextures(dir, name);
		}

		/// <summary>
		/// Directories are scanned in the given order and all append to the same six lists, so
		/// variants from every directory take part in hashing.
		/// </summary>
		public TextureGroupScaffolding(string[] dirs, string name)
		{
			for (int i = 0; i < this.tiles.Length; ++i)
			{
				this.tiles[i] = new List<Rectangle>();
			}

			foreach (string dir in dirs)
			{
				this.LoadTextures(dir, name);
			}
		}

		/// <summary>
		/// Files are sorted by the character just after the name prefix. For name "scaf", the file
		/// "scafC2.png" gets texType 'C' - 'A' = 2. A file is skipped if it has nothing after the
		/// prefix, if its character is outside A to F, or if the texture manager fails to load it.
		/// </summary>
		private void LoadTextures(string dir, string name)
		{
			string[] dirFiles = TextureManager.TexturesDir(dir);
			foreach (string file3D in dirFiles)
			{
				Rectangle temp;
				string fileName = Path.GetFileName(file3D);
				if (!fileName.StartsWith(name))
					continue;
				if (fileName.Length <= name.Length)
					continue;
				int texType = (int)fileName[name.Length] - (int)'A';
				if (texType < 0 || texType >= this.tiles.Length)
					continue;
				if (TextureManager.getInstance().GetTexture(file3D, out temp))
				{
					this.tiles[texType].Add(temp);
				}
			}
		}

		public override STVector GetTexture(IBlock block, BlockFaces bf)
		{
			int texType = 5;
			Vector3i pos = block.coordinate.absolute;

			// Parity of each axis. For non-negative coordinates each part is 0 or 1, so (5,2,7)
			// gives (1,0,1). Parity tells which half of a pair this block is.
			Vector3i modXYZ = new Vector3i(pos.x % 2, pos.y % 2, pos.z % 2);
			#region Top Bottom faces
			// For top faces the face flags may also carry a Z or an X direction bit, and that bit
			// sets the axis along which the half-width tile is laid.
			if ((bf & BlockFaces.PositiveY) > 0)
			{
				Rectangle uvs = new Rectangle(0f, 0f, 0f, 0f);
				// modXYZ.z * 2 - 1 points at the pair partner: -1 for even z and +1 for odd z. A
				// bridge tile from list 4 is used when four things hold: the partner is
				// scaffolding, nothing scaffolding sits above the partner, the block beside the
				// partner in x (+1 for NegativeZ faces, -1 otherwise) is not scaffolding, and the
				// block under that spot cannot be walked on. In every other case half of a list-3
				// tile is used.
				if ((bf & BlockFaces.AnyZDir) > 0)
				{
					//determine if a bridge tile is needed
					if (block.relative(0, 0, modXYZ.z * 2 - 1).properties is BlockScaffolding && !(block.relative(0, 1, modXYZ.z * 2 - 1).properties is BlockScaffolding))
						if (!(block.relative((bf & BlockFaces.NegativeZ) > 0 ? 1 : -1, 0, modXYZ.z * 2 - 1).properties is BlockScaffolding))
							if (!block.relative((bf & BlockFaces.NegativeZ) > 0 ? 1 : -1, -1, modXYZ.z * 2 - 1).properties.canUnitWalkOn())
							{
								//use bridge tiles
								if (this.tiles[4].Count == 0) return new STVector();
								// The key is shifted by z parity, so z = 1 and z = 2 both hash at
								// z 2 and share one tile. The next line gives odd z the left half
								// and even z the right half.
								uvs = this.tiles[4][ATextureGroup.TextureHashMod(block.coordinate + new Vector3i(0, 0, modXYZ.z), bf, this.tiles[4].Count)];
								uvs = new Rectangle(uvs.xMin + (modXYZ.z != 0 ? 0f : uvs.width/2f), uvs.yMin, uvs.width / 2f, uvs.height);
								return new STVector(uvs);
							}

					//use normal tiles
					if (this.tiles[3].Count == 0) return new STVector();
					// Hashing into twice the tile count packs two choices into one number: tHash
					// >> 1 picks the tile and tHash & 1 picks the half. With 3 tiles, tHash 5
					// selects the right half of tile 2.
					int tHash = ATextureGroup.TextureHashMod(block.coordinate, bf, this.tiles[3].Count * 2);
					uvs = this.tiles[3][tHash >> 1];
					uvs = new Rectangle(uvs.xMin + ((tHash & 1) * uvs.width / 2f), uvs.yMin,uvs.width / 2f, uvs.height);
				}
				else if ((bf & (BlockFaces.AnyXDir)) > 0)
				{
					//determine if bridge is needed
					if (block.relative(modXYZ.x * 2 - 1, 0, 0).properties is BlockScaffolding && !(block.relative(modXYZ.x * 2 - 1, 1, 0).properties is BlockScaffolding))
						if (!(block.relative(modXYZ.x * 2 - 1, 0, (bf & BlockFaces.NegativeX) > 0 ? 1 : -1).properties is BlockScaffolding))
							if (!block.relative(modXYZ.x * 2 - 1, -1, (bf & BlockFaces.NegativeX) > 0 ? 1 : -1).properties.canUnitWalkOn())
							{
								//use bridge tiles
								if (this.tiles[4].Count == 0) return new STVector();
								// This is the z case with the axes swapped. The key is shifted by
								// x parity, even x takes the left half and odd x takes the right
								// half.
								uvs = this.tiles[4][ATextureGroup.TextureHashMod(block.coordinate + new Vector3i(modXYZ.x, 0, 0), bf, this.tiles[4].Count)];
								uvs = new Rectangle(uvs.xMin + (modXYZ.x == 0 ? 0f : uvs.width/2f), uvs.yMin, uvs.width / 2f, uvs.height);
								return new STVector(uvs);
							}

					//use normal tiles
					if (this.tiles[3].Count == 0) return new STVector();
					int tHash = ATextureGroup.TextureHashMod(block.coordinate, bf, this.tiles[3].Count * 2);
					uvs = this.tiles[3][tHash >> 1];
					uvs = new Rectangle(uvs.xMin + ((tHash & 1) * uvs.width / 2f), uvs.yMin,uvs.width / 2f, uvs.height);
				}
				// If the flags had no Z or X direction bit, uvs is still the zero-sized rectangle
				// built above.
				return new STVector(uvs);
			}
			#endregion
			#region Side Faces
			// Side faces that face along z get a quarter or a half tile only when the vertical
			// pair is scaffolding. Otherwise texType 0 carries control to the list-0 fallback at
			// the end.
			if ((bf & BlockFaces.AnyZDir) > 0)
			{
				Coordinate xCenterLine;
				if ((bf & BlockFaces.PositiveZ) > 0)
				{
					// Hash key for the whole panel. y and z are offset by their parity, so y = 1
					// and y = 2 both map to 2. PositiveZ faces also step one block back in x.
					xCenterLine = block.coordinate + new Vector3i(-1, modXYZ.y, modXYZ.z);
				}
				else
				{
					xCenterLine = block.coordinate + new Vector3i(0, modXYZ.y, modXYZ.z);
				}

				texType = 0;
				// Even y checks this block and the one below it, and odd y checks the one above
				// and this one, so y = 1 and y = 2 form one pair that must both be scaffolding.
				if (block.relative(0, modXYZ.y, 0).properties is BlockScaffolding
					&& block.relative(0, modXYZ.y - 1, 0).properties is BlockScaffolding)
				{
					int dirZ = (bf & BlockFaces.PositiveZ) > 0 ? -1 : 1;
					// atpr tallies scaffolding at the z pair partner. Each hit in the lower row
					// adds 1 and each hit in the upper row adds 4, and this is checked both in
					// this block's column and in the column dirZ away in x. A total of 5 means one
					// lower and one upper hit, and 10 means all four hits.
					byte atpr = 0;
					if (block.relative(0, modXYZ.y - 1, modXYZ.z * 2 - 1).properties is BlockScaffolding)
					{
						atpr += 1;
					}
					if (block.relative(0, modXYZ.y, modXYZ.z * 2 - 1).properties is BlockScaffolding)
					{
						atpr += 4;
					}
					if (block.relative(dirZ, modXYZ.y - 1, modXYZ.z * 2 - 1).properties is BlockScaffolding)
					{
						atpr += 1;
					}
					if (block.relative(dirZ, modXYZ.y, modXYZ.z * 2 - 1).properties is BlockScaffolding)
					{
						atpr += 4;
					}

					// A list-2 quarter is used for one lower plus one upper hit. With all four
					// hits it is used only by the block whose x parity is 1 on PositiveZ faces, or
					// 0 on the other side. Every other case gets half of a list-1 tile.
					if (atpr == 5 || (atpr == 10 && modXYZ.x == ((bf & BlockFaces.PositiveZ) > 0 ? 1 : 0)))
					{
						//continue on scaffolding
						if (this.tiles[2].Count == 0) return new STVector();
						// Even z takes the right half and odd z the left half. Even y takes the
						// half starting at yMin + height/2 and odd y the half at yMin.
						Rectangle uvs = this.tiles[2][ATextureGroup.TextureHashMod(xCenterLine, BlockFaces.PositiveX, this.tiles[2].Count)];
						uvs = new Rectangle(uvs.xMin + (modXYZ.z == 0 ? uvs.width / 2f : 0f),
							uvs.yMin + (modXYZ.y == 0 ? uvs.height / 2f : 0f), uvs.width / 2f, uvs.height / 2f);
						return new STVector(uvs);
					}
					else
					{
						//use normal scaffolding tiles
						if (this.tiles[1].Count == 0) return new STVector();
						// The same two-in-one hash as on top faces: the high part picks the B tile
						// and the low bit picks the horizontal half. y parity then fixes the
						// vertical half below.
						int tHash = ATextureGroup.TextureHashMod(xCenterLine, BlockFaces.PositiveX, this.tiles[1].Count * 2);
						Rectangle normTex = this.tiles[1][tHash >> 1];
						if (modXYZ.y != 0)
						{
							normTex = new Rectangle(normTex.xMin + ((tHash & 1) * normTex.width / 2f), normTex.yMin, normTex.width / 2f, normTex.height / 2f);
						}
						else
						{
							normTex = new Rectangle(normTex.xMin + ((tHash & 1) * normTex.width / 2f), normTex.yMin + normTex.height / 2f, normTex.width / 2f, normTex.height / 2f);
						}
						return new STVector(normTex);
					}
				}
			}
			else if ((bf & (BlockFaces.AnyXDir)) > 0)
			{
				Coordinate zCenterLine;
				if ((bf & (BlockFaces.PositiveX)) > 0)
				{
					// Mirrors the z-face key: x and y are offset by parity, and PositiveX faces
					// step one block back in z.
					zCenterLine = block.coordinate + new Vector3i(modXYZ.x, modXYZ.y, -1);
				}
				else
				{
					zCenterLine = block.coordinate + new Vector3i(modXYZ.x, modXYZ.y, 0);
				}

				texType = 0;
				if (block.relative(0, modXYZ.y, 0).properties is BlockScaffolding
					&& block.relative(0, modXYZ.y - 1, 0).properties is BlockScaffolding)
				{
					int dirX = (bf & BlockFaces.PositiveX) > 0 ? -1 : 1;
					byte atpr = 0;
					// The tally works as for z faces, except that the pair partner lies along x
					// and the second column is dirX away in z.
					if (block.relative(modXYZ.x * 2 - 1, modXYZ.y - 1, 0).properties is BlockScaffolding)
					{
						atpr += 1;
					}
					if (block.relative(modXYZ.x * 2 - 1, modXYZ.y, 0).properties is BlockScaffolding)
					{
						atpr += 4;
					}
					if (block.relative(modXYZ.x * 2 - 1, modXYZ.y - 1, dirX).properties is BlockScaffolding)
					{
						atpr += 1;
					}
					if (block.relative(modXYZ.x * 2 - 1, modXYZ.y, dirX).properties is BlockScaffolding)
					{
						atpr += 4;
					}

					if (atpr == 5 || (atpr == 10 && modXYZ.z == ((bf & BlockFaces.PositiveX) > 0 ? 1 : 0)))
					{
						//continue on scaffolding
						if (this.tiles[2].Count == 0) return new STVector();
						// Here even x takes the left half and odd x the right half, the reverse of
						// the z-face rule. y parity picks the vertical half the same way as on z
						// faces.
						Rectangle uvs = this.tiles[2][ATextureGroup.TextureHashMod(zCenterLine, BlockFaces.PositiveZ, this.tiles[2].Count)];
						if (modXYZ.y != 0)
						{
							if (modXYZ.x == 0)
							{
								uvs = new Rectangle(uvs.xMin, uvs.yMin, uvs.width / 2f, uvs.height / 2f);
							}
							else
							{
								uvs = new Rectangle(uvs.xMin + uvs.width / 2f, uvs.yMin, uvs.width / 2f, uvs.height / 2f);
							}
						}
						else
						{
							if (modXYZ.x == 0)
							{
								uvs = new Rectangle(uvs.xMin, uvs.yMin + uvs.height / 2f, uvs.width / 2f, uvs.height / 2f);
							}
							else
							{
								uvs = new Rectangle(uvs.xMin + uvs.width / 2f, uvs.yMin + uvs.height / 2f, uvs.width / 2f, uvs.height / 2f);
							}
						}
						return new STVector(uvs);
					}
					else
					{
						//use normal scaffolding tiles
						if (this.tiles[1].Count == 0) return new STVector();
						int tHash = ATextureGroup.TextureHashMod(zCenterLine, BlockFaces.PositiveZ, this.tiles[1].Count * 2);
						Rectangle normTex = this.tiles[1][tHash >> 1];
						if (modXYZ.y != 0)
						{
							normTex = new Rectangle(normTex.xMin + ((tHash & 1) * normTex.width / 2f), normTex.yMin, normTex.width / 2f, normTex.height / 2f);
						}
						else
						{
							normTex = new Rectangle(normTex.xMin + ((tHash & 1) * normTex.width / 2f), normTex.yMin + normTex.height / 2f, normTex.width / 2f, normTex.height / 2f);
						}
						return new STVector(normTex);
					}
				}
			}
			#endregion
			// Reached when the vertical pair test fails (texType 0), or for a face with none of
			// the top or side bits tested above, such as a bare NegativeY face (texType 5). The
			// uint cast keeps the index non-negative.
			if (this.tiles[texType].Count == 0) return new STVector();
			uint hash = (uint)ATextureGroup.TextureHash(block.coordinate, bf);
			return new STVector(this.tiles[texType][(int)(hash % (uint)this.tiles[texType].Count)]);
		}
	}
}
