/*
 * Keeps the unit facing the merchant every frame while trading. The task never completes on its
 * own and ends unsuccessfully once merchant is null.
 */
using System.Collections.Generic;

namespace Timber_and_Stone.Tasks
{
	internal class TaskTrade : ATask
	{
		public TaskTrade (ALivingEntity unit, ALivingEntity merchant)
		{
			this.unit = unit;
			this.merchant = merchant;
			this.name = "Trading";
		}

		public ALivingEntity unit{ get; private set; }

		public ALivingEntity merchant{ get; private set; }

		public override IEnumerable<ATask> task ()
		{
			while (true) {
				if (merchant == null) {
					yield break; //abort trading at all - merchant is dead or departured.
				}
				unit.LookAtIgnoreHeight (merchant.transform.position);
				yield return null;
			}
		}

		public override void cleanup ()
		{
			base.cleanup ();
		}
	}
}
