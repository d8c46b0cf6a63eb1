using Timber_and_Stone.Blocks;
using Timber_and_Stone.Utility;
using Timber_and_Stone.API;

namespace Timber_and_Stone.Texture
{
    /// <summary>
    /// This is the interface for all subclasses of this.
    /// This class allows different GO types to have different texturing methods,
    /// as well as allowing for other texture mapping methods to added to the game.
    /// 
    /// You can also use this class to super-impose blocks. See: BlockEnvironmental.
    /// </summary>
    public abstract class ATextureGroup
    {
        /// <summary>
        /// What transition group does this texture group belong to?
        /// Example values: "Overworld", "Bonus"
        /// </summary>
        public string transitionGroup;

        public float priority;

        /// <summary>
        /// Returns a STVector for the given block and face.
        /// World Coordinates are used instead of chunk-relative Coordinates to provide a smooth
        /// transition, using proper texture pooling, between chunks.
        /// </summary>
        public abstract STVector GetTexture(IBlock block, BlockFaces bf);

        /// <summary>
        /// Used by subclasses to get a hash from the coordinates.
        /// </summary>
        public static int TextureHash(Coordinate coordinate)
        {
            Vector3i absolute = coordinate.absolute;
            return Hash.MurmurHash3(new int[] {absolute.x, absolute.y, absolute.z, 0});
        }
        public static int TextureHash(Coordinate coordinate, BlockFaces bf)
        {
            Vector3i absolute = coordinate.absolute;
            // The face goes in the fourth slot, so different faces of one block hash differently.
            // The overload without a face uses 0 there.
            return Hash.MurmurHash3(new int[] {absolute.x, absolute.y, absolute.z, (int)bf});
        }

        public static int TextureHashMod(Coordinate coordinate, BlockFaces bf, int mod)
        {
            Vector3i absolute = coordinate.absolute;
            // The hash is cast to uint before the modulo so the result lies in [0, mod). For
            // example, a hash of -1 becomes 4294967295, and % 4 gives 3. mod must be positive,
            // because zero throws DivideByZeroException.
            return (int)((uint)(Hash.MurmurHash3(new int[] {absolute.x, absolute.y, absolute.z, (int)bf})) % mod);
        }

        #region equality
        /// <summary>
        /// Hides object.Equals. Groups match when they are the same reference or share a name, so
        /// two nulls are equal but a null and a group are not.
        /// </summary>
        public new static bool Equals(ATextureGroup a, ATextureGroup b)
        {
            if (object.ReferenceEquals(a, b))
            {
                return true;
            }
            return a != null && b != null && a.name == b.name;
        }
        public static bool Equals(ATextureGroup a, BlockProperties b)
        {
            // A BlockProperties is compared through the texture group returned by its
            // getTextures().
            return b != null && Equals(a, b.getTextures());
        }
        public static bool Equals(BlockProperties a, ATextureGroup b)
        {
            return a != null && Equals(a.getTextures(), b);
        }
        public static bool Equals(BlockProperties a, BlockProperties b)
        {
            if (object.ReferenceEquals(a, b))
            {
                return true;
            }
            return a != null && b != null && Equals(a.getTextures(), b.getTextures());
        }
        #endregion

        public string name;
    }
}
