using System;
using System.Collections;
using System.Linq;
using Xunit;

[Collection("Game")]
public class SceneTests
{
	[Fact]
	public void FrameCounterOptionDrawsTheFrameRateUnderTheTopBar()
	{
		var printed = Game.Run("scene-framerate.txt", "new-game.txt", "scene-framerate-play.txt");
		Assert.DoesNotContain("Exception", printed);
		// LastIndexOf keeps only the last screen printed after play.
		var screen = printed.Substring(printed.LastIndexOf("Label 10,51,300,26 Day 1"));
		foreach (var tab in new[] { "Units", "Storage", "Queue", "Resources", "Design" })
			Assert.Contains(",160,28 " + tab + "\n", screen);
		// The frame rate has two decimals and sits at y 82, under the tabs of the top bar.
		Assert.Matches(@"\nLabel 8,82,180,24 \d+\.\d\d\r?\n", screen);
	}

	[Fact]
	public void GoblinArchersShootAndAFireArrowStartsAFireThatSpreadsToTheVegetation()
	{
		var game = new InProcessGame();
		game.Play("new-game.txt");
		var units = game.Manager("UnitManager");
		dynamic wagon = ((IEnumerable)game.Manager("CraftingManager").builtStructures).Cast<dynamic>().First();
		// UnityEngine.Object is taken from the game's own load context; a type of the same name
		// loaded elsewhere would be a different type.
		var find = ((object)wagon.transform).GetType().Assembly.GetType("UnityEngine.Object").GetMethod("FindObjectsOfType", new[] { typeof(Type) });
		Func<string, dynamic[]> all = type => ((Array)find.Invoke(null, new object[] { ((object)wagon).GetType().Assembly.GetType(type) })).Cast<dynamic>().ToArray();
		bool shot = false, fireArrow = false, fire = false, flora = false;
		// A band of goblin archers (kinds 4 and 5) stands around the wagon every ten seconds until the vegetation burns
		for (int t = 0; t < 90 && !flora; t++)
		{
			// Four goblins of kinds 4, 5, 4, 5 stand 2.5 units right, left, behind and ahead of
			// the wagon, since 5*k - 12.5 gives -2.5 and 2.5 for k = 2 and 3.
			if (t % 10 == 0)
				for (int k = 0; k < 4; k++)
					units.AddEnemy("goblin", wagon.transform.position + wagon.transform.right * (k < 2 ? 2.5f - 5f * k : 0f) + wagon.transform.forward * (k < 2 ? 0f : 5f * k - 12.5f), false, 4 + k % 2);
			game.Play("frames 30");
			var arrows = all("Arrow").Where(a => a.shooter != null && a.shooter.tag == "Goblin").ToArray();
			shot |= arrows.Any(a => a.arrowWeapon.index == 99);
			fireArrow |= arrows.Any(a => a.arrowWeapon.index == 102);
			fire |= all("Fire").Length > 0;
			// This is assigned rather than accumulated, but the loop stops on the first true.
			flora = all("TreeFlora").Any(f => f.onFire) || all("Shrub").Any(f => f.onFire);
		}
		Assert.True(shot, "the goblins shoot arrows");
		Assert.True(fireArrow, "and fire arrows");
		Assert.True(fire, "a fire arrow starts a fire");
		Assert.True(flora, "the fire spreads to a shrub or tree");
		game.Unload();
	}

	[Fact]
	public void AGoblinAwayFromTheSettlementMakesCampAndItsFireBurnsDownAndGoes()
	{
		var game = new InProcessGame();
		game.Play("new-game.txt", "mouse 1231 61", "click 1231 61");
		var world = game.Manager("WorldManager");
		var units = game.Manager("UnitManager");
		// The position is boxed so that Activator builds the offset (10, 0, 10) as a vector of the
		// game's own type.
		object at = units.playerUnits[0].transform.position;
		// A goblin every minute, away from the settlement, until one makes camp (one may meet the settlers first and fall, or take to chopping)
		for (int i = 0; i < 600 && world.goblinFireObj == null; i++)
		{
			// A goblin is added once every 60 rounds of 30 frames, so up to ten goblins come in
			// 600 rounds.
			if (i % 60 == 0)
				units.AddEnemy("goblin", (dynamic)at + (dynamic)Activator.CreateInstance(at.GetType(), 10f, 0f, 10f), false, 0);
			game.Play("frames 30");
		}
		dynamic fire = world.goblinFireObj;
		Assert.True(fire != null, "the goblin makes camp");
		var light = fire.FindChild("Point light").light;
		game.Play("frames 30");
		Assert.InRange((float)light.range, 1f, 11.99f);
		for (int i = 0; i < 600 && fire != null; i++)
			game.Play("frames 30");
		Assert.True(fire == null, "the fire burns down and goes");
		// The fire throws nothing (a goblin left "chopping" at a target that is no tree throws in GoblinChop: the first commit's, left alone)
		Assert.DoesNotMatch(@"Exception.*\r?\n\s+at (BuildStructure|Fire)\.", game.log.ToString());
		game.Unload();
	}
}
