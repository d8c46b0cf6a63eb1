/*
 * Event payload pairing a living unit with a block coordinate, both set once by the constructor.
 */
namespace Timber_and_Stone.API.Event.Task
{
    public class EventWalkBlock : AEvent
    {
        public ALivingEntity unit;
        public Coordinate coordinate;

        public EventWalkBlock(ALivingEntity unit, Coordinate coordinate)
        {
            this.unit = unit;
            this.coordinate = coordinate;
        }
    }
}
