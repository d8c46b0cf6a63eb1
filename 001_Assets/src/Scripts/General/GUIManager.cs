/*
 * Draws all of the game's immediate-mode Unity GUI from one singleton component, so every window
 * is rebuilt on each OnGUI pass from fields that persist between passes. OnGUI chooses one
 * top-level branch per pass: the fatal error screen, the game-over window, the in-game overlay, or
 * the start menu. The start menu is a state machine keyed by the string startMenu: naming,
 * overwrite check, map size, world-map location, terrain preview, wagon placement, then the game
 * starts; the Load page starts a delayed load coroutine instead. In game, the overlay stacks the
 * selected object's window, the entity frame, migrant and trade prompts, adventurer equipment, the
 * escape menu, watched resources and tooltips. Every pass first clears mouseInGUI, and any panel
 * under the cursor sets it again, so click handlers can tell whether the pointer is over the GUI.
 * Tooltips travel as slash-separated strings through GUI.tooltip and are decoded by ParseToolTip.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Timber_and_Stone;
using Timber_and_Stone.Blocks;
using Timber_and_Stone.Profession;
using Timber_and_Stone.Profession.Human;
using Timber_and_Stone.Tasks;
using Timber_and_Stone.Utility;
using System.IO;
using Timber_and_Stone.API.Event;
using Timber_and_Stone.Event;

/// <summary>
/// Singleton GUI driver; other code reaches it through getInstance(), as LoadGame does. Unity's
/// immediate-mode GUI keeps nothing between calls, so every menu page, scroll offset, toggle and
/// pending choice must live in fields here.
/// </summary>
public class GUIManager : AManager<GUIManager>
{
	// General
	public bool inStartMenu;
	/// <summary>
	/// OnGUI tests inGame before inStartMenu, so the in-game overlay wins if both are set. Start
	/// sets the start-menu pair, and "Start Game" flips both. Loading a save clears inStartMenu at
	/// once but sets inGame only after the delayed load, so for that interval neither GUI branch
	/// draws.
	/// </summary>
	public bool inGame;
	
	/// <summary>
	/// Must carry a ControlPlayer component. Update, InGameGUI, Migrant, ShowAdventurerInventory
	/// and EntityFrameGUI all fetch it without a null check.
	/// </summary>
	public Transform controllerObj;

	public List<int> indexesWorkshops;
	public List<int> indexesDoors;
	public List<int> indexesFurniture;
	public List<int> indexesMilitary;
	public List<int> indexesSiegecraft;
	public List<int> indexesLighting;
	public List<int> indexesDecor;
	public List<int> indexesStorage;

	public List<int> indexesBuildMats;
	public List<int> indexesFarmingMats;
	public List<int> indexesProcessedMats;
		
	// Top Bar
	public int topTotal;
	/// <summary>
	/// Together with topTotal these size the mouse-blocking strip that InGameGUI computes. For
	/// example, topTotal 5, width 60 and spacing 4 give a strip 5*60 + 4*4 = 316 px wide, starting
	/// at Screen.width/2 - 150 - 4.
	/// </summary>
	public int topStartY;
	public int topButtonHeight;
	public int topButtonWidth;
	public int topXSpacing;
	
	public int designationTotal;
	public int designationButtonHeight;
	public int designationButtonWidth;
	
	/// <summary>
	/// Selects the escape-menu page: -1 is closed, 0 is the main list, 1 is options, 2 is controls,
	/// 6 is quit confirmation and 8 is the save-error page. InGameGUI draws EscapeMenu whenever the
	/// value is above -1.
	/// </summary>
	public int escapeMenu;
	/// <summary>
	/// 0 means no equipment picker is open. Values 1 to 5 choose which adventurer slot list
	/// InventorySlotPrefs shows: main hand, off hand, helmet, chest, legs.
	/// </summary>
	public int inventorySlot;
	/// <summary>
	/// Records whether time was already stopped when the escape menu opened, so that closing the
	/// menu resumes play only if the game had been running.
	/// </summary>
	public bool escapePaused;
	
	/// <summary>
	/// Cleared at the start of each OnGUI pass and set by any panel under the cursor. Code such as
	/// wagon placement in New7 checks it before acting on a click.
	/// </summary>
	public bool mouseInGUI;
	public Vector2 creditsScrollPosition;

	// Misc Windows
	public APlayableEntity migrant;
	/// <summary>
	/// Update resets inventorySlot while this is null and no unit is in first-person control.
	/// Migrant also clears it when a migrant prompt opens.
	/// </summary>
	public APlayableEntity unit;
	public int unitMenu;
	
	public Transform siegeObj;
	
	public int clickX;
	public int clickY;
	
	public int nestedSlot;
	public Transform designSelection;
	public Transform loadingObj;
	/// <summary>
	/// Key of the current start-menu page; StartMenuGUI compares it against fixed strings such as
	/// "Main", "New1" to "New8", "Load", "Options", "Controls" and "Credits".
	/// </summary>
	public string startMenu;
	/// <summary>
	/// Reset to a single space at the start of every OnGUI pass, so only a panel drawn in the
	/// current pass can leave text here.
	/// </summary>
	public string tutorText;
	
	public Vector2 grabPosition;
	
	/// <summary>
	/// Panel toggles for the build and design menus. DesignRestart clears part of this set, and an
	/// incoming migrant prompt clears a wider part of it.
	/// </summary>
	bool showStructures;
	public bool showDesign;
	bool showCrafting;
	bool showBuild;
	bool buildTypeChosen;
	bool showFarm;
	bool farmTypeChosen;
	bool showMine;
	bool showChop;
	bool showRoad;
	bool showHall;
	bool showLivestock;
	bool showStorage;
	public bool showMilitary;
	// Toolbar
	int craftingMenu;
	int structuresMenu;
	public int militaryMenu;
	
	public int totalQueue;
	public int totalRes;
	
	public bool showResPref;
	public int selectedRes;
	
	/// <summary>
	/// Turning the unit list off also clears UnitList's profession filter and sort type, so the
	/// list starts unsorted the next time it opens. The null check covers calls made before Start
	/// has added the component.
	/// </summary>
	public bool showUnitList {
		get {
			return this._showUnitList;
		}
		set {
			if (!value) {
				UnitList unitList = base.GetComponent<UnitList>();
				if (unitList != null) {
					unitList.professionSort = null;
					unitList.sortType = UnitList.SortType.NONE;
				}
			}
			this._showUnitList = value;
		}
	}
	/// <summary>
	/// Backing store for showUnitList; write through the property so the sort reset runs.
	/// </summary>
	private bool _showUnitList;

	public bool showUnitRename;
	
	public bool structureRename;
	public bool structureOwnership;
	public bool structureListUnits;
	public bool deconstructure;
	public string tempName;

	public bool showEquipment;
	public string equipSlot;
	
	/// <summary>
	/// Timing and UI scratch state. The Vector2 scroll fields below must be fields because
	/// GUI.BeginScrollView returns the new offset each pass and would reset to zero if it were held
	/// in a local.
	/// </summary>
	public float halfSecond;
	public bool sleepDropBox;
	public bool sleepDropBox2;
	public Vector2 queScrollPos;
	public Vector2 loadgameScroll;
	public Vector2 EquipScrollPosition = Vector2.zero;
	public Vector2 controlsScrollPosition = Vector2.zero;
	public Vector2 controlsScrollPosition2 = Vector2.zero;
	public Vector2 optionsScrollPosition = Vector2.zero;
	
	// Graphics resources
	public string GUIMode;
	
	public Font myFont;
	public int[] materials;
	
	/// <summary>
	/// Assigned to GUI.skin at the start of every OnGUI pass; Unity does not keep a GUI.skin
	/// setting from one call to the next.
	/// </summary>
	public GUISkin skin;
	
	public GUIStyle boxStyle;
	public GUIStyle bubbleStyle;
	public GUIStyle selectedBoxStyle;
	public GUIStyle contextBoxStyle;
	public GUIStyle textStyle;
	public GUIStyle buttonStyle;
	public GUIStyle buttonStyle2;
	public GUIStyle rightClickButtonStyle;
	public GUIStyle blankButtonStyle;
	public GUIStyle centeredTextStyle;
	public GUIStyle largeCenteredTextStyle;
	public GUIStyle largeTextStyle;
	public GUIStyle rightTextStyle;
	public GUIStyle largeRightTextStyle;
	public GUIStyle leftBlankButton;
    public GUIStyle prefButton;
	public GUIStyle windowStyle;
    public GUIStyle windowStyleBlank;
	public GUIStyle windowBoxStyle;
	public GUIStyle textlineStyle;
	public GUIStyle notificationlineStyle;
	
	public GUIStyle hiddenButtonStyle;
	public GUIStyle openTabStyle;
	public GUIStyle closedTabStyle;
	public GUIStyle closedTabStyle2;
	public GUIStyle firstClosedTabStyle;
	public GUIStyle firstClosedTabStyle2;
	public GUIStyle tabWindowStyle;
	public GUIStyle boxBGStyle;
	
	public GUIStyle closeWindowButtonStyle;
	public GUIStyle minimizeButtonStyle;
	public GUIStyle maximizeButtonStyle;
	
	public GUIStyle lineStyle;
	// buttons
	public GUIStyle checkBoxStyle;
	public GUIStyle radioButtonStyle;
	public GUIStyle menuButtonStyle;
    public GUIStyle menuButtonStyle2;
	public GUIStyle plusButtonStyle;
	public GUIStyle tinyButtonStyle;
	public GUIStyle minusButtonStyle;
	
	public GUIStyle battleTextStyle;
	
	public GUIStyle progressBGStyle;
	
	/// <summary>
	/// Filled only when "Load Game" is clicked on the main page. The Load page reads its Length
	/// directly, so the page must be entered through that button.
	/// </summary>
	WorldManager.SaveFileData[] saveDataFiles;
	
	public List<string> loadSettlementNames;
	public List<string> loadDayCounters;
	public List<string> loadUnitCounters;
	public List<string> loadWorldSizes;
	public List<string> loadLastPlays;
	
	/// <summary>
	/// Resource indices pinned to the right-hand edge of the screen. WatchResources removes entries
	/// that no longer match a valid resource.
	/// </summary>
	public List<int> watchedResources;
	
	public int numberOfLoadGames;
	
	/// <summary>
	/// Written by UpdateTime and shown by GameSpeedGUI as "Day N, time".
	/// </summary>
	public int day;
	public string timeOfDay;
	
	/// <summary>
	/// When set, OnGUI draws only the game-over window and skips the rest of the GUI.
	/// </summary>
	public bool gameOver;
	
	public Texture2D tileWoodH;
	public Texture2D tileWood2H;
	public Texture2D progressBar;
	public Texture2D progressFG;
	public Texture2D progressRed;	
	public Texture2D equipIcons;
	public Texture2D arrowButtons;
	public Texture2D arrowButtons2;
	public Texture2D rightArrow;
	public Texture2D bubble;
	public Texture2D tile_stop;
	public Texture2D tile_stop2;
	public Texture2D tile_skills;
	public Texture2D tile_skills2;
	public Texture2D tile_preferences;
	public Texture2D tile_preferences2;
	public Texture2D tile_inventory;
	public Texture2D tile_inventory2;
	public Texture2D tile_information;
	public Texture2D tile_information2;
	public Texture2D tile_status;
	public Texture2D tile_status2;
	public Texture2D tile_tasks;
	public Texture2D tile_tasks2;
	public Texture2D biomeKey;
	public Texture2D logo;
	public Texture2D merchantTexure;
	public Texture2D traderTexture;
	public Texture2D gameSpeedButtons;
	public Texture2D gameSpeedSelector;
	public Texture2D windowBG;
	
	public Texture2D button_cube;
	public Texture2D button_slope;
	public Texture2D button_stair;
	public Texture2D button_wedge;
	public Texture2D button_trim;
	public Texture2D button_pillar;
	
	public int matsSort;
	
	/// <summary>
	/// -1 marks nothing selected; Start sets both of these position indices to -1.
	/// </summary>
	public int resPosIndex;
	public int resPosTab;
	public int resPosTabTotal;
	public int queuePosIndex;
	
	public int[] rawMatsSortType;
	public int[] craftSortType;
	public int[] toolsSortType;
	public int[] weaponsSortType;
	public int[] armorSortType;

	public string[] thankYou;
	
	// Options
	public int keyboardMapIndex;
 	/// <summary>
 	/// When true, the pending remap targets the modifier column of the controls table; when false,
 	/// it targets the main key.
 	/// </summary>
 	public bool keyboardMod;
	/// <summary>
	/// KeyCode name waiting to be confirmed in the remap dialog. Confirm turns it back into a
	/// KeyCode with Enum.Parse, so it must always hold a valid enum name.
	/// </summary>
	public string keyboardKey;
	
	/// <summary>
	/// Message text shown on escape page 8.
	/// </summary>
	public string saveError;
	/// <summary>
	/// Once non-null, every OnGUI pass draws only ErrorMenu, showing this exception's message and
	/// stack trace.
	/// </summary>
	public Exception fatalException;
	
	/// <summary>
	/// World-map cell picked during setup. While non-null, New5 shows the location panel, and New6
	/// draws its window only while this is set.
	/// </summary>
	public MapData selectedBlock;
	/// <summary>
	/// Instance created from the mapSelector prefab when "Settle Here" is clicked. It carries the
	/// StartSelector whose wagon becomes the settlement's first structure.
	/// </summary>
	public Transform mapSelectorObj;
	public Transform mapSelector;
	
	public Transform merchant;
	public Transform trader;
	public Transform adventureStorage;
	public List<int> tradeTypesGiven;
	public List<int> tradeAmountsGiven;
	public List<int> tradeTypesTaken;
	public List<int> tradeAmountsTaken;
	public List<Vector4> buyables;
	public List<Vector3> sellables;
	/// <summary>
	/// While non-null, InGameGUI shows the trade prompt. Accepting or declining sets it back to
	/// null, which closes the prompt.
	/// </summary>
	public Trade merchantTrade;
	
	public Texture constructionTexture;
	public Transform cube;
	/// <summary>
	/// Texture that DrawLine tints; Start points it at progressBar.
	/// </summary>
	public Texture2D lineTex;
	
	// Versioning
	string version;

	// Use this for initialization
	void Start ()
	{
		// Initial state: the start menu's main page, the escape menu closed, and -1 in each index
		// field to mean nothing is chosen yet.
		version = "Beta Version 1.6.3";
		inStartMenu = true;
		inGame = false;
		resPosIndex = -1;
		queuePosIndex = -1;
		keyboardMapIndex = -1;
		escapeMenu = -1;
		mouseInGUI = false;
		startMenu = "Main";
		GUIMode = "normal";
		// The text log drops a line equal to the line before it, so each padding line has a
		// different number of spaces. That keeps all seven stored as separate blank-looking
		// entries ahead of the title lines.
		AddTextLine(" ");
		AddTextLine("  ");
		AddTextLine("   ");
		AddTextLine("    ");
		AddTextLine("     ");
		AddTextLine("      ");
		AddTextLine("       ");
		AddTextLine("Timber and Stone");
		AddTextLine(version);
		AddTextLine("Welcome.");
		selectedBlock = null;
		// -1 makes DrawOptions adopt the resolution that matches the current screen the first time
		// it runs.
		selectedRes = -1;
		
		// Added here because the showUnitList setter and other windows look it up on this same
		// GameObject.
		this.gameObject.AddComponent(typeof(UnitList));
		
		lineTex = progressBar;
	}
	
	void Update ()
	{
		// Checked every frame so the menu key works whether or not any window is drawn.
		CheckHotKeys();
		
		// With no selected unit and no first-person unit, any open equipment picker is reset so it
		// does not reappear later.
		if (unit == null) {
			if (controllerObj.GetComponent<ControlPlayer> ().firstPersonUnit == null) {
				inventorySlot = 0;
			}
		}
	}

	public void CheckHotKeys ()
	{
		// The first branch opens the menu only from the closed state (-1). The else-if closes it
		// only from page 0, so pressing the key on a sub-page does nothing. Because the first
		// branch sets escapeMenu to 0, the else-if keeps one key press from opening and closing
		// the menu in the same call.
		if(Options.getInstance().GetMenuKey() && escapeMenu < 0 && inGame) {
			WorldManager.getInstance().controllerObj.GetComponent<ControlPlayer>().DeSelect();
			// Remember whether time was already stopped, so closing the menu does not unpause a
			// game the player had paused.
			if(Time.timeScale == 0) {
				escapePaused = true;
			}
			else {
				escapePaused = false;
			}
			escapeMenu = 0;
			// Time is paused before the save, so the save runs while the simulation is stopped.
			TimeManager.getInstance().pause();
			WorldManager.getInstance ().SaveGame();
		} 
		else if (Options.getInstance().GetMenuKey() && escapeMenu == 0 && inGame) {
			escapeMenu = -1;
			// Resume only when the game was running before the menu opened.
			if(!escapePaused) {
				TimeManager.getInstance().play();
			}
		}
	}
	
	/// <summary>
	/// Clears the build, farm, military, mine and chop choices and resets militaryMenu to 0.
	/// showDesign, showStructures and the crafting state are left unchanged.
	/// </summary>
	public void DesignRestart() {
		this.showBuild = false;
		this.showFarm = false;
    	this.showMilitary = false;
    	this.militaryMenu = 0;
		this.showMine = false;
		this.showChop = false;
		this.buildTypeChosen = false;
		this.farmTypeChosen = false;
	}

	//Draws the panel
	public void OnGUI(){
		// Unity can call OnGUI several times per frame (layout, repaint and each input event), so
		// these per-pass resets run on every call.
		GUI.skin = this.skin;
		mouseInGUI = false;
		tutorText = " ";
		
		// A fatal exception takes precedence over everything, including game over.
		if (fatalException != null) {
			ErrorMenu();
			return;
		}
		if(gameOver) {
			GameOverMenu();
			return;
		}
		// inGame is tested first; the start menu draws only while the game is not running.
		if(inGame) {
			InGameGUI();
		}
		else if(inStartMenu) {
			StartMenuGUI();
		}
		
		// Shows the size of the design selection box beside the cursor as x by z by y. Abs turns
		// negative scale components into positive sizes: a scale of (-3, 2, 4) reads "3 x 4 x 2".
		if (designSelection != null) {
			DrawTextLeftWhite(new Rect(Event.current.mousePosition.x + 8, Event.current.mousePosition.y + 24, 200, 24), Mathf.Abs (designSelection.localScale.x) + " x " + Mathf.Abs (designSelection.localScale.z) + " x " + Mathf.Abs (designSelection.localScale.y));
		}
	}
	
	/// <summary>
	/// The delay lets at least one frame pass after the button sets the loading text, before
	/// WorldManager.LoadGame runs. inGame is set only after that call returns.
	/// </summary>
	IEnumerator LoadGame(float delay, string name)
   	{
      yield return new WaitForSeconds(delay);
		WorldManager.getInstance ().LoadGame(name);
		GUIManager.getInstance().inGame = true;
   	}
	
	// Start Menu //
	public void StartMenuGUI()
	{
		// Main page: the logo, then six buttons whose labels are drawn afterwards at y + 8, so the
		// text lands on each 36 px button. Rows are spaced 44 px apart, with a wider gap before
		// Exit.
		if(startMenu == "Main") {
			// Centres a 1024 px wide logo: x = Screen.width/2 - 512.
			GUI.DrawTexture(new Rect((Screen.width / 2) - 1024 / 2, 24, 1024, 256), logo);
			
			DrawTextLeftWhite(new Rect(8, Screen.height - 32, 600, 28), version);
			
			if(DrawButton(new Rect(Screen.width / 2 - 140, 342, 280, 36), string.Empty)) {
				startMenu = "New1";
				// Pre-fills the name box for the naming page.
				tempName = "New Settlement";
			}
			if(DrawButton(new Rect(Screen.width / 2 - 140, 386, 280, 36), string.Empty)) {
				startMenu = "Load";
				// The save list is read once, here, rather than on every pass of the Load page.
				saveDataFiles = WorldManager.GetSaveDataFiles();
			}
			if(DrawButton(new Rect(Screen.width / 2 - 140, 430, 280, 36), string.Empty)) {
				startMenu = "Options";
			}
			if(DrawButton(new Rect(Screen.width / 2 - 140, 474, 280, 36), string.Empty)) {
				startMenu = "Controls";
			}
			if(DrawButton(new Rect(Screen.width / 2 - 140, 518, 280, 36), string.Empty)) {
				startMenu = "Credits";
				// The credits start at the top each time the page is opened.
				creditsScrollPosition = new Vector2(0, 0);
			}
			if(DrawButton(new Rect(Screen.width / 2 - 140, 600, 280, 36), string.Empty)) {
				Application.Quit ();
			}
			DrawTextCenteredBlack(new Rect(0, 350, Screen.width, 24), "New Game");
			DrawTextCenteredBlack(new Rect(0, 394, Screen.width, 24), "Load Game");
			DrawTextCenteredBlack(new Rect(0, 438, Screen.width, 24), "Options");
			DrawTextCenteredBlack(new Rect(0, 482, Screen.width, 24), "Controls");
			DrawTextCenteredBlack(new Rect(0, 526, Screen.width, 24), "Credits");
			DrawTextCenteredBlack(new Rect(0, 608, Screen.width, 24), "Exit");
		}
		else if(startMenu == "New1") {
			GUI.DrawTexture(new Rect((Screen.width / 2) - 1024 / 2, 24, 1024, 256), logo);
			DrawTextLeftWhite(new Rect(8, Screen.height - 32, 600, 28), version);
			
			// An empty errorText means the name passed the character check.
			string errorText = string.Empty;
			
			Rect startWindow = new Rect(UnityEngine.Screen.width / 2 - 180, 320, 360, 120);
			DrawWindow(startWindow, "Name your settlement:", false);
			UnityEngine.GUI.Box(new Rect(startWindow.xMin + 16, startWindow.yMin + 42, startWindow.width - 32, 24), string.Empty, boxStyle);
			// Capped at 22 characters; the helper also strips any newline characters from the
			// text.
			tempName = DrawTextFieldCenteredWhite("tempName", new Rect(startWindow.xMin + 16, startWindow.yMin + 42, startWindow.width - 32, 24), tempName, 22);
			// The name becomes part of a file path (saves folder + name + ".tass.gz"), so path and
			// wildcard characters are rejected.
			if (tempName.IndexOfAny(new char[] { '\\', '/', ':', '?', '*', '"', '\'', '<', '>', '|' }) != -1) {
				errorText = "Settlement name cannot contain the following characters:  / \\ : * ? \" ' < > | ";
			}
			DrawTextCenteredWhite(new Rect(0, 292, Screen.width, 24), errorText);
			if(DrawButton(new Rect(startWindow.xMin + 30, startWindow.yMin + 80, 130, 28),	"Confirm")) {
				// Confirm needs both a valid and a non-empty name; otherwise the click is ignored
				// and the page stays.
				if (errorText == string.Empty && tempName != string.Empty) {
					// The saves folder sits under the process's current directory, resolved with
					// Path.GetFullPath(".").
					string saveDirectory = Path.GetFullPath(".") + Path.DirectorySeparatorChar + "saves" + Path.DirectorySeparatorChar;
					// An existing file sends the player to the overwrite question (New3).
					// Otherwise the name is committed and the map-size page (New4) follows.
					if(File.Exists(saveDirectory + tempName + ".tass.gz")) {
						startMenu = "New3";
					}
					else {
						startMenu = "New4";
						WorldManager.getInstance().settlementName = tempName;
					}
				}
			}
			if(DrawButton(new Rect(startWindow.xMax - 30 - 130, startWindow.yMin + 80, 130, 28),	"Cancel")) {
				startMenu = "Main";
			}
		}
		else if(startMenu == "New3") {
			GUI.DrawTexture(new Rect((Screen.width / 2) - 1024 / 2, 24, 1024, 256), logo);
			DrawTextLeftWhite(new Rect(8, Screen.height - 32, 600, 28), version);
			
			Rect startWindow = new Rect(UnityEngine.Screen.width / 2 - 220, 320, 440, 120);
			DrawWindow(startWindow, "Overwrite existing save?", false);
			DrawTextCenteredBlack(new Rect(startWindow.xMin, startWindow.yMin + 30, startWindow.width, 24), "A settlement with that name already exists.");
			DrawTextCenteredBlack(new Rect(startWindow.xMin, startWindow.yMin + 52, startWindow.width, 24), "Do you wish to overwrite?");
			// Overwriting commits the name just as a fresh name does; "No" returns to the naming
			// page with tempName kept.
			if(DrawButton(new Rect(startWindow.xMin + 40, startWindow.yMin + 80, 140, 28),	"Yes")) {
				startMenu = "New4";
				WorldManager.getInstance().settlementName = tempName;
			}
			if(DrawButton(new Rect(startWindow.xMax - 40 - 140, startWindow.yMin + 80, 140, 28),	"No")) {
				startMenu = "New1";
			}
		}
		else if(startMenu == "New2") {
			GUI.DrawTexture(new Rect((Screen.width / 2) - 1024 / 2, 24, 1024, 256), logo);
			DrawTextLeftWhite(new Rect(8, Screen.height - 32, 600, 28), version);
			
			Rect startWindow = new Rect(UnityEngine.Screen.width / 2 - 300, 320, 600, 320);
			UnityEngine.GUI.Box(startWindow, "Disclaimer ", windowStyle);
			GUI.Label(new Rect(startWindow.xMin + 12, startWindow.yMin + 32, startWindow.width - 24, 160),
				"Please note that this is a beta version of Timber and Stone, and is still undergoing testing before its official release. This version and all content within is provided for testing purposes only and does not represent the quality of the final product. Bugs, glitches, lack of functionality, loss of save games, and other problems are to be expected during beta testing, and can be brought to the attention of the developer on the game's forum. www.colony-sim.example/forum/ ", centeredTextStyle);
			GUI.Label(new Rect(startWindow.xMin + 12, startWindow.yMin + 214, startWindow.width - 24, 160),
				"Thank you for playing.", rightTextStyle);
			GUI.Label(new Rect(startWindow.xMin + 12, startWindow.yMin + 240, startWindow.width - 24, 160),
				"-Lee", rightTextStyle);
			if(GUI.Button (new Rect(startWindow.xMin + 100, startWindow.yMin + 280, startWindow.width - 200, 24),
				"Continue", buttonStyle)) {
				// Continue moves to map size without touching settlementName.
				startMenu = "New4";
			}
		}
		else if(startMenu == "New4") {
			GUI.DrawTexture(new Rect((Screen.width / 2) - 1024 / 2, 24, 1024, 256), logo);
			DrawTextLeftWhite(new Rect(8, Screen.height - 32, 600, 28), version);
			
			// Each size button records mapSize, builds the world map and shows it in the middle
			// 70% of the screen (0.15 margins on every side). The return ends this pass so the
			// other buttons do not handle the same event.
			Rect startWindow = new Rect(UnityEngine.Screen.width / 2 - 210, 320, 420, 80);
			DrawWindow(startWindow, "Choose your map size:", false);
			if(DrawButton(new Rect(startWindow.xMin + 24, startWindow.yMin + 36, 108, 28),	"Small")) {
				WorldManager.getInstance().mapSize = "Small";
				startMenu = "New5";
				MapManager.getInstance().CreateWorldMap();
				MapManager.getInstance().ShowMap(.15f, .15f, .7f, .7f, true);
				return;
			}
			if(DrawButton(new Rect(startWindow.xMax - 24 - 108 - 120 - 12, startWindow.yMin + 36, 108, 28),	"Medium")) {
				WorldManager.getInstance().mapSize = "Medium";
				startMenu = "New5";
				MapManager.getInstance().CreateWorldMap();
				MapManager.getInstance().ShowMap(.15f, .15f, .7f, .7f, true);
				return;
			}
			if(DrawButton(new Rect(startWindow.xMax - 24 - 108, startWindow.yMin + 36, 108, 28),	"Large")) {
				WorldManager.getInstance().mapSize = "Large";
				startMenu = "New5";
				MapManager.getInstance().CreateWorldMap();
				MapManager.getInstance().ShowMap(.15f, .15f, .7f, .7f, true);
				return;
			}
		}
		else if(startMenu == "New5") {
			// Time is paused on every pass while the world map is up.
			TimeManager.getInstance().pause();
			// Frames the map viewport: the map spans 0.15 to 0.85 of the screen, and the window
			// extends 1 px past it on each side and 23 px above it for the title bar. Its bottom
			// edge lands at 0.85 * Screen.height + 2.
			Rect mapWindow = new Rect(UnityEngine.Screen.width*.15f - 1, UnityEngine.Screen.height*.15f - 23, UnityEngine.Screen.width*.7f + 2, UnityEngine.Screen.height*.7f + 25);
			DrawWindow(mapWindow, "World Map - Choose Starting Location", true);
			// Legend labels stack upward 24 px apart, from the bottom of the window, beside the
			// 32x256 biomeKey strip.
			DrawTextRightWhite(new Rect(mapWindow.xMin, mapWindow.yMax - 32, mapWindow.width - 36, 24), "Water");
			DrawTextRightWhite(new Rect(mapWindow.xMin, mapWindow.yMax - 32 - 24, mapWindow.width - 36, 24), "Mountains");
			DrawTextRightWhite(new Rect(mapWindow.xMin, mapWindow.yMax - 32 - 24 - 24, mapWindow.width - 36, 24), "Tundra");
			DrawTextRightWhite(new Rect(mapWindow.xMin, mapWindow.yMax - 32 - 24 - 24 - 24, mapWindow.width - 36, 24), "Desert");
			DrawTextRightWhite(new Rect(mapWindow.xMin, mapWindow.yMax - 32 - 24 - 24 - 24 - 24, mapWindow.width - 36, 24), "Swamp");
			DrawTextRightWhite(new Rect(mapWindow.xMin, mapWindow.yMax - 32 - 24 - 24 - 24 - 24 - 24, mapWindow.width - 36, 24), "Forest");
			DrawTextRightWhite(new Rect(mapWindow.xMin, mapWindow.yMax - 32 - 24 - 24 - 24 - 24 - 24 - 24, mapWindow.width - 36, 24), "Grassland");
			GUI.DrawTexture(new Rect(mapWindow.xMax - 32 - 4, mapWindow.yMax - 256 - 8, 32, 256), biomeKey);
			if(DrawButton(new Rect(mapWindow.xMin + 6, mapWindow.yMin + 32, 48, 28),	"2D")) {
				MapManager.getInstance().View2D();
			}
			if(DrawButton(new Rect(mapWindow.xMin + 58, mapWindow.yMin + 32, 48, 28),	"3D")) {
				MapManager.getInstance().View3D();
			}
			// These areas around the 2D and 3D buttons mark the mouse as over the GUI, so clicks
			// there are not taken as map clicks.
			if(new Rect(mapWindow.xMin + 4, mapWindow.yMin + 26, 54, 24).Contains(Event.current.mousePosition)) {
				mouseInGUI = true;
			}
			if(new Rect(mapWindow.xMin + 60, mapWindow.yMin + 26, 54, 24).Contains(Event.current.mousePosition)) {
				mouseInGUI = true;
			}
			
			// textY counts rows. Each row is 24 px; section headers sit at +36/+38 with a box, and
			// value rows at +40.
			if(selectedBlock != null) {
				int textY = 0; 
				
				Rect locationWindow = new Rect(Screen.width / 2 - 150, Screen.height / 2 - 222, 300, 444);
				DrawWindow(locationWindow, "Selected Location:", false);
				// Map input is switched off while the panel is shown; Cancel turns it back on.
				MapManager.getInstance().controlMap = false;
				GUI.Box(new Rect(locationWindow.xMin + 16, locationWindow.yMin + 36 + textY * 24, locationWindow.width - 32, 24), string.Empty, boxStyle);
				DrawTextLeftWhite(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 38 + textY * 24, 160, 24), "Terrain ");
				textY++;
				DrawTextLeftBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, 120, 24), "Biome: ");
				DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), selectedBlock.biome);
				textY++;
				DrawTextLeftBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, 140, 24), "Topography: ");
				// typography codes 3 to 0 map to Water, Mountainous, Hills and Flat; any other
				// value leaves the value column blank.
				if(selectedBlock.typography == 3) {
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Water");
				}
				else if(selectedBlock.typography == 2) {
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Mountainous");
				}
				else if(selectedBlock.typography == 1) {
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Hills");
				}
				else if(selectedBlock.typography == 0) {
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Flat");
				}
				textY++;
				
				DrawTextLeftBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, 120, 24), "Trees: ");
				// Tree density bands: below 0.1 None, below 0.4 Sparse, below 0.7 Medium,
				// otherwise Dense. For example, 0.55 shows "Medium".
				if (selectedBlock.trees < .1f) {
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "None");
				}
				else if(selectedBlock.trees < .4f) {
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Sparse");
				}
				else if(selectedBlock.trees < .7f) {
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Medium");
				}
				else {
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Dense");
				}
				textY++;
				
				// The water row appears only for river and/or coast; with neither, no row is drawn
				// and textY does not advance.
				if(selectedBlock.river && selectedBlock.coast) {
					DrawTextLeftBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, 120, 24), "Water: ");
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Coastal, River");
					textY++;
				}
				else if(selectedBlock.coast) {
					DrawTextLeftBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, 120, 24), "Water: ");
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Coastal");
					textY++;
				}
				else if(selectedBlock.river) {
					DrawTextLeftBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, 120, 24), "Water: ");
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "River");
					textY++;
				}
				
				GUI.Box(new Rect(locationWindow.xMin + 16, locationWindow.yMin + 36 + textY * 24, locationWindow.width - 32, 24), string.Empty, boxStyle);
				DrawTextLeftWhite(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 38 + textY * 24, 160, 24), "Minerals ");
				textY++;
				// Minerals use bands 0.2 wide with the value as a rounded percentage. For example,
				// mine_tin 0.347 gives intVal 35 and falls into "Occasional", since it is at least
				// 0.2 and below 0.4.
				int intVal = (int) (Mathf.Round(selectedBlock.mine_tin * 100));
				DrawTextLeftBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, 120, 24), "Tin: ");
				if(selectedBlock.mine_tin < .2f) {
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Rare (" + intVal + ")");
				}
				else if(selectedBlock.mine_tin < .4f) {
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Occasional (" + intVal + ")");
				}
				else if(selectedBlock.mine_tin < .6f) {
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Frequent (" + intVal + ")");
				}
				else if(selectedBlock.mine_tin < .8f) {
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Common (" + intVal + ")");
				}
				else {
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Abundant (" + intVal + ")");
				}
				textY++;
				// Copper uses the same five bands and percentage as tin.
				intVal = (int) (Mathf.Round(selectedBlock.mine_copper * 100));
				DrawTextLeftBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, 120, 24), "Copper: ");
				if(selectedBlock.mine_copper < .2f) {
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Rare (" + intVal + ")");
				}
				else if(selectedBlock.mine_copper < .4f) {
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Occasional (" + intVal + ")");
				}
				else if(selectedBlock.mine_copper < .6f) {
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Frequent (" + intVal + ")");
				}
				else if(selectedBlock.mine_copper < .8f) {
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Common (" + intVal + ")");
				}
				else {
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Abundant (" + intVal + ")");
				}
				textY++;
				// Iron uses the same five bands and percentage as tin.
				intVal = (int) (Mathf.Round(selectedBlock.mine_iron * 100));
				DrawTextLeftBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, 120, 24), "Iron: ");
				if(selectedBlock.mine_iron < .2f) {
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Rare (" + intVal + ")");
				}
				else if(selectedBlock.mine_iron < .4f) {
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Occasional (" + intVal + ")");
				}
				else if(selectedBlock.mine_iron < .6f) {
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Frequent (" + intVal + ")");
				}
				else if(selectedBlock.mine_iron < .8f) {
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Common (" + intVal + ")");
				}
				else {
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Abundant (" + intVal + ")");
				}
				textY++;
				// Coal uses the same five bands and percentage as tin.
				intVal = (int) (Mathf.Round(selectedBlock.mine_coal * 100));
				DrawTextLeftBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, 120, 24), "Coal: ");
				if(selectedBlock.mine_coal < .2f) {
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Rare (" + intVal + ")");
				}
				else if(selectedBlock.mine_coal < .4f) {
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Occasional (" + intVal + ")");
				}
				else if(selectedBlock.mine_coal < .6f) {
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Frequent (" + intVal + ")");
				}
				else if(selectedBlock.mine_coal < .8f) {
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Common (" + intVal + ")");
				}
				else {
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Abundant (" + intVal + ")");
				}
				textY++;
				
				GUI.Box(new Rect(locationWindow.xMin + 16, locationWindow.yMin + 36 + textY * 24, locationWindow.width - 32, 24), string.Empty, boxStyle);
				DrawTextLeftWhite(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 38 + textY * 24, 200, 24), "Wildlife");
				textY++;
				intVal = (int) Mathf.Round(selectedBlock.animals_boar * 100);
				// Wildlife rows are shown only for Grassland and Forest, though intVal is computed
				// in every case.
				if(selectedBlock.biome == "Grassland" || selectedBlock.biome == "Forest") {
					DrawTextLeftBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, 120, 24), "Boar: ");
					if(selectedBlock.animals_boar < .2f) {
						DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Rare (" + intVal + ")");
					}
					else if(selectedBlock.animals_boar < .4f) {
						DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Occasional (" + intVal + ")");
					}
					else if(selectedBlock.animals_boar < .6f) {
						DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Frequent (" + intVal + ")");
					}
					else if(selectedBlock.animals_boar < .8f) {
						DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Common (" + intVal + ")");
					}
					else {
						DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Abundant (" + intVal + ")");
					}
					textY++;
				}
				
				intVal = (int) (Mathf.Round(selectedBlock.animals_sheep * 100));
				if(selectedBlock.biome == "Grassland" || selectedBlock.biome == "Forest") {
					DrawTextLeftBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, 120, 24), "Sheep: ");
					if(selectedBlock.animals_sheep < .2f) {
						DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Rare (" + intVal + ")");
					}
					else if(selectedBlock.animals_sheep < .4f) {
						DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Occasional (" + intVal + ")");
					}
					else if(selectedBlock.animals_sheep < .6f) {
						DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Frequent (" + intVal + ")");
					}
					else if(selectedBlock.animals_sheep < .8f) {
						DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Common (" + intVal + ")");
					}
					else {
						DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Abundant (" + intVal + ")");
					}
					textY++;
				}
				
				intVal = (int) (Mathf.Round(selectedBlock.animals_chicken * 100));
				if(selectedBlock.biome == "Grassland" || selectedBlock.biome == "Forest") {
					DrawTextLeftBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, 120, 24), "Chicken: ");
					if(selectedBlock.animals_chicken < .2f) {
						DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Rare (" + intVal + ")");
					}
					else if(selectedBlock.animals_chicken < .4f) {
						DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Occasional (" + intVal + ")");
					}
					else if(selectedBlock.animals_chicken < .6f) {
						DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Frequent (" + intVal + ")");
					}
					else if(selectedBlock.animals_chicken < .8f) {
						DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Common (" + intVal + ")");
					}
					else {
						DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Abundant (" + intVal + ")");
					}
					textY++;
				}
				// Fish is a fixed line for any river, coast or Marine cell. It is the last row, so
				// textY is not advanced.
				if(selectedBlock.river || selectedBlock.coast || selectedBlock.biome == "Marine") {
					DrawTextLeftBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, 120, 24), "Fish: ");
					DrawTextRightBlack(new Rect(locationWindow.xMin + 30, locationWindow.yMin + 40 + textY * 24, locationWindow.width - 48, 24), "Abundant (100)");
				}
				
				// Confirm does nothing on Marine cells. Otherwise the cell's terrain, mineral and
				// animal values are copied into WorldManager before CreateNewGame, so generation
				// can read them.
				if(DrawButton(new Rect(locationWindow.xMin + 12, locationWindow.yMax - 34, 132, 28),	"Confirm")) {
					if(selectedBlock.biome != "Marine") {
						// The cell's y position divided by 32 becomes the mountains value.
						WorldManager.getInstance().mountains = selectedBlock.position.y / 32;
						WorldManager.getInstance ().trees = selectedBlock.trees;
						WorldManager.getInstance().river = selectedBlock.river;
						WorldManager.getInstance().coast = selectedBlock.coast;
						WorldManager.getInstance().mineralTin = selectedBlock.mine_tin;
						WorldManager.getInstance().mineralCopper = selectedBlock.mine_copper;
						WorldManager.getInstance ().mineralCoal = selectedBlock.mine_coal;
						WorldManager.getInstance ().mineralIron = selectedBlock.mine_iron;
						WorldManager.getInstance().animalChicken = selectedBlock.animals_chicken;
						WorldManager.getInstance().animalSheep = selectedBlock.animals_sheep;
						WorldManager.getInstance().animalBoar = selectedBlock.animals_boar;
						
						// Chunk dimensions per size: Large 16x48x16, Medium 12x48x12, and Small or
						// any other value 8x48x8.
						switch(WorldManager.getInstance().mapSize) {
							case "Large":
								WorldManager.getInstance().CreateNewGame(WorldManager.getInstance ().settlementName, new Vector3i(16, 48, 16));
								break;
							case "Medium":
								WorldManager.getInstance().CreateNewGame(WorldManager.getInstance ().settlementName, new Vector3i(12, 48, 12));
								break;
							default:
								WorldManager.getInstance().CreateNewGame(WorldManager.getInstance ().settlementName, new Vector3i(8, 48, 8));
								break;
						}
						// The map is hidden and the page moves to the terrain preview (New6).
						MapManager.getInstance().HideMap();
						startMenu = "New6";
					}
				}
				if(DrawButton(new Rect(locationWindow.xMin + 156, locationWindow.yMax - 34, 132, 28),	"Cancel")) {
					selectedBlock = null;
					MapManager.getInstance().controlMap = true;
				}
				
			}
		}
		else if(startMenu == "New6") {
			// The preview window draws only while a location is selected; "Go Back" clears it.
			if(selectedBlock != null) {
				Rect locationWindow = new Rect(Screen.width / 2 - 270, 32, 580, 180);
				DrawWindow(locationWindow, "Selected Location:", false);
				DrawTextCenteredBlack(new Rect(locationWindow.xMin + 8, locationWindow.yMin + 30, locationWindow.width - 16, 110),
					"This map has been generated based on the location you've chosen. Use the mouse controls along with the 'WASD' keys (by default) to move the camera and view the terrain. If satisfied with the map, press 'Settle Here' to continue.");
				if(DrawButton(new Rect(locationWindow.xMin + 94, locationWindow.yMax - 34, 160, 28),	"Settle Here")) {
					startMenu = "New7";
					
					// Clears input for the rest of the frame, so the click that pressed "Settle
					// Here" cannot also count as a wagon-placement click on New7.
					Input.ResetInputAxes();
					
					// The selector is created at the origin and set to selecting at once.
					mapSelectorObj = (Transform) Instantiate(mapSelector, Vector3.zero, Quaternion.identity);
					mapSelectorObj.GetComponent<StartSelector>().selecting = true;
				}
				// Go Back discards the generated chunks, returns the camera to its fixed map-view
				// position, moves bedRock up to y 200, turns off camera control and shows the 2D
				// world map again. "Find New Location" on New7 repeats this same sequence.
				if(DrawButton(new Rect(locationWindow.xMin + 306, locationWindow.yMax - 34, 160, 28),	"Go Back")) {
					ChunkManager.getInstance().DeleteChunkData();
					selectedBlock = null;
					startMenu = "New5";
					WorldManager.getInstance().controllerObj.transform.position = new Vector3(.1f, 2f, -.1f);
					WorldManager.getInstance().bedRock.transform.position = new Vector3(0, 200f, 0);
					WorldManager.getInstance().controllerObj.GetComponent<ControlPlayer>().canControl = false;
					MapManager.getInstance().View2D();
					MapManager.getInstance ().ShowMap(.15f, .15f, .7f, .7f, true);
					MapManager.getInstance().controlMap = true;
				}
				
			}
		}
		else if(startMenu == "New7") {
			Rect mapWindow = new Rect(Screen.width / 2 - 270, 32, 580, 172);
			DrawWindow(mapWindow, "Select Settling Point", false);
			DrawTextCenteredBlack(new Rect(mapWindow.xMin + 8, mapWindow.yMin + 30, mapWindow.width - 16, 100), "Use the selector and left click to choose the starting location of your settlers' wagon. Press the 'Find New Location' button to return to the World Map. When a settling point has been chosen, the game will begin.");
			
			// Clicks over this window must not place the wagon; the placement check below tests
			// mouseInGUI.
			if(mapWindow.Contains(Event.current.mousePosition)) {
				mouseInGUI = true;
			}
			
			if(DrawButton(new Rect(mapWindow.xMin + 40, mapWindow.yMax - 36, mapWindow.width - 80, 28),	"Find New Location")) {
				// The wagon and the selector are destroyed before the chunk data is deleted.
				Destroy(mapSelectorObj.GetComponent<StartSelector>().wagon.gameObject);
				Destroy(mapSelectorObj.gameObject);
				ChunkManager.getInstance().DeleteChunkData();
				selectedBlock = null;
				startMenu = "New5";
				WorldManager.getInstance().controllerObj.transform.position = new Vector3(.1f, 2f, -.1f);
				WorldManager.getInstance().bedRock.transform.position = new Vector3(0, 200f, 0);
				WorldManager.getInstance().controllerObj.GetComponent<ControlPlayer>().canControl = false;
				MapManager.getInstance().View2D();
				MapManager.getInstance ().ShowMap(.15f, .15f, .7f, .7f, true);
				MapManager.getInstance().controlMap = true;
			}
			
			// Placement happens on a left click outside the GUI, and only where StartSelector
			// reports goodPosition.
			if(Input.GetMouseButtonDown (0) && !mouseInGUI) {
				Input.ResetInputAxes();
				
				if(mapSelectorObj.GetComponent<StartSelector>().goodPosition) {
					Input.ResetInputAxes();
					
					// Finalises the wagon: selection stops, it renders textured, it is marked
					// built, AddBlocks(98) runs, and it is registered in both the built and
					// storage structure lists. "Go Back" on New8 undoes each of these steps in
					// turn.
					mapSelectorObj.GetComponent<StartSelector>().selecting = false;
					startMenu = "New8";
					mapSelectorObj.GetComponent<StartSelector>().wagon.GetComponent<BuildStructure>().choosing = false;
					mapSelectorObj.GetComponent<StartSelector>().wagon.GetComponent<BuildStructure>().RenderTextured();
					mapSelectorObj.GetComponent<StartSelector>().wagon.GetComponent<BuildStructure>().isBuilt = true;
					mapSelectorObj.GetComponent<StartSelector>().wagon.GetComponent<BuildStructure>().AddBlocks(98);
					CraftingManager.getInstance().builtStructures.Add (mapSelectorObj.GetComponent<StartSelector>().wagon.GetComponent<BuildStructure>());
					CraftingManager.getInstance().storageStructures.Add(mapSelectorObj.GetComponent<StartSelector>().wagon.GetComponent<BuildStructure>());
				}
			}
		}
		else if(startMenu == "New8") {
			Rect mapWindow = new Rect(Screen.width / 2 - 170, Screen.height / 2 - 120, 340, 68);
			DrawWindow(mapWindow, "Position Chosen", false);
			if(mapWindow.Contains(Event.current.mousePosition)) {
				mouseInGUI = true;
			}
			// Builds the world around the wagon's position, switches to in-game mode, destroys the
			// selector object and frees the world-map and noise data. The wagon is a separate
			// object and stays in the scene.
			if(DrawButton(new Rect(mapWindow.xMin + 12, mapWindow.yMax - 34, 152, 28),	"Start Game")) {
					WorldManager.getInstance().NewWorldStuff(mapSelectorObj.GetComponent<StartSelector>().wagon.position);
					inStartMenu = false;
					inGame = true;
					Destroy(mapSelectorObj.gameObject);
					MapManager.getInstance().Free();
					WorldManager.getInstance().GetComponent<Noise>().Free();
			}
			// Returns to placement: selection and choosing resume, the wagon goes back to blue, it
			// is unbuilt with AddBlocks(0), and it is removed from both structure lists.
			if(DrawButton(new Rect(mapWindow.xMin + 176, mapWindow.yMax - 34, 152, 28),	"Go Back")) {
				startMenu = "New7";
				mapSelectorObj.GetComponent<StartSelector>().selecting = true;
				mapSelectorObj.GetComponent<StartSelector>().wagon.GetComponent<BuildStructure>().choosing = true;
				mapSelectorObj.GetComponent<StartSelector>().wagon.GetComponent<BuildStructure>().RenderBlue();
				mapSelectorObj.GetComponent<StartSelector>().wagon.GetComponent<BuildStructure>().isBuilt = false;
				mapSelectorObj.GetComponent<StartSelector>().wagon.GetComponent<BuildStructure>().AddBlocks(0);
				CraftingManager.getInstance().builtStructures.Remove(mapSelectorObj.GetComponent<StartSelector>().wagon.GetComponent<BuildStructure>());
				CraftingManager.getInstance().storageStructures.Remove(mapSelectorObj.GetComponent<StartSelector>().wagon.GetComponent<BuildStructure>());
			}
			
		}
		else if(startMenu == "Load") {
			GUI.DrawTexture(new Rect((Screen.width / 2) - 1024 / 2, 24, 1024, 256), logo);
			DrawTextLeftWhite(new Rect(8, Screen.height - 32, 600, 28), version);
			
			DrawTextCenteredWhite(new Rect(0, 290, Screen.width, 28), "Choose a Game to Load:");
			
			Rect loadWindow = new Rect(Screen.width / 2 - 250, 342, 540, 340);
			// Scroll content is 120 px per save: a 100 px button plus a 20 px gap.
			Rect loadWindowScroll = new Rect(0, 0, 500, saveDataFiles.Length * 120);
			loadgameScroll = GUI.BeginScrollView(loadWindow, loadgameScroll, loadWindowScroll);
			
			for(int i = 0; i < saveDataFiles.Length; i++) {
				WorldManager.SaveFileData data = saveDataFiles[i];
				// Clicking an entry leaves the start menu, shows the loading text and starts the
				// delayed load. The return stops drawing the rest of the list in this pass.
				if(GUI.Button (new Rect(0, 120 * i, 500, 100), string.Empty, buttonStyle)) {
					inStartMenu = false;
					WorldManager.getInstance().settlementName = data.name;
					loadingObj.GetComponent<GUIText>().text = "Loading " + data.name + ".";
					StartCoroutine(LoadGame(.1f, data.file));
					return;
				}
				DrawTextCenteredWhite(new Rect(0, 8 + 120 * i, 500, 24), data.name);
				// Day and unit parts are left out when their fields are null; with both null the
				// line is empty and the helper draws nothing.
				DrawTextCenteredBlack(new Rect(0, 42 + 120 * i, 500, 24), (data.day != null ? "Day " + data.day + ".  " : string.Empty) + (data.units != null ? "  " + data.units + " Units.":string.Empty));
				DrawTextLeftBlack(new Rect(10, 74 + 120 * i, 500, 24), "Map Size:  " + (data.size != null ? data.size : "Unknown"));
				DrawTextRightBlack(new Rect(0, 74 + 120 * i, 490, 24), string.Empty + (data.date != null ? data.date : string.Empty));
			}
			
			GUI.EndScrollView();
			if(DrawButton(new Rect (Screen.width - 16 - 156, Screen.height - 28 - 16, 156, 28),
				"Back To Main")) {
					startMenu = "Main";
					return;
			}
		}
		else if(startMenu == "Options") {
			GUI.DrawTexture(new Rect((Screen.width / 2) - 1024 / 2, 24, 1024, 256), logo);
			DrawTextLeftWhite(new Rect(8, Screen.height - 32, 600, 28), version);
			// Shares its option drawing with the escape menu; only the vertical offset differs.
			DrawOptions(Screen.height / 2 - 200);
		}
		else if(startMenu == "Controls") {
			GUI.DrawTexture(new Rect((Screen.width / 2) - 1024 / 2, 24, 1024, 256), logo);
			DrawTextLeftWhite(new Rect(8, Screen.height - 32, 600, 28), version);
			DrawControls(Screen.height / 2 - 200);
		}
		else if(startMenu == "Credits") {
			// Credits scroll upward at 20 px per second. After 10 seconds the first header has
			// moved from y 500 to y 300.
			creditsScrollPosition.y -= 20 * Time.deltaTime;
			DrawTextCenteredWhite(new Rect(0, creditsScrollPosition.y + 500, UnityEngine.Screen.width, 36), "Additional Programming by:");
			GUI.Label(new Rect(0, creditsScrollPosition.y + 500 + 24, UnityEngine.Screen.width, 36), "Alex Morgan", centeredTextStyle);
			GUI.Label(new Rect(0, creditsScrollPosition.y + 500 + 48, UnityEngine.Screen.width, 36), "Jamie Carter", centeredTextStyle);
			
			DrawTextCenteredWhite(new Rect(0, creditsScrollPosition.y + 500 + 116, UnityEngine.Screen.width, 36), "Music by:");
			GUI.Label(new Rect(0, creditsScrollPosition.y + 500 + 116 + 24, UnityEngine.Screen.width, 36), "Sam Whitfield", centeredTextStyle);
			GUI.Label(new Rect(0, creditsScrollPosition.y + 500 + 116 + 48, UnityEngine.Screen.width, 36), "(http://soundtrack.example)", centeredTextStyle);
			
			DrawTextCenteredWhite(new Rect(0, creditsScrollPosition.y + 500 + 248, UnityEngine.Screen.width, 36), "Resource Descriptions by:");
			GUI.Label(new Rect(0, creditsScrollPosition.y + 500 + 248 + 24, UnityEngine.Screen.width, 36), "Chris Dalton", centeredTextStyle);
			
			DrawTextCenteredWhite(new Rect(0, creditsScrollPosition.y + 500 + 344, UnityEngine.Screen.width, 36), "Logo by:");
			GUI.Label(new Rect(0, creditsScrollPosition.y + 500 + 344 + 24, UnityEngine.Screen.width, 36), "Taylor Brooks", centeredTextStyle);
			
			DrawTextCenteredWhite(new Rect(0, creditsScrollPosition.y + 1000, UnityEngine.Screen.width, 36), "Special Thanks To:");
			GUI.Label(new Rect(0, creditsScrollPosition.y + 1024 + 24, UnityEngine.Screen.width, 24), "Jordan Hale", centeredTextStyle);
			GUI.Label(new Rect(0, creditsScrollPosition.y + 1024 + 48, UnityEngine.Screen.width, 24), "Casey Lund", centeredTextStyle);
			GUI.Label(new Rect(0, creditsScrollPosition.y + 1024 + 72, UnityEngine.Screen.width, 24), "Morgan Price", centeredTextStyle);
			GUI.Label(new Rect(0, creditsScrollPosition.y + 1024 + 96, UnityEngine.Screen.width, 24), "Riley Grant", centeredTextStyle);
			GUI.Label(new Rect(0, creditsScrollPosition.y + 1024 + 120, UnityEngine.Screen.width, 24), "Drew Fenwick", centeredTextStyle);
			GUI.Label(new Rect(0, creditsScrollPosition.y + 1024 + 144, UnityEngine.Screen.width, 24), "ForumHelper", centeredTextStyle);
			
			// y is declared outside the loop, so after it ends y equals thankYou.Length. The lines
			// after the list are placed from that value plus 5 rows, then 10 more.
			int y;
			for(y = 0; y < thankYou.Length; y++) {
				GUI.Label(new Rect(0, creditsScrollPosition.y + 1200 + (y * 24), UnityEngine.Screen.width, 24), thankYou[y], centeredTextStyle);
			}
			y += 5;
			DrawTextCenteredWhite(new Rect(0, creditsScrollPosition.y + 1200 + (y * 24), UnityEngine.Screen.width, 36), "And to everyone who pledged & donated toward the game.");
			y += 10;
			DrawTextCenteredWhite(new Rect(0, creditsScrollPosition.y + 1200 + (y * 24), UnityEngine.Screen.width, 36), "Timber and Stone created by:");
			GUI.Label(new Rect(0, creditsScrollPosition.y + 1230 + (y * 24), UnityEngine.Screen.width, 24), "Lee Ashford", centeredTextStyle);
			
			if(DrawButton(new Rect (Screen.width - 16 - 156, Screen.height - 28 - 16, 156, 28),
				"Back To Main")) {
					startMenu = "Main";
					return;
			}
		}
	}
	
	// In Game //
	public void InGameGUI()
	{
		// The game-over check runs first; if gameOver is set by then, the game-over window is
		// drawn, and the rest of the overlay still draws in the same pass.
		AManager<UnitManager>.getInstance().CheckForGameOver();
		if (gameOver) {
			GameOverMenu();
		}
		
		// A selected object that implements IGUIWindow draws its own window.
		MonoBehaviour selectedWindow = controllerObj.GetComponent<ControlPlayer>().selectedObject;
		if (selectedWindow != null && selectedWindow is IGUIWindow) {
			IGUIWindow iguiw = (IGUIWindow) selectedWindow.GetComponent(typeof(IGUIWindow));
			if (iguiw != null) {
				iguiw.GUIwindow();
			}
		}

		MonoBehaviour selectedObject = AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().selectedObject;
		if (selectedObject != null && selectedObject is APlayableEntity) {
			APlayableEntity playabl = (APlayableEntity)selectedObject;

			// workPercent is nullable and non-null while the entity is working. The viewport z
			// value is the distance from the camera, so the bar shows only between 1.5 and 11
			// units. Viewport y runs bottom-up, hence Screen.height - Screen.height * y for GUI
			// coordinates.
			if (playabl.workPercent != null) {
				Vector3 point2 = Camera.mainCamera.WorldToViewportPoint(playabl.transform.position + new Vector3(0, 0.6f, 0));
				
				if (point2.z < 11 && point2.z > 1.5) {
					DrawProgressBar(new Rect(UnityEngine.Screen.width * point2.x - 40, UnityEngine.Screen.height - UnityEngine.Screen.height * point2.y, 80, 16), playabl.workPercent.Value, true);
				}
				
				// For a human crafting a resource, the resource icon is drawn 46 px to the right
				// of the bar's centre.
				if (playabl is HumanEntity && playabl.peekTaskStack() is WorkCraftResource) {
					Resource res = (playabl.peekTaskStack() as WorkCraftResource).resource;
					
					GUI.DrawTexture(new Rect(UnityEngine.Screen.width * point2.x + 46, UnityEngine.Screen.height - UnityEngine.Screen.height * point2.y - 8, 32, 32), res.icon);
				}
			}
			EntityFrameGUI(playabl);
		}
		
		// Cursor over the top toolbar strip counts as over the GUI; see the worked width on the
		// top-bar fields.
		if (new Rect(UnityEngine.Screen.width / 2 - topButtonWidth * topTotal / 2 - topXSpacing,
			topStartY, topTotal * topButtonWidth + (topTotal - 1) * topXSpacing, topButtonHeight).Contains(Event.current.mousePosition)) {
			mouseInGUI = true;
		}
		
		// Later calls draw over earlier ones, so the tooltip, drawn last, sits on top of every
		// window.
		if(migrant != null) {
			Migrant(migrant);
		}
		if(merchantTrade != null) {
			TradeWindow();
		}
		if (adventureStorage != null) {
			ShowAdventurerInventory();
		}
		if(escapeMenu > -1) {
			EscapeMenu();
		}
		if(watchedResources.Count > 0) {
			WatchResources();
		}
		if(GUI.tooltip != string.Empty) {
			ParseToolTip();
		}
	}
	
	public void GameSpeedGUI()
	{
		// The controls are anchored 120 px from the right edge; on screens wider than 1520 px they
		// move 40 px up.
		int posX = UnityEngine.Screen.width - 120;
		int posY = 44;
		
		if(UnityEngine.Screen.width > 1520) {
			posY -= 40;
		}
		
		DrawTextLeftWhite(new Rect(10, posY + 5,
			300, 24), "Day " + day + ",   " + timeOfDay);
		
		// Four invisible buttons lie over the gameSpeedButtons texture: pause, normal speed,
		// double speed, and single-frame step.
		if (GUI.Button (new Rect (posX - 5, posY + 4, 26, 26), string.Empty, blankButtonStyle)) {
			TimeManager.getInstance().pause ();
		}
		if (GUI.Button (new Rect (posX + 27, posY + 4, 26, 26), string.Empty, blankButtonStyle)) {
			TimeManager.getInstance().play (1f);
		}
		if (GUI.Button (new Rect (posX + 58, posY + 4, 26, 26), string.Empty, blankButtonStyle)) {
			TimeManager.getInstance().play (2f);
		}
		if (GUI.Button (new Rect (posX + 84, posY + 4, 26, 26), string.Empty, blankButtonStyle)) {
			// A step pauses first, then lets AdvanceOneFrame run one frame.
			TimeManager.getInstance().pause();
			StartCoroutine(TimeManager.getInstance().AdvanceOneFrame());
		}
		
		// The highlight follows Time.timeScale: 0 marks pause, 1 marks normal, and any other value
		// marks the double-speed slot.
		if(Time.timeScale == 0) {
			GUI.DrawTexture (new Rect(posX - 8, posY + 1, 32, 32), gameSpeedSelector);
		}
		else if(Time.timeScale == 1) {
			GUI.DrawTexture (new Rect(posX + 26, posY + 1, 32, 32), gameSpeedSelector);
		}
		else {
			GUI.DrawTexture (new Rect(posX + 57, posY + 1, 32, 32), gameSpeedSelector);
		}
		
		GUI.DrawTexture (new Rect(posX - 20, posY + 5, 128, 24), gameSpeedButtons);
	
		var gameSpeedWindow = new Rect(posX - 8, posY - 2, 110, 28);
		
		if(gameSpeedWindow.Contains(Event.current.mousePosition)) {
				mouseInGUI = true;
			}
		
		// FPS and depth are joined with ", " when both options are on; with neither on, the helper
		// draws nothing.
		string appendix = string.Empty;
		
		if (Options.getInstance().toggleOptions[(int) Option.SHOW_FPS]) {
			appendix += GetComponent<FPSCounter>().FPSText;
		}
		if (Options.getInstance().toggleOptions[(int) Option.SHOW_DEPTH]) {
			if (appendix != string.Empty) {
				appendix += ", ";
			}
			appendix += "Depth: " + ChunkManager.getInstance().shownZLevel.ToString();
		}
		
		DrawTextLeftWhite(new Rect(8, posY + 36 + 2, 180, 24), appendix);
	}
	
	public void ParseToolTip() {
		int w = 0;
		// Tooltips are "type/arg/arg" strings; "/"[0] is the '/' char. The first field selects the
		// layout, and anything not matched falls to the crafting-requirements layout at the end.
		string[] tlp = GUI.tooltip.Split("/"[0]);
		string type = tlp[0];
		
		if(type == "mass") {
			float mass = float.Parse (tlp[1]);
			Rect massWindow = new Rect(Event.current.mousePosition.x + 16, Event.current.mousePosition.y + 12, 88, 24);
			UnityEngine.GUI.Box(massWindow, string.Empty, boxStyle);
			GUI.Label(new Rect(massWindow.xMin + 6, massWindow.yMin + 4, massWindow.width, 24), "Mass: " + mass, textStyle);
		}
		else if(type == "trade tooltip") {
			// The argument is a resource index; the box shows how much of it is stockpiled.
			int sell = int.Parse (tlp[1]);
			Rect windowStuff = new Rect(Event.current.mousePosition.x + 16, Event.current.mousePosition.y + 4, 200, 28);
			DrawTextLeftWhite(new Rect(windowStuff.xMin + 6, windowStuff.yMin + 4, windowStuff.width, 28), "Stockpiled: " + Utility.FormatNumberPostfix(AManager<ResourceManager>.getInstance().materials[sell]));
		}
		else if (type == "upgrade tooltip") {
			// The first argument is the old structure's index and the second the new one's. The
			// body shows the capacity gained: an old storageAmount of 50 upgraded to 100 reads
			// "Increases capacity by 50."
			BuildStructure oldBuild = AManager<ResourceManager>.getInstance().buildObjects[int.Parse(tlp[1])].GetComponent<BuildStructure>();
			BuildStructure newBuild = AManager<ResourceManager>.getInstance().buildObjects[int.Parse(tlp[2])].GetComponent<BuildStructure>();
			Rect windowStuff = new Rect(Event.current.mousePosition.x + 16, Event.current.mousePosition.y + 12, 300, 106);
			DrawWindow(windowStuff, string.Empty, false);
			UnityEngine.GUI.Box(new Rect(windowStuff.x + 6, windowStuff.yMax - 52, windowStuff.width - 12, 46), string.Empty, boxStyle);
			DrawTextLeftWhite(new Rect(windowStuff.xMin + 8, windowStuff.yMin + 4, windowStuff.width, 24), newBuild.structureName + " Upgrade");
			w = 0;
			UnityEngine.GUI.DrawTexture(new Rect(windowStuff.x + 16, windowStuff.yMax - 46, 32, 32), AManager<AssetManager>.getInstance().GetSkillIconFromProfession(newBuild.requiredCrafter));
			DrawTextLeftWhite(new Rect(windowStuff.x + 16 + 22, windowStuff.yMax - 46 + 18, 32, 32), "" + newBuild.requiredCrafterLevel);
			if(newBuild.requiresHammer) {
				// Drawn only when the structure sets requiresHammer, using entry 67 of the
				// resource icon table.
				UnityEngine.GUI.DrawTexture(new Rect(windowStuff.x + 72, windowStuff.yMax - 46, 32, 32), AManager<AssetManager>.getInstance().resourceIcons[67]);
			}
			// Requirements are laid out right to left, one 46 px slot each. An amount is greyed
			// when stock is below it, and GUI.color returns to white after every item.
			for(int v = 0; v < newBuild.resourceTypes.Length; v++) {
				UnityEngine.GUI.DrawTexture(new Rect(windowStuff.xMax - 8 - 46 - (v * 46), windowStuff.yMax - 46, 32, 32), Resource.FromID(newBuild.resourceTypes[v]).icon);
				if(AManager<ResourceManager>.getInstance().materials[newBuild.resourceTypes[v]] < newBuild.resourceAmounts[v]) {
					UnityEngine.GUI.color = Color.gray;
				}
				DrawTextLeftWhite(new Rect(windowStuff.xMax - 8 - 46 - (v * 46) + 22, windowStuff.yMax - 46 + 18, 32, 32), "" + newBuild.resourceAmounts[v], UnityEngine.GUI.color);
				UnityEngine.GUI.color = Color.white;
			}
			DrawTextCenteredBlack(new Rect(windowStuff.xMin + 8, windowStuff.yMin + 28, windowStuff.width - 16, 72), "Increases capacity by " + (newBuild.storageAmount - oldBuild.storageAmount) + ".");
		}
		else if(type == "buildstructure tooltip") {
			// The argument indexes ResourceManager.buildObjects; the window shows crafter skill
			// and level, the optional extra icon, resource costs and tooltipInfo.
			int build = int.Parse (tlp[1]);
			Rect singleStruct = new Rect(Event.current.mousePosition.x + 16, Event.current.mousePosition.y + 12, 356, 140);
			BuildStructure builder = AManager<ResourceManager>.getInstance().buildObjects[build].GetComponent<BuildStructure>();
			DrawWindow(singleStruct, string.Empty, false);
			UnityEngine.GUI.Box(new Rect(singleStruct.x + 6, singleStruct.yMax - 52, singleStruct.width - 12, 46), string.Empty, boxStyle);
			DrawTextLeftWhite(new Rect(singleStruct.xMin + 8, singleStruct.yMin + 4, singleStruct.width, 24), builder.structureName);
			w = 0;
			UnityEngine.GUI.DrawTexture(new Rect(singleStruct.x + 16, singleStruct.yMax - 46, 32, 32), AManager<AssetManager>.getInstance().GetSkillIconFromProfession(builder.requiredCrafter));
			DrawTextLeftWhite(new Rect(singleStruct.x + 16 + 22, singleStruct.yMax - 46 + 18, 32, 32), "" + builder.requiredCrafterLevel);
			if(builder.requiresHammer) {
				UnityEngine.GUI.DrawTexture(new Rect(singleStruct.x + 72, singleStruct.yMax - 46, 32, 32), AManager<AssetManager>.getInstance().resourceIcons[67]);
			}
			for(int u = 0; u < builder.resourceTypes.Length; u++) {
				UnityEngine.GUI.DrawTexture(new Rect(singleStruct.xMax - 8 - 46 - (u * 46), singleStruct.yMax - 46, 32, 32), Resource.FromID(builder.resourceTypes[u]).icon);
				if(AManager<ResourceManager>.getInstance().materials[builder.resourceTypes[u]] < builder.resourceAmounts[u]) {
					UnityEngine.GUI.color = Color.gray;
				}
				DrawTextLeftWhite(new Rect(singleStruct.xMax - 8 - 46 - (u * 46) + 22, singleStruct.yMax - 46 + 18, 32, 32), "" + builder.resourceAmounts[u], UnityEngine.GUI.color);
				UnityEngine.GUI.color = Color.white;
			}
			DrawTextLeftBlack(new Rect(singleStruct.xMin + 8, singleStruct.yMin + 28, singleStruct.width - 16, 72), builder.tooltipInfo);
		}
		else if(type == "constructionmaterial tooltip") {
			// The argument is a block index. Each constructing resource takes a 40 px row; the 88
			// px window drops to 48 px when there is only one.
			BlockProperties block = BlockProperties.blocks[int.Parse(tlp[1])];
			Rect windowStuff = new Rect(Event.current.mousePosition.x + 16, Event.current.mousePosition.y + -2, 44, 88);
			
			if (block.getConstructingResource().Count == 1) {
				windowStuff.height = 48;
			}

			DrawWindow(windowStuff, string.Empty, false, true);
			int i  = 0;
			foreach (KeyValuePair<Resource, ushort> reso in block.getConstructingResource()) {
				UnityEngine.GUI.DrawTexture(new Rect(windowStuff.x + 6, windowStuff.y + 6 + i * 40, 32, 32), reso.Key.icon);
				if(AManager<ResourceManager>.getInstance().materials[reso.Key.index] < reso.Value) {
					UnityEngine.GUI.color = Color.gray;
				}
				DrawTextLeftWhite(new Rect(windowStuff.x + 6 + 22, windowStuff.y + (i * 40) + 6 + 18, 32, 32), "" + reso.Value, UnityEngine.GUI.color);
				UnityEngine.GUI.color = Color.white;
				i++;
			}
		}
		else if(type == "unitname tooltip") {
			// The argument indexes UnitManager.playerUnits, and the box shows that unit's
			// profession and level.
			int unitCount = int.Parse (tlp[1]);
			Rect singleHuman = new Rect(Event.current.mousePosition.x + 16, Event.current.mousePosition.y + 12, 180, 24);
			APlayableEntity singleUnit = AManager<UnitManager>.getInstance().playerUnits[unitCount];
			
			UnityEngine.GUI.Box(singleHuman, "Lv. " + singleUnit.getProfession().getLevel() + " " + singleUnit.getProfession().getProfessionName(), boxStyle);
		}
		else if(type == "skill tooltip") {
			// Width is 12 px per character: "Lv. 3 Farmer" is 12 characters, so 144 px.
			string st = "Lv. " + tlp[1] + " " + tlp[2];
			Rect skillTT = new Rect(Event.current.mousePosition.x - 16, Event.current.mousePosition.y + 12, st.Length * 12, 24);
			UnityEngine.GUI.Box(skillTT, string.Empty, boxStyle);
			DrawTextCenteredWhite(skillTT, st);
		}
		else if (type == "resource tooltip") {
			string st = Resource.FromID(int.Parse(tlp[1])).name + " (" + AManager<ResourceManager>.getInstance().materials[int.Parse(tlp[1])] + ")";
			Rect skillTT = new Rect(Event.current.mousePosition.x - 16, Event.current.mousePosition.y + 12, st.Length * 12, 24);
			UnityEngine.GUI.Box(skillTT, string.Empty, boxStyle);
			DrawTextCenteredWhite(skillTT, st);
		}
		else if(type == "pixel lighting") {
			Rect gfxTT = new Rect(Event.current.mousePosition.x + 16, Event.current.mousePosition.y + 12, 200 + 28, 100 + 16);
			UnityEngine.GUI.Box(gfxTT, string.Empty, boxStyle);
			UnityEngine.GUI.Label( new Rect(gfxTT.xMin + 4, gfxTT.yMin + 4, gfxTT.width - 8, gfxTT.height - 8), "Per-Pixel lighting allows for advanced lighting functions such as dynamic shadows and SSAO.", centeredTextStyle);
		}
		else if(type == "vertex lighting") {
			Rect gfxTT = new Rect(Event.current.mousePosition.x + 16, Event.current.mousePosition.y + 12, 224 + 28, 100 + 16);
			UnityEngine.GUI.Box(gfxTT, string.Empty, boxStyle);
			UnityEngine.GUI.Label( new Rect(gfxTT.xMin + 4, gfxTT.yMin + 4, gfxTT.width - 8, gfxTT.height - 8), "Per-Vertex lighting is fast, but may cause seams when many light sources are present. Use this if you have an slower computer or old gfx card.", centeredTextStyle);
		}
		else {
			// Crafting layout: the first field gives the requirement count used for height. The
			// first loop prints "Any Crafter" for -1 and "Woodworking Bench" for -20; the second
			// reads (id, amount) pairs from index 1 and shows ids 0, 1 and 2 with current stock.
			// For "2/1/5/2/3" the height is 96, and the rows read Raw Stone 5 and Wood Logs 3.
			string[] t = GUI.tooltip.Split ("/"[0]);
			int tlpLength = int.Parse(t[0]);
			
			Rect craftTipRect = new Rect(Event.current.mousePosition.x + 16, Event.current.mousePosition.y + 12, 228, 32 + tlpLength * 32);
			UnityEngine.GUI.Box(craftTipRect, string.Empty, boxStyle);
			UnityEngine.GUI.Box(new Rect(craftTipRect.xMin, craftTipRect.yMin, craftTipRect.width, 24), "Crafting Requirements:", boxStyle);
			w = 0;
			for(int q = 0; q < t.Length; q++) {
				int check = int.Parse(t[q]);
				if(check == -1) {
					UnityEngine.GUI.Label(new Rect(craftTipRect.xMin, craftTipRect.yMin + 28 + (w * 28), craftTipRect.width, 24), "Any Crafter", centeredTextStyle);
					w++;
				}
				else if(check == -20) {
					UnityEngine.GUI.Label(new Rect(craftTipRect.xMin, craftTipRect.yMin + 28 + (w * 28), craftTipRect.width, 24), "Woodworking Bench", centeredTextStyle);
					w++;
				}
			}
			UnityEngine.GUI.color = Color.black;
			// Two underscore labels 1 px apart make a thicker black divider.
			UnityEngine.GUI.Label(new Rect(craftTipRect.xMin + 12, craftTipRect.yMin + w*28 + 5, craftTipRect.width - 24, 24), "___________________", centeredTextStyle);
			UnityEngine.GUI.Label(new Rect(craftTipRect.xMin + 12, craftTipRect.yMin + w*28 + 6, craftTipRect.width - 24, 24), "___________________", centeredTextStyle);
			UnityEngine.GUI.color = Color.white;
			for(int q = 1; q < t.Length; q+=2) {
				int check = int.Parse(t[q]);
				if(check == 0) {
					UnityEngine.GUI.Label(new Rect(craftTipRect.xMin + 50, craftTipRect.yMin + 38 + (w * 28), 120, 24), "Dirt", textStyle);
					UnityEngine.GUI.Label(new Rect(craftTipRect.xMin + 160, craftTipRect.yMin + 38 + (w * 28), 100, 24), "" + int.Parse(t[q+1]) + "   (" + AManager<ResourceManager>.getInstance().materials[0] + ")", textStyle);
					w++;
				}
				else if(check == 1) {
					UnityEngine.GUI.Label(new Rect(craftTipRect.xMin + 50, craftTipRect.yMin + 38 + (w * 28), 120, 24), "Raw Stone", textStyle);
					UnityEngine.GUI.Label(new Rect(craftTipRect.xMin + 160, craftTipRect.yMin + 38 + (w * 28), 100, 24), "" + int.Parse(t[q+1]) + "   (" + AManager<ResourceManager>.getInstance().materials[1] + ")", textStyle);
					w++;
				}
				else if(check == 2) {
					UnityEngine.GUI.Label(new Rect(craftTipRect.xMin + 50, craftTipRect.yMin + 38 + (w * 28), 120, 24), "Wood Logs", textStyle);
					UnityEngine.GUI.Label(new Rect(craftTipRect.xMin + 160, craftTipRect.yMin + 38 + (w * 28), 100, 24), "" + int.Parse(t[q+1]) + "   (" + AManager<ResourceManager>.getInstance().materials[2] + ")", textStyle);
					w++;
				}
			}
		}
	}
	
	// UI Elements //
	public void DrawProgressBar(Rect positionRect, float percent, bool showBG)
	{
		// Bars are inset 4 px. A positive fraction fills from the left, (width - 6) * percent: 80
		// px at 0.5 gives 37 px. A negative fraction draws red from the right edge leftwards: at
		// -0.25 it is 20 px wide, starting at xMax - 24.
		if(showBG) {
			UnityEngine.GUI.Box(positionRect, string.Empty, progressBGStyle);
		}
		if(percent < 0) {
			UnityEngine.GUI.DrawTexture(new Rect(positionRect.xMax - 4 + (positionRect.width * percent), positionRect.y + 4, -positionRect.width * percent, positionRect.height - 6), progressRed);
		}
		else {
			UnityEngine.GUI.DrawTexture(new Rect(positionRect.x + 4, positionRect.y + 4, (positionRect.width - 6) * percent, positionRect.height - 6), progressFG);
		}
	}
	
	public void DrawBattleDamage(DamageTaken damage, Transform entity, bool playerDelivered)
	{
		// The counter falls by 1.5 per second even when battle text is off, so each damage entry
		// still runs out.
		damage.counter -= (1.5f * Time.deltaTime);
		if (!Options.getInstance().toggleOptions[(int) Option.BATTLE_TEXT]) {
			return;
		}
		Vector3 position = UnityEngine.Camera.main.WorldToViewportPoint(entity.position + new Vector3(0, 0.5f, 0));
		
		// Colour priority: a critical hit overrides the non-player red, which overrides white, and
		// the counter is the alpha throughout.
		UnityEngine.GUI.color = new Color(255, 255, 255, damage.counter);
		if(!playerDelivered) {
			UnityEngine.GUI.color = new Color(255, 0, 0, damage.counter);
		}
		if(damage.critical) {
			UnityEngine.GUI.color = new Color(255, 255, 0, damage.counter);
		}
		
		// The label rises as the counter falls: the offset is -50 + 35 * counter, so -15 px at
		// counter 1 and -50 px at counter 0.
		GUI.Label(new Rect(Screen.width * position.x - 30, Screen.height - Screen.height * position.y - 50 + (35 * damage.counter), 60, 40), "" + damage.damage, battleTextStyle);
		UnityEngine.GUI.color = Color.white;
	}

	public void DrawLineBlack(Rect location)
	{
		DrawLine(location, Color.black);
	}
	
	public void DrawLine(Rect location, Color color)
	{
		// Unlike the text helpers, which always end on white, this restores whatever GUI.color was
		// in force before the call.
		Color oldColor = UnityEngine.GUI.color;
		UnityEngine.GUI.color = color;

		UnityEngine.GUI.DrawTexture(location, lineTex);
		UnityEngine.GUI.color = oldColor;
	}
	
	public void DrawTextLeftBlack(Rect location, string text)
	{
		// Empty text is skipped. Two faint (alpha 0.2) offset passes form a drop shadow, then the
		// text is drawn twice in black for a heavier stroke, and GUI.color ends on white.
		if(text == string.Empty) {
			return;
		}
		UnityEngine.GUI.color = new Color(0f, 0f, 0f, 0.2f);
		UnityEngine.GUI.Label( new Rect(location.xMin, location.yMin + 2, location.width, location.height + 2), text, textStyle);
		UnityEngine.GUI.Label( new Rect(location.xMin + 2, location.yMin + 2, location.width, location.height), text, textStyle);
		UnityEngine.GUI.color = Color.black;
		UnityEngine.GUI.Label( location, text, textStyle);
		UnityEngine.GUI.Label( location, text, textStyle);
		UnityEngine.GUI.color = Color.white;
	}
	
	public void DrawTextRightBlack(Rect location, string text) {
		// Right-aligned form of DrawTextLeftBlack with the same shadow passes.
		if(text == string.Empty) {
			return;
		}
		UnityEngine.GUI.color = new Color(0f, 0f, 0f, 0.2f);
		UnityEngine.GUI.Label(new Rect(location.xMin, location.yMin + 2, location.width, location.height + 2), text, rightTextStyle);
		UnityEngine.GUI.Label(new Rect(location.xMin + 2, location.yMin + 2, location.width, location.height), text, rightTextStyle);
		UnityEngine.GUI.color = Color.black;
		UnityEngine.GUI.Label(location, text, rightTextStyle);
		UnityEngine.GUI.Label(location, text, rightTextStyle);
		UnityEngine.GUI.color = Color.white;
	}
	
	public void DrawTextCenteredBlack(Rect location, string text)
	{
		// Centred form of DrawTextLeftBlack with the same shadow passes.
		if(text == string.Empty) {
			return;
		}
		UnityEngine.GUI.color = new Color(0f, 0f, 0f, 0.2f);
		UnityEngine.GUI.Label( new Rect(location.xMin, location.yMin + 2, location.width, location.height + 2), text, centeredTextStyle);
		UnityEngine.GUI.Label( new Rect(location.xMin + 2, location.yMin + 2, location.width, location.height), text, centeredTextStyle);
		UnityEngine.GUI.color = Color.black;
		UnityEngine.GUI.Label( location, text, centeredTextStyle);
		UnityEngine.GUI.Label( location, text, centeredTextStyle);
		UnityEngine.GUI.color = Color.white;
	}
	
	public void DrawTextLeftWhite(Rect location, string text) {
		DrawTextLeftWhite(location, text, Color.white);
	}
	
	public void DrawTextRightWhite(Rect location, string text) {
		DrawTextRightWhite(location, text, Color.white);
	}
	
	public void DrawTextCenteredWhite(Rect location, string text) {
		// "White" centred text goes through DrawTextCenteredColor with white as the colour.
		DrawTextCenteredColor(location, text, Color.white);
	}
	
	public string DrawTextFieldCenteredWhite(string name, Rect location, string text, int maxLength) {
		return DrawTextFieldCenteredWhite(name, location, text, Color.white, maxLength);
	}
	
	public void DrawWindow(Rect location, string text, bool hideBG = false) {
		DrawWindow(location, text, hideBG, false);
	}
	
	public void DrawWindow(Rect location, string text, bool hideBG, bool hideTitle) {
		if(!hideBG) {
			// The background tiles instead of stretching: texture coordinates of window size over
			// texture size repeat it, so a 300 px wide window over a 64 px texture repeats it
			// 4.6875 times.
			GUI.DrawTextureWithTexCoords(location, windowBG, new Rect(0, 0, location.width / windowBG.width, location.height / windowBG.height));
		}
		// hideTitle swaps in the plain box style; the title text is still drawn, and an empty
		// title draws nothing.
		if(!hideTitle) {
			UnityEngine.GUI.Box(location, string.Empty, windowStyle);
		}
		else {
			UnityEngine.GUI.Box(location, string.Empty, windowBoxStyle);
		}
			
		DrawTextCenteredWhite(new Rect(location.x, location.y + 4, location.width, 32), text);
	}
	
	public void DrawNotification(Rect location, string text, float alpha) {
		if(text == string.Empty) {
			return;
		}
		// Text at or below zero alpha is skipped. The outline and the text fade together with
		// alpha.
		if(alpha <= 0) {
			return;
		}
		
		UnityEngine.GUI.color = new Color(0f, 0f, 0f, alpha);
		UnityEngine.GUI.Label( new Rect(location.xMin, location.yMin + 2, location.width, location.height + 2), text, textStyle);
		UnityEngine.GUI.Label( new Rect(location.xMin, location.yMin - 2, location.width, location.height - 2), text, textStyle);
		UnityEngine.GUI.Label( new Rect(location.xMin + 2, location.yMin, location.width, location.height), text, textStyle);
		UnityEngine.GUI.Label( new Rect(location.xMin - 2, location.yMin, location.width, location.height), text, textStyle);
		UnityEngine.GUI.color = new Color(1f, 1f, 1f, alpha);
		UnityEngine.GUI.Label( location, text, textStyle);
		UnityEngine.GUI.Label( location, text, textStyle);
		UnityEngine.GUI.color = Color.white;
	}
	
	/// <summary>
	/// Same outline scheme as the white text helpers, but without an empty-text check, and always
	/// black behind the given colour.
	/// </summary>
	public void DrawUrgentNotification(Rect location, string text, Color col) {
		UnityEngine.GUI.color = Color.black;
		UnityEngine.GUI.Label( new Rect(location.xMin, location.yMin + 2, location.width, location.height + 2), text, textStyle);
		UnityEngine.GUI.Label( new Rect(location.xMin, location.yMin - 2, location.width, location.height - 2), text, textStyle);
		UnityEngine.GUI.Label( new Rect(location.xMin + 2, location.yMin, location.width, location.height), text, textStyle);
		UnityEngine.GUI.Label( new Rect(location.xMin - 2, location.yMin, location.width, location.height), text, textStyle);
		UnityEngine.GUI.color = col;
		UnityEngine.GUI.Label( location, text, textStyle);
		UnityEngine.GUI.Label( location, text, textStyle);
		UnityEngine.GUI.color = Color.white;
	}
	
	public void DrawTextLeftWhite(Rect location, string text, Color col) {
		if(text == string.Empty) {
			return;
		}

		// Four black passes offset by 2 px up, down, left and right form an outline; the text is
		// then drawn twice in col, and GUI.color ends on white.
		UnityEngine.GUI.color = Color.black;
		UnityEngine.GUI.Label( new Rect(location.xMin, location.yMin + 2, location.width, location.height + 2), text, textStyle);
		UnityEngine.GUI.Label( new Rect(location.xMin, location.yMin - 2, location.width, location.height - 2), text, textStyle);
		UnityEngine.GUI.Label( new Rect(location.xMin + 2, location.yMin, location.width, location.height), text, textStyle);
		UnityEngine.GUI.Label( new Rect(location.xMin - 2, location.yMin, location.width, location.height), text, textStyle);
		UnityEngine.GUI.color = col;
		UnityEngine.GUI.Label( location, text, textStyle);
		UnityEngine.GUI.Label( location, text, textStyle);
		UnityEngine.GUI.color = Color.white;
	}
	
	public void DrawTextRightWhite(Rect location, string text, Color col) {
		if(text == string.Empty) {
			return;
		}

		// With right alignment, widening or narrowing the rect by 2 px moves the text's right
		// edge, which gives the horizontal outline passes.
		UnityEngine.GUI.color = Color.black;
		UnityEngine.GUI.Label( new Rect(location.xMin, location.yMin + 2, location.width, location.height + 2), text, rightTextStyle);
		UnityEngine.GUI.Label( new Rect(location.xMin, location.yMin - 2, location.width, location.height - 2), text, rightTextStyle);
		UnityEngine.GUI.Label( new Rect(location.xMin, location.yMin, location.width + 2, location.height), text, rightTextStyle);
		UnityEngine.GUI.Label( new Rect(location.xMin, location.yMin, location.width - 2, location.height), text, rightTextStyle);
		UnityEngine.GUI.color = col;
		UnityEngine.GUI.Label( location, text, rightTextStyle);
		UnityEngine.GUI.Label( location, text, rightTextStyle);
		UnityEngine.GUI.color = Color.white;
	}
	
	public void DrawLargeTextCenteredWhite(Rect location, string text) {
		if(text == string.Empty) {
			return;
		}

		// Same four-way outline using the large centred style; ends with GUI.color white.
		UnityEngine.GUI.color = Color.black;
		UnityEngine.GUI.Label( new Rect(location.xMin, location.yMin + 2, location.width, location.height), text, largeCenteredTextStyle);
		UnityEngine.GUI.Label( new Rect(location.xMin, location.yMin - 2, location.width, location.height), text, largeCenteredTextStyle);
		UnityEngine.GUI.Label( new Rect(location.xMin + 2, location.yMin, location.width, location.height), text, largeCenteredTextStyle);
		UnityEngine.GUI.Label( new Rect(location.xMin - 2, location.yMin, location.width, location.height), text, largeCenteredTextStyle);
		UnityEngine.GUI.color = Color.white;
		UnityEngine.GUI.Label( location, text, largeCenteredTextStyle);
		UnityEngine.GUI.Label( location, text, largeCenteredTextStyle);
	}
	
	public void DrawTextCenteredColor(Rect location, string text, Color col) {
		if(text == string.Empty) {
			return;
		}

		// Shared by every centred "white" call; col sets the fill over a black outline.
		UnityEngine.GUI.color = Color.black;
		UnityEngine.GUI.Label( new Rect(location.xMin, location.yMin + 2, location.width, location.height), text, centeredTextStyle);
		UnityEngine.GUI.Label( new Rect(location.xMin, location.yMin - 2, location.width, location.height), text, centeredTextStyle);
		UnityEngine.GUI.Label( new Rect(location.xMin + 2, location.yMin, location.width, location.height), text, centeredTextStyle);
		UnityEngine.GUI.Label( new Rect(location.xMin - 2, location.yMin, location.width, location.height), text, centeredTextStyle);
		UnityEngine.GUI.color = col;
		UnityEngine.GUI.Label( location, text, centeredTextStyle);
		UnityEngine.GUI.Label( location, text, centeredTextStyle);
		UnityEngine.GUI.color = Color.white;
	}
	
	public string DrawTextFieldCenteredWhite(string name, Rect location, string text, Color col, int maxLength) {
		UnityEngine.GUI.color = col;

		// The field edits the text first, with newlines removed and at most maxLength characters.
		// The outline and the fill are then drawn over the field from the returned value, which
		// the caller must store back.
		text = UnityEngine.GUI.TextField(new Rect(location.xMin - 1, location.yMin, location.width, location.height), text.Replace("\n", "").Replace("\r", ""), maxLength, centeredTextStyle);
		UnityEngine.GUI.color = Color.black;
		UnityEngine.GUI.Label( new Rect(location.xMin, location.yMin + 2, location.width, location.height), text, centeredTextStyle);
		UnityEngine.GUI.Label( new Rect(location.xMin, location.yMin - 2, location.width, location.height), text, centeredTextStyle);
		UnityEngine.GUI.Label( new Rect(location.xMin + 2, location.yMin, location.width, location.height), text, centeredTextStyle);
		UnityEngine.GUI.Label( new Rect(location.xMin - 2, location.yMin, location.width, location.height), text, centeredTextStyle);
		UnityEngine.GUI.color = col;
		UnityEngine.GUI.Label( location, text, centeredTextStyle);
		UnityEngine.GUI.Label( location, text, centeredTextStyle);
		UnityEngine.GUI.color = Color.white;
		return text;
	}
	
	public bool DrawCheckBox(Rect location, string text, ref bool toggle)
	{
		return DrawCheckBox(location, text, ref toggle, checkBoxStyle);
	}
	
	public bool DrawCheckBox(Rect location, string text, ref bool toggle, GUIStyle style)
	{
		// Returns true only in the pass where the user changed the box; the label sits 24 px to
		// the right of the box.
		bool oldToggle = toggle;
		toggle = UnityEngine.GUI.Toggle(location, toggle, string.Empty, style);
		DrawTextLeftBlack(new Rect(location.x + 24, location.y, location.width - 24, location.height), text);
		return (oldToggle != toggle);
	}

	public bool DrawButton(Rect location, string text)
	{
		return DrawButton(location, text, false);
	}
	
	public bool DrawButton(Rect location, string text, bool selected)
	{
		bool buttonPressed;
		
		if(selected) {
			// selected uses buttonStyle2, which the resolution list uses to mark the current
			// choice.
			buttonPressed = UnityEngine.GUI.Button(location, string.Empty, buttonStyle2);
		} 
		else {
			buttonPressed = UnityEngine.GUI.Button(location, string.Empty, buttonStyle);
		}
		
		// The label is drawn after the button, 4 px lower, over its face.
		DrawTextCenteredBlack(new Rect(location.x, location.y + 4, location.width, location.height), text);
		
		return buttonPressed;
	}
	
	public bool DrawRadioButton(Rect location, string text, bool toggle)
	{
		// The hidden button catches the click; the Toggle is visual only and its result is
		// ignored, so the caller decides state from the return value.
		bool buttonPressed = UnityEngine.GUI.Button(location, string.Empty, hiddenButtonStyle);
		UnityEngine.GUI.Toggle(location, toggle, string.Empty, radioButtonStyle);
		DrawTextLeftBlack(new Rect(location.x + 24, location.y, location.width - 24, location.height), text);
		return buttonPressed;
	}
	
	public void WatchResources() {
		// Invalid entries are collected here and removed after the loop, so the drawing loop does
		// not remove them while iterating.
		List<int> removables = new List<int>();
		
		// Icons stack down from y 96 in steps of 46 px, and a new column starts 84 px to the left
		// once y passes Screen.height - 120. At height 768 the limit is 648, so each column holds
		// 13 icons: y = 96 to 648.
		int xPos = UnityEngine.Screen.width - 46;
		int yPos = 96;
		
		for(int i = 0; i < watchedResources.Count; i++) {
			// An entry is invalid when the resource array is empty, the index is past its end, or
			// the slot is null.
			if(AManager<ResourceManager>.getInstance().resources.Length <= 0 || 
				AManager<ResourceManager>.getInstance().resources.Length <= watchedResources[i] ||
				AManager<ResourceManager>.getInstance().resources[(watchedResources[i])] == null) {
				removables.Add (watchedResources[i]);
			}
			else {
				Resource watched = AManager<ResourceManager>.getInstance().resources[(watchedResources[i])];
				
				if(yPos > UnityEngine.Screen.height - 120) {
					xPos -= 84;
					yPos = 96;
				}
				
				UnityEngine.GUI.DrawTexture(new Rect(xPos, yPos, 32, 32), watched.icon);
				DrawTextRightWhite(new Rect(xPos - 52, yPos + 22, 78, 24), string.Empty + Utility.FormatNumberPostfix(AManager<ResourceManager>.getInstance().materials[watched.index]));
				
				// Only a right click (button 1) on an icon removes that entry; a left click does
				// nothing.
				if(UnityEngine.GUI.Button(new Rect(xPos, yPos, 32, 32), string.Empty, hiddenButtonStyle)) {
					if(Event.current.button == 1) {
						mouseInGUI = true;
						watchedResources.RemoveAt(i);
					}
				}
				
				yPos += 46;
			}
		}
		
		// Each invalid value removes only its first occurrence in the list.
		foreach(int remove in removables) {
			bool found = false;
			int index = -1;
			for(int j = 0; j < watchedResources.Count; j++) {
				if(remove == watchedResources[j]) {
					found = true;
					index = j;
					break;
				}
			}
			if(found && index >= 0) {
				watchedResources.RemoveAt(index);
			}
		}
	}
	
	public void AddSpare(APlayableEntity unit, int id) {
		// Input is cleared after the change so later Input polling in this frame does not also act
		// on the same click.
		unit.inventory.addRequestedItem(id);
		UnityEngine.Input.ResetInputAxes();
	}
	
	public void RemoveSpare(APlayableEntity unit, int id) {
		unit.inventory.removeRequestedItem(id);
		UnityEngine.Input.ResetInputAxes();
	}
	
	public void InventorySlotPrefs(Rect window, APlayableEntity unitI) {
		// One block per inventorySlot value, each for Adventurers only. Each gathers candidate
		// items from ResourceManager index lists and opens a list 438 px to the right of the
		// parent window, 56 px tall plus 24 px per item.
		Rect slotPrefs = new Rect(0,0,0,0);
		Rect noButtons = new Rect(0,0,0,0);
		
		if(inventorySlot == 1 && unitI.getProfession() is Adventurer) {
			List<int> weapons = new List<int>();
			weapons.AddRange(AManager<ResourceManager>.getInstance().listIndexSword);
			weapons.AddRange(AManager<ResourceManager>.getInstance().listIndexPolearm);
			weapons.AddRange(AManager<ResourceManager>.getInstance().listIndexArrowFire);
			weapons.AddRange(AManager<ResourceManager>.getInstance().listIndexArrowWorst);
			slotPrefs = new Rect(window.xMin + 438, window.yMin + 50, 260, 56 + (weapons.Count * 24));
			
			DrawWindow(slotPrefs, "<  Main Hand", false);
			// "Remove" returns the equipped item to stock (+1), clears the slot and closes the
			// picker.
			if(DrawButton(new Rect(slotPrefs.xMin + 8, slotPrefs.yMin + 28, slotPrefs.width - 16, 28), "- Remove -")) {
				if(unitI.weaponR != null) {
					AManager<ResourceManager>.getInstance().materials[unitI.weaponR.index] +=1;
				}
				unitI.SetHandR(null);
				inventorySlot = 0;
			}
			for(int r = 0; r < weapons.Count; r++) {
				bool available = false;
				// Only items with stock above zero are clickable and drawn in white; the rest are
				// listed in black.
				if(AManager<ResourceManager>.getInstance().materials[weapons[r]] > 0) {
					available = true;
					if(UnityEngine.GUI.Button(new Rect(slotPrefs.xMin + 2, slotPrefs.yMin + 23 + 30 + (r * 24), slotPrefs.width - 4, 24), string.Empty, blankButtonStyle)) {
						// Swapping returns the old item to stock before equipping the new one and
						// taking one from its stock. With 3 in stock, stock drops to 2, and the
						// old item's count rises by 1.
						if(unitI.weaponR != null) {
							AManager<ResourceManager>.getInstance().materials[unitI.weaponR.index] +=1;
						}
						unitI.SetHandR(Resource.FromID(weapons[r]));
						AManager<ResourceManager>.getInstance().materials[Resource.FromID(weapons[r]).index] -= 1;
						inventorySlot = 0;
					}
				}
				if(available) {
					DrawTextLeftWhite(new Rect(slotPrefs.xMin + 6, slotPrefs.yMin + 25 + 30 + (r * 24), 194, 24), Resource.FromID(weapons[r]).name);
					DrawTextRightWhite(new Rect(slotPrefs.xMin + 6, slotPrefs.yMin + 25 + 30 + (r * 24), 248, 24), string.Empty + AManager<ResourceManager>.getInstance().materials[weapons[r]]);
				}
				else {
					DrawTextLeftBlack(new Rect(slotPrefs.xMin + 6, slotPrefs.yMin + 25 + 30 + (r * 24), 194, 24), Resource.FromID(weapons[r]).name);
					DrawTextRightBlack(new Rect(slotPrefs.xMin + 6, slotPrefs.yMin + 25 + 30 + (r * 24), 248, 24), string.Empty + AManager<ResourceManager>.getInstance().materials[weapons[r]]);
				}
			}
		}
		// Off-hand slot: bows and shields, with the same swap and stock rules as the main hand.
		if(inventorySlot == 2 && unitI.getProfession() is Adventurer) {
			List<int> weapons = new List<int>();
			weapons.AddRange(AManager<ResourceManager>.getInstance().listIndexBow);
			weapons.AddRange(AManager<ResourceManager>.getInstance().listIndexShield);
			slotPrefs = new Rect(window.xMin + 438, window.yMin + 50, 260, 56 + (weapons.Count * 24));
			
			DrawWindow(slotPrefs, "<  Off Hand", false);
			if(DrawButton(new Rect(slotPrefs.xMin + 8, slotPrefs.yMin + 28, slotPrefs.width - 16, 28), "- Remove -")) {
				if(unitI.weaponL != null) {
					AManager<ResourceManager>.getInstance().materials[unitI.weaponL.index] +=1;
				}
				unitI.SetHandL(null);
				inventorySlot = 0;
			}
			for(int r = 0; r < weapons.Count; r++) {
				bool available = false;
				if(AManager<ResourceManager>.getInstance().materials[weapons[r]] > 0) {
					available = true;
					if(UnityEngine.GUI.Button(new Rect(slotPrefs.xMin + 2, slotPrefs.yMin + 23 + 30 + (r * 24), slotPrefs.width - 4, 24), string.Empty, blankButtonStyle)) {
						if(unitI.weaponL != null) {
							AManager<ResourceManager>.getInstance().materials[unitI.weaponL.index] +=1;
						}
						unitI.SetHandL(Resource.FromID(weapons[r]));
						AManager<ResourceManager>.getInstance().materials[Resource.FromID(weapons[r]).index] -= 1;
						inventorySlot = 0;
					}
				}
				if(available) {
					DrawTextLeftWhite(new Rect(slotPrefs.xMin + 6, slotPrefs.yMin + 25 + 30 + (r * 24), 194, 24), Resource.FromID(weapons[r]).name);
					DrawTextRightWhite(new Rect(slotPrefs.xMin + 6, slotPrefs.yMin + 25 + 30 + (r * 24), 248, 24), string.Empty + AManager<ResourceManager>.getInstance().materials[weapons[r]]);
				}
				else {
					DrawTextLeftBlack(new Rect(slotPrefs.xMin + 6, slotPrefs.yMin + 25 + 30 + (r * 24), 194, 24), Resource.FromID(weapons[r]).name);
					DrawTextRightBlack(new Rect(slotPrefs.xMin + 6, slotPrefs.yMin + 25 + 30 + (r * 24), 248, 24), string.Empty + AManager<ResourceManager>.getInstance().materials[weapons[r]]);
				}
			}
		}
		// Helmet slot: light and heavy helms, with the same swap and stock rules.
		if(inventorySlot == 3 && unitI.getProfession() is Adventurer) {
			List<int> weapons = new List<int>();
			weapons.AddRange(AManager<ResourceManager>.getInstance().listIndexLightHelm);
			weapons.AddRange(AManager<ResourceManager>.getInstance().listIndexHeavyHelm);
			slotPrefs = new Rect(window.xMin + 438, window.yMin + 50, 260, 56 + (weapons.Count * 24));
			
			DrawWindow(slotPrefs, "<  Helmet", false);
			if(DrawButton(new Rect(slotPrefs.xMin + 8, slotPrefs.yMin + 28, slotPrefs.width - 16, 28), "- Remove -")) {
				if(unitI.armorHelm != null) {
					AManager<ResourceManager>.getInstance().materials[unitI.armorHelm.index] +=1;
				}
				unitI.SetHelm(null);
				inventorySlot = 0;
			}
			for(int r = 0; r < weapons.Count; r++) {
				bool available = false;
				if(AManager<ResourceManager>.getInstance().materials[weapons[r]] > 0) {
					available = true;
					if(UnityEngine.GUI.Button(new Rect(slotPrefs.xMin + 2, slotPrefs.yMin + 23 + 30 + (r * 24), slotPrefs.width - 4, 24), string.Empty, blankButtonStyle)) {
						if(unitI.armorHelm != null) {
							AManager<ResourceManager>.getInstance().materials[unitI.armorHelm.index] +=1;
						}
						unitI.SetHelm(Resource.FromID(weapons[r]));
						AManager<ResourceManager>.getInstance().materials[Resource.FromID(weapons[r]).index] -= 1;
						inventorySlot = 0;
					}
				}
				if(available) {
					DrawTextLeftWhite(new Rect(slotPrefs.xMin + 6, slotPrefs.yMin + 25 + 30 + (r * 24), 194, 24), Resource.FromID(weapons[r]).name);
					DrawTextRightWhite(new Rect(slotPrefs.xMin + 6, slotPrefs.yMin + 25 + 30 + (r * 24), 248, 24), string.Empty + AManager<ResourceManager>.getInstance().materials[weapons[r]]);
				}
				else {
					DrawTextLeftBlack(new Rect(slotPrefs.xMin + 6, slotPrefs.yMin + 25 + 30 + (r * 24), 194, 24), Resource.FromID(weapons[r]).name);
					DrawTextRightBlack(new Rect(slotPrefs.xMin + 6, slotPrefs.yMin + 25 + 30 + (r * 24), 248, 24), string.Empty + AManager<ResourceManager>.getInstance().materials[weapons[r]]);
				}
			}
		}
		// Chest slot: light and heavy chestpieces, with the same swap and stock rules.
		if(inventorySlot == 4 && unitI.getProfession() is Adventurer) {
			List<int> weapons = new List<int>();
			weapons.AddRange(AManager<ResourceManager>.getInstance().listIndexLightChest);
			weapons.AddRange(AManager<ResourceManager>.getInstance().listIndexHeavyChest);
			slotPrefs = new Rect(window.xMin + 438, window.yMin + 50, 260, 56 + (weapons.Count * 24));
			
			DrawWindow(slotPrefs, "<  Chestpiece", false);
			if(DrawButton(new Rect(slotPrefs.xMin + 8, slotPrefs.yMin + 28, slotPrefs.width - 16, 28), "- Remove -")) {
				if(unitI.armorChest != null) {
					AManager<ResourceManager>.getInstance().materials[unitI.armorChest.index] +=1;
				}
				unitI.SetChest(null);
				inventorySlot = 0;
			}
			for(int r = 0; r < weapons.Count; r++) {
				bool available = false;
				if(AManager<ResourceManager>.getInstance().materials[weapons[r]] > 0) {
					available = true;
					if(UnityEngine.GUI.Button(new Rect(slotPrefs.xMin + 2, slotPrefs.yMin + 23 + 30 + (r * 24), slotPrefs.width - 4, 24), string.Empty, blankButtonStyle)) {
						if(unitI.armorChest != null) {
							AManager<ResourceManager>.getInstance().materials[unitI.armorChest.index] +=1;
						}
						unitI.SetChest(Resource.FromID(weapons[r]));
						AManager<ResourceManager>.getInstance().materials[Resource.FromID(weapons[r]).index] -= 1;
						inventorySlot = 0;
					}
				}
				if(available) {
					DrawTextLeftWhite(new Rect(slotPrefs.xMin + 6, slotPrefs.yMin + 25 + 30 + (r * 24), 194, 24), Resource.FromID(weapons[r]).name);
					DrawTextRightWhite(new Rect(slotPrefs.xMin + 6, slotPrefs.yMin + 25 + 30 + (r * 24), 248, 24), string.Empty + AManager<ResourceManager>.getInstance().materials[weapons[r]]);
				}
				else {
					DrawTextLeftBlack(new Rect(slotPrefs.xMin + 6, slotPrefs.yMin + 25 + 30 + (r * 24), 194, 24), Resource.FromID(weapons[r]).name);
					DrawTextRightBlack(new Rect(slotPrefs.xMin + 6, slotPrefs.yMin + 25 + 30 + (r * 24), 248, 24), string.Empty + AManager<ResourceManager>.getInstance().materials[weapons[r]]);
				}
			}
		}
		// This list is titled "Leggings" but fills the armorBoots slot through SetBoots.
		if(inventorySlot == 5 && unitI.getProfession() is Adventurer) {
			List<int> weapons = new List<int>();
			weapons.AddRange(AManager<ResourceManager>.getInstance().listIndexLightLegs);
			weapons.AddRange(AManager<ResourceManager>.getInstance().listIndexHeavyLegs);
			slotPrefs = new Rect(window.xMin + 438, window.yMin + 50, 260, 56 + (weapons.Count * 24));
			
			DrawWindow(slotPrefs, "<  Leggings", false);
			if(DrawButton(new Rect(slotPrefs.xMin + 8, slotPrefs.yMin + 28, slotPrefs.width - 16, 28), "- Remove -")) {
				if(unitI.armorBoots != null) {
					AManager<ResourceManager>.getInstance().materials[unitI.armorBoots.index] +=1;
				}
				unitI.SetBoots(null);
				inventorySlot = 0;
			}
			for(int r = 0; r < weapons.Count; r++) {
				bool available = false;
				if(AManager<ResourceManager>.getInstance().materials[weapons[r]] > 0) {
					available = true;
					if(UnityEngine.GUI.Button(new Rect(slotPrefs.xMin + 2, slotPrefs.yMin + 23 + 30 + (r * 24), slotPrefs.width - 4, 24), string.Empty, blankButtonStyle)) {
						if(unitI.armorBoots != null) {
							AManager<ResourceManager>.getInstance().materials[unitI.armorBoots.index] +=1;
						}
						unitI.SetBoots(Resource.FromID(weapons[r]));
						AManager<ResourceManager>.getInstance().materials[Resource.FromID(weapons[r]).index] -= 1;
						inventorySlot = 0;
					}
				}
				if(available) {
					DrawTextLeftWhite(new Rect(slotPrefs.xMin + 6, slotPrefs.yMin + 25 + 30 + (r * 24), 194, 24), Resource.FromID(weapons[r]).name);
					DrawTextRightWhite(new Rect(slotPrefs.xMin + 6, slotPrefs.yMin + 25 + 30 + (r * 24), 248, 24), string.Empty + AManager<ResourceManager>.getInstance().materials[weapons[r]]);
				}
				else {
					DrawTextLeftBlack(new Rect(slotPrefs.xMin + 6, slotPrefs.yMin + 25 + 30 + (r * 24), 194, 24), Resource.FromID(weapons[r]).name);
					DrawTextRightBlack(new Rect(slotPrefs.xMin + 6, slotPrefs.yMin + 25 + 30 + (r * 24), 248, 24), string.Empty + AManager<ResourceManager>.getInstance().materials[weapons[r]]);
				}
			}
		}
		
		// A left click outside the picker closes it. Hovering over the picker marks the mouse as
		// in the GUI.
		if(Input.GetMouseButtonDown (0)
			&& !slotPrefs.Contains(Event.current.mousePosition) 
			&& !noButtons.Contains(Event.current.mousePosition)) {
			inventorySlot = 0;
		}
		else if(slotPrefs.Contains(Event.current.mousePosition)) {
			mouseInGUI = true;
		}
		else if(noButtons.Contains(Event.current.mousePosition)) {
			mouseInGUI = true;
		}
	}
	
	public void ShowAdventurerInventory() {
		// storageID is read before the null check, so adventureStorage must be set. With no
		// first-person unit, the window is closed by clearing adventureStorage.
		int storageID = adventureStorage.GetComponent<BuildStructure>().storageIndex;
		APlayableEntity unitI = controllerObj.GetComponent<ControlPlayer>().firstPersonUnit;
		Rect advShrinePrefs = new Rect(Screen.width / 2 - 234, 140, 468, 240);
		if (unitI == null)  {
			adventureStorage = null;
			inventorySlot = 0;
			return;
		}
		DrawWindow(advShrinePrefs, unitI.unitName + " (Adventurer) Equipment", false);
		// storageID 7 or 99 enables the two hand slots, and 8 or 99 enables the three armour
		// slots. Disabled slots are drawn as plain boxes.
		if(storageID == 7 || storageID == 99) {
			if(GUI.Button(new Rect(advShrinePrefs.xMin + 172, advShrinePrefs.yMin + 48, 264, 28), string.Empty, buttonStyle)) {
				inventorySlot = 1;
			}
			
			if(GUI.Button(new Rect(advShrinePrefs.xMin + 172, advShrinePrefs.yMin + 48 + 32, 264, 28), string.Empty, buttonStyle)) {
				inventorySlot = 2;
			}
		}
		else {
			UnityEngine.GUI.Box(new Rect(advShrinePrefs.xMin + 172, advShrinePrefs.yMin + 48, 264, 24), string.Empty, boxStyle);
			UnityEngine.GUI.Box(new Rect(advShrinePrefs.xMin + 172, advShrinePrefs.yMin + 48 + 32, 264, 24), string.Empty, boxStyle);
		}
		if(storageID == 8 || storageID == 99) {
			if(GUI.Button(new Rect(advShrinePrefs.xMin + 172, advShrinePrefs.yMin + 48 + 32 + 32, 264, 28), string.Empty, buttonStyle)) {
				inventorySlot = 3;
			}
			
			if(GUI.Button(new Rect(advShrinePrefs.xMin + 172, advShrinePrefs.yMin + 48 + 32 + 32 + 32, 264, 28), string.Empty, buttonStyle)) {
				inventorySlot = 4;
			}
			
			if(GUI.Button(new Rect(advShrinePrefs.xMin + 172, advShrinePrefs.yMin + 48 + 32 + 32 + 32 + 32, 264, 28), string.Empty, buttonStyle)) {
				inventorySlot = 5;
			}
		}
		else {
			UnityEngine.GUI.Box(new Rect(advShrinePrefs.xMin + 172, advShrinePrefs.yMin + 48 + 32 + 32, 264, 28), string.Empty, boxStyle);
			UnityEngine.GUI.Box(new Rect(advShrinePrefs.xMin + 172, advShrinePrefs.yMin + 48 + 32 + 32 + 32, 264, 28), string.Empty, boxStyle);
			UnityEngine.GUI.Box(new Rect(advShrinePrefs.xMin + 172, advShrinePrefs.yMin + 48 + 32 + 32 + 32 + 32, 264, 28), string.Empty, boxStyle);
		}
		
		DrawTextLeftBlack(new Rect(advShrinePrefs.xMin + 50, advShrinePrefs.yMin + 48 + 6, 300, 24), "Main Hand");
		DrawTextLeftBlack(new Rect(advShrinePrefs.xMin + 50, advShrinePrefs.yMin + 48 + 6 + 32, 300, 24), "Off Hand");
		DrawTextLeftBlack(new Rect(advShrinePrefs.xMin + 50, advShrinePrefs.yMin + 48 + 6 + 32 + 32, 300, 24), "Helmet");
		DrawTextLeftBlack(new Rect(advShrinePrefs.xMin + 50, advShrinePrefs.yMin + 48 + 6 + 32 + 32 + 32, 300, 24), "Chestpiece");
		DrawTextLeftBlack(new Rect(advShrinePrefs.xMin + 50, advShrinePrefs.yMin + 48 + 6 + 32 + 32 + 32 + 32, 300, 24), "Boots");
		
		// Each filled slot shows its item's icon and name on the matching row.
		if (unitI.weaponR != null) {
			UnityEngine.GUI.DrawTexture(new Rect(advShrinePrefs.xMin + 174, advShrinePrefs.yMin + 48 - 2, 32, 32), unitI.weaponR.icon);
			DrawTextLeftBlack(new Rect(advShrinePrefs.xMin + 174 + 42, advShrinePrefs.yMin + 48 + 6, 240, 24), unitI.weaponR.name);
		}
		if (unitI.weaponL != null) {
			UnityEngine.GUI.DrawTexture(new Rect(advShrinePrefs.xMin + 174, advShrinePrefs.yMin + 48 + 32 - 2, 32, 32), unitI.weaponL.icon);
			DrawTextLeftBlack(new Rect(advShrinePrefs.xMin + 174 + 42, advShrinePrefs.yMin + 48 + 6 + 32, 240, 24), unitI.weaponL.name);
		}
		if (unitI.armorHelm != null) {
			UnityEngine.GUI.DrawTexture(new Rect(advShrinePrefs.xMin + 174, advShrinePrefs.yMin + 48 + 32 + 32 - 2, 32, 32), unitI.armorHelm.icon);
			DrawTextLeftBlack(new Rect(advShrinePrefs.xMin + 174 + 42, advShrinePrefs.yMin + 48 + 6 + 32 + 32, 240, 24), unitI.armorHelm.name);
		}
		if (unitI.armorChest != null) {
			UnityEngine.GUI.DrawTexture(new Rect(advShrinePrefs.xMin + 174, advShrinePrefs.yMin + 48 + 32 + 32 + 32 - 2, 32, 32), unitI.armorChest.icon);
			DrawTextLeftBlack(new Rect(advShrinePrefs.xMin + 174 + 42, advShrinePrefs.yMin + 48 + 6 + 32 + 32 + 32, 240, 24), unitI.armorChest.name);
		}
		if (unitI.armorBoots != null) {
			UnityEngine.GUI.DrawTexture(new Rect(advShrinePrefs.xMin + 174, advShrinePrefs.yMin + 48 + 32 + 32 + 32 + 32 - 2, 32, 32), unitI.armorBoots.icon);
			DrawTextLeftBlack(new Rect(advShrinePrefs.xMin + 174 + 42, advShrinePrefs.yMin + 48 + 6 + 32 + 32 + 32 + 32, 240, 24), unitI.armorBoots.name);
		}
		
		// The picker is drawn after the main window so it appears on top.
		if(inventorySlot > 0) {
			InventorySlotPrefs(advShrinePrefs, unitI);
		}
	}
	
	/// <summary>
	/// Logs the message, the exception message, and then each stack-trace line as its own entry.
	/// </summary>
	public void AddTextLine(string msg, Exception ex) {
		AddTextLine(msg);
		AddTextLine(ex.Message);
		foreach (string t in ex.StackTrace.Split('\n')) {
			AddTextLine(t);
		}
	}

	public void AddTextLine(string newLine) {
		AddTextLine(newLine, null, false);
	}
	
	/// <summary>
	/// Log lines (notification false) skip an exact repeat of the last line and hold at most 50,
	/// dropping the oldest from all three parallel lists together so they stay aligned.
	/// Notifications are skipped when the same text is already queued anywhere. The one-argument
	/// overload logs; this overload defaults to a notification.
	/// </summary>
	public void AddTextLine(string newLine, Transform linkObject, bool notification = true) {
		// Requires a NotificationWindow component on this same GameObject.
		NotificationWindow notify = base.GetComponent<NotificationWindow>();
		if(!notification) {
			if (notify.textLines.Count > 0 && newLine == notify.textLines[notify.textLines.Count - 1]) {
				return;
			}
			if(notify.textLines.Count >= 50) {
				notify.textLines.RemoveAt(0);
				notify.textAlpha.RemoveAt(0);
				notify.textLinkObjects.RemoveAt(0);
			}
			notify.textLines.Add(newLine);
			notify.textAlpha.Add(1f);
			notify.textLinkObjects.Add(linkObject);
		}
		else if (notification) {
			if(notify.notificationLines.Count > 0) {
				for(int i = 0; i < notify.notificationLines.Count; i++) {
					if(newLine == notify.notificationLines[i]) {
						return;
					}
				}
			}
			notify.notificationLines.Add(newLine);
			notify.notificationObjects.Add(linkObject);
		}
		
		// Scrolls so the newest ten lines are in view. With fewer than ten the value goes
		// negative: 4 lines at lineHeight 20 give -120.
		notify.chatScrollPosition.y = ((notify.textLines.Count + notify.notificationLines.Count - 10) * notify.lineHeight);
	}
	
	public void TradeWindow() {
		
		// While a trade is pending, every pass deselects and pauses.
		WorldManager.getInstance().controllerObj.GetComponent<ControlPlayer>().DeSelect();
		
		TimeManager.getInstance().pause();
		Rect tradeWindow = new Rect(Screen.width / 2 - 280, 172, 560, 162);
			DrawWindow(tradeWindow, "A transaction has been negotiated:", false);
			// playerSell means the merchant buys. The player gives merchantTrade.amount of the
			// resource and receives merchantTrade.value of resource 55; the else branch reverses
			// the two sides.
			if(merchantTrade.playerSell) {
				UnityEngine.GUI.Box(new Rect(tradeWindow.x + 48, tradeWindow.y + 80, 450, 36), string.Empty, boxStyle);
				
				UnityEngine.GUI.DrawTexture(new Rect(tradeWindow.xMin - 10, tradeWindow.yMin - 65, 128, 256), merchantTexure);
				UnityEngine.GUI.DrawTexture(new Rect(tradeWindow.xMax - 118, tradeWindow.yMin - 65, 128, 256), traderTexture);
				
				DrawTextCenteredBlack(new Rect(tradeWindow.xMin + 110, tradeWindow.yMin + 32, tradeWindow.width - 220, 48), "The merchant is willing to buy " + merchantTrade.amount + " " + merchantTrade.resource.name + " for " + merchantTrade.value + " coin.");
				// Invisible labels carry "trade tooltip/<index>" strings, so hovering an icon
				// shows its stockpile through ParseToolTip.
				UnityEngine.GUI.Label(new Rect(tradeWindow.x + 174, tradeWindow.yMin + 86, 80, 24), new GUIContent(string.Empty, "trade tooltip/55"), boxStyle); 
				UnityEngine.GUI.DrawTexture(new Rect(tradeWindow.xMin + 174, tradeWindow.yMin + 82, 32, 32), Resource.FromID(55).icon);
				DrawTextLeftWhite(new Rect(tradeWindow.xMin + 174 + 48, tradeWindow.yMin + 88, 72, 24), "x " + Utility.FormatNumberPostfix(merchantTrade.value));
				

				UnityEngine.GUI.Label(new Rect(tradeWindow.xMax - 164 - 32 - 44, tradeWindow.yMin + 86, 80, 24), new GUIContent(string.Empty, "trade tooltip/" + merchantTrade.resource.index), boxStyle); 
				UnityEngine.GUI.DrawTexture(new Rect(tradeWindow.xMax - 164 - 32, tradeWindow.yMin + 82, 32, 32), merchantTrade.resource.icon);
				DrawTextRightWhite(new Rect(tradeWindow.xMax - 164 - 32 - 40 - 44, tradeWindow.yMin + 88, 72, 24), Utility.FormatNumberPostfix(merchantTrade.amount) + " x");
				
				if(DrawButton(new Rect(tradeWindow.xMin + 124, tradeWindow.yMax - 38, 154, 28),	"Accept")) {
					// Accept moves both resources, resumes play and clears merchantTrade, which
					// closes the window.
					AManager<ResourceManager>.getInstance().AddResource(55, merchantTrade.value);
					AManager<ResourceManager>.getInstance().ReduceResource(merchantTrade.resource.index, merchantTrade.amount);
					TimeManager.getInstance().play();
					merchantTrade = null;
				}
				// Decline only clears the trade and resumes play.
				if(DrawButton(new Rect(tradeWindow.xMax - 124 - 144, tradeWindow.yMax - 38, 154, 28),	"Decline")) {
					merchantTrade = null;
					TimeManager.getInstance().play();
				}
			}
			else {
				UnityEngine.GUI.Box(new Rect(tradeWindow.x + 48, tradeWindow.y + 80, 450, 36), string.Empty, boxStyle);
				
				UnityEngine.GUI.DrawTexture(new Rect(tradeWindow.xMin - 10, tradeWindow.yMin - 65, 128, 256), merchantTexure);
				UnityEngine.GUI.DrawTexture(new Rect(tradeWindow.xMax - 118, tradeWindow.yMin - 65, 128, 256), traderTexture);
				
				DrawTextCenteredBlack(new Rect(tradeWindow.xMin + 110, tradeWindow.yMin + 32, tradeWindow.width - 220, 48), "The merchant is willing to sell " + merchantTrade.amount + " " + merchantTrade.resource.name + " for " + merchantTrade.value + " coin.");
				UnityEngine.GUI.Label(new Rect(tradeWindow.x + 174, tradeWindow.yMin + 86, 80, 24), new GUIContent(string.Empty, "trade tooltip/" + merchantTrade.resource.index), boxStyle); 
				UnityEngine.GUI.DrawTexture(new Rect(tradeWindow.xMin + 174, tradeWindow.yMin + 82, 32, 32), merchantTrade.resource.icon);
				DrawTextLeftWhite(new Rect(tradeWindow.xMin + 174 + 48, tradeWindow.yMin + 88, 72, 24), "x " + Utility.FormatNumberPostfix(merchantTrade.amount));
				

				UnityEngine.GUI.Label(new Rect(tradeWindow.xMax - 164 - 32 - 44, tradeWindow.yMin + 86, 80, 24), new GUIContent(string.Empty, "trade tooltip/55"), boxStyle); 
				UnityEngine.GUI.DrawTexture(new Rect(tradeWindow.xMax - 164 - 32, tradeWindow.yMin + 82, 32, 32), Resource.FromID(55).icon);
				DrawTextRightWhite(new Rect(tradeWindow.xMax - 164 - 32 - 40 - 44, tradeWindow.yMin + 88, 72, 24), Utility.FormatNumberPostfix(merchantTrade.value) + " x");
				
				if(DrawButton(new Rect(tradeWindow.xMin + 124, tradeWindow.yMax - 38, 154, 28),	"Accept")) {
					// Buying: the resource is added and resource 55 is reduced by the value.
					AManager<ResourceManager>.getInstance().AddResource(merchantTrade.resource.index, merchantTrade.amount);
					AManager<ResourceManager>.getInstance().ReduceResource(55, merchantTrade.value);
					TimeManager.getInstance().play();
					merchantTrade = null;
				}
				if(DrawButton(new Rect(tradeWindow.xMax - 124 - 144, tradeWindow.yMax - 38, 154, 28),	"Decline")) {
					merchantTrade = null;
					TimeManager.getInstance().play();
				}
			}
	}
	
	public void UpdateTime(int newDay, string newtime) {
		day = newDay;
		timeOfDay = newtime;
	}
	
	public void GameOverMenu() {
		Rect gameOverWindow = new Rect(Screen.width / 2 - 150, 14, 300, 102);
		DrawWindow(gameOverWindow, "Game Over", false);
		DrawTextCenteredBlack(new Rect(gameOverWindow.xMin, gameOverWindow.yMin + 34, gameOverWindow.width, 48), "All settlers have perished.");
		// Exiting saves the game before quitting.
		if(DrawButton(new Rect(gameOverWindow.xMin + 20, gameOverWindow.yMax - 36, gameOverWindow.width - 40, 28),
						"Exit Game")) {
				WorldManager.getInstance().SaveGame();
				Application.Quit();
		}
	}
	
	public void Migrant(APlayableEntity migrantUnit) {
		controllerObj.GetComponent<ControlPlayer>().DeSelect();
		// Raised on every pass. An event result of Deny hides the prompt for this pass only, since
		// migrant stays set. acceptMigrant of Allow or Deny settles the case without showing the
		// window.
		EventMigrantControl eventMigrant = new EventMigrantControl(migrantUnit);
		EventManager.getInstance().InvokePre(eventMigrant);
		EventManager.getInstance().InvokePost(eventMigrant);
		if (eventMigrant.result == Result.Deny) {
			return;
		}
		if (eventMigrant.acceptMigrant == Result.Allow) {
			AddTextLine(migrantUnit.unitName + " is accepted into " + WorldManager.getInstance().settlementName + ".", migrantUnit.transform, true);
			migrantUnit.interruptTask();
			migrantUnit.faction = WorldManager.getInstance().controllerObj.GetComponent<ControlPlayer>();
			// Joining moves the unit from the visitor list to the player's units and sets the
			// faction to the player.
			AManager<UnitManager>.getInstance().playerUnits.Add(migrant);
			AManager<UnitManager>.getInstance().visitors.Remove(migrant.transform);
			migrant = null;
			return;
		}
		if (eventMigrant.acceptMigrant == Result.Deny) {
			AddTextLine(migrantUnit.unitName + " was denied migration to " + WorldManager.getInstance().settlementName + ".");
			// A denied migrant is flagged as leaving and sent off the map by road.
			migrantUnit.preferences["migrant.leaving"] = true;
			migrantUnit.interruptTaskIgnoreAlive(new TaskExitMapViaRoads(migrantUnit));
			migrant = null;
			return;
		}
		
		// Manual decision: the game is paused and the build, design, crafting and unit menus are
		// closed so they do not draw with the prompt.
		TimeManager.getInstance().pause();
		WorldManager.getInstance().controllerObj.GetComponent<ControlPlayer>().selectedObject = null;
		showStructures = false;
		structuresMenu = 0;
		showDesign = false;
		showMilitary = false;
		showCrafting = false;
		showBuild = false;
		buildTypeChosen = false;
    	showFarm = false;
    	farmTypeChosen = false;
    	showMine = false;
		unit = null;
		craftingMenu = 0;
		Rect migrantWindow = new Rect(Screen.width / 2 - 340, 100, 670, 380);
		if(migrantWindow.Contains(Event.current.mousePosition)) {
			mouseInGUI = true;
		}
		DrawWindow(migrantWindow, "A new migrant wishes to join your settlement!", false);
		
		UnityEngine.GUI.Box(new Rect(migrantWindow.x + 12, migrantWindow.y + 36, 372, 56), string.Empty, boxStyle);
		DrawTextLeftWhite(new Rect(migrantWindow.x + 28, migrantWindow.y + 40, 300, 28), migrantUnit.unitName);
		DrawTextLeftWhite(new Rect(migrantWindow.x + 48, migrantWindow.y + 66, 300, 28), "Lv. " + migrantUnit.getProfession().getLevel() + " " + migrantUnit.getProfession().getProfessionName());
				
		UnityEngine.GUI.Box(new Rect(migrantWindow.xMin + 24, migrantWindow.yMin + 102, 360, 24), string.Empty, boxStyle);
		DrawTextLeftWhite(new Rect(migrantWindow.xMin + 28, migrantWindow.yMin + 102, 360, 24), "Professions:");
		int j = 0;
		foreach(AProfession jo in migrantUnit.getProfessions()) {
			// Professions fill two columns: j % 2 picks the 190 px column and j / 2 the 24 px row.
			// The fourth entry (j = 3) lands in the right column, second row.
			int f = (j % 2) * 190;
			int n = (j / 2) * 24;
			DrawTextLeftBlack(new Rect(migrantWindow.xMin + f + 30, migrantWindow.yMin + n + 128, 160, 24), jo.getProfessionName());
			DrawTextLeftBlack(new Rect(migrantWindow.xMin + f + 180, migrantWindow.yMin + n + 128, 32, 24), jo.getLevel().ToString());
			j++;
		}
		
		UnityEngine.GUI.Box(new Rect(migrantWindow.xMin + 392, migrantWindow.yMin + 46, 250, 24), string.Empty, boxStyle);
		DrawTextLeftWhite(new Rect(migrantWindow.xMin + 396, migrantWindow.yMin + 46, 334, 24), "Inventory:");
		
		UnityEngine.GUI.Box(new Rect(migrantWindow.xMin + 392, migrantWindow.yMin + 236, 250, 24), string.Empty, boxStyle);
		DrawTextLeftWhite(new Rect(migrantWindow.xMin + 396, migrantWindow.yMin + 236, 334, 24), "Traits:");
		
		int k = 0;
		// k counts the traits shown so far and places them in a two-column grid: k % 2 picks the
		// 126 px column and k / 2 the row. The first trait needs no column term because k is 0;
		// the third shown trait (k = 2) goes left, one row down.
		if (migrant.preferences["trait.hardworker"]) {
			DrawTextLeftBlack(new Rect(migrantWindow.xMin + 404, migrantWindow.yMin + 268 + (k/2) *24, 308, 24), "Hard Worker");
			k++;
		}
		if (migrant.preferences["trait.lazy"]) {
			DrawTextLeftBlack(new Rect(migrantWindow.xMin + 404 + (k%2)*126, migrantWindow.yMin + 268 + (k/2) *24, 308, 24), "Lazy");
			k++;
		}
		if (migrant.preferences["trait.badvision"]) {
			DrawTextLeftBlack(new Rect(migrantWindow.xMin + 404 + (k%2)*126, migrantWindow.yMin + 268 + (k/2) *24, 308, 24), "Bad Vision");
			k++;
		}
		if (migrant.preferences["trait.goodvision"]) {
			DrawTextLeftBlack(new Rect(migrantWindow.xMin + 404 + (k%2)*126, migrantWindow.yMin + 268 + (k/2) *24, 308, 24), "Good Vision");
			k++;
		}
		if (migrant.preferences["trait.charismatic"]) {
			DrawTextLeftBlack(new Rect(migrantWindow.xMin + 404 + (k%2)*126, migrantWindow.yMin + 268 + (k/2) *24, 308, 24), "Charismatic");
			k++;
		}
		if (migrant.preferences["trait.courageous"]) {
			DrawTextLeftBlack(new Rect(migrantWindow.xMin + 404 + (k%2)*126, migrantWindow.yMin + 268 + (k/2) *24, 308, 24), "Courageous");
			k++;
		}
		if (migrant.preferences["trait.disloyal"]) {
			DrawTextLeftBlack(new Rect(migrantWindow.xMin + 404 + (k%2)*126, migrantWindow.yMin + 268 + (k/2) *24, 308, 24), "Disloyal");
			k++;
		}
		if (migrant.preferences["trait.overeater"]) {
			DrawTextLeftBlack(new Rect(migrantWindow.xMin + 404 + (k%2)*126, migrantWindow.yMin + 268 + (k/2) *24, 308, 24), "Overeater");
			k++;
		}
		if (migrant.preferences["trait.clumsy"]) {
			DrawTextLeftBlack(new Rect(migrantWindow.xMin + 404 + (k%2)*126, migrantWindow.yMin + 268 + (k/2) *24, 308, 24), "Clumsy");
			k++;
		}
		if (migrant.preferences["trait.quicklearner"]) {
			DrawTextLeftBlack(new Rect(migrantWindow.xMin + 404 + (k%2)*126, migrantWindow.yMin + 268 + (k/2) *24, 308, 24), "Quick Learner");
			k++;
		}
		if (migrant.preferences["trait.cowardly"]) {
			DrawTextLeftBlack(new Rect(migrantWindow.xMin + 404 + (k%2)*126, migrantWindow.yMin + 268 + (k/2) *24, 308, 24), "Cowardly");
			k++;
		}
		if (migrant.preferences["trait.strongback"]) {
			DrawTextLeftBlack(new Rect(migrantWindow.xMin + 404 + (k%2)*126, migrantWindow.yMin + 268 + (k/2) *24, 308, 24), "Strong Back");
			k++;
		}
		if (migrant.preferences["trait.weakback"]) {
			DrawTextLeftBlack(new Rect(migrantWindow.xMin + 404 + (k%2)*126, migrantWindow.yMin + 268 + (k/2) *24, 308, 24), "Weak Back");
			k++;
		}
		if (migrant.preferences["trait.athletic"]) {
			DrawTextLeftBlack(new Rect(migrantWindow.xMin + 404 + (k%2)*126, migrantWindow.yMin + 268 + (k/2) *24, 308, 24), "Athletic");
			k++;
		}
		if (migrant.preferences["trait.sluggish"]) {
			DrawTextLeftBlack(new Rect(migrantWindow.xMin + 404 + (k%2)*126, migrantWindow.yMin + 268 + (k/2) *24, 308, 24), "Sluggish");
			k++;
		}
		
		int i = 0;
		foreach(KeyValuePair<Resource, int> item in migrantUnit.inventory) {
			// Inventory entries with a null resource are skipped.
			if (item.Key == null) {
				continue;
			}
			DrawTextLeftBlack(new Rect(migrantWindow.xMin + 404, migrantWindow.yMin + 76 + i * 24, 240, 36), item.Key.name + " x " + item.Value);
			i++;
		}
		
		// Accept raises EventMigrantAccept, then does the same work as the automatic accept and
		// resumes play.
		if(DrawButton(new Rect(migrantWindow.xMin + 100, migrantWindow.yMin + 340, 200, 28), "Accept Migrant")) {
			EventMigrantAccept eventMigrantAccept = new EventMigrantAccept(migrantUnit);
			EventManager.getInstance().InvokePre(eventMigrantAccept);
			EventManager.getInstance().InvokePost(eventMigrantAccept);
			AddTextLine(migrantUnit.unitName + " is accepted into " + WorldManager.getInstance().settlementName + ".", migrantUnit.transform, true);
			migrantUnit.interruptTask();
			migrantUnit.faction = WorldManager.getInstance().controllerObj.GetComponent<ControlPlayer>();
			AManager<UnitManager>.getInstance().playerUnits.Add(migrant);
			AManager<UnitManager>.getInstance().visitors.Remove(migrant.transform);
			migrant = null;
			TimeManager.getInstance().play();
		}
		// Deny raises EventMigrantDeny, then flags the migrant as leaving, sends it off by road
		// and resumes play.
		if(DrawButton(new Rect(migrantWindow.xMax - 100 - 200, migrantWindow.yMin + 340, 200, 28), "Deny Migrant")) {
			EventMigrantDeny eventMigrantDeny = new EventMigrantDeny(migrantUnit);
			EventManager.getInstance().InvokePre(eventMigrantDeny);
			EventManager.getInstance().InvokePost(eventMigrantDeny);
			AddTextLine(migrantUnit.unitName + " was denied migration to " + WorldManager.getInstance().settlementName + ".");
			migrantUnit.preferences["migrant.leaving"] = true;
			migrantUnit.interruptTaskIgnoreAlive(new TaskExitMapViaRoads(migrantUnit));
			migrant = null;
			TimeManager.getInstance().play();
		}
	}
	
	public void EscapeMenu() {
		// Every pass deselects and closes the main menus, so nothing else is open behind the
		// escape menu.
		WorldManager.getInstance().controllerObj.GetComponent<ControlPlayer>().DeSelect();
		GetComponent<MainMenus>().CloseAll();
		Rect mainMenu = new Rect();
		if(escapeMenu == 0) {
			mainMenu = new Rect(Screen.width / 2 - 120, 120, 210, 344);
			DrawWindow(mainMenu, "Menu", false);
			// "Resume Game" and the close button do the same thing.
			if(DrawButton(new Rect(mainMenu.xMin + 20, mainMenu.yMin + 48, 170, 28), "Resume Game")) {
				escapeMenu = -1;
				if(!escapePaused) {
					TimeManager.getInstance().play();
				}
			}
			if(GUI.Button(new Rect(mainMenu.xMax - 24, mainMenu.yMin + 4, 20, 18), string.Empty, closeWindowButtonStyle)) {
				escapeMenu = -1;
				if(!escapePaused) {
					TimeManager.getInstance().play();
				}
			}
			if(DrawButton(new Rect(mainMenu.xMin + 20, mainMenu.yMin + 102, 170, 28), "Options")) {
				escapeMenu = 1;
			}
			if(DrawButton(new Rect(mainMenu.xMin + 20, mainMenu.yMin + 142, 170, 28), "Controls")) {
				escapeMenu = 2;
			}
			// The Statistics button is drawn but its click result is not used.
			DrawButton(new Rect(mainMenu.xMin + 20, mainMenu.yMin + 182, 170, 28), "Statistics");
			if(DrawButton(new Rect(mainMenu.xMin + 20, mainMenu.yMin + 282, 170, 28), "Exit Game")) {
				escapeMenu = 6;
			}
		}
		else if(escapeMenu == 1) {
			// Options and Controls reuse the start-menu drawers; since inGame is true, their Save
			// and Discard buttons return to page 0.
			DrawOptions(100);
		}
		else if(escapeMenu == 2) {
			DrawControls(100);
		}
		else if(escapeMenu == 6) {
			// The quit confirmation goes back to page 0 on "No".
			mainMenu = new Rect(Screen.width / 2 - 180, Screen.height / 2 - 200, 360, 120);
			DrawWindow(mainMenu, "Quit Game?", false);
			DrawTextCenteredBlack(new Rect(mainMenu.xMin, mainMenu.yMin + 40, mainMenu.width, 24), "Exit Game, are you sure?");
			if(DrawButton(new Rect(mainMenu.xMin + 58, mainMenu.yMin + 80, 100, 28), "Yes")) {
				Application.Quit();
			}
			if(DrawButton(new Rect(mainMenu.xMin + 192, mainMenu.yMin + 80, 100, 28), "No")) {
				escapeMenu = 0;
			}
		}
		else if(escapeMenu == 8) {
			mainMenu = new Rect(Screen.width / 2 - 400, 80, 800, 400);
			DrawWindow(mainMenu, "Save Error", false);
			UnityEngine.GUI.Label(new Rect(mainMenu.xMin, mainMenu.yMin + 40, mainMenu.width, 48), "Unable to save game files, the following exception has been thrown.", centeredTextStyle);
			UnityEngine.GUI.Label(new Rect(mainMenu.xMin, mainMenu.yMin + 100, mainMenu.width, 120), saveError, centeredTextStyle);
			UnityEngine.GUI.Label(new Rect(mainMenu.xMin, mainMenu.yMin + 240, mainMenu.width, 120), "Please report the error at www.colony-sim.example/forum/viewforum.php?f=5, include the above error and any other relevant data. Your game will be rolled back to the last successful save, but must be reloaded to prevent further save corruption. Thank you.", centeredTextStyle);
			if(GUI.Button(new Rect(mainMenu.xMin + mainMenu.width / 2 - 100, mainMenu.yMin + 360, 200, 24),
					"Exit Game", buttonStyle)) {
				Application.Quit();
			}
		}
		
		// Pages 1 and 2 leave mainMenu empty, so this check never fires for them; DrawOptions sets
		// mouseInGUI itself.
		if(mainMenu.Contains(Event.current.mousePosition)) {
			mouseInGUI = true;
		}
	}
	
	public int GetTextLength(string text) {
		// Pixel width of text in textStyle.
		return (int)textStyle.CalcSize(new GUIContent(text)).x;
	}
	
	public void DrawControls(int startHeight) {
		Rect controlsMenu = new Rect(0,0,0,0);
		// keyboardMapIndex -1 shows the table; any other value shows the capture dialog for that
		// row, key or modifier depending on keyboardMod.
		if(keyboardMapIndex == -1) {
			controlsMenu = new Rect(Screen.width / 2 - 250, startHeight, 500, 500);
			DrawWindow(controlsMenu, "Menu - Controls", false);
			UnityEngine.GUI.Box(new Rect(controlsMenu.xMin + 8, controlsMenu.yMin + 32, 484, 24), string.Empty, boxStyle);
			DrawTextLeftWhite(new Rect(controlsMenu.xMin + 58, controlsMenu.yMin + 32, 80, 24), "Action");
			DrawTextLeftWhite(new Rect(controlsMenu.xMin + 273, controlsMenu.yMin + 32, 80, 24), "Key");
			DrawTextLeftWhite(new Rect(controlsMenu.xMin + 384, controlsMenu.yMin + 32, 80, 24), "Modifier");
			
			Rect scrollWin = new Rect(controlsMenu.xMin + 8, controlsMenu.yMin + 32 + 28, 488, 254);
			// 24 rows at 32 px each need 768 px; the content height of 782 leaves a small margin.
			Rect scrollContents = new Rect(0, 0, 200, 782);
			controlsScrollPosition = GUI.BeginScrollView(scrollWin, controlsScrollPosition, scrollContents);
			
			// Each row shows the action name and two buttons labelled with the current key and
			// modifier; clicking one starts a remap of that row.
			for(int i = 0; i < 24; i++) {
				DrawTextLeftBlack(new Rect(0, 4 + i * 32, 220, 24), Options.getInstance().actions[i]);
				if(DrawButton(new Rect(218, 0 + i * 32, 124, 28), 
					System.Enum.GetName(typeof(KeyCode), Options.getInstance().keys[i]))) {
						keyboardMapIndex = i;
						keyboardMod = false;
						keyboardKey = System.Enum.GetName(typeof(KeyCode), Options.getInstance().keys[i]);
				}
				if(DrawButton(new Rect(342, 0 + i * 32, 124, 28), 
					System.Enum.GetName(typeof(KeyCode), Options.getInstance().modifiers[i]))) {
						keyboardMapIndex = i;
						keyboardMod = true;
						keyboardKey = System.Enum.GetName(typeof(KeyCode), Options.getInstance().modifiers[i]);
				}
			}
			GUI.EndScrollView();
			UnityEngine.GUI.Box(new Rect(controlsMenu.xMin + 8, controlsMenu.yMin + 320, 484, 24), string.Empty, boxStyle);
			DrawTextLeftWhite(new Rect(controlsMenu.xMin + 58, controlsMenu.yMin + 324, 80, 24), "Action");
			DrawTextLeftWhite(new Rect(controlsMenu.xMin + 324, controlsMenu.yMin + 324, 80, 24), "Speed");
			
			DrawTextLeftBlack(new Rect(controlsMenu.xMin + 8, controlsMenu.yMin + 352, 200, 24), "Camera Movement");
			// Sliders write straight into Options: scroll 0.1 to 3, zoom 1 to 150, rotation 0.1 to
			// 6.
			Options.getInstance().scrollSpeed = UnityEngine.GUI.HorizontalSlider(new Rect(controlsMenu.xMin + 228, controlsMenu.yMin + 356, 248, 24), Options.getInstance().scrollSpeed, .1f, 3f);
			DrawTextLeftBlack(new Rect(controlsMenu.xMin + 8, controlsMenu.yMin + 380, 200, 24), "Camera Zooming");
			Options.getInstance().zoomSpeed = UnityEngine.GUI.HorizontalSlider(new Rect(controlsMenu.xMin + 228, controlsMenu.yMin + 384, 248, 24), Options.getInstance().zoomSpeed, 1f, 150f);
			DrawTextLeftBlack(new Rect(controlsMenu.xMin + 8, controlsMenu.yMin + 408, 200, 24), "Camera Rotation");
			Options.getInstance().rotateSpeed = UnityEngine.GUI.HorizontalSlider(new Rect(controlsMenu.xMin + 228, controlsMenu.yMin + 412, 248, 24), Options.getInstance().rotateSpeed, .1f, 6f);
			
			// Save writes the config. Discard reloads it, undoing every remap and slider change
			// made since the last save, because those were written straight into Options.
			if(DrawButton(new Rect(controlsMenu.xMin + 40, controlsMenu.yMax - 38, 200, 28), "Save Changes")) {
				Options.getInstance().SaveConfig();
				if(inGame) {
					escapeMenu = 0;
				}
				else {
					startMenu = "Main";
				}
			}
			if(DrawButton(new Rect(controlsMenu.xMin + 260, controlsMenu.yMax - 38, 200, 28), "Discard Changes")) {
				Options.getInstance().LoadConfig();
				if(inGame) {
					escapeMenu = 0;
				}
				else {
					startMenu = "Main";
				}
			}
		}
		else {
			if(keyboardMod == true) {
				controlsMenu = new Rect(Screen.width / 2 - 200, startHeight, 400, 250);
				DrawWindow(controlsMenu, "Map Modifier", false);
				DrawTextCenteredBlack(new Rect(controlsMenu.xMin + 8, controlsMenu.yMin + 34, controlsMenu.width - 16, 24),
					"Choose a modifier key to use for:");
				DrawTextCenteredBlack(new Rect(controlsMenu.xMin + 8, controlsMenu.yMin + 60, controlsMenu.width - 16, 24),
					"" + Options.getInstance().actions[keyboardMapIndex]);
				// In the modifier dialog only the preset buttons assign a value; the captured key
				// name is recorded but not applied.
				if(Event.current.keyCode != KeyCode.None) {
					keyboardKey = System.Enum.GetName(typeof(KeyCode), Event.current.keyCode);
				}
				if(DrawButton(new Rect(controlsMenu.xMin + 32, controlsMenu.yMin + 104, 160, 28), "Left Alt")) {
					Options.getInstance().modifiers[keyboardMapIndex] = KeyCode.LeftAlt;
					keyboardMapIndex = -1;
				}
				if(DrawButton(new Rect(controlsMenu.xMin + 48 + 160, controlsMenu.yMin + 104, 160, 28), "Right Alt")) {
					Options.getInstance().modifiers[keyboardMapIndex] = KeyCode.RightAlt;
					keyboardMapIndex = -1;
				}
				if(DrawButton(new Rect(controlsMenu.xMin + 32, controlsMenu.yMin + 104 + 32, 160, 28), "Left Ctrl")) {
					Options.getInstance().modifiers[keyboardMapIndex] = KeyCode.LeftControl;
					keyboardMapIndex = -1;
				}
				if(DrawButton(new Rect(controlsMenu.xMin + 48 + 160, controlsMenu.yMin + 104 + 32, 160, 28), "Right Ctrl")) {
					Options.getInstance().modifiers[keyboardMapIndex] = KeyCode.RightControl;
					keyboardMapIndex = -1;
				}
				if(DrawButton(new Rect(controlsMenu.xMin + 32, controlsMenu.yMin + 104 + 64, 160, 28), "Left Shift")) {
					Options.getInstance().modifiers[keyboardMapIndex] = KeyCode.LeftShift;
					keyboardMapIndex = -1;
				}
				if(DrawButton(new Rect(controlsMenu.xMin + 48 + 160, controlsMenu.yMin + 104 + 64, 160, 28), "Right Shift")) {
					Options.getInstance().modifiers[keyboardMapIndex] = KeyCode.RightShift;
					keyboardMapIndex = -1;
				}
				if(DrawButton(new Rect(controlsMenu.xMin + 48 + 80, controlsMenu.yMin + 104 + 96, 120, 28), "None")) {
					Options.getInstance().modifiers[keyboardMapIndex] = KeyCode.None;
					keyboardMapIndex = -1;
				}
			}
			else {
				controlsMenu = new Rect(Screen.width / 2 - 230, startHeight, 460, 140);
				DrawWindow(controlsMenu, "Map Key", false);
				DrawTextCenteredBlack(new Rect(controlsMenu.xMin + 8, controlsMenu.yMin + 34, controlsMenu.width - 16, 24),
					"Press a key to use for:   " + Options.getInstance().actions[keyboardMapIndex]);
				DrawTextCenteredWhite(new Rect(controlsMenu.xMin + 8, controlsMenu.yMin + 66, controlsMenu.width - 16, 32),
					keyboardKey);
				// Any key event updates the pending key name shown in the dialog. Confirm parses
				// it into the keys table.
				if(Event.current.keyCode != KeyCode.None) {
					keyboardKey = System.Enum.GetName(typeof(KeyCode), Event.current.keyCode);
				}
				if(DrawButton(new Rect(controlsMenu.xMin + 18, controlsMenu.yMin + 104, 120, 28), "Confirm")) {
					// Row 0 cannot be left unbound: Confirm with "None" on row 0 does nothing and
					// the dialog stays open.
					if(keyboardMapIndex != 0 || keyboardKey != "None") {
						Options.getInstance().keys[keyboardMapIndex] = (KeyCode) System.Enum.Parse(typeof(KeyCode), keyboardKey);
						keyboardMapIndex = -1;
					}
				}
				if(DrawButton(new Rect(controlsMenu.xMin + 170, controlsMenu.yMin + 104, 120, 28), "Cancel")) {
					keyboardMapIndex = -1;
				}
				if(DrawButton(new Rect(controlsMenu.xMin + 322, controlsMenu.yMin + 104, 120, 28), "None")) {
					// "None" only changes the pending name; Confirm still has to be pressed.
					keyboardKey = System.Enum.GetName(typeof(KeyCode), KeyCode.None);
				}
			}
		}
	}
	
	public void DrawOptions(int startHeight) {
		// Resolutions taller than 700 px size the scroll area. On the first call (selectedRes -1)
		// the entry matching the current screen becomes the selection.
		Resolution[] resolutions = Screen.resolutions;
		int resolutionsUsed = 0;
		for(int i = 0; i < resolutions.Length; i++) {
			if(resolutions[i].height > 700) {
				resolutionsUsed++;
			}
			
			if(selectedRes == -1 && resolutions[i].height == Screen.height && resolutions[i].width == Screen.width) {
					selectedRes = i;
				}
		}
		
		bool toggle;
		
		Rect optionsMenu = new Rect(Screen.width / 2 - 250, startHeight, 500, 500);
		DrawWindow(optionsMenu, "Menu - Options", false);
		if(optionsMenu.Contains(Event.current.mousePosition)) {
			mouseInGUI = true;
		}
		
		Rect optWin = new Rect(optionsMenu.xMin + 8, optionsMenu.yMin + 30, 488, 426);
		
		// The content grows by 32 px for each listed resolution on top of a fixed 572 px.
		Rect optContents = new Rect(0f, 0f, 200, 572 + resolutionsUsed * 32);
		
		optionsScrollPosition = GUI.BeginScrollView(optWin, optionsScrollPosition, optContents);
		
		Rect gameplayBox = new Rect(0f, 0f, 466, 216);
		DrawWindow(gameplayBox, "Gameplay", false);
		// Each toggle is copied to a local, edited by reference, and written back, because an
		// array element reached through the getInstance() call result is passed by ref only
		// through a local here.
		toggle = Options.getInstance().toggleOptions[(int) Option.RUN_IN_BG];
		DrawCheckBox(new Rect(gameplayBox.xMin + 8, gameplayBox.yMin + 34, gameplayBox.width - 16, 24),
								"Allow the game to run in the background.", ref toggle);
		Options.getInstance().toggleOptions[(int) Option.RUN_IN_BG] = toggle;
		toggle = Options.getInstance().toggleOptions[(int) Option.PAUSE_ON_SPOT];
		DrawCheckBox(new Rect(gameplayBox.xMin + 8, gameplayBox.yMin + 34 +  24, gameplayBox.width - 16, 24),
								"Pause the game when enemies are spotted.", ref toggle);
		Options.getInstance().toggleOptions[(int) Option.PAUSE_ON_SPOT] = toggle;
		toggle = Options.getInstance().toggleOptions[(int) Option.PAUSE_ON_DEATH];
		DrawCheckBox(new Rect(gameplayBox.xMin + 8, gameplayBox.yMin + 34 + 24 + 24, gameplayBox.width - 16, 24),
								"Pause the game upon settler death.", ref toggle);
		Options.getInstance().toggleOptions[(int) Option.PAUSE_ON_DEATH] = toggle;
		toggle = Options.getInstance().toggleOptions[(int) Option.BATTLE_TEXT];
		DrawCheckBox(new Rect(gameplayBox.xMin + 8, gameplayBox.yMin + 34 + 24 + 24 + 24, gameplayBox.width - 16, 24),
								"Display battle damage.", ref toggle);
		Options.getInstance ().toggleOptions[(int) Option.BATTLE_TEXT] = toggle;
		toggle = Options.getInstance().toggleOptions[(int) Option.DAYTIME_LAMPS];
		DrawCheckBox(new Rect(gameplayBox.xMin + 8, gameplayBox.yMin + 34 + 24 + 24 + 24 + 24, gameplayBox.width - 16, 24),
								"Keep Lamps lit during daytime hours.", ref toggle);
		Options.getInstance ().toggleOptions[(int) Option.DAYTIME_LAMPS] = toggle;
		toggle = Options.getInstance().toggleOptions[(int) Option.SHOW_FPS];
		DrawCheckBox(new Rect(gameplayBox.xMin + 8, gameplayBox.yMin + 34 + 24 + 24 + 24 + 24 + 24, gameplayBox.width - 16, 24),
								"Display framerate.", ref toggle);
		Options.getInstance ().toggleOptions[(int) Option.SHOW_FPS] = toggle;
		toggle = Options.getInstance().toggleOptions[(int) Option.SHOW_DEPTH];
		DrawCheckBox(new Rect(gameplayBox.xMin + 8, gameplayBox.yMin + 34 + 24 + 24 + 24 + 24 + 24 + 24, gameplayBox.width - 16, 24),
								"Display current depth level.", ref toggle);
		Options.getInstance ().toggleOptions[(int) Option.SHOW_DEPTH] = toggle;
		
		Rect videoBox = new Rect(0f, gameplayBox.height + 8, 466, 250 + resolutionsUsed * 32);
		DrawWindow(videoBox, "Video", false);
		DrawTextLeftBlack(new Rect(videoBox.xMin + 8, videoBox.yMin + 34, videoBox.width - 16, 24), "Draw Distance:");
		float drawMin = Options.getInstance().drawDistanceMin;
		float drawMax = Options.getInstance().drawDistanceMax;
		// The draw-distance range is edited through locals limited to 15 to 100, then written
		// back.
		MinMaxSlider.Draw(new Rect(videoBox.xMin + 160, videoBox.yMin + 34, videoBox.width - 16 - 160, 24), ref drawMin, ref drawMax, 15f, 100f);
		Options.getInstance().drawDistanceMin = drawMin;
		Options.getInstance().drawDistanceMax = drawMax;
		toggle = Options.getInstance().toggleOptions[(int) Option.VSYNC];
		DrawCheckBox(new Rect(videoBox.xMin + 8 + 250, videoBox.yMin + 34 + 32, 250, 24), "Vertical-Sync.", ref toggle);
		Options.getInstance().toggleOptions[(int) Option.VSYNC] = toggle;
		toggle = Options.getInstance().fullScreen;
		DrawCheckBox(new Rect(videoBox.xMin + 8 + 8, videoBox.yMin + 34 + 32, 220, 24), "Full-Screen", ref toggle);
		Options.getInstance().fullScreen = toggle;
		
		DrawTextLeftBlack(new Rect(videoBox.xMin + 8, videoBox.yMin + 34 + 32 + 40, videoBox.width - 16, 24), "Resolution: ");
		// selectRes counts the buttons drawn so they stack vertically; selectedRes remains an
		// index into the full resolutions array.
		int selectRes = 0;
		for(int i = 0; i < resolutions.Length; i++) {
			if(resolutions[i].height < 700) {
				continue;
			}
			bool selected = selectedRes == i;
			if(DrawButton(new Rect(videoBox.xMin + 8 + 8, videoBox.yMin + 34 + 32 + 72 + (selectRes * 32), videoBox.width - 32, 28), "" + resolutions[i].width + " x " + resolutions[i].height, selected))
			{
				selectedRes = i;
			}				
			selectRes++;
		}
		
		DrawTextLeftBlack(new Rect(videoBox.xMin + 8, videoBox.yMin + 34 + 32 + 40 + 36 + (selectRes * 32), videoBox.width - 16, 24), "Shadows: ");
		// The shadow radios map onto two flags: Off clears both, Hard sets on and clears soft,
		// Soft sets both. The shown choice is derived back from the same flags.
		if(DrawRadioButton(new Rect(videoBox.xMin + 8 + 24, videoBox.yMin + 34 + 32 + 40 + 16 + 32 + 24 + (32 * selectRes) - 14, 450 / 3, 24), "Off", 
			!Options.getInstance().toggleOptions[(int) Option.SHADOWS_ON])) {
				Options.getInstance().toggleOptions[(int) Option.SHADOWS_ON] = false;
				Options.getInstance().toggleOptions[(int) Option.SHADOWS_SOFT] = false;
		}
		if(DrawRadioButton(new Rect(videoBox.xMin + 8 + 192, videoBox.yMin + 34 + 32 + 40 + 16 + 32 + 24 + (32 * selectRes) - 14, 450 / 3, 24), "Hard", 
			!Options.getInstance().toggleOptions[(int) Option.SHADOWS_SOFT] && Options.getInstance().toggleOptions[(int) Option.SHADOWS_ON])) {
				Options.getInstance().toggleOptions[(int) Option.SHADOWS_ON] = true;
				Options.getInstance().toggleOptions[(int) Option.SHADOWS_SOFT] = false;
		}
		if(DrawRadioButton(new Rect(videoBox.xMin + 8 + 342, videoBox.yMin + 34 + 32 + 40 + 16 + 32 + 24 + (32 * selectRes) - 14, 450 / 3, 24), "Soft", 
			Options.getInstance().toggleOptions[(int) Option.SHADOWS_SOFT])) {
				Options.getInstance().toggleOptions[(int) Option.SHADOWS_ON] = true;
				Options.getInstance().toggleOptions[(int) Option.SHADOWS_SOFT] = true;
		}
		toggle = Options.getInstance().toggleOptions[(int) Option.SSAO_ON];
		DrawCheckBox(new Rect(videoBox.xMin + 8, videoBox.yMin + 34 + 96 + 72 + (32 * selectRes), videoBox.width - 16, 24), "Enable screen-space ambient occlusion.", ref toggle);
		Options.getInstance().toggleOptions[(int) Option.SSAO_ON] = toggle;
		
		// Lighting, shadows and ambient occlusion are applied on every pass, so changes preview
		// before Save.
		Options.getInstance().ChangeLighting();
		Options.getInstance().ChangeShadows();
		Options.getInstance().ChangeAmbientOcclusion();
		
		Rect audioBox = new Rect(0, gameplayBox.height + videoBox.height + 16, 466, 90);
		DrawWindow(audioBox, "Audio", false);
		DrawTextLeftBlack(new Rect(audioBox.xMin + 8, audioBox.yMin + 34, audioBox.width - 16, 24), "Music Volume");
		Options.getInstance().musicVolume = GUI.HorizontalSlider(new Rect(audioBox.xMin + 160, audioBox.yMin + 34, audioBox.width - 16 - 160, 24), Options.getInstance().musicVolume, 0f, 1f);
		DrawTextLeftBlack(new Rect(audioBox.xMin + 8, audioBox.yMin + 34 + 24, audioBox.width - 16, 24), "SFX Volume");
		Options.getInstance().soundfxVolume = GUI.HorizontalSlider(new Rect(audioBox.xMin + 160, audioBox.yMin + 34 + 24, audioBox.width - 16 - 160, 24), Options.getInstance().soundfxVolume, 0f, 1f);
		
		GUI.EndScrollView();
		
		// Save sets the music volume, returns to the previous menu, applies run-in-background,
		// stores the chosen resolution (or the current screen size if none is chosen), switches
		// the screen and writes the config.
		if(DrawButton(new Rect(optionsMenu.xMin + 40, optionsMenu.yMax - 38, 200, 28), "Save Changes")) {
			AManager<MusicManager>.getInstance().audio.volume = Options.getInstance().musicVolume;
			if(inGame) {
				escapeMenu = 0;
			}
			else {
				startMenu = "Main";
			}
			
			Application.runInBackground = Options.getInstance().toggleOptions[(int) Option.RUN_IN_BG];
			Options.getInstance().resolution = selectedRes == -1 ? new Vector2i(Screen.width, Screen.height) : new Vector2i(resolutions[selectedRes].width, resolutions[selectedRes].height);
			Screen.SetResolution(Options.getInstance().resolution.x, Options.getInstance().resolution.z, Options.getInstance().fullScreen);
			Options.getInstance().SaveConfig();
		}
		// Discard reloads the saved config, dropping every unsaved change, including the live
		// previews.
		if(DrawButton(new Rect(optionsMenu.xMin + 260, optionsMenu.yMax - 38, 200, 28), "Discard Changes")) {
			Options.getInstance().LoadConfig();
			if(inGame) {
				escapeMenu = 0;
			}
			else {
				startMenu = "Main";
			}
		}
	}
	
	private void ErrorMenu() {
		WorldManager.getInstance().controllerObj.GetComponent<ControlPlayer>().DeSelect();
		GetComponent<MainMenus>().CloseAll();
		// Centred 800x400 window; it deselects and closes the main menus on every pass, like the
		// escape menu.
		Rect errorMenu = new Rect((Screen.width - 800) / 2, (Screen.height - 400) / 2, 800, 400);
		DrawWindow(errorMenu, "Error", false);
		UnityEngine.GUI.Label(new Rect(errorMenu.xMin, errorMenu.yMin + 40, errorMenu.width, 48), "The following exception has been thrown.", centeredTextStyle);
		UnityEngine.GUI.Label(new Rect(errorMenu.xMin, errorMenu.yMin + 100, errorMenu.width, 120), fatalException.Message + "\n" + fatalException.StackTrace, centeredTextStyle);
		UnityEngine.GUI.Label(new Rect(errorMenu.xMin, errorMenu.yMin + 240, errorMenu.width, 120), "Please report the error at www.colony-sim.example/bugs/, include the above error and any other relevant data. Your game will be rolled back to the last successful save, but must be reloaded to prevent further save corruption. Thank you.", centeredTextStyle);
		if(GUI.Button(new Rect(errorMenu.xMin + errorMenu.width / 2 - 100, errorMenu.yMin + 360, 200, 24),
				"Exit Game", buttonStyle)) {
			Application.Quit();
		}
	}
	
	public void EntityFrameGUI(APlayableEntity entity) {
		Rect unitFrame = new Rect();
		
		// The entity frame occupies the bottom-right 342x96 px, and the cursor there counts as
		// over the GUI.
		if(new Rect(UnityEngine.Screen.width - 342, UnityEngine.Screen.height - 96, 342, 96).Contains(Event.current.mousePosition)) {
			mouseInGUI = true;
		}
		
		unitFrame = new Rect(new Rect(UnityEngine.Screen.width - 342, UnityEngine.Screen.height - 96, 344, 96));
		DrawWindow(unitFrame, string.Empty, false);
		
		DrawTextLeftWhite(new Rect(UnityEngine.Screen.width - 336, UnityEngine.Screen.height - 92, 300, 42), entity.unitName);
		UnityEngine.GUI.DrawTexture(new Rect(UnityEngine.Screen.width - 140, UnityEngine.Screen.height - 200 - 32, 161, 322), entity.getAvatar());
		UnityEngine.GUI.Box(new Rect(UnityEngine.Screen.width - 336, UnityEngine.Screen.height - 66, 134, 16), string.Empty, boxStyle);
		// 100 hitpoints fill the full 130 px bar: 75 hitpoints give 97.5 px.
		UnityEngine.GUI.DrawTexture(new Rect(UnityEngine.Screen.width - 334, UnityEngine.Screen.height - 64, 130 * entity.hitpoints * .01f, 12), progressFG, ScaleMode.ScaleAndCrop);

		// Adventurers get a control button: "Take Control" when no unit is in first person,
		// otherwise "Back to Game".
		if (entity.getProfession() is Adventurer) {
			Rect windowStuff = new Rect(UnityEngine.Screen.width - 342, UnityEngine.Screen.height - 132, 174, 36);
			DrawWindow(windowStuff, string.Empty, false, true);
			if(windowStuff.Contains(Event.current.mousePosition)) {
				mouseInGUI = true;
			}
			ControlPlayer playerControl = WorldManager.getInstance().controllerObj.GetComponent<ControlPlayer>();
			if (playerControl.firstPersonUnit == null) {
				if(DrawButton(new Rect(windowStuff.xMin + 6, windowStuff.yMin + 3, 162, 28), "Take Control")) {
					// The current task is interrupted and the z level raised before the
					// first-person view is created.
					entity.interruptTask();
					ChunkManager.getInstance().ZLevelUp(true);
					playerControl.CreateFirstPersonView(entity);
				}
			}
			else if(DrawButton(new Rect(windowStuff.xMin + 6, windowStuff.yMin + 3, 162, 28), "Back to Game")) {
				WorldManager.getInstance().controllerObj.GetComponent<ControlPlayer>().CancelFirstPersonView();
			}
		}

		// If the current task is TaskStopped, the button resumes the unit through stopWaiting and
		// shows tile_stop2; otherwise it interrupts the unit with a new TaskStopped.
		if(entity.peekTaskStack() is TaskStopped) {
			if(UnityEngine.GUI.Button(new Rect(UnityEngine.Screen.width - 152, UnityEngine.Screen.height - 46, 36, 36), string.Empty, buttonStyle)) {
				((TaskStopped) entity.peekTaskStack()).stopWaiting();
		    }
			UnityEngine.GUI.DrawTexture(new Rect(UnityEngine.Screen.width - 152, UnityEngine.Screen.height - 46, 36, 36), tile_stop2);
		}
		else {
			if(UnityEngine.GUI.Button(new Rect(UnityEngine.Screen.width - 152, UnityEngine.Screen.height - 46, 36, 36), string.Empty, buttonStyle)) {
				entity.interruptTask(new TaskStopped());
		    }
			UnityEngine.GUI.DrawTexture(new Rect(UnityEngine.Screen.width - 152, UnityEngine.Screen.height - 46, 36, 36), tile_stop);
		}
		
		// Four hidden buttons, 46 px apart from right to left, open HumanSettlerWindow pages 3, 2,
		// 1 and 0 for this entity; each icon is drawn over its button.
		if(UnityEngine.GUI.Button(new Rect(UnityEngine.Screen.width - 152 - 46, UnityEngine.Screen.height - 46, 36, 36), string.Empty, hiddenButtonStyle)) {
			GetComponent<HumanSettlerWindow>().entity = entity;
			GetComponent<HumanSettlerWindow>().entityMenu = 3;
		}
		UnityEngine.GUI.DrawTexture(new Rect(UnityEngine.Screen.width - 152 - 46, UnityEngine.Screen.height - 46, 36, 36), tile_preferences);
		
		if(UnityEngine.GUI.Button(new Rect(UnityEngine.Screen.width - 152 - 46 - 46, UnityEngine.Screen.height - 46, 36, 36), string.Empty, hiddenButtonStyle)) {
			GetComponent<HumanSettlerWindow>().entity = entity;
			GetComponent<HumanSettlerWindow>().entityMenu = 2;
		}
		UnityEngine.GUI.DrawTexture(new Rect(UnityEngine.Screen.width - 152 - 46 - 46, UnityEngine.Screen.height - 46, 36, 36), tile_inventory);
		
		if(UnityEngine.GUI.Button(new Rect(UnityEngine.Screen.width - 152 - 46 - 46 - 46, UnityEngine.Screen.height - 46, 36, 36), string.Empty, hiddenButtonStyle)) {
			GetComponent<HumanSettlerWindow>().entity = entity;
			GetComponent<HumanSettlerWindow>().entityMenu = 1;
		}
		UnityEngine.GUI.DrawTexture(new Rect(UnityEngine.Screen.width - 152 - 46 - 46 - 46, UnityEngine.Screen.height - 46, 36, 36), tile_skills);
		
		if(UnityEngine.GUI.Button(new Rect(UnityEngine.Screen.width - 152 - 46 - 46 - 46 - 46, UnityEngine.Screen.height - 46, 36, 36), string.Empty, hiddenButtonStyle)) {
			GetComponent<HumanSettlerWindow>().entity = entity;
			GetComponent<HumanSettlerWindow>().entityMenu = 0;
		}
		UnityEngine.GUI.DrawTexture(new Rect(UnityEngine.Screen.width - 152 - 46 - 46 - 46 - 46, UnityEngine.Screen.height - 46, 36, 36), tile_status);
	}
}
