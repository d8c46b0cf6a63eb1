// Writes blank placeholder art for the missing tile textures: one blank 16x16 PNG under ./tiles for every file the texture groups and GetTexture calls look for.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

static class Tiles
{
	// A texture group reads <name>A, <name>B, ... from its dir: the groups by how many of those letters they index into, each as <dir>/<name>.
	static Dictionary<int, string> groups = new Dictionary<int, string> {
		{ 18, "vanilla/wall-castle/brick vanilla/wall-castleruins/brick vanilla/wall-palebrick/brick vanilla/wall-timberbrick/brick vanilla/wall-umberbrick/brick " +
			"vanilla/wall-morteredbrick/brick vanilla/wall-timberplaster/brick vanilla/wall-mossyplaster/brick vanilla/wall-plasterbrick/brick vanilla/wall-fulltimber/fulltimber" },
		{ 16, "ao/ao" },
		{ 10, "vanilla/stone/stone" },
		{ 9, "vanilla/wall-fieldstone/brick vanilla/grass/grass vanilla/dirt/dirt vanilla/sand/sand vanilla/char/char" },
		{ 6, "vanilla/scaffolding/scaff vanilla/roof-ceramic/ceramic vanilla/roof-ceramictiles/ceramic vanilla/roof-woodtile/woodtile vanilla/roof-thatch/thatch" },
		{ 3, "vanilla/farm-crop/wheat vanilla/farm-crop/potato vanilla/farm-crop/turnip vanilla/farm-crop/pumpkin vanilla/farm-crop/flax vanilla/farm-crop/carrot " +
			"vanilla/farm-crop/corn vanilla/farm-crop/cotton" },
		{ 2, "vanilla/timbertiles/timbertiles vanilla/timberplanks/timberplanks vanilla/timberfloor/timberfloor vanilla/smoothtimber/smoothtimber vanilla/flatstone/flatstone " +
			"vanilla/cobble-brown/cobble vanilla/cobble-grey/cobble vanilla/pavestone-brown/pavestone vanilla/pavestone-grey/pavestone" },
		{ 1, "vanilla/weeds/weeds vanilla/wildgrass/wildgrass" },
	};
	// The files named whole: the unknown block and the ores.
	static string named = "unknown vanilla/ore/coal2 vanilla/ore/copper2 vanilla/ore/tin2 vanilla/ore/iron2 vanilla/ore/silver2 vanilla/ore/gold2 vanilla/ore/mithril2";

	public static void Write()
	{
		var files = named.Split(' ').ToList();
		foreach (var group in groups)
			foreach (var name in group.Value.Split(' '))
				files.AddRange(Letters(group.Key).Select(l => name + l));
		foreach (var l in Letters(8).Prepend(""))
			files.AddRange(Enumerable.Range(0, 4).Select(i => "vanilla/farm-mud/farm" + l + i));
		var png = Png();
		foreach (var file in files.Select(f => "tiles/" + f + "_d.png").Append("tiles/vanilla/water/water.png"))
			if (!File.Exists(file))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				File.WriteAllBytes(file, png);
			}
	}

	static IEnumerable<string> Letters(int count)
	{
		return Enumerable.Range(0, count).Select(i => ((char)('A' + i)).ToString());
	}

	// A white 16x16 RGBA image: each row is a filter byte 0 and 16 white pixels.
	static byte[] Png()
	{
		var pixels = new byte[16 * 65];
		for (int i = 0; i < pixels.Length; i++) pixels[i] = (byte)(i % 65 == 0 ? 0 : 255);
		var idat = new MemoryStream();
		using (var z = new ZLibStream(idat, CompressionLevel.Optimal)) z.Write(pixels);
		var png = new MemoryStream();
		png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
		Chunk(png, "IHDR", new byte[] { 0, 0, 0, 16, 0, 0, 0, 16, 8, 6, 0, 0, 0 });
		Chunk(png, "IDAT", idat.ToArray());
		Chunk(png, "IEND", new byte[0]);
		return png.ToArray();
	}

	static void Chunk(Stream png, string type, byte[] data)
	{
		var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
		uint crc = ~0u;
		foreach (byte b in body)
		{
			crc ^= b;
			for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? crc >> 1 ^ 0xEDB88320 : crc >> 1;
		}
		png.Write(BigEndian((uint)data.Length));
		png.Write(body);
		png.Write(BigEndian(~crc));
	}

	static byte[] BigEndian(uint v)
	{
		return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
	}
}
