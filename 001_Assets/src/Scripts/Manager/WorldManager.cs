/*
 * Holds the settlement name and the world-map values chosen for a new game, and drives starting,
 * saving and loading a game through GameSave. Start registers a WorldData section, so every save
 * carries the map size, live unit count and the mineral and animal values. CreateNewGame builds
 * the terrain and chunk data, NewWorldStuff then places the first settlers, goods and animals, and
 * LoadGame restores a save and positions the player controller. GetSaveDataFiles temporarily swaps
 * the shared GameSave.sections for light readers to pull each save's summary, then puts the
 * registered sections back.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Timber_and_Stone;
using Timber_and_Stone.API;
using Timber_and_Stone.Utility;

public class WorldManager : AManager<WorldManager> {

	public Transform controllerObj;
	public Transform bedRock;
	public Transform goblinFireObj;
	public Transform campfireObj;

	public string settlementName;
	public string mapSize;
	public float topHeight;
	public bool paused;

	// Chosen world map location
	public float mountains;
	public float trees;
	public bool river;
	public bool coast;
	public float mineralTin;
	public float mineralCopper;
	public float mineralCoal;
	public float mineralIron;
	public float animalChicken;
	public float animalSheep;
	public float animalBoar;

	/// <summary>
	/// Six settlers, placed by NewWorldStuff in two rows of three around the start point.
	/// </summary>
	static readonly string[] startingSettlers = { "builder", "wood chopper", "miner", "farmer", "forager", "carpenter" };
	// resource index, amount
	static readonly int[,] startingGoods = { { 4, 200 }, { 3, 60 }, { 2, 40 }, { 37, 20 }, { 34, 10 }, { 30, 10 }, { 70, 2 }, { 76, 2 }, { 73, 2 }, { 67, 2 }, { 79, 1 }, { 60, 1 } };

	/// <summary>
	/// One row of the save list filled by GetSaveDataFiles; day and units hold numbers as text, and
	/// any field whose section was not read stays null.
	/// </summary>
	public class SaveFileData {
		public string name;
		public string file;
		public string day;
		public string date;
		public string units;
		public string size;
	}

	void Start() {
		GameSave.sections.Add("vanilla.worlddata", new WorldData(this));
	}

	/// <summary>
	/// The world x of the middle of the last block column: with worldSize.x 8, chunkSize.x 16 and
	/// voxelSize 0.2 it is (128 - 1) * 0.2 / 2 = 12.7, which is what Coordinate.world gives for
	/// block x 127.
	/// </summary>
	public float GetEdgePosition() {
		ChunkManager cm = AManager<ChunkManager>.getInstance();
		return (cm.worldSize.x * cm.chunkSize.x - 1) * cm.voxelSize / 2f;
	}

	public void CreateNewGame(string name, Vector3i size) {
		settlementName = name;
		GetComponent<Noise>().NewMap(mountains, trees, river, coast);
		ChunkManager cm = AManager<ChunkManager>.getInstance();
		cm.CreateChunkData(size);
		AManager<DesignManager>.getInstance().Init();
		// Half the world height in world units: voxelSize 0.2 and 128 blocks give 12.8, so bedrock
		// goes 12.8 below the origin.
		topHeight = cm.voxelSize * size.y / 2f;
		bedRock.position = new Vector3(0, -topHeight, 0);
		ControlPlayer player = controllerObj.GetComponent<ControlPlayer>();
		player.MoveToPosition(Vector3.zero);
		player.canControl = true;
	}

	public void NewWorldStuff(Vector3 position) {
		UnitManager um = AManager<UnitManager>.getInstance();
		float voxel = AManager<ChunkManager>.getInstance().voxelSize;
		for (int i = 0; i < startingSettlers.Length; i++) {
			// i % 3 - 1 gives columns -1, 0 and 1, and i / 3 picks the row, so settlers 0 to 2
			// stand 2 voxels toward -z and 3 to 5 two voxels toward +z; settler 4 lands at (0, 0,
			// +2) voxels from position.
			Vector3 pos = position + new Vector3((i % 3 - 1) * voxel, 0, (i / 3 == 0 ? -2 : 2) * voxel);
			// Random.Range with int bounds excludes the upper one, so the last argument is true
			// half the time.
			um.AddHumanUnit(startingSettlers[i], pos, true, false, UnityEngine.Random.Range(0, 2) == 1);
		}
		// Each row of startingGoods is a resource index followed by an amount.
		for (int i = 0; i < startingGoods.GetLength(0); i++) {
			AManager<ResourceManager>.getInstance().AddResource(startingGoods[i, 0], startingGoods[i, 1]);
		}
		// Four rolls per species, each spawning with the species' value as its chance: animalBoar
		// 0.5 gives two boars on average, and 0 or less gives none.
		for (int i = 0; i < 4; i++) {
			if (UnityEngine.Random.value < animalBoar) um.AddAnimal("boar", Vector3.zero, false);
			if (UnityEngine.Random.value < animalChicken) um.AddAnimal("chicken", Vector3.zero, false);
			if (UnityEngine.Random.value < animalSheep) um.AddAnimal("sheep", Vector3.zero, false);
		}
		controllerObj.GetComponent<ControlPlayer>().MoveToPosition(position);
		AManager<GUIManager>.getInstance().AddTextLine(settlementName + " has been settled.");
		AManager<TimeManager>.getInstance().play(1f);
	}

	public void SaveGame() {
		try {
			// Writes saves/<settlementName>.tass.gz; any failure is shown through GUIManager
			// instead of being thrown.
			GameSave.Create("saves/" + settlementName + ".tass.gz").Save();
		} catch (Exception e) {
			AManager<GUIManager>.getInstance().saveError = e.ToString();
			AManager<GUIManager>.getInstance().escapeMenu = 8;
		}
	}

	public void LoadGame(string file) {
		GUIManager guiMgr = AManager<GUIManager>.getInstance();
		// If Load throws, none of the later steps run and the exception is handed to
		// GUIManager.fatalException.
		try {
			GameSave.Create(file).Load();
			ChunkManager cm = AManager<ChunkManager>.getInstance();
			// Recomputed from the loaded worldSize, the same way CreateNewGame derives it from its
			// size argument.
			topHeight = cm.voxelSize * cm.worldSize.y / 2f;
			bedRock.position = new Vector3(0, -topHeight, 0);
			ControlPlayer player = controllerObj.GetComponent<ControlPlayer>();
			List<APlayableEntity> units = AManager<UnitManager>.getInstance().playerUnits;
			// Puts the view on the first player unit, or on the origin when the save has none.
			player.MoveToPosition(units.Count > 0 ? units[0].transform.position : Vector3.zero);
			player.canControl = true;
			guiMgr.loadingObj.GetComponent<GUIText>().text = string.Empty;
			AManager<TimeManager>.getInstance().play(1f);
		} catch (Exception e) {
			guiMgr.fatalException = e;
		}
	}

	public static SaveFileData[] GetSaveDataFiles() {
		List<SaveFileData> result = new List<SaveFileData>();
		// No saves folder gives an empty list.
		if (!Directory.Exists("saves")) {
			return result.ToArray();
		}
		// A copy of the registered sections, put back after the loop because each file replaces
		// them with its own readers.
		KeyValuePair<string, ISaveSection>[] sections = new List<KeyValuePair<string, ISaveSection>>(GameSave.sections).ToArray();
		foreach (string file in Directory.GetFiles("saves", "*.tass.gz")) {
			SaveFileData data = new SaveFileData();
			data.file = file;
			// Strips the extension from the file name: saves/Oak.tass.gz gives Oak.
			data.name = Path.GetFileName(file).Substring(0, Path.GetFileName(file).Length - ".tass.gz".Length);
			// Cleared for each file because the new readers close over this file's data object.
			GameSave.sections.Clear();
			GameSave.sections.Add("vanilla.timestamp", new SaveFileReader(s => data.date = new StreamReader(s, Encoding.UTF8).ReadToEnd()));
			GameSave.sections.Add("vanilla.timedata", new SaveFileReader(s => data.day = s.GetInt32().ToString()));
			// Reads in the order WorldData.Save writes: the map size, then the live unit count;
			// the rest of that section is left unread.
			GameSave.sections.Add("vanilla.worlddata", new SaveFileReader(s => { data.size = s.GetString(); data.units = s.GetInt32().ToString(); }));
			// A save that fails to load still appears in the list, with only the fields read
			// before the failure set.
			try {
				GameSave.Create(file).Load();
			} catch (Exception) {
			}
			result.Add(data);
		}
		GameSave.sections.Clear();
		foreach (KeyValuePair<string, ISaveSection> section in sections) {
			GameSave.sections.Add(section.Key, section.Value);
		}
		return result.ToArray();
	}

	/// <summary>
	/// Read-only section: Load hands the stream to the callback, while Save writes nothing and
	/// reports version 0.
	/// </summary>
	private class SaveFileReader : ISaveSection {
		private Action<Stream> read;
		public SaveFileReader(Action<Stream> read) { this.read = read; }
		public float priority { get { return 0; } }
		public void Load(Stream stream, ushort version) {
			// A null stream skips the callback, leaving the matching SaveFileData field null.
			if (stream != null) read(stream);
		}
		public void Save(Stream stream, out ushort version) { version = 0; }
	}

	private class WorldData : ISaveSection {
		private WorldManager parent;
		public WorldData(WorldManager parent) { this.parent = parent; }
		public float priority { get { return -80; } }

		public void Save(Stream stream, out ushort version) {
			// Version 1 layout: the map size string, the live unit count, then seven floats in the
			// order tin, copper, coal, iron, chicken, sheep, boar; Load reads them back in the
			// same order.
			version = 1;
			stream.WriteBytes(SaveHelper.GetBytes(parent.mapSize));
			stream.WriteBytes(SaveHelper.GetBytes(AManager<UnitManager>.getInstance().LiveUnitCount()));
			foreach (float value in new float[] { parent.mineralTin, parent.mineralCopper, parent.mineralCoal, parent.mineralIron, parent.animalChicken, parent.animalSheep, parent.animalBoar }) {
				stream.WriteBytes(SaveHelper.GetBytes(value));
			}
		}

		public void Load(Stream stream, ushort version) {
			if (stream == null) return;
			// Map size and unit count are skipped here; only GetSaveDataFiles reads them, for the
			// save list.
			stream.GetString();
			stream.GetInt32();
			parent.mineralTin = stream.GetSingle();
			parent.mineralCopper = stream.GetSingle();
			parent.mineralCoal = stream.GetSingle();
			parent.mineralIron = stream.GetSingle();
			parent.animalChicken = stream.GetSingle();
			parent.animalSheep = stream.GetSingle();
			parent.animalBoar = stream.GetSingle();
		}
	}
}
