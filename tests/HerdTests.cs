using System.Text.RegularExpressions;
using Xunit;

[Collection("Game")]
public class HerdTests
{
	[Fact]
	public void TheForagerHuntsAnAnimalWithTheKnifeAndLootsIt()
	{
		var printed = Game.Run("new-game.txt", "herd-hunt.txt");
		Assert.DoesNotContain("Exception", printed);
		var forager = Regex.Match(printed, @"Settler - (\w+)").Groups[1].Value;
		var inGame = printed.Substring(printed.IndexOf("has been settled."));
		Assert.Matches(new Regex(forager + @" gathered \d+ Food\."), inGame);
		Assert.Matches(new Regex(forager + @" gathered \d+ Bones\."), inGame);
	}
}
