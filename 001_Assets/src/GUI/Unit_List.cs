/*
 * Shows a draggable window that lists the player's living units as rows, with one column per
 * profession showing the unit's level in it. Column labels are drawn rotated 45 degrees with
 * Rotate and EndRotate. Clicking the name label or a profession label sets sortType and
 * professionSort, which SortUnits applies to a copy of the unit list each frame. Clicking a level
 * cell changes that unit's profession, and Jump moves the camera controller to the unit, selects
 * it and closes the window. Update and the close button hide the window through
 * guiMgr.showUnitList.
 */
using UnityEngine;
using System.Collections.Generic;
using Timber_and_Stone;
using Timber_and_Stone.Profession.Human;
using Timber_and_Stone.GUI;


internal class UnitList : MonoBehaviour {
	public enum SortType {
		NONE,
		NAME,
		PROFESSION,
	}

	#region Variable Declarations

	public Rect windowRect;
	public Rect windowViewRect;
	/// <summary>
	/// Full layout width; when the screen is narrower, the content is placed in a horizontal scroll
	/// view instead of being squeezed.
	/// </summary>
	float intendedWindowWidth = 1095;
	GUIManager guiMgr;
	UnitManager unitMgr;
	ControlPlayer controller;

	/// <summary>
	/// Pivot of the rotation currently applied, or null when none is pending.
	/// </summary>
	Vector2? lastPivot;
	Vector2 scrollPosition;
	Vector2 horizontalScrollPosition;

	/// <summary>
	/// Sets the column order for both the rotated labels and each row's cells; both loops enumerate
	/// this same dictionary, so labels and cells line up.
	/// </summary>
	Dictionary<System.Type, string> professionList = new Dictionary<System.Type, string>();
	
	public System.Type professionSort;
	public SortType sortType = SortType.NONE;
	/// <summary>
	/// Kept when switching to another sort column, so a reversed order carries over.
	/// </summary>
	bool reverseSort = false;
	#endregion

	public void Start() {
		this.guiMgr = AManager<GUIManager>.getInstance();
		this.unitMgr = AManager<UnitManager>.getInstance();
		controller = guiMgr.controllerObj.GetComponent<ControlPlayer>();

		windowRect = new Rect(0, 0, intendedWindowWidth, 430);
		windowViewRect = new Rect(0, 0, intendedWindowWidth, 385);

		this.professionList.Add(typeof(Adventurer), "Adventurer");
		this.professionList.Add(typeof(Archer), "Archer");
		this.professionList.Add(typeof(Blacksmith), "Blacksmith");
		this.professionList.Add(typeof(Builder), "Builder");
		this.professionList.Add(typeof(Carpenter), "Carpenter");
		this.professionList.Add(typeof(Engineer), "Engineer");
		this.professionList.Add(typeof(Farmer), "Farmer");
		this.professionList.Add(typeof(Fisherman), "Fisherman");
		this.professionList.Add(typeof(Forager), "Forager");
		this.professionList.Add(typeof(Herder), "Herder");
		this.professionList.Add(typeof(Infantry), "Infantry");
		this.professionList.Add(typeof(Miner), "Miner");
		this.professionList.Add(typeof(StoneMason), "Stone Mason");
		this.professionList.Add(typeof(Tailor), "Tailor");
		this.professionList.Add(typeof(Trader), "Trader");
		this.professionList.Add(typeof(WoodChopper), "Wood Chopper");

		scrollPosition = Vector2.zero;
		horizontalScrollPosition = Vector2.zero;
	}

	public void Update () {
		//Close the unit list window if the 'Cancel' key is pressed; ex: 'Escape' key.
		if (guiMgr.showUnitList && AManager<Options>.getInstance().GetCancelKey()) {
			guiMgr.showUnitList = false;
		}

		//Close the unit list window if the 'Menu' key is pressed.
		if (guiMgr.showUnitList && AManager<Options>.getInstance().GetMenuKey()) {
			guiMgr.showUnitList = false;
		}
	}

	public void OnGUI(){
		if (!guiMgr.inGame) {
			return;
		}

		// Don't draw if the window isn't supposed to be shown
		if (!guiMgr.showUnitList) {
			return;
		}

		// The window is never wider than the screen minus 4 pixels, and after dragging it is
		// clamped to stay on screen with its top at least 40 pixels down.
		windowRect.width = Mathf.Min(intendedWindowWidth, Screen.width - 4);
		windowRect = GUI.Window (10, windowRect, RenderWindow, string.Empty, guiMgr.hiddenButtonStyle);
		// Window 10 is focused every frame so it stays in front of other windows.
		GUI.FocusWindow (10);

		windowRect.x = Mathf.Clamp(windowRect.x,2,Screen.width - windowRect.width - 2);
		windowRect.y = Mathf.Clamp(windowRect.y,40,Screen.height - windowRect.height - 2);
	}

	/// <summary>
	/// Rotate and EndRotate must be paired: EndRotate undoes the -45 degree turn around the same
	/// pivot, and a second Rotate before EndRotate would lose the first pivot.
	/// </summary>
	void Rotate(Vector2 pivot) {
		lastPivot = pivot;
		GUIUtility.RotateAroundPivot(-45, pivot);
	}
	
