/*
 * Dispatches events to methods found by reflection. Register scans a listener's instance methods
 * for the EventHandler attribute and files each one that has a single parameter under that
 * parameter's type and the attribute's priority. InvokePre and InvokePost look up the event's
 * exact runtime type and call its handlers one priority level at a time, in the order of
 * AEvent.priorityPre or priorityPost, so a handler that takes a base event type is not called for
 * subclasses. The first getInstance creates the shared instance and registers VanillaEventHandler
 * on it.
 */
namespace Timber_and_Stone.Event {
    using System.Collections.Generic;
    using Method = System.Reflection.MethodInfo;
    using BindingFlags = System.Reflection.BindingFlags;
    using IListener = API.Event.IEventListener;
    using Priority = API.Event.Priority;
    using AEvent = API.Event.AEvent;
    using EventHandler = API.Event.EventHandler;

    public class EventManager : API.IEventManager {
        private static EventManager instance;
        private Dictionary<System.Type, IEventExecutor> executors = new Dictionary<System.Type, IEventExecutor>();

        public static EventManager getInstance() {
            if (instance == null) {
                instance = new EventManager();
                instance.Register(new VanillaEventHandler());
            }
            return instance;
        }

        public void Register(IListener handler) {
            foreach (Method method in handler.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)) {
                EventHandler attribute = (EventHandler)System.Attribute.GetCustomAttribute(method, typeof(EventHandler));
                // Methods without the attribute, or with other than one parameter, are skipped
                // silently.
                if (attribute == null || method.GetParameters().Length != 1) continue;
                System.Type type = method.GetParameters()[0].ParameterType;
                IEventExecutor executor;
                if (!executors.TryGetValue(type, out executor)) {
                    executor = new EventExecutor();
                    executors.Add(type, executor);
                }
                // The result is ignored; registering the same listener object twice still adds
                // each of its methods only once.
                executor.Add(handler, method, attribute.eventPriority);
            }
        }

        public void InvokePre(AEvent e) {
            Invoke(e, AEvent.priorityPre);
        }

        public void InvokePost(AEvent e) {
            Invoke(e, AEvent.priorityPost);
        }

        private void Invoke(AEvent e, Priority[] levels) {
            IEventExecutor executor;
            // An event type with no handlers does nothing.
            if (executors.TryGetValue(e.GetType(), out executor)) executor.Invoke(e, levels);
        }

        private class EventExecutor : IEventExecutor {
            private Dictionary<Priority, List<KeyValuePair<IListener, Method>>> handlers = new Dictionary<Priority, List<KeyValuePair<IListener, Method>>>();

            public bool Add(IListener handle, Method method, Priority p) {
                List<KeyValuePair<IListener, Method>> list;
                if (!handlers.TryGetValue(p, out list)) {
                    list = new List<KeyValuePair<IListener, Method>>();
                    handlers.Add(p, list);
                }
                KeyValuePair<IListener, Method> entry = new KeyValuePair<IListener, Method>(handle, method);
                if (list.Contains(entry)) return false;
                list.Add(entry);
                return true;
            }

            public void Invoke(AEvent aEvent, Priority[] levels) {
                // Priority levels that are not in the array are not run for this call.
                foreach (Priority p in levels) {
                    List<KeyValuePair<IListener, Method>> list;
                    if (!handlers.TryGetValue(p, out list)) continue;
                    // Iterates a copy, so a handler registered during dispatch does not break the
                    // loop and is not called for this level in this pass.
                    foreach (KeyValuePair<IListener, Method> entry in list.ToArray()) {
                        // An exception from a handler comes out wrapped in
                        // TargetInvocationException and stops the handlers after it.
                        entry.Value.Invoke(entry.Key, new object[] { aEvent });
                    }
                }
            }
        }
    }
}
