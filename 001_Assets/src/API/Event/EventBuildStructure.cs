/*
 * Event carrying a unit, a structure and an experience amount. All three are public fields that
 * handlers can read or overwrite.
 */
namespace Timber_and_Stone.API.Event
{
    public class EventBuildStructure : AEvent
    {
        public APlayableEntity unit;
        public BuildStructure structure;
        public int experience;

        public EventBuildStructure(APlayableEntity unit, BuildStructure structure, int experience)
        {
            this.unit = unit;
            this.structure = structure;
            this.experience = experience;
        }



    }
}
