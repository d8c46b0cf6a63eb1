using System.Text.RegularExpressions;
using Xunit;

[Collection("Game")]
public class InvasionTests
{
	[Fact]
	public void EnemiesInvadeAreSpottedAndFought()
	{
		var printed = Game.Run("new-game.txt", "invasion.txt");
		Assert.DoesNotContain("Exception", printed);
		Assert.Matches(new Regex(@"A (Wolf|Goblin|Skeleton|Spider|Necromancer) has been spotted by \w+\."), printed);
		Assert.Matches(new Regex(@"\w+ is slain by \w+\.|\w+ has died!|\w+ has killed a \w+\."), printed);
	}
}
