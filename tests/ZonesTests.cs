using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

[Collection("Game")]
public class ZonesTests
{
	[Fact]
	public void WorkbenchIsBuiltByTheBuilderAndTheFarmerSowsTheWheatPlot()
	{
		var printed = Game.Run("new-game.txt", "zones-build-farm.txt");
		Assert.DoesNotContain("Exception", printed);
		var inGame = printed.Substring(printed.IndexOf("has been settled."));
		var placed = inGame.IndexOf("Cancel Construction");
		Assert.True(placed > 0 && inGame.IndexOf("Required Resources:") > placed);
		var built = inGame.IndexOf("Required Tool:", placed);
		Assert.True(built > 0 && inGame.IndexOf("Deconstruct", built) > 0);
		var seeds = Regex.Matches(inGame, @"Wheat Seed\r?\nLabel [\d,]+ (\d+)\r?$", RegexOptions.Multiline).Last();
		Assert.InRange(int.Parse(seeds.Groups[1].Value), 0, 19);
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
			at = inGame.IndexOf(message, at);
			Assert.True(at >= 0, message);
		}
		Assert.Single(Regex.Matches(inGame, @"^Label 12,(\d+),456,22 Invalid livestock designation\.\r?$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).Distinct());
		Assert.DoesNotContain("Invalid road designation.", inGame);
		Assert.DoesNotContain("Invalid hall designation.", inGame);
	}
}
