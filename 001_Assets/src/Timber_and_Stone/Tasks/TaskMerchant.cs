/*
 * Visiting-merchant behaviour: a unit walks onto the road network, follows roads to the hall,
 * holds rounds of buying from and then selling to a player Trader standing in the hall, and
 * finally leaves the map by road. Each round interrupts the trader with a TaskTrade, has
 * MerchantBuy or MerchantSell post one offer to GUIManager.merchantTrade, waits six seconds and
 * interrupts the trader again. The two resource sets keep a resource from being offered twice in
 * one visit. cleanup destroys the unit, so the merchant is removed however the task ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Timber_and_Stone.Profession.Human;
using Timber_and_Stone.Utility;
using UnityEngine;

namespace Timber_and_Stone.Tasks
{
    class TaskMerchant : ATask
    {
        public APlayableEntity unit { get; private set; }

        /// <summary>
        /// Filled by both methods; MerchantSell also skips any resource already in this set.
        /// </summary>
        private HashSet<Resource> resourcesBought;
        private HashSet<Resource> resourcesSold;

        public TaskMerchant(APlayableEntity unit)
        {
            this.unit = unit;
            this.name = "Being a merchant (like a boss)";
        }

        public override IEnumerable<ATask> task()
        {
            // Only a Male unit trades; gender is switched to Female on reaching the hall, so a
            // later run of this task for the same unit goes straight to leaving.
            if (unit.gender == APlayableEntity.Gender.Male)
            {
                resourcesBought = new HashSet<Resource>();
                resourcesSold = new HashSet<Resource>();

                // A zero direction asks whether the unit already stands on road; if not, it first
                // walks to any road coordinate.
                if (!AManager<ChunkManager>.getInstance().CheckForRoadBlock(unit.coordinate.chunk, unit.coordinate.block, Vector3.zero))
                {
                    Coordinate[] target = AManager<DesignManager>.getInstance().roadCoords.ToArray();
                    TaskSmartWalk path = new TaskSmartWalk(unit, delegate (Coordinate start)
                    {
                        var p = new TaskGetPathToBlock(start, target, unit.collider);
                        return p;
                    });

                    yield return path;
                }

                int attempts = 0;

                // Up to four tries to reach the hall by road, three seconds apart; after the
                // fourth failure the task ends and cleanup removes the unit.
                while (true)
                {
                    TaskMoveToHall task = new TaskMoveToHall(unit);
                    task.useOnlyRoads = true;

                    yield return task;

                    if (task.completedSuccessfully)
                    {
                        break;
                    }

                    yield return new TaskWait(3);

                    attempts++;

                    if (attempts >= 4)
                        yield break;
                }

                unit.gender = APlayableEntity.Gender.Female;

                if (GetTrader() == null && UnityEngine.Random.value < 0.6f)
                {
                    var noTraderText = new[] {
                        "An empty hall. Quite the welcome.", "Come, peruse my wares.", "Does no one wish to trade?",
                        "Please, empty your coffers in exchange for overpriced goods."
                    };

                    unit.setBubble(noTraderText.RandomElement());
                }

                // Range(3, 8) gives 3 to 7 and the loop counts down to 0 inclusive, so 4 to 8
                // rounds.
                for (int i = UnityEngine.Random.Range(3, 8); i >= 0; i--)
                {
                    var trader = GetTrader();

                    if (trader != null)
                    {
                        unit.LookAtIgnoreHeight(trader.transform.position);
                        trader.interruptTask(new TaskTrade(trader, unit));
                        MerchantBuy(trader);
                    }

                    yield return new TaskWait(6);

                    if (trader != null)
                        trader.interruptTask();
                }

                for (int i = UnityEngine.Random.Range(3, 8); i >= 0; i--)
                {
                    var trader = GetTrader();

                    if (trader != null)
                    {
                        unit.LookAtIgnoreHeight(trader.transform.position);
                        trader.interruptTask(new TaskTrade(trader, unit));
                        MerchantSell(trader);
                    }

                    yield return new TaskWait(6);

                    if (trader != null)
                        trader.interruptTask();
                }
            }

            yield return new TaskExitMapViaRoads(unit);
        }

        /// <summary>
        /// Returns the first living player unit with the Trader profession whose hall flag is set
        /// on the block at its block indices in the chunk one lower on y, or null.
        /// </summary>
        public APlayableEntity GetTrader()
        {
            for (int i = 0; i < AManager<UnitManager>.getInstance().playerUnits.Count; i++)
            {
                if (AManager<UnitManager>.getInstance().playerUnits[i].getProfession() is Trader && AManager<UnitManager>.getInstance().playerUnits[i].isAlive())
                {
                    Coordinate c = AManager<UnitManager>.getInstance().playerUnits[i].coordinate;
                    if (AManager<ChunkManager>.getInstance().chunkArray[c.chunk.x, c.chunk.y - 1, c.chunk.z].blocks[c.block.x, c.block.y, c.block.z].isHall)
                        return AManager<UnitManager>.getInstance().playerUnits[i];
                }
            }
            return null;
        }

        public override void cleanup()
        {
            base.cleanup();
            UnityEngine.Object.Destroy(unit.gameObject);
        }

        /// <summary>
        /// The merchant buys from the player's sellList. Money (index 55, named MONEY_INDEX in
        /// MerchantSell) and resources the player holds none of are skipped, and each resource is
        /// considered once per visit; a 30% roll declines it and still marks it.
        /// </summary>
        public void MerchantBuy(APlayableEntity trader)
        {
            if (AManager<ResourceManager>.getInstance().sellList.Count == 0)
            {
                trader.setBubble("I have nothing to sell.");
                return;
            }

            var randomResource = AManager<ResourceManager>.getInstance().sellList.RandomElement();

            if (AManager<ResourceManager>.getInstance().materials[randomResource.index] == 0 || randomResource.index == 55)
                return;

            if (resourcesBought.Contains(randomResource))
            {
                return;
            }

            if (UnityEngine.Random.value < 0.3f)
            {
                unit.setBubble("I'm afraid I have no use for " + randomResource.name + " at this time.");
                resourcesBought.Add(randomResource);
                return;
            }

            // Quantity runs from half the stock up to a random 50–90% of it, both rounded up; with
            // 10 in stock and a 0.7 roll that is 5 to 7, the +1 making the integer Range include
            // its top.
            int minQuantity = Mathf.CeilToInt(AManager<ResourceManager>.getInstance().materials[randomResource.index] * 0.5f);
            int maxQuantity = Mathf.CeilToInt(AManager<ResourceManager>.getInstance().materials[randomResource.index] * UnityEngine.Random.Range(0.5f, 0.9f));

            int quantity = UnityEngine.Random.Range(minQuantity, maxQuantity + 1);

            int traderLevel = trader.getProfession().getLevel();

            if (trader.preferences["trait.charismatic"])
            {
                traderLevel = Mathf.Min(traderLevel + 5, 20);
            }

            // Price factor is level / 20 + 0.2, capped at 1: level 10 pays 70% of value, level 16
            // or more full value. Charisma adds 5 levels, capped at 20.
            int originalCost = Mathf.CeilToInt(randomResource.value * quantity * Mathf.Min(1, (traderLevel / 20f + 0.2f)));

            // Refused when money storage cannot hold the coins the deal would pay out.
            if (Resource.FromID(55).StorageAvailable() < (originalCost * Resource.FromID(55).mass))
            {
                trader.setBubble("Our coffers can't hold that much coin.");
                return;
            }

            AManager<GUIManager>.getInstance().merchantTrade = new Trade(true, randomResource, quantity, originalCost);

            trader.getProfession().AddExperience(100);

            resourcesBought.Add(randomResource);
        }

        /// <summary>
        /// The merchant sells from the player's buyList. Money, resources already sold this visit
        /// and those bought this visit are skipped; a 20% roll reports being out of stock and marks
        /// the resource.
        /// </summary>
        public void MerchantSell(APlayableEntity trader)
        {
            if (AManager<ResourceManager>.getInstance().buyList.Count == 0)
            {
                trader.setBubble("I have nothing to buy.");
                return;
            }

            var randomResource = AManager<ResourceManager>.getInstance().buyList.RandomElement();

            if (resourcesSold.Contains(randomResource) || randomResource.index == 55)
                return;

            if (UnityEngine.Random.value < 0.2f)
            {
                unit.setBubble("I am all out of " + randomResource.name + ".");
                resourcesSold.Add(randomResource);
                return;
            }

            if (resourcesBought.Contains(randomResource))
            {
                return;
            }

            int traderLevel = trader.getProfession().getLevel();

            if (trader.preferences["trait.charismatic"])
            {
                traderLevel = Mathf.Min(traderLevel + 5, 20);
            }

            // Markup falls from 2 at level 0 to 1.5 at level 20.
            float modifier = 2 - (float)traderLevel / 40;
            int quantity = 1;

            const int MONEY_INDEX = 55;
            var availableMoney = AManager<ResourceManager>.getInstance().materials[MONEY_INDEX];

            // Armour, weapons and tools other than arrows and bolts come one at a time; everything
            // else is sized by the smaller of 75% of free storage in units and the amount the
            // player can pay for, times a random 0.5–1, truncated.
            if (randomResource.name.Contains("Arrows") || randomResource.name.Contains("Bolts") ||
                !(randomResource is Armor || randomResource is Weapon || randomResource is Tool))
            {
                var maxMoneyPercent = Mathf.Min(0.75f * randomResource.StorageAvailable() / randomResource.mass, availableMoney / (randomResource.value * modifier));
                quantity = (int)(maxMoneyPercent * UnityEngine.Random.Range(0.5f, 1.0f));
            }

            // Example: value 4, quantity 10 and level 20 give ceil(4 × 10 × 1.5) = 60.
            int originalCost = Mathf.CeilToInt(randomResource.value * quantity * modifier);

            // A zero quantity or cost, or a price above the money held, turns the offer into a
            // refusal and marks the resource.
            if (quantity <= 0 || originalCost <= 0 || originalCost > availableMoney)
            {
                Debug.Log(randomResource.name + " x" + quantity + " = " + originalCost + " / " + availableMoney);

                trader.setBubble("We cannot afford to purchase the " + randomResource.name + ".");
                resourcesSold.Add(randomResource);
                return;
            }

            AManager<GUIManager>.getInstance().merchantTrade = new Trade(false, randomResource, quantity, originalCost);

            trader.getProfession().AddExperience(100);

            resourcesSold.Add(randomResource);
        }
    }
}
