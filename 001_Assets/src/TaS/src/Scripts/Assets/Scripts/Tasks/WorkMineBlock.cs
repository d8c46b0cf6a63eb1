/*
 * A work task in which a unit mines a single block. getPriority rejects blocks that are boxed in
 * by non-air on all six sides and blocks whose drops have no storage available. Otherwise it
 * favours blocks that are near and high up. The block's properties and drop list are cached and
 * read again whenever the block changes. task() fetches a pickaxe and walks next to the block. It
 * flags the block as Work and lowers the block's HP frame by frame, then raises an EventMine whose
 * result decides whether the reward is granted and the block destroyed. cleanup clears the Work
 * flag.
 */
using System.Collections;
using System.Collections.Generic;
using Timber_and_Stone;
using Timber_and_Stone.Event;
using UnityEngine;
using Timber_and_Stone.API.Event;
using Timber_and_Stone.API;
using Timber_and_Stone.Blocks;
using Timber_and_Stone.Utility;

namespace Timber_and_Stone.Tasks
{
    class WorkMineBlock : AWorkTask
    {
        /// <summary>
        /// Drop list cached for blocktomine; it becomes an empty array when getDrops returns null,
        /// so the loops over it never meet null.
        /// </summary>
        private KeyValuePair<int, uint>[] resources;
        private BlockProperties blocktomine;

        public WorkMineBlock(iPool pool, Coordinate coordinate) : base (pool)
        {
            this.coordinate = coordinate;
        }
        public Coordinate coordinate { get; private set; }
        
        public override float getPriority(ALivingEntity entity)
        {
            Coordinate entityCoord = entity.coordinate;
            ChunkManager chunk = AManager<ChunkManager>.getInstance();
            // A block with no air on any of its six sides cannot be reached, so it gets infinity
            // and is never chosen.
            if (chunk.GetBlock(coordinate + Vector3i.up).properties != BlockProperties.BlockAir &&
                chunk.GetBlock(coordinate + Vector3i.down).properties != BlockProperties.BlockAir &&
                chunk.GetBlock(coordinate + Vector3i.left).properties != BlockProperties.BlockAir &&
                chunk.GetBlock(coordinate + Vector3i.right).properties != BlockProperties.BlockAir &&
                chunk.GetBlock(coordinate + Vector3i.forward).properties != BlockProperties.BlockAir &&
                chunk.GetBlock(coordinate + Vector3i.backward).properties != BlockProperties.BlockAir)
                return float.PositiveInfinity;
            // The drops are read again only when the block's properties differ from the cached
            // ones.
            if (chunk.GetBlock(coordinate).properties != blocktomine)
            {
                blocktomine = chunk.GetBlock(coordinate).properties;
                resources = chunk.GetBlock(coordinate).properties.getDrops() ?? new KeyValuePair<int, uint>[]{};
            }
            // A single drop whose resource has no storage available makes the block ineligible.
            foreach (KeyValuePair<int, uint> kv in resources)
            {
                if (!Resource.FromID(kv.Key).isStorageAvailable())
                    return float.PositiveInfinity;
            }
            // Distance plus 25 minus 1.4 times the height: at distance 10, a block at y=5 scores
            // 10+25-7=28 and one at y=20 scores 7, so higher blocks come first.
            return (Vector3.Distance(entityCoord.absolute, coordinate.absolute) + 25) - (coordinate.absolute.y * 1.4f);
        }

