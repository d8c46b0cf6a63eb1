using System;
using System.Text.RegularExpressions;
using Xunit;

[Collection("Game")]
public class CraftingTests
{
	// The last number the watched-resource column showed.
	static string Watched(string printed)
	{
		return Regex.Match(printed, @"Label 1182,120,78,26 (\d+)", RegexOptions.RightToLeft).Groups[1].Value;
	}

	[Fact]
	public void StorageAndResourcesMenusShowTheCountsAndKeepTheWatchBuyAndSellLists()
	{
		var printed = Game.Run("new-game.txt", "crafting-resources.txt");
		Assert.Contains("Label 412,184,200,26 Wood\n", printed.Replace("\r", ""));
		Assert.Contains("Label 412,184,144,26 60/200", printed);
		Assert.Contains("Label 412,112,144,26 54/200", printed);
		Assert.Contains("Label 780,140,200,26 Raw Stone", printed);
		Assert.Contains("Label 742,140,116,26 40", printed);
		Assert.Contains("Label 742,172,116,26 60", printed);
		Assert.Equal("60", Watched(printed));
		foreach (var x in new[] { 902, 1042, 1178 })
			Assert.Contains("Toggle:on " + x + ",189,100,24", printed);
	}

	[Fact]
	public void QueueRemovesOnlyTheSelectedGroupKeepsTheStockAndWaitsForTheWorkshop()
	{
		var game = new InProcessGame();
		game.Play("new-game.txt", "crafting-queue.txt");
		// The Timber waits for its workshop, while a carpenter crafts a Club to keep one in storage and takes it there
		var stores = game.Manager("ResourceManager").materials;
		game.Until(() => stores[109] >= 1, 200);
		Assert.True((int)stores[109] >= 1, "a Club is in storage");
		game.Play("screen");
		var printed = game.log.ToString();
		Assert.Contains("Label 578,40,144,26 Club x2", printed);
		Assert.Contains("Label 900,268,328,26 No Workshop", printed);
		Assert.Contains("Label 900,268,328,26 Timbering Bench", printed);
		Assert.Contains("Label 578,64,144,26 Timber x4", printed);
		var removed = printed.IndexOf("Label 578,40,144,26 Timber x4");
		Assert.True(removed > 0);
		Assert.DoesNotContain("Empty", printed.Substring(removed));
		Assert.DoesNotContain("Club x", printed.Substring(removed));
		Assert.Equal("1", Watched(printed));
		game.Unload();
	}

	[Fact]
	public void WorkshopCraftsTimberAndTheWoodPileIsUpgraded()
	{
		var game = new InProcessGame();
		game.Play("new-game.txt");
		game.Place("Timbering Bench", "crafting-bench.txt");
		game.Place("Wood Pile", "crafting-pile.txt");
		game.Play("crafting-workshop.txt");
		// The builder builds the bench and the pile (the wagon and the pile hold 300 wood), the carpenter crafts the timber at the bench and takes it to the stores
		var stores = game.Manager("ResourceManager");
		game.Until(() => stores.GetStorageCap(2) >= 300f && stores.materials[40] >= 4, 300);
		Assert.True((bool)(stores.GetStorageCap(2) >= 300f), "the wood pile is built");
		Assert.True((bool)(stores.materials[40] >= 4), "the timber is in the stores");
		// A Stone Hammer in the stores, as a blacksmith would forge it: the upgrade takes one from there, and of the settlers' two one may have broken in the building and the other be in the builder's hand
		stores.AddResource(67, 1);
		// Storage open; the wood pile selected (a settler walking over it may take the click: then it is clicked again), "Upgrade storage." ticked
		game.Play("click 484 20", "frames 2");
		game.Until(() => game.Play("mouse @ -1.9 0.7 -0.1", "frames 2", "click @ -1.9 0.7 -0.1", "frames 3", "screen").Contains("Upgrade storage."), 10);
		game.Play("mouse 568 416", "frames 2", "click 568 416", "frames 3");
		// A settler upgrades the pile to a wood shed: 400 wood
		game.Until(() => stores.GetStorageCap(2) >= 400f, 150);
		Assert.True((bool)(stores.GetStorageCap(2) >= 400f), "the wood pile is upgraded");
		game.Play("screen");
		var printed = game.log.ToString();
		Assert.Matches(@"Current Storage: \d+ / 300", printed);
		Assert.Equal("4", Watched(printed));
		Assert.Matches(@"Label 412,184,144,26 \d+/400", printed);
		game.Unload();
	}

	[Fact]
	public void ASettlerTakesEachGoodToTheNearestStoreThatHoldsIt()
	{
		var game = new InProcessGame();
		game.Play("new-game.txt");
		game.Place("Wood Pile", "crafting-pile.txt");
		var stores = game.Manager("ResourceManager");
		game.Until(() => stores.GetStorageCap(2) >= 300f, 200);
		Assert.True((bool)(stores.GetStorageCap(2) >= 300f), "the wood pile is built");
		dynamic pile = null, wagon = null;
		foreach (var store in game.Manager("CraftingManager").storageStructures)
			if ((string)store.tag == "Wagon") wagon = store; else pile = store;
		// Jory, the builder, stands by the pile he built, with wood and wheat in his hands: only the wagon holds wheat
		dynamic jory = game.Manager("UnitManager").playerUnits[0];
		Func<dynamic, float> distance = store => (float)(jory.transform.position - store.transform.position).magnitude;
		Assert.True(distance(pile) < distance(wagon), "the pile is nearer");
		jory.inventory.Add(3, 4);
		jory.inventory.Add(13, 4);
		// Tired, he empties his hands before he sleeps: the wood into the pile, then the wheat into the wagon
		jory.fatigue = 0.1f;
		for (int i = 0; i < 600 && (int)jory.inventory.Quantity(3) > 0; i++)
			game.Play("frames 3");
		Assert.Equal(0, (int)jory.inventory.Quantity(3));
		Assert.True(distance(pile) < distance(wagon), "he left the wood at the pile");
		Assert.Equal(4, (int)jory.inventory.Quantity(13));
		game.Until(() => (int)jory.inventory.Quantity(13) == 0, 60);
		Assert.Equal(0, (int)jory.inventory.Quantity(13));
		game.Unload();
	}
}
