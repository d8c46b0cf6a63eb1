using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Timber_and_Stone;
using Timber_and_Stone.Profession.Human;
using Xunit;

[Collection("Game")]
public class SettlersTests
{
	// The printed lines that match each pattern, one after the other in that order; fails at the first one missing.
	static void InOrder(string printed, params string[] patterns)
	{
		int at = printed.IndexOf("has been settled.");
		foreach (var pattern in patterns)
		{
			var m = new Regex(pattern, RegexOptions.Multiline).Match(printed, at);
			Assert.True(m.Success, "not found after the previous step: " + pattern);
			at = m.Index + m.Length;
		}
	}

	[Fact]
	public void UnitListJumpsToTheWoodChopperWhoHoldsHisAxeThenBecomesAFarmerAndIsRenamed()
	{
		var game = new InProcessGame();
		game.Play("new-game.txt", "settlers-window.txt");
		dynamic gareth = null;
		foreach (var unit in game.Manager("UnitManager").playerUnits)
			if ((string)unit.unitName == "Gareth") gareth = unit;
		// He walks to the stores for an axe: he holds it once he is there
		game.Until(() => gareth.weaponR != null, 120);
		Assert.True(gareth.weaponR != null, "he holds an axe");
		game.Play("settlers-window-look.txt");
		var printed = game.log.ToString();
		Assert.DoesNotContain("Exception", printed);
		InOrder(printed,
			@"^Label 2,46,704,32 Settler - Gareth\r?$", @"^Label 16,149,122,30 Main Hand", @"^Label 19\d,14\d,240,\d+ Stone Axe",
			@"^Label 44,108,500,30 Lv\. \d+ Farmer", @"^Label 2,46,704,32 Settler - Garth\r?$", @"^Label 26,423,462,50  > Chopping Tree");
		Assert.DoesNotContain("Take Control", printed);
		game.Unload();
	}

