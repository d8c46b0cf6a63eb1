using Xunit;

[Collection("Game")]
public class DesignateTests
{
	[Fact]
	public void DesignMenuChopsMinesAndBuildsNearTheWagon()
	{
		var printed = Game.Run("new-game.txt", "designate-work.txt");
		Assert.Contains("Clear Cut", printed);
		Assert.Contains("Timber_and_Stone.Blocks.BlockStone", printed);
		Assert.Matches(@"Label [0-9.,]+ Raw Wood x[0-9]+", printed);
		Assert.Matches(@"Label [0-9.,]+ Dirt x[0-9]+", printed);
		Assert.Matches(@"Raw Stone\r?\n(Label [^\n]*Raw Stone\r?\n)*Label [0-9.,]+ 32\r?\n", printed);
	}

	[Fact]
	public void ForagerGathersBerriesOnceWildWheatIsTurnedOff()
	{
		var printed = Game.Run("new-game.txt", "designate-forage.txt");
		Assert.Contains("Toggle:off 382,138,350,24", printed);
		Assert.Matches(@"Label [0-9.,]+ Food x[0-9]+", printed);
	}
}