	void EndRotate() {
		if(lastPivot == null)
			return;
		GUIUtility.RotateAroundPivot(45, lastPivot.Value);
		lastPivot = null;
	}

	public void RenderWindow(int windowID) {
		float bottomBorderSize = 25f;
		float rightScrollBarBorderSize = 9f;
		Rect currentRect;

		Rect dragRect = new Rect(0, 0, windowRect.width, windowRect.height);
		if (dragRect.Contains(Event.current.mousePosition))
			guiMgr.mouseInGUI = true;

		guiMgr.DrawWindow(dragRect, "Unit List", false);

		if(GUI.Button(new Rect(dragRect.xMax - 24, dragRect.yMin + 4, 20, 20), "", guiMgr.closeWindowButtonStyle)){
			guiMgr.showUnitList = false;
			return;
		}

		GUI.DragWindow (new Rect (0, 0, windowRect.width, 24));

		// This scroll view is opened and closed under the same width test, so the two
		// EndScrollView calls at the end stay balanced.
		if (windowRect.width < intendedWindowWidth) {
			Rect scrollRect = new Rect(windowRect.x, windowRect.y - 25, windowRect.width - rightScrollBarBorderSize, windowRect.height - bottomBorderSize);
			horizontalScrollPosition = GUI.BeginScrollView(scrollRect, horizontalScrollPosition, windowViewRect, true, false);
		}

		float x = 245;
		float y = 55;

		// At full width there is no horizontal scroll view, and the headers move down 22 pixels;
		// the stat list below gets the same shift.
		if (windowRect.width >= intendedWindowWidth) {
			y += 22;
		}

		int numUnits = 0;

		foreach (APlayableEntity player in unitMgr.playerUnits) {
			if (player.isAlive()) {
				numUnits += 1;
			}
		}

		currentRect = new Rect(-80, 40, 200, 20);
		AManager<GUIManager>.getInstance().DrawTextRightWhite(currentRect, "Unit count:");

		currentRect = new Rect(130, 40, 100, 20);
		AManager<GUIManager>.getInstance().DrawTextLeftWhite(currentRect, numUnits.ToString());

        //Header Unit Name Rotated 45 from horizontal.
        currentRect = new Rect(0 + x - 45, 0 + y, 165, 20);
		Rotate(new Vector2(currentRect.xMin + (currentRect.width/2), currentRect.yMin + (currentRect.height/2)));

		Rect lineRect = new Rect(currentRect.x, currentRect.y + 27, 165, 2);
		guiMgr.DrawLineBlack(lineRect);

		EndRotate();

		//Header unit name not rotated, and clicking it sorts by name
		var sortHeaderRect = new Rect(7 + 0, 0 + y + 50, 225, 25);
		
		// Clicking the current sort column flips the direction; clicking a new one switches to it
		// and leaves reverseSort as it was.
		if (GUI.Button (sortHeaderRect, string.Empty, guiMgr.hiddenButtonStyle)) {
			if (sortType == SortType.NAME) {
				reverseSort = !reverseSort;
			} else {
				sortType = SortType.NAME;
				professionSort = null;
			}
			
		}
		guiMgr.DrawTextCenteredWhite(sortHeaderRect, "Unit Name");

		Rect lineRect2;
		foreach (var pair in this.professionList) {
			Rect profRect = new Rect(0 + x, 0 + y, 165, 25);
			Rotate(new Vector2(profRect.xMin + (profRect.width/2), profRect.yMin + (profRect.height/2)));
			guiMgr.DrawTextLeftWhite(profRect, pair.Value);

			if (GUI.Button (profRect, string.Empty, guiMgr.hiddenButtonStyle)) {
				if (sortType == SortType.PROFESSION && professionSort == pair.Key){
					reverseSort = !reverseSort;
				} else {
					sortType = SortType.PROFESSION;
					professionSort = pair.Key;
				}
			}
			
			lineRect2 = new Rect(profRect.x, profRect.y + 27, 165, 2);
			guiMgr.DrawLineBlack(lineRect2);
			
			EndRotate();

			x = x + 45;
		}

		//Separate Stat list and Unit Name/Professions visually
		guiMgr.DrawLineBlack(new Rect(rightScrollBarBorderSize, y + 80, windowViewRect.width - bottomBorderSize - rightScrollBarBorderSize, 2));

		//Stat list
		x = 2;
		y = 143;

		if (windowRect.width >= intendedWindowWidth) {
			y += 22;
		}

		//Scroll Box
		Rect scrollBoxRect = new Rect(x, y - 6, windowViewRect.width - x - 5, windowViewRect.height - y + 6);

		if (windowRect.width >= intendedWindowWidth) {
			scrollBoxRect.height += 37;
		}

		// Content height reserves 32 pixels per unit, dead ones included, although dead rows are
		// skipped below.
		Rect scrollRect2 = new Rect(x, y, windowViewRect.width - x - bottomBorderSize , unitMgr.playerUnits.Count * 32);
		// Feed the scrollviewer, our current position in that scrollviewer, and the view.
		scrollPosition = GUI.BeginScrollView(scrollBoxRect, scrollPosition, scrollRect2);

		y += 5;

		//Unit row
		APlayableEntity[] sortedUnits = new APlayableEntity[unitMgr.playerUnits.Count];
		unitMgr.playerUnits.CopyTo(sortedUnits);
		sortedUnits = SortUnits(sortedUnits);

		for (int unitWindowUnit = 0; unitWindowUnit < sortedUnits.Length; unitWindowUnit++) {
			APlayableEntity unit = sortedUnits[unitWindowUnit];
			if(!unit.isAlive())
				continue;

			x = 2;
			// Text name row. Middle cursor highlighting (Listbox)
			currentRect = new Rect(0 + x, 0 + y, 225, 25);
			guiMgr.DrawTextRightWhite(currentRect, unit.unitName);

			// Draws Black line at the bottom of row.
			guiMgr.DrawLineBlack(new Rect(x + 5, y + 25, scrollRect2.width - 5, 2));

			x += 236;
			// Unit profession stat column... to the right of "Unit Name"
			guiMgr.DrawLineBlack(new Rect(x, y - 8, 2, 34));
			
			foreach (var pair in this.professionList) {
				var professionRect = new Rect(x, y, 45, 32);
				var statRect = professionRect;
				statRect.y -= 5;

				var profession = unit.getProfession(pair.Key);
				// The cell of the unit's current profession is drawn with the hidden style,
				// setting it apart from the boxed cells.
				if (unit.getProfession() == profession) {
					GUI.Box(statRect, string.Empty, guiMgr.hiddenButtonStyle);
				} else {
					GUI.Box(statRect, string.Empty);
				}

				// Clicking any cell makes that profession the unit's current one.
				if (GUI.Button (statRect, string.Empty, guiMgr.hiddenButtonStyle)) {
					unit.SetProfession(pair.Key);
				}
				// A unit with no entry for a profession shows level 0.
				if (profession == null) {
					guiMgr.DrawTextCenteredWhite(professionRect, "0");
				} else {
					guiMgr.DrawTextCenteredWhite(professionRect, profession.getLevel().ToString());
				}

				x += 45;
				guiMgr.DrawLineBlack(new Rect(x - 2, y - 8, 2, 34));
			}

			x += 10;
			// Jump to unit button
			Rect jumpToRect1 = new Rect(x, y, 75, 25);
			Rect jumpToRect2 = new Rect(x, y - 5, 75, 25);
			guiMgr.DrawTextLeftWhite(jumpToRect1, "Jump");
			// The button sits 5 pixels above the label, like the level cells above it in the row.
			if (GUI.Button(jumpToRect2, "", guiMgr.hiddenButtonStyle)) {
				controller.gameObject.GetComponent<ControlPlayer>().MoveToPosition(unit.transform.position);
				controller.gameObject.GetComponent<ControlPlayer>().SelectObject(unit.transform, false);
				guiMgr.showUnitList = false;
			}

			//Next Unit row
			y = y + 32;
		}

		GUI.EndScrollView();

		if (windowRect.width < intendedWindowWidth) {
			GUI.EndScrollView();
		}
	}


