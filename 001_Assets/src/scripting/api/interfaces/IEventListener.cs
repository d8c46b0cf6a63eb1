/*
 * Empty marker: EventManager.Register takes its implementers and scans their methods.
 */
namespace Timber_and_Stone.API.Event {
    public interface IEventListener {
    }
}
