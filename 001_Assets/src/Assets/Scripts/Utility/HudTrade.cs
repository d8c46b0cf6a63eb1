/*
 * Bundles one trade as passed to the constructor: whether the player sells, which resource, how
 * much, and its value.
 */
using UnityEngine;

public class Trade
{
    public bool playerSell;
    public Resource resource;
    public int amount;
    public int value;

    public Trade(bool playerSelling, Resource resource, int amount, int value)
    {
        playerSell = playerSelling;
        this.resource = resource;
        this.amount = amount;
        this.value = value;
    }
}
