/*
 * Abstract base that groups block events under AEvent and adds no members.
 */
using Timber_and_Stone.Blocks;

namespace Timber_and_Stone.API.Event
{
    public abstract class EventBlock : AEvent
    {
        protected EventBlock()
        {
        }
    }
}
