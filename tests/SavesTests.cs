/*
 * Runs the game in temporary folders and checks what it writes to disk and shows on screen. The
 * cases are a save made from the escape menu and read back by the load menu, load-menu details for
 * a hand-built save and an unreadable one, options and keys kept in config.sav, and plugins placed
 * in the saves folder. Sections unpacks a save so that two saves can be compared section by
 * section. Tests that pass the same folder to several RunIn calls let a later run read what an
 * earlier one wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

[Collection("Game")]
public class SavesTests
{
	// A game folder with its saves folder, where options and plugins go.
	static string NewFolder()
	{
		var folder = Directory.CreateTempSubdirectory("game").FullName;
		// The saves folder is made up front so that test files can be written into it before the
		// game starts.
		Directory.CreateDirectory(Path.Combine(folder, "saves"));
		return folder;
	}

	static string[] UnitNames(string printed)
	{
		// Unit-list rows are labels at x 4 sized 225 by 25. Distinct folds a row printed on many
		// frames, and the sort makes two runs comparable whatever their row order.
		return Regex.Matches(printed, @"^Label 4,\d+,225,25 (.+?)\r?$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).Distinct().OrderBy(n => n).ToArray();
	}

	// A save file's sections by name: "TaSS\n", the header's size, then name length, version, size and name of each section, then their data.
	static Dictionary<string, byte[]> Sections(string file)
	{
		var bytes = new MemoryStream();
		using (var gz = new GZipStream(File.OpenRead(file), CompressionMode.Decompress)) gz.CopyTo(bytes);
		var d = bytes.ToArray();
		Assert.Equal("TaSS\n", Encoding.UTF8.GetString(d, 0, 5));
		// The header size is four big-endian bytes after the five-byte tag, and section data
		// begins right after the header, at 9 + headerSize.
		int headerSize = d[5] << 24 | d[6] << 16 | d[7] << 8 | d[8], data = 9 + headerSize;
		var sections = new Dictionary<string, byte[]>();
		// An entry is 7 bytes plus its name: the name length, a two-byte version, a four-byte
		// big-endian size, then the name. For "vanilla.worlddata" (17 bytes) that is 24.
		for (int pos = 9; pos < 9 + headerSize; pos += 7 + d[pos])
		{
			int size = d[pos + 3] << 24 | d[pos + 4] << 16 | d[pos + 5] << 8 | d[pos + 6];
			// Data blocks follow one another in header order, so data advances by each size in
			// turn. A repeated name keeps the last block.
			sections[Encoding.UTF8.GetString(d, pos + 7, d[pos])] = d[data..(data + size)];
			data += size;
		}
		return sections;
	}

	[Fact]
	public void EscapeMenuSavesAndTheLoadMenuLoadsTheGameBack()
	{
		var folder = Directory.CreateTempSubdirectory("game").FullName;
		var file = Path.Combine(folder, "saves", "Oakvale.tass.gz");
		var played = Game.RunIn(folder, "new-game.txt", "saves-save.txt", "saves-tree.txt");
		Assert.Contains("Resume Game", played);
		var saved = Sections(file);
		// The second run in the same folder loads Oakvale and runs the tree script again, which
		// saves over the file read below as resaved.
		var loaded = Game.RunIn(folder, "saves-load.txt", "saves-tree.txt");
		Assert.Contains("Choose a Game to Load:", loaded);
		Assert.Contains(" Oakvale\n", loaded);
		Assert.Contains("Day 1.    6 Units.", loaded);
		Assert.Contains("Map Size:  Small", loaded);
		Assert.Equal(6, UnitNames(played).Length);
		Assert.Equal(UnitNames(played), UnitNames(loaded));
		Assert.Matches(@"Raw Stone\r?\nLabel [0-9,]+ 40\r?\n", loaded);
		Assert.Matches(@"Raw Wood\r?\nLabel [0-9,]+ 60\r?\n", loaded);
		// A tree keeps its kind
		Assert.Contains("Mature Fir Tree", played);
		Assert.Contains("Mature Fir Tree", loaded);
		// Saved again once loaded, the world is the same
		var resaved = Sections(file);
		foreach (var section in new[] { "vanilla.chunkdata", "vanilla.blockmeta", "vanilla.worlddata", "vanilla.designdata" })
			Assert.Equal(saved[section], resaved[section]);
		// and so are its trees and shrubs and its structures, but for their growth and state
		foreach (var section in new[] { "vanilla.terrainobjectdata", "vanilla.craftdata" })
			Assert.Equal(saved[section].Length, resaved[section].Length);
	}

	[Fact]
	public void LoadMenuShowsWhatASaveHoldsAndUnknownForAFileItCannotRead()
	{
		var folder = NewFolder();
		File.WriteAllText(Path.Combine(folder, "saves", "Broken.tass.gz"), "not a save");
		var name = Encoding.UTF8.GetBytes("vanilla.worlddata");
		// The section data is a two-byte length and "Tiny", then a four-byte 3. The menu is
		// expected to show these as the map size and unit count, with no day line.
		var data = new byte[] { 0, 4 }.Concat(Encoding.UTF8.GetBytes("Tiny")).Concat(new byte[] { 0, 0, 0, 3 }).ToArray();
		// Version bytes 0 1; the size's low byte alone carries the data length, 10, which fits.
		var header = new byte[] { (byte)name.Length, 0, 1, 0, 0, 0, (byte)data.Length }.Concat(name).ToArray();
		using (var gz = new GZipStream(File.Create(Path.Combine(folder, "saves", "Bare.tass.gz")), CompressionLevel.Fastest))
			gz.Write(Encoding.UTF8.GetBytes("TaSS\n").Concat(new byte[] { 0, 0, 0, (byte)header.Length }).Concat(header).Concat(data).ToArray());
		var printed = Game.RunIn(folder, "saves-list.txt");
		Assert.Contains(" Broken\n", printed);
		Assert.Contains("Map Size:  Unknown", printed);
		Assert.Contains(" Bare\n", printed);
		Assert.Contains("Map Size:  Tiny", printed);
		Assert.Matches(@"Label [0-9,]+   3 Units\.\r?\n", printed);
		Assert.DoesNotContain("Day ", printed);
	}

	[Fact]
	public void OptionsAndKeysAreUsedInPlayAndKeptForTheNextStart()
	{
		var folder = Directory.CreateTempSubdirectory("game").FullName;
		var played = Game.RunIn(folder, "saves-options.txt", "new-game.txt", "saves-options-play.txt");
		Assert.DoesNotContain("Exception", played);
		// The first two lines of config.sav hold the keys that the options script picked.
		Assert.Equal(new[] { "K", "LeftShift" }, File.ReadLines(Path.Combine(folder, "saves", "config.sav")).Take(2));
		Assert.Contains("Depth: 0", played);
		// Substring(8, 4) takes the x coordinate after "Texture ". The last two selector textures
		// drawn must be at 1186 and then 1152.
		var selector = played.Split('\n').Where(l => l.StartsWith("Texture 1152,45,32,32") || l.StartsWith("Texture 1186,45,32,32")).Select(l => l.Substring(8, 4)).ToArray();
		Assert.Equal(new[] { "1186", "1152" }, selector.Skip(selector.Length - 2));
		// A fresh start in the same folder must read config.sav back and show the kept toggle and
		// both keys.
		var next = Game.RunIn(folder, "saves-options-kept.txt");
		Assert.Contains("Toggle:on 406,368,450,24", next);
		Assert.Contains("Label 616,224,124,28 K\n", next);
		Assert.Contains("Label 740,224,124,28 LeftShift\n", next);
	}

	[Fact]
	public void PauseKeepsAKeyAndDiscardGoesBackToTheSavedOptions()
	{
		var printed = Game.Run("saves-controls.txt");
		Assert.DoesNotContain("Exception", printed);
		Assert.Contains("Press a key to use for:   Pause", printed);
		Assert.Contains("Label 616,224,124,28 Space\n", printed);
		Assert.Contains("Label 616,256,124,28 None\n", printed);
		Assert.Contains("Toggle:off 406,368,450,24", printed);
		Assert.DoesNotContain("Toggle:on 406,368,450,24", printed);
	}

	[Fact]
	public void PluginIsEnabledAndItsHandlersGetTheGamesEventsInPriorityOrder()
	{
		var folder = NewFolder();
		File.Copy(Path.Combine(AppContext.BaseDirectory, "plugin.dll"), Path.Combine(folder, "saves", "plugin.dll"));
		var lines = Game.RunIn(folder, "new-game.txt").Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
		Assert.Contains("plugin enabled", lines);
		var handled = lines.Where(l => l.StartsWith("plugin Low ") || l.StartsWith("plugin High ")).ToArray();
		Assert.NotEmpty(handled);
		// Handler lines are checked in pairs, so each event reaches the Low handler just before
		// the High one.
		for (int i = 0; i < handled.Length; i += 2)
			Assert.Equal(new[] { "plugin Low Block Technical", "plugin High Block Technical" }, handled[i..(i + 2)]);
		Assert.Contains(lines, l => l.EndsWith(" Oakvale has been settled."));
	}

	[Fact]
	public void APluginFileThatIsNoAssemblyIsReported()
	{
		var folder = NewFolder();
		File.WriteAllText(Path.Combine(folder, "saves", "plugin.dll"), "not an assembly");
		var printed = Game.RunIn(folder, "saves-plugin-bad.txt");
		// The bad file yields only a message: the main menu with New Game still appears.
		Assert.Contains("Label 12,472,456,22 Could not load mod: './saves/plugin.dll'\n", printed);
		Assert.Contains("New Game", printed);
	}
}
