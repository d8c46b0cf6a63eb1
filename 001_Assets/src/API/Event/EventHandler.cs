/*
 * Method attribute holding an event priority, which is Normal when no argument is given. A method
 * may carry it at most once.
 */
using System;

namespace Timber_and_Stone.API.Event
{
    [System.AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class EventHandler : System.Attribute
    {
        public EventHandler() : this(Priority.Normal)
        {
        }

        public EventHandler(Priority eventPriority)
        {
            this.eventPriority = eventPriority;
        }

        public Priority eventPriority { get; private set; }
    }
}
