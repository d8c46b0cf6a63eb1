/*
 * When a playable unit dies, strips its equipped tools and armor, sums their value (hand items on
 * the skip list add nothing), and adds a randomized fifth of that total to its inventory as
 * resource 18.
 */
using UnityEngine;
using System.Collections.Generic;

using Timber_and_Stone.API.Event;

namespace Timber_and_Stone {
public class VanillaEventHandler : IEventListener {

	public VanillaEventHandler(){

	}

	[EventHandler(Priority.Monitor)]
	public void onPlayableEntityDeath(EventDeathPlayableEntity evt){
		APlayableEntity entity = evt.getUnit();
		// Skips a null entity or one still alive.
		if(entity == null || entity.isAlive())
			return;
		
		// Only the hand slots check this list; worn armor always counts.
		HashSet<string> SKIP = new HashSet<string>();
		SKIP.Add("vanilla.tool.tongs.stone");
		SKIP.Add("vanilla.tool.hammer.stone");
		SKIP.Add("vanilla.tool.pick.stone");
		SKIP.Add("vanilla.tool.hoe.stone");
		SKIP.Add("vanilla.tool.axe.stone");
		SKIP.Add("vanilla.tool.handsaw.stone");
		SKIP.Add("vanilla.tool.crook");


		float tot_value = 0;
		{
			if(entity.weaponR is Tool || entity.weaponR is Armor){
				Resource weapon = entity.weaponR;
				if(!SKIP.Contains(weapon.uid))
					tot_value += weapon.value;
				entity.SetHandR(null);
			}
			if(entity.weaponL is Tool || entity.weaponL is Armor){
				Resource weapon = entity.weaponL;
				if(!SKIP.Contains(weapon.uid))
					tot_value += weapon.value;
				entity.SetHandL(null);
			}
			if(entity.armorHelm is Armor){
				tot_value += entity.armorHelm.value;
				entity.SetHelm(null);
			}
			if(entity.armorChest is Armor){
				tot_value += entity.armorChest.value;
				entity.SetChest(null);
			}
			if(entity.armorBoots is Armor){
				tot_value += entity.armorBoots.value;
				entity.SetBoots(null);
			}
		}
		// The sum of two values in [0,1] is divided by 4, so rand is in [0.75,1.25]; a total of
		// 100 yields 15 to 25, truncated.
		float rand = (UnityEngine.Random.value + UnityEngine.Random.value) / 4 + 0.75f; 
		entity.inventory.Add(Resource.FromID(18), (int)((tot_value / 5) * rand) );
		
	}
}

}
