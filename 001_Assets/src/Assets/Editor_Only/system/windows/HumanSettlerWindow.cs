/*
 * Draws the on-screen panel for one selected settler with Unity's immediate-mode GUI, rebuilt from
 * OnGUI on every GUI event while entity is set and the game is running. OnGUI shows either the
 * main window or the rename dialog, depending on the rename flag. RenderWindow fills the main
 * window according to the tab held in entityMenu. The tab strip from DrawTabs and the
 * maintain-items popup from InventorySlotPrefs both sit on the window's left edge and are shown in
 * turn, chosen by inventorySlot. Every control reads and writes the entity's fields and
 * string-keyed preferences directly, so a click takes effect at once, and inventorySlot is also
 * driven by ShowAdventurerInventory for the first-person unit.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using Timber_and_Stone;

/// <summary>
/// Start must run before Update or OnGUI, since both dereference guiMgr and only Start assigns it.
/// </summary>
public class HumanSettlerWindow : MonoBehaviour {

	/// <summary>
	/// Screen-space rectangle of the main window. GUI.Window hands back the dragged position into
	/// it, and OnGUI clamps it to the screen after every pass.
	/// </summary>
	public Rect windowRect;
	/// <summary>
	/// The settler being shown. Null hides the window, and the close button sets it back to null.
	/// </summary>
	public APlayableEntity entity;
	/// <summary>
	/// Selected tab: 0 status, 1 professions, 2 equipment and inventory, 3 preferences. Only the
	/// buttons in DrawTabs change it.
	/// </summary>
	public int entityMenu = 0;
	/// <summary>
	/// While true, OnGUI draws the rename dialog instead of the window. Clicking the name in the
	/// status tab sets it; Confirm, Cancel, or Update with no entity clears it.
	/// </summary>
	public bool rename = false;
	
	/// <summary>
	/// GUIManager singleton cached by Start; it supplies the skin, styles, textures, drawing
	/// helpers and the shared mouseInGUI flag.
	/// </summary>
	GUIManager guiMgr;
	
	// Preferences
	bool prefKeep;
	/// <summary>
	/// Expanded state of the Autonomy, Notifications and Sleep sections of the preferences tab.
	/// They belong to this window rather than to the entity, so they stay as they are when a
	/// different settler is shown.
	/// </summary>
	bool prefAuto;
	bool prefNotify;
	bool prefSleep;
	
	// Rename
	string tempName;
	
	// Multi
	int inventorySlot = 0;
	/// <summary>
	/// Scroll offsets for the inventory list, the preferences tab and the maintain popup. They must
	/// live in fields because immediate-mode scroll views only keep their position through the
	/// value passed back in each frame.
	/// </summary>
	Vector2 inventoryScrollPosition;
	Vector2 preferencesScrollPosition;
	Vector2 maintainScrollPosition;
	/// <summary>
	/// Number of 24-pixel rows the preferences tab used on the previous pass, used to size the next
	/// pass's scroll content.
	/// </summary>
	int prefWindowHeight = 0;

	
	/// <summary>
	/// Portrait drawn scaled and cropped in the status tab; nothing in this class assigns it.
	/// </summary>
	public Texture texture;
	int nestedWindow = 0;
	
	// Use this for initialization
	public void Start () {
		// Unlike the fields it sets, this singleton lookup cannot be done in a field initializer,
		// so any call before Start throws on guiMgr.
		guiMgr = AManager<GUIManager>.getInstance();
		
		// The window starts at the screen origin at 704 by 430, and the clamp in OnGUI pushes it
		// to at least (2, 40) on the first pass.
		windowRect = new Rect(0,0,704,430);
		
		// All preference sections start expanded.
		prefKeep = true;
		prefAuto = true;
		prefNotify = true;
		prefSleep = true;
		
	}
	
	/// <summary>
	/// With no settler and no first-person unit, inventorySlot is zeroed so a stale popup does not
	/// reappear when a window opens again. While a first-person unit exists, the slot is left alone
	/// because ShowAdventurerInventory may be using it. A pending rename is dropped whenever no
	/// settler is shown.
	/// </summary>
	public void Update () {
		if (entity==null && guiMgr.controllerObj.GetComponent<ControlPlayer>().firstPersonUnit==null) {
			inventorySlot = 0;
			rename = false;
		}
		else if (entity==null) {
			rename = false;
		}
	}

	public void OnGUI () {
		// GUI.skin is per-pass state, so it is set at the start of every OnGUI call.
		GUI.skin = guiMgr.skin;
			
		if (guiMgr.inGame && entity!=null && !rename) {
			
			// The tab strip and the maintain popup occupy the same space left of the window, so
			// the tabs are drawn only while no popup is open. With the popup open the tab cannot
			// be changed until the maintain button closes it.
			if (inventorySlot==0) {
				nestedWindow = 0;
				DrawTabs();
			}
									
			// Window id 5 is the same id focused below. The hidden-button style draws no frame, so
			// RenderWindow paints the whole background itself.
			windowRect = GUI.Window(5, windowRect, RenderWindow, string.Empty, guiMgr.hiddenButtonStyle);
			
			// The popup is drawn outside the window function, after it. GUI.depth is raised for it
			// and set back to 0 so that later GUI code starts from the default depth.
			GUI.depth = 5000;
			if (inventorySlot>0) {
				InventorySlotPrefs(windowRect, entity);
			}
			GUI.depth = 0;
				
			// Focusing window 5 on every pass keeps it above other GUI windows.
			GUI.FocusWindow(5);
		}	
		else if (rename) {
			// Rename runs even while entity is set, and it replaces the whole window for as long
			// as the flag holds.
			UnitRename();
		}
		
		// Keeps the window 2 pixels inside the screen, and at least 40 below the top. On a 1280 by
		// 720 screen, x stays within 2 to 574 and y within 40 to 288.
		windowRect.x = Mathf.Clamp(windowRect.x, 2, Screen.width-windowRect.width-2);
		windowRect.y = Mathf.Clamp(windowRect.y, 40, Screen.height-windowRect.height-2);
	}
	
	/// <summary>
	/// Draws a vertical strip of four 36-pixel tab icons on a 40-pixel pitch. An invisible button
	/// sets entityMenu, and a highlighted texture variant marks the active tab.
	/// </summary>
	public void DrawTabs() {	
		
		// The strip is 48 wide and starts 46 left of the window, so it overlaps the window edge by
		// 2 pixels. Its 168-pixel height holds the icons at offsets 6, 46, 86 and 126 plus a
		// 6-pixel margin.
		Rect tabWindow = new Rect(windowRect.x-46,windowRect.y+30,48,168);
		guiMgr.DrawWindow(tabWindow, string.Empty, false, true);
			
		// Raises the shared mouseInGUI flag while the cursor is over the strip; this class only
		// ever sets it, never clears it.
		if (tabWindow.Contains (Event.current.mousePosition)) {
			guiMgr.mouseInGUI=true;
		}
		
		// Buttons
		if (GUI.Button(new Rect(tabWindow.x+6,tabWindow.y+6,36,36), string.Empty, guiMgr.hiddenButtonStyle)) {
			entityMenu = 0;
		}
		if (GUI.Button(new Rect(tabWindow.x+6,tabWindow.y+6+40,36,36), string.Empty, guiMgr.hiddenButtonStyle)) {
			entityMenu = 1;
		}
		if (GUI.Button(new Rect(tabWindow.x+6,tabWindow.y+6+40+40,36,36), string.Empty, guiMgr.hiddenButtonStyle)) {
			entityMenu = 2;
		}
		if (GUI.Button(new Rect(tabWindow.x+6,tabWindow.y+6+40+40+40,36,36), string.Empty, guiMgr.hiddenButtonStyle)) {
			entityMenu = 3;
		}
		
		// Textures
		if (entityMenu==0) {
			GUI.DrawTexture(new Rect(tabWindow.x+6,tabWindow.y+6,36,36), guiMgr.tile_status2);
		}
		else {
			GUI.DrawTexture(new Rect(tabWindow.x+6,tabWindow.y+6,36,36), guiMgr.tile_status);
		}
		if (entityMenu==1) {
			GUI.DrawTexture(new Rect(tabWindow.x+6,tabWindow.y+6+40,36,36), guiMgr.tile_skills2);
		}
		else {
			GUI.DrawTexture(new Rect(tabWindow.x+6,tabWindow.y+6+40,36,36), guiMgr.tile_skills);
		}
		if (entityMenu==2) {
			GUI.DrawTexture(new Rect(tabWindow.x+6,tabWindow.y+6+40+40,36,36), guiMgr.tile_inventory2);
		}
		else {
			GUI.DrawTexture(new Rect(tabWindow.x+6,tabWindow.y+6+40+40,36,36), guiMgr.tile_inventory);
		}
		if (entityMenu==3) {
			GUI.DrawTexture(new Rect(tabWindow.x+6,tabWindow.y+6+40+40+40,36,36), guiMgr.tile_preferences2);
		}
		else {
			GUI.DrawTexture(new Rect(tabWindow.x+6,tabWindow.y+6+40+40+40,36,36), guiMgr.tile_preferences);
		}
		
	}
	
	/// <summary>
	/// Window callback for GUI.Window. Coordinates inside it are relative to the window, so
	/// windowLocal spans the window's own size at the origin.
	/// </summary>
	public void RenderWindow(int windowID) {
		int i = 0;
		Rect windowLocal = new Rect(0, 0, windowRect.width, windowRect.height);
		if (windowLocal.Contains (Event.current.mousePosition)) {
			guiMgr.mouseInGUI=true;
		}
		// Draws the frame and title itself, because the window was created with a frameless style.
		guiMgr.DrawWindow(windowLocal, "Settler - "+entity.unitName, false);
			
		// Close Button
		if (GUI.Button(new Rect(windowLocal.xMax-24, windowLocal.yMin+4, 20, 20), string.Empty, guiMgr.closeWindowButtonStyle)) {
			// Returning right after clearing entity is required, because every tab below
			// dereferences entity. The early return also skips DragWindow for that pass.
			entity=null; return;
		}
		
		// Various tabs
		if (entityMenu==0) {
			
			// Portrait
			int portraitWidth = 188;
			int portraitHeight = 300;
			// Pins the 188 by 300 portrait to the bottom-right corner with a 12-pixel margin. For
			// the 704 by 430 window that places it at (504, 118).
			Rect portraitBox = new Rect(windowLocal.width - portraitWidth - 12, windowLocal.height - portraitHeight - 12, portraitWidth, portraitHeight);
			GUI.Box(portraitBox, string.Empty, guiMgr.boxStyle);
			GUI.DrawTexture(portraitBox, texture, ScaleMode.ScaleAndCrop);
			
			// Title bar
			GUI.Box(new Rect(12, 36, windowLocal.width-24, 56), string.Empty, guiMgr.boxStyle);
			guiMgr.DrawTextLeftWhite(new Rect(28, 40, 400, 28), entity.unitName);
			guiMgr.DrawTextLeftWhite(new Rect(42, 66, 500, 28), "Lv. "+entity.getProfession().getLevel()+" "+entity.getProfession().getProfessionName());
			string status = "Status: ";
			// Status switches to Wounded below 40 percent of maximum hit points; with maxHP 100,
			// 39 hit points is Wounded and 40 is Normal.
			if (entity.hitpoints < entity.maxHP*0.4f) {
				status+="Wounded";
			}
			else {
				status+="Normal";
			}
			guiMgr.DrawTextRightWhite(new Rect(windowLocal.width - 324, 66, 300, 28), status);
			// An invisible button covering the name label opens the rename dialog. tempName is
			// seeded with the current name here, and UnitRename edits that copy rather than the
			// entity's name.
			if (GUI.Button(new Rect(28, 40, 400, 28), string.Empty, guiMgr.hiddenButtonStyle)) {
				tempName = entity.unitName;
				rename = true;
			}
		
			// Clear slot and inventory
			inventorySlot = 0;
			
			// Progress bars
			guiMgr.DrawTextLeftBlack(new Rect(16, 124, 120, 24), "Health: ");
			// The bar fill is hitpoints divided by 100, independent of maxHP, so 75 hit points
			// fills 0.75 of the bar.
			guiMgr.DrawProgressBar(new Rect(102, 124, 142, 22), entity.hitpoints/100.0f, true);
			
			guiMgr.DrawTextLeftBlack(new Rect(16, 152, 120, 24), "Fatigue: ");
			// Fatigue is drawn inverted: a fatigue of 0.3 shows a bar 0.7 full.
			guiMgr.DrawProgressBar(new Rect(102, 152, 142, 22), 1-entity.fatigue, true);
			
			guiMgr.DrawTextLeftBlack(new Rect(16, 180, 120, 24), "Level "+entity.getProfession().getLevel()+":");
			guiMgr.DrawProgressBar(new Rect(102, 180, 142, 22), entity.getProfession().PercentToNextLevel(), true);
			
			guiMgr.DrawTextLeftBlack(new Rect(262, 124, 120, 24), "Morale: ");
			guiMgr.DrawProgressBar(new Rect(348, 124, 142, 22), entity.morale, true);
			
			guiMgr.DrawTextLeftBlack(new Rect(262, 152, 120, 24), "Hunger: ");
			// Negative hunger is clamped to an empty bar.
			guiMgr.DrawProgressBar(new Rect(348, 152, 142, 22), Mathf.Max(entity.hunger,0f), true);
						
			// Traits
			GUI.Box(new Rect(12, windowLocal.yMin+230, 474, 26), string.Empty, guiMgr.boxStyle);
			guiMgr.DrawTextLeftWhite(new Rect(windowLocal.xMin + 20, windowLocal.yMin+233, 200, 24), "Traits:");
			// Traits are laid out three per row in the order of the checks below, counted by i.
			// Only traits whose preference flag is true take a cell.
			i = 0;
			if (entity.preferences["trait.hardworker"]) {
				// Each 308-wide centered label starts at -53 plus 154 per column, which puts the
				// text centers at 101, 255 and 409. Rows are 26 pixels apart from y 260, so the
				// fourth trait (i = 3) lands in column 0 at y 286.
				guiMgr.DrawTextCenteredBlack(new Rect(windowLocal.xMin+24-77+((i%3)*154), windowLocal.yMin+260+(i/3)*26, 308, 26), "Hard Worker");
				i++;
			}	
			if (entity.preferences["trait.lazy"]) {
				guiMgr.DrawTextCenteredBlack(new Rect(windowLocal.xMin+24-77+((i%3)*154), windowLocal.yMin+260+(i/3)*26, 308, 24), "Lazy");
				i++;
			}
			if (entity.preferences["trait.badvision"]) {
				guiMgr.DrawTextCenteredBlack(new Rect(windowLocal.xMin+24-77+((i%3)*154), windowLocal.yMin+260+(i/3)*26, 308, 24), "Bad Vision");
				i++;
			}
			if (entity.preferences["trait.goodvision"]) {
				guiMgr.DrawTextCenteredBlack(new Rect(windowLocal.xMin+24-77+((i%3)*154), windowLocal.yMin+260+(i/3)*26, 308, 24), "Good Vision");
				i++;
			}	
			if (entity.preferences["trait.charismatic"]) {
				guiMgr.DrawTextCenteredBlack(new Rect(windowLocal.xMin+24-77+((i%3)*154), windowLocal.yMin+260+(i/3)*26, 308, 24), "Charismatic");
				i++;
			}
			if (entity.preferences["trait.courageous"]) {
				guiMgr.DrawTextCenteredBlack(new Rect(windowLocal.xMin+24-77+((i%3)*154), windowLocal.yMin+260+(i/3)*26, 308, 24), "Courageous");
				i++;
			}
			if (entity.preferences["trait.disloyal"]) {
				guiMgr.DrawTextCenteredBlack(new Rect(windowLocal.xMin+24-77+((i%3)*154), windowLocal.yMin+260+(i/3)*26, 308, 24), "Disloyal");
				i++;
			}
			if (entity.preferences["trait.overeater"]) {
				guiMgr.DrawTextCenteredBlack(new Rect(windowLocal.xMin+24-77+((i%3)*154), windowLocal.yMin+260+(i/3)*26, 308, 24), "Overeater");
				i++;
			}
			if (entity.preferences["trait.athletic"]) {
				guiMgr.DrawTextCenteredBlack(new Rect(windowLocal.xMin+24-77+((i%3)*154), windowLocal.yMin+260+(i/3)*26, 308, 24), "Athletic");
				i++;
			}
			if (entity.preferences["trait.sluggish"]) {
				guiMgr.DrawTextCenteredBlack(new Rect(windowLocal.xMin+24-77+((i%3)*154), windowLocal.yMin+260+(i/3)*26, 308, 24), "Sluggish");
				i++;
			}
			if (entity.preferences["trait.clumsy"]) {
				guiMgr.DrawTextCenteredBlack(new Rect(windowLocal.xMin+24-77+((i%3)*154), windowLocal.yMin+260+(i/3)*26, 308, 24), "Clumsy");
				i++;
			}
			if (entity.preferences["trait.quicklearner"]) {
				guiMgr.DrawTextCenteredBlack(new Rect(windowLocal.xMin+24-77+((i%3)*154), windowLocal.yMin+260+(i/3)*26, 308, 24), "Quick Learner");
				i++;
			}	
			if (entity.preferences["trait.cowardly"]) {
				guiMgr.DrawTextCenteredBlack(new Rect(windowLocal.xMin+24-77+((i%3)*154), windowLocal.yMin+260+(i/3)*26, 308, 24), "Cowardly");
				i++;
			}	
			if (entity.preferences["trait.strongback"]) {
				guiMgr.DrawTextCenteredBlack(new Rect(windowLocal.xMin+24-77+((i%3)*154), windowLocal.yMin+260+(i/3)*26, 308, 24), "Strong Back");
				i++;
			}
			if (entity.preferences["trait.weakback"]) {
				guiMgr.DrawTextCenteredBlack(new Rect(windowLocal.xMin+24-77+((i%3)*154), windowLocal.yMin+260+(i/3)*26, 308, 24), "Weak Back");
				i++;
			}
						
			// Current Task
			GUI.Box(new Rect(12, windowLocal.yMin+352, 436, 26), string.Empty, guiMgr.boxStyle);
			guiMgr.DrawTextLeftWhite(new Rect(windowLocal.xMin + 20, windowLocal.yMin+355, 400, 24), "Current Task:");
			// The 48-pixel height leaves room for a two-line description of the current activity.
			guiMgr.DrawTextLeftBlack(new Rect(windowLocal.xMin+24, windowLocal.yMin+381, 462, 48), entity.getWhatImDoing() );
			
		}
		else if (entityMenu==1) {
			
			// Title bar
			GUI.Box(new Rect(12, 36, windowLocal.width-24, 56), string.Empty, guiMgr.boxStyle);
			guiMgr.DrawTextLeftWhite(new Rect(28, 40, 400, 28), entity.unitName);
			guiMgr.DrawTextLeftWhite(new Rect(42, 66, 500, 28), "Lv. "+entity.getProfession().getLevel()+" "+entity.getProfession().getProfessionName());
			
			// Clear slot and inventory
			inventorySlot = 0;
			
			// Professions are listed two per row, 260 pixels apart across and 40 down. The current
			// profession is matched by name and drawn as the selected button.
			AssetManager assmgr = AManager<AssetManager>.getInstance();
			i = 0;
			foreach (AProfession prof in entity.getProfessions()) {
				int xx = (i % 2) * 260;
				int yy = (i/2) * 40;

				if (guiMgr.DrawButton(new Rect(windowLocal.xMin+110+xx, windowLocal.yMin+102+yy, 240, 36), string.Empty, (prof.getProfessionName()==entity.getProfession().getProfessionName()))) {
					// The switch goes through the profession's runtime type. The entity is then
					// deselected and reselected, in that order, so it ends up selected under the
					// new profession.
					entity.SetProfession(prof.GetType());
					entity.Deselect();
					entity.Select();
				}
				
				guiMgr.DrawTextCenteredWhite(new Rect(windowLocal.xMin+110+xx, windowLocal.yMin+108+yy, 240, 24), prof.getProfessionName());
				GUI.DrawTexture(new Rect(windowLocal.xMin+110+6+xx, windowLocal.yMin+102+2+yy, 32, 32), assmgr.GetSkillIconFromProfession(prof.getProfessionName()));
				guiMgr.DrawTextCenteredWhite(new Rect(windowLocal.xMin+110+198+xx, windowLocal.yMin+108+yy, 36, 24), prof.getLevel().ToString() );
				i++;
			}

		}
		else if (entityMenu==2) {
		
			// Equipment Buttons
			GUI.Box(new Rect(14, 70, 402, 26), string.Empty, guiMgr.boxStyle);
			guiMgr.DrawTextLeftWhite(new Rect(22, 73, 402, 24), "Equipment:");
			// Toggles inventorySlot between 0 and 1. A nonzero slot makes OnGUI draw the maintain
			// popup and hide the tab strip. The button shows as selected while any slot, including
			// one set by ShowAdventurerInventory, is open.
			if (guiMgr.DrawButton(new Rect(14, 36, 402, 28), "Maintain in Inventory", (inventorySlot!=0))) {			
				inventorySlot = ((inventorySlot==0) ? 1 : 0);
			}
			
			// The five equipment rows start at y 105 and are 36 pixels apart: main hand, off hand,
			// helmet, chest, legs.
			int startY = 104 + 1;
			int y = 36;
			
			GUI.Box(new Rect(14+134, startY, 248, 28), string.Empty, guiMgr.boxStyle);
			GUI.Box(new Rect(14+134, startY+y, 248, 28), string.Empty, guiMgr.boxStyle);
			GUI.Box(new Rect(14+134, startY+y*2, 248, 28), string.Empty, guiMgr.boxStyle);
			GUI.Box(new Rect(14+134, startY+y*3, 248, 28), string.Empty, guiMgr.boxStyle);
			GUI.Box(new Rect(14+134, startY+y*4, 248, 28), string.Empty, guiMgr.boxStyle);
			
			guiMgr.DrawTextRightBlack(new Rect(14, startY+2, 122, 28), "Main Hand");
			guiMgr.DrawTextRightBlack(new Rect(14, startY+2+y, 122, 28), "Off Hand");
			guiMgr.DrawTextRightBlack(new Rect(14, startY+2+(y*2), 122, 28), "Helmet");
			guiMgr.DrawTextRightBlack(new Rect(14, startY+2+(y*3), 122, 28), "Chest");
			guiMgr.DrawTextRightBlack(new Rect(14, startY+2+(y*4), 122, 28), "Legs");
			if (entity.weaponR!=null) {
				GUI.DrawTexture(new Rect(14+140, startY-2, 32, 32), entity.weaponR.icon);
				// This empty label carries only a tooltip of "mass/" followed by the item's mass.
				// Hovering the name publishes that string through GUI.tooltip, and the visible
				// name is drawn over it. Empty slots draw nothing beyond the box and label.
				GUI.Label(new Rect(14+180, startY+2, 240, 24), new GUIContent(	string.Empty, "mass/" + entity.weaponR.mass), guiMgr.textStyle);
				guiMgr.DrawTextLeftWhite(new Rect(14+182, startY+2, 240, 24), entity.weaponR.name);
			}
			if (entity.weaponL!=null) {
				GUI.DrawTexture(new Rect(14+140, startY-2+y, 32, 32), entity.weaponL.icon);
				GUI.Label(new Rect(14+180, startY+2+y, 240, 24), new GUIContent(	string.Empty, "mass/" + entity.weaponL.mass), guiMgr.textStyle);
				guiMgr.DrawTextLeftWhite(new Rect(14+182, startY+2+y, 240, 24), entity.weaponL.name);
			}
			if (entity.armorHelm!=null) {
				GUI.DrawTexture(new Rect(14+140, startY-2+y*2, 32, 32), entity.armorHelm.icon);
				GUI.Label(new Rect(14+180, startY+2+y*2, 240, 24), new GUIContent(	string.Empty, "mass/" + entity.armorHelm.mass), guiMgr.textStyle);
				guiMgr.DrawTextLeftWhite(new Rect(14+182, startY+2+y*2, 240, 24), entity.armorHelm.name);
			}
			if (entity.armorChest!=null) {
				GUI.DrawTexture(new Rect(14+140, startY-2+y*3, 32, 32), entity.armorChest.icon);
				GUI.Label(new Rect(14+180, startY+2+y*3, 240, 24), new GUIContent(	string.Empty, "mass/" + entity.armorChest.mass), guiMgr.textStyle);
				guiMgr.DrawTextLeftWhite(new Rect(14+182, startY+2+y*3, 240, 24), entity.armorChest.name);
			}
			if (entity.armorBoots!=null) {
				GUI.DrawTexture(new Rect(14+140, startY-2+y*4, 32, 32), entity.armorBoots.icon);
				GUI.Label(new Rect(14+180, startY+2+y*4, 240, 24), new GUIContent(	string.Empty, "mass/" + entity.armorBoots.mass), guiMgr.textStyle);
				guiMgr.DrawTextLeftWhite(new Rect(14+182, startY+2+y*4, 240, 24), entity.armorBoots.name);
			}

			// Inventory Title
			int counter = 0;
			GUI.Box(new Rect(434, 36, 256, 26), string.Empty, guiMgr.boxStyle);
			guiMgr.DrawTextLeftWhite(new Rect(442, 39, 256, 24), "Inventory:");
			
			// Inventory Box
			GUI.Box(new Rect(436, 66, 252, 350), string.Empty, guiMgr.boxStyle);
			// The scroll content is 32 pixels per inventory entry. The visible area is 346 tall,
			// so scrolling starts at the eleventh entry (11 × 32 = 352).
			int propHeight = entity.inventory.Count;
			Rect viewArea = new Rect(0,0,50,propHeight*32);
			Rect scrollArea = new Rect(windowLocal.x+436,windowLocal.y+66+6,250,346);
			inventoryScrollPosition = GUI.BeginScrollView(scrollArea, inventoryScrollPosition, viewArea);
			
			// The placeholder sits in row 0 because counter is still 0 at this point.
			if (entity.inventory.Count==0) {
				guiMgr.DrawTextCenteredWhite(new Rect(10, 4+counter*32, 230, 24), "- Empty -");
			}
			
			foreach (KeyValuePair<Resource,int> pair in entity.inventory) {
				Resource res = pair.Key;
				GUI.DrawTexture(new Rect(10, counter*32, 32, 32), res.icon);
				string rText = res.name;
				// A count is shown only above one, so 3 logs read as "x3" appended to the name and
				// a single item shows the name alone.
				if (pair.Value>1) {
					rText+=" x"+pair.Value;
				}
				GUI.Label(new Rect(48, 4+counter*32, 240, 24), new GUIContent(	string.Empty, "mass/" + res.mass), guiMgr.textStyle);
				guiMgr.DrawTextLeftWhite(new Rect(48, 4+counter*32, 240, 24), rText);
				counter++;
			}
			GUI.EndScrollView();
			
			// Maintaining
			GUI.Box(new Rect(windowLocal.x+14, windowLocal.y+286, 402, 26), string.Empty, guiMgr.boxStyle);
			guiMgr.DrawTextLeftWhite(new Rect(windowLocal.x+22, windowLocal.y+289, 358, 24), "Maintaining:");
			
			// Lists the item ids in requested by name, using the same id-to-name table as the
			// maintain popup. An id missing from the switch is drawn as an empty label but still
			// takes a cell.
			if (entity.inventory.requested.Count==0) {
				guiMgr.DrawTextCenteredBlack(new Rect(windowLocal.x+24, windowLocal.y+318, 132, 24), "Nothing");
			}
			else {
				int cols = 0;
				foreach (KeyValuePair<int,int> item in entity.inventory.requested) {
					string yName = string.Empty;
					switch (item.Key) {
					case 32:
						yName="Food";
						break;
					case 31:
						yName="Torch";
						break;
					case 12:
						yName="Hammer";
						break;
					case 11:
						yName="Axe";
						break;
					case 13:
						yName="Hoe";
						break;
					case 15:
						yName="Shears";
						break;
					case 10:
						yName="Pick";
						break;
					case 34:
						yName="Tongs";
						break;
					case 17:
						yName="Crook";
						break;
					case 16:
						yName="Knife";
						break;
					case 14:
						yName="Fishing Rod";
						break;
					case 1:
						yName="Sword";
						break;
					case 2:
						yName="Polearm";
						break;
					case 3:
						yName="Bow";
						break;
					case 5:
						yName="LQ Arrows";
						break;
					case 4:
						yName="HQ Arrows";
						break;
					case 6:
						yName="Fire Arrows";
						break;
					case 7:
						yName="Crossbow";
						break;
					case 8:
						yName="Bolts";
						break;
					case 9:
						yName="Club";
						break;
					case 20:
						yName="Light Helm";
						break;
					case 21:
						yName="Heavy Helm";
						break;
					case 26:
						yName="Shield";
						break;
					case 23:
						yName="Light Chest";
						break;
					case 24:
						yName="Heavy Chest";
						break;
					case 22:
						yName="Light Boots";
						break;
					case 25:
						yName="Heavy Boots";
						break;
					}
					
					// Only five items are listed, the sixth slot shows "More..."
					if (cols==5) {
						// The sixth entry goes in the last cell of the second row (cols - 3 = 2,
						// at x 292). The loop then breaks, so at most five names are shown.
						guiMgr.DrawTextCenteredBlack(new Rect(windowLocal.x+24+(134*(cols-3)), windowLocal.y+318+24, 132, 24), "More...");
						break;
					}
					else if (cols<3){
						// The first three names fill the top row at x 24, 158 and 292. The fourth
						// and fifth go to the row 24 pixels lower, at x 24 and 158.
						guiMgr.DrawTextCenteredBlack(new Rect(windowLocal.x+24+(134*cols), windowLocal.y+318, 132, 24), yName);
					}
					else {
						guiMgr.DrawTextCenteredBlack(new Rect(windowLocal.x+24+(134*(cols-3)), windowLocal.y+318+24, 132, 24), yName);
					}
					
					cols++;
				}
			}
			
			// Encumbrance
			GUI.Box(new Rect(windowLocal.x+14, windowLocal.yMax-32-28, 402, 26), string.Empty, guiMgr.boxStyle);
			guiMgr.DrawTextLeftWhite(new Rect(windowLocal.x+22, windowLocal.yMax-32-28+3, 358, 24), "Encumbrance:");
			// Current weight is rounded to two decimals: 7.456 becomes 745.6, then 746, then 7.46.
			// An infinite limit is shown as "?".
			guiMgr.DrawTextRightWhite(new Rect(windowLocal.x+22, windowLocal.yMax-32-28+3, 352, 24), string.Empty+Mathf.Round(entity.GetInventoryWeight()*100)/100+"  /  "+((float.IsInfinity(entity.inventoryMaxWeight))?"?":entity.inventoryMaxWeight+string.Empty));

			guiMgr.DrawTextLeftBlack(new Rect(windowLocal.x+30, windowLocal.yMax-32, 156, 24), "Limit: ");
			// The slider spans 4 to 16, and its result is rounded and written back on every pass,
			// so a limit of 7.4 is stored as 7 as soon as this tab is drawn.
			entity.inventoryMaxWeight = Mathf.Round(GUI.HorizontalSlider(new Rect(windowLocal.x+120, windowLocal.yMax-32, 228, 24), entity.inventoryMaxWeight, 4, 16));
		}
		else if (entityMenu==3) {
			
			// Leaving the inventory tab closes any maintain popup. The status and professions tabs
			// do the same.
			inventorySlot = 0;
			EntityPreferrences(entity.getProfession().getProfessionName(), windowLocal);
		}
		
		if (windowRect.Contains (Event.current.mousePosition)) {
			guiMgr.mouseInGUI=true;
		}
		// Only the top 24 pixels, the title bar, act as a drag handle.
		GUI.DragWindow(new Rect(0,0,windowRect.width,24));
	}
	
	/// <summary>
	/// Draws the collapsible Autonomy, Notifications and Sleep sections in one scroll view. Each
	/// control writes straight into entity.preferences or showBubbles. counter counts 24-pixel
	/// rows: section headers sit at counter*24 and controls 10 pixels lower.
	/// </summary>
	public void EntityPreferrences(string profession, Rect window) {
		bool pressed;

		Rect preferencesScrollRect = new Rect(window.xMin+6, window.yMin+40, window.width-20, window.height-52);
		// The content height comes from the previous pass's row count, so after a section is
		// expanded or collapsed the scroll range lags by one pass.
		Rect preferencesViewRect = new Rect(0, 0, 40, ((prefWindowHeight+1)*24));
			
		preferencesScrollPosition = GUI.BeginScrollView(preferencesScrollRect, preferencesScrollPosition, preferencesViewRect); // begin scroll
			
			int counter = 0;

			GUI.Box(new Rect(12, 0+counter*24, 646, 26), string.Empty, guiMgr.boxStyle);
			guiMgr.DrawTextLeftWhite(new Rect(16, 3+counter*24, 358, 24), "Autonomy:");
			
			// A header has two ways to toggle its section: the small corner button and an
			// invisible button covering the whole header bar.
			if (prefAuto) {
				if (GUI.Button(new Rect(632, 3+counter*24, 20, 20), string.Empty, guiMgr.minimizeButtonStyle)) {
					prefAuto = false;
				}
				if (GUI.Button(new Rect(12, 0+counter*24, 646, 26), string.Empty, guiMgr.hiddenButtonStyle)) {
					prefAuto = false;
				}
				counter++;

				pressed = entity.preferences["preference.waitinhallwhileidle"];
				guiMgr.DrawCheckBox(new Rect(14, 10+counter*24, 350, 24), "Wait in Hall while idle.", ref pressed);
				entity.preferences["preference.waitinhallwhileidle"] = pressed;
				
				// The training option is offered only to these five professions, matched by exact
				// name.
				List<string> trainingProfessions = new List<string>{"Blacksmith","Carpenter","Engineer","Stone Mason","Tailor"};
				
				if (trainingProfessions.Contains(profession)) {
					pressed = entity.preferences["preference.train"];
					guiMgr.DrawCheckBox(new Rect(374, 10+counter*24, 350, 24), "Train under level 3.", ref pressed);
					entity.preferences["preference.train"] = pressed;
				}
				
				if (profession == "Wood Chopper") {
					counter++;

					pressed = entity.preferences["preference.ChopClosestTree"];
					guiMgr.DrawCheckBox(new Rect(14, 10+counter*24, 350, 24), "Independently chop nearest trees.", ref pressed);
					entity.preferences["preference.ChopClosestTree"] = pressed;
					
					counter++;
				}
				else if (profession == "Forager") {
					counter++;

					pressed = entity.preferences["preference.hunt.berries"];
					guiMgr.DrawCheckBox(new Rect(14, 10+counter*24, 350, 24), "Gather berries.", ref pressed);
					entity.preferences["preference.hunt.berries"] = pressed;
					
					pressed = entity.preferences["preference.hunt.grass"];
					guiMgr.DrawCheckBox(new Rect(374, 10+counter*24, 350, 24), "Harvest wild wheat.", ref pressed);
					entity.preferences["preference.hunt.grass"] = pressed;

					counter++;
					
					pressed = entity.preferences["preference.hunt.chicken"];
					guiMgr.DrawCheckBox(new Rect(374, 10+counter*24, 350, 24), "Hunt chicken.", ref pressed);
					entity.preferences["preference.hunt.chicken"] = pressed;
	
					pressed = entity.preferences["preference.hunt.boar"];
					guiMgr.DrawCheckBox(new Rect(14, 10+counter*24, 350, 24), "Hunt boar.", ref pressed);
					entity.preferences["preference.hunt.boar"] = pressed;

					counter++;
					
					pressed = entity.preferences["preference.hunt.sheep"];
					guiMgr.DrawCheckBox(new Rect(14, 10+counter*24, 350, 24), "Hunt sheep.", ref pressed);
					entity.preferences["preference.hunt.sheep"] = pressed;
					
					pressed = entity.preferences["preference.loot"];
					guiMgr.DrawCheckBox(new Rect(374, 10+counter*24, 350, 24), "Loot dead.", ref pressed);
					entity.preferences["preference.loot"] = pressed;

					counter++;
				}
				else if (profession == "Archer") {

					// In the Archer group the five keys patrol, guard, operatesiege, train.archer
					// and default act as one radio group. A click sets its own key true and the
					// other four false, so at most one stays set. The radios use the right column
					// at x 330, and the charge checkbox shares the second row on the left.
					if (guiMgr.DrawRadioButton(new Rect(330, 10+counter*24, 350, 24), "Walk patrol routes.", entity.preferences["preference.patrol"])) {
						entity.preferences["preference.patrol"] = true;
						entity.preferences["preference.guard"] = false;
						entity.preferences["preference.operatesiege"] = false;
						entity.preferences["preference.train.archer"] = false;
						entity.preferences["preference.default"] = false;
					}
					counter++;
					
					// The Infantry group below repeats this layout, with train.infantry taking the
					// place of train.archer.
					pressed = entity.preferences["preference.attackchargetargets"];
					guiMgr.DrawCheckBox(new Rect(14, 10+counter*24, 310, 24), "Seek charge target enemies.", ref pressed);
					entity.preferences["preference.attackchargetargets"] = pressed;
					
					if (guiMgr.DrawRadioButton(new Rect(330, 10+counter*24, 350, 24), "Stand at guard positions.", entity.preferences["preference.guard"])) {
						entity.preferences["preference.patrol"] = false;
						entity.preferences["preference.guard"] = true;
						entity.preferences["preference.operatesiege"] = false;
						entity.preferences["preference.train.archer"] = false;
						entity.preferences["preference.default"] = false;
					}
					counter++;
				
					if (guiMgr.DrawRadioButton(new Rect(330, 10+counter*24, 350, 24), "Operate siege weapons.", entity.preferences["preference.operatesiege"])) {
						entity.preferences["preference.patrol"] = false;
						entity.preferences["preference.guard"] = false;
						entity.preferences["preference.operatesiege"] = true;
						entity.preferences["preference.train.archer"] = false;
						entity.preferences["preference.default"] = false;
					}
					counter++;
					
					if (guiMgr.DrawRadioButton(new Rect(330, 10+counter*24, 350, 24), "Train using archery targets.", entity.preferences["preference.train.archer"])) {
						entity.preferences["preference.patrol"] = false;
						entity.preferences["preference.guard"] = false;
						entity.preferences["preference.operatesiege"] = false;
						entity.preferences["preference.train.archer"] = true;
						entity.preferences["preference.default"] = false;
					}
					counter++;
	
					if (guiMgr.DrawRadioButton(new Rect(330, 10+counter*24, 350, 24), "Stay idle.", entity.preferences["preference.default"])) {
						entity.preferences["preference.patrol"] = false;
						entity.preferences["preference.guard"] = false;
						entity.preferences["preference.operatesiege"] = false;
						entity.preferences["preference.train.archer"] = false;
						entity.preferences["preference.default"] = true;
					}
					counter++;

				}
				else if (profession == "Infantry") {
						
					if (guiMgr.DrawRadioButton(new Rect(330, 10+counter*24, 350, 24), "Walk patrol routes.", entity.preferences["preference.patrol"])) {
						entity.preferences["preference.patrol"] = true;
						entity.preferences["preference.guard"] = false;
						entity.preferences["preference.operatesiege"] = false;
						entity.preferences["preference.train.infantry"] = false;
						entity.preferences["preference.default"] = false;
					}
					counter++;
					
					pressed = entity.preferences["preference.attackchargetargets"];
					guiMgr.DrawCheckBox(new Rect(14, 10+counter*24, 310, 24), "Seek charge target enemies.", ref pressed);
					entity.preferences["preference.attackchargetargets"] = pressed;
					
					if (guiMgr.DrawRadioButton(new Rect(330, 10+counter*24, 350, 24), "Stand at guard positions.", entity.preferences["preference.guard"])) {
						entity.preferences["preference.patrol"] = false;
						entity.preferences["preference.guard"] = true;
						entity.preferences["preference.operatesiege"] = false;
						entity.preferences["preference.train.infantry"] = false;
						entity.preferences["preference.default"] = false;
					}
					counter++;
				
					if (guiMgr.DrawRadioButton(new Rect(330, 10+counter*24, 350, 24), "Operate siege weapons.", entity.preferences["preference.operatesiege"])) {
						entity.preferences["preference.patrol"] = false;
						entity.preferences["preference.guard"] = false;
						entity.preferences["preference.operatesiege"] = true;
						entity.preferences["preference.train.infantry"] = false;
						entity.preferences["preference.default"] = false;
					}
					counter++;
					
					if (guiMgr.DrawRadioButton(new Rect(330, 10+counter*24, 350, 24), "Combat training using dummies.", entity.preferences["preference.train.infantry"])) {
						entity.preferences["preference.patrol"] = false;
						entity.preferences["preference.guard"] = false;
						entity.preferences["preference.operatesiege"] = false;
						entity.preferences["preference.train.infantry"] = true;
						entity.preferences["preference.default"] = false;
					}
					counter++;
	
					if (guiMgr.DrawRadioButton(new Rect(330, 10+counter*24, 350, 24), "Stay idle.", entity.preferences["preference.default"])) {
						entity.preferences["preference.patrol"] = false;
						entity.preferences["preference.guard"] = false;
						entity.preferences["preference.operatesiege"] = false;
						entity.preferences["preference.train.infantry"] = false;
						entity.preferences["preference.default"] = true;
					}
					counter++;
					
					
				}
				else {
					// Professions without extra options still advance one row, so the next section
					// keeps its gap.
					counter++;
				}
				
			}
			else {
				if (GUI.Button(new Rect(632, 3+counter*24, 20, 20), string.Empty, guiMgr.maximizeButtonStyle)) {
					prefAuto = true;
				}
				if (GUI.Button(new Rect(12, 0+counter*24, 646, 26), string.Empty, guiMgr.hiddenButtonStyle)) {
					prefAuto = true;
				}
				counter++;
			}
			counter++;
			
			GUI.Box(new Rect(12, 0+counter*24, 646, 26), string.Empty, guiMgr.boxStyle);
			guiMgr.DrawTextLeftWhite(new Rect(16, 3+counter*24, 358, 24), "Notifications:");
			
			if (prefNotify) {
				if (GUI.Button(new Rect(632, 3+counter*24, 20, 20), string.Empty, guiMgr.minimizeButtonStyle)) {
					prefNotify = false;
				}
				if (GUI.Button(new Rect(12, 0+counter*24, 646, 26), string.Empty, guiMgr.hiddenButtonStyle)) {
					prefNotify = false;
				}
				counter++;

				pressed = entity.showBubbles;
				guiMgr.DrawCheckBox(new Rect(14, 10+counter*24, 300, 24), "Show notification bubbles.", ref pressed);
				entity.showBubbles = pressed;
				counter++;
				
				// Combat professions, identified by the names Archer and Infantry, do not get the
				// tool, collection and crafting notifications.
				if (profession != "Archer" && profession != "Infantry") {
					pressed = entity.preferences["notification.brokentool"];
					guiMgr.DrawCheckBox(new Rect(14, 10+counter*24, 300, 24), "Tool breakage.", ref pressed);
					entity.preferences["notification.brokentool"] = pressed;
					counter++;
					
					pressed = entity.preferences["notification.collect"];
					guiMgr.DrawCheckBox(new Rect(14, 10+counter*24, 300, 24), "Resources collected.", ref pressed);
					entity.preferences["notification.collect"] = pressed;
					pressed = entity.preferences["notification.craftersuccess"];
					guiMgr.DrawCheckBox(new Rect(330, 10+counter*24, 300, 24), "Resource crafted.", ref pressed);
					entity.preferences["notification.craftersuccess"] = pressed;
					counter++;
				}
				
			}
			else {
				if (GUI.Button(new Rect(632, 3+counter*24, 20, 20), string.Empty, guiMgr.maximizeButtonStyle)) {
					prefNotify = true;
				}
				if (GUI.Button(new Rect(12, 0+counter*24, 646, 26), string.Empty, guiMgr.hiddenButtonStyle)) {
					prefNotify = true;
				}
				counter++;
			}
			counter++;
			
			GUI.Box(new Rect(12, 0+counter*24, 646, 26), string.Empty, guiMgr.boxStyle);
			guiMgr.DrawTextLeftWhite(new Rect(16, 3+counter*24, 358, 24), "Sleep:");
			
			if (prefSleep) {
				if (GUI.Button(new Rect(632, 3+counter*24, 20, 20), string.Empty, guiMgr.minimizeButtonStyle)) {
					prefSleep = false;
				}
				if (GUI.Button(new Rect(12, 0+counter*24, 646, 26), string.Empty, guiMgr.hiddenButtonStyle)) {
					prefSleep = false;
				}
				counter++;

				// Sleep mode is a two-way radio group between autonomous and scheduled. Each click
				// writes both keys.
				if (guiMgr.DrawRadioButton(new Rect(14, 10+counter*24, 400, 24), "Sleep autonomously based on fatigue.", entity.preferences["sleep.autonomous"])) {
					entity.preferences["sleep.autonomous"] = true; entity.preferences["sleep.schedule"] = false;
				} counter++;
				
				if (guiMgr.DrawRadioButton(new Rect(14, 10+counter*24, 400, 24), "Scheduled sleep.", entity.preferences["sleep.schedule"])) {
					entity.preferences["sleep.autonomous"] = false; entity.preferences["sleep.schedule"] = true;
				} counter++;

				
				counter++;
				
				// Under autonomous sleep, the left column picks the fatigue threshold for going to
				// sleep and the right column the threshold for waking; each column is its own
				// three-way radio group. The last row does not advance counter, because the
				// increment after the schedule block covers it.
				if (entity.preferences["sleep.autonomous"]) {
									
					guiMgr.DrawTextLeftWhite(new Rect(48, 10+counter*24, 358, 24), "Sleep when: ");
					guiMgr.DrawTextLeftWhite(new Rect(230, 10+counter*24, 358, 24), "Awake when: ");
					counter++;
					
					if (guiMgr.DrawRadioButton(new Rect(58, 10+counter*24, 140, 24), "Winded", entity.preferences["sleep.autonomous.winded"])) {
						entity.preferences["sleep.autonomous.winded"] = true; entity.preferences["sleep.autonomous.fatigued"] = false; entity.preferences["sleep.autonomous.exhausted"] = false;
					}
					if (guiMgr.DrawRadioButton(new Rect(240, 10+counter*24, 140, 24), "Rested", entity.preferences["sleep.autonomous.rested"])) {
						entity.preferences["sleep.autonomous.rested"] = true; entity.preferences["sleep.autonomous.wellrested"] = false; entity.preferences["sleep.autonomous.energetic"] = false;
					}
					counter++;

					if (guiMgr.DrawRadioButton(new Rect(58, 10+counter*24, 140, 24), "Fatigued", entity.preferences["sleep.autonomous.fatigued"])) {
						entity.preferences["sleep.autonomous.winded"] = false; entity.preferences["sleep.autonomous.fatigued"] = true; entity.preferences["sleep.autonomous.exhausted"] = false;
					}
					if (guiMgr.DrawRadioButton(new Rect(240, 10+counter*24, 140, 24), "Well Rested", entity.preferences["sleep.autonomous.wellrested"])) {
						entity.preferences["sleep.autonomous.rested"] = false; entity.preferences["sleep.autonomous.wellrested"] = true; entity.preferences["sleep.autonomous.energetic"] = false;
					}
					counter++;
					
					if (guiMgr.DrawRadioButton(new Rect(58, 10+counter*24, 140, 24), "Exhausted", entity.preferences["sleep.autonomous.exhausted"])) {
						entity.preferences["sleep.autonomous.winded"] = false; entity.preferences["sleep.autonomous.fatigued"] = false; entity.preferences["sleep.autonomous.exhausted"] = true;
					}
					if (guiMgr.DrawRadioButton(new Rect(240, 10+counter*24, 140, 24), "Energetic", entity.preferences["sleep.autonomous.energetic"])) {
						entity.preferences["sleep.autonomous.rested"] = false; entity.preferences["sleep.autonomous.wellrested"] = false; entity.preferences["sleep.autonomous.energetic"] = true;
					}
					
				}
				
				// This is a separate check rather than an else. If both mode keys were true, both
				// blocks would draw, and the schedule rows would start on the row where the
				// autonomous block stopped.
				if (entity.preferences["sleep.schedule"]) {

					guiMgr.DrawTextLeftWhite(new Rect(48, 10+counter*24, 358, 24), "Sleep during: ");
					counter++;
					
					// Twelve independent time-of-day checkboxes in four rows of three, at x 48,
					// 230 and 412.
					pressed = entity.preferences["sleep.schedule.dawn"];
					guiMgr.DrawCheckBox(new Rect(48, 10+counter*24, 180, 24), "Dawn", ref pressed);
					entity.preferences["sleep.schedule.dawn"] = pressed;
					
					pressed = entity.preferences["sleep.schedule.midday"];
					guiMgr.DrawCheckBox(new Rect(230, 10+counter*24, 180, 24), "Midday", ref pressed);
					entity.preferences["sleep.schedule.midday"] = pressed;
			
					pressed = entity.preferences["sleep.schedule.evening"];
					guiMgr.DrawCheckBox(new Rect(412, 10+counter*24, 180, 24), "Evening", ref pressed);
					entity.preferences["sleep.schedule.evening"] = pressed; counter++;	
					
					pressed = entity.preferences["sleep.schedule.earlymorning"];
					guiMgr.DrawCheckBox(new Rect(48, 10+counter*24, 180, 24), "Early Morning", ref pressed);
					entity.preferences["sleep.schedule.earlymorning"] = pressed;
					
					pressed = entity.preferences["sleep.schedule.afternoon"];
					guiMgr.DrawCheckBox(new Rect(230, 10+counter*24, 180, 24), "Afternoon", ref pressed);
					entity.preferences["sleep.schedule.afternoon"] = pressed;
			
					pressed = entity.preferences["sleep.schedule.night"];
					guiMgr.DrawCheckBox(new Rect(412, 10+counter*24, 180, 24), "Night", ref pressed);
					entity.preferences["sleep.schedule.night"] = pressed; counter++;	
					
					pressed = entity.preferences["sleep.schedule.morning"];
					guiMgr.DrawCheckBox(new Rect(48, 10+counter*24, 180, 24), "Morning", ref pressed);
					entity.preferences["sleep.schedule.morning"] = pressed;
					
					pressed = entity.preferences["sleep.schedule.lateafternoon"];
					guiMgr.DrawCheckBox(new Rect(230, 10+counter*24, 180, 24), "Late Afternoon", ref pressed);
					entity.preferences["sleep.schedule.lateafternoon"] = pressed;
			
					pressed = entity.preferences["sleep.schedule.midnight"];
					guiMgr.DrawCheckBox(new Rect(412, 10+counter*24, 180, 24), "Midnight", ref pressed);
					entity.preferences["sleep.schedule.midnight"] = pressed; counter++;	
					
					pressed = entity.preferences["sleep.schedule.latemorning"];
					guiMgr.DrawCheckBox(new Rect(48, 10+counter*24, 180, 24), "Late Morning", ref pressed);
					entity.preferences["sleep.schedule.latemorning"] = pressed;
					
					pressed = entity.preferences["sleep.schedule.dusk"];
					guiMgr.DrawCheckBox(new Rect(230, 10+counter*24, 180, 24), "Dusk", ref pressed);
					entity.preferences["sleep.schedule.dusk"] = pressed;
			
					pressed = entity.preferences["sleep.schedule.latenight"];
					guiMgr.DrawCheckBox(new Rect(412, 10+counter*24, 180, 24), "Late Night", ref pressed);
					entity.preferences["sleep.schedule.latenight"] = pressed;
					
				}
				
				counter++;
				
			}
			else {
				if (GUI.Button(new Rect(632, 3+counter*24, 20, 20), string.Empty, guiMgr.maximizeButtonStyle)) {
					prefSleep = true;
				}
				if (GUI.Button(new Rect(12, 0+counter*24, 646, 26), string.Empty, guiMgr.hiddenButtonStyle)) {
					prefSleep = true;
				}
				counter++;
			}
				
		// With every section expanded, a profession that matches none of the branches and
		// autonomous sleep selected, counter ends at 16. The next pass then sizes the content at
		// 17 × 24 = 408 pixels, more than the 378 visible, so it scrolls.
		prefWindowHeight = counter;
		GUI.EndScrollView(); // end scroll
	}
	
	/// <summary>
	/// Draws the "Maintain" popup for a given unit, anchored to the left of the supplied rectangle.
	/// It lets the player raise or lower the counts in unit.inventory.requested through guiMgr's
	/// AddSpare and RemoveSpare. Only inventorySlot 1 fills the list; any other nonzero slot shows
	/// the frame with an empty scroll area.
	/// </summary>
	public void InventorySlotPrefs(Rect window, APlayableEntity unit) {
		
		// The 240-wide popup starts 232 left of the anchor, so it overlaps the anchor's edge by 8
		// pixels.
		Rect slotWindow = new Rect(window.x-232,window.y+26,240,340);
		
		if (slotWindow.Contains (Event.current.mousePosition)) {
			guiMgr.mouseInGUI=true;
		}
		
		guiMgr.DrawWindow(slotWindow, "Maintain:", false);
		
		int counter = 0;
		Rect slotContents = new Rect(slotWindow.x+6,slotWindow.y+36,slotWindow.width-12,slotWindow.height-44);
		// The fixed content height of 696 is exactly 29 rows of 24: 31 entries minus the two
		// skipped below.
		Rect slotViewArea = new Rect(0,0,40,232*3);
		maintainScrollPosition = GUI.BeginScrollView(slotContents, maintainScrollPosition, slotViewArea);
		
		// Only the x of 142 is used. The minus button sits at 132, the 30-wide count at 154 and
		// the plus button at 184, all inside the 228-wide content.
		Vector2 buttonOffset = new Vector2(6+120+16, 36+36+2);
		
		if (inventorySlot==1) {
			// Walks a fixed list of 31 entries in display order, mapping each to a label and an
			// item id.
			for (int i=0; i<31; i++) {
				string item = string.Empty;
				int itemID = 0;
				switch (i) {
				case 0:
					item = "Misc.";
					itemID = -1;
					break;
				case 1:
					item = "Food:";
					itemID = 32;
					break;
				case 2:
					item = "Torch:";
					itemID = 31;
					break;
				case 3:
					item = "Tools";
					itemID = -1;
					break;
				case 4:
					item = "Hammer:";
					itemID = 12;
					break;
				case 5:
					item = "Axe:";
					itemID = 11;
					break;
				case 6:
					item = "Hoe:";
					itemID = 13;
					break;
				case 7:
					item = "Shears:";
					itemID = 15;
					break;
				case 8:
					item = "Pick:";
					itemID = 10;
					break;
				case 9:
					item = "Tongs:";
					itemID = 34;
					break;
				case 10:
					item = "Crook:";
					itemID = 17;
					break;
				case 11:
					item = "Knife:";
					itemID = 16;
					break;
				case 12:
					item = "Fishing Rod:";
					itemID = 14;
					break;
				case 13:
					item = "Weapons";
					itemID = -1;
					break;
				case 14:
					item = "Club:";
					itemID = 9;
					break;
				case 15:
					item = "Sword:";
					itemID = 1;
					break;
				case 16:
					item = "Polearm:";
					itemID = 2;
					break;
				case 17:
					item = "Bow:";
					itemID = 3;
					break;
				case 18:
					item = "LQ Arrows:";
					itemID = 5;
					break;
				case 19:
					item = "HQ Arrows:";
					itemID = 4;
					break;
				case 20:
					item = "Fire Arrows:";
					itemID = 6;
					break;
				case 21:
					item = "Crossbow:";
					itemID = -99;
					break;
				case 22:
					item = "Bolts:";
					itemID = -99;
					break;
				case 23:
					item = "Armor";
					itemID = -1;
					break;
				case 24:
					item = "Light Helm:";
					itemID = 20;
					break;
				case 25:
					item = "Heavy Helm:";
					itemID = 21;
					break;
				case 26:
					item = "Shield:";
					itemID = 26;
					break;
				case 27:
					item = "Light Chest:";
					itemID = 23;
					break;
				case 28:
					item = "Heavy Chest:";
					itemID = 24;
					break;
				case 29:
					item = "Light Boots:";
					itemID = 22;
					break;
				case 30:
					item = "Heavy Boots:";
					itemID = 25;
					break;
				}
				
				
				
				// Crossbow and Bolts carry -99 here. They are skipped and do not advance counter,
				// so they get no row.
				if (itemID==-99) {
					continue;
				}
				else if (itemID==-1) {
					// An id of -1 marks a category heading: a boxed label with no buttons.
					GUI.Box(new Rect(0, 1+counter*24, 300, 24), string.Empty, guiMgr.boxStyle);
					guiMgr.DrawTextLeftWhite(new Rect(2, 2+counter*24, 140, 24), item);
					counter++;
				}
				else {
					// A requested id shows its count in white. An id absent from the dictionary
					// reads "0" in black, and its label is black as well.
					if (unit.inventory.requested.ContainsKey(itemID)) {
						guiMgr.DrawTextLeftWhite(new Rect(2, 2+counter*24, 140, 24), item);
						guiMgr.DrawTextCenteredWhite(new Rect(buttonOffset.x+12, 4+counter*24, 30, 24), string.Empty+unit.inventory.requested[itemID]);
					}
					else {
						guiMgr.DrawTextLeftBlack(new Rect(2, 2+counter*24, 140, 24), item);
						guiMgr.DrawTextCenteredBlack(new Rect(buttonOffset.x+12, 4+counter*24, 30, 24), "0");
					}
					
					// The actual changes to the request counts are left to guiManager; this method
					// only decides which id is passed.
					if (GUI.Button(new Rect(buttonOffset.x-10, 2+counter*24, 20, 20), string.Empty, guiMgr.minusButtonStyle)) {
						guiMgr.RemoveSpare(unit, itemID);
					}
					if (GUI.Button(new Rect(buttonOffset.x+42, 2+counter*24, 20, 20), string.Empty, guiMgr.plusButtonStyle)) {
						guiMgr.AddSpare(unit, itemID);
					}
					
					counter++;
				}
			}
		}
		
		GUI.EndScrollView ();
	}
	
	/// <summary>
	/// Draws a text entry that works as a button. The selected entry gets a box and white text, the
	/// others black text. Returns true on the pass the entry is clicked.
	/// </summary>
	private bool DrawCarryText(Rect location, string text, bool selected) {
		if (selected) {
			GUI.Box(location, string.Empty, guiMgr.boxStyle);
		}
		bool pressed = GUI.Button(location, string.Empty, guiMgr.blankButtonStyle);
		// The button uses the full rectangle. The text rectangle is then inset by 4 pixels on each
		// side, so 200 wide becomes 192 starting 4 further right.
		location.x+=4;
		location.width-=8;
		if (selected) {
			guiMgr.DrawTextLeftWhite(location, text);
		}
		else {
			guiMgr.DrawTextLeftBlack(location, text);
		}
		return pressed;
	}
	
	/// <summary>
	/// Draws a small 78 by 28 counter panel for one requested id of the current entity: minus at
	/// +4, count at +24, plus at +54. The panel uses the entity field, not a passed unit.
	/// </summary>
	private void DrawCarryButtons(Vector2 location, int listID) {
		Rect counter = new Rect(location.x,location.y,78,28);
		guiMgr.DrawWindow(counter, string.Empty, false, true);
		if (entity.inventory.requested.ContainsKey(listID)) {
			guiMgr.DrawTextCenteredWhite(new Rect(counter.x+4+20, counter.y+2, 30, 24), string.Empty+entity.inventory.requested[listID]);
		}
		else {
			guiMgr.DrawTextCenteredBlack(new Rect(counter.x+4+20, counter.y+2, 30, 24), "0");
		}
		if (GUI.Button(new Rect(counter.x+4, counter.y+2, 20, 20), string.Empty, guiMgr.minusButtonStyle)) {
			guiMgr.RemoveSpare(entity, listID);
		}
		if (GUI.Button(new Rect(counter.x+4+50, counter.y+2, 20, 20), string.Empty, guiMgr.plusButtonStyle)) {
			guiMgr.AddSpare(entity, listID);
		}
	}
	
	/// <summary>
	/// Draws the rename dialog, centered horizontally 150 pixels from the top. It edits tempName
	/// and writes it to the entity only when Confirm passes the checks.
	/// </summary>
	public void UnitRename() {
		// Create the Rename pane
		Rect window = new Rect(Screen.width/2-160, 150, 320, 120);
		guiMgr.DrawWindow(window, "Rename Settler", false);
		
		if (window.Contains (Event.current.mousePosition)) {
			guiMgr.mouseInGUI=true;
		}
		
		GUI.Box(new Rect(window.xMin + 20, window.yMin+42, window.width - 40, 24), string.Empty, guiMgr.boxStyle);
		// The field caps input at 20 characters. Its result is stored back into tempName on every
		// pass, as immediate-mode text fields require.
		tempName = guiMgr.DrawTextFieldCenteredWhite("Name", new Rect(window.xMin + 16, window.yMin+42, window.width - 32, 24), tempName, 20);

		if (guiMgr.DrawButton(new Rect(window.xMin + 24, window.yMax - 40, 100, 28), "Confirm")) {
			// Reject names with illegal characters or names already in use
			if (	!tempName.Contains("\\") &&
						!tempName.Contains("/") &&
						!tempName.Contains(":") &&
						!tempName.Contains("?") &&
						!tempName.Contains("*") &&
						!tempName.Contains("\"") &&
						!tempName.Contains("'") &&
						!tempName.Contains("<") &&
						!tempName.Contains(">") &&
						!tempName.Contains("|") &&
						!AManager<UnitManager>.getInstance().CheckDuplicateName(tempName) ) {
				// The new name is applied only when it contains none of the listed characters and
				// UnitManager reports it as not a duplicate.
				entity.unitName = tempName;
			}
			// The dialog closes on Confirm whether or not the name was accepted. A rejected name
			// is dropped without a message and the old name stays.
			rename = false;
		}
		if (guiMgr.DrawButton(new Rect(window.xMax-24-100, window.yMax - 40, 100, 28), "Cancel")) {
			rename = false;
		}
		
	}
	
	// Inventory functions
	public void ShowAdventurerInventory() {
		
		// The storage index is read before the unit check, so adventureStorage must be non-null on
		// entry.
		int whoAmI = guiMgr.adventureStorage.GetComponent<BuildStructure>().storageIndex;
		
		APlayableEntity unit = guiMgr.controllerObj.GetComponent<ControlPlayer>().firstPersonUnit;
		
		Rect invWindow = new Rect(Screen.width/2-234,140,468,240);
		
		// Without a first-person unit, adventureStorage is cleared and nothing is drawn.
		if (unit==null) {
			guiMgr.adventureStorage = null;
			return;
		}
		
		// The backdrop box is drawn only while toggle option 10 is off.
		if (!AManager<Options>.getInstance().toggleOptions[10]) {
			GUI.Box(invWindow, string.Empty, guiMgr.boxBGStyle);
		}
		GUI.Box(invWindow, unit.unitName+" ( Adventurer ) Equipment", guiMgr.windowStyle);
		
		// Main hand slot
		if (whoAmI==6 || whoAmI==99) {
			// Storage index 6 or 99 makes the first two slot rows clickable (inventorySlot 1 and
			// 2); otherwise they are plain boxes. Index 7 or 99 does the same for the last three
			// rows (slots 3 to 5). Rows are 32 pixels apart from y 50.
			if (GUI.Button(new Rect(invWindow.xMin+162,invWindow.yMin+50,264,24), string.Empty, guiMgr.buttonStyle)) {
				inventorySlot = 1;
			}
			if (GUI.Button(new Rect(invWindow.xMin+162,invWindow.yMin+50+32,264,24), string.Empty, guiMgr.buttonStyle)) {
				inventorySlot = 2;
			}
		}
		else {
			GUI.Box(new Rect(invWindow.xMin+162,invWindow.yMin+50,264,24), string.Empty, guiMgr.boxStyle);
			GUI.Box(new Rect(invWindow.xMin+162,invWindow.yMin+50+32,264,24), string.Empty, guiMgr.boxStyle);
		}
		if (whoAmI==7 || whoAmI==99) {
			if (GUI.Button(new Rect(invWindow.xMin+162,invWindow.yMin+50+32+32,264,24), string.Empty, guiMgr.buttonStyle)) {
				inventorySlot = 3;
			}
			if (GUI.Button(new Rect(invWindow.xMin+162,invWindow.yMin+50+32+32+32,264,24), string.Empty, guiMgr.buttonStyle)) {
				inventorySlot = 4;
			}
			if (GUI.Button(new Rect(invWindow.xMin+162,invWindow.yMin+50+32+32+32+32,264,24), string.Empty, guiMgr.buttonStyle)) {
				inventorySlot = 5;
			}
		}
		else {
			GUI.Box(new Rect(invWindow.xMin+162,invWindow.yMin+50+32+32,264,24), string.Empty, guiMgr.boxStyle);
			GUI.Box(new Rect(invWindow.xMin+162,invWindow.yMin+50+32+32+32,264,24), string.Empty, guiMgr.boxStyle);
			GUI.Box(new Rect(invWindow.xMin+162,invWindow.yMin+50+32+32+32+32,264,24), string.Empty, guiMgr.boxStyle);
		}
		
		// Item Labels
		GUI.Label(new Rect(	invWindow.xMin+56,	invWindow.yMin+54,			300,24), "Main Hand",		guiMgr.textStyle);
		GUI.Label(new Rect(	invWindow.xMin+56,	invWindow.yMin+54+32,		300,24), "Off Hand",		guiMgr.textStyle);
		GUI.Label(new Rect(	invWindow.xMin+56,	invWindow.yMin+54+32+32,	300,24), "Helmet",			guiMgr.textStyle);
		GUI.Label(new Rect(	invWindow.xMin+56,	invWindow.yMin+54+32+32+32,	300,24), "Chestpiece",		guiMgr.textStyle);
		GUI.Label(new Rect(	invWindow.xMin+56,	invWindow.yMin+54+32+32+32+32,	300,24), "Boots",		guiMgr.textStyle);
		
		GUI.DrawTexture(new Rect(invWindow.xMin+36,	invWindow.yMin+36,		14,200),		guiMgr.equipIcons);
		
		// Item Icons
		if (unit.weaponR!=null) {
			GUI.DrawTexture(new Rect(invWindow.xMin+164,	invWindow.yMin+44,		64,64),			unit.weaponR.icon);
			// Items whose name contains "Arrow" have their material name appended, looked up in
			// ResourceManager's materials by the item's index.
			if (unit.weaponR.name.Contains("Arrow")) {
				GUI.Label(new Rect(invWindow.xMin+206,	invWindow.yMin+54,		240,20),		unit.weaponR.name+"  ("+AManager<ResourceManager>.getInstance().materials[unit.weaponR.index]+")", guiMgr.textStyle);
			}
			else {
				GUI.Label(new Rect(invWindow.xMin+206,	invWindow.yMin+54,		240,20),		unit.weaponR.name, guiMgr.textStyle);
			}
		}
		if (unit.weaponL!=null) {
			GUI.DrawTexture(new Rect(invWindow.xMin+164,	invWindow.yMin+44+32,		64,64),			unit.weaponL.icon);
			GUI.Label(new Rect(invWindow.xMin+206,	invWindow.yMin+54+32,		240,20),		unit.weaponL.name, guiMgr.textStyle);
		}
		if (unit.armorHelm!=null) {
			GUI.DrawTexture(new Rect(invWindow.xMin+164,	invWindow.yMin+44+32+32,		64,64),			unit.armorHelm.icon);
			GUI.Label(new Rect(invWindow.xMin+206,	invWindow.yMin+54+32+32,		240,20),		unit.armorHelm.name, guiMgr.textStyle);
		}
		if (unit.armorChest!=null) {
			GUI.DrawTexture(new Rect(invWindow.xMin+164,	invWindow.yMin+44+32+32+32,		64,64),			unit.armorChest.icon);
			GUI.Label(new Rect(invWindow.xMin+206,	invWindow.yMin+54+32+32+32,		240,20),		unit.armorChest.name, guiMgr.textStyle);
		}
		if (unit.armorBoots!=null) {
			GUI.DrawTexture(new Rect(invWindow.xMin+164,	invWindow.yMin+44+32+32+32+32,		64,64),			unit.armorBoots.icon);
			GUI.Label(new Rect(invWindow.xMin+206,	invWindow.yMin+54+32+32+32+32,		240,20),		unit.armorBoots.name, guiMgr.textStyle);
		}
		// Popup
		if (inventorySlot>0) {
			// The popup reuses InventorySlotPrefs, anchored to this equipment window and editing
			// the first-person unit. Only inventorySlot 1 fills its list.
			InventorySlotPrefs(invWindow, unit);
		}
		
	}

	
}
