using System;
using System.Globalization;
using Xunit;

[Collection("Game")]
public class DesignateTests
{
	[Fact]
	public void DesignMenuChopsMinesAndBuildsNearTheWagon()
	{
		var game = new InProcessGame();
		game.Play("new-game.txt", "designate-work.txt");
		// The second settler chops the tree and holds its wood, the third digs the ground and holds the dirt, the builder builds the row of stone blocks
		var units = game.Manager("UnitManager");
		dynamic gareth = units.playerUnits[1], cora = units.playerUnits[2], design = game.Manager("DesignManager");
		// An empty build pool means every designated block is built.
		Func<bool> done = () => gareth.inventory.Quantity(3) > 0 && cora.inventory.Quantity(1) > 0 && design.getBuildPoolBlocks().Length == 0;
		game.Until(done, 200);
		Assert.True(done(), "the tree is chopped, the ground dug and the stone blocks built");
		game.Play("designate-work-look.txt");
		var printed = game.log.ToString();
		Assert.Contains("Clear Cut", printed);
		Assert.Contains("Timber_and_Stone.Blocks.BlockStone", printed);
		Assert.Matches(@"Label [0-9.,]+ Raw Wood x[0-9]+", printed);
		Assert.Matches(@"Label [0-9.,]+ Dirt x[0-9]+", printed);
		// Under the Raw Stone heading, any number of further Raw Stone labels, then a label
		// reading 32.
		Assert.Matches(@"Raw Stone\r?\n(Label [^\n]*Raw Stone\r?\n)*Label [0-9.,]+ 32\r?\n", printed);
		game.Unload();
	}

	[Fact]
	public void ForagerGathersBerriesOnceWildWheatIsTurnedOff()
	{
		var game = new InProcessGame();
		game.Play("new-game.txt", "designate-forage.txt");
		// The fifth settler, the forager, gathers berries; then his inventory shows the food
		dynamic aldric = game.Manager("UnitManager").playerUnits[4];
		game.Until(() => aldric.inventory.Quantity(4) > 0, 120);
		Assert.True((bool)(aldric.inventory.Quantity(4) > 0), "the forager holds food");
		game.Play("mouse 320 20", "click 320 20", "frames 2", "mouse 1000 339", "click 1000 339", "frames 2", "mouse 1036 692", "click 1036 692", "frames 2", "screen");
		var printed = game.log.ToString();
		// The toggle at this rectangle shows off after the clicks.
		Assert.Contains("Toggle:off 382,138,350,24", printed);
		Assert.Matches(@"Label [0-9.,]+ Food x[0-9]+", printed);
		game.Unload();
	}

	static string At(dynamic point, float x, float y, float z)
	{
		// The offsets are added to a world point; InvariantCulture keeps "." as the decimal
		// separator.
		return string.Format(CultureInfo.InvariantCulture, "@ {0} {1} {2}", (float)point.x + x, (float)point.y + y, (float)point.z + z);
	}

	[Fact]
	public void InTheFullControlCameraAClickSelectsASettlerAndADragDesignatesTheGroundToMine()
	{
		var game = new InProcessGame();
		game.Play("new-game.txt");
		var units = game.Manager("UnitManager");
		var types = ((object)units).GetType().Assembly;
		// zero is the position type's default vector, the world origin; the drag points are
		// offsets from it.
		dynamic jory = units.playerUnits[0], zero = Activator.CreateInstance(((object)jory.transform.position).GetType());
		// A right click on the ground, Camera: Full Control; paused, a click on Jory selects him and his frame shows
		game.Play("mouse 640 500", "click 640 500 right", "frames 3", "mouse 700 580", "click 700 580", "frames 3", "key Space", "frames 2");
		Assert.True((bool)game.Manager("WorldManager").controllerObj.GetComponent(types.GetType("ControlPlayer")).fullCameraControl);
		// 0.2 above his position, so the click lands on his body.
		var screen = game.Play("mouse " + At(jory.transform.position, 0f, 0.2f, 0f), "click " + At(jory.transform.position, 0f, 0.2f, 0f), "frames 3", "screen");
		Assert.Contains("Label 944,628,300,42 " + (string)jory.unitName, screen);
		// Design, Dig / Mine: a drag over the ground east of the wagon designates its blocks
		game.Play("mouse 976 20", "click 976 20", "mouse 976 86", "click 976 86", "mouse " + At(zero, 1f, 0.7f, -2.6f), "down " + At(zero, 1f, 0.7f, -2.6f),
			"mouse " + At(zero, 1.4f, 0.7f, -2.2f), "up " + At(zero, 1.4f, 0.7f, -2.2f), "frames 2");
		var designations = game.Manager("Timber_and_Stone.DesignationManager");
		var fromWorld = types.GetType("Timber_and_Stone.Coordinate").GetMethod("FromWorld");
		bool designated = false;
		// The ground's height is not known here, so y is sampled in steps of 0.1 from 0.5 to below
		// 1 at the middle of the drag; any designated block passes.
		for (float y = 0.5f; y < 1f; y += 0.1f)
			designated |= designations.isSet((dynamic)fromWorld.Invoke(null, new object[] { Activator.CreateInstance(((object)zero).GetType(), 1.2f, y, -2.4f) }));
		Assert.True(designated, "the ground under the drag is designated");
		Assert.DoesNotContain("Exception", game.log.ToString());
		game.Unload();
	}
}
