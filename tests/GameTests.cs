/*
 * Each test starts the game in a process of its own through Game.Run and checks only what it
 * printed: the main menu's labels, then the new-game script's refused name, chosen location and
 * the settled colony's first status lines.
 */
using System.IO;
using System.Linq;
using Xunit;

[Collection("Game")]
public class GameTests
{
	[Fact]
	public void MainMenuShowsItsEntriesAndExitEndsTheRun()
	{
		var lines = Game.Run("main-menu.txt").Split('\n');
		foreach (var entry in new[] { "New Game", "Load Game", "Options", "Controls", "Credits", "Exit" })
			Assert.Contains(lines, l => l.StartsWith("Label") && l.TrimEnd().EndsWith(" " + entry));
		Assert.Equal(lines.Count(l => l.Contains(" New Game")), lines.Count(l => l.StartsWith("Label") && l.Contains("New Game")));
		// Once the Exit lines have passed, no later line may show New Game, so the menu is not
		// drawn again.
		Assert.DoesNotContain(lines.SkipWhile(l => !l.Contains("Exit")).SkipWhile(l => l.Contains("Exit")), l => l.Contains("New Game"));
	}

	[Fact]
	public void NewGameRefusesABadNameThenSettlesTheColony()
	{
		var printed = Game.Run("new-game.txt");
		Assert.Contains("Settlement name cannot contain the following characters", printed);
		Assert.Contains("Selected Location:", printed);
		var inGame = printed.Substring(printed.LastIndexOf("Oakvale has been settled."));
		Assert.Contains("Day 1,", inGame);
		Assert.Contains("Game Speed: Normal.", inGame);
		Assert.Matches(@"Unit count:\r?\nLabel [0-9,]+ 6\r?\n", inGame);
	}
}
