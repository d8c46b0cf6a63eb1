/*
 * Coroutine-style unit tasks for single attacks, repeated attacks, checking inventory space,
 * dying, eating and unloading the inventory at storage. Each task's task() yields either child
 * tasks, such as walks, item fetches, waits or single attacks, or null between time steps, and it
 * measures time by adding up Time.deltaTime after each yield. Parents read a child's
 * completedSuccessfully flag after yielding it: TaskAttackTarget keeps yielding TaskAttack until
 * the target dies, TaskCheckFreeInvSpace takes TaskEmptyInventory's result, and eating and
 * unloading stop early when their fetch or walk fails.
 */
namespace Timber_and_Stone.Tasks
{
    using System.Collections;
    using System.Collections.Generic;
    using Timber_and_Stone.API;
    using Timber_and_Stone.Blocks;
    using Timber_and_Stone.Event;
    using Timber_and_Stone.Tasks;
    using Timber_and_Stone.Utility;
    using UnityEngine;

    /// <summary>
    /// Runs one attack by the unit on the target. The kind of attack (sword, polearm, bow, knife or
    /// bare work attack) is chosen from what the unit holds after trying to equip weapons.
    /// </summary>
    class TaskAttack : ATask
    {
        public TaskAttack(ALivingEntity unit, Transform target)
        {
            this.unit = unit;
            this.target = target;
            // The descriptive name is built only when VSDebug.vsdebug is set; otherwise name keeps
            // whatever ATask gives it.
            if (VSDebug.vsdebug)
            {
                name = "Attacking ";
                Enemy E;
                if (target.OutComponent<Enemy>(out E))
                    name = "Attacking " + E.unitName;
                else {
                    WildFauna F;
                    if (target.OutComponent<WildFauna>(out F))
                    { name = "Attacking " + F.tag; }
                    else
                    {
                        name = "Attacking";

                    }
                }
                
            }
        }
        public ALivingEntity unit { get; private set; }
        public Transform target { get; private set; }

        public override IEnumerable<ATask> task()
        {
            APlayableEntity APE = unit as APlayableEntity;
            // The int overload of Random.Range excludes its upper bound, so the base roll is 5 to
            // 15. Melee weapons add their damageAdd to it, and bows pass it to the arrow
            // unchanged.
            int damage = Random.Range(5, 16);
            if (APE != null) //the actor is an APlayableEntity
            {
                // Equipping happens before the hands are read, so a weapon picked up here is
                // already used for this attack.
                EquipWeapons(APE);
                Resource rHand = APE.weaponR == null ? null : APE.weaponR;
                Resource lHand = APE.weaponL == null ? null : APE.weaponL;
                if (rHand != null && rHand is Weapon)
                {
                    // Both professions are looked up once. Only the infantry level feeds the crit
                    // bonus, and the archer lookup is not read later in this method.
                    AProfession swordsmanProf = APE.getProfession<Profession.Human.Infantry>();
                    AProfession archerProf = APE.getProfession<Profession.Human.Archer>();
                    float critChanceAddArcher = 0f;
                    Weapon rWeapon = (Weapon)rHand;
                    switch (rWeapon.weaponType)
                    {
                        case EWeaponType.SWORD:
                            if (swordsmanProf != null)
                            {
                                // Each infantry level adds 0.01 to crit chance. For example, level
                                // 10 with a sword whose criticalChance is 0.05 gives 0.15.
                                critChanceAddArcher = swordsmanProf.getLevel() * 0.01f;
                            }
                            // Sword attacks hit 30% of the way into the swing, and the whole
                            // attack takes 1.24 seconds.
                            return MeleeAttack("1hattack", rWeapon.range, damage + rWeapon.damageAdd, rWeapon.criticalChance + critChanceAddArcher, 0.3f, 1.24f);
                        case EWeaponType.POLEARM:
                             if (swordsmanProf != null)
                            {
                                critChanceAddArcher = swordsmanProf.getLevel() * 0.01f;
                            }
                            return MeleeAttack("polearmattack", rWeapon.range, damage + rWeapon.damageAdd, rWeapon.criticalChance + critChanceAddArcher, 0.4f, 1.34f);
                        // An arrow in the right hand only shoots when the left hand holds a BOW
                        // weapon. Otherwise the break drops to the unarmed work attack at the end.
                        case EWeaponType.ARROW:
                            if (lHand != null && lHand is Weapon)
                            {
                                if (((Weapon)lHand).weaponType == EWeaponType.BOW)
                                {
                                    return BowAttack(((Weapon)lHand).range, damage);
                                }
                            }

                            break;
                        default:
                            // Any other weapon type ignores its own stats and uses fixed values:
                            // range 0.35, damage 15, no crit.
                            return MeleeAttack("1hattack", 0.35f, 15, 0f, 0.3f, 1.24f);
                    }
                }
                else if (rHand != null && AManager<ResourceManager>.getInstance().listIndexKnife.Contains(rHand.index))
                {
                    // A knife is recognised by its index being in listIndexKnife rather than by
                    // being a Weapon. Its damageAdd is read through a Tool cast.
                    return MeleeAttack("hunt", 0.35f, damage + ((Tool)rHand).damageAdd, 0f, 0.5f, 2.17f);
                }
            }
            // Non-playable units, empty hands and unmatched cases all end here with the base roll
            // and no crit.
            return MeleeAttack("workattack", 0.35f, damage, 0f, 0.54f, 1.5f);
        }

