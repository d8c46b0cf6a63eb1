using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

[Collection("Game")]
public class LivestockTests
{
	// Paused, the view scrolled to the animal: a click on it opens its window, whose button gives the order; then the view goes back where it was.
	static void Order(InProcessGame game, dynamic animal, string order)
	{
		var at = animal.transform.position;
		var point = string.Format(CultureInfo.InvariantCulture, "@ {0} {1} {2}", at.x, at.y, at.z);
		// Space pauses the game so the animal stays under the click.
		game.Play("key Space", "frames 1");
		var view = game.Manager("WorldManager").controllerObj.transform;
		var was = view.position;
		// The view is moved onto the animal so its point is on screen.
		view.position = at;
		// The 240 × 28 button whose label line ends with the order; the groups are its left and
		// top.
		var button = Regex.Match(game.Play("mouse " + point, "frames 1", "click " + point, "frames 2", "screen"), @"Button ([\d.]+),([\d.]+),240,28 \r?\n.* " + order + @"\r?\n");
		Assert.True(button.Success, order);
		// Offsets of 120 and 14 put the click inside the button: a button at 300,200 is clicked at
		// 420,214.
		var click = (int)double.Parse(button.Groups[1].Value, CultureInfo.InvariantCulture) + 120 + " " + ((int)double.Parse(button.Groups[2].Value, CultureInfo.InvariantCulture) + 14);
		game.Play("mouse " + click, "frames 1", "click " + click, "frames 2", "key Space", "frames 1");
		view.position = was;
	}

	[Fact]
	public void AHerderPensFeedsGathersAndSlaughtersADomesticatedChicken()
	{
		var game = new InProcessGame();
		game.Play("new-game.txt");
		game.Place("Workbench", "workbench.txt");
		game.Play("livestock-pen.txt");
		var time = game.Manager("TimeManager");
		var units = game.Manager("UnitManager");
		dynamic chicken = null, aldric = units.playerUnits[4], trough = null;
		foreach (dynamic animal in units.wildFaunaUnits)
			if (animal.tag == "Chicken" && (chicken == null || animal.position.magnitude < chicken.transform.position.magnitude))
				chicken = animal.GetComponent(((object)units).GetType().Assembly.GetType("WildFauna"));
		// wildFaunaUnits is searched by this transform to tell that the chicken is gone.
		var body = chicken.transform;
		Order(game, chicken, "Domesticate");
		Assert.True((bool)chicken.taggedDomesticated);
		// The herder takes the crook and herds it into the pen; then she is a miner again and a trough is placed
		for (int i = 0; i < 40 && !chicken.domesticated; i++)
			game.Play("frames 300");
		Assert.True((bool)chicken.domesticated);
		// The herder is a miner again; a trough is placed beside the workbench
		game.Play("click 320 20", "frames 3", "mouse 757 279", "click 757 279", "frames 3", "click 1083 54", "frames 2");
		game.Place("Feeding Trough", "livestock-trough.txt");
		// The forager harvests wild wheat until he carries enough to fill the trough; then he becomes the herder and fills it
		for (int i = 0; i < 60 && aldric.inventory.Quantity(13) < 19; i++)
			game.Play("frames 300");
		game.Play("livestock-herder.txt");
		// The builder has built the trough (it is listed once built)
		var troughs = game.Manager("CraftingManager").troughStructures;
		game.Until(() => troughs.Count > 0, 200);
		foreach (dynamic structure in troughs)
			trough = structure;
		Assert.True((object)trough != null, "the trough is built");
		for (int i = 0; i < 40 && trough.fuelLevel < 0.9f; i++)
			game.Play("frames 300");
		// In the pen, it eats from the trough hour by hour until it has goods to give
		float filled = trough.fuelLevel;
		Assert.InRange(filled, 0.9f, 1f);
		for (int i = 0; i < 30 && chicken.resourceCounter <= 1f && chicken.resourceCounter2 <= 1f; i++)
		{
			// The clock is set just past the next hour so the hourly checks run on the next frame:
			// at hour 7, time becomes 8.001.
			time.time = time.hour + 1.001f;
			game.Play("frames 1");
		}
		Assert.True((bool)(trough.fuelLevel < filled), "it ate");
		for (int i = 0; i < 20 && chicken.resourceCounter2 > 1f; i++)
			game.Play("frames 300");
		// Still inside the pen's bounds.
		Assert.InRange((float)chicken.transform.position.x, -1.0f, -0.4f);
		Assert.InRange((float)chicken.transform.position.z, -0.4f, 0.2f);
		var stores = game.Manager("ResourceManager").materials;
		int stored = stores[6];
		Order(game, chicken, "Slaughter");
		for (int i = 0; i < 20 && units.wildFaunaUnits.Contains(body); i++)
			game.Play("frames 300");
		Assert.False((bool)units.wildFaunaUnits.Contains(body), "slaughtered");
		var log = game.Play("mouse 200 600", "frames 1", "screen");
		Assert.Matches((string)aldric.unitName + @" gathered \d+ \w+ from Chicken", log);
		Assert.Matches((string)aldric.unitName + @" gathered \d+ Bones\.", log);
		// Tired, he empties his hands: the bones reach the stores
		aldric.fatigue = 0.1f;
		for (int i = 0; i < 60 && (int)aldric.inventory.Quantity(6) > 0; i++)
			game.Play("frames 30");
		Assert.True((int)stores[6] > stored, "the bones are in the stores");
		game.Unload();
	}

