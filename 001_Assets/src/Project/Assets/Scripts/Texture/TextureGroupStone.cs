/*
 * Textures stone blocks from full tiles (letter 'A') and from larger tiles (letter 'B') that are
 * cut into quarters. With the quarters, four neighbouring blocks of one material share a single
 * image across a 2x2 patch. Side faces take a full tile. Top and bottom faces take a quarter when
 * their patch matches, and a full tile otherwise. Loading sorts files by the letter after the name
 * prefix.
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
	class TextureGroupStone : ATextureGroup
	{
		private List<Rectangle>[] tiles = new List<Rectangle>[2];

		public TextureGroupStone(string dir, string name)
		{
			for(int i = 0; i < this.tiles.Length; ++i)
			{
				this.tiles[i] = new List<Rectangle>();
			}

			this.LoadTextures(dir, name);
		}

		public TextureGroupStone(string[] dirs, string name)
		{
			for(int i = 0; i < this.tiles.Length; ++i)
			{
				this.tiles[i] = new List<Rectangle>();
			}

			foreach (string dir in dirs)
			{
				this.LoadTextures(dir, name);
			}
		}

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
			Vector3i pos = block.coordinate.absolute;
			// Stays null when the needed list is empty; the check at the end turns that into an
			// empty STVector.
			Rectangle tileFull = null;
			if ((bf & (BlockFaces.PositiveY | BlockFaces.NegativeY)) == 0)
			{
				//side faces only needs one of the faces for all of it
				if (this.tiles[0].Count != 0)
				{
					// Hashed with PositiveY instead of bf, so all four side faces of a block share
					// one tile.
					tileFull = this.tiles[0][ATextureGroup.TextureHashMod(block.coordinate, BlockFaces.PositiveY, this.tiles[0].Count)];
				}
			}
			else
			{
				// (2x + z) mod 5 gives each horizontal spot a slot from 0 to 4. A slot-1 block's
				// +z, +x and +x+z neighbours then have slots 2, 3 and 4: for example (3,0) gives 6
				// → 1, (3,1) → 2, (4,0) → 3 and (4,1) → 4.
				int quarter = (int)((uint)(pos.x*2+pos.z)%5u);
				// Each slot checks its three patch partners by comparing properties references. If
				// any partner differs, the block drops to slot 0 and a full tile, so a patch is
				// used only when all four of its blocks match.
				switch (quarter)
				{
					case 1:
						if (block.relative(0,0,1).properties != block.properties
							|| block.relative(1,0,0).properties != block.properties
							|| block.relative(1,0,1).properties != block.properties)
						{
							quarter = 0;
						}
						break;
					case 2:
						if (block.relative(0,0,-1).properties != block.properties
							|| block.relative(1,0,0).properties != block.properties
							|| block.relative(1,0,-1).properties != block.properties)
						{
							quarter = 0;
						}
						break;
					case 3:
						if (block.relative(0,0,1).properties != block.properties
							|| block.relative(-1,0,0).properties != block.properties
							|| block.relative(-1,0,1).properties != block.properties)
						{
							quarter = 0;
						}
						break;
					case 4:
						if (block.relative(0, 0, -1).properties != block.properties
							|| block.relative(-1, 0, 0).properties != block.properties
							|| block.relative(-1, 0, -1).properties != block.properties)
						{
							quarter = 0;
						}
						break;
				}
				switch (quarter)
				{
					case 1:
						if (this.tiles[1].Count != 0)
						{
							// Every quarter hashes the patch's lowest x, lowest z corner (the
							// slot-1 block), so all four blocks pick the same B tile. Slots 1 to 4
							// take the quarters offset by nothing, by h/2, by w/2, and by both.
							tileFull = this.tiles[1][ATextureGroup.TextureHashMod(block.coordinate, BlockFaces.PositiveY, this.tiles[1].Count)];
							tileFull = new Rectangle(tileFull.xMin, tileFull.yMin, tileFull.width/2f, tileFull.height/2f);
						}
						break;
					case 2:
						if (this.tiles[1].Count != 0)
						{
							tileFull = this.tiles[1][ATextureGroup.TextureHashMod(block.coordinate + new Vector3i(0, 0, -1), BlockFaces.PositiveY, this.tiles[1].Count)];
							tileFull = new Rectangle(tileFull.xMin, tileFull.yMin + tileFull.height/2f, tileFull.width/2f, tileFull.height/2f);
						}
						break;
					case 3:
						if (this.tiles[1].Count != 0)
						{
							tileFull = this.tiles[1][ATextureGroup.TextureHashMod(block.coordinate + new Vector3i(-1, 0, 0), BlockFaces.PositiveY, this.tiles[1].Count)];
							tileFull = new Rectangle(tileFull.xMin + tileFull.width/2f, tileFull.yMin, tileFull.width/2f, tileFull.height/2f);
						}
						break;
					case 4:
						if (this.tiles[1].Count != 0)
						{
							tileFull = this.tiles[1][ATextureGroup.TextureHashMod(block.coordinate + new Vector3i(-1, 0, -1), BlockFaces.PositiveY, this.tiles[1].Count)];
							tileFull = new Rectangle(tileFull.xMin + tileFull.width/2f, tileFull.yMin + tileFull.height/2f, tileFull.width/2f, tileFull.height/2f);
						}
						break;
					case 0:
						if (this.tiles[0].Count != 0)
						{
							tileFull = this.tiles[0][ATextureGroup.TextureHashMod(block.coordinate, BlockFaces.PositiveY, this.tiles[0].Count)];
						}
						break;
				}
			}
			if (tileFull == null)
			{
				return new STVector();
			}
			return new STVector(tileFull);
		}
	}
}
