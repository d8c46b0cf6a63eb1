/*
 * Drives a chicken, sheep or boar chosen by tag: spawning with loot, idle wandering, short
 * straight paths, fleeing when hit, death, livestock hunger and a small info window. Update routes
 * each frame by the action string: dead or unconscious does nothing, walking or fleeing calls
 * Walk, and otherwise the animal idles and now and then calls Wander. Wander and Flee both fill
 * path through PathTo, and Walk then uses it one step at a time through walkTo. CheckHunger is
 * called from outside and can kill the animal, and Save and Load handle the same fields in the
 * same order.
 */
using System.Collections.Generic;
using System.IO;
using Timber_and_Stone;
using Timber_and_Stone.Tasks;
using Timber_and_Stone.Utility;
using UnityEngine;

public class WildFauna : ALivingEntity, IGUIWindow
{
	public string action = "idle";
	public float walkSpeed = 0.35f;
	public List<Vector3> path = new List<Vector3>();
	public Vector3 currentChunk;
	public Vector3 currentBlock;
	public Transform unitToFollow;
	public bool onFire;
	public bool dead;
	public bool domesticated;
	public bool taggedDomesticated;
	public bool slaughter;
	public float resourceCounter;
	public float resourceCounter2;
	public float resourceCounter3;
	private Coordinate walkTo;

	public new Inventory inventory
	{
		get
		{
			return base.inventory;
		}
		set
		{
			base.inventory = value;
		}
	}

	public void Init(bool load)
	{
		// Sets maxHP by tag; any other tag keeps its current maxHP.
		unitName = tag;
		mainBone = transform;
		switch (tag)
		{
		case "Chicken":
			maxHP = 10f;
			break;
		case "Sheep":
			maxHP = 30f;
			break;
		case "Boar":
			maxHP = 40f;
			break;
		}
		hitpoints = maxHP;
		if (!load)
		{
			// New spawns only: finds the ground straight down from the world's top height, places
			// the animal there and gives it a random facing.
			Vector3[] ground = AManager<ChunkManager>.getInstance().Pick(new Vector3(transform.position.x, AManager<WorldManager>.getInstance().topHeight, transform.position.z), Vector3.down, false);
			transform.position = Coordinate.FromChunkBlock(ground[0] + Vector3.up, ground[1]).world;
			transform.Rotate(0f, Random.Range(0f, 360f), 0f);
			// Meat, bones and the animal's hide, fur, fat or feathers once it is killed
			inventory.Add(4, Random.Range(1, 3) * (tag == "Chicken" ? 1 : 3));
			// Integer Random.Range excludes its maximum, so Range(1, 3) yields 1 or 2, which makes
			// non-chicken meat 3 or 6.
			inventory.Add(6, Random.Range(1, 3));
			switch (tag)
			{
			case "Chicken":
				inventory.Add(7, Random.Range(2, 6));
				break;
			case "Sheep":
				inventory.Add(16, Random.Range(3, 7));
				inventory.Add(10, 1);
				break;
			case "Boar":
				inventory.Add(10, Random.Range(1, 3));
				inventory.Add(11, Random.Range(1, 4));
				inventory.Add(12, Random.Range(1, 4));
				break;
			}
		}
		// Fills currentChunk and currentBlock for both new and loaded animals.
		GetPosition();
	}

	protected override void Update()
	{
		if (action == "dead" || action == "unconscious")
		{
			return;
		}
		if (action == "walking" || action == "fleeing")
		{
			Walk();
			return;
		}
		animation.CrossFade("idle", 0.3f);
		// A per-frame chance of deltaTime/4 gives on average about one wander attempt every four
		// seconds, whatever the frame rate.
		if (Random.value < Time.deltaTime / 4f)
		{
			Wander();
		}
	}

	public new Vector3[] GetPosition()
	{
		// Samples 0.1 above the transform; element 0 is stored as the chunk and element 1 as the
		// block.
		Vector3[] position = AManager<ChunkManager>.getInstance().Pick(new Vector3(transform.position.x, transform.position.y + 0.1f, transform.position.z));
		currentChunk = position[0];
		currentBlock = position[1];
		return position;
	}