        public override IEnumerable<ATask> task()
        {
            name = "Mining";
            BlockProperties bp = AManager<ChunkManager>.getInstance().GetBlock(coordinate).properties;
            if (bp != null)
                name += " " + bp.getName();
            // Reversed list; equipping stops at the first pickaxe in this order that succeeds.
            int[] pickaxes = AManager<ResourceManager>.getInstance().listIndexPickaxe.ToReverseArray();
            TaskGetItems checkTask;
            yield return checkTask = new TaskGetItems(unit, ItemList.Any(pickaxes));
            if(checkTask.completedSuccessfully == false)
            {
                unit.setBubble("I'm in need of a pickaxe.");
                skipFailCounter = true;
                yield break;
            }
            foreach (int p in pickaxes)
            {
                if (unit.EquipHandR(Resource.FromID(p)))
                    break;
            }
            TaskSmartWalk walkTask;
            yield return walkTask = new TaskSmartWalk(unit, start => new TaskGetPathClosestNeighbor(start, coordinate,unit.collider));
            
            if (!walkTask.completedSuccessfully)
                yield break;

            unit.LookAtIgnoreHeight(coordinate);
            // The Work flag is set directly in the chunk array; cleanup clears the same flag
            // however the task ends.
            AManager<ChunkManager>.getInstance().chunkArray[coordinate.chunk.x, coordinate.chunk.y, coordinate.chunk.z].blocks[coordinate.block.x, coordinate.block.y, coordinate.block.z].setFlags(ChunkData.BlockFlag.Work);
            
            // While the block above is obstructed, the unit waits one second and retries, for up
            // to 11 tries; if it stays blocked, the loop ends without success. The first
            // unobstructed try mines and breaks out, so at most one block is mined.
            for (int i = 0; i <= 10; ++i)
            {
                if (AManager<ChunkManager>.getInstance().BlockObstructed(coordinate + Vector3i.up))
                {
                    yield return new TaskWait(1f);
                    continue;
                }
                unit.getModel().animation.CrossFade("mine", 0.1f);

                Timber_and_Stone.API.IBlock block = AManager<ChunkManager>.getInstance().GetBlock(coordinate);

                float BlockHP = block.HP;
                // Skill bonus, for example level 10 gives 0.65+0.05=0.7.
                float additionalTime = 0.65f + unit.getProfession().getLevel()*0.005f;
                float tempHP = 0f;
                unit.fatigueRate = 1;
                do
                {
                    AnimationState anim = unit.getModel().animation["mine"];
                    if (anim != null)
                    {
                        // The sound plays when the fractional animation time is between 0.2 and
                        // 0.25 and no clip is already playing, which gives about one hit sound per
                        // swing.
                        if (anim.normalizedTime % 1f > 0.2 && anim.normalizedTime % 1f < 0.25 && !unit.audio.isPlaying)
                        {
                            unit.audio.clip = AManager<AssetManager>.getInstance().miningSFX.RandomElement();
                            unit.audio.volume = AManager<Options>.getInstance().soundfxVolume;
                            unit.audio.Play();
                        }
                    }
                    // HP removed per frame is deltaTime*(fatigue+0.75)*additionalTime, times 1.25
                    // for hard workers; for example 0.02*(0.25+0.75)*0.7=0.014.
                    if(unit.preferences["trait.hardworker"])
                        tempHP = Time.deltaTime * (unit.fatigue + 0.75f) * additionalTime * 1.25f;
                    else
                        tempHP = Time.deltaTime * (unit.fatigue + 0.75f) * additionalTime;

                    block.HP -= tempHP;
                    // Progress is the fraction of the starting HP that has been removed; mining
                    // stops once HP is at or below 1, not 0.
                    unit.workPercent = 1 - (block.HP / BlockHP);

                    yield return null;
                } while (block.HP > 1);
                unit.fatigueRate = 0;
                // The block may have changed during mining, so the drops are refreshed before the
                // reward is built.
                if (AManager<ChunkManager>.getInstance().GetBlock(coordinate).properties != blocktomine)
                {
                    blocktomine = AManager<ChunkManager>.getInstance().GetBlock(coordinate).properties;
                    resources = AManager<ChunkManager>.getInstance().GetBlock(coordinate).properties.getDrops() ?? new KeyValuePair<int, uint>[]{};
                }

                Object.Instantiate(AManager<AssetManager>.getInstance().miningParticles, coordinate.world + new Vector3(0, 0.1f, 0), Quaternion.identity);

                var items = new Dictionary<Resource, int>();
                ResourceManager rm = AManager<ResourceManager>.getInstance();
                foreach (KeyValuePair<int, uint> kv in resources)
                {
                    int amt = (int)kv.Value;

                    // A crit is rolled for each drop and multiplies it by 1.5, rounded up: 3
                    // becomes 5.
                    if (AManager<ResourceManager>.getInstance().CheckForCrit(unit.weaponR))
                        amt = Mathf.CeilToInt(amt*1.5f);

                    // Drop entries that map to the same resource are added together instead of
                    // being added twice.
                    if (items.ContainsKey(rm.resources[kv.Key]))
                    {
                        items[rm.resources[kv.Key]] += amt;
                    }
                    else
                        items.Add(rm.resources[kv.Key], amt);
                }
                // The event carries the items and 5 experience; the reward and experience are read
                // back from it after both the pre and post invocations.
                EventMine emEvent = new EventMine(unit, items, 5);

                EventManager.getInstance().InvokePre(emEvent);
                EventManager.getInstance().InvokePost(emEvent);
                // On Deny nothing is granted and the block is not destroyed, yet the task below is
                // still marked successful.
                if (emEvent.result != Result.Deny)
                {
                    foreach (KeyValuePair<Resource, int> res in emEvent.reward)
                    {
                        unit.inventory.Add(res.Key, res.Value);
                        if (unit.preferences["notification.collect"])
                            AManager<GUIManager>.getInstance().AddTextLine(unit.unitName + " has mined " + res.Value + " " + res.Key.name + ".", unit.transform);
                    }
                    unit.getProfession().AddExperience(emEvent.experience);
                    AManager<ChunkManager>.getInstance().DestroyBlock(coordinate);
                    // The clumsy trait is passed into the breakage roll; a broken tool is removed
                    // from the right hand.
                    if (AManager<ResourceManager>.getInstance().CheckForBreakage(unit.weaponR,
                        unit.preferences["trait.clumsy"]))
                    {
                        if (unit.preferences["notification.brokentool"])
                            AManager<GUIManager>.getInstance().AddTextLine(unit.unitName + "'s " + unit.weaponR.name + " has broken.", unit.transform);
                        unit.SetHandR(null);
                    }
                }
                completedSuccessfully = true;
                yield break;
            }
        }

        public override void cleanup()
        {
            AManager<ChunkManager>.getInstance().chunkArray[coordinate.chunk.x, coordinate.chunk.y, coordinate.chunk.z].blocks[coordinate.block.x, coordinate.block.y, coordinate.block.z].clrFlags(ChunkData.BlockFlag.Work);
            unit.fatigueRate = 0;
            unit.workPercent = null;
            unit.PlayAnimation(ALivingEntity.Animations.Idle);

            base.cleanup();
        }
    }
}
