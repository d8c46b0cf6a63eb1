using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using Xunit;

// The game loaded afresh in a load context of its own (its own statics) and played in this process on run scripts,
// so that a test can bring a settler or the clock where the game takes a day or more of play to bring them.
class InProcessGame : AssemblyLoadContext
{
	/// <summary>
	/// These assemblies are loaded anew into this context. Every other name returns null in Load
	/// and falls back to the default context.
	/// </summary>
	static readonly string[] own = { "Start", "Assembly-CSharp", "UnityEngine", "CoherentNoise", "ICSharpCode.SharpZipLib" };
	// What the game printed while it played: its log and the exceptions it caught.
	public readonly StringWriter log = new StringWriter();

	/// <summary>
	/// The context is collectible, so Unload can free the game and its statics.
	/// </summary>
	public InProcessGame() : base(true)
	{
		Directory.CreateDirectory("saves");
		// The save is deleted so that one left by an earlier game does not linger; the clock test
		// checks that Exit Game writes it.
		File.Delete(Path.Combine("saves", "Oakvale.tass.gz"));
		Type("Start", "Scene").GetMethod("Load").Invoke(null, null);
	}

	protected override Assembly Load(AssemblyName name)
	{
		return own.Contains(name.Name) ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
	}

	Type Type(string assembly, string name)
	{
		return LoadFromAssemblyName(new AssemblyName(assembly)).GetType(name);
	}

	// Plays the lines (or the script files' lines) and returns what the last `screen` would print.
	public string Play(params string[] lines)
	{
		// Arguments ending in .txt are read from the scripts folder, line by line. Anything else
		// is one script line.
		var script = lines.SelectMany(l => l.EndsWith(".txt") ? File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "scripts", l)) : new[] { l });
		var runner = Type("UnityEngine", "UnityEngine.Runner");
		var console = Console.Out;
		// The game prints to the console, so output goes to log while it plays. finally restores
		// the console even when the game throws.
		Console.SetOut(log);
		try { runner.GetMethod("Run", new[] { typeof(TextReader) }).Invoke(null, new object[] { new StringReader(string.Join("\n", script)) }); }
		finally { Console.SetOut(console); }
		return string.Join("\n", (List<string>)runner.GetField("screen").GetValue(null));
	}

	// Plays on, a second of game time at a time, until the game's state is what the test waits for or the cap (in seconds) is reached:
	// how many frames a walk or a fight takes varies with the machine's load, as the path finding runs on threads.
	public void Until(Func<bool> done, int seconds)
	{
		// done is checked before each second. A cap of 0 plays nothing.
		for (int i = 0; i < seconds && !done(); i++)
			Play("frames 30");
	}

	// Plays the lines that place a structure (the design menu opened, the structure chosen and clicked into place, the menu closed) again until one
	// of that name stands: the game refuses the click at times, as while an animal stands on its blocks (BuildStructure.canBuild).
	public void Place(string structure, params string[] lines)
	{
		var find = Type("UnityEngine", "UnityEngine.Object").GetMethod("FindObjectsOfType", new[] { typeof(Type) });
		var type = Type("Assembly-CSharp", "BuildStructure");
		// Each round plays the lines and, via Until, a further second. After 20 rounds the method
		// returns without a check.
		Until(() =>
		{
			// A structure still being chosen is not yet placed.
			if (((Array)find.Invoke(null, new object[] { type })).Cast<dynamic>().Any(s => s.structureName == structure && !s.choosing))
				return true;
			Play(lines);
			return false;
		}, 20);
	}

	public bool Quit
	{
		get { return (bool)Type("UnityEngine", "UnityEngine.Runner").GetField("quit", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null); }
	}

	public dynamic Manager(string name)
	{
		// AManager<T>.getInstance is reached through reflection, with T taken from the game's
		// context.
		return Type("Assembly-CSharp", "AManager`1").MakeGenericType(Type("Assembly-CSharp", name)).GetMethod("getInstance").Invoke(null, null);
	}
}

