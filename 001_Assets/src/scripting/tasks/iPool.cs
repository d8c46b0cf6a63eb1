/*
 * Work source that hands an entity an AWorkTask, updating a metric by reference, and receives
 * completed tasks.
 */
namespace Timber_and_Stone.Tasks {
    public interface iPool {
        AWorkTask getWork(ALivingEntity entity, ref float metric);
        void onComplete(AWorkTask task);
    }
}
