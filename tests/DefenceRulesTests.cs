using System.Collections.Generic;
using Xunit;

// Patrol routes, training and the ballista, set through the GUI and played in process (the test reads where a settler walks and what she gains).
[Collection("Game")]
public class DefenceRulesTests
{
	static dynamic Settler(InProcessGame game, string name)
	{
		foreach (dynamic unit in game.Manager("UnitManager").playerUnits)
			if (unit.unitName == name) return unit;
		return null;
	}

	static dynamic Built(InProcessGame game, string name)
	{
		foreach (dynamic structure in game.Manager("CraftingManager").builtStructures)
			if (structure.structureName == name) return structure;
		return null;
	}

	static dynamic Component(InProcessGame game, dynamic on, string type)
	{
		// The type is looked up by name in the game's own assembly, the one UnitManager comes
		// from; Assembly.GetType gives null for a name it does not know.
		return on.GetComponent(((object)game.Manager("UnitManager")).GetType().Assembly.GetType(type));
	}

	static string At(dynamic coordinate)
	{
		// Positions are compared as "x,y,z" strings of the absolute block coordinate, so a HashSet
		// matches a visited block exactly.
		return coordinate.absolute.x + "," + coordinate.absolute.y + "," + coordinate.absolute.z;
	}

	[Fact]
	public void AnInfantrySettlerWalksAPatrolRouteOfTwoPointsSetInTheDesignMenu()
	{
		var game = new InProcessGame();
		game.Play("new-game.txt", "defence-patrol.txt");
		dynamic edwin = Settler(game, "Edwin");
		var points = new List<string>();
		foreach (dynamic route in game.Manager("DesignManager").patrolRoutes)
			foreach (dynamic point in route.patrolPoints)
			{
				points.Add(At(point.coordinate));
				Assert.True((bool)Component(game, point.markerObj, "PatrolSelector").placed, "each point keeps its placed marker");
			}
		var visited = new HashSet<string>();
		// At most 1200 × 5 frames; the loop stops as soon as every route point has been stood on.
		// With no points it stops at once, and the count check below fails.
		for (int i = 0; i < 1200 && !visited.IsSupersetOf(points); i++)
		{
			game.Play("frames 5");
			visited.Add(At(edwin.coordinate));
		}
		Assert.Equal(2, points.Count);
		Assert.Contains("Patrolling", (string)edwin.getWhatImDoing());
		Assert.Subset(visited, new HashSet<string>(points));
		game.Unload();
	}

	[Fact]
	public void AnInfantrySettlerTrainsAtATrainingDummyAndAnArcherAtAnArcheryTarget()
	{
		var game = new InProcessGame();
		game.Play("new-game.txt");
		game.Place("Training Dummy", "defence-dummy.txt");
		game.Place("Archery Target", "defence-target.txt");
		game.Play("defence-train.txt");
		dynamic edwin = Settler(game, "Edwin"), cora = Settler(game, "Cora");
		// The archer keeps a bow and arrows (what the "+" of the settler window's Maintain panel calls); the stores get them as a carpenter of level 5 would craft them
		game.Manager("GUIManager").AddSpare(cora, 3);
		game.Manager("GUIManager").AddSpare(cora, 5);
		game.Manager("ResourceManager").AddResource(94, 1);
		game.Manager("ResourceManager").AddResource(99, 20);
		int infantry = edwin.getProfession().currentXP, archer = cora.getProfession().currentXP;
		// The dummy is looked for as they train: Edwin may wear it out ("Training Dummy has deteriorated.") before the archer has trained
		bool dummy = false;
		// Runs until both settlers have gained experience, at most 300 × 100 frames.
		for (int i = 0; i < 300 && (edwin.getProfession().currentXP == infantry || cora.getProfession().currentXP == archer); i++)
		{
			game.Play("frames 100");
			dummy |= Built(game, "Training Dummy") != null;
		}
		Assert.True(dummy, "the dummy is built: " + (string)Settler(game, "Joan").getWhatImDoing());
		Assert.NotNull(Built(game, "Archery Target"));
		Assert.True(edwin.getProfession().currentXP > infantry, "the infantry settler gains experience at the dummy");
		Assert.True(cora.getProfession().currentXP > archer, "the archer gains experience at the archery target");
		game.Unload();
	}

	[Fact]
	public void AnOperatorLoadsTheBallistaWithABoltAndItShootsAnEnemyInItsTargetZone()
	{
		var game = new InProcessGame();
		game.Play("new-game.txt");
		game.Place("Ballista", "defence-ballista.txt");
		game.Play("defence-ballista-operator.txt");
		// A bolt in the stores, as a carpenter of level 14 would craft it
		game.Manager("ResourceManager").AddResource(104, 1);
		dynamic ballista = null;
		// Runs until the ballista is both built and loaded; the component is fetched again each
		// pass because the structure appears only once it is built.
		for (int i = 0; i < 300 && (ballista == null || !ballista.loaded); i++)
		{
			game.Play("frames 100");
			dynamic structure = Built(game, "Ballista");
			if (structure != null) ballista = Component(game, structure, "Ballista");
		}
		Assert.True((bool)ballista.loaded, "built and loaded by its operator");
		// The one bolt put in the stores has been taken by the operator.
		Assert.Equal(0, game.Manager("ResourceManager").materials[104]);
		var units = game.Manager("UnitManager");
		// A skeleton in the near end of its target zone, on the ground level with the ballista's (the zone's far end is up a hill)
		dynamic skeleton = units.AddEnemy("skeleton", ballista.transform.position + (ballista.trigger.position - ballista.transform.position) * 0.3f, false, 0);
		// Its operator comes back to it between her waits, and may load it again once it has fired
		bool fired = false;
		for (int i = 0; i < 300 && !(fired && !units.enemyUnits.Contains(skeleton)); i++)
		{
			game.Play("frames 5");
			// Latched: one pass seen unloaded is enough, since a reload sets loaded again.
			fired |= !ballista.loaded;
		}
		Assert.True(fired, "it fired");
		Assert.False(units.enemyUnits.Contains(skeleton), "the bolt took the skeleton");
		game.Unload();
	}
}