[Collection("Game")]
public class TimeTests
{
	// The notification window's lines, in order (each screen prints them all again).
	static string[] Notifications(string printed)
	{
		return Regex.Matches(printed, @"^Label 12,\d+,456,24 (.+?)\r?$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();
	}

	[Fact]
	public void SpeedButtonsAndPauseKeyChangeTheSpeedAndAScheduledSettlerSleepsAndWakes()
	{
		var game = new InProcessGame();
		game.Play("new-game.txt", "time-speeds.txt");
		dynamic jory = null;
		foreach (var unit in game.Manager("UnitManager").playerUnits)
			if ((string)unit.unitName == "Jory") jory = unit;
		// He walks to where he sleeps (a bed, or the hall, once his hands are empty), then sleeps
		game.Until(() => (string)jory.getWhatImDoing() == " > Sleeping", 60);
		Assert.Equal(" > Sleeping", (string)jory.getWhatImDoing());
		game.Play("time-speeds-look.txt");
		var printed = game.log.ToString();
		// The notification window reprints every line each screen, so only the last five are
		// compared.
		Assert.Equal(new[] { "Game Paused.", "Game Speed: Double.", "Game Speed: Normal.", "Game Paused.", "Game Speed: Normal." }, Notifications(printed).TakeLast(5));
		Assert.Contains("Texture 1152,45,32,32", printed);
		Assert.Contains("Texture 1217,45,32,32", printed);
		var tasks = Regex.Matches(printed, @"^Label 26,423,462,50 (.+?)\r?$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();
		var fatigue = Regex.Matches(printed, @"^Texture 108,196,([\d.]+),16", RegexOptions.Multiline).Select(m => float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();
		Assert.Equal(new[] { " > Sleeping", " > Sleeping" }, tasks.Take(2));
		// By the third screen he is awake.
		Assert.DoesNotContain("Sleeping", tasks[2]);
		Assert.True(fatigue[1] < fatigue[0], "asleep, he rests: his fatigue bar shrinks");
		game.Unload();
	}

	[Fact]
	public void EscapeMenuPausesResumesOpensOptionsAndControlsAndExitAsksThenQuits()
	{
		var printed = Game.Run("new-game.txt", "time-escape.txt");
		foreach (var entry in new[] { "Resume Game", "Options", "Controls", "Statistics", "Exit Game" })
			Assert.Matches(@"\nLabel 540,\d+,170,30 " + entry + @"\r?\n", printed);
		Assert.Equal(new[] { "Game Paused.", "Game Speed: Normal.", "Game Paused." }, Notifications(printed).TakeLast(3));
		Assert.Contains("Label 390,106,500,32 Menu - Options", printed);
		Assert.Contains("Label 390,106,500,32 Menu - Controls", printed);
		var asked = printed.Substring(printed.IndexOf("Exit Game, are you sure?"));
		Assert.Single(Regex.Matches(asked, "^Label 540,174,170,30 Resume Game", RegexOptions.Multiline));
	}

	[Fact]
	public void ClockMealsSleepAndStarvationFollowTheirRulesUntilTheGameIsOver()
	{
		var game = new InProcessGame();
		game.Play("new-game.txt");
		var time = game.Manager("TimeManager");
		// This plays the comma-separated lines and returns how far the clock moved, in hours.
		Func<string, float> gameHours = lines => { float t = time.time; game.Play(lines.Split(',')); return time.time - t; };
		// The clock runs 0.0064 hours a second of game time: 30 frames are a second at normal speed, nothing paused, a frame by the step button, two seconds at double speed
		Assert.Equal(0.0064f, gameHours("frames 30"), 0.00005f);
		game.Play("mouse 1168 61", "click 1168 61");
		Assert.Equal(0f, gameHours("frames 30"));
		// One step is one frame: 0.0064 / 30 ≈ 0.00021 hours.
		Assert.Equal(0.0064f / 30, gameHours("mouse 1257 61,click 1257 61,frames 30"), 0.00005f);
		game.Play("mouse 1231 61", "click 1231 61");
		Assert.Equal(0.0128f, gameHours("frames 30"), 0.00005f);
		// At double speed, three frames add 0.00128 hours, taking 9.999 past 10.
		time.time = 9.999f;
		Assert.Contains("Day 1,   Late Morning", game.Play("frames 3", "screen"));
		time.time = 23.999f;
		Assert.Contains("Day 2,   Midnight", game.Play("frames 3", "screen"));

		// A settler eats from the stores only at her meal hour and when hungry enough
		var units = game.Manager("UnitManager").playerUnits;
		var food = game.Manager("ResourceManager").materials;
		dynamic jory = units[0];
		int stored = food[4];
		jory.hunger = 0.3f;
		// He is hungry enough, but the meal hour is still an hour away, so he does not eat.
		jory.timeToEat = time.hour + 1;
		game.Play("frames 30");
		// At the meal hour 0.2 is not hungry enough; at 0.3 he eats.
		jory.hunger = 0.2f;
		jory.timeToEat = time.hour;
		game.Play("frames 30");
		Assert.DoesNotContain("Eating", (string)jory.getWhatImDoing());
		jory.hunger = 0.3f;
		game.Play("frames 30");
		Assert.Contains("Eating", (string)jory.getWhatImDoing());
		// He walks to the stores for the food (and to a chair, if there is one), then eats it bite by bite
		game.Until(() => !((string)jory.getWhatImDoing()).Contains("Eating"), 180);
		Assert.DoesNotContain("Eating", (string)jory.getWhatImDoing());
		Assert.True((bool)(jory.hunger < 0.05f), "he ate his fill");
		Assert.True((bool)(food[4] < stored), "from the stores");

		// Sleeping on fatigue (the default preferences): asleep when fatigued, awake once well rested
		dynamic gareth = units[1];
		// A low value sends him to where he sleeps, and 0.9 wakes him.
		gareth.fatigue = 0.1f;
		// He walks to where he sleeps first
		game.Until(() => (string)gareth.getWhatImDoing() == " > Sleeping", 60);
		Assert.Equal(" > Sleeping", (string)gareth.getWhatImDoing());
		gareth.fatigue = 0.9f;
		game.Play("frames 30");
		Assert.DoesNotContain("Sleeping", (string)gareth.getWhatImDoing());

		// Starving settlers die; the game is over only when the last one has
		for (int i = 1; i < units.Count; i++)
			units[i].hunger = 0.9999f;
		// Everyone but units[0] starves first, so the game must go on until he dies too.
		var screen = game.Play("frames 30", "screen");
		for (int i = 1; i < units.Count; i++)
			Assert.Contains((string)units[i].unitName + " has died due to starvation. Your settlement needs more food.", screen);
		Assert.DoesNotContain("Game Over", screen);
		jory.hunger = 0.9999f;
		screen = game.Play("frames 30", "screen");
		Assert.Contains("Label 490,20,300,32 Game Over", screen);
		Assert.Contains("All settlers have perished.", screen);
		// The Game Over screen's button quits and, by the checks below, saves.
		game.Play("mouse 640 94", "click 640 94");
		Assert.True(game.Quit);
		Assert.True(File.Exists(Path.Combine("saves", "Oakvale.tass.gz")), "Exit Game saves");
		// The save is removed so that the next game starts fresh.
		File.Delete(Path.Combine("saves", "Oakvale.tass.gz"));
		game.Unload();
	}
}
