/*
 * Opens or shuts the parent's door animation according to an occupied flag set by trigger
 * contacts, and turns hostile walkers that touch a built door into door breakers. OnTriggerStay
 * sets the flag for friendly units and for animals that follow a unit, OnTriggerExit clears it,
 * and Update plays the matching clip.
 */
using UnityEngine;

public class Door : MonoBehaviour
{
    public bool occupied = false;
    public bool isBuilt=false;

    void Start()
    {

    }

    void Update()
    {
        // The 0.1-second crossfade is requested every frame while built, so the clip keeps
        // following the current flag.
        if (isBuilt)
        {
            if (occupied)
            {
                transform.parent.animation.CrossFade("open", 0.1f);
            }
            else
            {
                transform.parent.animation.CrossFade("shut", 0.1f);

            }

        }
    }

    public void OnTriggerStay(Collider other)
    {
        if (other.transform.tag == "ControllableUnit" || other.transform.tag == "Merchant" || other.transform.tag== "Mule")
        {
            occupied = true;
        }
        if (other.transform.tag == "Chicken" || other.transform.tag == "Boar" || other.transform.tag == "Sheep")
        {
            // These animals hold the door open only while they follow a unit.
            if (other.GetComponent<WildFauna>().unitToFollow != null)
            {
                occupied = true;
            }
        }
        if (isBuilt )
        {
            if (other.transform.tag == "Skeleton" || other.transform.tag == "Spider"|| other.transform.tag == "Goblin" || other.transform.tag == "Wolf")
            {
                // A D6X1 door that EnemyCheck accepts and nobody holds is attacked by any walking
                // enemy in its trigger: the enemy's path is dropped, it squares up, faces the
                // parent and targets it.
                if (transform.parent.GetComponent<BuildStructure>().shape == "D6X1" &&transform.parent.GetComponent<BuildStructure>().EnemyCheck(other.transform) && !occupied && other.GetComponent<Enemy>().action=="walking")
                {
                    other.GetComponent<Enemy>().path.Clear();
                    other.GetComponent<Enemy>().SquareUp(true);
                    other.GetComponent<Enemy>().LookAtIgnoreHeight(transform.parent.position);
                    other.GetComponent<Enemy>().action = "breaking";
                    other.GetComponent<Enemy>().smashDoor = true;
                    other.GetComponent<Enemy>().target = transform.parent.transform;
                }
                else if (Vector3.Distance(transform.parent.position, other.transform.position) < 0.3f && other.GetComponent<Enemy>().action == "walking")
                {
                    other.GetComponent<Enemy>().path.Clear();
                    other.GetComponent<Enemy>().SquareUp(true);
                    other.GetComponent<Enemy>().LookAtIgnoreHeight(transform.parent.position);
                    other.GetComponent<Enemy>().action = "breaking";
                    other.GetComponent<Enemy>().smashDoor = true;
                    other.GetComponent<Enemy>().target = transform.parent.transform;
                    occupied = false;
                }
            }
        }
    }

    public void OnTriggerExit(Collider other)
    {
        // Any friendly unit or listed animal leaving clears the flag, even when others remain;
        // their next OnTriggerStay sets it again.
        if (other.transform.tag == "ControllableUnit" || other.transform.tag == "Merchant"|| other.transform.tag == "Mule" || other.transform.tag == "Chicken" || other.transform.tag == "Boar" || other.transform.tag == "Sheep")
        {
            occupied = false;
        }
    }


}
