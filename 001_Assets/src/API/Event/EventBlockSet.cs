/*
 * Block event carrying a coordinate and the block properties before and after the change. The
 * constructor fixes coordinate and oldBlock, while newBlock also has a public setter.
 */
using Timber_and_Stone.Blocks;

namespace Timber_and_Stone.API.Event
{
    public class EventBlockSet : EventBlock
    {
        public EventBlockSet(Coordinate coordinate, BlockProperties oldBlock, BlockProperties newBlock)
        {
            this.coordinate = coordinate;
            this.oldBlock = oldBlock;
            this.newBlock = newBlock;
        }

        public Coordinate coordinate { get; private set; }

        public BlockProperties oldBlock { get; private set; }

        public BlockProperties newBlock { get; set; }
    }
}
