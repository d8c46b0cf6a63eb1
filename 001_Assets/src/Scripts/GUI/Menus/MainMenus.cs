/*
 * Draws the in-game top bar of five buttons (Units, Storage, Queue, Resources, Design), centred on
 * screen on each OnGUI pass during play while no escape menu is open. When a menu's open flag is
 * set, its slot draws that menu component and checks its cancel hotkey in place of the closed
 * button. The GUIManager fetched in Start supplies sizes and styles, and CloseAll clears every
 * flag.
 */
using UnityEngine;

public class MainMenus : MonoBehaviour {
	public bool designOpen;
	public bool resourcesOpen;
	public bool objectsOpen;
	public bool queueOpen;
	public bool storageOpen;

	private GUIManager guiMgr;

	void Start() {
		guiMgr = AManager<GUIManager>.getInstance();
	}

	void OnGUI() {
		if (!guiMgr.inGame || guiMgr.gameOver || guiMgr.escapeMenu > -1) {
			return;
		}
		GUI.skin = guiMgr.skin;
		guiMgr.GameSpeedGUI();
		// Recomputed every frame from the design menu's page, so it is true only while Design is
		// open on its objects page.
		objectsOpen = designOpen && GetComponent<DesignMenu>().designMenu == eDesignMenu.OBJECTS;
		// Centres the bar: e.g. screen width 1000, button width 100 and topTotal 5 give x = 500 -
		// 250 = 250.
		int x = Screen.width / 2 - guiMgr.topButtonWidth * guiMgr.topTotal / 2;
		int step = guiMgr.topButtonWidth + guiMgr.topXSpacing;
		// Units uses the second style while the unit list is shown, and each press toggles the
		// list.
		if (DrawClosed(x, "Units", !guiMgr.showUnitList)) {
			guiMgr.showUnitList = !guiMgr.showUnitList;
		}
		if (storageOpen) {
			GetComponent<StorageMenu>().DrawStorageMenu(x + step, guiMgr.topButtonWidth);
			GetComponent<StorageMenu>().CheckCancelHotkey();
		} else if (DrawClosed(x + step, "Storage", true)) {
			storageOpen = true;
		}
		if (queueOpen) {
			GetComponent<CraftingQueueWindow>().DrawQueueMenu(x + step * 2, guiMgr.topButtonWidth);
			GetComponent<CraftingQueueWindow>().CheckCancelHotkey();
		} else if (DrawClosed(x + step * 2, "Queue", true)) {
			queueOpen = true;
		}
		if (resourcesOpen) {
			GetComponent<ResourcesMenu>().DrawResourcesMenu(x + step * 3, guiMgr.topButtonWidth);
			GetComponent<ResourcesMenu>().CheckCancelHotkey();
		} else if (DrawClosed(x + step * 3, "Resources", true)) {
			resourcesOpen = true;
		}
		if (designOpen) {
			GetComponent<DesignMenu>().DrawDesignMenu(x + step * 4, guiMgr.topButtonWidth);
			GetComponent<DesignMenu>().CheckCancelHotkey();
		} else if (DrawClosed(x + step * 4, "Design", true)) {
			designOpen = true;
		}
	}

	private bool DrawClosed(int x, string text, bool active) {
		// The button has an empty label, and the text is drawn over it 3 pixels lower.
		bool pressed = GUI.Button(new Rect(x, guiMgr.topStartY, guiMgr.topButtonWidth, guiMgr.topButtonHeight), string.Empty, active ? guiMgr.menuButtonStyle : guiMgr.menuButtonStyle2);
		guiMgr.DrawTextCenteredWhite(new Rect(x, guiMgr.topStartY + 3, guiMgr.topButtonWidth, guiMgr.topButtonHeight), text);
		return pressed;
	}

	public void CloseAll() {
		if (designOpen) {
			// Cancels any design in progress before the flag is cleared.
			AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().CancelDesigning(true);
		}
		designOpen = false;
		resourcesOpen = false;
		objectsOpen = false;
		queueOpen = false;
		storageOpen = false;
		guiMgr.showUnitList = false;
	}
}
