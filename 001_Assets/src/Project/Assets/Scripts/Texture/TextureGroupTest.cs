/*
 * Keeps pre-named textures as STVectors in nine lists: a base list and one list for each
 * transition A to H, filled from nine name arrays given to the constructor. Both GetTexture and
 * GetTransition choose from a list by hashing the block coordinate and face, so a given face keeps
 * the same variant. The mirrored kinds reuse the E to H lists and flip the result with MirrorXY
 * instead of storing extra images.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Timber_and_Stone.API;
using Timber_and_Stone.Blocks;
using Timber_and_Stone.Utility;

namespace Timber_and_Stone.Texture
{
	public class TextureGroupTest : ATransitionTextureGroup
	{
		/// <summary>
		/// Index 0 is the base texture, and indexes 1 to 8 hold transitions A to H in order.
		/// </summary>
		private List<STVector>[] tiles = new List<STVector>[9];

		public TextureGroupTest(string[] tBase, string[] tA, string[] tB, string[] tC, string[] tD, string[] tE, string[] tF, string[] tG, string[] tH)
		{
			for (int i = 0; i < this.tiles.Length; ++i)
			{
				this.tiles[i] = new List<STVector>();
			}
			STVector temp;
			// A null array is skipped, and names the manager cannot resolve are dropped, so a list
			// can end up shorter than its array.
			TextureManager tMan = AManager<TextureManager>.getInstance();

			#region regGen
			if (tBase != null)
				foreach (var item in tBase)
				{
					if (tMan.GetTexture(item, out temp))
					{
						this.tiles[0].Add(temp);
					}
				}
			if (tA != null)
				foreach (var item in tA)
				{
					if (tMan.GetTexture(item, out temp))
					{
						this.tiles[1].Add(temp);
					}
				}
			if (tB != null)
				foreach (var item in tB)
				{
					if (tMan.GetTexture(item, out temp))
					{
						this.tiles[2].Add(temp);
					}
				}
			if (tC != null)
				foreach (var item in tC)
				{
					if (tMan.GetTexture(item, out temp))
					{
						this.tiles[3].Add(temp);
					}
				}
			if (tD != null)
				foreach (var item in tD)
				{
					if (tMan.GetTexture(item, out temp))
					{
						this.tiles[4].Add(temp);
					}
				}
			if (tE != null)
				foreach (var item in tE)
				{
					if (tMan.GetTexture(item, out temp))
					{
						this.tiles[5].Add(temp);
					}
				}
			if (tF != null)
				foreach (var item in tF)
				{
					if (tMan.GetTexture(item, out temp))
					{
						this.tiles[6].Add(temp);
					}
				}
			if (tG != null)
				foreach (var item in tG)
				{
					if (tMan.GetTexture(item, out temp))
					{
						this.tiles[7].Add(temp);
					}
				}
			if (tH != null)
				foreach (var item in tH)
				{
					if (tMan.GetTexture(item, out temp))
					{
						this.tiles[8].Add(temp);
					}
				}
			#endregion
		}

		public override STVector GetTexture(IBlock block, BlockFaces bf)
		{
			// The hash is cast to uint before the modulo so that a negative hash still yields an
			// index from 0 to Count-1. For example, -1 becomes 4294967295, which is 0 mod 3.
			return tiles[0].Count == 0 ? new STVector() : this.tiles[0][(int)((uint)ATextureGroup.TextureHash(block.coordinate, bf) % (uint)this.tiles[0].Count)];
		}

		public override STVector GetTransition(IBlock block, BlockFaces bf, ATransitionTextureGroup.ETransition t)
		{
			// Computed once for every case, so transition lists of equal length give the same
			// variant position for a face.
			uint hash = (uint)ATextureGroup.TextureHash(block.coordinate, bf);
			switch (t)
			{
				case ATransitionTextureGroup.ETransition.A:
					if (tiles[1].Count == 0) return new STVector();
					return this.tiles[1][(int)(hash % (uint)this.tiles[1].Count)];
				case ATransitionTextureGroup.ETransition.B:
					if (tiles[2].Count == 0) return new STVector();
					return this.tiles[2][(int)(hash % (uint)this.tiles[2].Count)];
				case ATransitionTextureGroup.ETransition.C:
					if (tiles[3].Count == 0) return new STVector();
					return this.tiles[3][(int)(hash % (uint)this.tiles[3].Count)];
				case ATransitionTextureGroup.ETransition.D:
					if (tiles[4].Count == 0) return new STVector();
					return this.tiles[4][(int)(hash % (uint)this.tiles[4].Count)];
				case ATransitionTextureGroup.ETransition.E:
					if (tiles[5].Count == 0) return new STVector();
					return this.tiles[5][(int)(hash % (uint)this.tiles[5].Count)];
				case ATransitionTextureGroup.ETransition.F:
					if (tiles[6].Count == 0) return new STVector();
					return this.tiles[6][(int)(hash % (uint)this.tiles[6].Count)];
				case ATransitionTextureGroup.ETransition.G:
					if (tiles[7].Count == 0) return new STVector();
					return this.tiles[7][(int)(hash % (uint)this.tiles[7].Count)];
				case ATransitionTextureGroup.ETransition.H:
					if (tiles[8].Count == 0) return new STVector();
					return this.tiles[8][(int)(hash % (uint)this.tiles[8].Count)];
				// Em to Hm reuse lists 5 to 8 and return the picked vector mirrored through
				// MirrorXY.
				case ATransitionTextureGroup.ETransition.Em:
					if (tiles[5].Count == 0) return new STVector();
					STVector Em = this.tiles[5][(int)(hash % (uint)this.tiles[5].Count)];
					return Em.MirrorXY();
				case ATransitionTextureGroup.ETransition.Fm:
					if (tiles[6].Count == 0) return new STVector();
					STVector Fm = this.tiles[6][(int)(hash % (uint)this.tiles[6].Count)];
					return Fm.MirrorXY();
				case ATransitionTextureGroup.ETransition.Gm:
					if (tiles[7].Count == 0) return new STVector();
					STVector Gm = this.tiles[7][(int)(hash % (uint)this.tiles[7].Count)];
					return Gm.MirrorXY();
				case ATransitionTextureGroup.ETransition.Hm:
					if (tiles[8].Count == 0) return new STVector();
					STVector Hm = this.tiles[8][(int)(hash % (uint)this.tiles[8].Count)];
					return Hm.MirrorXY();
				// Any other transition value yields an empty STVector.
				default:
					return new STVector();
			}
		}
	}
}
