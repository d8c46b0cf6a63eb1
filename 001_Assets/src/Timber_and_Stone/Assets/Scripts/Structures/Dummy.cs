/*
 * Training target: a hit gives a playable attacker (20 − level) × 0.5 experience, rounded (level 6
 * earns 7), then the structure takes 1–3 damage and turns level to face the attacker.
 */
using UnityEngine;

public class Dummy : BuildStructure
{
    public override void TakeDamage(Transform damager, float damage, float critChance)
    {
        APlayableEntity destroyer = damager.GetComponent<APlayableEntity>();
        if (destroyer != null)
        {
            destroyer.getProfession().AddExperience(Mathf.RoundToInt((20 - destroyer.getProfession().getLevel()) * .5f));
        }
        base.TakeDamage(null, UnityEngine.Random.Range(1,4),0);
        Vector3 temp = damager.transform.position;
        temp.y = transform.position.y;
        transform.LookAt(temp);

    }
}
