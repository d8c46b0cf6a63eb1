/*
 * Base Unity component for units that live and work. Each Update drains fatigue, regenerates
 * hitpoints and raises hunger toward starvation. It also scans for enemies to set morale and
 * choose between attacking and fleeing, then advances a stack of tasks whose enumerators yield
 * subtasks. Interrupting clears the stack and pushes one new task; an empty stack is refilled with
 * defaultTask or a five-second wait. OnGUI draws the bubble set through setBubble and any pending
 * damage. State is saved either as a slash-separated text line or as a length-prefixed binary
 * record, and each has a matching load method.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using CoherentNoise;
using Timber_and_Stone;
using Timber_and_Stone.Blocks;
using Timber_and_Stone.Tasks;
using Timber_and_Stone.Utility;
using UnityEngine;

public abstract class ALivingEntity : MonoBehaviour, IDamageable
{
	public Transform bloodParticles;
	public DamageTaken incomingDamage;
	protected Coordinate lastPosition;
	public string unitName;
	public float hitpoints;
	public float maxHP;
	public float fatigue;
	public float hunger;
	public float morale;
	public int timeToEat;
	public float sightRange;
	private float timerLOS;
	public AFactionController faction;
	protected ATask defaultTask;
	private string whatImDoing;
	private Transform model;
	private Texture2D avatar;
	public List<int> unpathableIndexes;
	public List<Transform> unpathableObjects;
	public bool beingGathered;
	public bool showBubbles;

	public abstract List<string> getWorkPools();

	public abstract bool canPerformWork(AWorkTask task);

	public abstract float getWalkSpeed();

	/// <summary>
	/// Each entry pairs a task with the enumerator that steps it. The initial zero-second wait
	/// gives the first Update a task to peek at.
	/// </summary>
	private Stack<TaskAndEnumerator> taskStack = new Stack<TaskAndEnumerator>(new[] { new TaskAndEnumerator(new TaskWait(0f, string.Empty)) });

	protected ALivingEntity()
	{
	}

	public float hitpointsRegen { get; set; }

	public float fatigueRate { get; set; }

	public Transform mainBone { get; protected set; }

	public Occupiable usingObject { get; set; }

	public Inventory inventory { get; protected set; }

	public Coordinate coordinate
	{
		get
		{
			return Coordinate.FromWorld(transform.position);
		}
		set
		{
			transform.position = value.world;
		}
	}

	public float inventoryMaxWeight = float.PositiveInfinity;

	public float bubbleCounter { get; private set; }

	public string bubbleString { get; private set; }

	/// <summary>
	/// Keeps an inventory that a subclass created earlier. The random start of timerLOS staggers
	/// enemy scans across units.
	/// </summary>
	protected virtual void Awake()
	{
		if (inventory == null)
		{
			inventory = new Inventory();
		}
		sightRange = 6f;
		timerLOS = UnityEngine.Random.Range(0f, 1f);
		hitpointsRegen = 1f;
	}

	protected virtual void Start()
	{
		// A value below zero hides the bubble, but setBubble still refuses text until OnGUI has
		// driven the counter under -20.
		bubbleCounter = -0.1f;
		showBubbles = true;
	}

	protected virtual void Update()
	{
		if (isAlive())
		{
			// With fatigueRate 0 this is 0.0002 per second, so fatigue goes from 1 to 0 in 5000
			// seconds before the clamp to 0 through 1.
			fatigue -= (2f + fatigueRate) * Time.deltaTime * 0.0001f;
			if (fatigue > 1f)
			{
				fatigue = 1f;
			}
			else if (fatigue < 0f)
			{
				fatigue = 0f;
			}
			// With maxHP 100 and hitpointsRegen 1, this adds 0.0125 hitpoints per second.
			hitpoints += hitpointsRegen * Time.deltaTime * (maxHP / 16000f + 0.00625f);
			if (hitpoints > maxHP)
			{
				hitpoints = maxHP;
			}
			// Hunger rises from 0 to 1 in 7500 seconds. Past 1, OnDeath runs first, and the unit
			// starves only if hunger is still above 1 afterwards.
			hunger += Time.deltaTime / 7500f;
			if (hunger > 1f)
			{
				OnDeath();
				if (hunger > 1f)
				{
                    // This must come before hitpoints is zeroed, because interruptTask does
                    // nothing once isAlive is false.
                    interruptTask(new TaskDead(this));
					AManager<GUIManager>.getInstance().AddTextLine(unitName + " has died due to starvation. Your settlement needs more food.", transform, true);
					hitpoints = 0f;
					hunger = 1f;
				}
			}
			// The first-person unit skips the enemy scan, as does any unit with a TaskSleep on its
			// stack.
			if (AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().firstPersonUnit != this && !taskStackContains(typeof(TaskSleep)))
			{
				EnemyCheck();
			}
		}
		if (Time.timeScale != 0.0)
		{
			// Steps the top task. A finished enumerator is popped and cleaned up, and the task
			// below resumes in the same frame. A yielded null ends this frame's stepping. A
			// yielded task is pushed and stepped at once, so its parent waits until it finishes
			// and then continues after its yield.
			while (taskStack.Count > 0)
			{
				TaskAndEnumerator taskAndEnumerator = taskStack.Peek();
				if (!taskAndEnumerator.enumerator.MoveNext())
				{
					taskStack.Pop().task.cleanup();
					whatImDoing = null;
				}
				else
				{
					if (taskAndEnumerator.enumerator.Current == null)
					{
						break;
					}
					taskStack.Push(new TaskAndEnumerator(taskAndEnumerator.enumerator.Current));
					whatImDoing = null;
				}
			}
			if (taskStack.Count == 0)
			{
				// The refill is first stepped on the next unpaused Update.
				taskStack.Push(new TaskAndEnumerator(defaultTask ?? new TaskWait(5f, "No Behavior Set")));
				whatImDoing = null;
			}
		}
	}

	public void OnGUI()
	{
		bubbleCounter -= Time.deltaTime;
		if (bubbleCounter >= 0f)
		{
			Vector3 vector = Camera.main.WorldToViewportPoint(transform.position + new Vector3(0f, 0.5f, 0f));
			// Viewport z is the distance from the camera in world units, so the bubble shows only
			// from 1.5 to 11 units away.
			if (vector.z < 1.5 || vector.z > 11.0)
			{
				return;
			}
			// The bubble is 20 pixels wider than its text. GUI y runs downward, hence
			// Screen.height minus the scaled viewport y.
			float num = AManager<GUIManager>.getInstance().GetTextLength(bubbleString) + 20;
			GUI.Label(new Rect(Screen.width * vector.x - num / 2f, Screen.height - Screen.height * vector.y - 34f, num, 34f), string.Empty, AManager<GUIManager>.getInstance().bubbleStyle);
			AManager<GUIManager>.getInstance().DrawTextCenteredBlack(new Rect(Screen.width * vector.x - num / 2f, Screen.height - Screen.height * vector.y - 28f, num, 30f), bubbleString);
			GUI.DrawTexture(new Rect(Screen.width * vector.x, Screen.height - Screen.height * vector.y + 20f - 34f, 32f, 32f), AManager<GUIManager>.getInstance().bubble);
		}
		else
		{
			bubbleString = string.Empty;
		}
		if (incomingDamage == null || incomingDamage.counter <= 0f)
		{
			return;
		}
		AManager<GUIManager>.getInstance().DrawBattleDamage(incomingDamage, transform, false);
	}

	public virtual void OnTriggerEnter(Collider collider)
	{
		Arrow arrow;
		if (!collider.OutComponent(out arrow))
		{
			return;
		}
		// An arrow with weapon index 104 turns the unit 180 degrees and moves it 0.15 below the
		// arrow. The unit then becomes the arrow's child and takes no damage; this check comes
		// before the shooter check.
		if (arrow.arrowWeapon.index == 104)
		{
			Vector3 eulerAngles = transform.eulerAngles;
			eulerAngles.y += 180f;
			transform.eulerAngles = eulerAngles;
			transform.position = collider.transform.position;
			transform.position = new Vector3(transform.position.x, transform.position.y - 0.15f, transform.position.z);
			transform.parent = collider.transform;
			return;
		}
		if (arrow.shooter == transform)
		{
			return;
		}
		// The arrow follows the model via mainBone. Damage is baseDamage plus the arrow weapon's
		// damageAdd plus the bow's damageAdd when a bow is set, so 5 + 2 + 3 gives 10. Crit chance
		// comes from the bow, or is 0 without one.
		arrow.transform.parent = mainBone.transform;
		arrow.Stick();
		TakeDamage(arrow.shooter, arrow.baseDamage + arrow.arrowWeapon.damageAdd + ((arrow.bowWeapon != null) ? arrow.bowWeapon.damageAdd : 0), (arrow.bowWeapon != null) ? arrow.bowWeapon.criticalChance : 0f);
		StartCoroutine(arrow.RemoveArrow(10f));
	}

	public virtual void OnDeath()
	{
	}

	/// <summary>
	/// Scans about once a second; each scan subtracts 0.9 to 1.1 from timerLOS, so the interval
	/// jitters. Courage starts at this unit's own value and gains half the courage of each living
	/// same-faction unit in range, which can include this unit. Every living enemy in range adds
	/// its threat.
	/// </summary>
	private void EnemyCheck()
	{
		float threat = 0f;
		timerLOS += Time.deltaTime;
		if (timerLOS > 1f)
		{
			float courage = CalculateCourage();
			timerLOS -= UnityEngine.Random.Range(0.9f, 1.1f);
			Collider[] array = Physics.OverlapSphere(transform.position, sightRange);
			foreach (Collider collider in array)
			{
				Enemy enemy;
				if (collider.OutComponent(out enemy) && enemy.isAlive())
				{
					Coordinate enemyCoordinate = Coordinate.FromWorld(enemy.transform.position);
					Vector3 vector = Vector3.zero;
					Vector3 b = Vector3.zero;
					if (enemy.path.Count > 0)
					{
						vector = enemy.path[enemy.path.Count - 1];
					}
					if (AManager<ChunkManager>.getInstance().GetBlock(enemyCoordinate).properties == BlockProperties.BlockWater)
					{
						b = Vector3.up;
					}
					// Only unspotted enemies are tested for line of sight. The check starts one
					// block above this unit, aims one block higher at an enemy in water, and
					// passes the enemy's last path point.
					if (!enemy.spotted && AManager<ChunkManager>.getInstance().CheckLOS(coordinate.chunk + Vector3i.up, coordinate.block, (Vector3)enemyCoordinate.chunk + b, enemyCoordinate.block, false, vector, false, false))
					{
						AManager<GUIManager>.getInstance().AddTextLine("A " + enemy.unitName + " has been spotted by " + unitName + ".", enemy.transform, true);
						AManager<UnitManager>.getInstance().EnemySpotted(enemy.transform);
					}
					threat += Mathf.Max(enemy.GetThreat());
				}
				ALivingEntity alivingEntity;
				if (collider.OutComponent(out alivingEntity) && alivingEntity.faction == faction && alivingEntity.isAlive())
				{
					courage += Mathf.Max(alivingEntity.CalculateCourage() / 2f, 0f);
				}
			}
			// Morale is tanh((courage - threat + bias) / 20), which stays between -1 and 1. The
			// bias is 2, or -8 while morale is negative, so a frightened unit needs 10 more net
			// courage to recover. With courage 17.5 and threat 10, morale 0.3 gives about 0.44,
			// while morale -0.1 gives about -0.025.
			morale = (float)Math.Tanh((courage - threat + (morale < 0f ? (-8) : 2)) / 20f);
			Enemy closestEnemy = null;
			float closestDistance = float.PositiveInfinity;
			foreach (Collider collider2 in array)
			{
				Enemy enemy;
				if (collider2.OutComponent(out enemy) && enemy.isAlive() && enemy.spotted)
				{
					float distance = Vector3.Distance(enemy.transform.position, transform.position);
					if (distance < closestDistance)
					{
						closestDistance = distance;
						closestEnemy = enemy;
					}
				}
			}
			// Nothing happens while a forced move is on the stack. Positive morale attacks only
			// within half the sight range, which is 3 at the default of 6. Zero or negative morale
			// flees unless the unit is already fleeing.
			if (closestEnemy != null && !taskStackContains(typeof(TaskForcedMove)))
			{
				if (morale > 0f)
				{
					if (closestDistance < sightRange * 0.5f)
					{
						TaskAttackTarget taskAttackTarget = getTaskStackTask<TaskAttackTarget>();
						// An attack task whose target is gone, or is a dead Enemy, is replaced by
						// a 0.1-second wait so that a later scan can pick a new target.
						if (taskAttackTarget != null && (taskAttackTarget.target == null || (taskAttackTarget.target.GetComponent<Enemy>() != null && taskAttackTarget.target.GetComponent<Enemy>().health <= 0f)))
						{
							interruptTask(new TaskWait(0.1f));
							return;
						}
						if (taskAttackTarget == null || taskAttackTarget.target.GetComponent<Enemy>() != closestEnemy)
						{
							interruptTask(new TaskAttackTarget(this, closestEnemy.transform));
						}
					}
				}
				else if (!taskStackContains(typeof(TaskFlee)))
				{
					interruptTask(new TaskFlee(this, closestEnemy.transform.position));
				}
			}
		}
	}

	/// <summary>
	/// Built lazily and cached until the stack changes. Enumeration runs from the top, so the list
	/// is walked backwards to print the outermost task first. Each non-null name gets a ' &gt; '
	/// prefix, so Work under Wait gives ' &gt; Work &gt; Wait'.
	/// </summary>
	public string getWhatImDoing()
	{
		if (whatImDoing == null)
		{
			whatImDoing = string.Empty;
			List<string> list = new List<string>(taskStack.Count);
			foreach (TaskAndEnumerator taskAndEnumerator in taskStack)
			{
				list.Add(taskAndEnumerator.task.name);
			}
			for (int i = list.Count - 1; i >= 0; i--)
			{
				if (list[i] != null)
				{
					whatImDoing = whatImDoing + " > " + list[i];
				}
			}
		}
		return whatImDoing;
	}

	public Texture2D getAvatar()
	{
		return avatar;
	}

	public void setAvatar(Texture2D avatar)
	{
		this.avatar = avatar;
	}

	public Transform getModel()
	{
		return model;
	}

	/// <summary>
	/// Destroys the previous copy, then places a new instance of the given prefab at the local
	/// origin with this unit's rotation. getModel returns that copy, not the argument.
	/// </summary>
	public virtual void setModel(Transform model)
	{
		if (this.model != null)
		{
			UnityEngine.Object.Destroy(this.model.gameObject);
		}
		this.model = (UnityEngine.Object.Instantiate(model, Vector3.zero, Quaternion.identity) as Transform);
		this.model.parent = transform;
		this.model.localPosition = Vector3.zero;
		this.model.rotation = transform.rotation;
	}

	public void LookAtIgnoreHeight(Coordinate lookAt)
	{
		Vector3 world = lookAt.world;
		world.y = transform.position.y;
		transform.LookAt(world);
	}

	public void LookAtIgnoreHeight(Vector3 lookAtPos)
	{
		lookAtPos.y = transform.position.y;
		transform.LookAt(lookAtPos);
	}

	/// <summary>
	/// Hitpoints are clamped at zero, and OnDeath may raise them again. If they stay at zero,
	/// isAlive is false, so the ignore-alive variant is needed to push TaskDead.
	/// </summary>
	public virtual void TakeDamage(Transform unit, float damage, float critChance)
	{
		if (bloodParticles != null)
		{
			UnityEngine.Object.Instantiate(bloodParticles, transform.position + new Vector3(0f, 0.21f, 0f), transform.rotation);
		}
		hitpoints -= damage;
		if (hitpoints <= 0f)
		{
			hitpoints = 0f;
			OnDeath();
			if (hitpoints <= 0f)
			{
				hitpoints = 0f;
				interruptTaskIgnoreAlive(new TaskDead(this));
				AManager<GUIManager>.getInstance().AddTextLine(unitName + " has died!", unit.transform, true);
			}
		}
	}

	public void SquareUp(bool getNewPosition)
	{
		if (getNewPosition)
		{
			GetPosition();
		}
		transform.position = AManager<ChunkManager>.getInstance().GetWorldPosition(coordinate.chunk, coordinate.block) + new Vector3(0f, -0.1f, 0f);
	}

	public void GetPosition()
	{
		// A unit over air drops 0.2 before the pick, which samples 0.1 above. The old coordinate
		// goes to lastPosition, and setting the new one moves the transform onto that block.
		if (AManager<ChunkManager>.getInstance().GetBlock(coordinate + Vector3i.down).properties is BlockAir)
		{
			transform.position += Vector3.down * 0.2f;
		}
		Vector3[] array = AManager<ChunkManager>.getInstance().Pick(new Vector3(transform.position.x, transform.position.y + 0.1f, transform.position.z));
		lastPosition = coordinate;
		coordinate = Coordinate.FromChunkBlock(array[0], array[1]);
	}

	public ATask peekTaskStack()
	{
		return taskStack.Peek().task;
	}

	public bool taskStackContains(ATask task)
	{
		foreach (TaskAndEnumerator taskAndEnumerator in taskStack)
		{
			if (taskAndEnumerator.task == task)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Matches the exact type from the top down, so subclasses do not count. getTaskStackTask
	/// instead uses is and returns the topmost match, or null.
	/// </summary>
	public bool taskStackContains(Type task)
	{
		foreach (TaskAndEnumerator taskAndEnumerator in taskStack)
		{
			if (Equals(taskAndEnumerator.task.GetType(), task))
			{
				return true;
			}
		}
		return false;
	}

	public T getTaskStackTask<T>() where T : ATask
	{
		foreach (TaskAndEnumerator taskAndEnumerator in taskStack)
		{
			if (taskAndEnumerator.task is T)
			{
				return (T)((object)taskAndEnumerator.task);
			}
		}
		return default(T);
	}

	public void interruptTask()
	{
		interruptTask(0.5f);
	}

	public void interruptTask(float time)
	{
        interruptTask(new TaskWait(time, "Interrupted"));
	}

	public void interruptTask(ATask interuptTask)
	{
		if (!isAlive())
		{
			return;
		}
		interruptTaskIgnoreAlive(interuptTask);
	}

	/// <summary>
	/// Cleans up every task from the top down and resets to idle. It then pushes the new task, or a
	/// five-second wait when the task is null.
	/// </summary>
	public void interruptTaskIgnoreAlive(ATask interuptTask)
	{
		while (taskStack.Count > 0)
		{
			taskStack.Pop().task.cleanup();
		}
		PlayAnimation(Animations.Idle);
        taskStack.Push(new TaskAndEnumerator(interuptTask ?? new TaskWait(5f, "No Behavior Set")));
		whatImDoing = null;
	}

	public bool isAlive()
	{
		return hitpoints > 0f;
	}

	public bool isUsingOccupiable()
	{
		return usingObject != null && usingObject.unit == this;
	}

	public Occupiable getUsingOccupiable()
	{
		return isUsingOccupiable() ? usingObject : null;
	}

	/// <summary>
	/// Null releases the current object only if this unit holds it. A non-null object is claimed by
	/// setting its unit to this unit, which replaces any other holder.
	/// </summary>
	public void setUsingOccupiable(Occupiable obj)
	{
		if (obj == null)
		{
			if (usingObject != null && usingObject.unit == this)
			{
				usingObject.unit = null;
			}
		}
		else
		{
			obj.unit = this;
		}
		usingObject = obj;
	}

	/// <summary>
	/// Idle picks a sitting pose by the occupied object's tag, a water pose over water, or else
	/// plain idle. Die has no case and plays nothing.
	/// </summary>
	public void PlayAnimation(Animations animation)
	{
		switch (animation)
		{
		case Animations.Idle:
		{
			Occupiable occupiable = getUsingOccupiable();
			if (occupiable != null && occupiable.transform.tag == "Chair")
			{
				PlayAnimation("sit");
				return;
			}
			if (occupiable != null && occupiable.transform.tag == "Bench")
			{
				PlayAnimation("sitbench");
				return;
			}
			if (AManager<ChunkManager>.getInstance().GetBlock(coordinate + Vector3i.down).properties is BlockWater)
			{
				PlayAnimation("wateridle");
				return;
			}
			PlayAnimation("idle");
			return;
		}
		case Animations.Sleep_Ground:
			PlayAnimation("sleepground");
			return;
		case Animations.Walk:
			if (AManager<ChunkManager>.getInstance().GetBlock(coordinate + Vector3i.down).properties is BlockWater)
			{
				PlayAnimation("watermove");
				return;
			}
			PlayAnimation("walk");
			return;
		default:
			return;
		}
	}

	/// <summary>
	/// Crossfades over 0.1 seconds when the clip exists. A missing clip is reported in a bubble,
	/// and without a model nothing happens.
	/// </summary>
	public void PlayAnimation(string animation)
	{
        if (getModel() != null)
		{
			if (getModel().animation[animation] != null)
			{
				getModel().animation.CrossFade(animation, 0.1f);
				return;
			}
			setBubble("I cant play the animation \"" + animation + "\"");
		}
	}

	/// <summary>
	/// Empty text sets the counter to 0.01, so the bubble is cleared once OnGUI takes the counter
	/// below zero. Other text is refused until the counter is under -20. It then shows for 5
	/// seconds plus 0.15 per character, which is 8 seconds for 20 characters.
	/// </summary>
	public void setBubble(string text)
	{
        if (!showBubbles)
        {
            return;
        }
		if (text == string.Empty)
		{
			bubbleCounter = 0.01f;
			return;
		}
		float d = 20f;
		if (bubbleCounter >= -d)
		{
			return;
		}
		bubbleString = text;
		bubbleCounter = 5f + bubbleString.Length * 0.15f;
	}

	public virtual bool canBuildStructure(BuildStructure structure)
	{
		return false;
	}

	public virtual bool canCraft(CraftingRecipe recipe)
	{
		return false;
	}

	public virtual bool InventoryAvailable()
	{
		return GetInventoryWeight() <= inventoryMaxWeight;
	}

	public virtual float GetInventoryWeight()
	{
		return inventory.getWeight();
	}

	public virtual float CalculateCourage()
	{
		return 5f + hitpoints / 8f;
	}

	/// <summary>
	/// Fields are separated by '/' in this order: name, then hitpoints*10+128 rounded up,
	/// fatigue*10000+128 and hunger*10000+10128, each stored as a single char. Next come a fixed
	/// char 128 field that loading skips, the inventory line, position and yaw each plus 128 as
	/// text, and timeToEat plus 128. For example, 12.34 hitpoints becomes char 252 and loads back
	/// as 12.4. The name and the inventory text must contain no '/', or the fields shift.
	/// </summary>
	public virtual string getSaveLine()
	{
		string text = string.Empty;
		text = text + unitName + "/";
		text = text + (char)Mathf.CeilToInt(hitpoints * 10f + 128f) + "/";
		text = text + (char)(ushort)(fatigue * 10000f + 128f) + "/";
		text = text + (char)(ushort)(hunger * 10000f + 10128f) + "/";
		text = text + '\u0080' + "/";
		text = text + inventory.getSaveLine() + "/";
		text = text + (transform.position.x + 128f) + "/";
		text = text + (transform.position.y + 128f) + "/";
		text = text + (transform.position.z + 128f) + "/";
		text = text + (transform.localRotation.eulerAngles.y + 128f) + "/";
		text += timeToEat + 128;
		return text;
	}

	/// <summary>
	/// Reads fields 0 to 10 back with the same offsets and resets morale to 0. It then cuts those
	/// fields out of line for subclasses to parse the rest, and the slash after field 10 remains at
	/// the front of the remainder.
	/// </summary>
	public virtual void loadSaveLine(ref string line)
	{
		string[] array = line.Split('/');
		unitName = array[0];
		hitpoints = (float)(array[1][0] - '\u0080') / 10f;
		fatigue = (float)(array[2][0] - '\u0080') / 10000f;
		hunger = (float)(array[3][0] - 10128) / 10000f;
		morale = 0f;
		inventory.loadSaveLine(array[5]);
		Vector3 position = Vector3.zero;
		position.x = float.Parse(array[6]) - 128f;
		position.y = float.Parse(array[7]) - 128f;
		position.z = float.Parse(array[8]) - 128f;
		transform.position = position;
		Vector3 eulerAngles = transform.localRotation.eulerAngles;
		eulerAngles.y = float.Parse(array[9]) - 128f;
		transform.eulerAngles = eulerAngles;
		timeToEat = int.Parse(array[10]) - 128;
		removeFromLine(0, 10, ref line, false);
	}

	public void removeFromLine(int startIDX, int endIDX, ref string line)
	{
		removeFromLine(startIDX, endIDX, ref line, true);
	}

	/// <summary>
	/// Joins fields startIDX to endIDX with '/', optionally adds a trailing slash, and deletes
	/// every occurrence of that text from line. For example, 'a/b/c/d' with 0, 1 and a trailing
	/// slash leaves 'c/d'. An endIDX past the last field throws.
	/// </summary>
	public void removeFromLine(int startIDX, int endIDX, ref string line, bool trailingSlash)
	{
		string[] array = line.Split('/');
		List<string> list = new List<string>();
		for (int i = startIDX; i <= endIDX; i++)
		{
			list.Add(array[i]);
		}
		string text = string.Empty;
		for (int j = 0; j < list.Count; j++)
		{
			text += list[j];
			if (j < list.Count - 1)
			{
				text += "/";
			}
		}
		if (trailingSlash)
		{
			text += "/";
		}
		line = line.Replace(text, string.Empty);
	}

	/// <summary>
	/// Writes to a buffer first so the record can be prefixed with its length. The record holds the
	/// type name, version 1, name, hitpoints, fatigue, hunger, inventory, position and yaw. The
	/// ushort cast keeps only the low 16 bits of the length.
	/// </summary>
	public virtual void Save(Stream stream)
	{
		MemoryStream stream2 = new MemoryStream();
		SaveHelper.WriteBytes(stream2, SaveHelper.GetBytes(GetType().ToString()));
		SaveHelper.WriteBytes(stream2, SaveHelper.GetBytes((ushort)1));
		SaveHelper.WriteBytes(stream2, SaveHelper.GetBytes(unitName));
		SaveHelper.WriteBytes(stream2, SaveHelper.GetBytes(hitpoints));
		SaveHelper.WriteBytes(stream2, SaveHelper.GetBytes(fatigue));
		SaveHelper.WriteBytes(stream2, SaveHelper.GetBytes(hunger));
		inventory.Save(stream2);
		SaveHelper.WriteBytes(stream2, SaveHelper.GetBytes(transform.position.x));
		SaveHelper.WriteBytes(stream2, SaveHelper.GetBytes(transform.position.y));
		SaveHelper.WriteBytes(stream2, SaveHelper.GetBytes(transform.position.z));
		SaveHelper.WriteBytes(stream2, SaveHelper.GetBytes(transform.localRotation.eulerAngles.y));
		SaveHelper.WriteBytes(stream, SaveHelper.GetBytes((ushort)stream2.Length));
		stream2.Seek(0L, SeekOrigin.Begin);
		SaveHelper.CopyStream(stream2, stream);
	}

	/// <summary>
	/// Discards the length prefix and the type name, then reads the version. Only version 1 is
	/// read; any other version leaves the rest of the record unread.
	/// </summary>
	public virtual void Load(Stream stream)
	{
		SaveHelper.GetUInt16(stream);
		SaveHelper.GetString(stream);
		ushort version = SaveHelper.GetUInt16(stream);
		if (version == 1)
		{
			LoadVersion1(stream);
		}
	}

	private void LoadVersion1(Stream stream)
	{
		unitName = SaveHelper.GetString(stream);
		hitpoints = SaveHelper.GetSingle(stream);
		fatigue = SaveHelper.GetSingle(stream);
		hunger = SaveHelper.GetSingle(stream);
		inventory.Load(stream);
		float single = SaveHelper.GetSingle(stream);
		float single2 = SaveHelper.GetSingle(stream);
		float single3 = SaveHelper.GetSingle(stream);
		transform.position = new Vector3(single, single2, single3);
		Vector3 eulerAngles = transform.eulerAngles;
		eulerAngles.y = SaveHelper.GetSingle(stream);
		transform.eulerAngles = eulerAngles;
	}

	public enum Animations
	{
		Die,
		Idle,
		Sleep_Ground,
		Walk
	}

	/// <summary>
	/// Each construction calls task() again, so a task pushed twice, such as defaultTask, starts
	/// over each time.
	/// </summary>
	private struct TaskAndEnumerator
	{
		public TaskAndEnumerator(ATask task)
		{
			this.task = task;
			enumerator = task.task().GetEnumerator();
		}

		public ATask task { get; private set; }

		public IEnumerator<ATask> enumerator { get; private set; }
	}
}
