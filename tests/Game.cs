using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

// Runs the game from its start, in a process of its own and a fresh folder, on run scripts from tests/scripts played one after the other; returns what it printed.
static class Game
{
	public static string Run(params string[] scripts)
	{
		return RunIn(Directory.CreateTempSubdirectory("game").FullName, scripts);
	}

	// The same in a given folder, which keeps what an earlier run left there (saves/).
	public static string RunIn(string folder, params string[] scripts)
	{
		var script = Path.Combine(folder, "run.txt");
		// All scripts are joined into one run.txt, in the order given.
		File.WriteAllLines(script, scripts.SelectMany(s => File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "scripts", s))));
		var start = new ProcessStartInfo("dotnet", new[] { "exec", Path.Combine(AppContext.BaseDirectory, "Start.dll"), script })
			{ WorkingDirectory = folder, RedirectStandardOutput = true };
		using (var game = Process.Start(start))
		{
			// Output is read to its end before WaitForExit, so a full output pipe cannot stall
			// both processes.
			var printed = game.StandardOutput.ReadToEnd();
			game.WaitForExit();
			return printed;
		}
	}
}
