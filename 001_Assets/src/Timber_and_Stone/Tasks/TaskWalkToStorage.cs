/*
 * Walks a unit to a working position of any storage of the given types, then records which storage
 * it reached. Each pass collects working positions from every matching storage, gives them to a
 * smart walk as path targets and repeats if the walk fails or reset was called meanwhile. A pass
 * that finds no positions ends the task without success.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Timber_and_Stone.Tasks
{
	internal class TaskWalkToStorage : ATask
	{
		APlayableEntity unit;
		public BuildStructure destStorage;
		bool allowWalk;

		public TaskWalkToStorage (APlayableEntity unit, HashSet<int> storageTypes) : this (unit, storageTypes.ToList<int> ())
		{
		}

		public TaskWalkToStorage (APlayableEntity unit, List<int> storageTypes)
		{
			this.unit = unit;
			this.storageTypes = storageTypes;
			if (VSDebug.vsdebug)
				name = "Walking to storage";
			else
				name = null;
		}

		public List<int> storageTypes{ get; private set; }

		public override IEnumerable<ATask> task ()
		{
			List<Coordinate> targets = new List<Coordinate> ();
			Dictionary<Coordinate, BuildStructure> structures = new Dictionary<Coordinate, BuildStructure> ();
			TaskSmartWalk<TaskGetPathToBlock> pathTask;
			while (true) {
				targets = new List<Coordinate> ();
				structures = new Dictionary<Coordinate, BuildStructure> ();
				foreach (int storageType in storageTypes) {
					List<Transform> storages = AManager<CraftingManager>.getInstance ().FindStorage (storageType, unit);
					if (storages == null || storages.Count == 0) {
						continue;
					} else {
						for (int i = 0; i < storages.Count; i++) {
							BuildStructure structure = storages [i].GetComponent<BuildStructure> ();
							Coordinate[] standArray = structure.GetAllWorkingPositions(unit);
							foreach (Coordinate pos in standArray) {
								targets.Add (pos);
								// Overlapping storages can add the same position twice; the first
								// storage found keeps that position.
								if (!structures.ContainsKey (pos)) {
									structures.Add (pos, structure);
								}
							}
						}
					}
				}
				if (targets.Count <= 0) {
					yield break;
				}
				allowWalk = true;
				pathTask = new TaskSmartWalk<TaskGetPathToBlock> (unit, delegate(Coordinate startCoord) {
					return new TaskGetPathToBlock (startCoord, targets.ToArray (), unit.collider);
				});
				// The walk checks onMoveCheck when moving between blocks; it reports true once
				// reset has cleared allowWalk.
				pathTask.onMoveBlock += this.onMoveCheck;
				yield return pathTask;
				if (pathTask.completedSuccessfully && allowWalk) {
					break;
				}
			}
			// The path finder's index refers to this final pass's targets list, which is mapped
			// back to its storage.
			destStorage = structures [targets [pathTask.taskPathFinder.getTargetIndex ().Value]];
			completedSuccessfully = pathTask.completedSuccessfully;
		}

		bool onMoveCheck ()
		{
			return !allowWalk;
		}

		/// <summary>
		/// Makes the current pass not count even if its walk succeeds, so storages are searched
		/// again.
		/// </summary>
		public void reset ()
		{
			allowWalk = false;
		}
	}
}
