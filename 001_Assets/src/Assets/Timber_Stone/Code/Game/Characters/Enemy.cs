/*
 * Runs each hostile creature as a state machine keyed on the string in action, with the GameObject
 * tag choosing which behavior method FixedUpdate calls every physics step. Behaviors look for
 * targets with Physics.OverlapSphere scans. They then either act at once (attack, shoot, smash,
 * gather, dig, chop) or call a path method that fills the shared path list through the A* search
 * in FindPath and sets action to walking, after which Walk uses up one step per arrival. Timed
 * pauses go through Wait and Sleep, which set the waiting counter that FixedUpdate counts down
 * back to idle. Damage arrives through TakeDamage and OnTriggerEnter and ends in EvaluateHealth
 * and Die. Save and Load write and read a versioned binary record in the same field order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Timber_and_Stone;
using Timber_and_Stone.Blocks;

/// <summary>
/// One component serves every enemy kind, so most methods branch on this.tag. The action string is
/// the single state variable: besides idle, waiting, sleeping and walking, the code uses attacking,
/// shooting, breaking, gathering, creatingfire, chopping, feasting, digging, casting, summoning,
/// undead, pinned and dead. A behavior usually returns right after handing control to the method
/// that owns the current state.
/// </summary>
public class Enemy : MonoBehaviour, IGUIWindow, IDamageable {
	/// <summary>
	/// Not stored: every read converts the current transform position to a chunk and block
	/// coordinate. Every write moves the transform to that coordinate's world position, so
	/// assigning it (as GetPosition does) also snaps the unit onto the grid.
	/// </summary>
	public Timber_and_Stone.Coordinate coordinate {
		get { return Timber_and_Stone.Coordinate.FromWorld(this.transform.position); }
		set { this.transform.position = value.world; }
	}
	
	/// <summary>
	/// Set in Start when still null, replaced with an empty inventory for the spawns made in Die,
	/// and read or written by Save and LoadVersion2.
	/// </summary>
	public Timber_and_Stone.Inventory inventory { get; protected set; }
	
//  Properties
	public string action;
	/// <summary>
	/// Drops below zero under damage and is tested with &lt;= 0 in EvaluateHealth and &gt; 0 in
	/// isAlive. Save and GetSaveData clamp negative values to 0 before writing, so a stored corpse
	/// reloads with exactly 0 and dies again in EvaluateHealth(true).
	/// </summary>
	public float health;
	/// <summary>
	/// Divisor for the health ratio that picks healthString in EvaluateHealth.
	/// </summary>
	public float maxHealth;
	/// <summary>
	/// Text shown in the GUI window as "&lt;unitName&gt; appears to be &lt;healthString&gt;".
	/// </summary>
	public string healthString;
	public string unitName;
	/// <summary>
	/// Written by Save and GetSaveData. Load reads the saved number back but discards it.
	/// </summary>
	public int index;
	
	/// <summary>
	/// Base for the melee roll in Attack (90–110 %, floored) and for door damage in Smash, where 10
	/// % of it is removed per second.
	/// </summary>
	public float attackDamage;
	/// <summary>
	/// World-unit distance at or below which Attack swings instead of the behavior pathing toward
	/// the target.
	/// </summary>
	public float attackRange;
	/// <summary>
	/// Radius of the OverlapSphere scans. Wolves triple it for prey, CheckForLeader doubles it, and
	/// SkeletonBehavior rewrites it by game hour every frame.
	/// </summary>
	public float vision;
	public float sneakiness;
	/// <summary>
	/// World units per second while walking. Walk scales it to 40 % on water for everything but
	/// skeletons; FollowUnit sets spiders to 0.6 and SkeletonBehavior overwrites it each frame.
	/// </summary>
	public float walkSpeed;
	
	/// <summary>
	/// Passed negated into every WalkableBlock call, so units that cannot swim have water treated
	/// differently by the walkability test.
	/// </summary>
	public bool canSwim;
	
	/// <summary>
	/// Random picks from these play at fixed points of the attack clip, when a new target is
	/// spotted, and in other sound code.
	/// </summary>
	public AudioClip[] attackSFX;
	public AudioClip[] walkingSFX;
	public AudioClip[] spotSFX;
	
	public bool roaming;
	public bool foundRoad;
	/// <summary>
	/// Set to true by CheckForEnemyInRange whenever any qualifying enemy is inside vision, even
	/// without line of sight, and to false when the generic scan finds nothing. GoblinBehavior uses
	/// it to decide whether ranged goblins may pick a structure instead.
	/// </summary>
	public bool enemyInRange;
	public bool allyInRange;
	public bool fleeing;
	
	
	
	/// <summary>
	/// Shared by all behaviors: a unit, animal, tree, shrub, structure or door depending on state.
	/// Many methods dereference it without a null check, so a state that needs it must only be
	/// entered after it has been set.
	/// </summary>
	public Transform target;
	/// <summary>
	/// Filled by PathToTarget from whichever component the target carries, then used as the pathing
	/// goal.
	/// </summary>
	public Vector3 enemyChunk;
	public Vector3 enemyBlock;
	
	public Transform bloodParticles;
	public Transform bloodExplosion;
	
	/// <summary>
	/// World size of one block, read from ChunkManager in Init. A path step multiplied by it gives
	/// the world offset to the next block when computing walkToPosition.
	/// </summary>
	public float voxelSize;
	
	public float AIStep;
	
	public Vector3 currentChunk;
	public Vector3 currentPosition;
	public Vector3 nextChunk;
	public Vector3 nextPosition;
	
	public float fatigue;
	/// <summary>
	/// World height from which Pick rays are cast straight down to find the surface block under an
	/// x,z point.
	/// </summary>
	public float topHeight;
	/// <summary>
	/// Seconds left in the waiting or sleeping state; FixedUpdate subtracts the frame time and
	/// returns the unit to idle once it falls below zero.
	/// </summary>
	public float waiting;
	
	/// <summary>
	/// Relative block steps, stored in reverse: the last element is the next step to take and index
	/// 0 is the final one. FindPath appends steps from the goal back to the start, and Walk removes
	/// from the end as each step is reached.
	/// </summary>
	public List<Vector3> path;
	
	public string attackAnim;
	/// <summary>
	/// Set by FindPath when it replaced an existing path, with nextPath holding the wrapped target
	/// chunk and block of that request.
	/// </summary>
	public bool newPath;
	/// <summary>
	/// Latch that keeps a swing from landing more than once; Attack clears it early in the clip and
	/// sets it when damage is applied.
	/// </summary>
	public bool attackHit;
	public Vector3[] nextPath;
	/// <summary>
	/// World position the current step ends at. Walk compares the transform against it axis by axis
	/// to decide when a step is finished.
	/// </summary>
	public Vector3 walkToPosition;
	
	/// <summary>
	/// Bone that arrows are parented to when they stick in this unit.
	/// </summary>
	public Transform mainBone;
	public Transform weaponBoneR;
	public Transform weaponR;
	public Transform weaponBoneL;
	public Transform weaponL;
	public Transform armorHelm;
	public Transform armorChest;
	public Transform armorBoots;
	
	/// <summary>
	/// Guard so the summoning animation spawns only one skeleton per cast. summonChunk and
	/// summonBlock hold the spot chosen when summoning started.
	/// </summary>
	public bool summoned;
	public Vector3 summonChunk;
	public Vector3 summonBlock;
	
	public int minionCount;
	public Transform raiseDeadParticles;
	/// <summary>
	/// A non-null arrow prefab marks a ranged unit: Attack forwards to Shoot, and goblin scans,
	/// structure targeting and foraging change with it.
	/// </summary>
	public Transform arrowObj;
	public Transform fireArrowObj;
	public bool shotFired;
	
	public bool beingGathered;
	/// <summary>
	/// Only spotted living units open the health and charge window in GUIwindow; dead units show
	/// their window regardless.
	/// </summary>
	public bool spotted;
	
	public float deathCounter;
	/// <summary>
	/// True while Smash is hitting a door structure held in target rather than the blocks ahead.
	/// Die clears the door blocks if the unit dies in this mode.
	/// </summary>
	public bool smashDoor;
	/// <summary>
	/// Remembered failures that stop PathToTarget, PathToHall and SeekHallDirection from retrying.
	/// Each behavior clears both whenever action is anything other than idle or waiting, so a retry
	/// is possible after the unit next does something.
	/// </summary>
	public bool cantPathToTarget;
	public bool cantPathToHall;
	
	/// <summary>
	/// Half-width of the playable area. Units whose absolute x or z exceeds it are removed on load,
	/// and random or path targets past it are flipped or rejected.
	/// </summary>
	public float worldEdge;
	
	public int randomWanderCount;
	/// <summary>
	/// Progress accumulator shared by Dig, Gather, CreateGoblinFire and GoblinChop. Each adds the
	/// frame time (scaled) and acts once it passes its own threshold, so progress left over from
	/// one activity carries into the next.
	/// </summary>
	public float workingPace;
	/// <summary>
	/// Dig bookkeeping: Dig adds to digCounter as it advances, while SpiderBehavior and FollowUnit
	/// reset the counters.
	/// </summary>
	public int digTotal;
	public int digCounter;
	
	/// <summary>
	/// Units this one leads. A necromancer collects its skeletons here and a spider leader collects
	/// nearby spiders. Entries are removed only through RemoveAlly.
	/// </summary>
	public List<Transform> allies;
	/// <summary>
	/// World position of the goal of the last FindPath call. Followers read their leader's value to
	/// pick where to walk.
	/// </summary>
	public Vector3 destination;
	
	public Transform goblinFireObj;
	
	/// <summary>
	/// Mounted units run MountedBehavior whatever their tag, use the mountbite attack, count 1.5
	/// times in GetThreat and split into two units in Die.
	/// </summary>
	public bool mounted;
	public bool leader;
	
	/// <summary>
	/// Last hit taken; OnGUI draws it while its counter is positive.
	/// </summary>
	public DamageTaken incomingDamage;
	
	
	
	/// <summary>
	/// Gives the creature a random loot inventory by tag; tags not listed keep an empty one. The
	/// additions run on every Start, on top of whatever the inventory already holds.
	/// </summary>
	private void Start() {
		if (inventory == null) { inventory = new Timber_and_Stone.Inventory(); }
		
		
		// Setup Inventory if Newly Constructed
		switch (this.tag) {
			case "Wolf":
				// Integer Random.Range excludes its upper bound: fur is 2–5, fat 0–2 and hide 1–2,
				// so the fur and hide checks below always pass.
				int fur = UnityEngine.Random.Range(2, 6);
				int fat = UnityEngine.Random.Range(0, 3);
				int hide = UnityEngine.Random.Range(1, 3);
				
				if (fur > 0) { inventory.Add(11, fur); }
				if (fat > 0) { inventory.Add(12, fat); }
				if (hide > 0) { inventory.Add(10, hide); }
			
				break;
			
			case "Necromancer":
			case "Skeleton":
				int bone = UnityEngine.Random.Range(0, 3);
			
				if (bone > 0) { inventory.Add(6, bone); }
			
				break;
		
			case "Spider":
				int silk = UnityEngine.Random.Range(0, 4);
			
				if (silk > 0) { inventory.Add(8, silk); }
			
				break;
		
			case "Goblin":
				int stone = UnityEngine.Random.Range(0, 4);
			
				// Random.value lies in 0 to 1, so about nine goblins in ten get one of the item
				// with id 55.
				if (UnityEngine.Random.value > 0.1f) { inventory.Add(55, 1); }
				if (stone > 0) { inventory.Add(18, stone); }
			
				break;
		}
	}
	
	
	
	/// <summary>
	/// Must run after the unit has been placed or loaded. With load true, a unit beyond the world
	/// edge on either horizontal axis is removed and nothing else is set up. Otherwise the unit is
	/// dropped onto the ground, snapped to its block, given per-tag size and animation speeds, and
	/// has its health evaluated.
	/// </summary>
	public void Init(bool load) {
		// If this Enemy is geting generated from a Load, Check if it is outside the World Edge.
		if (load) { 
			worldEdge = AManager<WorldManager>.getInstance().GetEdgePosition();
			// Checking if this Enemy is outside the worldEdge.  If so, despawn this unit.
			if (this.transform.position.x < -worldEdge || 
				this.transform.position.x > worldEdge ||
				this.transform.position.z > worldEdge ||
				this.transform.position.z < -worldEdge) {
				
				AManager<UnitManager>.getInstance().RemoveEnemy(this.transform);
				return;
			}
		}
		
		// FindPath writes both entries of this array when it replaces a path, so it must exist
		// before any pathing.
		nextPath = new Vector3[2];
		
		// Base Stats and adjust enemy location to rest on top of ground.
		voxelSize = AManager<ChunkManager>.getInstance().voxelSize;
		worldEdge = AManager<WorldManager>.getInstance().GetEdgePosition();
		topHeight = AManager<WorldManager>.getInstance().topHeight;
		
		// New spawns cast a ray down from topHeight at their x,z and stand half a voxel above the
		// hit block. Loaded units keep their saved height.
		if (!load) {
			Vector3[] position = AManager<ChunkManager>.getInstance().Pick(
				new Vector3(this.transform.position.x, topHeight, this.transform.position.z), 
				Vector3.down, false);
			
			this.transform.position = new Vector3(this.transform.position.x, 
				AManager<ChunkManager>.getInstance().GetWorldPosition(position[0], position[1]).y + voxelSize/2f, 
				this.transform.position.z);
		}
		// GetPosition snaps the transform onto the block through the coordinate setter; SquareUp
		// then sets it 0.1 below that block's world position.
		GetPosition();
		SquareUp(true);
		
		
		// Specify Enemy differences and add Individual Variance
		if (this.tag == "Spider" && !leader) {
			float xyzScale = UnityEngine.Random.Range(0.70f, 1.00f);
			this.transform.localScale = new Vector3(xyzScale, xyzScale, xyzScale);
			this.animation["walk"].speed = 1.25f;
			this.animation["die"].speed = 1.20f;
			this.animation["watermove"].speed = 2.00f;
		}
		else if (this.tag == "Spider" && leader) {
			this.transform.localScale = new Vector3(1.75f, 1.75f, 1.75f);
			this.animation["watermove"].speed = 1.50f;
		}
		if (this.tag == "Skeleton") {
			this.animation["walk"].speed = 0.8f;
			this.animation["raisedead"].speed = 0.8f;
			this.animation["idle"].speed = 0.15f;
		}
		if (this.tag == "Goblin") {
			this.animation["smash"].speed = 1.15f;
		}
		if (this.tag == "Wolf") {
			this.animation["walk"].speed = 1.15f;
			this.animation["attack"].speed = 0.9f;
			this.animation["idle"].speed = 0.8f;
			this.animation["sleep"].speed = 0.85f;
			this.animation["watermove"].speed = 1.25f;
		}
		
		// A loaded unit with health 0 goes straight to Die(true) here and so reappears as a
		// corpse.
		EvaluateHealth(load);
	}
	
	
	
	/// <summary>
	/// Order matters: dead units do nothing, pinned units only animate, and waiting and sleeping
	/// count down first. After that the per-tag behavior still runs every step, and the behaviors
	/// themselves skip their decision logic while action is waiting. Mounted units are checked
	/// before the tag, so a mounted goblin runs MountedBehavior. ArcherBehavior is not dispatched
	/// here.
	/// </summary>
	private void FixedUpdate () {
		if (action == "dead") { return; }
		
		// For Pinned Goblins
		if (action == "pinned") {
			Pinned();
			return;
		}
		
		// Time.deltaTime inside FixedUpdate is the fixed step, so Wait(2) lasts about two seconds
		// of game time before action returns to idle.
		if (action == "waiting") {
			if (AManager<ChunkManager>.getInstance().GetBlock(coordinate + Vector3i.down).properties is BlockWater) { 
				this.animation.CrossFade("wateridle", 0.1f); 
			} else { 
				this.animation.CrossFade("idle", 0.3f); 
			}
			
			waiting -= 1f * Time.deltaTime;
			if (waiting < 0f) {
				waiting = 0f;
				action = "idle";
			}
		}
		
		// Sleep already started its animation, so only the countdown happens here. Enemy scans in
		// the behaviors can still break a sleep early, for example the wolf's Wait on spotting
		// prey.
		if (action == "sleeping") {
			waiting -= 1f * Time.deltaTime;
			if (waiting < 0f) {
				waiting = 0f;
				action = "idle";
			}
		}
		
		
		
		
		// Run AI
		if (mounted) { MountedBehavior(); }
		else if (this.tag == "Goblin") { GoblinBehavior(); }
		else if (this.tag == "Wolf") { WolfBehavior(); }
		else if (this.tag == "Skeleton") { SkeletonBehavior(); }
		else if (this.tag == "Spider") { SpiderBehavior(); }
		else if (this.tag == "Necromancer") { NecromancerBehavior(); }

	}
	
	
	/// <summary>
	/// The unit stays parented to the spear that pinned it in OnTriggerEnter; only the animation is
	/// kept going.
	/// </summary>
	public void Pinned() {
		this.animation.CrossFade("pin", 0.1f);
	}
	
	
	/// <summary>
	/// State entered by skeletons that a necromancer has just summoned. Once the raise clip is 95 %
	/// through, a short Wait hands the skeleton back to idle and its normal behavior.
	/// </summary>
	public void RiseUndead() {
		this.animation.CrossFade("raisedead");
		if (this.animation["raisedead"].normalizedTime > 0.95f) {
			Wait(0.1f);
		}
	}
	
	
	/// <summary>
	/// Deletion is left to UnitManager; used both by the GUI's dispose button and at the end of
	/// Forage.
	/// </summary>
	public void RemoveCorpse() {
		AManager<UnitManager>.getInstance().RemoveEnemy(this.transform);
	}
	
	
	
	
	
	/// <summary>
	/// Summoning and casting are both driven by the necro clip's normalizedTime, so the same
	/// animation serves two actions with different trigger points. Decisions are taken only when
	/// the unit is not walking, attacking, summoning, casting or waiting.
	/// </summary>
	public void NecromancerBehavior() {
		if (action != "idle" && action != "waiting") {
			cantPathToHall = false;
			cantPathToTarget = false;
		}
		
		
		if (action == "walking") {
			Walk();
			return;
		}
	
		if (action == "attacking") {
			Attack();
			return;
		}
		
		// At 75 % of the clip one skeleton is spawned at the chosen spot in the undead state and
		// added to allies; at 95 % the guard resets and the necromancer rests 1.5–2.5 s.
		if (action == "summoning") {
			this.animation.CrossFade("necro");
			
			if (this.animation["necro"].normalizedTime > 0.95) {
				summoned = false;
				Wait(UnityEngine.Random.Range(1.5f, 2.5f));
				return;
			}
			
			if (this.animation["necro"].normalizedTime > 0.75 && !summoned) {
				Transform newUnit = AManager<UnitManager>.getInstance().AddEnemy("skeleton", 
									AManager<ChunkManager>.getInstance().GetWorldPosition(summonChunk, summonBlock), true, -1);
				newUnit.GetComponent<Enemy>().action = "undead";
				
				summoned = true;
				allies.Add(newUnit);
			}
			
			return;
		}
		
		
		// Necro Attack Code
		if (action == "casting") {
			// Casting works for units, structures and trees alike: at half the clip one fire
			// projectile is launched at the target, 0.27 up and 0.15 ahead of the caster. When the
			// clip ends the target is dropped so the next decision starts fresh.
			if (target == null) { Wait(UnityEngine.Random.Range(1.5f, 2.5f)); return; }
			
			LookAtIgnoreHeight(target.position);
			this.animation.CrossFade("necro");
			
			if (this.animation["necro"].normalizedTime > 0.95) {
				shotFired = false;
				Wait(UnityEngine.Random.Range(1.5f, 2.5f));
				target = null;
				return;
			}
			
			if (this.animation["necro"].normalizedTime > 0.5f && !shotFired) {
				Transform projectile = Instantiate(fireArrowObj, this.transform.position + new Vector3(0, 0.27f, 0) + 0.15f * this.transform.forward, 
													Quaternion.identity) as Transform;
				projectile.transform.LookAt(target.transform.position + new Vector3(0, 0.1f, 0));
				
				shotFired = true;
				projectile.transform.LookAt(target.transform.position + new Vector3(0, 0.1f, 0));
				
				projectile.GetComponent<Arrow>().shooter = this.transform;
				projectile.GetComponent<Arrow>().shot = true;
				projectile.GetComponent<Arrow>().arrowWeapon = (Weapon)(Resource.FromID(110));
			}
			
			return;
		}
		
		
		// Target is cleared first because CheckForEnemyInRange leaves the old target in place when
		// it finds nothing. Any player unit, animal, goblin or wolf in line of sight is a
		// candidate, attacked with a 1 in 3 chance.
		if (action != "waiting") {
			target = null;
			CheckForEnemyInRange(true, true, true, true);
			if (UnityEngine.Random.Range(0, 3) == 1 && target != null) {
				action = "casting";
				return;
			}
			else {
				// Looking for a structure to burn.
				if (target == null && CheckForStructureInRange(true, true)) {
					if (UnityEngine.Random.Range(0, 4) == 1) {
						action = "casting";
						return;
					}
					else {
						target = null;
					}
				}
			}
			
			
			// Destroy Trees
			if (UnityEngine.Random.Range(0, 3) == 1) { Wait(UnityEngine.Random.Range(1f, 2f)); return; }
			else if (UnityEngine.Random.Range(0, 4) == 1) {
				// Reached with a 1 in 4 chance when the 1 in 3 rest is skipped. If no unburnt tree
				// or shrub is within vision, this frame does nothing, because the summon branch
				// hangs off the same else-if chain.
				if (FireBallAtTree()) { return; }
			}
			
			
			else {
				// Summon Skeletons
				if (allies.Count < 9 && UnityEngine.Random.Range(0, 3 + allies.Count * 3) == 1) {
					// Summon odds fall as the group grows: Random.Range(0, 3 + 3n) == 1 is 1 in 3
					// with no allies, 1 in 9 with two and 1 in 27 with eight, and nothing is
					// summoned at nine or more. The integer offsets pick a column −2 to +1 blocks
					// away on each axis.
					action = "summoning";
					Vector3[] position = AManager<ChunkManager>.getInstance().Pick(
											new Vector3(this.transform.position.x + UnityEngine.Random.Range(-2, 2), topHeight, this.transform.position.z + UnityEngine.Random.Range(-2, 2)), 
											Vector3.down, false);
					
					// A Pick that hits nothing, or a hit on the necromancer's own block, cancels
					// the summon with a short wait.
					if (position == null) { Wait(0.5f); return; } // Raising Dead Failed
					if (position[1] == (Vector3)this.coordinate.block) { Wait(0.1f); return; }
					
					// The skeleton appears one layer above the surface block that was hit, where
					// the particles are also placed.
					summonChunk = position[0] + Vector3.up;
					summonBlock = position[1];
					
					Transform particles = Instantiate(raiseDeadParticles, 
										AManager<ChunkManager>.getInstance().GetWorldPosition(summonChunk, summonBlock), Quaternion.identity) as Transform;
					particles.Rotate(new Vector3(270, 0, 0));
					weaponR.particleSystem.Play();
					LookAtIgnoreHeight(particles.position);
				}
				else {
					// With no target the necromancer steps 0.8–2.2 units toward the hall and draws
					// nearby allies along. If that fails it wanders and sets cantPathToHall so
					// later decisions skip the hall until the unit next leaves idle or waiting.
					if (target == null) {
						if (!SeekHallDirection(0.8f, 2.2f)) {
							PathToRandomLocation(1, 2);
							AlliesFollowMe(20f);
							cantPathToHall = true;
						}
						else {
							AlliesFollowMe(20f);
							Debug.Log(" seeking hall");
						}
					}
				}
			}
		}
	}
	
	
	
	/// <summary>
	/// Ranged pattern that keeps closing to within 3 units, then shoots only with clear line of
	/// sight between the two blocks, otherwise moving partway again. Breaking is handled but,
	/// unlike the other states, falls through to the checks below.
	/// </summary>
	public void ArcherBehavior() {
		if (action == "breaking") {
			Smash();
		}
		
		if (action == "waiting") {
			if (AManager<ChunkManager>.getInstance().GetBlock(coordinate + Vector3i.down).properties is BlockWater) { 
				this.animation.CrossFade("wateridle", 0.1f); 
			} else { 
				this.animation.CrossFade("idle", 0.3f); 
			}
			
			waiting -= 1f * Time.deltaTime;
			if (waiting < 0f) {
				waiting = 0f;
				action = "idle";
			}
			return;
		}
		
		else if (action == "walking") {
			Walk();
			return;
		} 
		
		else if (action == "idle") {
			// FindEnemy picks the nearest player unit every idle frame, so a ranged unit retargets
			// constantly while idle.
			FindEnemy();
			if (target != null) {
				if (Vector3.Distance(this.transform.position, target.position) > 3f) {
					PathTowardTarget();
				}
				else if (AManager<ChunkManager>.getInstance().CheckLOS((Vector3)this.coordinate.chunk, 
					(Vector3)this.coordinate.block, 
					(Vector3)target.GetComponent<ALivingEntity>().coordinate.chunk, (Vector3)target.GetComponent<ALivingEntity>().coordinate.block, 
					false, Vector3.zero, false)) {
					
					action = "shooting";
					shotFired = false;
				}
				else {
					PathTowardTarget();
				}
			}
		}
		
		if (action == "shooting") {
			Shoot();
			return;
		} 
	}
	
	
	
	
	
	/// <summary>
	/// Skeleton stats change with game time: the flag named day is true for hours below 5 or above
	/// 22, raising vision from 5.0 to 6.5 and walkSpeed from 0.3 to 0.35 and adding a second wander
	/// chance.
	/// </summary>
	public void SkeletonBehavior() {
		int hour = AManager<TimeManager>.getInstance().hour;
		bool day = false;
		if (hour < 5 || hour > 22) { day = true; }
		
		if (day) {
			this.vision = 6.5f;
			this.walkSpeed = 0.35f;
		} else {
			this.vision = 5.0f;
			this.walkSpeed = 0.3f;
		}

		if (action != "idle" && action != "waiting") {
			cantPathToHall = false;
			cantPathToTarget = false;
		}
		
		// Once a newly raised skeleton's clip has finished, idle skeletons blend back into the
		// idle animation.
		if (action == "idle" && this.animation["raisedead"].normalizedTime > 0.99f) {
			this.animation.CrossFade("idle", 0.1f);
		}
		
		if (action == "undead") {
			RiseUndead();
			return;
		}
		else if (action == "walking") {
			Walk();
			return;
		}
		else if (action == "attacking") {
			Attack();
			return;
		}
		else if (action == "breaking") {
			Smash();
			return;
		}
		
		
		if (action != "waiting") {
			// Scan without line of sight, ignoring animals but counting goblins and wolves. In
			// range it attacks; otherwise it paths, and a failed path is remembered in
			// cantPathToTarget.
			if (CheckForEnemyInRange(false, false, true, true)) {
				if (Vector3.Distance(target.position, this.transform.position) <= attackRange) {
					Attack();
				}
				else if (!PathToTarget()) {
					cantPathToTarget = true;
				}
				else {
					roaming = false;
				}
				
				roaming = false;
			}
		
			if (action == "idle") {
				// Skeletons stay near a living necromancer: CheckForLeader returns true while the
				// skeleton is close or walking toward it, which ends this frame's decision.
				if (CheckForLeader()) { return; }
			
				// Wander odds are 1 in 12, or in the hours that set day, 1 − (11/12)(7/8) = 19/96,
				// about 1 in 5. Wandering heads for the hall first and falls back to a random spot
				// 0.5–1.5 units away.
				if (UnityEngine.Random.Range(0, 12) == 1 || (day && (UnityEngine.Random.Range(0, 8) == 1))) {
					if (!SeekHallDirection(0.5f, 1.5f)) {
						PathToRandomLocation(0.5f, 1.5f);
					}
				}
				else {
					Wait(UnityEngine.Random.Range(1f, 3f));
				}
			}
		}
	}
	
	
	
	
	
	/// <summary>
	/// Gathering, fire-building and chopping are called without returning, so a goblin keeps
	/// scanning for enemies while doing them and may switch to fighting. Melee goblins (no arrow
	/// prefab) also treat animals as prey.
	/// </summary>
	public void GoblinBehavior () {
		if (action != "idle" && action != "waiting") {
			cantPathToHall = false;
			cantPathToTarget = false;
		}

		
		if (action == "walking") {
			Walk();
			return;
		}

		else if (action == "attacking") {
			Attack();
			return;
		}
	
		else if (action == "shooting") {
			Shoot();
			return;
		}
	
		else if (action == "breaking") {
			Smash();
			return;
		}
		
		else if (action == "gathering") {
			Gather();
		}
		
		else if (action == "creatingfire") {
			CreateGoblinFire();
		}
		
		else if (action == "chopping") {
			GoblinChop();
		}
	
	
		if (action != "waiting") {
			// The scan requires line of sight. A goblin gathering a chicken or boar carcass keeps
			// gathering instead of reacting to that animal.
			if (CheckForEnemyInRange(true, arrowObj == null, false, false)) {
				if (action == "gathering") {
					if (target.tag == "Chicken" || target.tag == "Boar") {
						// Continue Gathering.
						return;
					}
				}
				
				// Melee goblins path right up to the target with PathToTarget. Ranged goblins use
				// PathTowardTarget and stop 40–90 % of the way, then shoot from there.
				if (Vector3.Distance(target.position, this.transform.position) <= attackRange) {
					Attack();
				}
				else if (arrowObj == null) {
					if (!PathToTarget()) {
						cantPathToTarget = true;
					}
					else {
						roaming = false;
					}
				}
				else {
					if (!PathTowardTarget()) {
						cantPathToTarget = true;
					}
					else {
						roaming = false;
					}
				}
			}
			
			
			
			// Shoot at Structure
			if (arrowObj != null && action != "waiting" && !enemyInRange) {
				// A ranged goblin with no enemy in range picks the nearest flammable built
				// structure in line of sight, and Attack forwards to Shoot because arrowObj is
				// set.
				if (CheckForStructureInRange(true, true)) {
					Attack();
				}
			}
		
		
		
			if (action == "idle") {
				// Once a goblin has stepped on a road, each idle decision has a 6 in 8 chance
				// (Random.Range(0,8) > 1) of waiting a second and pulling allies along; otherwise
				// it paths to a hall location.
				if (foundRoad) {
					if (UnityEngine.Random.Range(0, 8) > 1) {
						Wait(1.0f);
						AlliesFollowMe(10f);
						return;
					}
					else if (PathToHall()) {
						// Because path is stored in reverse, removing from the front keeps the
						// first steps. For example, a 20-step path with a roll of 6 loses its
						// first 14 entries and keeps the 6 steps nearest the goblin, so the group
						// advances on the hall in short legs.
						if (path.Count > 10) {
							path.RemoveRange(0, path.Count - UnityEngine.Random.Range(4, 9));
						}
						return;
					}
					
					else { Debug.Log("Can't path to hall"); }
				}
				
				// A tree target is only chopped while CheckTree finds a tree block beside the
				// goblin. CheckTree also clears the target when it finds none.
				if (target != null && target.tag == "Tree" && CheckTree()) {
					GoblinChop();
				}
			
				else if (UnityEngine.Random.Range(0, 3) == 1) {
					// Chained odds: 1 in 3 to wander 2–5.5 units, else 1 in 12 for a melee goblin
					// to walk to the nearest tree, else 1 in 8 to build or walk to the shared camp
					// fire, else rest.
					PathToRandomLocation(2f, 5.5f);
				}
				else if (UnityEngine.Random.Range(0, 12) == 1 && arrowObj == null) {
					PathToClosestTree();
				}
				else if (UnityEngine.Random.Range(0, 8) == 1 && arrowObj == null) {
					if (AManager<WorldManager>.getInstance().goblinFireObj == null) {
						CreateGoblinFire();
					}
					else { PathToGoblinFire(); }
				}
				else {
					// Goblins do not rest on water. Within 1.5 units of the camp fire there is a 1
					// in 3 chance of sleeping 20–59 s (integer range), otherwise a 2–7 s wait, and
					// in both cases the goblin turns to face the fire.
					if (!(AManager<ChunkManager>.getInstance().GetBlock(coordinate + Vector3i.down).properties is BlockWater)) {
						if (AManager<WorldManager>.getInstance().goblinFireObj != null && Vector3.Distance(AManager<WorldManager>.getInstance().goblinFireObj.position, this.transform.position) < 1.5f) {
							if (UnityEngine.Random.Range(0, 3) == 1) {
								Sleep(UnityEngine.Random.Range(20, 60));
							} else {
								Wait(UnityEngine.Random.Range(2f, 7f));
							}
                            LookAtIgnoreHeight(AManager<WorldManager>.getInstance().goblinFireObj.position);
						}
                        else { Wait(UnityEngine.Random.Range(2f, 7f)); }
					}
				}
			}
		}
	}
	
	
	
	
	
	/// <summary>
	/// Mounted units ignore animals and do not need line of sight to spot targets; otherwise they
	/// follow the same walk, smash and attack states as the others.
	/// </summary>
	public void MountedBehavior () {
		if (action != "idle" && action != "waiting") {
			cantPathToHall = false;
			cantPathToTarget = false;
		}
		
		if (action == "walking") {
			Walk();
			return;
		}
		
		else if (action == "breaking") {
			Smash();
			return;
		}
		
		if (action == "attacking") {
			Attack();
			return;
		}
		
		if (action != "waiting") {
			if (CheckForEnemyInRange(false, false, false, false)) {
				if (Vector3.Distance(target.position, this.transform.position) <= attackRange) {
					Attack();
				}
				else if (!PathToTarget()) {
					cantPathToTarget = true;
				}
				else {
					roaming = false;
				}
			}
		
			if (action == "idle") {
				if (foundRoad) {
					// On a road a rider waits a second three times in four. Otherwise it heads
					// 1.8–3 units toward the hall, falling back to a random spot when that fails.
					if (UnityEngine.Random.Range(0, 8) > 1) {
						Wait(1.0f);
						return;
					}
					else if (!SeekHallDirection(1.8f, 3)) {
						PathToRandomLocation(2f, 4f);
						return;
					}
				}
				
				if (UnityEngine.Random.Range(0, 3) == 1) {
					PathToRandomLocation(2f, 5.5f);
				}
			}
		}	
	}
	
	
	
	
	
	/// <summary>
	/// Wolves scan with line of sight and include animals. CheckForEnemyInRange first gives them
	/// dead or domesticated animals within three times vision.
	/// </summary>
	public void WolfBehavior () {
		if (action != "idle" && action != "waiting") {
			cantPathToHall = false;
			cantPathToTarget = false;
		}
		
		if (action == "walking") {
			Walk();
			return;
		}

		else if (action == "attacking") {
			Attack();
			return;
		}
	
		else if (action == "feasting") {
			// Feast keeps the wolf eating a kill until its clip has run five lengths.
			Feast();
			return;
		}
	
		else if (action == "breaking") {
			Smash();
			return;
		}
	
	
		if (action != "waiting") {
			// Sleeping wolves do not return early, so a target appearing wakes them with a short
			// wait instead of an attack.
			if (CheckForEnemyInRange(true, true, false, false)) {
				if (action == "sleeping") {
					Wait(UnityEngine.Random.Range(0.5f, 1.5f));
					return;
				}
				
				if (Vector3.Distance(target.position, this.transform.position) <= attackRange) {
					Attack();
				}
				else if (!PathToTarget()) { PathToRandomLocation(0.5f, 2.5f); }
				else { AlliesFollowMe(vision * 2); }
				
				// When the path to the target fails the wolf repositions randomly; when it
				// succeeds, pack members within twice vision are sent along after it.
				roaming = false;
			}
		
			else if (action == "idle") {
				// Each idle option is tried in turn with 1 in 12 odds: roam and bring the pack,
				// close up on the nearest ally within three times vision, or sleep 1–10 minutes
				// when not on water. Otherwise it waits 1–2 s.
				if (UnityEngine.Random.Range(0, 12) == 1) {
					if (PathToRandomLocation(1, 5)) { AlliesFollowMe(vision * 2); }
				}
				
				else if (UnityEngine.Random.Range(0, 12) == 1) { 
					if (!PathToClosestAlly(vision * 3)) { PathToRandomLocation(1, 4); }
					else { Debug.Log(this.transform + " pathing to ally."); }
				} 
				
				else if (UnityEngine.Random.Range(0, 12) == 1 && !(AManager<ChunkManager>.getInstance().GetBlock(coordinate + Vector3i.down).properties is BlockWater)) {
					Sleep(UnityEngine.Random.Range(60f, 600f));
				} 
				
				else { 
					Wait(UnityEngine.Random.Range(1f, 2f)); 
				}
			}
		}
	}
	
	
	
	
	
	/// <summary>
	/// Spiders either follow a leader or dig and wander. Leaders also recruit spiders during their
	/// scans and drag the group toward the hall.
	/// </summary>
	public void SpiderBehavior() {
	
		// Leader Response to Enemy Presence
		if (!leader) {
			// A non-leader that is idle, waiting or digging follows a same-tag leader and gives up
			// its turn, unless an enemy is in range. The enemy scan only runs when a leader was
			// found, because of the && short-circuit.
			if (action == "idle" || action == "waiting" || action == "digging") {
				if (CheckForLeader() && !CheckForEnemyInRange(false, false, false, false)) {
					return;
				}
			}
		}
	
		if (action == "walking") {
			Walk();
			return;
		}

		else if (action == "attacking") {
			Attack();
			return;
		}
		
		else if (action == "breaking") {
			Smash();
			return;
		}
		
		else if (action == "digging") {
			// Digging continues while the enemy scan below still runs, so an enemy can interrupt
			// it.
			Dig();
		}
		
		if (action != "waiting") {
			if (CheckForEnemyInRange(false, false, false, false)) {
				if (Vector3.Distance(target.position, this.transform.position) <= attackRange) {
					Attack();
				}
				else if (!PathToTarget()) {
					// A failed path to an enemy sends the spider 3–6 units off and drops the
					// target. A successful one resets the dig counters.
					PathToRandomLocation(3, 6);
					target = null;
				}
				else {
					digTotal = 0;
					digCounter = 0;
				}
				
				roaming = false;
			}
		
			else if (action == "idle") {
				// Look for new hole. (under 1 more solid block and is not top Chunk.)
				if (coordinate.chunk.y < AManager<ChunkManager>.getInstance().worldSize.y - 3) {
					// Block two layers above and the block straight ahead are read. Ids 1–8 are
					// the range this code treats as diggable, the same bound Dig uses when it
					// stops on anything above 8.
					int bottomID = AManager<ChunkManager>.getInstance().GetBlock(coordinate + Vector3i.up + Vector3i.up).properties.getID();
					int forwardID = AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(coordinate.chunk, (Vector3i)((Vector3)coordinate.block + this.transform.forward))).properties.getID();
				
					if ((bottomID > 0 && bottomID < 9) || 
						(forwardID > 0 && forwardID < 9 && !leader)) {
					
						// Under or facing such a block, a spider sleeps 60–119 s three times in
						// five (integer range); otherwise it clears digCounter and waits 3 s.
						if (UnityEngine.Random.Range(0, 5) < 3)
						{ Sleep(UnityEngine.Random.Range(60, 120)); return; }
						
						digCounter = 0;
						Wait(3f);
					}
				}
				
				// Only a leader with more than four allies takes the hall branch, three times in
				// five. Because of short-circuiting SeekHallDirection runs only when those checks
				// pass.
				if (leader && allies.Count > 4 && UnityEngine.Random.Range(0, 5) < 3 && SeekHallDirection(1.2f, 4.2f)) {
					Debug.Log("seeking hall: " + path.Count);
					AlliesFollowMe(20f);
					return;
				}
				else if (UnityEngine.Random.Range(0, 5) == 1) {
					PathToRandomLocation(2f, 5.5f);
					AlliesFollowMe(20f);
				}
				else {
					Wait(UnityEngine.Random.Range(5f, 10f)); 
					// Wait overwrites the countdown, so a leader ends up waiting 2.5–4.5 s rather
					// than the 5–10 s set just before.
					if (leader) { Wait(UnityEngine.Random.Range(2.5f, 4.5f)); }
				}
			}
		}
	}
	
	
	/// <summary>
	/// Returns true when the unit is already with its leader or has just started moving to one.
	/// Skeletons use the necromancer from UnitManager; other tags look for a living same-tag leader
	/// within twice vision.
	/// </summary>
	public bool CheckForLeader() {
		// Skeletons
		if (this.tag == "Skeleton") {
			Transform necroPos = AManager<UnitManager>.getInstance().GetNecromancer();
			if (necroPos == null) { return false; }
			// Each call makes sure the skeleton is in the necromancer's allies list, without
			// duplicates, so AlliesFollowMe and the summon limit count it.
			if (!necroPos.GetComponent<Enemy>().allies.Contains(this.transform)) {
				necroPos.GetComponent<Enemy>().allies.Add(this.transform);
			}
		
			// Within 2 units the skeleton counts as with its leader and stays put.
			if (Vector3.Distance(this.transform.position, necroPos.position) < 2) {
				return true;
			}
			
			// Otherwise it walks only 10–30 % of the way on each axis, so skeletons drift toward
			// the necromancer over several decisions instead of crowding onto it.
			Vector3[] location = AManager<ChunkManager>.getInstance().Pick(
						new Vector3(this.transform.position.x + (necroPos.position.x - this.transform.position.x) * UnityEngine.Random.Range(0.1f, 0.3f), 
									AManager<WorldManager>.getInstance().topHeight, 
									this.transform.position.z + (necroPos.position.z - this.transform.position.z) * UnityEngine.Random.Range(0.1f, 0.3f)), 
						Vector3.down, false);
			
			if (PathToClosestNeighbor(location[0], location[1], true)) {
				action = "walking";
				return true;
			}
			
			return false;
		}
	
	
		// The first matching collider wins, not the nearest; FollowUnit then decides whether the
		// spider actually moves.
		Collider[] nearEnemies = Physics.OverlapSphere(this.transform.position, vision * 2f);
		
		foreach (Collider enemy in nearEnemies) {
			if (enemy.transform.tag == this.transform.tag && enemy.transform.GetComponent<Enemy>().leader && 
				enemy.transform.GetComponent<Enemy>().action != "dead" ) {
			
				FollowUnit(enemy.transform);
				return true;
			}
		}
		
		return false;
	}

	
	/// <summary>
	/// Advances a tunnel in the spider's rounded forward direction, one block at a time, and ends
	/// each advance by walking into the opened block. The chunk y index is used as the vertical
	/// layer here, so chunk plus down is the layer below.
	/// </summary>
	public void Dig () { // Assigned to Spiders
		GetPosition();
		
		// No digging into road blocks one layer down and ahead; the spider pauses 3 s instead.
		if (AManager<ChunkManager>.getInstance().CheckForRoadBlock((Vector3)coordinate.chunk + Vector3.down, (Vector3)coordinate.block, new Vector3(Mathf.Round(this.transform.forward.x),0 ,Mathf.Round(this.transform.forward.z)))) {
			Wait(3);
			return;
		}
		
		// The lower forward block takes 50 damage every frame before the checks below run.
		AManager<ChunkManager>.getInstance().DamageBlock((Vector3)coordinate.chunk + Vector3.down, (Vector3)coordinate.block, new Vector3(Mathf.Round(this.transform.forward.x),0 ,Mathf.Round(this.transform.forward.z)), 50);
		
		int forwardBlock = AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock((Vector3)coordinate.chunk + Vector3.down, (Vector3)(Vector3i)((Vector3)coordinate.block + this.transform.forward))).properties.getID();
		// Ahead blocks with id above 8, or being in chunk layer below 2, end the dig with a 3 s
		// wait.
		if (forwardBlock > 8 || coordinate.chunk.y < 2) { Wait(3); return; } // Not dirt Blocks
		
		this.animation.CrossFade("smash", 0.1f);
		action = "digging";
		
		// Pace grows 0.05 per second, so reaching 3 from zero takes 60 s of digging.
		workingPace += 0.05f * Time.deltaTime;
		
		// Check if there's a solid block on top.  If not, drag self forward.
		int topSolidID = AManager<ChunkManager>.getInstance().GetBlock(coordinate + Vector3i.up * 4).properties.getID();
		// With a solid block four layers up the spider tunnels level: after pace 3 it opens the
		// block ahead at its own layer and walks in, adding 2 to digCounter.
		if (topSolidID > 0) {
			if (workingPace > 3) {
				AManager<ChunkManager>.getInstance().DamageBlock((Vector3)coordinate.chunk, (Vector3)coordinate.block, 
					new Vector3(Mathf.Round(this.transform.forward.x), 0, Mathf.Round(this.transform.forward.z)), 50);
			
				if (!FindPath((Vector3)coordinate.chunk, (Vector3)coordinate.block + new Vector3(Mathf.Round(this.transform.forward.x), 0, Mathf.Round(this.transform.forward.z)), false, true)) {
					Debug.Log("Can't path into hole. Current Position ->" + coordinate.chunk + " " + coordinate.block + ", " + new Vector3(Mathf.Round(this.transform.forward.x), 0, Mathf.Round(this.transform.forward.z)));
				}
				
				action = "walking";
				CheckNextBlockInPath();
				digCounter++;
				digCounter++;
			}
		}
		else {
			// Bonus Damage to current block
			if (workingPace > 1 && workingPace < 2) {
				// With open sky above, pace 1–2 gives one bonus hit to the current-level block and
				// jumps pace to 2.5, so the next stage is reached after another 10 s.
				AManager<ChunkManager>.getInstance().DamageBlock((Vector3)coordinate.chunk, (Vector3)coordinate.block, 
					new Vector3(Mathf.Round(this.transform.forward.x), 0, Mathf.Round(this.transform.forward.z)), 50);
				
				workingPace = 2.5f;
			}
			
			if (workingPace > 3 && workingPace < 4) {
				AManager<ChunkManager>.getInstance().DamageBlock((Vector3)coordinate.chunk + Vector3.down, (Vector3)coordinate.block, 
					new Vector3(Mathf.Round(this.transform.forward.x), 0, Mathf.Round(this.transform.forward.z)), 50);
			
				// At pace 3–4 the lower block ahead is hit, pace resets, and the spider paths one
				// layer down into the hole.
				workingPace = 0;
				if (!FindPath((Vector3)coordinate.chunk + Vector3.down, (Vector3)coordinate.block + new Vector3(Mathf.Round(this.transform.forward.x), 0, Mathf.Round(this.transform.forward.z)), false, true)) {
					Debug.Log("Can't path into hole. Current Position ->" + coordinate.chunk + " " + coordinate.block + ", " + new Vector3(Mathf.Round(this.transform.forward.x), 0, Mathf.Round(this.transform.forward.z)));
				}
				action = "walking";
				CheckNextBlockInPath();
				digCounter++;
			}
		}
	}
	
	
	/// <summary>
	/// Builds the shared goblin camp fire. It must be called every frame while action is
	/// creatingfire, which GoblinBehavior does, until 10 s of work have built up.
	/// </summary>
	public void CreateGoblinFire() {
		Vector3[] forwardTarget = AManager<ChunkManager>.getInstance().Pick(new Vector3(this.transform.position.x, topHeight, this.transform.position.z) + this.transform.forward * 0.2f, Vector3.down, false);
		// Ground under the spot 0.2 ahead must have an id from 1 to 13, otherwise the goblin waits
		// 1.5 s and the fire is not started.
		int blockID = AManager<ChunkManager>.getInstance().GetBlockOnTop(Coordinate.FromChunkBlock(forwardTarget[0], forwardTarget[1] + (Vector3)Vector3i.down)).properties.getID();
		
		if (blockID > 13 || blockID < 1) { Wait(1.5f); return; } // Not dirt Blocks
		
		action = "creatingfire";
		this.animation.CrossFade("gather", 0.1f);
		
		workingPace += 1f * Time.deltaTime;
		if (workingPace > 10) {
			forwardTarget = AManager<ChunkManager>.getInstance().Pick(new Vector3(this.transform.position.x, topHeight, this.transform.position.z) + this.transform.forward * 0.2f, Vector3.down, false);
			Transform fireObj = (Transform) Instantiate(goblinFireObj, AManager<ChunkManager>.getInstance().GetWorldPosition(forwardTarget[0], forwardTarget[1]) + new Vector3(0f, 0.1f, 0f), Quaternion.identity);
			workingPace = 0;
			// Only one fire is tracked world-wide; other goblins path to this one and rest next to
			// it.
			AManager<WorldManager>.getInstance().goblinFireObj = fireObj;
			Wait(0.5f);
		}
	}
	
	
	
	
	/// <summary>
	/// FindClosestTree2 may return null, in which case nothing happens. The target is set only when
	/// a path to a block beside the tree was found.
	/// </summary>
	public void PathToClosestTree() {
		Transform closestTree = AManager<TerrainObjectManager>.getInstance().FindClosestTree2(this.transform);
		if (closestTree == null) { return; }
		
		// The point is 0.1 below the tree's origin so the Pick lands in the block the tree stands
		// on.
		Vector3[] block = AManager<ChunkManager>.getInstance().Pick(closestTree.position + new Vector3(0f, -0.1f, 0f));
		if (PathToClosestNeighbor(block[0], block[1], true)) {
			Debug.Log("walking to tree");
			this.target = closestTree;
			action = "walking";
			CheckNextBlockInPath();
		}
	}
	
	
	/// <summary>
	/// Needs target to be a tree with a TreeFlora component. After 18 s of work Chop is called, the
	/// target is dropped and the goblin idles again.
	/// </summary>
	public void GoblinChop() {
		LookAtIgnoreHeight(target.position);
		action = "chopping";
		this.animation.CrossFade("gobchop", 0.1f);
		
		workingPace += 1f * Time.deltaTime;
		
		if (workingPace > 18f) {
			target.GetComponent<TreeFlora>().Chop();
			workingPace = 0;
			Wait(0.1f);
			target = null;
		}
	}
	
	
	/// <summary>
	/// Looks at the four horizontal neighbours one layer below the goblin for block id 62 or 64.
	/// The target is cleared if none match, so GoblinBehavior drops the tree.
	/// </summary>
	public bool CheckTree() {
		int blockID = AManager<ChunkManager>.getInstance().GetBlock(coordinate + Vector3i.down + Vector3i.left).properties.getID();
		if (blockID == 62 || blockID == 64) { return true; }
		
		blockID = AManager<ChunkManager>.getInstance().GetBlock(coordinate + Vector3i.down + Vector3i.right).properties.getID();
		if (blockID == 62 || blockID == 64) { return true; }
		
		blockID = AManager<ChunkManager>.getInstance().GetBlock(coordinate + Vector3i.down + Vector3i.backward).properties.getID();
		if (blockID == 62 || blockID == 64) { return true; }
		
		blockID = AManager<ChunkManager>.getInstance().GetBlock(coordinate + Vector3i.down + Vector3i.forward).properties.getID();
		if (blockID == 62 || blockID == 64) { return true; }
		
		target = null;
		return false;
	}
	
	
	public void PathToGoblinFire() {
		Debug.Log("pathing to goblin fire");
		Vector3 goblinFirePosition = AManager<WorldManager>.getInstance().goblinFireObj.position;
		// The jitter is −0.6 to 0.8, then each axis is pushed a further 0.4 away from zero in
		// world space, not away from the fire. For example, a fire at x = 3 with a jitter of 0.2
		// gives 3.6.
		goblinFirePosition += new Vector3(UnityEngine.Random.Range(-0.6f, 0.80f), 0f, UnityEngine.Random.Range(-0.6f, 0.80f));
		if (goblinFirePosition.x < 0) { goblinFirePosition.x -= 0.4f; } else { goblinFirePosition.x += 0.4f; }
		if (goblinFirePosition.z < 0) { goblinFirePosition.z -= 0.4f; } else { goblinFirePosition.z += 0.4f; }
		
		Vector3[] fireBlock = AManager<ChunkManager>.getInstance().Pick(new Vector3(goblinFirePosition.x, topHeight, goblinFirePosition.z), Vector3.down, false);
		if (fireBlock != null) {
			if (PathToClosestNeighbor(fireBlock[0], fireBlock[1], true)) {
				action = "walking";
				CheckNextBlockInPath();
			}
		}
	}
	
	
	
	/// <summary>
	/// Picks the nearest tree or shrub within vision that is not already burning as the target and
	/// switches to casting. The 1000 start distance doubles as the "nothing found" test.
	/// </summary>
	public bool FireBallAtTree() {
		// Look for a Tree in Vicinity.
		Collider[] nearbyTrees = Physics.OverlapSphere(this.transform.position, vision);
		float distance = 1000;
		
		foreach (Collider tree in nearbyTrees)
		{
			if ((tree.tag == "Shrub" && (!tree.GetComponent<Shrub>().onFire)) ||
				(tree.tag == "Tree" && (!tree.GetComponent<TreeFlora>().onFire))) 
			{
				float targetDistance = Vector3.Distance(tree.transform.position, this.transform.position);
				if (targetDistance < distance) { this.target = tree.transform; distance = targetDistance; }
			}
		}
		
		if (distance != 1000) { action = "casting"; return true; }
		return false;
	}
	
	
	
	
	
	/// <summary>
	/// Two modes. With smashDoor set, the door structure in target loses health until it is kicked
	/// open. Otherwise the three stacked blocks ahead take small random damage until the way
	/// forward is walkable.
	/// </summary>
	public void Smash () {
		attackAnim = "smash";
		
		// With no target, the blocks ahead at the unit's level and one above are cleared to air at
		// once, and a one-second wait follows.
		if (target == null) {
			Coordinate position = Coordinate.FromChunkBlock((Vector3)coordinate.chunk, (Vector3)coordinate.block + this.transform.forward);
			AManager<ChunkManager>.getInstance().SetBlock(position, BlockProperties.BlockAir);
			AManager<ChunkManager>.getInstance().SetBlock(position + Vector3i.up, BlockProperties.BlockAir);
			
			target = null;
			smashDoor = false;
			
			Wait(1f);
		}
		
		this.animation.CrossFade(attackAnim, 0.1f);
		
		if (smashDoor) {
			// Door health falls by 10 % of attackDamage per second; for example attackDamage 20
			// removes 2 per second.
			float damageAdd = attackDamage * 0.1f * Time.deltaTime;
			target.GetComponent<BuildStructure>().health -= damageAdd;
			
			// Check for Door Override
			if (target.GetComponent<BuildStructure>().shape != "D6X1") {
				// Doors other than shape D6X1 have their floor block and the one above set to a
				// technical block every frame while being smashed.
				BuildStructure door = target.GetComponent<BuildStructure>();
				Coordinate doorFloor = Coordinate.FromChunkBlock(door.startingChunk, door.startingBlock);
				AManager<ChunkManager>.getInstance().SetBlock(doorFloor + Vector3i.up, BlockProperties.BlockTechnical98);
				AManager<ChunkManager>.getInstance().SetBlock(doorFloor, BlockProperties.BlockTechnical98);
			}
			// If Hinged Door, check if anyone is inside, then cancel attack.
			else if (target.FindChild("HingeObject").GetComponent<Door>().occupied) {
				// A hinged door with someone in it is left alone for now; the unit drops the door
				// and retries after a short wait.
				target = null;
				smashDoor = false;
				
				Wait(0.1f); // Try Again Later
				return;
			}
			
			
			// Test Kick Door Open
			if (target.GetComponent<BuildStructure>().health <= 0) {
				
				// At zero health both door blocks become air, the structure runs its kick-open
				// routine, and the unit rests a second before moving on.
				BuildStructure door = target.GetComponent<BuildStructure>();
				Coordinate doorFloor = Coordinate.FromChunkBlock(door.startingChunk, door.startingBlock);
				AManager<ChunkManager>.getInstance().SetBlock(doorFloor + Vector3i.up, BlockProperties.BlockAir);
				AManager<ChunkManager>.getInstance().SetBlock(doorFloor, BlockProperties.BlockAir);
				
				target.GetComponent<BuildStructure>().KickDoorOpen();
				
				target = null;
				smashDoor = false;
				Wait(1f);
			}
		} 
		else {
			// One roll of 0.125–0.25 per second is shared, with the lower block getting 70–90 % of
			// it, the middle block all of it and the top block 40–70 %.
			float damageAdd = UnityEngine.Random.Range(0.125f, 0.25f);
			
			AManager<ChunkManager>.getInstance().DamageBlock((Vector3)coordinate.chunk, (Vector3)coordinate.block, this.transform.forward, damageAdd 
										* Time.deltaTime * UnityEngine.Random.Range(0.7f, 0.9f));
			AManager<ChunkManager>.getInstance().DamageBlock((Vector3)coordinate.chunk + Vector3.up, (Vector3)coordinate.block, this.transform.forward, damageAdd 
										* Time.deltaTime);
			AManager<ChunkManager>.getInstance().DamageBlock((Vector3)coordinate.chunk + Vector3.up + Vector3.up, (Vector3)coordinate.block, this.transform.forward, damageAdd 
										* Time.deltaTime * UnityEngine.Random.Range(0.4f, 0.7f));
			
			// Check if Smashing final piece
			if (AManager<ChunkManager>.getInstance().WalkableBlock((Vector3)coordinate.chunk, (Vector3)coordinate.block, 
							this.transform.forward, false, !canSwim, false, (this.tag == "Skeleton"), this.collider) == 0) {
				// A walkability of 0 toward the front means level ground ahead, so the breach is
				// open and the unit stops smashing.
				Wait(0.5f);
			}
		}
	}
	
	
	
	

	
	/// <summary>
	/// Strips a killed animal: after 8 s of work the carcass is removed, the target cleared and the
	/// goblin waits 0.5–3 s.
	/// </summary>
	public void Gather () {
		action = "gathering";
		this.animation.CrossFade("gather", 0.1f);

		workingPace += 1f * Time.deltaTime;
		if (workingPace > 8f) {
			AManager<UnitManager>.getInstance().RemoveAnimal(target);
			target = null;
			workingPace = 0;
			Wait(UnityEngine.Random.Range(0.5f, 3f));
		}
	}
	
	
	/// <summary>
	/// Entry point for both melee and ranged attacks. Melee damage is applied partway through the
	/// clip, once per swing, and the unit then returns to idle or waiting.
	/// </summary>
	public void Attack () {
		if (target == null) { Wait (0.5f); return; }
	
		// Ranged units never melee.
		if (arrowObj != null) {
			Shoot();
			return;
		}
	
		// Melee Attack
		if (Vector3.Distance(this.transform.position, target.position) <= attackRange) {
			// Animation priority: water attack or normal attack first, then mounted units use
			// mountbite and armed skeletons use 1hattack.
			if (AManager<ChunkManager>.getInstance().GetBlock(coordinate + Vector3i.down).properties is BlockWater) { 
				attackAnim = "waterattack"; 
			} else {
				attackAnim = "attack"; 
			}
			
			
			if (mounted) { attackAnim = "mountbite"; }
			if (this.tag == "Skeleton" && weaponR != null) { attackAnim = "1hattack"; }
		
			// Early in each swing the hit latch reopens so the coming swing can land.
			if (this.animation[attackAnim].normalizedTime > 0.2f) {
				attackHit = false;
			}
		
		
			action = "attacking";
			LookAtIgnoreHeight(target.position);
			this.animation.CrossFade(attackAnim, 0.1f);
			
			// Audio
			if (this.tag == "Spider" || this.tag == "Wolf" || this.tag == "Skeleton") {
				// The fractional part of normalizedTime is used so the window repeats each loop.
				// The 0.12–0.17 band (0.45–0.50 for goblins) is narrow, and the isPlaying test
				// keeps it to one sound per swing; nothing plays while paused (timeScale 0).
				if ((this.animation[attackAnim].normalizedTime % 1) > 0.12f && 
					(this.animation[attackAnim].normalizedTime % 1) < 0.17f && 
					!this.audio.isPlaying && Time.timeScale != 0) {
					
					this.audio.clip = attackSFX[UnityEngine.Random.Range(0, attackSFX.Length)];
					this.audio.volume = AManager<Options>.getInstance().soundfxVolume;
					this.audio.Play();
				}
			}
			else if (this.tag == "Goblin") {
				if ((this.animation[attackAnim].normalizedTime % 1) > 0.45f && 
					(this.animation[attackAnim].normalizedTime % 1) < 0.50f && 
					!this.audio.isPlaying && Time.timeScale != 0) {
					
					this.audio.clip = attackSFX[UnityEngine.Random.Range(0, attackSFX.Length)];
					this.audio.volume = AManager<Options>.getInstance().soundfxVolume;
					this.audio.Play();
				}
			}
			
			
			// Check return damage through coroutine with no damage frames, then damage.
			if (this.animation[attackAnim].normalizedTime > 0.6) {
				// Damage lands once the clip passes 60 %. Wait(1) then takes the unit out of
				// attacking for a second, so each swing resolves only once.
				if (!attackHit) {
					Wait(1f);
					attackHit = true;
					
					// A roll between 90 % and 110 % of attackDamage, floored; for example
					// attackDamage 10 gives 9 to 11.
					int damage = (int)Mathf.Floor(UnityEngine.Random.Range(attackDamage * 0.9f, attackDamage * 1.1f));
					// Player units and merchants take the rolled damage with no crit chance.
					if (target.tag == "ControllableUnit" || target.tag == "Merchant") {
						target.GetComponent<APlayableEntity>().TakeDamage(this.transform, damage, 0.0f);
						
						// If Target is Dead.
						if (!target.GetComponent<APlayableEntity>().isAlive()) {
							// A wolf that kills a unit starts feasting and spawns blood bursts
							// with delays of 0.5–12 s. The loop bound is re-rolled on each test,
							// so the count of bursts varies.
							if(this.tag == "Wolf") { 
								Feast(); 
								
								for (int i = 0; i <= UnityEngine.Random.Range(10, 20); i++) {
									StartCoroutine(FeastBlood(UnityEngine.Random.Range(0.5f, 12)));
								}
							}
							else {
								target = null;
							}
						}
					}
					else {
						// Other enemies (wolves or goblins) are killed outright whatever the roll.
						if (target.GetComponent<Enemy>() != null) { // Enemy
							target.GetComponent<Enemy>().action = "dead";
							target.GetComponent<Enemy>().health = 0;
							target.GetComponent<Enemy>().Die(false);
							
							AManager<GUIManager>.getInstance().AddTextLine(this.tag + " has killed a " + target.tag + ".", this.transform, false);
							Instantiate(bloodParticles, target.position + new Vector3(0, 0.1f, 0), target.rotation);
							target = null;
						}
						
						else {  // Wild Animal
							// Wild animals are also killed in one hit. Wolves then feast and other
							// units start gathering the carcass.
							target.GetComponent<WildFauna>().action = "dead";
							target.GetComponent<WildFauna>().Dead();
						
							AManager<GUIManager>.getInstance().AddTextLine(this.tag + " has killed a " + target.tag + ".", this.transform, false);
							Instantiate(bloodParticles, target.position + new Vector3(0, 0.1f, 0), target.rotation);
							
							if(this.tag == "Wolf") { 
								Feast(); 
								
								for (int i = 0; i <= UnityEngine.Random.Range(10, 20); i++) {
									StartCoroutine(FeastBlood(UnityEngine.Random.Range(0.5f, 12)));
								}
							} else {
								Gather();
							}
						}
					}
				}
			}
		}
		else {
			// When finished with animation.
			if (this.animation[attackAnim].normalizedTime > 0.6f) {
				// Out of range: once the clip is past 60 % the unit returns to idle, drops its
				// path and snaps to its block. Earlier in the clip it waits half a second.
				action = "idle";
				
				if (AManager<ChunkManager>.getInstance().GetBlock(coordinate + Vector3i.down).properties is BlockWater) { 
					this.animation.CrossFade("wateridle", 0.1f);
				} else {
					this.animation.CrossFade("idle", 0.3f);
				}
				
				path.Clear();
				SquareUp(true);
			}
			else {
				Wait(0.5f);
			}
		}
	}
	
	
	/// <summary>
	/// Started by Attack with a random delay so blood bursts appear over time at the wolf's mouth.
	/// </summary>
	private IEnumerator FeastBlood(float delay) {
		yield return new WaitForSeconds(delay);
		Instantiate(bloodParticles, this.transform.position + new Vector3(0, 0.05f, 0) + this.transform.forward * 0.1f, this.transform.rotation);
	}
	
	
	
	
	
	
	
	/// <summary>
	/// Refreshes coordinate from the block 0.1 above the transform origin. The coordinate setter
	/// snaps the transform onto that block as well.
	/// </summary>
	public void GetPosition() {
		Vector3[] position = AManager<ChunkManager>.getInstance().Pick(new Vector3(this.transform.position.x, this.transform.position.y + 0.1f, this.transform.position.z));
		// A unit outside any block is removed, and coordinate is left untouched.
		if (position == null) { AManager<UnitManager>.getInstance().RemoveEnemy(this.transform); return; }
		
		
		this.coordinate = Coordinate.FromChunkBlock(position[0], position[1]);
	}
	
	
	
	/// <summary>
	/// Base threat by tag, scaled by role: for example a mounted goblin scores 7 × 1.5 = 10.5, the
	/// same as a leader spider at 5 × 2.1. Unknown tags score 0.
	/// </summary>
	public float GetThreat() {
		float threatValue = 0;
		if (this.tag == "Spider") { threatValue = 5; }
		if (this.tag == "Wolf") { threatValue = 6; }
		if (this.tag == "Goblin") { threatValue = 7; }
		if (this.tag == "Skeleton") { threatValue = 9; }
		if (this.tag == "Necromancer") { threatValue = 12; }
		
		if (leader) { threatValue *= 2.1f; }
		if (mounted) { threatValue *= 1.5f; }
		
		return threatValue;
	}
	
	
	
	/// <summary>
	/// Fires once per shoot clip at the halfway mark, latched by shotFired, which is released at 95
	/// % together with a half-second wait.
	/// </summary>
	public void Shoot() {
		if (target == null) { Wait(1.5f); return; }
	
		action = "shooting";
		LookAtIgnoreHeight(target.position);
		this.animation.CrossFade("shoot", 0.1f);
	
		if (this.animation["shoot"].normalizedTime > 0.5f && !shotFired) {
			Transform arrow = null;
			bool fireArrow = false;
			
			// Fire arrows come 1 time in 25, or for structure targets an extra 1 in 5 when that
			// misses, giving about 23 % (1/25 + 24/25 × 1/5).
			if (UnityEngine.Random.Range(0, 25) == 1 || (target.GetComponent<BuildStructure>() != null && UnityEngine.Random.Range(0, 5) == 1)) {
				arrow = Instantiate(fireArrowObj, this.transform.position + new Vector3(0, 0.27f, 0) + 0.15f * this.transform.forward, Quaternion.identity) as Transform;
				fireArrow = true;
			} else {
				arrow = Instantiate(arrowObj, this.transform.position + new Vector3(0, 0.27f, 0) + 0.15f * this.transform.forward, Quaternion.identity) as Transform;
			}
			
			// Aimed 0.17 above the target with up to 0.1 of random spread on each axis.
			arrow.transform.LookAt(target.transform.position + new Vector3(0, 0.17f, 0) + 
												new Vector3(UnityEngine.Random.Range(-0.1f, 0.1f), 
															UnityEngine.Random.Range(-0.1f, 0.1f), 
															UnityEngine.Random.Range(-0.1f, 0.1f)));
			arrow.GetComponent<Arrow>().shooter = this.transform;
			arrow.GetComponent<Arrow>().shot = true;
			// Integer range, so base damage is 5 to 15 before weapon bonuses are added in
			// OnTriggerEnter.
			arrow.GetComponent<Arrow>().baseDamage = UnityEngine.Random.Range(5, 16);
			
			if (fireArrow) {
				arrow.GetComponent<Arrow>().arrowWeapon = (Weapon)(Resource.FromID(102));
			} else {
				arrow.GetComponent<Arrow>().arrowWeapon = (Weapon)(Resource.FromID(99));
			}
			
			arrow.GetComponent<Arrow>().bowWeapon = (Weapon)(Resource.FromID(94));
			
			shotFired = true;
		}
		
		// A dead player target is dropped and the shooter rests 1.5 s.
		if (target == null || ((target.GetComponent<APlayableEntity>() != null) && 
			!target.GetComponent<APlayableEntity>().isAlive())) {
		   
			target = null;
			Wait(1.5f);
		}
		
		if (this.animation["shoot"].normalizedTime >= 0.95f) { Wait(0.5f); shotFired = false; }
	}
	
	
	/// <summary>
	/// Needs a non-null target. The goal sits 40–90 % of the way on each axis independently, so
	/// ranged units stop short and off the direct line.
	/// </summary>
	public bool PathTowardTarget() {
		Vector3[] location = AManager<ChunkManager>.getInstance().Pick(
				new Vector3(this.transform.position.x + (target.position.x - this.transform.position.x) * UnityEngine.Random.Range(0.4f, 0.9f), 
							AManager<WorldManager>.getInstance().topHeight, 
							this.transform.position.z + (target.position.z - this.transform.position.z) * UnityEngine.Random.Range(0.4f, 0.9f)), 
				Vector3.down, false);
		
		if (PathToClosestNeighbor(location[0], location[1], true)) {
			action = "walking";
			return true;
		}
		
		return false;
	}
	
	
	
	
	/// <summary>
	/// Each ally closer than range is told to follow after its own 1–2 s delay, which staggers the
	/// group's departure.
	/// </summary>
	public void AlliesFollowMe(float range) {
		if (allies.Count == 0) { return; }
		
		foreach (Transform ally in allies) {
			float distance = Vector3.Distance(ally.transform.position, this.transform.position);
			if (distance < range) {
				StartCoroutine(FollowMe(ally, UnityEngine.Random.Range(1f, 2f)));
			}
		}
	}
	
	
	/// <summary>
	/// Runs on the leader, but FollowUnit is called on the ally, passing the leader.
	/// </summary>
	private IEnumerator FollowMe(Transform unit, float delay) {
		yield return new WaitForSeconds(delay);
		unit.GetComponent<Enemy>().FollowUnit(this.transform);
	}
	
	

	/// <summary>
	/// Moves this unit near the leader's last pathing goal. Leaders never follow, and only units
	/// that are resting, walking, digging or idle with no target react.
	/// </summary>
	public void FollowUnit(Transform unit) {
		if (leader) { return; }
		digCounter = 0;
		
		if (action == "waiting" || action == "sleeping" || action == "walking" || action == "digging" || action == "idle") {
			if (target == null) {
				// Goblins that have reached a road keep their own road routine.
				if (this.tag == "Goblin" && foundRoad) { return; }
				
				// The point is the leader's destination jittered by −1.2 to 1.4 on each axis, then
				// dropped onto the surface, so followers spread out around the leader's goal.
				Vector3 destination = new Vector3(unit.GetComponent<Enemy>().destination.x + UnityEngine.Random.Range(-1.2f, 1.4f), 
												  topHeight, 
												  unit.GetComponent<Enemy>().destination.z + UnityEngine.Random.Range(-1.2f, 1.4f));
				Vector3[] targetBlock = AManager<ChunkManager>.getInstance().Pick(destination, Vector3.down, false);
				
				if (PathToClosestNeighbor(targetBlock[0], targetBlock[1], true)) {
					action = "walking";
					// A following spider is set to 0.6 speed, and this stays until something else
					// changes walkSpeed.
					if (this.tag == "Spider") {
						walkSpeed = 0.6f;
					}
				}
				else {
					Debug.Log(this.transform + " cannot follow " + unit);
				}
			}
		}
	}
	
	
	/// <summary>
	/// The only shown way an ally leaves the list.
	/// </summary>
	public void RemoveAlly(Transform ally) {
		allies.Remove(ally);
	}

	
	
	/// <summary>
	/// Nearest living ally within range. The unit walks 70–90 % of the way to it rather than onto
	/// its block.
	/// </summary>
	public bool PathToClosestAlly(float range) {
		if (allies.Count == 0) { return false; }
		
		float distance = 1000;
		Transform closestAlly = null;
		
		foreach (Transform ally in allies) {
			float allyDistance = Vector3.Distance(ally.transform.position, this.transform.position);
			if (allyDistance < distance && 
				(ally.GetComponent<Enemy>().action != "dead") && 
				allyDistance < range) {
				
				closestAlly = ally;
				distance = allyDistance;
			}
		}
		
		if (closestAlly == null) { return false; }
		
		Vector3[] targetBlock = AManager<ChunkManager>.getInstance().Pick(
				new Vector3(this.transform.position.x + (closestAlly.position.x - this.transform.position.x) * UnityEngine.Random.Range(0.7f, 0.9f), 
							topHeight, 
							this.transform.position.z + (closestAlly.position.z - this.transform.position.z) * UnityEngine.Random.Range(0.7f, 0.9f)), 
				Vector3.down, false);
		
		if (PathToClosestNeighbor(targetBlock[0], targetBlock[1], true)) {
			action = "walking";
			return true;
		}
		
		return false;
	}
	
	
	
		
	
	/// <summary>
	/// Chooses the nearest built structure within vision, skipping non-flammable ones when asked.
	/// When checkLoS is set, only those with line of sight count. Returns whether target was set;
	/// on false the target is left as it was.
	/// </summary>
	public bool CheckForStructureInRange(bool checkLoS, bool checkFlammable) {
		float distance = 1000;
	
		Collider[] nearbyObjects = Physics.OverlapSphere(this.transform.position, vision);
		
		foreach (Collider nearbyObject in nearbyObjects)
		{
			if (nearbyObject.transform.GetComponent<BuildStructure>() != null &&
				nearbyObject.transform.GetComponent<BuildStructure>().isBuilt) {
				
				if (checkFlammable && nearbyObject.transform.GetComponent<BuildStructure>().flammability == 0f) { continue; }
				
				Vector3 forward = Vector3.zero;
				// While walking, the line-of-sight ray starts from the next path step instead of
				// the current block.
				if (action == "walking") { forward = path[path.Count - 1]; }
				
				bool los = false;
				// The structure's block is found 0.1 above its origin.
				Vector3[] coords = AManager<ChunkManager>.getInstance().Pick(nearbyObject.transform.position + new Vector3(0, 0.1f, 0));
				if (AManager<ChunkManager>.getInstance().CheckLOS((Vector3)coordinate.chunk, (Vector3)coordinate.block + forward, 
							coords[0],
							coords[1], 
							false, Vector3.zero)) {
				
					los = true;
				}
				
				float targetDistance = Vector3.Distance(nearbyObject.transform.position, this.transform.position);
				if (targetDistance < distance) { 
					if (los || !checkLoS) {
						target = nearbyObject.transform; 
						distance = targetDistance; 
					}
				}
			}
		}
		
		if (distance != 1000) { return true; }
		return false;
	}
	
	
	
	
	/// <summary>
	/// Picks the nearest valid enemy inside vision and plays a spot sound when the target changes.
	/// On false the old target is kept, which is why callers that need a fresh choice clear target
	/// first. The four flags add line-of-sight checks, animals, goblins and wolves to the
	/// candidates.
	/// </summary>
	public bool CheckForEnemyInRange(bool checkLoS, bool animal, bool goblins, bool wolves) {
		// Kept to tell whether the target changed, which decides whether the spot sound plays.
		Transform oldTarget = target;
	
		Collider[] nearEnemies = Physics.OverlapSphere(this.transform.position, vision);
		
		float distance = 1000;
		
		
		// Wolf Case
		if (this.tag == "Wolf") {
			// Wolves first look three times as far for carcasses or domesticated animals and
			// return at once when one is found. The wider collider set is then reused by the
			// generic scan below.
			nearEnemies = Physics.OverlapSphere(this.transform.position, vision * 3);
			foreach (Collider enemy in nearEnemies) {
				if (enemy.transform.tag == "Boar" || enemy.transform.tag == "Chicken" || enemy.transform.tag == "Sheep") {
					if (!enemy.transform.GetComponent<WildFauna>().isAlive() || enemy.transform.GetComponent<WildFauna>().domesticated) {
						enemyInRange = true;
						float targetDistance = Vector3.Distance(enemy.transform.position, this.transform.position);
						if (targetDistance < distance) { target = enemy.transform; distance = targetDistance; }
					}
				}
			}
			
			if (distance != 1000) {
				if (oldTarget != target) { 
					audio.clip = spotSFX[UnityEngine.Random.Range(0, spotSFX.Length)];
					audio.volume = AManager<Options>.getInstance().soundfxVolume;
					audio.Play();
				}
				return true;
			}
		}
		
		
		// Generic Case
		distance = 1000;
		// Distance restarts so the generic scan is not limited by the wolf pass.
		foreach (Collider enemy in nearEnemies) {		
			// A spider leader adds every other spider it sees to allies, once each.
			if (leader && this.tag == "Spider" && enemy.transform.tag == "Spider" && !allies.Contains(enemy.transform) && enemy.transform != this.transform) {
				allies.Add(enemy.transform);
			}
			
			// By && over || precedence the candidate cases are: a living player unit or merchant;
			// if animal is set, a boar, sheep or chicken that is alive (any state for wolves); or,
			// if the flags allow, a goblin or wolf whose Enemy reports alive.
			if ((enemy.transform.tag == "ControllableUnit" || enemy.transform.tag == "Merchant") && 
				(enemy.transform.GetComponent<APlayableEntity>().isAlive()) || 
				(animal && ((enemy.transform.tag == "Boar" || enemy.transform.tag == "Sheep" || enemy.transform.tag == "Chicken") && 
					(enemy.transform.GetComponent<WildFauna>().isAlive() || this.tag == "Wolf"))) ||
				((goblins && (enemy.transform.tag == "Goblin")) ||
				(wolves && (enemy.transform.tag == "Wolf"))) && enemy.transform.GetComponent<Enemy>().isAlive()) { 
				
				Vector3 forward = Vector3.zero;
				if (action == "walking") { forward = path[path.Count - 1]; }
				
				bool los = false;
				Vector3 otherLOS = Vector3.zero;
				Vector3[] coords = AManager<ChunkManager>.getInstance().Pick(enemy.transform.position);
				if (enemy.transform.tag == "ControllableUnit" || enemy.transform.tag == "Merchant") {
					// Player units outrank other targets: if the current pick is not a player, the
					// best distance is reset so this player wins even when farther away.
					if (target != null && (target.tag != "ControllableUnit" && target.tag != "Merchant")) {
						distance = 1000;
					}
					
					// For player units the sight line goes to one chunk layer above their block.
					if (AManager<ChunkManager>.getInstance().CheckLOS((Vector3)coordinate.chunk, (Vector3)coordinate.block + forward, 
							(Vector3)enemy.transform.GetComponent<APlayableEntity>().coordinate.chunk + Vector3.up, 
							(Vector3)enemy.transform.GetComponent<APlayableEntity>().coordinate.block, 
							false, Vector3.zero)) {
					
						los = true;
					}
				}
				else if (AManager<ChunkManager>.getInstance().CheckLOS((Vector3)coordinate.chunk, (Vector3)coordinate.block + forward, 
							coords[0],
							coords[1], 
							false, otherLOS)) {
				
					los = true;
				}
				
				
				// Set for any candidate, even one rejected for lack of line of sight.
				enemyInRange = true;
				float targetDistance = Vector3.Distance(enemy.transform.position, this.transform.position);
				if (targetDistance < distance) { 
					if (los || !checkLoS) {
						target = enemy.transform; 
						distance = targetDistance;
					}
				}
			}
		}
		
		if (distance != 1000) {
			if (oldTarget != target && spotSFX.Length != 0) { 
				audio.clip = spotSFX[UnityEngine.Random.Range(0, spotSFX.Length)];
				audio.volume = AManager<Options>.getInstance().soundfxVolume;
				audio.Play();
			}
			
			return true;
		}
		
		// Only the no-target outcome clears enemyInRange.
		enemyInRange = false;
		return false;
	}
	
	
	
	
	
	/// <summary>
	/// Takes the nearest player unit from UnitManager; a wolf takes a nearer animal instead when
	/// one exists.
	/// </summary>
	public void FindEnemy() {
		target = AManager<UnitManager>.getInstance().FindPlayerUnit(this.transform.position).transform;
		if (this.tag == "Wolf") {
			Transform animal = AManager<UnitManager>.getInstance().FindAnyAnimal(this.transform.position);
			if (animal != null && Vector3.Distance(animal.position, this.transform.position) < Vector3.Distance(target.position, this.transform.position)) {
				target = animal;
			}
		}
	}
	
	
	/// <summary>
	/// Starts a walk to a block next to the current target and returns true only when a new path
	/// was made. Too close or dead targets are handled here and return false.
	/// </summary>
	public bool PathToTarget () {
		if (cantPathToTarget) { return false; }
		
		// Just look if you get too close
		if (Vector3.Distance(this.transform.position, target.position) < 0.3f) {
			// Within 0.3 units the unit attacks from where it is and refreshes its position.
			Attack();
			GetPosition();
			return false;
		}
		
		// A dead player target is dropped and the unit pauses 0.5–1.25 s.
		if (target.tag == "ControllableUnit" || target.tag == "Merchant") {
			if (!target.GetComponent<APlayableEntity>().isAlive()) {
				GetPosition();
				target = null;
				Wait(UnityEngine.Random.Range(0.5f, 1.25f));
				return false;
			}
		}
		
		
		// The target's block comes from whichever component its tag implies: player entity, Enemy,
		// or WildFauna for anything else.
		if (target.tag == "ControllableUnit" || target.tag == "Merchant") {
			enemyChunk = (Vector3)target.GetComponent<APlayableEntity>().coordinate.chunk;
			enemyBlock = (Vector3)target.GetComponent<APlayableEntity>().coordinate.block;
		}
		else if (target.tag == "Wolf" || target.tag == "Goblin") {
			enemyChunk = (Vector3)target.GetComponent<Enemy>().coordinate.chunk;
			enemyBlock = (Vector3)target.GetComponent<Enemy>().coordinate.block;
		}
		else {
			enemyChunk = target.GetComponent<WildFauna>().currentChunk;
			enemyBlock = target.GetComponent<WildFauna>().currentBlock;
		}
		
		Vector3 forward = Vector3.zero;
		
		
		// Update position
		if (path.Count != 0) {
			// Any old path is discarded after refreshing the position, so the search starts from
			// the current block.
			GetPosition();
			path.Clear();
		}
		
		// Find path to enemy
		if (path.Count == 0) {
			// No partial paths here: a target that cannot be fully reached returns false.
			if (PathToClosestNeighbor(enemyChunk, enemyBlock + forward, false)) {
				CheckNextBlockInPath();
				action = "walking";
				return true;
			}
			
			return false;
		}

		return false;
	}
	
	
	public void PathToWall() {
		Vector3 newForward;
		
		// Create new forward Vector3
		if (Mathf.Abs(this.transform.position.x - target.position.x) > Mathf.Abs(this.transform.position.z - target.position.z)) {
			// Faces along whichever horizontal axis is farther from the target, one block at a
			// time.
			if (this.transform.position.x > target.position.x) {
				newForward = new Vector3(-1, 0, 0);
			} else {
				newForward = new Vector3(1, 0, 0);
			}
		} else {
			if (this.transform.position.z > target.position.z) {
				newForward = new Vector3(0, 0, -1);
			} else {
				newForward = new Vector3(0, 0, 1);
			}
		}
		
		// When that step is blocked the unit turns toward it and starts breaking. Otherwise the
		// vertical result (1 up, 2 down) sets the layer of the one-block path.
		int walkable = AManager<ChunkManager>.getInstance().WalkableBlock((Vector3)coordinate.chunk, (Vector3)coordinate.block, 
						newForward, false, true, false, (this.tag == "Skeleton"), this.collider);
		if (walkable != -1) {
			if (walkable == 2) {
				newForward.y--;
			} else if (walkable == 1) {
				newForward.y++;
			}
			
			if (!FindPath((Vector3)coordinate.chunk + new Vector3(0, newForward.y, 0), (Vector3)coordinate.block + new Vector3(newForward.x, 0, newForward.z), false, (this.tag == "Spider"))) {
				Wait(1);
				return;
			}
			
			CheckNextBlockInPath();

			action = "walking";
									
		} else {
			LookAtIgnoreHeight(this.transform.position + newForward);
			action = "breaking";
		}
	}
	
	 
	/// <summary>
	/// Walks to a free block beside the goal rather than onto it. The first side tried is the one
	/// facing this unit; for example, with the unit at x = 0 and the goal at x = 5 it tries the
	/// block at goal x − 1. Then it tries forward, right, left and back, skipping the one already
	/// tried. Only the first walkable side is pathed to; a failed FindPath there returns false
	/// without trying the others.
	/// </summary>
	public bool PathToClosestNeighbor(Vector3 chunk, Vector3 block, bool usePartial) {
		if (this.tag == "Skeleton") {
			while (AManager<ChunkManager>.getInstance().GetBlock(coordinate + Vector3i.down) is BlockWater) {
				chunk += Vector3.down;
			}
		}
	
		// Find new Forward directions for target.
		Vector3 forward;
		// World position of the goal, used only to pick the preferred side.
		Vector3 target = AManager<ChunkManager>.getInstance().GetWorldPosition(chunk, block);
		if (Mathf.Abs(this.transform.position.x - target.x) > Mathf.Abs(this.transform.position.z - target.z)) {
			if (this.transform.position.x < target.x) {
				forward = new Vector3(-1, 0, 0);
			} else {
				forward = new Vector3(1, 0, 0);
			}
		} else {
			if (this.transform.position.z < target.z) {
				forward = new Vector3(0, 0, -1);
			} else {
				forward = new Vector3(0, 0, 1);
			}
		}
		
		
		int walkable = AManager<ChunkManager>.getInstance().WalkableBlock(chunk, block, 
						forward, false, !canSwim, false, (this.tag == "Skeleton"), this.collider);
		if (walkable != -1) {
			// WalkableBlock reports 1 for a step up and 2 for a step down, shifting the chunk
			// layer of the neighbour to path to.
			if (walkable == 1) {
				forward.y += 1;
			} else if (walkable == 2) {
				forward.y -= 1;
			}
			if (!FindPath(chunk + new Vector3(0, forward.y, 0), block + new Vector3(forward.x, 0, forward.z), usePartial, (this.tag == "Spider"))) {
				return false;
			}
			return true;
		}
			
		Vector3 direction = Vector3.forward;
		walkable = AManager<ChunkManager>.getInstance().WalkableBlock(chunk, block, 
						direction, false, !canSwim, false, (this.tag == "Skeleton"), this.collider);
		if (walkable != -1 && forward != direction) {
			if (walkable == 1) {
				forward.y += 1;
			} else if (walkable == 2) {
				forward.y -= 1;
			}
			if (!FindPath(chunk + new Vector3(0, forward.y, 0), block + new Vector3(direction.x, 0, direction.z), usePartial, (this.tag == "Spider"))) {
				return false;
			}
			return true;
		}
		
		direction = Vector3.right;
		walkable = AManager<ChunkManager>.getInstance().WalkableBlock(chunk, block, 
						direction, false, !canSwim, false, (this.tag == "Skeleton"), this.collider);
		if (walkable != -1 && forward != direction) {
			if (walkable == 1) {
				forward.y += 1;
			} else if (walkable == 2) {
				forward.y -= 1;
			}
			if (!FindPath(chunk + new Vector3(0, forward.y, 0), block + new Vector3(direction.x, 0, direction.z), usePartial, (this.tag == "Spider"))) {
				return false;
			}
			return true;
		}
		
		direction = Vector3.left;
		walkable = AManager<ChunkManager>.getInstance().WalkableBlock(chunk, block, 
						direction, false, !canSwim, false, (this.tag == "Skeleton"), this.collider);
		if (walkable != -1 && forward != direction) {
			if (walkable == 1) {
				forward.y += 1;
			} else if (walkable == 2) {
				forward.y -= 1;
			}
			if (!FindPath(chunk + new Vector3(0, forward.y, 0), block + new Vector3(direction.x, 0, direction.z), usePartial, (this.tag == "Spider"))) {
				return false;
			}
			return true;
		}
		
		direction = Vector3.back;
		walkable = AManager<ChunkManager>.getInstance().WalkableBlock(chunk, block, 
						direction, false, !canSwim, false, (this.tag == "Skeleton"), this.collider);
		if (walkable != -1 && forward != direction) {
			if (walkable == 1) {
				forward.y += 1;
			} else if (walkable == 2) {
				forward.y -= 1;
			}
			if (!FindPath(chunk + new Vector3(0, forward.y, 0), block + new Vector3(direction.x, 0, direction.z), usePartial, (this.tag == "Spider"))) {
				return false;
			}
			return true;
		}
		
		return false;
	}
	
	
	/// <summary>
	/// Chooses one random offset, with one axis between the minimum and maximum and the other
	/// between 0 and the maximum, each with a random sign. For example, min 2 and max 5.5 give one
	/// axis 2–5.5 and the other 0–5.5. Returns whether a walk started.
	/// </summary>
	public bool PathToRandomLocation(float minimumDist, float maximumDist) {
		float xPos; float zPos;
		
		// Generate Random Vector
		if (UnityEngine.Random.Range(0, 2) == 1) {
			xPos = UnityEngine.Random.Range(minimumDist, maximumDist);
			if (UnityEngine.Random.Range(0, 2) == 1) { xPos = -xPos; }
			zPos = UnityEngine.Random.Range(0, maximumDist);
			if (UnityEngine.Random.Range(0, 2) == 1) { zPos = -zPos; }
		} 
		else {
			xPos = UnityEngine.Random.Range(0, maximumDist);
			if (UnityEngine.Random.Range(0, 2) == 1) { xPos = -xPos; }
			zPos = UnityEngine.Random.Range(minimumDist, maximumDist);
			if (UnityEngine.Random.Range(0, 2) == 1) { zPos = -zPos; }
		}
		
		// Check WorldEdge
		if (Mathf.Abs(this.transform.position.x + xPos) > worldEdge) { xPos = -xPos; }
		// An offset that would leave the world on an axis is mirrored to the other side of the
		// unit.
		if (Mathf.Abs(this.transform.position.z + zPos) > worldEdge) { zPos = -zPos; }
		
		
		Vector3 location = this.transform.position + new Vector3(xPos, 0, zPos);
		// The spot is dropped onto the surface from topHeight and reached through
		// PathToClosestNeighbor with partial paths allowed.
		Vector3[] vectors = AManager<ChunkManager>.getInstance().Pick(new Vector3(location.x, topHeight, location.z), Vector3.down, false);
		if (PathToClosestNeighbor(vectors[0], vectors[1], true)) {
			action = "walking";
			return true;
		}
		
		return false;
	}
	
	
	
	
	
	
	
	
	/// <summary>
	/// A* over block offsets relative to the unit's current block. Nodes store positions relative
	/// to the start, the heuristic aims at the target converted into the same frame, and the
	/// finished route is written into path. Returns false for targets off the world or unwalkable,
	/// or when the search fails. With usePartial it returns the best partial route after 1000
	/// expansions.
	/// </summary>
	public bool FindPath(Vector3 targetChunk, Vector3 targetBlock, bool usePartial, bool spider) {
		// Own collider, and for spiders every ally's collider, are left out of walkability checks
		// so the group does not block itself.
		List<Collider> ignoreColliders = new List<Collider>();
		ignoreColliders.Add(this.collider);
		if (this.tag == "Spider") {
			foreach (Transform ally in allies) {
				ignoreColliders.Add(ally.collider);
			}
		}
	
		Vector3 currentChunk = (Vector3)coordinate.chunk;
		Vector3 currentBlock = (Vector3)coordinate.block;
		
		Vector3 targetWorldPosition = AManager<ChunkManager>.getInstance().GetWorldPosition(targetChunk, targetBlock);
		// Targets past the world edge on x or z are refused before any search.
		if (Mathf.Abs(targetWorldPosition.x) > worldEdge || Mathf.Abs(targetWorldPosition.z) > worldEdge) { 
			Debug.Log("here");
			return false; 
		}
		
		// Recorded before wrapping, so followers see the world goal even when the search later
		// fails.
		destination = AManager<ChunkManager>.getInstance().GetWorldPosition(targetChunk, targetBlock);
		
		// Block indices outside 0–31 are moved into the neighbouring chunk, one chunk per axis.
		// For example, block x = 32 in chunk 4 becomes block 0 in chunk 5.
		if (targetBlock.x > 31) { targetBlock.x -= 32; targetChunk.x ++; }
		if (targetBlock.x < 0) { targetBlock.x += 32; targetChunk.x --; }
		if (targetBlock.z > 31) { targetBlock.z -= 32; targetChunk.z ++; }
		if (targetBlock.z < 0) { targetBlock.z += 32; targetChunk.z --; }
		
		// The goal block itself must be walkable, or nothing is searched.
		if (AManager<ChunkManager>.getInstance().WalkableBlock(targetChunk, targetBlock, 
												Vector3.zero, false, !canSwim, false, (this.tag == "Skeleton"),
												ignoreColliders) == -1) {
			Debug.Log("here");
			return false; 
		}
		
		List<Node> openNodes = new List<Node>();
		List<Node> closedNodes = new List<Node>();
		
		// When a path was in progress, only its last element is kept at index 0 and the new steps
		// are appended after it.
		if (path.Count > 0) {
			nextPath[0] = targetChunk;
			nextPath[1] = targetBlock;
			Vector3 lastStep = path[path.Count - 1];
			
			newPath = true;
			
			path.Clear();
			
			path.Add(lastStep);
		} else {
			newPath = false;
		}
		
		
		// Goal equal to the current block counts as success without searching.
		if (targetChunk == currentChunk && targetBlock == currentBlock) { return true; }
		
		
		// Goal as an offset from the current chunk: horizontal chunk differences are multiplied by
		// chunk size, while the vertical difference counts one per chunk layer.
		Vector3 newBlock = targetBlock;
		newBlock.x += (targetChunk.x - currentChunk.x) * AManager<ChunkManager>.getInstance().chunkSize.x;
		newBlock.y += (targetChunk.y - currentChunk.y);
		newBlock.z += (targetChunk.z - currentChunk.z) * AManager<ChunkManager>.getInstance().chunkSize.z;
		
		
		// Start node at relative zero with no parent; tracing back stops at it.
		Node newNode = new Node();
		newNode.parent = null;
		openNodes.Add(newNode);
		
		int iterations = 0;
		// The open list is fully sorted by fValue every iteration and the best node expanded.
		while (openNodes.Count > 0) {
			openNodes.Sort(delegate(Node a, Node b) {
				return a.fValue.CompareTo(b.fValue);
			});
			
			newNode = openNodes[0];
			openNodes.RemoveAt(0);
			
			closedNodes.Add(newNode);
			
			// NodeList tints searched blocks; every exit path below clears them again.
			AManager<ChunkManager>.getInstance().NodeList(currentChunk, currentBlock + newNode.position, true);
			
			
			// Making New Directions
			for (int i = 0; i < 8; i++) {
				// Eight neighbours, the four straight and four diagonal moves, all at the same g
				// cost of 1.
				Node step = new Node();
				if (i == 0) { step.position = newNode.position + Vector3.forward; 			// 0
				} else if (i == 1) { step.position = newNode.position + Vector3.back; 			// 1
				} else if (i == 2) { step.position = newNode.position + Vector3.left; 			// 2
				} else if (i == 3) { step.position = newNode.position + Vector3.right; 		// 3
				} else if (i == 4) { step.position = newNode.position + Vector3.right + Vector3.forward; 	// 4
				} else if (i == 5) { step.position = newNode.position + Vector3.right + Vector3.back; 	// 5
				} else if (i == 6) { step.position = newNode.position + Vector3.left + Vector3.forward; 	// 6
				} else if (i == 7) { step.position = newNode.position + Vector3.left + Vector3.back; 	// 7
				}
				
				// Walkability codes: −1 blocked, 0 level, 1 one up, 2 one down, above 100 a climb
				// of code − 100 layers, below −100 a drop of −(code + 101) layers. For example,
				// −103 means two layers down.
				int walkable = 
					AManager<ChunkManager>.getInstance().WalkableBlock(currentChunk, currentBlock + newNode.position, 
										step.position - newNode.position, spider, !canSwim, false, (this.tag == "Skeleton"), ignoreColliders);
				
				
				if (walkable == -1) { continue; }
				
				
				if (walkable == 1) { step.position += Vector3.up; }
				
				else if (walkable == 2) { step.position += Vector3.down; }
				
				else if (walkable < -100) { step.position += Vector3.down * (-(walkable + 101)); }
				
				else if (walkable > 100) { step.position += Vector3.up * (walkable - 100); }
				
				
				
				step.gValue = newNode.gValue + 1;
				step.parent = newNode;
				
				
				Vector3 matchBlock = currentBlock + step.position;
				// h is straight-line distance to the goal plus 1.5 per layer of height difference,
				// cut to 70 % over road blocks, and f = 0.5 g + 2 h. The low weight on g makes the
				// search greedy. For example, a level step 3 blocks from the goal at depth 4 gets
				// f = 2 + 6 = 8.
				step.hValue += Vector3.Distance(newBlock, matchBlock);
				step.hValue += Mathf.Abs(newBlock.y - (currentBlock.y + step.position.y)) * 1.5f;
				
				if (AManager<ChunkManager>.getInstance().CheckForRoadBlock(currentChunk + Vector3.down, currentBlock, step.position)) {
					step.hValue *= 0.7f;
				}
				
				step.fValue = step.gValue * 0.5f + step.hValue * 2;
				
				
				// The goal is tested when a neighbour is generated, not when it is expanded, so
				// the search ends as soon as any step touches it.
				if (matchBlock == newBlock) {
					// Lets you see the Closed / Opened Nodes
					if (Input.GetKey(KeyCode.F5)) {
						// Holding F5 draws blue crosses for open nodes and red for closed ones,
						// scaled 0.2 per block, for 15 seconds.
						Debug.Log("Path Found!  " +  openNodes.Count + " Open Nodes.  " + closedNodes.Count + " Closed Nodes.");
						
						// Opened Nodes
						for (int j = 0; j < openNodes.Count; j ++) {
							Debug.DrawLine(transform.position + openNodes[j].position * 0.2f + new Vector3(-0.09f, UnityEngine.Random.Range(0f, 0.051f), -0.09f), 
											transform.position + openNodes[j].position * 0.2f + new Vector3(0.09f, 0, 0.09f), Color.blue, 15);
							Debug.DrawLine(transform.position + openNodes[j].position * 0.2f + new Vector3(-0.09f, UnityEngine.Random.Range(0f, 0.051f), 0.09f), 
											transform.position + openNodes[j].position * 0.2f + new Vector3(0.09f, 0, -0.09f), Color.blue, 15);
									
						}
						
						// Closed Nodes (Red);
						foreach (Node node in closedNodes) {
							Debug.DrawLine(transform.position + node.position * 0.2f + new Vector3(-0.09f, UnityEngine.Random.Range(0f, 0.051f), -0.09f), 
											transform.position + node.position * 0.2f + new Vector3(0.09f, 0, 0.09f), Color.red, 15);
							Debug.DrawLine(transform.position + node.position * 0.2f + new Vector3(-0.09f, UnityEngine.Random.Range(0f, 0.051f), 0.09f), 
											transform.position + node.position * 0.2f + new Vector3(0.09f, 0, -0.09f), Color.red, 15);
						}
					}
					
					
					// Tracing parent links from the goal appends child-minus-parent deltas, so the
					// first move ends up at the end of path where Walk reads it.
					Node backNode = step;
					while (backNode.parent != null) {
						Node oldNode = backNode;
						backNode = oldNode.parent;
						
						path.Add(oldNode.position - backNode.position);
					}
					
					if (path.Count > 0) {
						// Walk's first target is one step, scaled by voxelSize, from the current
						// transform.
						walkToPosition = transform.position + voxelSize * path[path.Count - 1];
					}
					
					
					// Removing Pathing Tints
					foreach (Node node in openNodes) {
						AManager<ChunkManager>.getInstance().NodeList(currentChunk, currentBlock + node.position, false);
					}
					
					foreach (Node node in closedNodes) {
						AManager<ChunkManager>.getInstance().NodeList(currentChunk, currentBlock + node.position, false);
					}
					
					return true;
				}
					
				// Every generated step is added, including ones already seen or closed; there is
				// no duplicate check.
				openNodes.Add(step);
				AManager<ChunkManager>.getInstance().NodeList(currentChunk, currentBlock + step.position, true);
				AManager<ChunkManager>.getInstance().NodeList(currentChunk, currentBlock + newNode.position, true);
			}
				
			
			iterations++;
			
			// The cap counts expansions, not nodes generated.
			if (iterations > 1000) {
				// Removing Pathing Tints
				foreach (Node node in openNodes) {
					AManager<ChunkManager>.getInstance().NodeList(currentChunk, currentBlock + node.position, false);
				}
				
				foreach (Node node in closedNodes) {
					AManager<ChunkManager>.getInstance().NodeList(currentChunk, currentBlock + node.position, false);
				}
				
				if (Input.GetKey(KeyCode.F5)) {
					Debug.Log(openNodes.Count + " Open Nodes.  " + closedNodes.Count + " Closed Nodes.");
					
					// Opened Nodes
					for (int j = 0; j < openNodes.Count; j ++) {
						Debug.DrawLine(transform.position + openNodes[j].position * 0.2f + new Vector3(-0.09f, UnityEngine.Random.Range(0f, 0.051f), -0.09f), 
										transform.position + openNodes[j].position * 0.2f + new Vector3(0.09f, 0, 0.09f), Color.blue, 15);
						Debug.DrawLine(transform.position + openNodes[j].position * 0.2f + new Vector3(-0.09f, UnityEngine.Random.Range(0f, 0.051f), 0.09f), 
										transform.position + openNodes[j].position * 0.2f + new Vector3(0.09f, 0, -0.09f), Color.blue, 15);
								
					}
					
					// Closed Nodes (Red);
					foreach (Node node in closedNodes) {
						Debug.DrawLine(transform.position + node.position * 0.2f + new Vector3(-0.09f, UnityEngine.Random.Range(0f, 0.051f), -0.09f), 
										transform.position + node.position * 0.2f + new Vector3(0.09f, 0, 0.09f), Color.red, 15);
						Debug.DrawLine(transform.position + node.position * 0.2f + new Vector3(-0.09f, UnityEngine.Random.Range(0f, 0.051f), 0.09f), 
										transform.position + node.position * 0.2f + new Vector3(0.09f, 0, -0.09f), Color.red, 15);
					}
				}
				
				
				// Drag Enemy towards target.  Create Pseudo Path.
				if (!usePartial) { Debug.Log("here " + spider); return false; }
				
				// A partial route is traced from the open node with the lowest f, the one judged
				// closest, so the unit is dragged toward the goal.
				openNodes.Sort(delegate(Node a, Node b) {
					return a.fValue.CompareTo(b.fValue);
				});
				
				Node backNode = openNodes[0];
				while (backNode.parent != null) {
					Node oldNode = backNode;
					backNode = oldNode.parent;
					
					path.Add(oldNode.position - backNode.position);
				}
				
				if (path.Count > 0) {
					walkToPosition = transform.position + voxelSize * path[path.Count - 1];
				}
				
				return true;
			}
		}
		
		
		// Removing Pathing Tints
		foreach (Node node in openNodes) {
			// Open list exhausted: tints are cleared and the search fails.
			AManager<ChunkManager>.getInstance().NodeList(currentChunk, currentBlock + node.position, false);
		}
		
		foreach (Node node in closedNodes) {
			AManager<ChunkManager>.getInstance().NodeList(currentChunk, currentBlock + node.position, false);
		}
		
		Debug.Log("here");
		return false;
	}
		
	
	/// <summary>
	/// Applies a hit: crit, mounted scaling, retaliation targeting, blood, ±5 % variance, a damage
	/// popup, health evaluation and kill credit.
	/// </summary>
	public void TakeDamage(Transform damager, float damage, float critChance) {
		// Crit Chance
		bool critChanced = UnityEngine.Random.value < critChance;
		// A crit roll below critChance multiplies damage by 1.5; for example, 20 becomes 30.
		if (critChanced) { damage *= 1.5f; }
		
		
		// Damage Penalty when mounted.
		if (damager != null && mounted) {
			Weapon damagerWeapon = null;
			if (damagerWeapon != null && damagerWeapon.weaponType == EWeaponType.POLEARM) {
				damage = (int)(damage * 1.25f);
			} else {
				damage = (int)(damage * 0.75f);
			}
		}
		
		
		// Create Blood Particles
		if (this.target == null) { this.target = damager; }
		// An untargeted unit turns on whoever hit it.
		Instantiate(bloodParticles, this.transform.position + new Vector3(0, 0.15f, 0), this.transform.rotation);
		
		// Final damage is 95–105 % of the adjusted value, for example 19–21 for 20. The popup
		// shows it truncated to an int.
		float randomVariance = UnityEngine.Random.Range(damage * 0.95f, damage * 1.05f);
		health -= randomVariance;
		incomingDamage = new DamageTaken((int)randomVariance, critChanced);
		EvaluateHealth(false);
		
		// Only player-entity killers gain the 100 experience and the kill message, and only when
		// health ends strictly below zero.
		if (health < 0 && damager != null && (damager.GetComponent<APlayableEntity>() != null)) {
			damager.GetComponent<APlayableEntity>().getProfession().AddExperience(100);
			AManager<GUIManager>.getInstance().AddTextLine(unitName + " is slain by " + damager.GetComponent<APlayableEntity>().unitName + ".", this.transform, false);
		}
	}
	
	
	/// <summary>
	/// Maps the health ratio to the text shown in the GUI, and calls Die at zero or below. For
	/// example, 45 of 100 gives 0.45, which is "severely wounded".
	/// </summary>
	public void EvaluateHealth(bool load) {
		float healthRatio = health/maxHealth;
		if (health <= 0){
			healthString = "dead";
			Die(load);
		}
		
		else if (healthRatio > 0.8f) {
			healthString = "in good health";
		} 
		else if (healthRatio >= 0.5f) {
			healthString = "injured";
		} 
		else if (healthRatio >= 0.2f) {
			healthString = "severely wounded";
		} 
		else { healthString = "near death"; }
	}
	
	
	/// <summary>
	/// Zero health counts as dead.
	/// </summary>
	public bool isAlive() {
		if (health > 0) { return true; }
		return false;
	}
	
	
	
	
	/// <summary>
	/// Checks that the next step is still walkable. A blocked step clears the path and makes the
	/// unit wait, so the behavior picks a new plan.
	/// </summary>
	public void CheckNextBlockInPath() {
		// Nothing is checked when there is no path or when the next step is a drop of more than
		// one layer; the unit is only snapped to its block.
		if (path.Count == 0 || path[path.Count - 1].y < -1) {
			SquareUp(true);
			return;
		}
		
		// Same collider exclusions as FindPath, so the check agrees with the search.
		List<Collider> ignoreColliders = new List<Collider>();
		ignoreColliders.Add(this.collider);
		if (this.tag == "Spider") {
			foreach (Transform ally in allies) {
				ignoreColliders.Add(ally.collider);
			}
		}
		
		int nextBlock = AManager<ChunkManager>.getInstance().WalkableBlock((Vector3)coordinate.chunk, (Vector3)coordinate.block, 
				path[path.Count - 1], (this.tag == "Spider"), !canSwim, false, (this.tag == "Skeleton"), ignoreColliders);
		
		
		
		if (nextBlock == -1) { path.Clear(); SquareUp(true); Wait(UnityEngine.Random.Range(0.5f, 1.5f)); return; }
	}
	
	
	
	/// <summary>
	/// Moves the transform along the next path step at walkSpeed. When the transform passes
	/// walkToPosition on the step's axis, the step is removed and the next one begins. An empty
	/// path means arrival.
	/// </summary>
	public void Walk() {
		this.animation.CrossFade("walk", 0.1f);
		
		// Check if Arrived
		if (path.Count == 0) { 
			// Arrival snaps to the block and returns to idle with the land or water idle
			// animation.
			SquareUp(true);
			
			action = "idle";
			if (AManager<ChunkManager>.getInstance().GetBlock(coordinate + Vector3i.down).properties is BlockWater) { 
				this.animation.CrossFade("wateridle", 0.1f); 
			} else { 
				this.animation.CrossFade("idle", 0.3f); 
			}
			return;
		}
		
		float currentWalkSpeed = walkSpeed;
		// Water slows everything but skeletons to 40 % and uses the swim animation.
		if (AManager<ChunkManager>.getInstance().GetBlock(coordinate + Vector3i.down).properties is BlockWater && this.tag != "Skeleton") { 
			this.animation.CrossFade("watermove", 0.01f); currentWalkSpeed *= 0.4f; 
		}
		
		bool moved = false;
		// Turns toward the step's direction, with height ignored.
		LookAtIgnoreHeight(this.transform.position + path[path.Count - 1]);
		
		// Moving UP / DOWN
		if (path[path.Count - 1].y > 0) {
			// A climb of more than one layer that also moves sideways is split: the last entry
			// keeps only the rise and a flat step is inserted before it. Because path is used from
			// the end, the unit climbs first and then moves over. It is nudged 0.1 forward toward
			// the wall first.
			if (path[path.Count - 1].y > 1) {
				// Move forward, and add a new current position in movement path
				if (path[path.Count - 1].x != 0 || path[path.Count - 1].z != 0) {
					
					Vector3 move = path[path.Count - 1]; // Gets the current position move.
					
					path.Insert(path.Count - 1, new Vector3(move.x, 0, move.z)); // Inserts a placeholder at move.
					
					move = new Vector3(0, path[path.Count - 1].y, 0); // Resets the last position to just the Y Value.
					path[path.Count - 1] = move;
					
					walkToPosition = this.transform.position + voxelSize * path[path.Count - 1];
					
					this.transform.Translate(Vector3.forward * 0.1f); // Move forwards 1/2 your way to the block in front of you.
				}
				
				
				this.transform.Translate(Vector3.forward * Time.deltaTime * currentWalkSpeed * 0.6f);
				// Pitched −90° so forward translation goes straight up while climbing. When it
				// passes the target height it snaps to it and the step is removed.
				this.transform.eulerAngles = new Vector3(-90, this.transform.eulerAngles.y, this.transform.eulerAngles.z);
				if (this.transform.position.y > walkToPosition.y) { 
					this.transform.Translate(Vector3.up * 0.1f); // Move Up a tiny bit, just to look better.
					this.transform.position = new Vector3(this.transform.position.x, walkToPosition.y, this.transform.position.z);
					path.RemoveAt(path.Count - 1);
					
					GetPosition(); walkToPosition = this.transform.position + voxelSize * path[path.Count - 1];
				}
			} else {
				// A single-layer rise just lifts the unit and clamps at the target height.
				this.transform.Translate(Vector3.up * Time.deltaTime * currentWalkSpeed);
				if (this.transform.position.y > walkToPosition.y) { this.transform.position = new Vector3(this.transform.position.x, walkToPosition.y, this.transform.position.z); }
			}
		} 
		else if (path[path.Count - 1].y < 0) {
			// A drop of more than one layer that moves sideways is split the other way: the flat
			// part is appended last, so the unit steps off first and then falls.
			if (path[path.Count - 1].y < -1) {
				// Move forward, and add a new current position in movement path
				if (path[path.Count - 1].x != 0 || path[path.Count - 1].z != 0) {
					
					Vector3 move = path[path.Count - 1]; // Gets the current position move.
					
					// Separates the over-drop so it can be dropped later.
					path[path.Count - 1] = new Vector3(0, path[path.Count - 1].y, 0); // Resets the last position to just the Y Value.
					path.Add(new Vector3(move.x, 0, move.z)); // Adds new movement at the end of the path list.
					
					walkToPosition = this.transform.position + voxelSize * path[path.Count - 1];
				}
				
				
				this.transform.Translate(Vector3.forward * Time.deltaTime * currentWalkSpeed * 0.6f);
				// Pitched 90° so forward translation goes down, clamped and removed on arrival
				// like the climb.
				this.transform.eulerAngles = new Vector3(90, this.transform.eulerAngles.y, this.transform.eulerAngles.z);
				if (this.transform.position.y < walkToPosition.y) {
					this.transform.position = new Vector3(this.transform.position.x, walkToPosition.y, this.transform.position.z);
					path.RemoveAt(path.Count - 1);
					
					GetPosition(); walkToPosition = this.transform.position + voxelSize * path[path.Count - 1];
				}
			} else {
				this.transform.Translate(Vector3.down * Time.deltaTime * currentWalkSpeed);
				if (this.transform.position.y < walkToPosition.y) { this.transform.position = new Vector3(this.transform.position.x, walkToPosition.y, this.transform.position.z); }
			}
		}
		
		
		// Moving straight
		if (path[path.Count - 1].x != 0 && path[path.Count - 1].z != 0) { this.transform.Translate(Vector3.forward * Time.deltaTime * currentWalkSpeed * 0.9f); }
		else if (path[path.Count - 1].x != 0 || path[path.Count - 1].z != 0) { this.transform.Translate(Vector3.forward * Time.deltaTime * currentWalkSpeed); }
		
		// Stopping an axis movement.
		if (path[path.Count - 1].x > 0) { if (this.transform.position.x > walkToPosition.x) { 
			// Diagonal steps are finished by the x test, since x is checked before z. The crossed
			// axis is snapped exactly to walkToPosition to avoid drift, and the next target is
			// computed from there.
			path.RemoveAt(path.Count - 1);
			if (path.Count == 0) { 
				this.transform.position = new Vector3(walkToPosition.x, this.transform.position.y, this.transform.position.z); 
				
				// Update position
				GetPosition();
				return;
			}
			
			GetPosition();
			this.transform.position = new Vector3(walkToPosition.x, this.transform.position.y, this.transform.position.z); 
			walkToPosition = this.transform.position + voxelSize * path[path.Count - 1];
			moved = true;
		
		} }
		else if (path[path.Count - 1].x < 0) { if (this.transform.position.x < walkToPosition.x) { 
			path.RemoveAt(path.Count - 1);
			if (path.Count == 0) { 
				this.transform.position = new Vector3(walkToPosition.x, this.transform.position.y, this.transform.position.z); 
				
				// Update position
				GetPosition();
				return;
			}
		
			GetPosition();
			this.transform.position = new Vector3(walkToPosition.x, this.transform.position.y, this.transform.position.z);
			walkToPosition = this.transform.position + voxelSize * path[path.Count - 1];
			moved = true;
		} }
		else if (path[path.Count - 1].z > 0) { if (this.transform.position.z > walkToPosition.z) { 
			path.RemoveAt(path.Count - 1);
			if (path.Count == 0) { 
				this.transform.position = new Vector3(this.transform.position.x, this.transform.position.y, walkToPosition.z); 
				
				// Update position
				GetPosition();
				return;
			}
		
			GetPosition();
			this.transform.position = new Vector3(this.transform.position.x, this.transform.position.y, walkToPosition.z);
			walkToPosition = this.transform.position + voxelSize * path[path.Count - 1];
			moved = true;
		} }
		else if (path[path.Count - 1].z < 0) { if (this.transform.position.z < walkToPosition.z) { 
			path.RemoveAt(path.Count - 1);
			if (path.Count == 0) { 
				this.transform.position = new Vector3(this.transform.position.x, this.transform.position.y, walkToPosition.z); 
				
				// Update position
				GetPosition();
				return;
			}
		
			GetPosition();
			this.transform.position = new Vector3(this.transform.position.x, this.transform.position.y, walkToPosition.z);
			walkToPosition = this.transform.position + voxelSize * path[path.Count - 1];
			moved = true;
		} }
		
		// After finishing a step the next one is validated, the unit rescans with line of sight,
		// and a goblin first touching a road marks foundRoad and drops its path, so the next frame
		// ends the walk.
		if (moved) {
			// When the next step is a pure multi-layer drop, the unit backs off 0.1 and skips the
			// checks; the drop is handled on following frames.
			if (path[path.Count - 1].y < -1) { 
				if (path[path.Count - 1].x == 0) {
					if (path[path.Count - 1].z == 0) {
						this.transform.Translate(Vector3.back * 0.1f);
						return;
					}
				}
			}
			
			CheckNextBlockInPath();
			CheckForEnemyInRange(true, (tag == "Wolf" || this.tag == "Goblin"), false, false);
			
			// Check if this unit is pathing to a hall, and is on a road block.
			if (this.tag == "Goblin" && !foundRoad && 
				AManager<ChunkManager>.getInstance().CheckForRoadBlock((Vector3)coordinate.chunk, (Vector3)coordinate.block, Vector3.down)) {				
				foundRoad = true;
				path.Clear();
			}
		}
	}
	
	
	/// <summary>
	/// Starts a full path to a random hall location. A failure sets cantPathToHall so it is not
	/// retried until the unit next does something other than idle or wait.
	/// </summary>
	public bool PathToHall() {
		if (cantPathToHall) { return false; }
	
		// Checking if this unit is standing on a hall block.
		if (AManager<ChunkManager>.getInstance().chunkArray[coordinate.chunk.x, coordinate.chunk.y-1, coordinate.chunk.z].blocks[coordinate.block.x, coordinate.block.y, coordinate.block.z].isHall) {
			// Already on a hall block, judged from the block one chunk layer below, means there is
			// nothing to do.
			return false;
		}
	
		if (AManager<DesignManager>.getInstance().hallZone == null) { return false; }
		
		// Only the first location from the enumerator is used.
		IEnumerator<Coordinate> iterator = AManager<DesignManager>.getInstance().hallZone.GetComponent<HallDesignation>().RandomLocations().GetEnumerator();
		iterator.MoveNext();
		
		if (FindPath((Vector3)iterator.Current.chunk, (Vector3)iterator.Current.block, false, false)) {
			action = "walking";
			CheckNextBlockInPath();
			return true;
		}
		
		cantPathToHall = true;
		return false;
	}
	
	
	
	/// <summary>
	/// Eats the current target until the feast clip has run more than five lengths, then removes
	/// the body, player unit or animal, and rests 1–5 s.
	/// </summary>
	public void Feast() {
		action = "feasting";
		
		if (target == null) { Wait(UnityEngine.Random.Range(0.2f, 1f)); return; }
		this.animation.CrossFade("feast", 0.1f);
			
		if (this.animation["feast"].normalizedTime > 5) {
			if (target.tag == "ControllableUnit" || target.tag == "Merchant") { 
				AManager<UnitManager>.getInstance().RemovePlayerUnit(target.GetComponent<APlayableEntity>()); 
			}
			else { 
				AManager<UnitManager>.getInstance().RemoveAnimal(target);
			}
			
			target = null;
			Wait(UnityEngine.Random.Range(1f, 5f));
		}
	}
	
	
	
	/// <summary>
	/// Called on a corpse by the player unit gathering it. The unit gets loot by tag, gains 20
	/// experience, and the corpse is removed.
	/// </summary>
	public void Forage(Transform unit) {
		// Wolf fur is 2–5, so fur is always given; fat is 0–2 and hide 1–2.
		if (this.tag == "Wolf") {
			int fur = UnityEngine.Random.Range(2, 6);
			int fat = UnityEngine.Random.Range(0, 3);
			int hide = UnityEngine.Random.Range(1, 3);
			
			if (fur > 0) {
				unit.GetComponent<APlayableEntity>().inventory.Add(8, fur); 
				AManager<GUIManager>.getInstance().AddTextLine(unit.GetComponent<APlayableEntity>().unitName + " gathers " + fur + " Animal Hair.", unit, false);
			}
			if (fat > 0) {
				unit.GetComponent<APlayableEntity>().inventory.Add(28, fat);
				AManager<GUIManager>.getInstance().AddTextLine(unit.GetComponent<APlayableEntity>().unitName + " gathers " + fat + " Animal Fat.", unit, false);
			}
			if (hide > 0) {
				unit.GetComponent<APlayableEntity>().inventory.Add(31, hide);
				AManager<GUIManager>.getInstance().AddTextLine(unit.GetComponent<APlayableEntity>().unitName + " gathers " + hide + " Animal Hide.", unit, false);
			}
		}
		else if (this.tag == "Spider") {
			int silk = UnityEngine.Random.Range(0, 4);
			if (silk > 0) {
				unit.GetComponent<APlayableEntity>().inventory.Add(43, silk);
				AManager<GUIManager>.getInstance().AddTextLine(unit.GetComponent<APlayableEntity>().unitName + " gathers " + silk + " Spider Silk.", unit, false);
			}
		}
		else if (this.tag == "Goblin" && arrowObj != null) {
			// Only ranged goblins yield anything, 2–8 of item 87.
			int stone = UnityEngine.Random.Range(2, 9);
			unit.GetComponent<APlayableEntity>().inventory.Add(87, stone);
			AManager<GUIManager>.getInstance().AddTextLine(unit.GetComponent<APlayableEntity>().unitName + " gathers " + stone + " Stone Tipped Arrows.", unit, false);
		}
		
		
		unit.GetComponent<APlayableEntity>().getProfession().AddExperience(20);
		RemoveCorpse();
	}
	
	
	
	
	
	/// <summary>
	/// Turns on the vertical axis only, so the unit never tilts toward targets above or below it.
	/// </summary>
	public void LookAtIgnoreHeight(Vector3 lookAtPos) {
		lookAtPos.y = this.transform.position.y;
		this.transform.LookAt(lookAtPos);
	}
	
	
	public void SquareUp(bool getNewPosition) {
		if (getNewPosition) { GetPosition(); }
		// The 0.1 offset below the block's world position is the resting height used throughout.
		this.transform.position = AManager<ChunkManager>.getInstance().GetWorldPosition((Vector3)coordinate.chunk, (Vector3)coordinate.block) + new Vector3(0, -0.1f, 0);
	}
	

	
	/// <summary>
	/// Takes a short step of minDist to maxDist units straight toward the hall zone. Returns false
	/// within 5 units of it, when the hall is unset or known unreachable, or when that step cannot
	/// be fully pathed. For example, with the hall 10 units east and range 0.5–1.5 the goal is
	/// 0.5–1.5 units east.
	/// </summary>
	public bool SeekHallDirection(float minDist, float maxDist) {
		if (cantPathToHall) { return false; }

		if (AManager<DesignManager>.getInstance().hallZone == null) { return false; }
		
		Vector3 hallPosition = AManager<DesignManager>.getInstance().hallZone.position;
		
		if (Vector3.Distance(this.transform.position, hallPosition) < 5) { return false; }
		Vector3 direction = (hallPosition - this.transform.position).normalized;
		direction = this.transform.position + direction * UnityEngine.Random.Range(minDist, maxDist);
		
		Vector3[] targetBlock = AManager<ChunkManager>.getInstance().Pick(new Vector3(direction.x, topHeight, direction.z), Vector3.down, false);
		if (PathToClosestNeighbor(targetBlock[0], targetBlock[1], false)) {
			action = "walking";
			return true;
		}
		
		return false;
	}
	
	
	/// <summary>
	/// Only colliders tagged Arrow matter. A projectile whose weapon index is 104 has special
	/// effects; all others deal damage.
	/// </summary>
	public void OnTriggerEnter(Collider collider) {
	
		// Project is Arrow
		if (collider.tag != "Arrow") { return; }
		
		if (collider.transform.GetComponent<Arrow>().arrowWeapon.index == 104) {
			// Goblins are pinned: turned around, placed 0.15 below the projectile and parented to
			// it, so they travel with it. FixedUpdate then only plays the pin animation.
			if (this.tag == "Goblin") {
				Instantiate(bloodParticles, this.transform.position + new Vector3(0, 0.1f, 0), this.transform.rotation);
				action = "pinned";
				
				// Reverse its direction and apply starting position.
				Vector3 reverse = this.transform.eulerAngles;
				reverse.y += 180;
				this.transform.eulerAngles = reverse;
				
				this.transform.position = collider.transform.position;
				this.transform.position = new Vector3(this.transform.position.x, this.transform.position.y - 0.15f, this.transform.position.z);
				this.transform.parent = collider.transform; // Cache point to the collider spear.
			}
			else if (this.tag == "Spider" && leader) {
				// A leader spider takes the projectile in its body and loses 100–149 health
				// (integer range).
				Instantiate(bloodParticles, this.transform.position + new Vector3(0, 0.1f, 0), this.transform.rotation);
				
				collider.transform.parent = mainBone.transform;
				collider.transform.GetComponent<Arrow>().Stick();
				
				health -= UnityEngine.Random.Range(100, 150);
				EvaluateHealth(false);
			}
			else {
				// Any other enemy is destroyed outright.
				Instantiate(bloodExplosion, this.transform.position + new Vector3(0, 0.1f, 0), this.transform.rotation);
				AManager<UnitManager>.getInstance().RemoveEnemy(this.transform);
			}
			
			return;
		}
	
		
		float damageModifier = 1.0f;
		
		// Ignored once the unit is dead.
		if (collider.transform.tag == "Arrow" && action != "dead") {
			// Create Dodge for Skeletons
			if (this.tag == "Skeleton" || this.tag == "Necromancer") {
				damageModifier = 0.6f;
				// Skeletons and necromancers dodge one arrow in three and take 60 % from the rest.
				if (UnityEngine.Random.Range(0, 3) == 1) { return; }
			}
		
			collider.transform.parent = mainBone.transform;
			collider.transform.GetComponent<Arrow>().Stick();
			
			Arrow arrow = collider.transform.GetComponent<Arrow>();
			// Total is base + arrow weapon bonus + bow bonus, scaled. For example, 10 + 2 + 3 = 15
			// becomes 9 for a skeleton. The crit chance comes from the bow, and the shooter,
			// possibly an Enemy, is passed as the damager.
			TakeDamage(arrow.shooter, (arrow.baseDamage + arrow.arrowWeapon.damageAdd + arrow.bowWeapon.damageAdd) * damageModifier, arrow.bowWeapon.criticalChance);
		}
	}
	
	
	
	/// <summary>
	/// Turns the unit into a corpse. A mounted goblin is first replaced by a separate goblin and
	/// wolf, a door being smashed is cleared, and a necromancer is removed after a delay.
	/// </summary>
	public void Die(bool load) {
		if (this.tag == "Goblin" && mounted) {
			// Even odds decide whether the wolf or the goblin dies: the loser is spawned at −30
			// health and killed at once, the other survives. Both are spotted and start with empty
			// inventories.
			if (UnityEngine.Random.Range(0, 2) == 1) {
				Transform newWolf = AManager<UnitManager>.getInstance().AddEnemy("wolf", this.transform.position, true, 1);
				newWolf.rotation = this.transform.rotation;
				newWolf.GetComponent<Enemy>().health = -30;
				newWolf.GetComponent<Enemy>().spotted = true;
				newWolf.GetComponent<Enemy>().inventory = new Timber_and_Stone.Inventory();
				newWolf.GetComponent<Enemy>().Die(false);
				
				
				Transform newGoblin = AManager<UnitManager>.getInstance().AddEnemy("goblin", this.transform.position, true, 1);
				newGoblin.rotation = this.transform.rotation;
				newGoblin.GetComponent<Enemy>().spotted = true;
				newGoblin.GetComponent<Enemy>().inventory = new Timber_and_Stone.Inventory();
			} else {
				Transform newGoblin = AManager<UnitManager>.getInstance().AddEnemy("goblin", this.transform.position, true, 1);
				newGoblin.rotation = this.transform.rotation;
				newGoblin.GetComponent<Enemy>().health = -30;
				newGoblin.GetComponent<Enemy>().spotted = true;
				newGoblin.GetComponent<Enemy>().inventory = new Timber_and_Stone.Inventory();
				newGoblin.GetComponent<Enemy>().Die(false);
				
				Transform newWolf = AManager<UnitManager>.getInstance().AddEnemy("wolf", this.transform.position, true, 1);
				newWolf.rotation = this.transform.rotation;
				newWolf.GetComponent<Enemy>().spotted = true;
				newWolf.GetComponent<Enemy>().inventory = new Timber_and_Stone.Inventory();
			}
		
			AManager<UnitManager>.getInstance().RemoveEnemy(this.transform);
		}
		
		
		// A unit killed while kicking a door clears both door blocks to air.
		if (smashDoor) {
			BuildStructure door = target.GetComponent<BuildStructure>();
			Coordinate doorFloor = Coordinate.FromChunkBlock(door.startingChunk, door.startingBlock);
			AManager<ChunkManager>.getInstance().SetBlock(doorFloor + Vector3i.up, BlockProperties.BlockAir);
			AManager<ChunkManager>.getInstance().SetBlock(doorFloor, BlockProperties.BlockAir);
			
			deathCounter = 150;
		}
		
		SquareUp(true);
		// Corpses move to layer 11.
		gameObject.layer = 11;
		
		if (this.tag == "Necromancer") {
			Transform particles = Instantiate(raiseDeadParticles, this.transform.position , Quaternion.identity) as Transform;
			particles.Rotate(new Vector3(270, 0, 0));
			
			SquareUp(true);
			
			// The necromancer's own block is cleared to air and the unit is removed 1.9 s later,
			// so it leaves no corpse to gather.
			AManager<ChunkManager>.getInstance().SetBlock(coordinate, (BlockProperties.BlockAir));
			
			StartCoroutine(KillNecro(1.9f));
		}
	
		smashDoor = false;
		// From here FixedUpdate skips the unit and GUIwindow offers the corpse actions.
		action = "dead";
		healthString = "Dead";
		if (AManager<ChunkManager>.getInstance().GetBlock(coordinate + Vector3i.down).properties is BlockWater) { 
			this.animation.CrossFade("waterdie", 0.1f);
		} else {
			this.animation.CrossFade("die", 0.1f);
		}
	}
	
	
	
	private IEnumerator KillNecro(float delay) {
		yield return new WaitForSeconds(delay);
		AManager<UnitManager>.getInstance().RemoveEnemy(this.transform);
	}
	
	
	/// <summary>
	/// Sets the waiting state and overwrites any countdown in progress. FixedUpdate lowers it and
	/// returns to idle.
	/// </summary>
	public void Wait(float timeInSeconds) {
		// A skeleton whose idle clip has not started takes the walk clip's time, so the blend does
		// not restart the pose.
		if (this.tag == "Skeleton" && this.animation["idle"].normalizedTime == 0) this.animation["idle"].normalizedTime = this.animation["walk"].normalizedTime;
		action = "waiting";
		waiting = timeInSeconds; 
	}
	
	/// <summary>
	/// Like Wait but under the sleeping action, with the sleep clip for wolves and goblins and idle
	/// otherwise.
	/// </summary>
	public void Sleep(float timeInSeconds) {
		action = "sleeping";
		if (this.tag == "Wolf" || this.tag == "Goblin") {
			this.animation.CrossFade("sleep", 0.1f);
		} else {
			this.animation.CrossFade("idle", 0.1f);
		}
		
		waiting = timeInSeconds; 
	}
	
	
	/// <summary>
	/// Slash-separated text: tag, x, y, z, y rotation, health, index and leader, each followed by a
	/// slash. Negative health is clamped to 0 on the unit itself before writing.
	/// </summary>
	public string GetSaveData() {
		if (health < 0) { health = 0; }
		
		string data = string.Empty + this.tag;
		
		data += "/" + this.transform.position.x + "/" + this.transform.position.y + "/" + this.transform.position.z;
		data += "/" + this.transform.localRotation.eulerAngles.y + "/";
		data += health + "/" + index + "/";
		data += leader + "/";
		
		return data;
	}
	
	
	/// <summary>
	/// True when the given block is a horizontal neighbour of the unit's current block (not
	/// diagonal) within one chunk layer. Across chunk borders, only matching edge blocks count: for
	/// example, the unit at block x = chunkSize.x − 1 and the check block at x = 0 with equal z.
	/// </summary>
	public bool CheckStandingOnNeighbor(Vector3 checkChunk, Vector3 checkBlock) {
		Vector2i chunkSize = AManager<ChunkManager>.getInstance().chunkSize;
		GetPosition();
		if (Mathf.Abs(coordinate.chunk.y - checkChunk.y) > 1) { return false; }
		
		
		if (checkChunk.x != coordinate.chunk.x || coordinate.chunk.z != checkChunk.z) {
			if (checkBlock.x == 0 && coordinate.block.x == chunkSize.x - 1 && coordinate.block.z == checkBlock.z) { return true; }
			if (checkBlock.z == 0 && coordinate.block.z == chunkSize.z - 1 && coordinate.block.x == checkBlock.x) { return true; }
			if (checkBlock.x == chunkSize.x - 1 && coordinate.block.x == 0 && coordinate.block.z == checkBlock.z) { return true; }
			if (checkBlock.z == chunkSize.z - 1 && coordinate.block.z == 0 && coordinate.block.x == checkBlock.x) { return true; }
			return false;
		}
		
		
		// Within one chunk, the x,z difference must be a unit step. For example, from block (3, 5)
		// the block (4, 5) counts and (4, 6) does not.
		Vector3 direction = new Vector3(checkBlock.x, 0, checkBlock.z) - new Vector3(coordinate.block.x, 0, coordinate.block.z);
		if (direction == Vector3.left || direction == Vector3.right || direction == Vector3.forward || direction == Vector3.back) { return true; }
		
		
		return false;
	}
	
	
	/// <summary>
	/// Draws the damage popup above the unit while its counter is positive.
	/// </summary>
	public void OnGUI() {
		if (incomingDamage != null && incomingDamage.counter > 0) {
			AManager<GUIManager>.getInstance().DrawBattleDamage(incomingDamage, this.transform, true);
		}
	}
	
	
	/// <summary>
	/// Window drawn beside the unit's screen position. A dead unit offers disposal or gathering; a
	/// spotted living one shows its health text and a charge toggle. Each button also clears the
	/// player's selection.
	/// </summary>
	public void GUIwindow() {
		GUIManager GUI = AManager<GUIManager>.getInstance();
		UnityEngine.GUI.skin = GUI.skin;
		// Viewport y grows upward while GUI rectangles grow downward, so the window's y is
		// Screen.height minus the scaled value.
		Vector3 screenPosition = Camera.main.WorldToViewportPoint(this.transform.position);
		
		if (action == "dead") {
			// Marking mouseInGUI lets other input code ignore clicks that land on the window.
			Rect windowRect = new Rect(Screen.width * screenPosition.x + 20, Screen.height - Screen.height * screenPosition.y, 280, 106);
			if (windowRect.Contains(Event.current.mousePosition)) { AManager<GUIManager>.getInstance().mouseInGUI = true; }
			
			GUI.DrawWindow(windowRect, unitName, false);
			
			if (GUI.DrawButton(new Rect(windowRect.xMin + 8, windowRect.yMin + 32, windowRect.width - (16), 28), "Dispose of Corpse")) { 
				RemoveCorpse();
				AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().selectedObject = null;
			}
			if (GUI.DrawButton(new Rect(windowRect.xMin + 8, windowRect.yMin + 32 + 32, windowRect.width - (16), 28), "Gather Resources")) { 
				AManager<UnitManager>.getInstance().AddGatherableEnemy(this.transform);
				AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().selectedObject = null;
			}
		}
		else if (spotted) {
			Rect windowRect = new Rect(Screen.width * screenPosition.x + 20, Screen.height - Screen.height * screenPosition.y, 280, 108);
			if (windowRect.Contains(Event.current.mousePosition)) { AManager<GUIManager>.getInstance().mouseInGUI = true; }
			
			GUI.DrawWindow(windowRect, unitName, false);
			
			GUI.DrawTextCenteredBlack(new Rect(windowRect.xMin + 8, windowRect.yMin + 28, windowRect.width - (16), 48), unitName + " appears to be " + healthString + ".");
			// The button toggles whether this unit is in UnitManager's priority list.
			if (AManager<UnitManager>.getInstance().priorityEnemies.Contains(this.transform)) {
				if (GUI.DrawButton(new Rect(windowRect.xMin + 20, windowRect.yMax - 34, windowRect.width - (40), 28), "Cancel Charge")) { 
					AManager<UnitManager>.getInstance().RemovePriorityEnemy(this.transform);
					AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().selectedObject = null;
				}
			}
			else { 
				if (GUI.DrawButton(new Rect(windowRect.xMin + 20, windowRect.yMax - 34, windowRect.width - (40), 28), "Charge this Enemy!")) { 
					AManager<UnitManager>.getInstance().AddPriorityEnemy(this.transform);
					AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().selectedObject = null;
				}
			}
		}
	}
	
	
	/// <summary>
	/// Binary layout: ushort 0, type name, tag, index, ushort 2 as the data version, position x, y,
	/// z, y rotation, health, one flag byte (bit 0 = leader), then the inventory. Load reads the
	/// same order, so any change here must be mirrored there.
	/// </summary>
	public void Save(System.IO.Stream stream) {    
		if (health < 0) { health = 0; }
		
		SaveHelper.WriteBytes(stream, SaveHelper.GetBytes((ushort)0));		// Version

		
		SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(GetType().ToString()));	// Type
		SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(tag));		// Name
		SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(index));					// Number
	
		// Version 1
		SaveHelper.WriteBytes(stream, SaveHelper.GetBytes((ushort)2));		// Version
		
		// Version-2 data starts here; LoadVersion2 expects these fields in exactly this order.
		SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(transform.position.x));		// Position
		SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(transform.position.y));
		SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(transform.position.z));
		
		SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(transform.localRotation.eulerAngles.y));	// Rotation
	
		SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(health));		// Health
		
		// Version 2
		byte flags = 0;
		if(leader) flags |= 0x01;
		
		stream.WriteByte(flags);
		
		
		// Version 2.9
		if (inventory == null) { inventory = new Timber_and_Stone.Inventory(); }
		// A missing inventory is saved as a new empty one, so LoadVersion2 always finds inventory
		// data.
		inventory.Save(stream);
	}
	
	
	
	/// <summary>
	/// The header values are read only to move past them. A data version other than 1 or 2 reads
	/// nothing further.
	/// </summary>
	public void Load(System.IO.Stream stream) {    
		SaveHelper.GetUInt16(stream);                                           // Version
		
		SaveHelper.GetString(stream);                                           // Type
		SaveHelper.GetString(stream);                                           // Name
		SaveHelper.GetUInt32(stream);                                           // Number
		
		ushort dataVersion = SaveHelper.GetUInt16(stream);
		switch (dataVersion) {
		case 1: LoadVersion1(stream); break;
		case 2: LoadVersion2(stream); break;
		}
	}
	
	/// <summary>
	/// Version 1 data has no inventory block; only position, rotation, health and flags are read.
	/// </summary>
	private void LoadVersion1(System.IO.Stream stream) {
		float positionX = SaveHelper.GetSingle (stream);                        // PositionX
		float positionY = SaveHelper.GetSingle (stream);                        // PositionY
		float positionZ = SaveHelper.GetSingle (stream);                        // PositionZ

		transform.position = new Vector3(positionX, positionY, positionZ);
		Vector3 rotation = transform.eulerAngles;
		rotation.y = SaveHelper.GetSingle (stream);                             // RotationY

		health = SaveHelper.GetSingle (stream);                                 // Health

		// ReadByte returns an int; bit 0 restores leader.
		int flags = stream.ReadByte();                                          // Flags
		leader = (flags & 0x01) > 0;
		
		EvaluateHealth(true);
	}
	
	/// <summary>
	/// Reads the full current layout written by Save, including the inventory.
	/// </summary>
	private void LoadVersion2(System.IO.Stream stream) {
		float positionX = SaveHelper.GetSingle (stream);                        // PositionX
		float positionY = SaveHelper.GetSingle (stream);                        // PositionY
		float positionZ = SaveHelper.GetSingle (stream);                        // PositionZ

		transform.position = new Vector3(positionX, positionY, positionZ);
		
		Vector3 rotationTEMP = transform.eulerAngles;
		rotationTEMP.y = SaveHelper.GetSingle (stream);                             // RotationY
		transform.eulerAngles = rotationTEMP;

		health = SaveHelper.GetSingle (stream);                                 // Health

		int flags = stream.ReadByte();                                          // Flags
		leader = (flags & 0x01) > 0;
		
		if (inventory == null) { inventory = new Timber_and_Stone.Inventory(); }
		inventory.Load(stream);
		
		// A record saved at health 0 dies again here, with load true.
		EvaluateHealth(true);
	}
}
