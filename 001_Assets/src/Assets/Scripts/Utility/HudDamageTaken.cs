/*
 * Stores one hit's damage, its critical flag, a counter starting at 2, and a random screen offset.
 */
using UnityEngine;

public class DamageTaken
{
    public int damage;
    public float counter = 2f;
    public Vector2 screenOffset;
    public bool critical;
    public DamageTaken(int damage, bool crit)
    {
        critical = crit;
        this.damage = damage;
        screenOffset = new Vector2(Random.Range(15, 30), Random.Range(0, -20));
        // Integer Range(0,2) yields 0 or 1, so x flips sign half the time.
        if (Random.Range(0,2) == 0) screenOffset.x *= -1;
    }
}
