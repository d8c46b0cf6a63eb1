/*
 * Draws the crafting queue as a scrollable IMGUI window. Consecutive queue entries that share a
 * resource index collapse into one row, labelled with the summed crafted amount and given a
 * progress bar when a unit is working on the row's first entry. Clicking a row stores the queue
 * index of that run's first entry in queuePosIndex. RenderControls then shows a popup that moves,
 * selects or removes the whole run, or only its first entry while Left Shift is held. Start must
 * run before DrawQueueMenu so that guiMgr is set.
 */
using UnityEngine;
using Timber_and_Stone.Tasks;
using Timber_and_Stone.Utility;

public class CraftingQueueWindow : MonoBehaviour {

    //scroll position of queue menu
    public Vector2 scrollPosition;
    /// <summary>
    /// Row count from the previous draw, used to size the window and scroll content before this
    /// frame's rows are counted.
    /// </summary>
    int totalQueue;
    /// <summary>
    /// Position of the highlighted row among the collapsed rows, not a queue index; RenderControls
    /// uses it to place the popup.
    /// </summary>
    int quePosY;

    //gui manager
    GUIManager guiMgr;

    /// <summary>
    /// Index into craftingQue of the selected entry, or -1 when nothing is selected.
    /// </summary>
    public int queuePosIndex;

	// Use this for initialization
	public void Start () {
        guiMgr = AManager<GUIManager>.getInstance();

        queuePosIndex = -1;
	}

