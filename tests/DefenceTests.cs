using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

[Collection("Game")]
public class DefenceTests
{
	[Fact]
	public void InfantryStandsAtAGuardPosition()
	{
		var game = new InProcessGame();
		game.Play("new-game.txt", "defence-guard.txt");
		dynamic edwin = null;
		foreach (var unit in game.Manager("UnitManager").playerUnits)
			if ((string)unit.unitName == "Edwin") edwin = unit;
		// He takes up the guard position once his work in hand is done, walks to a spot within its radius and stands there
		game.Until(() => ((string)edwin.getWhatImDoing()).StartsWith(" > Guarding point > Waiting"), 120);
		Assert.StartsWith(" > Guarding point > Waiting", (string)edwin.getWhatImDoing());
		game.Play("screen");
		var printed = game.log.ToString();
		Assert.DoesNotContain("Exception", printed);
		var status = printed.Substring(printed.LastIndexOf("Settler - Edwin"));
		Assert.Contains("Lv. 3 Infantry", status);
		Assert.Contains("> Guarding point", status);
		game.Unload();
	}

	// The screen point where the main camera shows the unit's feet, as the run script writes it.
	static string At(dynamic unit)
	{
		return string.Format(CultureInfo.InvariantCulture, "@ {0} {1} {2}", (float)unit.transform.position.x, (float)unit.transform.position.y + 0.05f, (float)unit.transform.position.z);
	}

	// A point of the game's world beside the unit.
	static object Near(dynamic unit, float x, float z)
	{
		object position = unit.transform.position;
		return (dynamic)position + (dynamic)Activator.CreateInstance(position.GetType(), x, 0f, z);
	}

	static float Distance(dynamic unit, dynamic point)
	{
		return (float)(unit.transform.position - point).magnitude;
	}

	[Fact]
	public void WolvesAtTheSettlementAreSpottedFoughtAndADeadOnesBodyIsLooted()
	{
		var game = new InProcessGame();
		game.Play("new-game.txt");
		var units = game.Manager("UnitManager");
		dynamic jory = units.playerUnits[0], forager = units.playerUnits[4];
		dynamic wolf = units.AddEnemy("wolf", Near(jory, 0.4f, 0.4f), false, -1).GetComponent(((object)units).GetType().Assembly.GetType("Enemy"));
		units.AddEnemy("wolf", Near(jory, 0.6f, 0.4f), false, -1);
		float lowest = 100f;
		for (int i = 0; i < 60 && (bool)units.CheckForEnemies(); i++)
		{
			game.Play("frames 30");
			foreach (dynamic unit in units.playerUnits)
				lowest = Math.Min(lowest, (float)unit.hitpoints);
		}
		Assert.False((bool)units.CheckForEnemies(), "the settlers kill the wolves");
		Assert.True(lowest < 100f, "a wolf wounds a settler");
		var screen = game.Play("frames 1", "screen");
		Assert.Matches(@"A Wolf has been spotted by \w+\.", screen);
		Assert.Matches(@"Wolf is slain by \w+\.", screen);

		// The player opens the dead wolf's window and has its resources gathered: the forager loots the body, which then goes
		var stores = game.Manager("ResourceManager").materials;
		int fur = wolf.inventory.Quantity(11), held = forager.inventory.Quantity(11), stored = stores[11];
		for (int i = 0; i < 20 && !screen.Contains("Gather Resources"); i++)
			screen = game.Play("mouse " + At(wolf), "click " + At(wolf), "frames 10", "screen");
		Assert.Contains("Gather Resources", screen);
		var button = Regex.Match(screen, @"^Button ([\d.]+),([\d.]+),264,28 ?\r?\n(?=Label [\d.,]+ Gather Resources)", RegexOptions.Multiline);
		float x = float.Parse(button.Groups[1].Value, CultureInfo.InvariantCulture) + 130, y = float.Parse(button.Groups[2].Value, CultureInfo.InvariantCulture) + 14;
		game.Play(string.Format(CultureInfo.InvariantCulture, "mouse {0} {1}", x, y), string.Format(CultureInfo.InvariantCulture, "click {0} {1}", x, y), "frames 3");
		Assert.Equal(1, (int)units.gatherableEnemies.Count);
		for (int i = 0; i < 60 && (int)units.enemyUnits.Count == 2; i++)
			game.Play("frames 30");
		Assert.Equal(1, (int)units.enemyUnits.Count);
		// He may have left it in the stores already, on his way to his next work
		Assert.True(fur > 0 && (int)forager.inventory.Quantity(11) + (int)stores[11] >= held + stored + fur, "the wolf's fur is in the forager's hands or the stores");
		game.Unload();
	}

