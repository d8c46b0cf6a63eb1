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
		var printed = Game.Run("new-game.txt", "settlers-window.txt");
		Assert.DoesNotContain("Exception", printed);
		InOrder(printed,
			@"^Label 2,46,704,32 Settler - Ivo\r?$", @"^Label 16,149,122,30 Main Hand", @"^Label 19\d,14\d,240,\d+ Stone Axe",
			@"^Label 44,108,500,30 Lv\. \d+ Farmer", @"^Label 2,46,704,32 Settler - Ivor\r?$", @"^Label 26,423,462,50  > Chopping Tree");
		Assert.DoesNotContain("Take Control", printed);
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
			@"^TextField 495,192,288,24 Ada\r?$", @"^Label 2,46,704,32 Settler - " + first + @"\r?$");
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
		var printed = Game.Run("new-game.txt", "settlers-adventurer.txt");
		Assert.DoesNotContain("Exception", printed);
		InOrder(printed, @"^Label 944,597,162,30 Take Control", @"^Label 44,108,500,30 Lv\. \d+ Adventurer",
			@"^Label 26,423,462,50  > First Person Walk\r?$", @"^Label 944,597,162,30 Back to Game",
			@"^Label 26,423,462,50  > First Person Attack\r?$",
			@"^Label 944,597,162,30 Take Control", @"^Label 26,423,462,50  > Wandering");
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
