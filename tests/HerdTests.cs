using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

[Collection("Game")]
public class HerdTests
{
	[Fact]
	public void TheForagerHuntsAnAnimalWithTheKnifeAndLootsIt()
	{
		var game = new InProcessGame();
		game.Play("new-game.txt", "herd-hunt.txt");
		// The first settler window in the log names the forager.
		var forager = Regex.Match(game.log.ToString(), @"Settler - (\w+)").Groups[1].Value;
		// He kills an animal and loots it: the log has what he gathered
		dynamic gui = game.Manager("GUIManager");
		var lines = gui.GetComponent(((object)gui).GetType().Assembly.GetType("NotificationWindow")).textLines;
		// The name comes from a \w+ match, so it holds no regex metacharacters.
		Func<string, bool> gathered = what => ((IEnumerable<string>)lines).Any(l => Regex.IsMatch(l, forager + @" gathered \d+ " + what + @"\."));
		game.Until(() => gathered("Food") && gathered("Bones"), 300);
		Assert.True(gathered("Food") && gathered("Bones"), forager + " looted an animal");
		// The log's lines fade after a while; the mouse over it shows them all
		game.Play("mouse 200 600", "frames 1", "screen");
		var printed = game.log.ToString();
		Assert.DoesNotContain("Exception", printed);
		// Only output from after settling is searched, so menu text cannot match.
		var inGame = printed.Substring(printed.IndexOf("has been settled."));
		Assert.Matches(new Regex(forager + @" gathered \d+ Food\."), inGame);
		Assert.Matches(new Regex(forager + @" gathered \d+ Bones\."), inGame);
		game.Unload();
	}
}
