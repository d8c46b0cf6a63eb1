/*
 * Event priority levels from Lowest to Monitor, and a Default, Allow or Deny result.
 */
namespace Timber_and_Stone.API.Event {

    public enum Priority {
        Lowest, Low, Normal, High, Highest, Monitor
    }

    public enum Result {
        Default, Allow, Deny
    }
}
