/*
 * A work task in which a unit fetches an axe, walks next to a tree and fills a work meter while
 * animations and chopping sounds play. When the meter is full it collects wood and sometimes a
 * seed, gains experience, may break its axe, and has the terrain manager chop the tree.
 * getPriority returns infinity while wood cannot be stored, otherwise distance plus the pool
 * offset. task() is a coroutine whose yielded sub-tasks run before their completedSuccessfully is
 * checked. The tree's beingChopped flag is set when task() starts and cleared in cleanup(),
 * together with the unit's fatigue rate, work meter and idle animation.
 */
using System.Collections.Generic;
using Timber_and_Stone.Utility;
using UnityEngine;
using Timber_and_Stone.API.Event;
using Timber_and_Stone.Profession;

namespace Timber_and_Stone.Tasks {
    public class WorkChopTree : AWorkTask {
        private Transform treeObj;
        /// <summary>
        /// Looked up once and shared by every instance of this task.
        /// </summary>
        private static Resource resourceWood = Resource.FromID(3);
        private static Resource resourceSeed = Resource.FromID(17);
        private static Resource[] resourceTools = Resource.FromID(new int[] { 78, 77, 76 }); // Axes

        private TreeFlora tree;

        private Coordinate treePos;

        public WorkChopTree(iPool workpool, TreeFlora tree) : base(workpool) {
            name = "Chopping Tree";
            treeObj = tree.transform;
            this.tree = tree;
            // Used only for the priority distance; task() walks to a target built from the tree's
            // chunk and block positions instead.
            treePos = Coordinate.FromWorld(treeObj.position);
        }

        public override float getPriority(ALivingEntity entity) {
            Coordinate entityPos = entity.coordinate;
            // An infinite priority is returned whenever there is nowhere to store the wood.
            if(WorkChopTree.resourceWood.isStorageAvailable() == false) {
                return Mathf.Infinity;
            }
            return (Vector3.Distance(entityPos.absolute, treePos.absolute) + getPriorityOffset());
        }

        public TreeFlora getTree() {
            return tree;
        }