    public void DrawQueueMenu(int menuPos, int menuSize) {
        // The height is capped by whole 24px rows fitting in 45% of the screen, else it fits the
        // content. Example: at height 1080, 1080/24=45, times 0.45 gives 20.25, floored to 20
        // rows, so the cap is 488; with totalQueue 3 the content needs max(58, 106)=106, so the
        // window is 106 high. An empty queue gives 58.
        float menuHeight = Mathf.Min(Mathf.Floor(Screen.height / 24 * 0.45f) * 24f + 8f, Mathf.Max(58, 34 + totalQueue * 24));
        Rect windowPos = new Rect(menuPos, 6, menuSize, menuHeight);
        Rect menuPos2 = new Rect(windowPos.xMin + 6f, windowPos.yMin + 28, 220f, menuHeight - 32f);
        Rect menuSize2 = new Rect(0, 0, 198f, totalQueue * 24);

        //stop mouse from interacting with world when in menu
        if(windowPos.Contains(Event.current.mousePosition)) {
            guiMgr.mouseInGUI = true;
        }

        guiMgr.DrawWindow(windowPos, "", false);

        float barSize = windowPos.width - 16f;
        // When the content is taller than the visible area a vertical scrollbar appears, so rows
        // are narrowed to leave room for it.
        if(menuSize2.height > menuHeight - 32f) {
            barSize -= 22f;
        }

        scrollPosition = GUI.BeginScrollView(menuPos2, scrollPosition, menuSize2);

        int queueCount = 0;
        quePosY = 0;

        // Each pass draws one collapsed row: the inner loop advances i to the last entry of the
        // run, and this loop's i++ then lands on the next run's first entry.
        for(int i = 0; i < AManager<CraftingManager>.getInstance().craftingQue.Count; i++) {
            bool selectedQueue = false;
            WorkCraftResource wcr = AManager<CraftingManager>.getInstance().craftingQue[i];

            // The button is drawn before the inner loop moves i, so a click selects the run's
            // first entry; clicking the selected row again clears the selection.
            if(GUI.Button(new Rect(0, 3 + queueCount * 24, barSize + 2f, 24), "", guiMgr.blankButtonStyle)) {

                if(queuePosIndex == i) {
                    queuePosIndex = -1;
                }
                else {
                    queuePosIndex = i;
                }
            }

            int craftCount = 0;

            for(; i < AManager<CraftingManager>.getInstance().craftingQue.Count; i++) {

                // The highlight applies if the selection falls anywhere inside this run.
                if(i == queuePosIndex) {
                    GUI.Box(new Rect(0, 3 + queueCount * 24, barSize + 2f, 24), "", guiMgr.selectedBoxStyle);
                    quePosY = queueCount;
                    selectedQueue = true;
                }

                // Example: three adjacent entries for the same resource, each with amountCrafted
                // 2, give craftCount 6 and the label "name x6".
                craftCount += AManager<CraftingManager>.getInstance().craftingQue[i].recipe.amountCrafted;
                if(i + 1 < AManager<CraftingManager>.getInstance().craftingQue.Count) {
                    // Entries are compared with the run's first entry (wcr), so the loop stops on
                    // the last entry before the resource changes.
                    if(wcr.resource.index != AManager<CraftingManager>.getInstance().craftingQue[i + 1].resource.index) {
                        break;
                    }
                }
            }

            if(wcr.unit != null) {
                // A null workPercent is drawn as 0; a working row also gets white text, like a
                // selected one.
                guiMgr.DrawProgressBar(new Rect(0, 4 + queueCount * 24, barSize, 22), wcr.unit.workPercent ?? 0.0f, true);
                selectedQueue = true;
            }

            string name = wcr.resource.name;

            if(craftCount > 1) {
                name += " x" + craftCount;
            }

            if(selectedQueue) {
                guiMgr.DrawTextLeftWhite(new Rect(4, 4 + queueCount * 24, barSize, 24), name);
            }
            else {
                guiMgr.DrawTextLeftBlack(new Rect(4, 4 + queueCount * 24, barSize, 24), name);
            }

            GUI.color = Color.white;

            queueCount++;
        }

        // Saved for the next frame's window and content sizing.
        totalQueue = queueCount;

        GUI.EndScrollView();

        if(AManager<CraftingManager>.getInstance().craftingQue.Count == 0) {
            guiMgr.DrawTextCenteredBlack(new Rect(windowPos.x + 4, windowPos.y + 32, windowPos.width - 8, 24), "Empty");
        }

        // The title bar doubles as a close button, which also clears the selection.
        if(GUI.Button(new Rect(menuPos, 6, menuSize, 28), "", guiMgr.menuButtonStyle2)) {
            gameObject.GetComponent<MainMenus>().queueOpen = false;
            queuePosIndex = -1;
        } else {
                        guiMgr.DrawTextCenteredWhite(new Rect(menuPos, 9, menuSize, 28), "Queue");
        }

        //show menu controls
        if(queuePosIndex != -1) {
            // Drawn after the list so the popup sits on top of it.
            RenderControls(windowPos);
        }
    }

