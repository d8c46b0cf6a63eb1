/*
 * Abstract base for texture groups that give edge-transition textures for each block face, ordered
 * so that sorting puts groups with a higher priority first.
 */
using System;

namespace Timber_and_Stone.Texture
{
    using API;
    using Blocks;
    using Utility;

    public abstract class ATransitionTextureGroup : ATextureGroup, IComparable<ATransitionTextureGroup>
    {
        public enum ETransition { A = 2, E = 8, Em = 4, B = 13, F = 7, Fm = 11, H = 5, Hm = 9, D = 14, G = 10, Gm = 6, C = 1 }

        protected ATransitionTextureGroup()
        {
        }

        abstract public STVector GetTransition(IBlock block, BlockFaces bf, ETransition t);

        /// <summary>
        /// Throws NullReferenceException when other is null, because it reads other.priority.
        /// </summary>
        public int CompareTo(ATransitionTextureGroup other)
        {
            return -this.priority.CompareTo(other.priority); // larger value should have priority
        }
    }
}