        public override IEnumerable<ATask> task() {
            tree.beingChopped = true;

            TaskGetItems checkTool = new TaskGetItems(unit, ItemList.Any(WorkChopTree.resourceTools));
            yield return checkTool;

            if (!checkTool.completedSuccessfully) {
                unit.setBubble("I need an axe.");
                skipFailCounter = true;
                yield break;
            }

            foreach (Resource r in WorkChopTree.resourceTools) {
                if (unit.EquipHandR(r)) {
                    break;
                }
            }

            // The chunk position is offset by Vector3.up before the block coordinate is resolved.
            Coordinate target = Coordinate.FromChunkBlock(tree.chunkPos + Vector3.up, tree.blockPos);

            TaskSmartWalk path = new TaskSmartWalk(unit, delegate(Coordinate start) {
                return new TaskGetPathClosestNeighbor(start, target, unit.collider);
            });
            yield return path;

            if (!path.completedSuccessfully) {
                yield break;
            }

            unit.getModel().animation.CrossFade("chop", 0.1f);
            // Below 50 health the "mine" animation replaces "chop", and the loop below reads that
            // state and uses the faster pace.
            if (treeObj.GetComponent<TreeFlora>().health < 50) {
                unit.getModel().animation.CrossFade("mine", 0.1f);
            }
            unit.LookAtIgnoreHeight(treeObj.position);

            unit.workPercent = 0;
            unit.fatigueRate = 1f;
            do {
                AnimationState chopState = unit.getModel().animation["chop"];
                if (treeObj.GetComponent<TreeFlora>().health < 50) {
                    chopState = unit.getModel().animation["mine"];
                }
                // A sound plays at most once per animation cycle: only when the looped normalized
                // time falls between 0.08 and 0.13, the unit's audio is idle and the game is not
                // paused; each such hit also calls ChopSwing on the tree.
                if (
                    chopState != null
                    && (chopState.normalizedTime % 1f) > 0.08
                    && (chopState.normalizedTime % 1f) < 0.13
                    && !unit.audio.isPlaying
                    && Time.timeScale != 0
                ) {
                    unit.audio.clip = AManager<AssetManager>.getInstance().treeChoppingSFX.RandomElement();
                    unit.audio.volume = AManager<Options>.getInstance().soundfxVolume;
                    unit.audio.Play();
                    tree.ChopSwing();
                }

                // Example at level 0 and fatigue 0.25: 0.30 * 0.020 * 1 = 0.006 per second, about
                // 167 seconds to fill; below 50 health it is 3 * 0.040 * 1 = 0.12 per second,
                // about 8.3 seconds. The hardworker trait multiplies either pace by 1.25.
                float workingPace = 0.30f * ((0.020f + 0.0015f * unit.getProfession().getLevel()) * Time.deltaTime * (unit.fatigue + 0.75f));
                if (treeObj.GetComponent<TreeFlora>().health < 50) {
                    workingPace = 3 * ((0.040f + 0.0025f * unit.getProfession().getLevel()) * Time.deltaTime * (unit.fatigue + 0.75f));
                }
                if (unit.preferences["trait.hardworker"]) {
                    workingPace *= 1.25f;
                }

                unit.workPercent += workingPace;
                yield return null;
            } while (unit.workPercent < 1f);

            // Random.Range with ints excludes the upper bound, so yields are 1 to 2 by default, 3
            // to 5 for a sapling and 6 to 9 for a full tree.
            int randWood = Random.Range(1, 3);
            if (tree.stage == "sapling") {
                randWood = Random.Range(3, 6);
            } else if (tree.stage == "full") {
                randWood = Random.Range(6, 10);
            }
            if (AManager<ResourceManager>.getInstance().CheckForCrit(unit.weaponR)) {
                // A critical hit scales the yield by 1.5 rounded up, e.g. 5 becomes 8.
                randWood = Mathf.CeilToInt(randWood * 1.5f);
            }
            unit.inventory.Add(resourceWood, randWood);
            if (unit.preferences["notification.collect"]) {
                AManager<GUIManager>.getInstance().AddTextLine(unit.unitName + " collects " + randWood + " " + resourceWood.name + ".", unit.transform, false);
            }

            // A 5% roll, granted only when seed storage is available.
            if (Random.value < 0.05f && resourceSeed.isStorageAvailable()) {
                unit.inventory.Add(resourceSeed, 1);
                if (unit.preferences["notification.collect"]) {
                    AManager<GUIManager>.getInstance().AddTextLine(unit.unitName + " collects 1 " + resourceSeed.name + ".", unit.transform, false);
                }
            }

            unit.getProfession().AddExperience(25);
            // The breakage check comes after the reward, with the clumsy trait passed in; a broken
            // axe is removed from the right hand.
            if (AManager<ResourceManager>.getInstance().CheckForBreakage(unit.weaponR, unit.preferences["trait.clumsy"])) {
                if (unit.preferences["notification.brokentool"]) {
                    AManager<GUIManager>.getInstance().AddTextLine(unit.unitName + "'s " + unit.weaponR.name + " has broken.", unit.transform, false);
                }
                unit.SetHandR(null);
            }

            // Success is recorded before the tree is chopped; a burning tree also has its stump
            // removed.
            completedSuccessfully = true;
            AManager<TerrainObjectManager>.getInstance().Chop(unit.transform, tree);
            if (tree.onFire) {
                AManager<TerrainObjectManager>.getInstance().DeStump(unit.transform, tree);
            }
            yield break;
        }

        public override void cleanup() {
            unit.fatigueRate = 0f;
            unit.workPercent = null;
            tree.beingChopped = false;
            unit.PlayAnimation(ALivingEntity.Animations.Idle);
            base.cleanup();
        }
    }
}
