using Xunit;

[Collection("Game")]
public class DefenceTests
{
	[Fact]
	public void InfantryStandsAtAGuardPosition()
	{
		var printed = Game.Run("new-game.txt", "defence-guard.txt");
		Assert.DoesNotContain("Exception", printed);
		var status = printed.Substring(printed.LastIndexOf("Settler - Joan"));
		Assert.Contains("Lv. 1 Infantry", status);
		Assert.Contains("> Guarding point", status);
	}
}