	[Fact]
	public void TwoHerdersKeepOneTroughFilledOneAtATime()
	{
		var game = new InProcessGame();
		// A Feeding Trough beside the wagon; the third and fifth settlers become Herders; wheat in the stores, as a farmer would harvest it
		game.Play("new-game.txt");
		game.Place("Feeding Trough", "livestock-trough.txt");
		game.Play("click 320 20", "frames 3", "mouse 667 279", "click 667 279", "frames 3", "mouse 667 343", "click 667 343", "frames 3", "click 1083 54", "frames 2");
		game.Manager("ResourceManager").AddResource(13, 40);
		dynamic units = game.Manager("UnitManager"), troughs = game.Manager("CraftingManager").troughStructures, trough = null;
		game.Until(() => troughs.Count > 0, 200);
		foreach (dynamic structure in troughs)
			trough = structure;
		Assert.True(trough != null, "the trough is built");
		int filling = 0;
		// filling keeps the most herders seen filling at one moment; 1 means it was filled and
		// never by two at once.
		game.Until(() =>
		{
			int now = 0;
			foreach (dynamic unit in units.playerUnits)
				if (((string)unit.getWhatImDoing()).Contains("Filling trough")) now++;
			filling = Math.Max(filling, now);
			return trough.fuelLevel >= 0.9f;
		}, 300);
		Assert.True((bool)(trough.fuelLevel >= 0.9f), "the trough is filled");
		Assert.Equal(1, filling);
		Assert.DoesNotContain("Exception", game.log.ToString());
		game.Unload();
	}

	[Fact]
	public void ACarpenterBelowLevelThreeTrainsAtTheWorkbenchAndKeepsThePreferenceThroughASave()
	{
		var game = new InProcessGame();
		game.Play("new-game.txt", "livestock-train.txt");
		game.Place("Workbench", "workbench.txt");
		// The builder builds the workbench; the fourth settler, Joan, trains at it until she is a level 3 carpenter
		dynamic joan = game.Manager("UnitManager").playerUnits[3];
		game.Until(() => joan.getProfession().getLevel() >= 3, 300);
		Assert.True((bool)(joan.getProfession().getLevel() >= 3), "she reaches level 3");
		// The log with the mouse over it; the escape menu saves the game
		game.Play("mouse 200 600", "frames 1", "screen", "saves-save.txt");
		var played = game.log.ToString();
		// The game is unloaded first; its save was written under the test's working directory and
		// is then moved into a fresh folder for a separate run.
		game.Unload();
		// The expected text joins its lines with "\n" alone.
		Assert.Contains("Toggle:on 382,114,350,24 \nLabel 406,116,326,26 Train under level 3.", played);
		Assert.Contains("Level Up! Joan is now a Lv. 3 Carpenter.", played);
		// The save loaded in a game of its own
		var folder = Directory.CreateTempSubdirectory("game").FullName;
		Directory.CreateDirectory(Path.Combine(folder, "saves"));
		File.Move(Path.Combine("saves", "Oakvale.tass.gz"), Path.Combine(folder, "saves", "Oakvale.tass.gz"));
		var loaded = Game.RunIn(folder, "livestock-train-load.txt");
		Assert.Contains("Settler - Joan", loaded);
		Assert.Contains("Toggle:on 382,114,350,24 \nLabel 406,116,326,26 Train under level 3.", loaded);
	}
}