	[Fact]
	public void AWolfThatKillsASettlerFeastsOnTheBodyAndGoesOnToTheNext()
	{
		var game = new InProcessGame();
		game.Play("new-game.txt");
		var units = game.Manager("UnitManager");
		var type = ((object)units).GetType().Assembly.GetType("Enemy");
		dynamic jory = units.playerUnits[0], wolf = null, body = null;
		// Wounded settlers, the forager told to leave the dead alone, and a pack of wolves beside Jory
		foreach (dynamic unit in units.playerUnits)
			unit.hitpoints = 10f;
		units.playerUnits[4].preferences["preference.loot"] = false;
		for (int i = 0; i < 5; i++)
			units.AddEnemy("wolf", Near(jory, 0.4f, 0.1f * i), false, -1);
		for (int i = 0; i < 100 && body == null; i++)
		{
			game.Play("frames 10");
			foreach (dynamic unit in units.enemyUnits)
				if (unit.GetComponent(type).action == "feasting" && unit.GetComponent(type).target != null && unit.GetComponent(type).target.tag == "ControllableUnit")
					body = (wolf = unit.GetComponent(type)).target;
		}
		Assert.True(body != null, "a wolf kills a settler and feasts on her");
		for (int i = 0; i < 100 && body != null; i++)
			game.Play("frames 10");
		Assert.True(body == null, "the body is gone");
		for (int i = 0; i < 100 && (wolf.target == null || wolf.action != "walking" && wolf.action != "attacking"); i++)
			game.Play("frames 10");
		Assert.Equal("ControllableUnit", (string)wolf.target.tag);
		Assert.DoesNotContain("Exception", game.log.ToString());
		game.Unload();
	}

	[Fact]
	public void AForagerLootsADeadSettlerAndTakesHisGoodsToTheStores()
	{
		var game = new InProcessGame();
		game.Play("new-game.txt");
		var units = game.Manager("UnitManager");
		var stores = game.Manager("ResourceManager").materials;
		dynamic aldric = units.playerUnits[4], edwin = units.playerUnits[5];
		game.Until(() => (int)aldric.inventory.Quantity(13) > 0, 600);
		// Aldric, the forager, starves with the wheat he foraged in his hands
		int wheat = aldric.inventory.Quantity(13);
		Assert.True(wheat > 0, "Aldric forages wheat");
		aldric.hunger = 0.9999f;
		game.Play("frames 30");
		Assert.False((bool)aldric.isAlive());
		// The unit list makes Edwin (now its fifth row) the forager; with no knife, his preferences leave him only the looting.
		// He takes the wheat from Aldric's body, which then goes
		game.Play("click 320 20", "frames 3", "mouse 622 343", "click 622 343", "frames 3", "click 1083 54", "frames 3");
		Assert.Equal("Forager", (string)edwin.getProfession().getProfessionName());
		foreach (var work in new[] { "berries", "grass", "chicken", "boar", "sheep" })
			edwin.preferences["preference.hunt." + work] = false;
		for (int i = 0; i < 100 && (int)units.playerUnits.Count == 6; i++)
			game.Play("frames 30");
		Assert.Equal(5, (int)units.playerUnits.Count);
		Assert.True((int)edwin.inventory.Quantity(13) >= wheat, "Edwin holds Aldric's wheat");
		// Tired, he empties his hands into the stores before he sleeps
		int stored = stores[13];
		edwin.fatigue = 0.1f;
		for (int i = 0; i < 60 && (int)edwin.inventory.Quantity(13) > 0; i++)
			game.Play("frames 30");
		Assert.True((int)stores[13] >= stored + wheat, "Aldric's wheat is in the stores");
		game.Unload();
	}

	[Fact]
	public void SettlersWithNoMoraleLeftRunFromAHordeInsteadOfFightingIt()
	{
		var game = new InProcessGame();
		game.Play("new-game.txt");
		var units = game.Manager("UnitManager");
		dynamic jory = units.playerUnits[0];
		object centre = Near(jory, 1f, 1f);
		for (int i = 0; i < 9; i++)
			units.AddEnemy("skeleton", Near(jory, 0.8f + 0.2f * (i % 3), 0.8f + 0.2f * (i / 3)), false, -1);
		var runners = new Dictionary<dynamic, float>();
		for (int i = 0; i < 20 && runners.Count == 0; i++)
		{
			game.Play("frames 30");
			foreach (dynamic unit in units.playerUnits)
				if ((float)unit.morale < 0f && ((string)unit.getWhatImDoing()).StartsWith(" > Running for my life!"))
					runners[unit] = Distance(unit, centre);
		}
		Assert.NotEmpty(runners);
		// They run a few blocks from the horde (how long the walk takes varies with the path finding)
		game.Until(() => runners.All(r => Distance(r.Key, centre) > r.Value) && runners.Any(r => Distance(r.Key, centre) > r.Value + 1f), 60);
		Assert.All(runners, r => Assert.True(Distance(r.Key, centre) > r.Value, "she ran away from the horde"));
		Assert.Contains(runners, r => Distance(r.Key, centre) > r.Value + 1f);
		game.Unload();
	}
}
