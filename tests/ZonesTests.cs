using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

[Collection("Game")]
public class ZonesTests
{
	[Fact]
	public void WorkbenchIsBuiltByTheBuilderAndTheFarmerSowsTheWheatPlot()
	{
		var game = new InProcessGame();
		game.Play("new-game.txt");
		game.Place("Workbench", "workbench.txt");
		game.Play("zones-build-farm.txt");
		// Its window while it waits for its builder (a settler walking over it may take the click, as the builder beside it may later: then it is clicked again)
		game.Until(() => game.Play("mouse @ -0.7 0.7 -1.1", "click @ -0.7 0.7 -1.1", "frames 2", "screen").Contains("Cancel Construction"), 10);
		// The builder builds the workbench; the farmer hoes the plot and sows a block of it with seeds from the stores
		dynamic workbench = null, farm = game.Manager("DesignManager").farmZones[0].GetComponent(((object)game.Manager("UnitManager")).GetType().Assembly.GetType("FarmDesignation"));
		game.Until(() =>
		{
			foreach (dynamic structure in game.Manager("CraftingManager").builtStructures)
				if (structure.structureName == "Workbench") workbench = structure;
			return workbench != null && workbench.isBuilt && farm.farmState.Contains(2);
		}, 120);
		Assert.True(workbench != null && (bool)workbench.isBuilt, "the workbench is built");
		Assert.True((bool)farm.farmState.Contains(2), "a block of the plot is sown");
		// Its window shows what a built workbench offers; then the stores' seeds
		game.Until(() => game.Play("mouse @ -0.7 0.7 -1.1", "click @ -0.7 0.7 -1.1", "frames 2", "screen").Contains("Required Tool:"), 10);
		game.Play("mouse 812 20", "click 812 20", "mouse 800 52", "click 800 52", "frames 2", "screen");
		var printed = game.log.ToString();
		Assert.DoesNotContain("Exception", printed);
		// Only text after the settling message is searched, so the menu's output cannot satisfy
		// the checks.
		var inGame = printed.Substring(printed.IndexOf("has been settled."));
		var placed = inGame.IndexOf("Cancel Construction");
		Assert.True(placed > 0 && inGame.IndexOf("Required Resources:") > placed);
		// Searching from the construction window makes the built window count only if it came
		// later.
		var built = inGame.IndexOf("Required Tool:", placed);
		Assert.True(built > 0 && inGame.IndexOf("Deconstruct", built) > 0);
		// Last() reads the most recently shown stores window.
		var seeds = Regex.Matches(inGame, @"Wheat Seed\r?\nLabel [\d,]+ (\d+)\r?$", RegexOptions.Multiline).Last();
		Assert.InRange(int.Parse(seeds.Groups[1].Value), 0, 19);
		game.Unload();
	}

	[Fact]
	public void FarmsRefuseRoadsStoneAndOverlapAndPensRefuseASlope()
	{
		var printed = Game.Run("new-game.txt", "zones-rules.txt");
		Assert.DoesNotContain("Exception", printed);
		var inGame = printed.Substring(printed.IndexOf("has been settled."));
		int at = 0;
		foreach (var message in new[] { "Farms cannot be built in road designations.", "Farms can only be designated on flat dirt and grass.",
			"Farming designations cannot overlap.", "Invalid livestock designation." })
		{
			// Each search starts where the previous message was found, so the messages must appear
			// in this order.
			at = inGame.IndexOf(message, at);
			Assert.True(at >= 0, message);
		}
		// Every refused livestock label sits at one same second coordinate.
		Assert.Single(Regex.Matches(inGame, @"^Label 12,(\d+),456,22 Invalid livestock designation\.\r?$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).Distinct());
		Assert.DoesNotContain("Invalid road designation.", inGame);
		Assert.DoesNotContain("Invalid hall designation.", inGame);
	}
}
