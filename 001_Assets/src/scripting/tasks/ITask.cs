/*
 * Internal task contract with a name, a success flag, cleanup, and a sequence of ATask steps.
 */
using System.Collections.Generic;

namespace Timber_and_Stone.Tasks {
    internal interface ITask {
        void cleanup();
        bool completedSuccessfully { get; }
        string name { get; }
        IEnumerable<ATask> task();
    }
}