	// Domestic animals keep to their livestock area, wild ones roam a few blocks
	private void Wander()
	{
		Coordinate here = coordinate;
		// Range(-6, 7) gives offsets from -6 to 6 on x and z.
		Coordinate target = here + new Vector3i(Random.Range(-6, 7), 0, Random.Range(-6, 7));
		if (domesticated)
		{
			foreach (LivestockDesignation zone in AManager<DesignManager>.getInstance().livestockZones.GetComponentList<LivestockDesignation>())
			{
				// A random cell of the zone, one block up, is chosen only if the block under the
				// animal belongs to that zone; otherwise the random nearby target stays.
				if (zone.Contains(here + Vector3i.down))
				{
					target = zone.coordinates[Random.Range(0, zone.coordinates.Count)] + Vector3i.up;
					break;
				}
			}
		}
		// If not even one step can be taken, the action is left unchanged.
		if (PathTo(target))
		{
			action = "walking";
		}
	}

	private void Flee(Vector3 from)
	{
		// Flattened so the animal flees horizontally; a target 1.2 units away usually gives only
		// one or two steps.
		Vector3 away = transform.position - from;
		away.y = 0f;
		if (PathTo(Coordinate.FromWorld(transform.position + away.normalized * 1.2f)))
		{
			action = "fleeing";
		}
	}

	// Steps straight toward the target for as long as the ground lets it
	private bool PathTo(Coordinate target)
	{
		ChunkManager chunkManager = AManager<ChunkManager>.getInstance();
		Coordinate step = coordinate;
		List<Vector3> steps = new List<Vector3>();
		// At most 8 steps, each moving by -1, 0 or 1 on x and z toward the target; e.g. an offset
		// of (5, 0, -2) gives two diagonal steps, then straight ones.
		for (int i = 0; i < 8; i++)
		{
			Vector3i offset = target.absolute - step.absolute;
			Vector3 direction = new Vector3(Mathf.Clamp(offset.x, -1, 1), 0f, Mathf.Clamp(offset.z, -1, 1));
			if (direction == Vector3.zero)
			{
				break;
			}
			// -1 ends the path before the blocked step; 1 raises the step by one block and 2
			// lowers it.
			int walkable = chunkManager.WalkableBlock(step.chunk, step.block, direction, false, true, false, false, collider);
			if (walkable == -1)
			{
				break;
			}
			if (walkable == 1)
			{
				direction += Vector3.up;
			}
			else if (walkable == 2)
			{
				direction += Vector3.down;
			}
			// Inserting at the front reverses the list, so its last element is the first step, and
			// Walk takes steps from the end.
			steps.Insert(0, direction);
			step += (Vector3i)direction;
		}
		path = steps;
		if (path.Count == 0)
		{
			return false;
		}
		// walkTo is the target of the first step only; Walk moves it on by each following step.
		walkTo = coordinate + (Vector3i)path[path.Count - 1];
		return true;
	}

	private void Walk()
	{
		if (path.Count == 0)
		{
			action = "idle";
			return;
		}
		animation.CrossFade("walk", 0.1f);
		Vector3 target = walkTo.world;
		Vector3 toTarget = target - transform.position;
		// Fleeing doubles the speed; the distance moved this frame is speed × deltaTime.
		float distance = getWalkSpeed() * (action == "fleeing" ? 2f : 1f) * Time.deltaTime;
		LookAtIgnoreHeight(target);
		if (toTarget.magnitude > distance)
		{
			transform.position += toTarget.normalized * distance;
			return;
		}
		// Once the remaining gap fits in this frame's move, the animal snaps to the step's target
		// so errors do not build up, then takes the next step.
		transform.position = target;
		path.RemoveAt(path.Count - 1);
		GetPosition();
		if (path.Count > 0)
		{
			// The next target is relative to the one just reached, because the steps are offsets.
			walkTo = walkTo + (Vector3i)path[path.Count - 1];
		}
	}

