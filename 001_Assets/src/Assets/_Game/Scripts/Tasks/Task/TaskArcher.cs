using Timber_and_Stone.Profession.Human;
using System.Collections.Generic;
using UnityEngine;

namespace Timber_and_Stone.Tasks {
	/// <summary>
	/// Archer idle loop: three rounds of attack or wander, each followed by 5 to 7 one-second waits
	/// that still react to targets.
	/// </summary>
	internal class TaskArcher : ATask {
		private APlayableEntity unit;
		
		public TaskArcher(APlayableEntity unit) {
			this.unit = unit;
			name = "Military Idle";
			if (VSDebug.vsdebug) name += " (Archer)";
		}
		
		public override IEnumerable<ATask> task() {
			Transform target = LookForTarget();
			
			// No target or only an archery target ----------------
			if (target == null || target.tag == "ArcherTarget") {
				yield return new TaskMilitaryEquip(unit);
				completedSuccessfully = true; // Need this to make them change animations back to idle from archer idle.
			}
			// -------------------------
			
			for (int i = 0; i < 3; i++) {
				target = LookForTarget();
				if (target != null) {
					if (target.tag == "ArcherTarget") {
						yield return new TaskAttack(unit, target);
					} else {
						yield return new TaskAttackTarget(unit, target);
					}
				} else {
					yield return new TaskWander(unit, 1);
				}
				
				for (int x = Random.Range(5, 8); x > 0; x--) {
					target = LookForTarget();
					if (target != null) {
						if (target.tag == "ArcherTarget") {
							yield return new TaskAttack(unit, target);
						}
						else
						{
							yield return new TaskAttackTarget(unit, target);
						}
					}
					yield return new TaskWait(1);
				}
			}
		}
		
		public override void cleanup() {
			base.cleanup();
		}
		
		public Transform LookForTarget() {
			float minDist = float.PositiveInfinity;
			Transform target = null;
			
			// Living charge targets win regardless of distance, nearest first, and skip the vision
			// check.
			if (unit.preferences["preference.attackchargetargets"] == true) {
				foreach (Transform e in AManager<UnitManager>.getInstance().priorityEnemies) {
					if (e != null) {
						float d = Vector3.Distance(unit.transform.position, e.transform.position);
						if (d < minDist && e.GetComponent<Enemy>().isAlive()) {
							target = e;
							minDist = d;
						}
					}
				}
				
				if (target != null) return target;
			}
			
			float range = 6;
			
			// Vision radius is 6, 8 with good vision, 4 with bad. Good vision wins if both are
			// set.
			if (unit.preferences["trait.goodvision"] == true) range += 2;
			
			else if (unit.preferences["trait.badvision"] == true) range += -2;
			
			Collider[] cols = Physics.OverlapSphere(unit.transform.position, range);
			
			bool trainingArcher = unit.preferences["preference.train.archer"];
			
			// Training needs level 10 or below and a bow in the left hand with arrows in the
			// right.
			trainingArcher = trainingArcher && unit.getProfession().getLevel() <= 10;
			
			trainingArcher = trainingArcher && unit.weaponL is Weapon && unit.weaponR is Weapon;
			
			trainingArcher = trainingArcher && ((Weapon)unit.weaponL).weaponType == EWeaponType.BOW && ((Weapon)unit.weaponR).weaponType == EWeaponType.ARROW;
			
			bool foundArcheryTargets = false;
			minDist = Mathf.Infinity;
			foreach (Collider c in cols) {
				float dist = Vector3.Distance(unit.transform.position, c.transform.position);
				
				Enemy enemy = c.GetComponent<Enemy>();
				if (enemy != null) { // If we run into an enemy
					// Once any enemy is seen, archery targets are no longer taken for the
					// remaining colliders.
					foundArcheryTargets = true;
					if (target != null && target.tag == "ArcherTarget") { // but we have only found archery targets
						minDist = Mathf.Infinity; // Set the distance to infinity so that the enemy will always be closer than the target.
					}
					if (dist < minDist && enemy.isAlive()) {
						target = c.transform;
						minDist = dist;
					}
				}
				
				// ArcherTarget-tagged colliders must carry a BuildStructure.
				if (trainingArcher && !foundArcheryTargets && dist < minDist && c.transform.tag == "ArcherTarget" && c.GetComponent<BuildStructure>().isBuilt == true) { // If we're shooting at archery targets, the distance is less than the minDist, the block is an archery target, and its finished.
					target = c.transform;
					minDist = dist;
				}
			}
			
			return target;
		}
		
		
	}
}
