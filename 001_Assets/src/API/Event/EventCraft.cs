/*
 * Event carrying a unit, a map from Resource to count and an experience amount. The constructor
 * sets these three and leaves amount at zero.
 */
using System.Collections.Generic;

namespace Timber_and_Stone.API.Event
{
    public class EventCraft : AEvent
    {
        public APlayableEntity unit;
        public Dictionary<Resource, int> reward;
        public int amount;
        public int experience;

        public EventCraft(APlayableEntity unit, Dictionary<Resource, int> reward, int experience)
        {
            this.unit = unit;
            this.reward = reward;
            this.experience = experience;
        }



    }
}
