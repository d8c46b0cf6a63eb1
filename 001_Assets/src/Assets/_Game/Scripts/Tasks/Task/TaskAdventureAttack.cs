/*
 * Performs one first-person attack, chosen by the equipped items. A sword or polearm in weaponR
 * runs a melee animation, arrow ammo in weaponR with a bow in weaponL fires an arrow, and anything
 * else falls back to an unarmed attack. Each attack is an iterator that yields null each frame. It
 * waits through a channel time, makes the hit or shot, then waits out the total time and sets
 * completedSuccessfully.
 */
using System.Collections.Generic;
using UnityEngine;
using Timber_and_Stone.Profession.Human;
using Timber_and_Stone.Utility;

namespace Timber_and_Stone.Tasks {
	public class TaskAdventureAttack : ATask {
		private APlayableEntity entity;
		
		public TaskAdventureAttack(APlayableEntity entity) {
			this.entity = entity;
			name = "First Person Attack";
		}
		
		public override IEnumerable<ATask> task() {
			// The base damage is 5 to 15, because the integer Range excludes 16.
			int damage = Random.Range(5, 16);
			
			if (entity != null) {
				Resource primaryResource = entity.weaponR != null ? entity.weaponR : null;
				Resource secondaryResource = entity.weaponL != null ? entity.weaponL : null;
				
				//Melee weapon: entity.weaponR = weapon, entity.weaponL = null;
				//Ranged weapon: entity.weaponR = ammo, entity.weaponL = weapon;
				
				if (primaryResource != null && primaryResource is Weapon) {
					Weapon primaryWeapon = (Weapon)primaryResource;
					// Adds 0.01 crit chance per profession level, so level 10 adds 0.1.
					float additionalCrit = entity.getProfession().getLevel() * 0.01f;
					
					switch (primaryWeapon.weaponType) {
					case EWeaponType.SWORD:
						return MeleeAttack("1hattack", primaryWeapon.range, damage + primaryWeapon.damageAdd, additionalCrit + primaryWeapon.criticalChance, 0.3f, 1.24f);
					case EWeaponType.POLEARM:
						return MeleeAttack("polearmattack", primaryWeapon.range, damage + primaryWeapon.damageAdd, additionalCrit + primaryWeapon.criticalChance, 0.4f, 1.34f);
					case EWeaponType.ARROW:
						if (secondaryResource != null && secondaryResource is Weapon && ((Weapon)secondaryResource).weaponType == EWeaponType.BOW) {
							return BowAttack(((Weapon)secondaryResource).range, damage);
						}
						// Arrows without a bow in weaponL fall through to the unarmed attack.
						break;
					}
				}
			}
			
			// The unarmed attack has range 0.3, damage 10 and no crit, and hits at 54% of a
			// 1.5-second swing.
			return MeleeAttack("workattack", 0.3f, 10, 0, 0.54f, 1.5f);
		}
		
		#region Animation Tasks
		// Important Note: The first frame of the animation should be the same as the last frame of the "idle" animation
		
