/*
 * Puts a unit to sleep, in a bed if possible and otherwise on the ground in the hall, and keeps it
 * asleep until its wake rule fires. The search first tries beds the unit owns, then beds assigned
 * to its profession, then open beds, and re-searches each time a walk fails or the bed it reached
 * has become occupied. After settling in, it sets fatigue recovery and regeneration, places the
 * sleep animation and particles, and checks the wake conditions every frame. cleanup reverses the
 * position, collider, rates and particles set here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Timber_and_Stone.Tasks
{
	internal class TaskSleep : ATask
	{
		BuildStructure bed;
		Transform sleepParticles;
		float adustedHeight;

		public TaskSleep (APlayableEntity unit)
		{
			this.unit = unit;
			this.name = "Sleeping";
		}

		public APlayableEntity unit{ get; private set; }

		public override IEnumerable<ATask> task ()
		{
			HashSet<BuildStructure> beds = FindBeds (unit, FindMode.OWNED);
			unit.UnequipAll ();
			yield return new TaskEmptyInventory (unit);
			// Attempts 1 to 4 search assigned beds (maxAttempts / 2 = 4) and attempts 5 to 8
			// search open beds; when attempts reaches 9 the loop ends with no bed. Each failed
			// attempt waits one frame.
			int maxAttempts = 8;
			int attempts = 0;
			while (attempts <= maxAttempts) {
				if (beds.Count <= 0) {
					yield return null;
					attempts++;
					beds = FindBeds (unit, attempts <= maxAttempts / 2 ? FindMode.ASSIGNED : FindMode.OPEN);
					bed = null;
				} else {
					// Each free bed's stand position is mapped to its bed, so the coordinate the
					// unit ends on looks up the chosen bed. A later bed with the same stand
					// position replaces an earlier one.
					Dictionary<Coordinate,BuildStructure> positions = new Dictionary<Coordinate, BuildStructure> ();
					foreach (BuildStructure struc in beds) {
						if (!struc.isOccupied ()) {
							if (struc.GetWorkingPositions (unit) != null || struc.shape == "1X1") {
								Vector3[] pos = struc.GetWorkingPositions (unit);
								// The first two returned vectors are used as the chunk and block
								// parts of the stand position.
								if (pos != null)
									positions [Coordinate.FromChunkBlock (pos [0], pos [1])] = struc;
							}
						}
					}
					Coordinate[] target = new Coordinate[ positions.Count ];
					int number = 0;
					foreach (var kv in positions) {
						target [number++] = kv.Key;
					}
					var path = new TaskSmartWalk<TaskGetPathToBlock> (unit, delegate(Coordinate start) {
						return new TaskGetPathToBlock (start, target, unit.collider);
					});
					yield return path;
					// After a successful walk, the unit's own coordinate is the key into
					// positions.
					if (path.completedSuccessfully) {
						bed = positions [unit.coordinate];
					}
					// A bed taken by another unit during the walk counts as a failed attempt, and
					// the search repeats.
					if (bed != null && !bed.isOccupied ()) {
						break;
					} else {
						yield return null;
						beds = FindBeds (unit, attempts <= maxAttempts / 2 ? FindMode.ASSIGNED : FindMode.OPEN);
						bed = null;
						attempts++;
					}
				}
			}
			if (bed == null) {
				// With no bed, the unit walks to the hall and then to the closest neighbour of
				// where it stands, and sleeps on the ground at the base rate of -11.
				yield return new TaskMoveToHall (unit);
				yield return new TaskSmartWalk (unit, delegate(Coordinate start) {
					return new TaskGetPathClosestNeighbor (start, unit.coordinate, unit.collider);
				});
				unit.fatigueRate = -11f;
				unit.getModel ().animation.CrossFade ("sleepground");
			} else {
				unit.setUsingOccupiable (bed.GetComponent<Occupiable>());
				// Recovery scales with bed quality: a quality of 1.5 gives a fatigue rate of
				// -16.5.
				unit.fatigueRate = -11f * bed.bedQuality;
				unit.LookAtIgnoreHeight (bed.transform.position);
				// A straw bed turns the unit around and nudges it, using the ground animation.
				// adustedHeight stays 0 here and on the ground, so cleanup moves the unit by
				// nothing.
				if (bed.structureName == "Straw Bed") {
					unit.transform.Rotate (new Vector3 (0, 180, 0));
					unit.transform.Translate (new Vector3 (0, 0.05f, -0.1f));
					unit.getModel ().animation.CrossFade ("sleepground");
				} else {
					//to be sure that unit is in the right place
					Vector3 bedCoord = bed.transform.position;
					// The unit is raised to the bed's height, and the offset is stored so cleanup
					// can lower it by the same amount.
					float heightDifference = bedCoord.y - unit.coordinate.world.y;
					adustedHeight = heightDifference;
					unit.transform.position = unit.coordinate.world + new Vector3 (0, heightDifference, 0);
					//Set the unit in the right position
					Vector3 bedSide = 
						bed.transform.InverseTransformPoint (unit.transform.position);
					// The unit's position in the bed's local space (z above or below 0) picks one
					// of the two mirrored bed animations.
					if (bedSide.z > 0) {
						unit.getModel ().animation.CrossFade ("sleepbed2");
					} else {
						unit.getModel ().animation.CrossFade ("sleepbed");
					}
					// The collider centre is shifted while in bed and restored to z 0 in cleanup.
					unit.transform.GetComponent<BoxCollider> ().center = new Vector3 (0, 0.2f, 0.3f);
				}
			}
			sleepParticles = (UnityEngine.Object.Instantiate (AManager<AssetManager>.getInstance ().sleepParticles) as Transform);
			unit.hitpointsRegen = 2;
			while (true) {
				// The particles follow the head bone every frame.
				sleepParticles.position = unit.getModel().transform.Find ("Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Neck/Bip01 Head/Bip01 HeadNub").position;
				if (unit.preferences ["sleep.autonomous"]) {
					// Autonomous sleepers wake when any enabled level's threshold is met: rested
					// at 0.65, well rested at 0.825, energetic at 1. For example, fatigue 0.7 with
					// only well rested enabled keeps the unit sleeping.
					if (unit.preferences ["sleep.autonomous.rested"] && unit.fatigue >= 0.65f ||
					                unit.preferences ["sleep.autonomous.wellrested"] && unit.fatigue >= 0.825f ||
					                unit.preferences ["sleep.autonomous.energetic"] && unit.fatigue >= 1f) {
						completedSuccessfully = true;
						yield break;
					}
				} else if (unit.preferences ["sleep.schedule"]) {
					// On a schedule, each pair of hours is one slot, and the unit wakes when the
					// current slot is not ticked; hour 7, for example, checks earlymorning. With
					// neither preference set, the unit sleeps until the task is ended from
					// outside.
					switch (AManager<TimeManager>.getInstance ().hour) {
					case 0:
					case 1:
						if (!unit.preferences ["sleep.schedule.midnight"]) {
							completedSuccessfully = true;
							yield break;
						}
						break;
					case 2:
					case 3:
						if (!unit.preferences ["sleep.schedule.latenight"]) {
							completedSuccessfully = true;
							yield break;
						}
						break;
					case 4:
					case 5:
						if (!unit.preferences ["sleep.schedule.dawn"]) {
							completedSuccessfully = true;
							yield break;
						}
						break;
					case 6:
					case 7:
						if (!unit.preferences ["sleep.schedule.earlymorning"]) {
							completedSuccessfully = true;
							yield break;
						}
						break;
					case 8:
					case 9:
						if (!unit.preferences ["sleep.schedule.morning"]) {
							completedSuccessfully = true;
							yield break;
						}
						break;
					case 10:
					case 11:
						if (!unit.preferences ["sleep.schedule.latemorning"]) {
							completedSuccessfully = true;
							yield break;
						}
						break;
					case 12:
					case 13:
						if (!unit.preferences ["sleep.schedule.midday"]) {
							completedSuccessfully = true;
							yield break;
						}
						break;
					case 14:
					case 15:
						if (!unit.preferences ["sleep.schedule.afternoon"]) {
							completedSuccessfully = true;
							yield break;
						}
						break;
					case 16:
					case 17:
						if (!unit.preferences ["sleep.schedule.lateafternoon"]) {
							completedSuccessfully = true;
							yield break;
						}
						break;
					case 18:
					case 19:
						if (!unit.preferences ["sleep.schedule.dusk"]) {
							completedSuccessfully = true;
							yield break;
						}
						break;
					case 20:
					case 21:
						if (!unit.preferences ["sleep.schedule.evening"]) {
							completedSuccessfully = true;
							yield break;
						}
						break;
					case 22:
					case 23:
						if (!unit.preferences ["sleep.schedule.night"]) {
							completedSuccessfully = true;
							yield break;
						}
						break;
					}
				}
				yield return null;
			}
		}

		/// <summary>
		/// Undoes everything sleep set up: lowers the unit by the height it was raised, idles it,
		/// removes the particles, resets the fatigue and regeneration rates, detaches it from any
		/// parent and restores the collider centre.
		/// </summary>
		public override void cleanup ()
		{
			unit.transform.position -= new Vector3(0, adustedHeight, 0);
			unit.PlayAnimation (ALivingEntity.Animations.Idle);
			if (sleepParticles != null) {
				GameObject.Destroy (sleepParticles.gameObject);
			}
			unit.fatigueRate = 0;
			unit.hitpointsRegen = 1;
			unit.transform.parent = null;
			unit.transform.GetComponent<BoxCollider> ().center = new Vector3 (0, 0.2f, 0);
			base.cleanup ();
		}

		enum FindMode
		{
			OWNED,
			ASSIGNED,
			OPEN
		}

		/// <summary>
		/// Only finished, unoccupied beds with stand positions count. Owned beds match only their
		/// owner, and only in OWNED mode. Assigned beds match only in ASSIGNED mode, for a playable
		/// unit of a ticked profession. OPEN mode adds only beds that are neither owned nor
		/// assigned.
		/// </summary>
		HashSet<BuildStructure> FindBeds (ALivingEntity entity, FindMode mode)
		{
			HashSet<BuildStructure> foundBeds = new HashSet<BuildStructure> ();
			foreach (BuildStructure structure in AManager<CraftingManager>.getInstance().bedStructures) {
				if (!structure.beingBuilt && !structure.isOccupied ()) {
					if (structure.GetWorkingPositions (unit) == null) {
						continue;
					}
					if (structure.bedOwned) {
						if (mode == FindMode.OWNED && structure.ownerName == entity.unitName) {
							foundBeds.Add (structure);
						} else {
							continue;
						}
					}
					if (structure.bedAssigned) {
						if (mode == FindMode.ASSIGNED && entity is APlayableEntity && checkProfessionAssignment (entity as APlayableEntity, structure)) {
							foundBeds.Add (structure);
						} else {
							continue;
						}
					}
					if (mode == FindMode.OPEN) {
						foundBeds.Add (structure);
					}
				}
			}
			return foundBeds;
		}

		/// <summary>
		/// The unit's profession name selects the bed flag of the same profession; names not listed
		/// give false.
		/// </summary>
		bool checkProfessionAssignment (APlayableEntity unit, BuildStructure structure)
		{
			string professionName = unit.getProfession ().getProfessionName ();

			switch (professionName) {
			case "Adventurer":
				if (structure.adventurer)
					return true;
				break;
			case "Archer":
				if (structure.archer)
					return true;
				break;
			case "Blacksmith":
				if (structure.blacksmith)
					return true;
				break;
			case "Builder":
				if (structure.builder)
					return true;
				break;
			case "Carpenter":
				if (structure.carpenter)
					return true;
				break;
			case "Engineer":
				if (structure.engineer)
					return true;
				break;
			case "Farmer":
				if (structure.farmer)
					return true;
				break;
			case "Forager":
				if (structure.forager)
					return true;
				break;
			case "Fisherman":
				if (structure.fisherman)
					return true;
				break;
			case "Infantry":
				if (structure.infantry)
					return true;
				break;
			case "Miner":
				if (structure.miner)
					return true;
				break;
			case "Stone Mason":
				if (structure.stonemason)
					return true;
				break;
			case "Tailor":
				if (structure.tailor)
					return true;
				break;
			case "Trader":
				if (structure.trader)
					return true;
				break;
			case "Herder":
				if (structure.herder)
					return true;
				break;
			case "Wood Chopper":
				if (structure.woodchopper)
					return true;
				break;
			}
			return false;
		}
	}
}
