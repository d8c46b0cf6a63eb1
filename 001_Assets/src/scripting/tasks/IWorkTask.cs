/*
 * Task tied to a work pool, scored per entity, counting failed attempts and reporting whether it
 * is being worked.
 */
namespace Timber_and_Stone.Tasks {
    internal interface IWorkTask : ITask{
        uint failedAttempts { get; }
        float getPriority(ALivingEntity coordinate);
        bool isBeingWorked();
        iPool workPool { get; }
    }
}
