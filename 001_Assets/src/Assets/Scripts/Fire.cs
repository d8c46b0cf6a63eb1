/*
 * Runs one burning spot on the block terrain and spreads it to blocks, plants, animals and
 * buildings. Init must be called right after a Fire is instantiated. It reads the block below,
 * removes the fire at once on some non-flammable ground, otherwise chars the block, registers the
 * fire with TerrainObjectManager and lights nearby plants. Update then advances a timer, spreads
 * once at each fixed fraction of fireDuration and damages whatever overlaps the fire. When the
 * timer runs out, it damages the block below, passes the fire to its parent tree or shrub and
 * destroys itself. Every spread instantiates a new Fire and calls Init on it.
 */
using UnityEngine;
using System.Collections;

public class Fire : MonoBehaviour 
{
	public Transform parentObject;
	public float currentDuration;
	public bool[] fireExpansion;
	public float fireDuration;
	
	public Timber_and_Stone.Blocks.BlockProperties checkBlock;
	
	public bool vegetationFire;
	
	public AudioClip[] fireSFX;
	
	void Start ()
	{

	}
	
	void Update () 
	{
		// While the game is paused (timeScale 0) the sound stops; once unpaused, any stopped clip
		// restarts at the current sound-effect volume option.
		if(Time.timeScale == 0)
		{
			audio.Stop();
		}
		
		else 
			if(!audio.isPlaying)
			{
				audio.volume = AManager<Options>.getInstance().soundfxVolume;
				audio.Play();
			}
	
		// Each frame adds 0.8 to 1.2 times the frame time, so the timer runs at real speed on
		// average but each fire ends at a slightly different moment.
		currentDuration += Time.deltaTime * Random.Range (0.8f, 1.2f);
		
		if(currentDuration > fireDuration)
		{
			// The probe point is 0.1 below the fire, so it lands in the block the fire sits on;
			// [0] and [1] are passed on as chunk and block.
			Vector3[] elementLocation = AManager<ChunkManager>.getInstance().Pick(transform.position + new Vector3 (0f,-0.1f,0f));
			
			if(!(AManager<ChunkManager>.getInstance().CheckForRoadBlock(elementLocation[0], elementLocation[1], Vector3.zero)) &&
				!(AManager<ChunkManager>.getInstance().CheckForFarmBlock(elementLocation[0], elementLocation[1], Vector3.zero)))
			{
				// On grass, dirt or already burnt ground, the fire vanishes 98% of the time
				// without harming the block; the other 2% falls through to the damage below.
				if(checkBlock is Timber_and_Stone.Blocks.BlockGrass || checkBlock is Timber_and_Stone.Blocks.BlockDirt0 || checkBlock is Timber_and_Stone.Blocks.BlockBurnt)
				{
					if(Random.value < 0.98f)
					{
						Destroy(transform.gameObject);
						return;
					}
				}
			
				// 9999 damage is applied to the block beneath, except on road or farm blocks.
				AManager<ChunkManager>.getInstance().DamageBlock(elementLocation[0], elementLocation[1], Vector3.zero, 9999f);
					
			}
			
			// A fire attached to a tree or shrub leaves a ground fire at its base. A tree is then
			// told to Burn, while a shrub is removed and leaves a burnt block.
			if(vegetationFire && parentObject != null)
			{
				if(parentObject.tag == "Tree")
				{
					Transform newFire = Instantiate(AManager<AssetManager>.getInstance().fireObj, parentObject.position + new Vector3 (0f, -0.1f, 0f), Quaternion.identity) as Transform;
					newFire.Rotate(new Vector3(-90, 0, 0));
					newFire.GetComponent<Fire>().Init(null);
					parentObject.GetComponent<TreeFlora>().Burn();
				}
				else if(parentObject.tag == "Shrub")
				{
					Transform newFire = Instantiate(AManager<AssetManager>.getInstance().fireObj, parentObject.position + new Vector3 (0f, -0.1f, 0f), Quaternion.identity) as Transform;
					newFire.Rotate(new Vector3(-90, 0, 0));
					newFire.GetComponent<Fire>().Init(null);
					
					AManager<TerrainObjectManager>.getInstance().RemoveShrub(parentObject.GetComponent<Shrub>(), Timber_and_Stone.Blocks.BlockProperties.BlockBurnt.getID());
				}
			}
			
			Debug.Log(transform + " destroyed");
			Destroy(transform.gameObject);
		}
		
		// Index of the spread slot reached so far. With 4 slots, fireDuration 10 and
		// currentDuration 5: floor(5 / 10 * 4) - 1 = 1. Slots open at 2.5, 5 and 7.5; before 2.5
		// the value is -1 and nothing happens.
		int targetDuration = (int)Mathf.Floor(currentDuration / fireDuration * fireExpansion.Length) - 1;
		
		// Check whether we should grow the fire again.
		
		if(targetDuration >= 0 && targetDuration < fireExpansion.Length)
		{
			if(fireExpansion[targetDuration] == false)
			{
				if(!vegetationFire)
				{
					SpreadFire();
				}
				
				else 
				{
					CheckFloraFire();
				}
				
				// Marking the slot makes each slot spread exactly once, even though the index
				// stays the same for many frames.
				fireExpansion[targetDuration] = true;
			}
		}
	
		// Damage is applied every frame and scaled by frame time inside, so it is a rate per
		// second.
		FireDamage();
	}
	
