/*
 * Holds a unit idle, yielding every frame until stopWaiting is called, then finishes successfully.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Timber_and_Stone.Tasks
{
	internal class TaskStopped : ATask
	{
		bool waiting = true;

		public TaskStopped ()
		{
			name = "Stopped";
		}

		public override IEnumerable<ATask> task ()
		{
			while (waiting) {
				yield return null;
			}
			completedSuccessfully = true;
		}

		public void stopWaiting ()
		{
			waiting = false;
		}
	}
}
