/*
 * Air block: transparent, passable by units, and it produces no mesh because renderBlock returns
 * null.
 */
using UnityEngine;
using Timber_and_Stone.Texture;
using Timber_and_Stone.API;
namespace Timber_and_Stone.Blocks {
	public class BlockAir : BlockProperties {
		public BlockAir (ushort id) : base(id) {}
		
		public override bool isTransparent () {
			return true;
		}
		
		public override bool canUnitWalkThrough () {
			return true;
		}
		
		public override BlockRenderCords renderBlock (Timber_and_Stone.API.IBlock block, ref UnityEngine.Transform model) {
			return null;
		}
	}
}