        /// <summary>
        /// Shoots an arrow from the equipped bow at the target
        /// </summary>
        /// <param name="range">the distance the archer will walk to before shooting</param>
        /// <param name="damage">the base damage of the arrow</param>
        private IEnumerable<ATask> BowAttack(float range, float damage)
        {
            // Only playable entities carry bows, so any other unit ends the task without shooting.
            APlayableEntity APE = unit as APlayableEntity;
            if (APE == null) yield break;

            // These coordinates are captured by the line-of-sight lambdas below and are refreshed
            // by the wrapper before each check.
            Coordinate coordT = Coordinate.FromWorld(target.position);
            Coordinate coordU = APE.coordinate;
            Vector3 targetOffset = new Vector3(0f, 0.1f, 0f);

            // channelTime is the draw delay before the arrow is spawned. totalTime is the full
            // length of the task, counted from the start of the draw.
            float elapsedTime = 0f;
            float channelTime = 1.3f;
            float totalTime = 3f;

            //don't do this when they're standing in water
            if (AManager<ChunkManager>.getInstance().GetBlock(APE.coordinate + Vector3i.down).properties == BlockProperties.BlockWater)
            {
                yield break;
            }

            // When out of range, the unit first walks toward the moving target. The walk receives
            // range divided by 0.2, so a range of 2 becomes 10. onWalkBlock is attached so the
            // walk can react to the target dying.
            if (Vector3.Distance(coordT.world, coordU.world) > range)
            {
                TaskSmartWalkMovingTarget path = new TaskSmartWalkMovingTarget(unit, target.transform, range / 0.20f, 1, 1);
                path.onMoveBlock += onWalkBlock;
                yield return path;
            }

            
            LayerMask layerMask;
            layerMask = 2048;
            // Inverting the mask makes the raycast test every layer except the bits set in the
            // original value.
            layerMask = ~layerMask;
            RaycastHit hit;
            // The ray starts 0.25 above the archer and reaches at most 8 units. If it hits
            // anything other than the target, the shot is abandoned. If it hits nothing, the shot
            // goes ahead.
            if (Physics.Raycast(APE.transform.position + new Vector3(0, 0.25f, 0), target.transform.position - (APE.transform.position + new Vector3(0, 0.25f, 0)), out hit, 8f, layerMask))
            {
                if (hit.transform != target)
                {
                    yield break;
                }
            }
            
            TaskWalk.DOnMoveBlock archerLOS = null;
            // The target's tag picks both the line-of-sight test and the aim offset. A tag not
            // listed leaves archerLOS null, and the task then ends at the null check below.
            switch (target.tag)
            {
                case "ArcherTarget":
                    archerLOS = () =>
                    {
                        bool clear = true;
                        return AManager<ChunkManager>.getInstance().CheckLOS(coordU.chunk + Vector3.up, coordU.block, coordT.chunk + Vector3.up, coordT.block + Vector3.down, false, Vector3.zero, false, true) == clear;
                    };
                    // Practice targets are aimed slightly above and in front of their pivot.
                    targetOffset = Vector3.up * 0.282f + target.transform.forward * 0.09f;
                    break;
                case "Spider":
                    Vector3 targetPath;
                    // The last entry of the enemy's path is used as targetPath, both as a lead on
                    // the aim offset and as an argument to CheckLOS. An empty path gives
                    // Vector3.zero, so there is no lead.
                    if (target.GetComponent<Enemy>().path.Count > 0)
                    {
                        targetPath = target.GetComponent<Enemy>().path[target.GetComponent<Enemy>().path.Count - 1];
                    }
                    else
                    {
                        targetPath = Vector3.zero;
                    }
                    archerLOS = () =>
                    {
                        bool clear = true;
                        return AManager<ChunkManager>.getInstance().CheckLOS(coordU.chunk + Vector3.up, coordU.block, coordT.chunk, coordT.block, false, targetPath, false, false) == clear;
                    };
                    targetOffset = Vector3.up * 0.03f + targetPath * 0.05f;
                    break;
                case "Goblin":
                case "Skeleton":
                case "Necromancer":
                case "Wolf":
                    // targetPath is the variable declared in the Spider section, because all
                    // sections of a switch share one scope. Every section assigns it before its
                    // lambda captures it.
                    if (target.GetComponent<Enemy>().path.Count > 0)
                    {
                        targetPath = target.GetComponent<Enemy>().path[target.GetComponent<Enemy>().path.Count - 1];
                    }
                    else
                    {
                        targetPath = Vector3.zero;
                    }
                    archerLOS = () =>
                    {
                        bool clear = true;
                        return AManager<ChunkManager>.getInstance().CheckLOS(coordU.chunk + Vector3.up, coordU.block, coordT.chunk, coordT.block, false, targetPath, false, true) == clear;
                    };
                    targetOffset = Vector3.up * 0.15f + targetPath * 0.1f;
                    break;
                case "Chicken":
                case "Boar":
                case "Sheep":
                    // Wild animals keep their path on WildFauna rather than Enemy, so the lead is
                    // read from that component.
                    if (target.GetComponent<WildFauna>().path.Count > 0)
                    {
                        targetPath = target.GetComponent<WildFauna>().path[target.GetComponent<WildFauna>().path.Count - 1];
                    }
                    else
                    {
                        targetPath = Vector3.zero;
                    }
                    archerLOS = () =>
                    {
                        bool clear = true;
                        return AManager<ChunkManager>.getInstance().CheckLOS(coordU.chunk + Vector3.up, coordU.block, coordT.chunk, coordT.block, false, targetPath, false, true) == clear;
                    };
                    targetOffset = Vector3.up * 0.1f + targetPath * 0.05f;
                    break;
            }

            if (archerLOS == null) yield break;

            // The wrapper updates the captured coordU and coordT from the current positions before
            // calling the chosen check. Because lambdas capture variables, not values, the inner
            // check sees the fresh coordinates.
            TaskWalk.DOnMoveBlock checkLOS = archerLOS;
            archerLOS = () =>
            {
                coordU = APE.coordinate;
                coordT = Coordinate.FromWorld(target.position);
                return checkLOS();
            };

            // Without line of sight, the unit walks again with both handlers attached to
            // onMoveBlock: the dead-target check and the line-of-sight check.
            if (!archerLOS())
            {
                TaskSmartWalkMovingTarget path = new TaskSmartWalkMovingTarget(unit, target.transform, range / 0.20f, 1, 1);
                path.onMoveBlock += onWalkBlock;
                path.onMoveBlock += archerLOS;
                yield return path;
            }

            // Line of sight is tested once more after walking. If it is still blocked, the task
            // ends without shooting.
            if (!archerLOS())
            {
                yield break;
            }

            APE.LookAtIgnoreHeight(coordT);
            APE.getModel().animation.CrossFade("shoot", 0.1f);
            // QueueMode.CompleteOthers makes idle start only after the shoot clip has finished.
            APE.getModel().animation.CrossFadeQueued("idle", 0.1f, QueueMode.CompleteOthers);
            unit.audio.clip = AManager<AssetManager>.getInstance().archerySFX.RandomElement();
            unit.audio.volume = AManager<Options>.getInstance().soundfxVolume;
            unit.audio.Play();

            // Waits for the draw time while the shoot animation and sound play.
            while (elapsedTime < channelTime)
            {
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            // The ray test is repeated after the draw, since the target or an obstacle may have
            // moved. A blocked shot also stops the sound that is already playing.
            if (Physics.Raycast(APE.transform.position + new Vector3(0, 0.25f, 0), target.transform.position - (APE.transform.position + new Vector3(0, 0.25f, 0)), out hit, 8f, layerMask))
            {
                if (hit.transform != target)
                {
                    APE.audio.Stop();
                    yield break;
                }
            }

            Arrow arrow;
            // A right-hand resource with index 102 spawns the fireArrow prefab, and every other
            // arrow spawns humanArrow. Both appear 0.27 up and 0.15 in front of the archer.
            if (APE.weaponR.index == 102)
            {
                arrow = ((Transform)Object.Instantiate(AManager<AssetManager>.getInstance().fireArrow, APE.transform.position + new Vector3(0, 0.27f, 0) + 0.15f * APE.transform.forward, Quaternion.identity)).GetComponent<Arrow>();
            }
            else
            {
                arrow = ((Transform)Object.Instantiate(AManager<AssetManager>.getInstance().humanArrow, APE.transform.position + new Vector3(0, 0.27f, 0) + 0.15f * APE.transform.forward, Quaternion.identity)).GetComponent<Arrow>();
            }
            
            // Aiming at the target plus the per-tag offset points the arrow's forward axis at the
            // chosen spot before spread is added.
            arrow.transform.LookAt(target.transform.position + targetOffset);
            arrow.shooter = APE.transform;
            arrow.shot = true;
            // The float damage is truncated when stored on the arrow.
            arrow.baseDamage = (int)damage;
            arrow.arrowWeapon = (Weapon)APE.weaponR;
            arrow.bowWeapon = (Weapon)APE.weaponL;
            // accuracy is a spread in degrees, so a larger value means a wider cone. The default
            // is 5. An archer of level 8 gets (20 - 8) / 4 = 3.
            float accuracy = 5f;
            AProfession baseClass = APE.getProfession<Profession.Human.Archer>();
            if (baseClass != null)
            {
                accuracy = accuracy = (20 - baseClass.getLevel()) / 4;
            }
            if (APE.getProfession() is Profession.Human.Forager)
            {
                // A forager keeps the wider of the two spreads, so foraging skill can only loosen
                // the cone, never tighten it.
                accuracy = Mathf.Max(accuracy, (20 - APE.getProfession().getLevel()) / 4);
            }
            // The first call spins the arrow randomly about its own forward axis. The second tilts
            // it by up to accuracy + 0.1 degrees in a random direction, scattering hits in a cone
            // around the aim point.
            arrow.transform.Rotate(0f, 0f, Random.Range(-180f, 180f), Space.Self);
            arrow.transform.Rotate(Random.Range(0f, accuracy + 0.1f), 0f, Random.Range(-180f, 180f), Space.Self);

            // Shots at practice targets use no ammunition. Otherwise one arrow is taken from the
            // inventory, or, if none is carried, the right hand is emptied because the equipped
            // arrow was the last one.
            if (target.tag != "ArcherTarget")
            {
                if (APE.inventory.Contains(APE.weaponR.index))
                {
                    APE.inventory.Remove(APE.weaponR.index, 1);
                }
                else
                {
                    APE.SetHandR(null);
                }
            }
            // Success is recorded once the arrow is released, whatever it hits. The loop that
            // follows only holds the task until 3 seconds have passed in total.
            completedSuccessfully = true;
            while (elapsedTime <= totalTime)
            {
                elapsedTime += Time.deltaTime;
                yield return null;
            }
            yield return null;
        }

        /// <summary>
        /// Performs an attack animation on a target given a range and damage amount
        /// </summary>
        /// <param name="animation">the animation to perform</param>
        /// <param name="range">the distance the attacker will walk to before attacking</param>
        /// <param name="damage">the amount of damage to deal on the target</param>
        /// <param name="critChance">the chance of a critical hit</param>
        /// <param name="channelNormalized">the time when the attack will affect the target</param>
        private IEnumerable<ATask> MeleeAttack(string animation, float range, float damage, float critChance, float channelNormalized)
        {
            // With no total time given, the attack lasts exactly the clip's own length at normal
            // speed.
            return MeleeAttack(animation, range, damage, critChance, channelNormalized, unit.getModel().animation[animation].length);
        }

        private IEnumerable<ATask> MeleeAttack(string animation, float range, float damage, float critChance, float channelNormalized, float totalTime)
        {
            // A clip longer than totalTime is sped up to fit. For example, a 2.0 s clip with
            // totalTime 1.24 gets speed ≈ 1.61, so it plays in 1.24 s, and a channel of 0.3 lands
            // the hit at 0.372 s. Shorter clips play at normal speed, and the hit is timed from
            // the clip length.
            AnimationState state = unit.getModel().animation[animation];

            //Time it takes to complete the animation cycle
            if (state.length > totalTime)
                state.speed = state.length / totalTime;
            else
                state.speed = 1;
            float channelTime = (state.length / state.speed) * channelNormalized;

            //walk to the target until they're close enough
            while (Vector3.Distance(target.position, unit.transform.position) > range)
            {
                TaskSmartWalkMovingTarget path = new TaskSmartWalkMovingTarget(unit, target.transform);
                path.onMoveBlock += onWalkBlock;
                yield return path;
                if (!path.completedSuccessfully)
                    yield break;
            }

            unit.LookAtIgnoreHeight(Coordinate.FromWorld(target.position));
            float elapsedTime = 0;
            IDamageable damageable = target.GetComponent(typeof(IDamageable)) as IDamageable;
            // Stopping the clip first makes CrossFade restart it from the beginning, even if the
            // same attack was already playing.
            unit.getModel().animation.Stop(animation);
            unit.getModel().animation.CrossFade(animation, 0.1f);
            unit.getModel().animation.CrossFadeQueued("idle", 0.1f, QueueMode.CompleteOthers);

            // End if a damageable target is dead
            if (damageable != null && !damageable.isAlive())
            {
                completedSuccessfully = true;
                yield break;
            }

            // Wait until the normalized time of the attack
            while (elapsedTime < channelTime)
            {
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            // Deal the damage
            if (damageable != null)
                damageable.TakeDamage(unit.transform, (int)damage, critChance);

            // The melee hit sound plays only against targets with an Enemy component, so hunting
            // or work attacks on other targets are silent.
            if (target != null && target.GetComponent<Enemy>() != null)
            {
                unit.audio.clip = AManager<AssetManager>.getInstance().meleeSFX.RandomElement();
                unit.audio.volume = AManager<Options>.getInstance().soundfxVolume;
                unit.audio.Play();
            }
            // Wait until the end of the attack
            while (elapsedTime <= totalTime)
            {
                elapsedTime += Time.deltaTime;
                yield return null;
            }
        }


        /// <summary>
        /// attempts to equip the unit with any combat-related weapon (melee or ranged)
        /// </summary>
        /// <param name="unit">the unit to equip</param>
        private void EquipWeapons(APlayableEntity unit)
        {
            // rHand is read before any equipping, so arrows are added only when the right hand was
            // empty on entry.
            Resource rHand = unit.weaponR == null ? null : unit.weaponR;
            Resource lHand = unit.weaponL == null ? null : unit.weaponL;
            //equip BOWS first
            foreach (int wepID in AManager<ResourceManager>.getInstance().listIndexBow)
            {
                if (unit.EquipHandL(Resource.FromID(wepID)))
                {
                    break;
                }
            }
            lHand = unit.weaponL == null ? null : unit.weaponL;
            // With a bow in the left hand and an empty right hand, the first arrow from
            // listIndexArrowWorst that can be equipped ends the method. If none can be equipped,
            // the method falls through to shields and melee weapons.
            if (lHand != null && lHand is Weapon && ((Weapon)lHand).weaponType == EWeaponType.BOW && rHand == null)
            {
                foreach (int wepID in AManager<ResourceManager>.getInstance().listIndexArrowWorst)
                {
                    if (unit.EquipHandR(Resource.FromID(wepID)))
                    {
                        return;
                    }
                }
            }
            //then SHIELDS second
            foreach (int wepID in AManager<ResourceManager>.getInstance().listIndexShield)
            {
                // A shield is tried in the left hand after bows, so it only goes there when no bow
                // was equipped.
                if (unit.EquipHandL(Resource.FromID(wepID)))
                {
                    break;
                }
            }
            //then POLEARM
            foreach (int wepID in AManager<ResourceManager>.getInstance().listIndexPolearm)
            {
                // Polearms, then swords, then resource 109, then knives are each tried in the
                // right hand. The first success returns, so an earlier list always beats a later
                // one.
                if (unit.EquipHandR(Resource.FromID(wepID)))
                {
                    return;
                }
            }
            //then SWORDS
            foreach (int wepID in AManager<ResourceManager>.getInstance().listIndexSword)
            {
                if (unit.EquipHandR(Resource.FromID(wepID)))
                {
                    return;
                }
            }

            //BUCKLER worst sword
            if (unit.EquipHandR(Resource.FromID(109)))
            {
                return;
            }

            //and KNIVES
            foreach (int wepID in AManager<ResourceManager>.getInstance().listIndexKnife)
            {
                if (unit.EquipHandR(Resource.FromID(wepID)))
                {
                    return;
                }
            }
        }

        public override void cleanup()
        {
            base.cleanup();
        }

        /// <summary>
        /// Used as an onMoveBlock handler while walking. It returns true only when the target has
        /// IDamageable and is no longer alive. A target without that component always gives false.
        /// </summary>
        bool onWalkBlock()
        {
            IDamageable damageable = target.GetComponent(typeof(IDamageable)) as IDamageable;
            if (damageable != null && !damageable.isAlive())
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Repeats single TaskAttack children until the target dies.
    /// </summary>
    class TaskAttackTarget : ATask
    {
        /// <summary>
        /// Creates a generic task for attacking a target
        /// </summary>
        /// <param name="unit">the unit to do the attack</param>
        /// <param name="target">the target to attack</param>
        public TaskAttackTarget(ALivingEntity unit, Transform target)
        {
            this.unit = unit;
            this.target = target;
            Enemy E;
            if (target.OutComponent<Enemy>(out E))
                name = "Attacking " + E.unitName;
            else
            {
                WildFauna F;
                if (target.OutComponent<WildFauna>(out F))
                { name = "Attacking " + F.tag; }
                else
                {
                    name = "Attacking";

                }
            }
        }

        public ALivingEntity unit { get; private set; }
        public Transform target { get; private set; }

        #region ITask implementation

        /// <summary>
        /// Perform the task. The implementation of this function will determine the appropriate
        /// coroutines to run during the task, as a coroutine itself. It will also determine how may
        /// animations should be done, and what to do at the end of those animations.
        /// </summary>
        /// <returns>Done when task is completed</returns>
        public override IEnumerable<ATask> task()
        {
            // A target that cannot take damage counts as done at once, with no attack.
            IDamageable dTarget = target.GetComponent(typeof(IDamageable)) as IDamageable;
            if (dTarget == null)
            {
                completedSuccessfully = true;
                yield break;
            }

            ResourceManager RM = AManager<ResourceManager>.getInstance();
            APlayableEntity APE = unit.GetComponent<APlayableEntity>();
            // Equals(null) is used because dTarget is typed as an interface. For a
            // UnityEngine.Object component, the overridden Equals reports a destroyed object as
            // equal to null, which ends the loop.
            while (!dTarget.Equals(null) && dTarget.isAlive())
            {

                // A fresh TaskAttack is created each round, so it re-equips, re-checks range and
                // re-chooses the attack each time. The null yield separates rounds.
                yield return new TaskAttack(unit,target);
                yield return null;
            }
            completedSuccessfully = true;
            yield break;
        }

        /// <summary>
        /// If the task was aborted externally, when that happens this function will perform any
        /// cleanup that is required. This function will probably need to invoke the cleanup
        /// function of a child task.
        /// </summary>
        public override void cleanup()
        {
            base.cleanup();
        }

        #endregion

    }

    /// <summary>
    /// Empties the inventory only when the unit has no free space, and takes the result of that
    /// emptying as its own.
    /// </summary>
    class TaskCheckFreeInvSpace : ATask
    {
        ALivingEntity unit;

        public TaskCheckFreeInvSpace(ALivingEntity unit)
        {
            this.unit = unit;

            // Outside debug mode the name is cleared.
            if (VSDebug.vsdebug)
                name = "Checking free inventory space";
            else
                name = null;
        }

        public override IEnumerable<ATask> task()
        {
            if (!unit.InventoryAvailable())
            {
                // The cast assumes only playable entities reach this path, since
                // TaskEmptyInventory needs an APlayableEntity.
                TaskEmptyInventory emptyTask = new TaskEmptyInventory((APlayableEntity)unit);
                yield return emptyTask;
                completedSuccessfully = emptyTask.completedSuccessfully;
            }
            else
                completedSuccessfully = true;
        }
    }

    /// <summary>
    /// Plays the death animation and then keeps the unit in this task.
    /// </summary>
    class TaskDead : ATask
    {
        public float deathCounter = 600f;
        public TaskDead(ALivingEntity unit)
        {
            this.unit = unit;
            name = "Dead";
        }

        public ALivingEntity unit { get; private set; }

        public override IEnumerable<ATask> task()
        {


            // A water block beneath the unit selects the waterdie animation instead of die.
            if (AManager<ChunkManager>.getInstance().GetBlock(unit.coordinate + Vector3i.down).properties is BlockWater)
            {
                unit.getModel().animation.CrossFade("waterdie", 0.1f);
            }
            else {
                unit.getModel().animation.CrossFade("die", 0.1f);
            }

            
            // Clearing the faction happens once, at the start of death.
            unit.faction = null;
            // The loop never ends, so this task only finishes when it is stopped from outside.
            while (true)
                yield return null;
        }

        public override void cleanup()
        {
            base.cleanup();
        }
    }

    class TaskEatFood : ATask
    {
        public TaskEatFood(APlayableEntity unit)
        {
            this.unit = unit;
            name = "Eating";
        }

        public APlayableEntity unit { get; private set; }

        /// <summary>
        /// Fetches enough food (resource index 4) for half the current hunger, finds a chair, then
        /// eats item by item.
        /// </summary>
        public override IEnumerable<ATask> task()
        {
            bool overeater = unit.preferences["trait.overeater"];
            float foodFill;
            // Overeaters get less hunger relief per item: 0.25/30 ≈ 0.0083 against 0.375/30 =
            // 0.0125.
            if (overeater)
                foodFill = 0.250f / 30f;
            else
                foodFill = 0.375f / 30f;
            
            // For hunger 0.6, a normal eater needs 0.3 / 0.0125 = 24 items and an overeater needs
            // 36.
            float foodNeeded = unit.hunger * 0.5f / foodFill;

            //Make sure we have enough food
            if (foodNeeded > AManager<ResourceManager>.getInstance().materials[4] + unit.inventory.Quantity(4))
            {
                foodNeeded = AManager<ResourceManager>.getInstance().materials[4] + unit.inventory.Quantity(4);
            }
            if (foodNeeded == 0) yield break;

            ItemList items = new ItemList(ItemList.Mode.All);
            // The float bound rounds the item count up, so a need of 24.4 requests 25 items.
            for (int i = 0; i < foodNeeded; i++)
            {
                items.choices.Add(new Item(4));
            }

            TaskGetItems task = new TaskGetItems(unit, false, items);
            yield return task;
            // Failing to fetch the food ends the task before sitting or eating.
            if (!task.completedSuccessfully)
            {
                yield break;
            }


            yield return new TaskFindChair(unit, 1f);
            // Eating stops when hunger reaches zero or the carried food runs out. Each item
            // removes a random amount between foodFill and three times foodFill. For a normal
            // eater that is 0.0125 to 0.0375, followed by 1.5 s of eating.
            while (unit.hunger > 0 && unit.inventory.Remove(4))
            {
                unit.hunger -= UnityEngine.Random.Range(foodFill, foodFill * 3f);
                yield return new TaskWait(1.5f, "Eating");
            }
            yield return null;
        }

        public override void cleanup()
        {
            base.cleanup();
        }

    }

    /// <summary>
    /// Unloads every carried item that is not earmarked for the unit's pending requests, walking to
    /// matching storage as many times as needed.
    /// </summary>
    class TaskEmptyInventory : ATask
    {
        APlayableEntity unit;

        public TaskEmptyInventory(APlayableEntity unit)
        {
            this.unit = unit;
            name = "Emptying inventory";
        }

        public override IEnumerable<ATask> task()
        {
            // Clone inventory
            Dictionary<int, int> invClone = new Dictionary<int, int>();
            // The clone is keyed by resource index, so it can be matched against request tables
            // and edited freely.
            foreach (KeyValuePair<Resource, int> itm in unit.inventory)
            {
                invClone.Add(itm.Key.index, itm.Value);
            }

            // Clone requests
            Dictionary<int, int> reqClone = unit.inventory.getRequestedList();

            // Clean up request clones by removing items that correspond to the request clone
            // Do not clean up unit inventory.
            ResourceManager rMan = AManager<ResourceManager>.getInstance();
            // Keys are copied into lists so the dictionaries can be written inside these loops.
            foreach (int reqID in new List<int>(reqClone.Keys))
            {
                // requestTable lists the item indices that can satisfy a request, and carried
                // items of any of them are set against it.
                List<int> itemIDs = rMan.requestTable[reqID];
                List<int> deadItems = new List<int>();
                foreach (int itemID in new List<int>(invClone.Keys))
                {
                    if (itemIDs.Contains(itemID) && invClone[itemID] > 0)
                    {
                        // this is an item of the same type as request
                        int amt = invClone[itemID] - reqClone[reqID];
                        // For example, carrying 2 against a request for 5 gives amt = -3, so 3 are
                        // still requested and none of that item is dropped off. Carrying 5 against
                        // 3 sets the request to 0 and leaves 2 to drop off.
                        if (amt < 0)
                        {
                            reqClone[reqID] = System.Math.Abs(amt);
                            invClone[itemID] = 0; // req is now satisfied
                        }
                        else
                        {
                            reqClone[reqID] = 0;
                            invClone[itemID] = amt;
                        }
                        if (invClone[itemID] == 0)
                        {
                            // Want to remove so we don't waste our time sending units for 0 items
                            deadItems.Add(itemID);
                        }
                    }
                }
                // Remove dead items from the inventory clone
                foreach (int itm in deadItems)
                {
                    invClone.Remove(itm);
                }
            }

            // At this point, invClone contains a list of all items that the unit wants to drop off
            // while reqClone contains a list of all items that he does not

            while (invClone.Count > 0)
            {
                // Storage kinds of all remaining items are collected, so the walk can head for any
                // storage that accepts at least one of them.
                HashSet<int> storageTypes = new HashSet<int>();
                Resource[] resourceObjects = AManager<ResourceManager>.getInstance().resources;
                foreach (KeyValuePair<int, int> kvPair in invClone)
                {

                    storageTypes.Add(resourceObjects[kvPair.Key].storageIndex);
                }
                List<Coordinate> targets = new List<Coordinate>();
                Dictionary<Coordinate, BuildStructure> structures = new Dictionary<Coordinate, BuildStructure>();
                TaskWalkToStorage pathTask = new TaskWalkToStorage(unit, storageTypes);
                yield return pathTask;
                // If no storage can be reached, the task ends without success, and the rest stays
                // in the inventory.
                if (!pathTask.completedSuccessfully)
                    yield break;

                BuildStructure destStorage = pathTask.destStorage;

                unit.LookAtIgnoreHeight(destStorage.transform.position);

                ResourceManager resourceManager = AManager<ResourceManager>.getInstance();

                unit.getModel().animation.CrossFade("gather", 0.1f);

                HashSet<int> doneItems = new HashSet<int>();
                // remainingTime is a time budget. Each item costs its mass in seconds, so several
                // light items can be deposited in one frame, while a heavy one waits over several
                // frames.
                float remainingTime = Time.deltaTime;
                foreach (KeyValuePair<int, int> kvPair in invClone)
                {
                    Resource res = resourceObjects[kvPair.Key];
                    // A wagon accepts every item. Other storage accepts only items whose
                    // storageIndex matches its own.
                    if ((res != null && res.storageIndex == destStorage.storageIndex) || destStorage.tag == "Wagon")
                    {
                        // The count comes from the clone, but the loop stops early if the real
                        // inventory no longer holds the item. Each deposited item adds one to the
                        // global material count.
                        for (int i = kvPair.Value; i > 0; i--)
                        {
                            if (!unit.inventory.Contains(res.index))
                                break;

                            unit.inventory.Remove(res.index, 1);
                            resourceManager.materials[res.index]++;
                            float itemTime = res.mass;
                            while (remainingTime < itemTime)
                            {
                                yield return null;
                                remainingTime += Time.deltaTime;
                            }
                            remainingTime -= itemTime;

                        }
                        // Finished items are removed after the foreach, because removing from
                        // invClone while enumerating it is not allowed. Items left over start
                        // another trip to a different storage.
                        doneItems.Add(kvPair.Key);
                    }
                }

                foreach (int itemID in doneItems)
                {
                    invClone.Remove(itemID);
                }
                unit.PlayAnimation(ALivingEntity.Animations.Idle);
            }
            completedSuccessfully = true;
            yield break;
        }

        public override void cleanup()
        {
            // Resets the unit to idle in case the task is stopped in the middle of a deposit
            // animation.
            unit.PlayAnimation(ALivingEntity.Animations.Idle);
            base.cleanup();
        }
    }
}
