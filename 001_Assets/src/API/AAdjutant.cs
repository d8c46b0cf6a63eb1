/*
 * Abstract base whose virtual Tick does nothing until a subclass overrides it.
 */
using Timber_and_Stone.API;
using Timber_and_Stone.API.Event;

namespace Timber_and_Stone.API
{
    public abstract class AAdjutant
    {

        protected AAdjutant()
        {
        }

        public virtual void Tick()
        {

        }
    }
}
