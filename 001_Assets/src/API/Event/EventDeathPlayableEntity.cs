/*
 * Also stores the unit typed as APlayableEntity. Its getUnit hides the base method, so the static
 * type of the reference decides which one runs.
 */
namespace Timber_and_Stone.API.Event
{
    public class EventDeathPlayableEntity : EventDeathLivingEntity
    {
        private APlayableEntity unit;
        public EventDeathPlayableEntity(APlayableEntity unit)
            : base(unit)
        {
            this.unit = unit;
        }

        public new APlayableEntity getUnit()
        {
            return unit;
        }
    }
}
