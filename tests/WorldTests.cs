using System.Linq;
using Xunit;

[Collection("Game")]
public class WorldTests
{
	[Fact]
	public void MusicPlaysTheIntroThenTheDaysClipsInTurn()
	{
		var sounds = Game.Run("new-game.txt", "world-music.txt").Split('\n').Where(l => l.StartsWith("Sound Managers ")).Select(l => l.Trim()).ToList();
		Assert.Equal(new[] { "Sound Managers introMusic0 0.5", "Sound Managers introMusic0 0.5" }, sounds.Take(2));
		var day = sounds.FindIndex(l => l.StartsWith("Sound Managers day"));
		Assert.True(day > 1, string.Join("\n", sounds));
		Assert.All(sounds.Skip(day), l => Assert.Matches(@"^Sound Managers day(Music|Stings)0 0\.5$", l));
	}
}
