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
		var printed = Game.Run("new-game.txt", "crafting-queue.txt");
		Assert.Contains("Label 578,40,144,26 Club x2", printed);
		Assert.Contains("Label 900,268,328,26 No Workshop", printed);
		Assert.Contains("Label 900,268,328,26 Timbering Bench", printed);
		Assert.Contains("Label 578,64,144,26 Timber x4", printed);
		var removed = printed.IndexOf("Label 578,40,144,26 Timber x4");
		Assert.True(removed > 0);
		Assert.DoesNotContain("Empty", printed.Substring(removed));
		Assert.DoesNotContain("Club x", printed.Substring(removed));
		Assert.Equal("1", Watched(printed));
	}

	[Fact]
	public void WorkshopCraftsTimberAndTheWoodPileIsUpgraded()
	{
		var printed = Game.Run("new-game.txt", "crafting-workshop.txt");
		Assert.Matches(@"Current Storage: \d+ / 300", printed);
		Assert.Equal("4", Watched(printed));
		Assert.Matches(@"Label 412,184,144,26 \d+/400", printed);
	}
}
