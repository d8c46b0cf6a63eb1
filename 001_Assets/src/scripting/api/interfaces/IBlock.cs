/*
 * Contract for a block with properties, coordinate, hit points and neighbour lookup by offset,
 * plus typed metadata that can be read, set or removed.
 */
using Timber_and_Stone.Blocks;

namespace Timber_and_Stone.API {
    public interface IBlock {
        BlockProperties properties { get; set; }
        Coordinate coordinate { get; }
        bool inWorld { get; }
        float HP { get; set; }
        IBlock relative(int x, int y, int z);
        T getMeta<T>() where T : IBlockData;
        /// <summary>
        /// When the overwrite argument is omitted it defaults to true.
        /// </summary>
        bool setMeta(IBlockData meta, bool overwrite = true);
        void removeMeta<T>() where T : IBlockData;
    }
}
