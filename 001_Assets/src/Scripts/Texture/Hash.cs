/*
 * Hashes a sequence of ints by feeding each one as a single 4-byte MurmurHash3 block, so no tail
 * step is needed.
 */
namespace Timber_and_Stone.Utility
{
    public static class Hash
    {
        /// <summary>
        /// 32 bit MurmurHash3 of the given values, seed 0.
        /// </summary>
        public static int MurmurHash3(int[] data)
        {
            uint h = 0;
            foreach (int value in data)
            {
                uint k = (uint)value * 0xcc9e2d51;
                k = (k << 15) | (k >> 17);
                h ^= k * 0x1b873593;
                h = (h << 13) | (h >> 19);
                h = h * 5 + 0xe6546b64;
            }
            // The length is counted in bytes: 3 ints mix in 12.
            h ^= (uint)data.Length * 4;
            h ^= h >> 16;
            h *= 0x85ebca6b;
            h ^= h >> 13;
            h *= 0xc2b2ae35;
            h ^= h >> 16;
            return (int)h;
        }
    }
}
