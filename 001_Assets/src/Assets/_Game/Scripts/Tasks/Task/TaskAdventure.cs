/*
 * Waits about one second of frame time, yielding null each frame, and ends without setting
 * completedSuccessfully.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Timber_and_Stone.Tasks {
    public class TaskAdventure : ATask {
		public TaskAdventure() {
			name = "Adventuring";
		}
		
		public override IEnumerable<ATask> task() {
			float time = 1;
			while (time > 0) {
				yield return null;
				time -= Time.deltaTime;
			}
		}
	}
}
