/*
 * Walks a unit next to another entity and moves resources one at a time from that entity's
 * inventory into the unit's, recording the counts in gathered. The three constructors differ only
 * in the target type and display name. The transfer loop spends simulated time per item and stops
 * for a resource when the unit's carrying budget is spent or the target runs out of it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Timber_and_Stone.Utility;
using UnityEngine;
using Timber_and_Stone.Blocks;

namespace Timber_and_Stone.Tasks
{
    class TaskLoot : ATask
    {
        private APlayableEntity unit;
        private Inventory targetInventory;

        public readonly Dictionary<Resource, int> gathered = new Dictionary<Resource, int>();

        private Transform target;

        public TaskLoot(APlayableEntity unit, Enemy target)
        {
            this.unit = unit;
            this.targetInventory = target.inventory;
            this.target = target.transform;
            this.name = "Looting";
        }

        public TaskLoot(APlayableEntity unit, WildFauna target)
        {
            this.unit = unit;
            this.targetInventory = target.inventory;
            this.target = target.transform;
            this.name = "Gathering";
        }

        public TaskLoot(APlayableEntity unit, ALivingEntity target)
        {
            this.unit = unit;
            this.targetInventory = target.inventory;
            this.target = target.transform;
            this.name = "Looting";
        }

        public override IEnumerable<ATask> task()
        {
            gathered.Clear();
            // The path is computed from the target's position when the walk asks for it, and
            // looting is skipped entirely if the walk fails.
            TaskSmartWalk move = new TaskSmartWalk(unit, delegate(Coordinate startCoord)
            {
                return new TaskGetPathClosestNeighbor(unit.coordinate, Coordinate.FromWorld(target.position));
            });

            yield return move;

            if (!move.completedSuccessfully)
                yield break;

            // Iterates a copy so items can be removed from the real inventory during the loop.
            Inventory clone = new Inventory(targetInventory);
            float unitWeightAvailable = unit.inventoryMaxWeight - unit.GetInventoryWeight();

            unit.fatigueRate = 1.0f;

            unit.LookAtIgnoreHeight(Coordinate.FromWorld(target.position));
            unit.PlayAnimation("gather");

            // The first item waits these 3 seconds plus its own time, and any overshoot carries
            // into the next item. Example: a first item of mass 2 taken by a hard worker waits 3 +
            // 1.6 = 4.6 seconds.
            float remainingTime = 3;

            foreach (KeyValuePair<Resource, int> kv in clone)
            {
                Resource resource = kv.Key;
                int quantity = kv.Value;

                if (!resource.isStorageAvailable())
                {
                    continue;
                }

                for (int i = quantity; i > 0; i--)
                {
                    // Taking stops only once the budget is below zero; an item is still taken with
                    // any remaining budget, even one smaller than its mass.
                    if (unitWeightAvailable < 0)
                    {
                        break;
                    }

                    // Checked before the wait and again through Remove after it, because the
                    // target inventory can change while waiting.
                    if (!targetInventory.Contains(resource))
                    {
                        break;
                    }

                    float itemTime = resource.mass;
                    if (unit.preferences["trait.HardWorker"])
                    {
                        itemTime *= 0.8f;
                    }

                    remainingTime += itemTime;
                    while (remainingTime > 0)
                    {
                        yield return null;
                        remainingTime -= Time.deltaTime;
                    }

                    if (!targetInventory.Remove(resource))
                    {
                        break;
                    }

                    unit.inventory.Add(resource, 1);
                    int count;
                    gathered.TryGetValue(resource, out count);
                    gathered[resource] = count + 1;

                    unitWeightAvailable -= resource.mass;

                    // Success means at least one item was moved.
                    this.completedSuccessfully = true;
                }
            }
        }

        public override void cleanup()
        {
            unit.workPercent = null;
            unit.fatigueRate = 0;
            unit.PlayAnimation(ALivingEntity.Animations.Idle);
            base.cleanup();
        }
    }
}