	APlayableEntity[] SortUnits(APlayableEntity[] sortedUnits) {
		// NONE leaves the copied order as it is. NAME sorts by unitName ascending and reverses the
		// result when reverseSort is set.
		switch (sortType) {
		case SortType.NONE:
			break;
		case SortType.NAME:
			System.Array.Sort(sortedUnits, delegate(APlayableEntity U1, APlayableEntity U2) {
				return U1.unitName.CompareTo(U2.unitName);
			});
			
			if (reverseSort == true) {
				System.Array.Reverse(sortedUnits);
			}
			break;
		case SortType.PROFESSION:
			// Ascending order puts units without the profession first, then sorts by level; on
			// equal levels, a unit currently working that profession comes after one that is not.
			System.Array.Sort(sortedUnits, delegate(APlayableEntity U1, APlayableEntity U2) {
				var p1 = U1.getProfession(professionSort);
				var p2 = U2.getProfession(professionSort);

				if (p1 == null && p2 == null) {
					return 0;
				}
				if (p1 == null) {
					return -1;
				}
				if (p2 == null) {
					return 1;
				}
				var result = p1.getLevel().CompareTo(p2.getLevel());
				if (result == 0) {
					var cur1 = U1.getProfession();
					var cur2 = U2.getProfession();
					if (cur1 == p1 && cur2 == p2) {
						return 0;
					}
					if (cur1 == p1) {
						return 1;
					}
					if (cur2 == p2) {
						return -1;
					}
				}
				return result;
			});
			// The result is reversed unless reverseSort is set, so by default the highest level
			// shows first. For example, A at level 3, B at level 3 and working it, and C without
			// it sort to C, A, B and display as B, A, C.
			if (reverseSort == false) {
				System.Array.Reverse(sortedUnits);
			}
			break;
		}
		return sortedUnits;
	}
}
