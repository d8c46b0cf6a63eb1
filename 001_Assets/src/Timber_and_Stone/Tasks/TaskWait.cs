/*
 * Waits a set time by subtracting each frame's delta. Without a reason, the name counts down
 * rounded up: 2.3 seconds shows "Waiting for 3 seconds".
 */
using System.Collections.Generic;
using UnityEngine;

namespace Timber_and_Stone.Tasks
{
	internal class TaskWait : ATask
	{
		public TaskWait (float time) : this (time, null)
		{
		}

		public TaskWait (float time, string reason)
		{
			this.reason = reason;
			this.remainingTime = time;
			name = reason ?? "Waiting for " + Mathf.CeilToInt (time).ToString () + " seconds";
		}

		float remainingTime;
		string reason;

		public override IEnumerable<ATask> task ()
		{
			while (remainingTime > 0) {
				remainingTime -= Time.deltaTime;
				name = reason ?? "Waiting for " + Mathf.CeilToInt (remainingTime).ToString () + " seconds";
				yield return null;
			}
			completedSuccessfully = true;
		}
	}
}