    //render queue menu controls
    void RenderControls(Rect window) {
        // The popup normally sits to the right of the window; while the resources menu is open it
        // is placed to the left instead.
        float menuDiff = window.width - 4;
        if(gameObject.GetComponent<MainMenus>().resourcesOpen) {
            menuDiff = -134f;
        }

        CraftingManager craftingMgr = AManager<CraftingManager>.getInstance();

        // The vertical position follows the highlighted row's index, offset by the current scroll.
        Rect queueCommands = new Rect(window.x + menuDiff, window.yMin + 28f + quePosY * 20 - scrollPosition.y, 140f, 148f);

        //prevent rendering when queue is out of view
        if(queueCommands.yMin >= window.yMin + 28f && queueCommands.yMin <= window.yMax - 4) {

            //box for queue commands
            guiMgr.DrawWindow(queueCommands, "", false, true);

            if(queueCommands.Contains(Event.current.mousePosition)) {
                guiMgr.mouseInGUI = true;
            }

            //MOVE UP
            if(guiMgr.DrawButton(new Rect(queueCommands.xMin + 2, queueCommands.yMin + 2, queueCommands.width - 4, 26), "Move Up")) {

                // Example with resources [A,A,B,B,B,C] and index 3 selected: walking back stops at
                // 2, the run is 3 long, and the target walks back from 1 to 0, so Shift(2,0,3) is
                // called and selection becomes 0.
                int craftStartIndex = queuePosIndex;
                int moveToIndex = 0;
                int moveAmount = 1;

                int resourceIndex = craftingMgr.craftingQue[craftStartIndex].resource.index;

                //move back until we have found first
                while(craftStartIndex != 0) {
                    // The index is stepped back before each check and restored once a different
                    // resource is found, leaving it on the run's first entry.
                    if(craftingMgr.craftingQue[--craftStartIndex].resource.index != resourceIndex) {
                        craftStartIndex++;
                        break;
                    }
                }

                //unless holding shift, move whole group
                if(!Input.GetKey(KeyCode.LeftShift)) {
                    int resourceSecondIndex = craftingMgr.craftingQue[craftStartIndex].resource.index;
                    int selectEnd = craftStartIndex;

                    while(++selectEnd < craftingMgr.craftingQue.Count) {
                        if(craftingMgr.craftingQue[selectEnd].resource.index != resourceSecondIndex) {
                            break;
                        }
                    }

                    moveAmount = selectEnd - craftStartIndex;
                }

                //get where to shift to
                if(craftStartIndex > 0) {
                    moveToIndex = craftStartIndex - 1;
                    int resourceFirstIndex = craftingMgr.craftingQue[moveToIndex].resource.index;

                    while(moveToIndex != 0) {
                        if(craftingMgr.craftingQue[--moveToIndex].resource.index != resourceFirstIndex) {
                            moveToIndex++;
                            break;
                        }
                    }
                }

                craftingMgr.craftingQue.Shift(craftStartIndex, moveToIndex, moveAmount);
                queuePosIndex = moveToIndex;
            }

            //MOVE DOWN
            if(guiMgr.DrawButton(new Rect(queueCommands.xMin + 2, queueCommands.yMin + 2 + 28, queueCommands.width - 4, 26), "Move Down")) {

                int craftStartIndex = queuePosIndex;
                int moveToIndex;
                int moveAmount = 1;

                int resourceIndex = craftingMgr.craftingQue[craftStartIndex].resource.index;

                //move back until we have found first
                while(craftStartIndex != 0) {
                    if(craftingMgr.craftingQue[--craftStartIndex].resource.index != resourceIndex) {
                        craftStartIndex++;
                        break;
                    }
                }

                //get how far to move
                int resourceSecondIndex = craftingMgr.craftingQue[craftStartIndex].resource.index;
                int selectEnd = craftStartIndex;

                while(++selectEnd < craftingMgr.craftingQue.Count) {
                    if(craftingMgr.craftingQue[selectEnd].resource.index != resourceSecondIndex) {
                        break;
                    }
                }

                moveAmount = selectEnd - craftStartIndex;
                moveToIndex = craftStartIndex + moveAmount;

                // If the run is last in the queue, the target clamps onto its own last entry; the
                // walk then ends at Count, and subtracting the run length brings the target back
                // to its start, so nothing moves. Example [A,B,B] with 1 selected: target 3 is
                // clamped to 2, the walk gives 3, and 3-2=1.
                if(moveToIndex >= craftingMgr.craftingQue.Count) {
                    moveToIndex = craftingMgr.craftingQue.Count - 1;
                }

                int resourceFirstIndex = craftingMgr.craftingQue[moveToIndex].resource.index;

                // The target skips over the whole following run. Example [A,A,B,B,C], selected 0:
                // the run length is 2 and the walk stops at 4 (C). 4-2 gives target 2, placing the
                // A run after the B run.
                while(++moveToIndex < craftingMgr.craftingQue.Count) {
                    if(craftingMgr.craftingQue[moveToIndex].resource.index != resourceFirstIndex) {
                        break;
                    }
                }

                // Shift is applied only after the target is found, so a single entry still jumps
                // past the whole next run (4-1=3 in the example above).
                if(Input.GetKey(KeyCode.LeftShift)) {
                    moveAmount = 1;
                }

                moveToIndex -= moveAmount;

                craftingMgr.craftingQue.Shift(craftStartIndex, moveToIndex, moveAmount);
                queuePosIndex = moveToIndex;
            }

            //MOVE TO TOP
            if(guiMgr.DrawButton(new Rect(queueCommands.xMin + 2, queueCommands.yMin + 2 + 28 + 28, queueCommands.width - 4, 26), "Move To Top")) {

                int craftStartIndex = queuePosIndex;
                int moveAmount = 1;

                int resourceIndex = craftingMgr.craftingQue[craftStartIndex].resource.index;

                //move back until we have found first
                while(craftStartIndex != 0) {
                    if(craftingMgr.craftingQue[--craftStartIndex].resource.index != resourceIndex) {
                        craftStartIndex++;
                        break;
                    }
                }

                //unless holding shift, move whole group
                if(!Input.GetKey(KeyCode.LeftShift)) {
                    int resourceSecondIndex = craftingMgr.craftingQue[craftStartIndex].resource.index;
                    int selectEnd = craftStartIndex;

                    while(++selectEnd < craftingMgr.craftingQue.Count) {
                        if(craftingMgr.craftingQue[selectEnd].resource.index != resourceSecondIndex) {
                            break;
                        }
                    }

                    moveAmount = selectEnd - craftStartIndex;
                }

                // The run, or only its first entry with Shift held, goes to the front of the
                // queue.
                craftingMgr.craftingQue.Shift(craftStartIndex, 0, moveAmount);
                queuePosIndex = 0;
            }

            //SELECT
            if(guiMgr.DrawButton(new Rect(queueCommands.xMin + 2, queueCommands.yMin + 2 + 28 + 28 + 28, queueCommands.width - 4, 26), "Select")) {
                // Opens the resources menu on the selected entry's resource.
                gameObject.GetComponent<MainMenus>().resourcesOpen = true;
                gameObject.GetComponent<ResourcesMenu>().selectedResource = craftingMgr.craftingQue[queuePosIndex].resource;
            }

            //REMOVE
            if(guiMgr.DrawButton(new Rect(queueCommands.xMin + 2, queueCommands.yMin + 2 + 28 + 28 + 28 + 28, queueCommands.width - 4, 26), "Remove")) {

                int craftStartIndex = queuePosIndex;
                int removeCount = 1;

                int resourceFirstIndex = craftingMgr.craftingQue[craftStartIndex].resource.index;

                //move back until we have found first
                while(craftStartIndex != 0) {
                    if(craftingMgr.craftingQue[--craftStartIndex].resource.index != resourceFirstIndex) {
                        craftStartIndex++;
                        break;
                    }
                }
                
                //unless holding shift, remove whole group
                if(!Input.GetKey(KeyCode.LeftShift)) {
                    int resourceSecondIndex = craftingMgr.craftingQue[craftStartIndex].resource.index;
                    int selectEnd = craftStartIndex;

                    while(++selectEnd < craftingMgr.craftingQue.Count) {
                        if(craftingMgr.craftingQue[selectEnd].resource.index != resourceSecondIndex) {
                            break;
                        }
                    }

                    removeCount = selectEnd - craftStartIndex;
                }

                // Removes the whole run, or only its first entry when Shift is held.
                craftingMgr.craftingQue.RemoveRange(craftStartIndex, removeCount);

                // The selection is cleared only when it now points past the end; otherwise it
                // stays on whatever entry moved into that index.
                if(queuePosIndex >= craftingMgr.craftingQue.Count) {
                    queuePosIndex = -1;
                }
            }
        }
    }

    //handle queue cancel hotkey
    public void CheckCancelHotkey() {
        // A first press clears the selection; a press with nothing selected closes the queue menu.
        if(AManager<Options>.getInstance().GetCancelKey()) {
            //close menu if no queue seleted
            if(queuePosIndex == -1) {
                gameObject.GetComponent<MainMenus>().queueOpen = false;
            }
            else {
                queuePosIndex = -1;
            }

            //prevent escape propogating
            Input.ResetInputAxes();
        }
    }
}