		private IEnumerable<ATask> BowAttack(float range, float damage) {
			// Idle Animation should be running when this function is called, so that we don't need to deal with it later.
			if (entity == null) yield break;
			
			float elapsedTime = 0;
			float channelTime = 1.3f;
			float totalTime = 3.0f;
			
			// Turns the unit to the yaw of the adventurer camera.
			ControlPlayer cplayer = entity.faction as ControlPlayer;
			
			Vector3 euler;
			euler = entity.transform.eulerAngles;
			euler.y = cplayer.adventurerCam.eulerAngles.y;
			entity.transform.eulerAngles = euler;
			
			// animation
			entity.getModel().animation.CrossFade("shoot", 0.1f);
			entity.getModel().animation.CrossFadeQueued("idle", 0.1f, QueueMode.CompleteOthers);
			
			// Sounds
			entity.audio.clip = AManager<AssetManager>.getInstance().archerySFX.RandomElement();
			entity.audio.volume = AManager<Options>.getInstance().soundfxVolume;
			entity.audio.Play();
			
			
			// The arrow spawns after 1.3 seconds, 0.27 above the unit and 0.15 in front of it.
			while (elapsedTime < channelTime) {
				elapsedTime += Time.deltaTime;
				yield return null;
			}
			
			// Fire Arrow
			
			Arrow arrowObj = ((Transform)Object.Instantiate(AManager<AssetManager>.getInstance().humanArrow, entity.transform.position + new Vector3(0, 0.27f, 0) + 0.15f * entity.transform.forward, Quaternion.identity)).GetComponent<Arrow>();
			// Aims at a point one unit in front of the camera.
			arrowObj.transform.LookAt(cplayer.adventurerCam.position + cplayer.adventurerCam.forward);
			arrowObj.shooter = entity.transform;
			arrowObj.shot = true;
			arrowObj.arrowWeapon = (Weapon)entity.weaponR;
			arrowObj.bowWeapon = (Weapon)entity.weaponL;
			
			// With the Adventurer profession, accuracy is (20 - level)/4 in integer division, so
			// level 6 gives 3. Without it, accuracy stays 5.
			float accuracy = 5;
			
			AProfession p = entity.getProfession<Adventurer>();
			if (p != null) {
				accuracy = accuracy = (20 - p.getLevel()) / 4;
			}
			
			// A random roll, a tilt of up to accuracy + 0.1 degrees, then another roll. This
			// scatters the arrow in a random direction, at most that many degrees off its aim.
			arrowObj.transform.Rotate(0, 0, Random.Range(-180f, 180f), Space.Self);
			arrowObj.transform.Rotate(Random.Range(0, accuracy + 0.1f), 0, Random.Range(-180f, 180f), Space.Self);
			
			// elapsedTime keeps counting from the start, so the whole shot lasts 3 seconds.
			while (elapsedTime <= totalTime) {
				elapsedTime += Time.deltaTime;
				yield return null;
			}
			
			completedSuccessfully = true;
			yield return null;
			
		}
		/// <summary>
		/// This overload uses the clip's own length as the total time.
		/// </summary>
		private IEnumerable<ATask> MeleeAttack(string animation, float range, float damage, float critChance, float channelNormalized) {
			return MeleeAttack(animation, range, damage, critChance, channelNormalized, entity.getModel().animation[animation].length);
		}
		
		private IEnumerable<ATask> MeleeAttack(string animation, float range, float damage, float critChance, float channelNormalized, float totalTime) {
			AnimationState state = entity.getModel().animation[animation];
			IDamageable damageable = null;
			
			// A clip longer than totalTime is sped up to fit. For example, a length of 2.0 with a
			// total of 1.24 gives a speed of about 1.61. Shorter clips play at speed 1 and are not
			// slowed down.
			if (state.length > totalTime) {
				state.speed = state.length / totalTime;
			} else {
				state.speed = 1;
			}
			
			// The hit lands at this fraction of the played duration. A 1.24-second clip at speed 1
			// with 0.3 hits after 0.372 seconds.
			float channelTime = state.length / state.speed * channelNormalized;
			float elapsedTime = 0;
			
			// Stopping first makes the crossfade start the clip from its first frame, with idle
			// queued after it.
			entity.getModel().animation.Stop(animation);
			entity.getModel().animation.CrossFade(animation, 0.1f);
			entity.getModel().animation.CrossFadeQueued("idle", 0.1f, QueueMode.CompleteOthers);

			while (elapsedTime < channelTime) {
				elapsedTime += Time.deltaTime;
				yield return null;
			}
			
			// Attack!!
			RaycastHit hit;
			// Casts from the adventurer camera through the mouse, up to the weapon range. The
			// sound plays on any hit, but damage applies only when the collider has an
			// IDamageable.
			if (Physics.Raycast(AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().adventurerCam.camera.ScreenPointToRay(Input.mousePosition), out hit, range)) {
				damageable = (IDamageable)(hit.collider.GetComponent(typeof(IDamageable)));
				entity.audio.clip = AManager<AssetManager>.getInstance().meleeSFX.RandomElement();
				entity.audio.volume = AManager<Options>.getInstance().soundfxVolume;
				entity.audio.Play();
			}
			
			if (damageable != null) {
				damageable.TakeDamage(entity.transform, (int)(damage), critChance);
			}
			
			// There's a delay after the initial frame of contact.
			// Each attack should last at least as long as the forge weapon attack at their power (not speed)
			// Current attack on the model "1hattack" is 1.24s
			
			while (elapsedTime <= totalTime) {
				// Timing runs from the start of the swing, so the attack ends at totalTime and not
				// totalTime after the hit.
				elapsedTime += Time.deltaTime;
				yield return null;
			}
			
			completedSuccessfully = true;
			yield return null;
		}
		
		public override void cleanup() {
			base.cleanup();
		}
		#endregion
	}
}
