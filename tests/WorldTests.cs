using System.Linq;
using Xunit;

[Collection("Game")]
public class WorldTests
{
	[Fact]
	public void MusicPlaysTheIntroThenTheDaysClipsInTurn()
	{
		var menu = Game.Run("world-music-menu.txt").Split('\n').Where(l => l.StartsWith("Sound Managers ")).Select(l => l.Trim()).ToList();
		Assert.All(menu, l => Assert.Matches(@"^Sound Managers introMusic\d 0\.5$", l));
		// The first two sound lines name the same intro clip.
		Assert.Equal(menu[0], menu[1]);
		// At least one line differs from the one before it, so a second intro clip follows the
		// first.
		Assert.True(menu.Where((l, i) => i > 0 && l != menu[i - 1]).Any(), "another intro clip follows the first: " + string.Join("\n", menu));
		var game = new InProcessGame();
		game.Play("new-game.txt", "world-music.txt");
		// The music manager's rolls draw on the random numbers that the settlers' work draws on too, which the threaded path finding orders: sampled until the day's music comes
		for (int i = 0; i < 40 && !game.log.ToString().Contains("Sound Managers day"); i++)
			game.Play("frames 300", "sound");
		// Two more samples after the first day clip, so the clips that follow it are checked too.
		game.Play("frames 300", "sound", "frames 300", "sound");
		var sounds = game.log.ToString().Split('\n').Where(l => l.StartsWith("Sound Managers ")).Select(l => l.Trim()).ToList();
		Assert.Matches(@"^Sound Managers introMusic\d 0\.5$", sounds[0]);
		Assert.Equal(sounds[0], sounds[1]);
		var day = sounds.FindIndex(l => l.StartsWith("Sound Managers day"));
		// Greater than 1 keeps both intro lines ahead of the first day clip.
		Assert.True(day > 1, string.Join("\n", sounds));
		Assert.All(sounds.Skip(day), l => Assert.Matches(@"^Sound Managers day(Music|Stings)\d 0\.5$", l));
		game.Unload();
	}
}
