/*
 * Contract to register event listeners and fire an event in pre and post calls.
 */
namespace Timber_and_Stone.API {
    using Event;
    public interface IEventManager {
        void Register(IEventListener handler);
        void InvokePre(AEvent e);
        void InvokePost(AEvent e);
    }
}