	public override void TakeDamage(Transform unit, float damage, float critChance)
	{
		// Hits on a dead animal are ignored.
		if (dead)
		{
			return;
		}
		bool critical = Random.value < critChance;
		if (critical)
		{
			// E.g. 10 damage with a critical becomes 15; DamageTaken gets the value truncated to
			// an int.
			damage *= 1.5f;
		}
		if (bloodParticles != null)
		{
			Instantiate(bloodParticles, transform.position + new Vector3(0f, 0.1f, 0f), transform.rotation);
		}
		hitpoints -= damage;
		incomingDamage = new DamageTaken((int)damage, critical);
		if (hitpoints <= 0f)
		{
			Dead();
		}
		else if (action != "unconscious")
		{
			// An animal that survives runs away from the attacker's position unless it is
			// unconscious.
			Flee(unit.position);
		}
	}

	public void Dead()
	{
		hitpoints = 0f;
		dead = true;
		action = "dead";
		// The path is cleared so no walk resumes; Update also returns early for the "dead" action.
		path.Clear();
		gameObject.layer = 11;
		animation.CrossFade("die", 0.1f);
	}

	// Hourly: livestock eats from a filled trough and grows its products, or starves
	public void CheckHunger()
	{
		if (dead || !domesticated)
		{
			return;
		}
		// Each call adds 1/24, so an animal starting at zero looks for food from the 13th call and
		// starves after about 24 calls without eating.
		hunger += 1f / 24f;
		if (hunger > 0.5f)
		{
			foreach (BuildStructure trough in AManager<CraftingManager>.getInstance().troughStructures)
			{
				// Each call uses only the first built trough with at least 0.05 fuel, and one meal
				// removes 0.5 hunger.
				if (trough.isBuilt && trough.fuelLevel >= 0.05f)
				{
					trough.fuelLevel -= 0.05f;
					hunger -= 0.5f;
					// Switches the trough to its empty model once it cannot give another meal.
					if (trough.fuelLevel < 0.05f)
					{
						trough.transform.FindChild("StoneTroughFull").renderer.enabled = false;
						trough.transform.FindChild("StoneTroughEmpty").renderer.enabled = true;
					}
					break;
				}
			}
		}
		if (hunger >= 1f)
		{
			AManager<GUIManager>.getInstance().AddTextLine("A " + tag + " has starved. Your livestock needs a filled trough.", transform, true);
			Dead();
			return;
		}
		// Products build up only while the animal is fed; the chicken's second counter rises at
		// twice the rate.
		if (hunger < 0.5f)
		{
			resourceCounter += 1f / 24f;
			if (tag == "Chicken")
			{
				resourceCounter2 += 1f / 12f;
			}
		}
	}

	public override List<string> getWorkPools()
	{
		return new List<string>();
	}

	public override bool canPerformWork(AWorkTask task)
	{
		return false;
	}

	public override float getWalkSpeed()
	{
		return walkSpeed;
	}

	public void GUIwindow()
	{
		GUIManager gui = AManager<GUIManager>.getInstance();
		GUI.skin = gui.skin;
		Vector3 screenPosition = Camera.main.WorldToViewportPoint(transform.position);
		// The window sits 20 px right of the animal; y is flipped because viewport origin is
		// bottom-left and GUI origin is top-left.
		Rect windowRect = new Rect(Screen.width * screenPosition.x + 20, Screen.height - Screen.height * screenPosition.y, 280, 108);
		if (windowRect.Contains(Event.current.mousePosition))
		{
			gui.mouseInGUI = true;
		}
		gui.DrawWindow(windowRect, unitName, false);
		// The conditional binds before "+", so a dead animal shows just "dead" and the others show
		// livestock or wild with health rounded up.
		string state = dead ? "dead" : (domesticated ? "livestock" : "wild") + ", " + Mathf.CeilToInt(hitpoints) + "/" + Mathf.CeilToInt(maxHP) + " health";
		gui.DrawTextCenteredBlack(new Rect(windowRect.xMin + 8, windowRect.yMin + 28, windowRect.width - 16, 48), "This " + tag + " is " + state + ".");
		if (dead)
		{
			return;
		}
		// Livestock toggles slaughter and wild animals toggle the domestication tag; a click then
		// clears the player's selection.
		string order = domesticated ? (slaughter ? "Cancel Slaughter" : "Slaughter") : (taggedDomesticated ? "Cancel Domestication" : "Domesticate");
		if (gui.DrawButton(new Rect(windowRect.xMin + 20, windowRect.yMax - 34, windowRect.width - 40, 28), order))
		{
			if (domesticated)
			{
				slaughter = !slaughter;
			}
			else
			{
				taggedDomesticated = !taggedDomesticated;
			}
			AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().selectedObject = null;
		}
	}

