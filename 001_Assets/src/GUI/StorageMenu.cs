/*
 * Draws the storage window, listing ten resource categories in a fixed order with stored amount
 * over capacity from the resource manager. Rows are coloured by how full they are, and the window
 * closes through MainMenus.storageOpen.
 */
using UnityEngine;
using System.Collections.Generic;
using Timber_and_Stone;
using Timber_and_Stone.Utility;


public class StorageMenu : MonoBehaviour{

	#region Declarations
	GUIManager guiMgr;
	#endregion

	public StorageMenu() { }

	public void Start(){
		guiMgr = AManager<GUIManager>.getInstance ();
	}

	public void DrawStorageMenu(int menuPos, int menuSize){
		Rect storageMenuRect = new Rect(menuPos, 6, menuSize, 278);
		guiMgr.DrawWindow(storageMenuRect, "", false);

		// Category ids in display order; the switch below maps each one to its label.
		List<int> storageDataTypes = new List<int>(){
			8,
			7,
			6,
			1,
			5,
			9,
			2,
			4,
			3,
			10
		};

		Color headerColor = Color.white;

		//Storage type list
		for (int i = 0; i < storageDataTypes.Count; i++){

			// Rows start 32 pixels below the top and are 24 pixels apart, so the tenth row ends at
			// 272, inside the 278-high window.
			float current = AManager<ResourceManager>.getInstance().currentStored[storageDataTypes[i]];
			float currentCap = AManager<ResourceManager>.getInstance().GetStorageCap(storageDataTypes[i]);

			Color currentColor = Color.white;
			// Above 95% of capacity a row turns red, and above 75% yellow; with a cap of 100, a
			// stock of 80 is yellow and 96 is red. The header keeps the worst colour seen, and red
			// is never downgraded.
			if(current > currentCap*0.95){
				currentColor = Color.red;
				headerColor = Color.red;
			}
			else if(current > currentCap*0.75){
				currentColor = Color.yellow;
				if(headerColor != Color.red){
					headerColor = Color.yellow;
				}
			}

			string name = string.Empty;

			switch(storageDataTypes[i]){
			case 1:
				name = "Food";
				break;
			case 2:
				name = "Wood";
				break;
			case 3:
				name = "Masonry";
				break;
			case 4:
				name = "Metals";
				break;
			case 5:
				name = "Wheat";
				break;
			case 6:
				name = "Tools";
				break;
			case 7:
				name = "Weapons";
				break;
			case 8:
				name = "Armor";
				break;
			case 9:
				name = "Treasure.";
				break;
			case 10:
				name = "Misc.";
				break;
			}

			//Name of resource
			guiMgr.DrawTextLeftWhite(new Rect(storageMenuRect.xMin+8,storageMenuRect.yMin+32+(i*24),200,24), name, currentColor);

			//Storage Amount/Max
			guiMgr.DrawTextRightWhite(new Rect(storageMenuRect.xMin+8,storageMenuRect.yMin+32+(i*24),storageMenuRect.width-16,24), Timber_and_Stone.Utility.Utility.FormatNumberPostfix((int)current) + "/" + Timber_and_Stone.Utility.Utility.FormatNumberPostfix((int)currentCap), currentColor);

			GUI.color = Color.white;
		}



		//Close Button
		if (GUI.Button(new Rect(menuPos, 6, menuSize, 28), "", guiMgr.menuButtonStyle2)) {
			this.GetComponent<MainMenus>().storageOpen = false;
			// Returning here skips drawing the title for the frame in which the menu closes.
			return;
		}

		guiMgr.DrawTextCenteredColor(new Rect(menuPos,9,menuSize,28), "Storage", headerColor);

	}


	public void CheckCancelHotkey() {

		//If the key bind for Cancel is held down, then close the menu screens.
		if (AManager<Options>.getInstance().GetCancelKey()) {
			this.GetComponent<MainMenus>().storageOpen = false;
			// Clears input for the rest of the frame so the same cancel press is not acted on
			// again elsewhere.
			Input.ResetInputAxes();
		}
	}

}
