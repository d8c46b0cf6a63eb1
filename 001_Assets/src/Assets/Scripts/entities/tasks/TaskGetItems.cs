/*
 * Gathers the items a unit needs from storage, dropping off items it holds that the list does not
 * need. A copy of the inventory, plus held weapons, is matched against the item list first; items
 * still missing are reserved from global stock into itemsList, and Fill-mode items are queued in
 * fillItems. The unit's standing requests are then reserved too, minus those the list already
 * covers. The task then walks from storage to storage, depositing, picking up and filling at each,
 * until nothing is left, and finally equips armour. cleanup returns any reservation still in
 * itemsList to stock.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

using Timber_and_Stone.Utility;
using Timber_and_Stone.Event;

namespace Timber_and_Stone.Tasks {
    class TaskGetItems : ATask {
        private APlayableEntity unit;
        private ItemList list;

        /// <summary>
        /// Counts of owned items not yet claimed by the list; whatever remains is what gets dropped
        /// off.
        /// </summary>
        private Dictionary<int, int> invClone;
        /// <summary>
        /// Items reserved from stock but not yet picked up; reserving already subtracts them from
        /// materials.
        /// </summary>
        private Dictionary<int, int> itemsList = new Dictionary<int, int>();
        private Dictionary<int, int> fillItems = new Dictionary<int, int>();
        /// <summary>
        /// Mass of the reserved items still to be picked up, used to keep room for them when
        /// filling.
        /// </summary>
        float gainedMass;

        bool filling = false;
        bool dropoff = false;

        public TaskGetItems(APlayableEntity unit, ItemList list) : this(unit, true, list) { }

        public TaskGetItems(APlayableEntity unit, bool dropoff, ItemList list) {
            this.unit = unit;
            // Wrapping in All means every top-level entry must be satisfied for the task to
            // proceed.
            this.list = ItemList.All(list);
            this.dropoff = dropoff;

            this.name = "Gathering required items";
        }

        public override IEnumerable<ATask> task() {
            var resource = AManager<ResourceManager>.getInstance();

            invClone = new Dictionary<int, int>();
            foreach (KeyValuePair<Resource, int> kv in unit.inventory) {
                invClone.Add(kv.Key.index, kv.Value);
            }
            // Each held weapon counts as one owned unit of its resource, so it can satisfy the
            // list.
            foreach (Resource held in new Resource[] { unit.weaponR, unit.weaponL }) {
                if (held != null) invClone[held.index] = (invClone.ContainsKey(held.index) ? invClone[held.index] : 0) + 1;
            }

            // Reservations made by children before the failing one stay in itemsList until cleanup
            // returns them.
            if (!retrieveItemsList(invClone, list)) {
                yield break;
            }

            // Keep the items the unit maintains, and fetch those it misses
            var requested = new Dictionary<List<int>, int>();
            foreach (var kv in unit.inventory.getRequestedList()) {
                requested[resource.requestTable[kv.Key]] = kv.Value;
            }
            // Requests already satisfied by the required list are removed so they are not fetched
            // twice.
            checkRequested(requested, list);
            foreach (var kv in requested) {
                for (int i = 0; i < kv.Value; i++) {
                    // Each request is one Optional choice over its ids in reversed order; failing
                    // to find one is ignored.
                    retrieveItemsList(invClone, ItemList.Optional(kv.Key.ToReverseArray()));
                }
            }

            while (itemsList.Count > 0 || filling) {
                var storageTypes = new HashSet<int>();
                // Only storages holding a type still to be fetched or filled are considered as
                // destinations.
                foreach (var kv in itemsList) storageTypes.Add(resource.resources[kv.Key].storageIndex);
                foreach (var kv in fillItems) storageTypes.Add(resource.resources[kv.Key].storageIndex);

                TaskWalkToStorage pathTask = new TaskWalkToStorage(unit, storageTypes);
                yield return pathTask;
                if (!pathTask.completedSuccessfully)
                    yield break;

                BuildStructure destStorage = pathTask.destStorage;
                unit.LookAtIgnoreHeight(destStorage.transform.position);
                unit.getModel().animation.CrossFade("gather", 0.1f);
                float time = 0;

                if (dropoff) {
                    foreach (var kv in invClone) {
                        Resource res = resource.resources[kv.Key];
                        // A wagon accepts every resource; other storages only their own storage
                        // index.
                        if (res.storageIndex != destStorage.storageIndex && destStorage.tag != "Wagon") continue;
                        // Capped at the real quantity, since the copied counts include held
                        // weapons that may not be in the inventory.
                        int amount = Mathf.Min(kv.Value, unit.inventory.Quantity(kv.Key));
                        unit.inventory.Remove(kv.Key, amount);
                        resource.materials[kv.Key] += amount;
                        time += res.mass * amount;
                    }
                }

                // Iterates a copy because entries are removed from itemsList inside the loop.
                foreach (var kv in new Dictionary<int, int>(itemsList)) {
                    Resource res = resource.resources[kv.Key];
                    if (res.storageIndex != destStorage.storageIndex && destStorage.tag != "Wagon") continue;
                    unit.inventory.Add(kv.Key, kv.Value);
                    itemsList.Remove(kv.Key);
                    gainedMass -= res.mass * kv.Value;
                    time += res.mass * kv.Value;
                }

                if (filling) {
                    foreach (var kv in new Dictionary<int, int>(fillItems)) {
                        Resource res = resource.resources[kv.Key];
                        if (res.storageIndex != destStorage.storageIndex && destStorage.tag != "Wagon") continue;
                        int amount = Mathf.Min(kv.Value, resource.materials[kv.Key]);
                        // Room excludes mass still reserved for pickup; e.g. capacity 50, carried
                        // 30, reserved 8, item mass 5 gives room 12 and at most 2 items.
                        float room = unit.inventoryMaxWeight - unit.GetInventoryWeight() - gainedMass;
                        if (amount * res.mass > room) amount = Mathf.FloorToInt(room / res.mass);
                        if (amount > 0) {
                            resource.materials[kv.Key] -= amount;
                            unit.inventory.Add(kv.Key, amount);
                            time += res.mass * amount;
                        }
                        // Each fill entry is tried only once, whether or not anything fit.
                        fillItems.Remove(kv.Key);
                    }
                    filling = fillItems.Count > 0;
                }

                // Time spent equals the total mass moved at this stop.
                yield return new TaskWait(time);
                unit.PlayAnimation(ALivingEntity.Animations.Idle);
            }

            EquipBestArmor();
            completedSuccessfully = true;
        }

        public override void cleanup() {
            unit.PlayAnimation(ALivingEntity.Animations.Idle);

            var resource = AManager<ResourceManager>.getInstance();
            // Only items still reserved remain here; picked-up items were removed from itemsList.
            foreach (var kv in itemsList) {
                resource.materials[kv.Key] += kv.Value;
            }

            base.cleanup();
        }

        /// <summary>
        /// Lowers the count of the first request with a positive count whose id list contains a
        /// required item, removing it when the count reaches zero. For Choose and Optional lists
        /// only the first child is examined.
        /// </summary>
        protected void checkRequested(Dictionary<List<int>, int> requested, AItemList list) {
            if(list is Item) {
                var item = (list as Item).item;
                List<int> key = null;
                foreach(var kv in requested) {
                    if (kv.Key.Contains(item) && kv.Value > 0) {
                        key = kv.Key;
                        break;
                    }
                }

                if (key != null) {
                    if (requested[key] > 1) {
                        requested[key]--;
                    }
                    else
                        requested.Remove(key);
                }
            }
            else if(list is ItemList) {
                var itemList = list as ItemList;
                foreach(var child in itemList.choices) {
                    checkRequested(requested, child);
                    if (itemList.mode == ItemList.Mode.Choose) break;
                    if (itemList.mode == ItemList.Mode.Optional) break;
                }
            }
        }

        /// <summary>
        /// Top-level calls behave as if inside an Optional list.
        /// </summary>
        protected bool retrieveItemsList(Dictionary<int, int> inventory, AItemList list) {
            return retrieveItemsList(inventory, list, ItemList.Mode.Optional);
        }
        /// <summary>
        /// Satisfies one list entry: a Fill-mode item is queued for filling; otherwise an item is
        /// taken from the given inventory counts, or else reserved from stock, and fails if stock
        /// is empty. For lists, All fails on the first failing child, Choose and Optional succeed
        /// on the first succeeding child, Choose fails if none succeed, and other cases return
        /// true.
        /// </summary>
        protected bool retrieveItemsList(Dictionary<int, int> inventory, AItemList list, ItemList.Mode parentMode) {
            if (list is Item) {
                int item = (list as Item).item;

                if (parentMode == ItemList.Mode.Fill) {
                    if (fillItems.ContainsKey(item)) {
                        fillItems[item]++;
                    }
                    else {
                        fillItems.Add(item, 1);
                    }
                    filling = true;
                    return true;
                }

                if (inventory.ContainsKey(item) && inventory[item] > 0) {
                    inventory[item]--;
                    // Removing zeroed entries keeps the copied inventory to what is actually left
                    // for dropoff.
                    if (inventory[item] == 0) inventory.Remove(item);
                    return true;
                }

                var resource = AManager<ResourceManager>.getInstance();
                if (resource.materials[item] > 0) {
                    if (!itemsList.ContainsKey(item)) {
                        itemsList.Add(item, 0);
                    }
                    itemsList[item]++;
                    resource.materials[item]--;
                    gainedMass += (list as Item).resource.mass;
                    return true;
                }
                return false;
            }
            else if (list is ItemList) {
                var itemList = list as ItemList;
                foreach (var child in itemList.choices) {
                    var result = retrieveItemsList(inventory, child, itemList.mode);
                    if (!result && itemList.mode == ItemList.Mode.All)
                        return false;

                    if (result && itemList.mode == ItemList.Mode.Choose)
                        return true;
                    if (result && itemList.mode == ItemList.Mode.Optional) return true;
                }

                if (itemList.mode == ItemList.Mode.Choose)
                    return false;
                return true;
            }

            // Anything that is neither an Item nor an ItemList fails.
            return false;
        }

        protected void EquipBestArmor() {
            var resource = AManager<ResourceManager>.getInstance();

            // Light pieces are added before heavy and the list is reversed, so the last heavy
            // index is tried first and the first light index last; trying stops at the first piece
            // that equips.
            var q = new List<int>();
            q.AddRange(resource.listIndexLightHelm);
            q.AddRange(resource.listIndexHeavyHelm);
            q.Reverse();
            foreach (int i in q) {
                if (unit.EquipHelm((Armor)Resource.FromID(i)))
                    break;
            }

            q.Clear();
            q.AddRange(resource.listIndexLightChest);
            q.AddRange(resource.listIndexHeavyChest);
            q.Reverse();
            foreach (int i in q) {
                if (unit.EquipChest((Armor)Resource.FromID(i)))
                    break;
            }

            q.Clear();
            q.AddRange(resource.listIndexLightLegs);
            q.AddRange(resource.listIndexHeavyLegs);
            q.Reverse();
            foreach (int i in q) {
                if (unit.EquipBoots((Armor)Resource.FromID(i)))
                    break;
            }
        }
    }
}
