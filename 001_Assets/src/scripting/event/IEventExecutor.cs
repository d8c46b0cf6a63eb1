/*
 * Internal contract that stores listener methods under a priority and invokes an event across a
 * given array of priority levels.
 */
namespace Timber_and_Stone.Event {
    using Collection = System.Collections.ICollection;
    using Method = System.Reflection.MethodInfo;
    using IListener = API.Event.IEventListener;
    using Priority = API.Event.Priority;
    using AEvent = API.Event.AEvent;

    internal interface IEventExecutor {
        /// <summary>
        /// The bool result reports whether the method was added.
        /// </summary>
        bool Add(IListener handle, Method method, Priority p);
        void Invoke(AEvent aEvent, Priority[] levels);
    }
}