	/// <summary>
	/// Sets up a new fire and must run before its first Update. A non-null parent means the fire
	/// rides on that object (an animal or a plant).
	/// </summary>
	public void Init (Transform parent)
	{
		// vegetation fire
		if(parent != null)
		{
			parentObject = parent;
			// Parenting makes the fire follow the moving animal or plant.
			transform.parent = parentObject;
				
		}
		
		// Reads the block under the fire. checkBlock is kept for Update's end-of-life check.
		Vector3[] elementLocation = AManager<ChunkManager>.getInstance().Pick(transform.position + new Vector3 (0f, -0.1f, 0f));
		Timber_and_Stone.Coordinate coord = Timber_and_Stone.Coordinate.FromChunkBlock(elementLocation[0], elementLocation[1]);
		
		checkBlock = AManager<ChunkManager>.getInstance().GetBlock(Timber_and_Stone.Coordinate.FromChunkBlock(coord.chunk, coord.block)).properties;
		
		// A ground fire on a block with ID below 81 and zero flammability is destroyed before it
		// registers or plays sound.
		if(!vegetationFire && 
			checkBlock.getID() < 81 && 
			checkBlock.getFlamability() == 0f)
		{
			Destroy(transform.gameObject);
			return;
		}
		// Solid blocks under the fire become BlockBurnt; transparent ones are left unchanged.
		if (!checkBlock.isTransparent())
		{
		AManager<ChunkManager>.getInstance().SetBlock
		(
				Timber_and_Stone.Coordinate.FromChunkBlock(elementLocation[0], elementLocation[1]),	(Timber_and_Stone.Blocks.BlockProperties ) Timber_and_Stone.Blocks.BlockProperties.BlockBurnt
		);
		}
		
		// Registers the fire with TerrainObjectManager so it is tracked alongside other terrain
		// objects.
		AManager<TerrainObjectManager>.getInstance().AddFire(transform);
		
		// Lights any plants within 0.7 units as soon as the fire appears.
		CheckFloraFire();
		
		// Picks a random clip for Update to play; fireSFX needs at least one entry.
		audio.clip = fireSFX[Random.Range (0, fireSFX.Length)];
	}
	
	/// <summary>
	/// Damages everything within 0.3 units, using only the first branch that matches. Living
	/// entities lose 2 hitpoints per second and enemies lose 1. Structures take 1.5 per second
	/// times their flammability. Tagged wild animals are set alight once and die 2.5 seconds later.
	/// </summary>
	public void FireDamage ()
	{
		Collider[] hitColliders = Physics.OverlapSphere(transform.position, 0.3f);
        foreach(Collider targetCol in hitColliders)
		{
			if(targetCol.GetComponent<ALivingEntity>() != null)
			{
				targetCol.GetComponent<ALivingEntity>().hitpoints -= 2f * Time.deltaTime;
			}
			
			else if(targetCol.transform.tag == "Sheep" || targetCol.transform.tag == "Chicken" || targetCol.transform.tag == "Boar"  )
            {
				// The onFire flag makes an animal get only one attached fire and one death timer,
				// even though it overlaps the fire on many frames.
				if(!targetCol.GetComponent<WildFauna>().onFire)
				{
					targetCol.GetComponent<WildFauna>().onFire = true;
					
					Transform newFire = Instantiate(AManager<AssetManager>.getInstance().fireObj, targetCol.transform.position, Quaternion.identity) as Transform;
					newFire.Rotate(new Vector3(-90, 0, 0));
					newFire.GetComponent<Fire>().Init(targetCol.transform);
					
					StartCoroutine(KillAnimal(targetCol.transform));
				}
            }
			
			else if(targetCol.transform.tag == "Wolf" || targetCol.transform.tag == "Spider"  ||
				targetCol.transform.tag == "Goblin")
			{ 
				targetCol.GetComponent<Enemy>().health -= 1f * Time.deltaTime;
		
				targetCol.GetComponent<Enemy>().EvaluateHealth(false);
			}
			
			else if(targetCol.transform.GetComponent<BuildStructure>() != null)
			{
				targetCol.GetComponent<BuildStructure>().TakeDamage(transform, 1.5f * Time.deltaTime * targetCol.GetComponent<BuildStructure>().flammability, 0f);
			}
		}
	}
	
	IEnumerator KillAnimal(Transform unit)
	{
		yield return new WaitForSeconds(2.5f);
		
		unit.GetComponent<WildFauna>().Dead();
	}
	
