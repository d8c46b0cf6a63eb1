/*
 * Lets a built target catch arrows: each hit arrow sticks to it, its shooter gains experience and
 * the target takes damage.
 */
using System;
using Timber_and_Stone;
using UnityEngine;



public class ArcheryTarget : BuildStructure
{
	/*====================================
		OnTriggerEnter
		detects when an arrow triggers the object
	====================================*/
	public override void OnTriggerEnter(Collider collider)
	{
		base.OnTriggerEnter(collider);

		if(collider.tag=="Arrow")
		{
			if(transform.GetComponent<BuildStructure>().isBuilt)
			{
				// Parented before Stick, so Stick sees the target as the arrow's parent.
				collider.transform.parent=transform;
				collider.transform.GetComponent<Arrow>().Stick();
				
				//Experience
				Transform shooter=collider.transform.GetComponent<Arrow>().shooter;
				APlayableEntity servant=shooter.GetComponent<APlayableEntity>();
				if(servant!=null)
				{
					// Level 4 earns (20-4)*0.5 = 8; RoundToInt rounds halves to even, so level 7
					// earns 6.
					servant.getProfession().AddExperience( Mathf.RoundToInt((20-servant.getProfession().getLevel())*0.50f) );
				}

				// Integer Random.Range excludes its max, so the target takes 1 to 3 damage.
				GetComponent<BuildStructure>().TakeDamage(null,UnityEngine.Random.Range(1,4),0f);
			}
		}	
	}
}
