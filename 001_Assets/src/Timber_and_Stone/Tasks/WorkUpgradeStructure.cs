/*
 * Upgrades a built structure into the structure referenced by its upgradeObj. The beingUpgraded
 * flag on the current structure lets only one task proceed, and cleanup clears it. The task
 * gathers the upgrade's resources (plus a hammer if required), walks to a working position and
 * drives Build each frame until it reports completion. It then removes the materials and fires a
 * build event before awarding experience and possibly breaking the tool. Lastly it spawns the
 * upgraded structure in place of the old one and deconstructs the old one.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Timber_and_Stone;
using Timber_and_Stone.API.Event;
using Timber_and_Stone.Event;
using Timber_and_Stone.Tasks;
using Timber_and_Stone.Utility;

namespace Timber_and_Stone.Tasks
{
    class WorkUpgradeStructure : AWorkTask
    {
        public Transform structure
        {
            get;
            private set;
        }
        /// <summary>
        /// The name falls back to a generic label and uses the structure's own name only when a
        /// BuildStructure component is found on it.
        /// </summary>
        public WorkUpgradeStructure(iPool workpool, Transform structure)
            : base(workpool)
        {
            this.structure = structure;
            structPos = Coordinate.FromWorld(structure.position);
            this.name = "Upgrading storage";
            BuildStructure build;
            if (structure.OutComponent(out build))
            {
                this.name = "Upgrading " + build.structureName; 
            }
        }

        // The position of the structure, stored at instantiation.
        private Coordinate structPos;

        /// <summary>
        /// Priority is the distance from the entity to the cached structure position, plus the
        /// offset, minus 50. For example, an entity 10 units away with offset 0 gets -40.
        /// </summary>
        public override float getPriority(ALivingEntity entity)
        {
            Coordinate pos = entity.coordinate;
            return Vector3.Distance(pos.absolute, this.structPos.absolute) + getPriorityOffset() - 50f;
        }

        /// <summary>
        /// Walk and build
        /// </summary>
        public override IEnumerable<ATask> task()
        {
            // These are the resource IDs accepted as a hammer. They are tried in this order both
            // for the failure message and when equipping.
            int[] acceptableHammer = {69, 68, 67};

            BuildStructure currentBS   = structure.GetComponent<BuildStructure>();
            BuildStructure upgradedBS = currentBS.upgradeObj.GetComponent<BuildStructure>();
            Dictionary<int, int> requiredMats;
            
            // The first task to reach this claims the structure. Any task that finds it already
            // claimed ends immediately without success.
            if (!currentBS.beingUpgraded)
            {
                currentBS.beingUpgraded = true;

                ItemList ingredients = ItemList.All();
                
                if (upgradedBS.requiresHammer)
                {
                    ingredients.Add(ItemList.Any(acceptableHammer));
                }

                requiredMats = new Dictionary<int, int>();
                List<int> usedIngredients = new List<int>();
                // resourceTypes and resourceAmounts are parallel arrays. For example, types [a, b]
                // with amounts [3, 1] give usedIngredients [a, a, a, b] and requiredMats {a: 3, b:
                // 1}. A type listed twice would make Dictionary.Add throw.
                for (int a = 0; a < upgradedBS.resourceTypes.Length; a++)
                {
                    
                    requiredMats.Add(upgradedBS.resourceTypes[a], upgradedBS.resourceAmounts[a]);
                    
                    for (int r = 0; r < upgradedBS.resourceAmounts[a]; r++)
                    {
                        usedIngredients.Add(upgradedBS.resourceTypes[a]);
                    }
                }
                ingredients.Add(usedIngredients.ToArray());

                TaskGetItems prepTask = new TaskGetItems(unit, ingredients);
                yield return prepTask;

                if (!prepTask.completedSuccessfully)
                {
                  	// The message blames the materials when a hammer is in the inventory or in
                  	// storage, or when none is needed. Otherwise it asks for a hammer.
                  	bool hasMaterials = false;
                    for (int a = 0; a < acceptableHammer.Length; a++)
                    {
                        if (unit.inventory.Contains(acceptableHammer[a]))
                        {
                            hasMaterials = true;
                            break;
                        }
                        if (AManager<ResourceManager>.getInstance().materials[acceptableHammer[a]] > 0)
                        {
                            hasMaterials = true;
                            break;
                        }
                    }

                    if (hasMaterials || !upgradedBS.requiresHammer)
                    {
                        unit.setBubble("We don't have the materials to upgrade the " + currentBS.structureName.ToLower() + ".");
                    }
                    else
                    {
                        unit.setBubble("I need a hammer to upgrade the " + currentBS.structureName.ToLower() + ".");
                    }

                    this.skipFailCounter = true;

                    yield break;
                }
             
                // The unit equips the first hammer ID that EquipHandR accepts, and this happens
                // even when the upgrade does not require a hammer.
                foreach (int i in acceptableHammer)
                {
                    if (unit.EquipHandR(Resource.FromID(i)))
                    {
                        break;
                    }
                }

                Coordinate[] positions = currentBS.GetAllWorkingPositions(unit);


                // With no reachable working position the task stops with a bubble and does not try
                // to walk.
                if (positions.Length <= 0)
                {
                    unit.setBubble("I can't get to the " + currentBS.structureName.ToLower() + ".");
                    yield break;
                }

                TaskSmartWalk<TaskGetPathToBlock> TSpath = new TaskSmartWalk<TaskGetPathToBlock>(unit, (start) => { return new TaskGetPathToBlock(start, positions, unit.collider); });
                yield return TSpath;
                    
                if (!TSpath.completedSuccessfully)
                {
                    yield break;
                }

                //Success.
                unit.LookAtIgnoreHeight(structure.position);
                
                // The hammer animation also drives the sound timing in the work loop.
                if (upgradedBS.requiresHammer)
                {
                    unit.getModel().animation.CrossFade("hammer", 0.1f);
                }
                else
                {
                    unit.getModel().animation.CrossFade("gather", 0.1f);
                }
                
                unit.fatigueRate = 1f;
                currentBS.crafter = unit;
            }
            else
            {
                yield break;
            }

            do
            {
                // A hammer sound starts once per animation cycle when the fractional part of
                // normalizedTime lies between 0.2 and 0.25 (for example 3.22 gives 0.22), provided
                // no clip is already playing and the game is not paused.
                if (upgradedBS.requiresHammer && unit.getModel().animation["hammer"].normalizedTime % 1f > 0.2f && unit.getModel().animation["hammer"].normalizedTime % 1f < 0.25f && !unit.audio.isPlaying && Time.timeScale != 0)
                {
                    unit.audio.clip = AManager<AssetManager>.getInstance().hammeringSFX.RandomElement();
                    unit.audio.volume = AManager<Options>.getInstance().soundfxVolume;
                    unit.audio.Play();
                }

                // This uses the same pace as training but without craftingTime or the hardworker
                // bonus. Build returns the structure's overall progress, and the loop ends once
                // that reaches 1.
                float workPerFrame = (0.25f + (unit.getProfession().getLevel() * 0.05f)) * UnityEngine.Time.deltaTime * (unit.fatigue + 0.75f);
                unit.workPercent = currentBS.Build(workPerFrame);

                yield return null;
            }
            while (unit.workPercent < 1);

            // Materials are removed only after the work loop finishes, using the per-type counts
            // from requiredMats.
            foreach (KeyValuePair<int, int> mat in requiredMats)
            {
                unit.inventory.Remove(mat.Key, mat.Value);
            }

            //Track stats.
            EventBuildStructure evt = new EventBuildStructure(unit, currentBS, currentBS.expAwarded);

            // Pre and post handlers both run before the award, and the experience given is read
            // back from the event afterwards.
            EventManager.getInstance().InvokePre(evt);
            EventManager.getInstance().InvokePost(evt);

            unit.getProfession().AddExperience(evt.experience);

            // When the breakage check passes for the right-hand item (taking the clumsy trait into
            // account), a notification is shown if the unit's preference allows it, and the hand
            // is cleared.
            if (AManager<ResourceManager>.getInstance().CheckForBreakage(unit.weaponR, unit.preferences["trait.clumsy"]))
            {
                if (unit.preferences["notification.brokentool"])
                {
                    AManager<GUIManager>.getInstance().AddTextLine(unit.unitName + "'s " + unit.weaponR.name + " has broken.", unit.transform);
                }
                unit.SetHandR(null);
            }

            completedSuccessfully = true;

            //Build the next structure in the chain.
            Transform newStructure = UnityEngine.Object.Instantiate(currentBS.upgradeObj, structure.position, structure.rotation) as Transform;

            // The replacement is spawned at the old structure's position and rotation and set up
            // directly as built, with the old rotation value copied over. It is parented to the
            // chunk at startingChunk with y lowered by one.
            newStructure.GetComponent<BuildStructure>().Init();
            newStructure.GetComponent<BuildStructure>().choosing = false;
            newStructure.GetComponent<BuildStructure>().isBuilt = true;
            newStructure.GetComponent<BuildStructure>().rotation = currentBS.rotation;
            newStructure.GetComponent<BuildStructure>().beingBuilt = false;
            newStructure.GetComponent<BuildStructure>().RenderTextured();
            newStructure.GetComponent<BuildStructure>().HideAccessPoints();
            newStructure.GetComponent<BuildStructure>().ParseStandPos();
            newStructure.parent = AManager<ChunkManager>.getInstance().chunkArray[(int) currentBS.startingChunk.x, (int) currentBS.startingChunk.y-1, (int) currentBS.startingChunk.z].chunkObj;

            // The old structure is deconstructed only after its replacement exists. The
            // replacement is then registered as built with the crafting manager.
            currentBS.DeConstruct(false, false, false);

            newStructure.GetComponent<BuildStructure>().AddBlocks(98);
            AManager<CraftingManager>.getInstance().StructureIsBuilt(newStructure.GetComponent<BuildStructure>());
        }

        /// <summary>
        /// Clears the upgrade claim on every exit path, whether the task failed early or completed,
        /// so the structure can be claimed again.
        /// </summary>
        public override void cleanup()
        {
            unit.workPercent = null;

            structure.GetComponent<BuildStructure>().beingUpgraded = false;
            unit.PlayAnimation(ALivingEntity.Animations.Idle);
            base.cleanup();
        }

    }

}