	/// <summary>
	/// After 8 to 15 seconds, lights the plant. A tree above 90 health drops to 5 and gets a canopy
	/// fire 0.9 up plus a ground fire; a weaker tree or a shrub gets a single fire attached 0.1 up.
	/// The coroutine runs on this component.
	/// </summary>
	IEnumerator TreeFireSpread (Transform tree)
   	{
		yield return new WaitForSeconds (Random.Range (8f, 15f));
		
		if(tree.GetComponent<TreeFlora>() != null)
		{
			if(tree.GetComponent<TreeFlora>().health > 90f)
			{
				tree.transform.GetComponent<TreeFlora>().health = 5f;
			
				Transform newFire = Instantiate(AManager<AssetManager>.getInstance().treeFireObj, tree.position + new Vector3 (0f, 0.9f, 0f), Quaternion.identity) as Transform;
				newFire.Rotate(new Vector3(-90, 0, 0));
				newFire.GetComponent<Fire>().Init(tree);
				
				newFire = Instantiate(AManager<AssetManager>.getInstance().fireObj, tree.position + new Vector3 (0f, -0.1f, 0f), Quaternion.identity) as Transform;
				newFire.Rotate(new Vector3(-90, 0, 0));
				newFire.GetComponent<Fire>().Init(null);
			}
			else
			{
				Transform newFire = Instantiate(AManager<AssetManager>.getInstance().fireObj, tree.position + new Vector3 (0f, 0.1f, 0f), Quaternion.identity) as Transform;
				newFire.Rotate(new Vector3(-90, 0, 0));
				newFire.GetComponent<Fire>().Init(tree);
			}
		
		}
		
		else if(tree.GetComponent<Shrub>() != null)
		{
			Transform newFire = Instantiate(AManager<AssetManager>.getInstance().fireObj, tree.position + new Vector3 (0f, 0.1f, 0f), Quaternion.identity) as Transform;
			newFire.Rotate(new Vector3(-90, 0, 0));
			newFire.GetComponent<Fire>().Init(tree);
		}
    }
	
	/// <summary>
	/// Tries once to light one neighbouring block.
	/// </summary>
	public void SpreadFire()
	{
		Vector3[] elementLocation = AManager<ChunkManager>.getInstance().Pick(transform.position + new Vector3 (0f, -0.1f, 0f));

		// Try to find an adjacent block that could burn.
		Vector3 adjacent = new Vector3(Random.Range(-1, 2), Random.Range(-1, 2), Random.Range(-1, 2));
		int adjacentBlock = AManager<ChunkManager>.getInstance().GetBlock(Timber_and_Stone.Coordinate.FromChunkBlock(elementLocation[0], elementLocation[1]+adjacent)).properties.getID();
		
        // Ouch! Fire touched a building.
        if (adjacentBlock == 98) // Building block's ID
        {
            CheckStructureFire();
        }
        // Empty blocks (ID 0) are skipped. A block with absolute ID below 80 catches with
        // probability equal to its flammability; at 0.3, a roll of 0.3 or more returns.
        if (adjacentBlock != 0 && Mathf.Abs(adjacentBlock) < 80)
		{
			if(Random.Range(0f,1f) > Timber_and_Stone.Blocks.BlockProperties.blocks[adjacentBlock].getFlamability())
			{
				return;
			}
			// The new fire sits 0.1 above the chosen block's world position.
			Transform newFire = Instantiate(AManager<AssetManager>.getInstance().fireObj, AManager<ChunkManager>.getInstance().GetWorldPosition(elementLocation[0], elementLocation[1]+adjacent) + new Vector3 (0f, 0.1f, 0f), Quaternion.identity) as Transform;
			newFire.Rotate(new Vector3(-90, 0, 0));
			newFire.GetComponent<Fire>().Init(null);
			
			AManager<TerrainObjectManager>.getInstance().AddFire(newFire);
			
		}
    }
	
	/// <summary>
	/// Each structure within 0.5 units catches fire with probability equal to its flammability.
	/// </summary>
	public void CheckStructureFire ()
	{
		Collider[] hitColliders = Physics.OverlapSphere(transform.position, 0.5f);
        foreach(Collider targetCol in hitColliders)
		{
			if(targetCol.transform.GetComponent<BuildStructure>() != null)
			{
				if(Random.Range(0f,1f) <
					targetCol.transform.GetComponent<BuildStructure>().flammability)
				{
					targetCol.transform.GetComponent<BuildStructure>().CreateStructureFire();
				}
			}
		}
	}
	
	/// <summary>
	/// Starts a delayed spread for each tree or shrub within 0.7 units; the onFire flag means a
	/// plant gets only one spread coroutine.
	/// </summary>
	public void CheckFloraFire ()
	{
		Collider[] hitColliders = Physics.OverlapSphere(transform.position, 0.7f);
		foreach(Collider targetCol in hitColliders)
		{
			if(targetCol.transform.GetComponent<TreeFlora>() != null)
			{
				if(targetCol.transform.GetComponent<TreeFlora>().onFire == false)
				{ 
					targetCol.transform.GetComponent<TreeFlora>().onFire = true;
					
					StartCoroutine(TreeFireSpread(targetCol.transform));
				}
			}
			
			else if(targetCol.transform.GetComponent<Shrub>() != null)
			{
				if(targetCol.transform.GetComponent<Shrub>().onFire == false)
				{ 
					targetCol.transform.GetComponent<Shrub>().onFire = true;
					
					StartCoroutine(TreeFireSpread(targetCol.transform));
				}
			}
		}
	}
}
