/*
 * Gives human entities 100 hit points and a walk speed that depends on worn boots and on standing
 * in water.
 */
using Timber_and_Stone;
using Timber_and_Stone.Blocks;
using UnityEngine;

public class HumanEntity : APlayableEntity
{
	protected override void Awake()
	{
		base.Awake();
		maxHP = 100f;
		hitpoints = maxHP;
	}

	public override float getWalkSpeed()
	{
		float speed = 0.5f;
		Armor boots = armorBoots as Armor;
		if (boots != null && boots.speedMod != null)
		{
			speed *= boots.speedMod.Value;
		}
		// Example: a base of 0.5 with boots of 1.2, standing above water, gives 0.5 × 1.2 × 0.4 =
		// 0.24.
		if (AManager<ChunkManager>.getInstance().GetBlock(coordinate + Vector3i.down).properties is BlockWater)
		{
			speed *= 0.4f;
		}
		return speed;
	}
}
