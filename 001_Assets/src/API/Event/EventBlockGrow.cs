/*
 * Event type derived from EventBlock that carries no data of its own.
 */
using Timber_and_Stone.Blocks;

namespace Timber_and_Stone.API.Event
{
    public class EventBlockGrow : EventBlock
    {
        public EventBlockGrow()
        {
        }
    }
}