	[Fact]
	public void UnitListSortsByNameSetsAProfessionAndRenameRefusesAForbiddenOrTakenName()
	{
		var printed = Game.Run("new-game.txt", "settlers-rules.txt");
		var rows = Regex.Matches(printed, @"^Label 4,\d+,225,27 (\w+)\r?$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();
		var ascending = rows.Skip(rows.Length - 12).Take(6).ToArray();
		Assert.Equal(ascending.OrderBy(n => n, System.StringComparer.Ordinal), ascending);
		Assert.Equal(ascending.Reverse(), rows.Skip(rows.Length - 6));
		var first = ascending.Last();
		InOrder(printed, @"^Label 2,46,704,32 Settler - " + first + @"\r?$", @"^Label 44,108,500,30 Lv\. \d+ Farmer",
			@"^TextField 495,192,288,24 " + first + @"/x\r?$", @"^Label 2,46,704,32 Settler - " + first + @"\r?$",
			@"^TextField 495,192,288,24 Jory\r?$", @"^Label 2,46,704,32 Settler - " + first + @"\r?$");
	}

	[Fact]
	public void SettlerWindowDraggedRightShowsItsTabsAndMaintainListToTheMouseAndOptionsKeepItsPlace()
	{
		var folder = Directory.CreateTempSubdirectory("game").FullName;
		var printed = Game.RunIn(folder, "new-game.txt", "settlers-drag.txt");
		Assert.DoesNotContain("Exception", printed);
		InOrder(printed, @"^Box 356,90,48,168", @"^Window 402,60,704,430", @"^Label 512,290,240,24 Farmer",
			@"^Label 178,150,140,26 Food:", @"^Label 330,152,30,24 1\r?$", @"^Label 424,105,358,26 Autonomy:", @"^Label 422,417,400,26 Current Task:");
		var config = File.ReadAllLines(Path.Combine(folder, "saves", "config.sav"));
		Assert.Equal(new[] { "402", "60" }, config.Skip(config.Length - 4).Take(2));
	}

	[Fact]
	public void AdventurerTakenInFirstPersonWalksStaysAdventuringAttacksAndIsHandedBack()
	{
		var game = new InProcessGame();
		game.Play("new-game.txt", "settlers-adventurer.txt");
		dynamic adventurer = null;
		foreach (var unit in game.Manager("UnitManager").playerUnits)
			if ((string)unit.getProfession().getProfessionName() == "Adventurer") adventurer = unit;
		// Handed back, he waits half a second, then wanders: a walk to a spot nearby and a short wait, again and again
		// (for a frame between two walks he does nothing, and how long a walk takes varies with the path finding)
		game.Until(() => ((string)adventurer.getWhatImDoing()).StartsWith(" > Wandering"), 60);
		game.Play("screen");
		var printed = game.log.ToString();
		Assert.DoesNotContain("Exception", printed);
		InOrder(printed, @"^Label 944,597,162,30 Take Control", @"^Label 44,108,500,30 Lv\. \d+ Adventurer",
			@"^Label 26,423,462,50  > First Person Walk\r?$", @"^Label 944,597,162,30 Back to Game",
			@"^Label 26,423,462,50  > First Person Attack\r?$",
			@"^Label 944,597,162,30 Take Control", @"^Label 26,423,462,50  > Wandering");
		game.Unload();
	}

	// The screen point (GUI coordinates) where a camera shows a world point.
	static string At(dynamic camera, dynamic point)
	{
		var p = camera.WorldToScreenPoint(point);
		return string.Format(CultureInfo.InvariantCulture, "{0} {1}", (float)p.x, 720 - (float)p.y);
	}

	[Fact]
	public void AdventurerInFirstPersonOpensTheEquipmentWindowAtTheWeaponRackHitsWithASpathaFromTheStoresAndRemovesIt()
	{
		var game = new InProcessGame();
		game.Play("new-game.txt", "settlers-equip.txt");
		dynamic adventurer = null, rack = null;
		foreach (var unit in game.Manager("UnitManager").playerUnits)
			if ((string)unit.getProfession().getProfessionName() == "Adventurer") adventurer = unit;
		var stores = game.Manager("ResourceManager").materials;
		// A Spatha in the stores, as a blacksmith would forge it; the Weapon Rack placed three blocks before her, which the builder builds
		game.Manager("ResourceManager").AddResource(92, 1);
		var p = adventurer.transform.position + adventurer.transform.forward * 0.6f;
		var place = string.Format(CultureInfo.InvariantCulture, "@ {0} {1} {2}", (float)p.x, (float)p.y - 0.01f, (float)p.z);
		game.Place("Weapon Rack", "settlers-rack.txt", "mouse " + place, "frames 3", "click " + place, "frames 3", "click 976 20", "frames 2");
		for (int i = 0; i < 60 && (rack == null || !rack.isBuilt); i++)
		{
			game.Play("frames 150");
			foreach (var structure in game.Manager("CraftingManager").builtStructures)
				if ((string)structure.structureName == "Weapon Rack") rack = structure;
		}
		Assert.True((bool)rack.isBuilt, "the rack is built");
		// Take Control, walk up to the rack and a block back; a right click on it opens her equipment window, Main Hand lists the Spatha
		game.Play("click 320 20", "frames 3", "mouse 1000 306", "click 1000 306", "frames 3", "mouse 1025 605", "click 1025 605", "frames 3",
			"hold W", "frames 60", "release W", "frames 10", "key S", "frames 30");
		var camera = adventurer.faction.adventurerCam;
		var onRack = At(camera.camera, rack.transform.position + rack.transform.up * 0.2f);
		var screen = game.Play("mouse " + onRack, "click " + onRack + " right", "frames 3", "mouse 780 200", "click 780 200", "frames 3", "screen");
		Assert.Contains("Label 406,146,468,32 " + adventurer.unitName + " (Adventurer) Equipment", screen);
		Assert.Contains("Label 850,295,194,26 Spatha\n", screen + "\n");
		Assert.Contains("Label 850,295,248,26 1\n", screen + "\n");
		// She takes it: the window and the settler window's equipment tab show it in her hand, the stores have one fewer
		screen = game.Play("mouse 970 302", "click 970 302", "frames 3", "mouse 1054 692", "click 1054 692", "frames 60", "screen");
		Assert.Contains("Label 622,196,240,26 Spatha", screen);
		Assert.Contains("Label 198,149,240,26 Spatha", screen);
		Assert.Equal(0, (int)stores[92]);
		// A boar before her: the Spatha's blow takes more than the bare hand's 10 of its 40, its damage shown over the boar (Options, "Display battle damage.")
		// Her settler window is closed first: on the screen it may cover the boar, and a click there falls on the window
		game.Play("mouse 692 54", "click 692 54", "frames 3");
		game.Manager("Options").toggleOptions[2] = true;
		dynamic boar = game.Manager("UnitManager").AddAnimal("boar", adventurer.transform.position + camera.forward, false);
		var onBoar = At(camera.camera, boar.position + boar.up * 0.1f);
		game.Play("mouse " + onBoar, "click " + onBoar, "frames 60");
		Assert.InRange((float)boar.GetComponent(((object)adventurer).GetType().Assembly.GetType("WildFauna")).hitpoints, 0f, 29f);
		// "- Remove -" puts it back in the stores
		screen = game.Play("mouse 780 200", "click 780 200", "frames 3", "mouse 970 232", "click 970 232", "frames 3", "screen");
		Assert.DoesNotContain("Label 622,196,240,26 Spatha", screen);
		Assert.Null(adventurer.weaponR);
		Assert.Equal(1, (int)stores[92]);
		Assert.DoesNotContain("Exception", game.log.ToString());
		game.Unload();
	}

	[Fact]
	public void ProfessionLevelAndProgressComeFromExperience()
	{
		for (int level = 0; level <= AProfession.maxLevel; level++)
			Assert.Equal(level, AProfession.ExperienceToLevelFloor(AProfession.LevelToExperience(level)));
		var farmer = new Farmer(null, 0);
		farmer.setExperience(AProfession.LevelToExperience(3) - 1);
		Assert.Equal(2, farmer.getLevel());
		farmer.setExperience((AProfession.LevelToExperience(3) + AProfession.LevelToExperience(4)) / 2);
		Assert.Equal(3, farmer.getLevel());
		Assert.InRange(farmer.PercentToNextLevel(), 0.49f, 0.51f);
		farmer.setExperience(-50);
		Assert.Equal(0, farmer.getLevel());
		Assert.Equal(0, farmer.currentXP);
	}
}
