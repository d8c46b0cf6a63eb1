/*
 * Keeps one list of named textures and gives each block a variant by hashing only its coordinate,
 * so every face of a block shows the same texture; if nothing loaded it returns an empty STVector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Timber_and_Stone.API;
using Timber_and_Stone.Blocks;
using Timber_and_Stone.Utility;

namespace Timber_and_Stone.Texture
{
	public class TextureGroupTest2 : ATextureGroup
	{
		private List<STVector> tiles = new List<STVector>();

		public TextureGroupTest2(string[] tBase)
		{
			STVector temp;
			TextureManager tMan = AManager<TextureManager>.getInstance();

			#region regGen
			if (tBase != null)
				foreach (var item in tBase)
				{
					if (tMan.GetTexture(item, out temp))
					{
						this.tiles.Add(temp);
					}
				}
			#endregion
		}

		public override STVector GetTexture(IBlock block, BlockFaces bf)
		{
			return tiles.Count == 0 ? new STVector() : this.tiles[(int)((uint)ATextureGroup.TextureHash(block.coordinate) % (uint)this.tiles.Count)];
		}
	}
}
