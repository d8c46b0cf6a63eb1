/*
 * Event wrapping an ALivingEntity that is kept in a private field and exposed only through
 * getUnit.
 */
namespace Timber_and_Stone.API.Event
{
    public class EventDeathLivingEntity : AEvent
    {
        private ALivingEntity unit;
        public EventDeathLivingEntity(ALivingEntity unit)
        {
            this.unit = unit;
        }

        public ALivingEntity getUnit()
        {
            return unit;
        }
    }
}
