/*
 * Contract for objects that take damage with a critical chance and report whether they are alive.
 */
using UnityEngine;

public interface IDamageable
{
	void TakeDamage(Transform damager, float damage, float critChance);
	bool isAlive();
}
