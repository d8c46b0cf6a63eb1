/*
 * Loads transition images from directories into thirteen lists, keyed by the letter after the
 * group name (A to M). The base texture comes from list 0 and transitions A to H come from lists 1
 * to 8. A choice is made by hashing block coordinate and face, so a face keeps its variant between
 * calls. Mirrored transitions Em to Hm reuse lists 5 to 8 and flip the wrapped rectangle with
 * MirrorXY. Empty lists and unknown transition values give an empty STVector.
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
	public class TextureGroupTransitionBasic : ATransitionTextureGroup
	{
		/// <summary>
		/// The index is the letter minus 'A', so file letters run one ahead of transition names:
		/// 'B' files serve transition A and 'I' files serve transition H.
		/// </summary>
		private List<Rectangle>[] tiles = new List<Rectangle>[13];

		public TextureGroupTransitionBasic(string dir, string name)
		{
			for (int i = 0; i < this.tiles.Length; ++i)
			{
				this.tiles[i] = new List<Rectangle>();
			}

			this.LoadTextures(dir, name);
		}

		/// <summary>
		/// Directories are scanned in order, each appending to the same lists.
		/// </summary>
		public TextureGroupTransitionBasic(string[] dirs, string name)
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
		/// A file counts only if it starts with the name and the next character is between 'A' and
		/// 'M'. With name "dirt", "dirtC.png" goes to index 2, which is what transition B reads.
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
			// Gets the index straight from TextureHashMod, while GetTransition reduces an unsigned
			// TextureHash itself.
			return this.tiles[0].Count == 0 ? new STVector() : new STVector(this.tiles[0][ATextureGroup.TextureHashMod(block.coordinate, bf, this.tiles[0].Count)]);
		}

		public override STVector GetTransition(IBlock block, BlockFaces bf, ATransitionTextureGroup.ETransition t)
		{
			// Cast to uint so the modulo in each case stays non-negative.
			uint hash = (uint)ATextureGroup.TextureHash(block.coordinate, bf);
			switch (t)
			{
				case ATransitionTextureGroup.ETransition.A:
					return this.tiles[1].Count == 0 ? new STVector() : new STVector(this.tiles[1][(int)(hash % (uint)this.tiles[1].Count)]);
				case ATransitionTextureGroup.ETransition.B:
					return this.tiles[2].Count == 0 ? new STVector() : new STVector(this.tiles[2][(int)(hash % (uint)this.tiles[2].Count)]);
				case ATransitionTextureGroup.ETransition.C:
					return this.tiles[3].Count == 0 ? new STVector() : new STVector(this.tiles[3][(int)(hash % (uint)this.tiles[3].Count)]);
				case ATransitionTextureGroup.ETransition.D:
					return this.tiles[4].Count == 0 ? new STVector() : new STVector(this.tiles[4][(int)(hash % (uint)this.tiles[4].Count)]);
				case ATransitionTextureGroup.ETransition.E:
					return this.tiles[5].Count == 0 ? new STVector() : new STVector(this.tiles[5][(int)(hash % (uint)this.tiles[5].Count)]);
				case ATransitionTextureGroup.ETransition.F:
					return this.tiles[6].Count == 0 ? new STVector() : new STVector(this.tiles[6][(int)(hash % (uint)this.tiles[6].Count)]);
				case ATransitionTextureGroup.ETransition.G:
					return this.tiles[7].Count == 0 ? new STVector() : new STVector(this.tiles[7][(int)(hash % (uint)this.tiles[7].Count)]);
				case ATransitionTextureGroup.ETransition.H:
					return this.tiles[8].Count == 0 ? new STVector() : new STVector(this.tiles[8][(int)(hash % (uint)this.tiles[8].Count)]);
				case ATransitionTextureGroup.ETransition.Em:
					return this.tiles[5].Count == 0 ? new STVector() : new STVector(this.tiles[5][(int)(hash % (uint)this.tiles[5].Count)]).MirrorXY();
				case ATransitionTextureGroup.ETransition.Fm:
					return this.tiles[6].Count == 0 ? new STVector() : new STVector(this.tiles[6][(int)(hash % (uint)this.tiles[6].Count)]).MirrorXY();
				case ATransitionTextureGroup.ETransition.Gm:
					return this.tiles[7].Count == 0 ? new STVector() : new STVector(this.tiles[7][(int)(hash % (uint)this.tiles[7].Count)]).MirrorXY();
				case ATransitionTextureGroup.ETransition.Hm:
					return this.tiles[8].Count == 0 ? new STVector() : new STVector(this.tiles[8][(int)(hash % (uint)this.tiles[8].Count)]).MirrorXY();
				default:
					return new STVector();
			}
		}
	}
}
