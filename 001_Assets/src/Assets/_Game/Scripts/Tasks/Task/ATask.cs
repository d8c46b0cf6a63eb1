/*
 * Base types for tasks written as iterators that yield subtasks. ATask names the task after its
 * runtime type and starts with success unset. AWorkTask adds a work pool, a failure count and
 * tracking of the unit working it, and ATaskPathfinder adds a path.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Timber_and_Stone.Tasks {
	public abstract class ATask : ITask {
		public ATask() {
			name = GetType().Name;
			completedSuccessfully = false;
		}
		
		public string name { get; protected set; }
		
		public bool completedSuccessfully { get; protected set; }
		
		public abstract IEnumerable<ATask> task();
		
		public virtual void cleanup() {
		}
	}
	
	public abstract class AWorkTask : ATask, ITask, IWorkTask {
		public AWorkTask(iPool workPool) {
			this.workPool = workPool;
		}
		
		public iPool workPool { get; private set; }
		
		public uint failedAttempts { get; private set; }
		
		public bool allowBlocklist = true;
		
		public HumanEntity unit;
		
		public bool skipFailCounter;
		
		protected float getPriorityOffset()
		{
			// The offset is 4·√failures: 0 failures give 0, 1 gives 4, and 4 give 8.
			return 4 * Mathf.Sqrt(failedAttempts);
		}
		
		public override void cleanup() {
			// Notifies the pool first and then counts a failure, unless the run succeeded or was
			// flagged to skip.
			if (workPool != null) workPool.onComplete(this);
			
			if (!skipFailCounter && !completedSuccessfully) failedAttempts++;
			// The skip flag is reset so it covers only one run.
			skipFailCounter = false;
			
			unit = null;
		}
		
		public abstract float getPriority(ALivingEntity entity);
		
		public bool isBeingWorked() {
			if (unit == null) return false;
			
			// Clears a stale unit reference once that unit's task stack no longer holds this task.
			if (unit.taskStackContains(this)) {
				return true;
			} else {
				unit = null;
				return false;
			}
		}
	}
	
	public abstract class ATaskPathfinder : ATask {
		public abstract PathFinderPath getPath();
	}
}
