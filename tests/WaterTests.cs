using Xunit;

[Collection("Game")]
public class WaterTests
{
	[Fact]
	public void MiningATrenchAtTheBeachLetsTheSeaFlowIn()
	{
		var output = Game.Run("water-coast.txt", "water-trench.txt");
		Assert.Contains("Dig / Mine", output);
		Assert.Contains("Block touching Water", output);
		Assert.DoesNotContain("Exception", output);
	}
}
