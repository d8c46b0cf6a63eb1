/*
 * Fetches and equips a military unit's gear. For each slot it collects candidate resource IDs from
 * ResourceManager lists chosen by the unit's requested keys, reverses each list, and asks
 * TaskGetItems for an All request with one Optional choice per slot plus any otherItems. After a
 * successful fetch it equips the first acceptable right-hand and left-hand item; the helm, chest
 * and legs lists only shape the item request.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Timber_and_Stone.Blocks;
using Timber_and_Stone.Utility;
using UnityEngine;

namespace Timber_and_Stone.Tasks
{
    class TaskMilitaryEquip : ATask
    {
        private APlayableEntity unit;

        /// <summary>
        /// Extra requirement the caller sets before the task runs; appended to the request's
        /// choices when not null.
        /// </summary>
        public ItemList otherItems;

        public TaskMilitaryEquip(APlayableEntity unit)
        {
            this.unit = unit;
            this.name = "Upgrading equipment.";
        }

        public override IEnumerable<ATask> task()
        {

            int[] handR = new int[] { };
            int[] handL = new int[] { };

            int[] helm = new int[] { };
            int[] chest = new int[] { };
            int[] legs = new int[] { };

            List<int> tempList = new List<int>();

            #region Right Hand Select
            // Each requested key adds its ResourceManager list, and several keys in one slot
            // concatenate into one candidate list.
            if (unit.inventory.requested.ContainsKey(9))  //torch
            {
                tempList.Add(109);
            }
            if (unit.inventory.requested.ContainsKey(4))  //best arrows
            {
                tempList.AddRange(AManager<ResourceManager>.getInstance().listIndexArrowBest);
            }
            if (unit.inventory.requested.ContainsKey(5))  //worst arrows
            {
                tempList.AddRange(AManager<ResourceManager>.getInstance().listIndexArrowWorst);
            }
            if (unit.inventory.requested.ContainsKey(6))  //fire arrows
            {
                tempList.AddRange(AManager<ResourceManager>.getInstance().listIndexArrowFire);
            }

            if (unit.inventory.requested.ContainsKey(1)) //sword
            {
                tempList.AddRange(AManager<ResourceManager>.getInstance().listIndexSword);
            }
            if (unit.inventory.requested.ContainsKey(2)) //polearm
            {
                tempList.AddRange(AManager<ResourceManager>.getInstance().listIndexPolearm);
            }

            // Reversing puts later entries first, which for the hands is also the order tried when
            // equipping; with torch and swords requested, the sword entries come ahead of the
            // torch.
            handR = tempList.ToReverseArray();

            tempList.Clear();
            #endregion

            #region Left Hand Select
            if (unit.inventory.requested.ContainsKey(3))//bow
            {
                tempList.AddRange(AManager<ResourceManager>.getInstance().listIndexBow);
            }
            if (unit.inventory.requested.ContainsKey(26))//shield
            {
                tempList.AddRange(AManager<ResourceManager>.getInstance().listIndexShield);
            }

            handL = tempList.ToReverseArray();

            tempList.Clear();
            #endregion

            #region Helm Select
            if (unit.inventory.requested.ContainsKey(20)) //coif
            {
                tempList.AddRange(AManager<ResourceManager>.getInstance().listIndexLightHelm);
            }
            if (unit.inventory.requested.ContainsKey(21)) //plate helm
            {
                tempList.AddRange(AManager<ResourceManager>.getInstance().listIndexHeavyHelm);
            }

            helm = tempList.ToReverseArray();

            tempList.Clear();
            #endregion

            #region Chest Select
            if (unit.inventory.requested.ContainsKey(23)) //light armor
            {
                tempList.AddRange(AManager<ResourceManager>.getInstance().listIndexLightChest);
            }
            if (unit.inventory.requested.ContainsKey(24)) //heavy armor
            {
                tempList.AddRange(AManager<ResourceManager>.getInstance().listIndexHeavyChest);
            }

            chest = tempList.ToReverseArray();

            tempList.Clear();
            #endregion

            #region Legs Select
            if (unit.inventory.requested.ContainsKey(22)) //light armor
            {
                tempList.AddRange(AManager<ResourceManager>.getInstance().listIndexLightLegs);
            }
            if (unit.inventory.requested.ContainsKey(25)) //heavy armor
            {
                tempList.AddRange(AManager<ResourceManager>.getInstance().listIndexHeavyLegs);
            }

            legs = tempList.ToReverseArray();
            #endregion

            ItemList items = ItemList.All(
                ItemList.Optional(handR),
                ItemList.Optional(handL),

                ItemList.Optional(helm),
                ItemList.Optional(chest),
                ItemList.Optional(legs)
            );

            if (otherItems != null)
                items.choices.Add(otherItems);

            TaskGetItems task = new TaskGetItems(unit, items);

            yield return task;

            // Nothing is equipped if the fetch fails, and the task stays unsuccessful.
            if (!task.completedSuccessfully)
                yield break;

            // Stops at the first ID that EquipHandR accepts; the left hand below works the same
            // way.
            foreach (var handResource in handR)
            {
                if (unit.EquipHandR(Resource.FromID(handResource)))
                    break;
            }

            foreach (var handResource in handL)
            {
                if (unit.EquipHandL(Resource.FromID(handResource)))
                    break;
            }

            this.completedSuccessfully = true;
        }

        public override void cleanup()
        {
            base.cleanup();
        }
    }
}
