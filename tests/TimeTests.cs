using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;
using Xunit.Abstractions;

// The game loaded afresh in a context of its own (its own statics) and played in this process on run scripts,
// so that a test can set a settler where the game itself takes a day or more of play to bring it.
class InProcessGame : AssemblyLoadContext
{
	static readonly string[] own = { "Start", "Assembly-CSharp", "UnityEngine", "CoherentNoise", "ICSharpCode.SharpZipLib" };

	public InProcessGame() : base(true)
	{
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

	// Plays the script lines and returns what the last `screen` would print.
	public string Play(params string[] lines)
	{
		var runner = Type("UnityEngine", "UnityEngine.Runner");
		runner.GetMethod("Run", new[] { typeof(TextReader) }).Invoke(null, new object[] { new StringReader(string.Join("\n", lines)) });
		return string.Join("\n", (List<string>)runner.GetField("screen").GetValue(null));
	}

	public bool Quit
	{
		get { return (bool)Type("UnityEngine", "UnityEngine.Runner").GetField("quit", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null); }
	}

	public dynamic Manager(string name)
	{
		return Type("Assembly-CSharp", "AManager`1").MakeGenericType(Type("Assembly-CSharp", name)).GetMethod("getInstance").Invoke(null, null);
	}

	public static string[] Script(string name)
	{
		return File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "scripts", name));
	}
}

[Collection("Game")]
public class TimeTests
{
	ITestOutputHelper output;
	public TimeTests(ITestOutputHelper output) { this.output = output; }

	[Fact]
	public void Experiment()
	{
		var game = new InProcessGame();
		game.Play(InProcessGame.Script("new-game.txt"));
		var units = game.Manager("UnitManager").playerUnits;
		dynamic ada = units[0];
		var time = game.Manager("TimeManager");
		var res = game.Manager("ResourceManager");
		output.WriteLine("name " + ada.unitName + " hour " + time.hour + " food " + res.materials[4] + " eat " + ada.timeToEat);
		ada.hunger = 0.3f;
		ada.timeToEat = time.hour;
		for (int i = 0; i < 20; i++)
		{
			game.Play("frames 100");
			output.WriteLine("hunger " + ada.hunger + " food " + res.materials[4] + " doing " + ada.getWhatImDoing() + " inv " + ada.inventory.Quantity(4));
		}
	}
}