	public string GetSaveData()
	{
		// Slash-separated text ending in a slash; hit points and inventory are not included.
		string data = tag;
		data += "/" + transform.position.x + "/" + transform.position.y + "/" + transform.position.z;
		data += "/" + transform.localRotation.eulerAngles.y + "/" + hunger;
		data += "/" + resourceCounter + "/" + resourceCounter2 + "/" + resourceCounter3;
		data += "/" + domesticated + "/" + slaughter + "/" + dead + "/" + taggedDomesticated + "/";
		return data;
	}

	public override void Save(Stream stream)
	{
		// The body is built in memory first so its length can be written ahead of it as a ushort.
		MemoryStream data = new MemoryStream();
		SaveHelper.WriteBytes(data, SaveHelper.GetBytes(GetType().ToString()));
		SaveHelper.WriteBytes(data, SaveHelper.GetBytes(tag));
		SaveHelper.WriteBytes(data, SaveHelper.GetBytes((ushort)1));
		SaveHelper.WriteBytes(data, SaveHelper.GetBytes(transform.position.x));
		SaveHelper.WriteBytes(data, SaveHelper.GetBytes(transform.position.y));
		SaveHelper.WriteBytes(data, SaveHelper.GetBytes(transform.position.z));
		SaveHelper.WriteBytes(data, SaveHelper.GetBytes(transform.localRotation.eulerAngles.y));
		SaveHelper.WriteBytes(data, SaveHelper.GetBytes(hitpoints));
		SaveHelper.WriteBytes(data, SaveHelper.GetBytes(hunger));
		SaveHelper.WriteBytes(data, SaveHelper.GetBytes(resourceCounter));
		SaveHelper.WriteBytes(data, SaveHelper.GetBytes(resourceCounter2));
		SaveHelper.WriteBytes(data, SaveHelper.GetBytes(resourceCounter3));
		// Flag bits: 1 domesticated, 2 tagged, 4 slaughter, 8 dead; Load decodes the same bits.
		data.WriteByte((byte)((domesticated ? 1 : 0) | (taggedDomesticated ? 2 : 0) | (slaughter ? 4 : 0) | (dead ? 8 : 0)));
		inventory.Save(data);
		SaveHelper.WriteBytes(stream, SaveHelper.GetBytes((ushort)data.Length));
		data.Seek(0L, SeekOrigin.Begin);
		SaveHelper.CopyStream(data, stream);
	}

	public override void Load(Stream stream)
	{
		// Reads and discards the length prefix, type name, tag and version that Save wrote.
		SaveHelper.GetUInt16(stream);
		SaveHelper.GetString(stream);
		SaveHelper.GetString(stream);
		SaveHelper.GetUInt16(stream);
		float x = SaveHelper.GetSingle(stream);
		float y = SaveHelper.GetSingle(stream);
		float z = SaveHelper.GetSingle(stream);
		transform.position = new Vector3(x, y, z);
		Vector3 eulerAngles = transform.eulerAngles;
		eulerAngles.y = SaveHelper.GetSingle(stream);
		transform.eulerAngles = eulerAngles;
		hitpoints = SaveHelper.GetSingle(stream);
		hunger = SaveHelper.GetSingle(stream);
		resourceCounter = SaveHelper.GetSingle(stream);
		resourceCounter2 = SaveHelper.GetSingle(stream);
		resourceCounter3 = SaveHelper.GetSingle(stream);
		int flags = stream.ReadByte();
		domesticated = (flags & 1) > 0;
		taggedDomesticated = (flags & 2) > 0;
		slaughter = (flags & 4) > 0;
		inventory.Load(stream);
		GetPosition();
		// Death is applied last, after the position is set, so Dead zeroes the loaded hit points
		// and clears the path.
		if ((flags & 8) > 0)
		{
			Dead();
		}
	}
}
