/*
 * Flies a shot arrow forward each physics step, with a slight upward drift, until its position
 * falls in a non-empty block, then sticks it there. Bolts carrying weapon index 104, the index
 * Ballista gives its bolts, also damage that block and vanish once it breaks. Stick freezes the
 * arrow by removing its rigidbody and collider, and may spawn fire. RemoveArrow deletes the arrow
 * after a delay, along with any enemies parented to it.
 */
using System.Collections;
using System.Collections.Generic;
using Timber_and_Stone;
using Timber_and_Stone.Blocks;
using UnityEngine;



public class Arrow : MonoBehaviour
{

	public float arrowSpeed;
	public bool arrowStuck = false;
	public bool shot=false;
	public Transform shooter;
	public int baseDamage;

	public Weapon arrowWeapon;
	public Weapon bowWeapon;

	public Transform destroyBlockParticles;
	public Transform fireObj;

	/*====================================
		FixedUpdate
	====================================*/
	void FixedUpdate()
	{
		if(shot && !arrowStuck)
		{
			// Moves in local space; the 0.015 upward term adds a small rise per unit travelled
			// forward.
			transform.Translate((Vector3.forward+new Vector3(0,0.015f,0))*Time.deltaTime*arrowSpeed);

            // Pick turns the position into the pair of vectors that ChunkManager's block calls
            // take.
            Vector3[] worldVector = AManager<ChunkManager>.getInstance().Pick(transform.position);

            if (!AManager<ChunkManager>.getInstance().CheckEmpty(worldVector[0], worldVector[1], Vector3.zero, false, false))
            {
                Stick();

                if (arrowWeapon.index == 104)
                {
                    AManager<ChunkManager>.getInstance().DamageBlock(worldVector[0], worldVector[1], Vector3.zero, 5f);

                    if (AManager<ChunkManager>.getInstance().CheckEmpty(worldVector[0], worldVector[1], Vector3.zero, false, false))
                    {
                        StartCoroutine(RemoveArrow(0.1f));

                        Instantiate(destroyBlockParticles, transform.position, Quaternion.identity);
                    }
                }
            }

			
			// Runs on every flying step, so a new 10-second removal is scheduled each step; the
			// first one scheduled removes the arrow 10 seconds after it began flying.
			StartCoroutine(RemoveArrow(10.0f));
		}
	}

    //Stop the arrow and start a fire for burning arrows
    public void Stick()
    {
        arrowStuck = true;
        Destroy(rigidbody);
        Destroy(GetComponent<BoxCollider>());

        // Indices 102 and 110 start a fire where the arrow stops; 110 also destroys the arrow at
        // once.
        if (arrowWeapon.index == 102 || arrowWeapon.index == 110)
        {
            Transform objFire = Instantiate(fireObj, transform.position, Quaternion.identity) as Transform;
            objFire.Rotate(-90, 0, 0);

            // The parent can be null when the arrow stuck in a terrain block, so it is checked
            // before its tag.
            if (transform.parent != null)
            if (transform.parent.tag == "Tree" || transform.parent.tag == "Shrub")
            {
                objFire.GetComponent<Fire>().vegetationFire = true;
            }

            objFire.GetComponent<Fire>().Init(transform.parent);

            if (arrowWeapon.index == 110)
            {
                Destroy(gameObject);
            }
        }
    }

    //Delay removal and also remove enemies stucked on it
    public IEnumerator RemoveArrow(float removeDelay)
    {
        yield return new WaitForSeconds(removeDelay);

        // Enemies parented to the arrow go through UnitManager so they are unregistered before the
        // arrow is destroyed.
        foreach (Transform child in transform)
        {
            if (child.tag == "Goblin" || child.tag == "Wolf" || child.tag == "Skeleton" || child.tag == "Spider" || child.tag == "Necromancer")
            {
                AManager<UnitManager>.getInstance().RemoveEnemy(child);
            }
        }

        Destroy(gameObject);
    }
}
