/*
 * Draws the in-game Resources window with Unity's immediate-mode GUI: a scrollable list of six
 * collapsible item categories, and beside it a detail panel for the selected resource.
 * DrawResourcesMenu runs on every GUI pass. It lays out the rows, saves the row count in
 * innerWindowHeight to size the next pass, and calls DrawResource while selectedResource is set.
 * The detail panel reads and edits game state held by singletons: per-resource counts, the
 * watched, buy and sell lists, the crafting queue and the maintain-in-storage targets. Typed queue
 * amounts pass through deferAdjustmentCurrentQueue, which waits one second of unchanged input
 * before editing the queue. CheckCancelHotkey closes the detail panel first, then the whole menu.
 */
using System.Linq;
using Timber_and_Stone;
using Timber_and_Stone.Tasks;
using Timber_and_Stone.Utility;
using UnityEngine;

/// <summary>
/// Needs a MainMenus component on the same GameObject, because the close button, the cancel hotkey
/// and the detail panel all reach it through GetComponent.
/// </summary>
public class ResourcesMenu : MonoBehaviour
{
    /// <summary>
    /// Cached in Start, so Start must have run before the first DrawResourcesMenu or DrawResource
    /// call, or every style and draw helper lookup hits a null reference.
    /// </summary>
    private GUIManager guiMgr;

    public Vector2 scrollPosition;
    /// <summary>
    /// Null means no detail panel is open. Each list row compares it with == against
    /// Resource.FromID of its own ID to decide whether to draw the highlight.
    /// </summary>
    public Resource selectedResource;
    /// <summary>
    /// Index into the craftingRecipies array of the selected CraftableResource. It is reset to 0 on
    /// every selection change, so it never points past the end of a different resource's shorter
    /// recipe array.
    /// </summary>
    public int selectedRecipeIndex = 0;

    /// <summary>
    /// Expanded state of each category header. All six start false, so every category is collapsed
    /// until clicked.
    /// </summary>
    private bool menuSeeds;
    private bool menuRaw;
    private bool menuProcessed;
    private bool menuTools;
    private bool menuWeapons;
    private bool menuArmor;

    private bool openOnLeft;
    private Rect resourceRect;
    /// <summary>
    /// Number of 32-pixel rows laid out on the previous pass. It starts at 0, so the first pass
    /// sizes the window as if almost nothing were expanded.
    /// </summary>
    private int innerWindowHeight;

    /// <summary>
    /// Runs once before the GUI passes and fills guiMgr, which every other method in this class
    /// uses.
    /// </summary>
    public void Start() {
        guiMgr = AManager<GUIManager>.getInstance();
        resourceRect = new Rect(0, 0, 436, 160);
    }

    public void DrawResourcesMenu(int menuPos, int menuSize)
    {
        // Screen.height / 32 is integer division, so the height snaps to whole 32-pixel rows at
        // half the screen. For a 1080-pixel screen: 1080 / 32 = 33, 33 * 0.5 = 16.5, floored to
        // 16, times 32 = 512.
        float height = Mathf.Floor(Screen.height / 32 * 0.5f) * 32;
        // With fewer than 9 rows last pass (the six headers alone give 6), the window uses a fixed
        // 230-pixel height instead of half the screen.
        if (innerWindowHeight < 9) height = 230;
        Rect windowRect = new Rect(menuPos, 6, menuSize, height);

        // Only sets the flag to true and never clears it here, so something outside this method
        // has to reset it each frame.
        if (windowRect.Contains(Event.current.mousePosition)) guiMgr.mouseInGUI = true;

        guiMgr.DrawWindow(windowRect, string.Empty, false);

        // The scroll area starts at y 38, below the 28-pixel title button drawn at y 6, and is 6
        // pixels narrower than the window.
        Rect scrollRect = new Rect(menuPos, 38, menuSize - 6, height - 38);
        // Content height comes from last pass's row count at 32 pixels per row, so a newly
        // expanded category only becomes fully scrollable on the following pass.
        Rect viewRect = new Rect(0, 0, 200, innerWindowHeight * 32);

        float viewWidth = windowRect.width - 12;
        // When the content is taller than the visible area, rows shrink by 24 pixels to leave room
        // for the vertical scrollbar.
        if (viewRect.height > height - 36) viewWidth -= 24;

        scrollPosition = GUI.BeginScrollView(scrollRect, scrollPosition, viewRect);

        // Running row index shared by all six categories. Each header and each item takes one row
        // at y = row * 32 inside the scroll view.
        int row = 0;

        //Seeds
        GUI.Box(new Rect(8, row * 32, viewWidth, 28), string.Empty, guiMgr.boxStyle);
        // The row counter is advanced right after the header, so the header's own buttons below
        // address it as (row - 1).
        guiMgr.DrawTextLeftWhite(new Rect(42, 4 + row * 32, 192, 28), "Seeds");
        row++;
        // The small minimize icon and an invisible button covering the whole header both clear the
        // flag, so a click anywhere on the header collapses the category.
        if (menuSeeds) {
            if (GUI.Button(new Rect(12, 5 + (row - 1) * 32, 20, 20), string.Empty, guiMgr.minimizeButtonStyle))
                menuSeeds = false;

            if (GUI.Button(new Rect(8, (row - 1) * 32, viewWidth, 28), string.Empty, guiMgr.hiddenButtonStyle))
                menuSeeds = false;

            // Each entry of indexesFarmingMats is a resource ID. It is passed to Resource.FromID
            // for the name and icon, and used directly as the index into ResourceManager.materials
            // for the stock count.
            for (int i = 0; i < guiMgr.indexesFarmingMats.Count; i++) {
                // Selecting a row also resets the recipe index and clears the pending queue edit.
                // That way the new resource starts on its first recipe, and its queue field shows
                // the real amount on the next pass.
                if (GUI.Button(new Rect(8, 1 + row * 32, 272, 30), string.Empty, guiMgr.blankButtonStyle)) {
                    selectedResource = Resource.FromID(guiMgr.indexesFarmingMats[i]);
                    selectedRecipeIndex = 0;
                    deferTimeoutCurrentQueue = null;
                }
                // The selected row gets a highlight box and white text; all other rows use black
                // text.
                if (selectedResource == Resource.FromID(guiMgr.indexesFarmingMats[i])) {
                    GUI.Box(new Rect(8, 1 + row * 32, 272, 30), string.Empty, guiMgr.selectedBoxStyle);
                    guiMgr.DrawTextLeftWhite(new Rect(48, 4 + row * 32, 200, 24), (Resource.FromID(guiMgr.indexesFarmingMats[i])).name);
                    // The stock count is right-aligned in a 116-pixel box starting 150 pixels left
                    // of the window's right edge, formatted by Utility.FormatNumberPostfix.
                    guiMgr.DrawTextRightWhite(new Rect(windowRect.width - 150, 4 + row * 32, 116, 24), Utility.FormatNumberPostfix(AManager<ResourceManager>.getInstance().materials[guiMgr.indexesFarmingMats[i]]));
                }
                else {
                    guiMgr.DrawTextLeftBlack(new Rect(48, 4 + row * 32, 200, 24), (Resource.FromID(guiMgr.indexesFarmingMats[i])).name);
                    guiMgr.DrawTextRightBlack(new Rect(windowRect.width - 150, 4 + row * 32, 116, 24), Utility.FormatNumberPostfix(AManager<ResourceManager>.getInstance().materials[guiMgr.indexesFarmingMats[i]]));
                }
                // The 32-pixel icon is drawn at x 12 on the row's own line, to the left of the
                // name, which starts at x 48.
                GUI.DrawTexture(new Rect(12, 0 + row * 32, 32, 32), (Resource.FromID(guiMgr.indexesFarmingMats[i])).icon);

                row++;
            }
        }
        else {
            // Collapsed: the same two click targets as the expanded branch, but they set the flag,
            // and no items are listed.
            if (GUI.Button(new Rect(12, 5 + (row - 1) * 32, 20, 20), string.Empty, guiMgr.maximizeButtonStyle))
                menuSeeds = true;

            if (GUI.Button(new Rect(8, (row - 1) * 32, viewWidth, 28), string.Empty, guiMgr.hiddenButtonStyle))
                menuSeeds = true;
        }

        // Raw
        GUI.Box(new Rect(8, row * 32, viewWidth, 28), string.Empty, guiMgr.boxStyle);
        guiMgr.DrawTextLeftWhite(new Rect(42, 4 + row * 32, 192, 28), "Raw Materials");
        row++;
        if (menuRaw) {
            if (GUI.Button(new Rect(12, 5 + (row - 1) * 32, 20, 20), string.Empty, guiMgr.minimizeButtonStyle))
                menuRaw = false;

            if (GUI.Button(new Rect(8, (row - 1) * 32, viewWidth, 28), string.Empty, guiMgr.hiddenButtonStyle))
                menuRaw = false;

            // rawMatsSortType is an array, so this loop uses Length, while the farming and
            // processed lists use Count.
            for (int i = 0; i < guiMgr.rawMatsSortType.Length; i++) {
                if (GUI.Button(new Rect(8, 1 + row * 32, 272, 30), string.Empty, guiMgr.blankButtonStyle)) {
                    selectedResource = Resource.FromID(guiMgr.rawMatsSortType[i]);
                    deferTimeoutCurrentQueue = null;
                    selectedRecipeIndex = 0;
                }
                if (selectedResource == (Resource.FromID(guiMgr.rawMatsSortType[i]))) {
                    GUI.Box(new Rect(8, 1 + row * 32, 272, 30), string.Empty, guiMgr.selectedBoxStyle);
                    guiMgr.DrawTextLeftWhite(new Rect(48, 4 + row * 32, 200, 24), (Resource.FromID(guiMgr.rawMatsSortType[i])).name);
                    guiMgr.DrawTextRightWhite(new Rect(windowRect.width - 150, 4 + row * 32, 116, 24), Utility.FormatNumberPostfix(AManager<ResourceManager>.getInstance().materials[guiMgr.rawMatsSortType[i]]));
                }
                else {
                    guiMgr.DrawTextLeftBlack(new Rect(48, 4 + row * 32, 200, 24), (Resource.FromID(guiMgr.rawMatsSortType[i])).name);
                    guiMgr.DrawTextRightBlack(new Rect(windowRect.width - 150, 4 + row * 32, 116, 24), Utility.FormatNumberPostfix(AManager<ResourceManager>.getInstance().materials[guiMgr.rawMatsSortType[i]]));
                }
                GUI.DrawTexture(new Rect(12, 0 + row * 32, 32, 32), (Resource.FromID(guiMgr.rawMatsSortType[i])).icon);

                row++;
            }
        }
        else {
            if (GUI.Button(new Rect(12, 5 + (row - 1) * 32, 20, 20), string.Empty, guiMgr.maximizeButtonStyle))
                menuRaw = true;

            if (GUI.Button(new Rect(8, (row - 1) * 32, viewWidth, 28), string.Empty, guiMgr.hiddenButtonStyle))
                menuRaw = true;
        }

        // Processed Mats
        GUI.Box(new Rect(8, row * 32, viewWidth, 28), string.Empty, guiMgr.boxStyle);
        guiMgr.DrawTextLeftWhite(new Rect(42, 4 + row * 32, 240, 28), "Processed Materials");
        row++;
        if (menuProcessed) {
            if (GUI.Button(new Rect(12, 5 + (row - 1) * 32, 20, 20), string.Empty, guiMgr.minimizeButtonStyle))
                menuProcessed = false;

            if (GUI.Button(new Rect(8, (row - 1) * 32, viewWidth, 28), string.Empty, guiMgr.hiddenButtonStyle))
                menuProcessed = false;

            // Same row layout as the seeds list, driven by indexesProcessedMats.
            for (int i = 0; i < guiMgr.indexesProcessedMats.Count; i++) {
                if (GUI.Button(new Rect(8, 1 + row * 32, 272, 30), string.Empty, guiMgr.blankButtonStyle)) {
                    selectedRecipeIndex = 0;
                    deferTimeoutCurrentQueue = null;
                    selectedResource = Resource.FromID(guiMgr.indexesProcessedMats[i]);
                }
                if (selectedResource == (Resource.FromID(guiMgr.indexesProcessedMats[i]))) {
                    GUI.Box(new Rect(8, 1 + row * 32, 272, 30), string.Empty, guiMgr.selectedBoxStyle);
                    guiMgr.DrawTextLeftWhite(new Rect(48, 4 + row * 32, 200, 24), (Resource.FromID(guiMgr.indexesProcessedMats[i])).name);
                    guiMgr.DrawTextRightWhite(new Rect(windowRect.width - 150, 4 + row * 32, 116, 24), Utility.FormatNumberPostfix(AManager<ResourceManager>.getInstance().materials[guiMgr.indexesProcessedMats[i]]));
                }
                else {
                    guiMgr.DrawTextLeftBlack(new Rect(48, 4 + row * 32, 200, 24), (Resource.FromID(guiMgr.indexesProcessedMats[i])).name);
                    guiMgr.DrawTextRightBlack(new Rect(windowRect.width - 150, 4 + row * 32, 116, 24), Utility.FormatNumberPostfix(AManager<ResourceManager>.getInstance().materials[guiMgr.indexesProcessedMats[i]]));
                }
                GUI.DrawTexture(new Rect(12, 0 + row * 32, 32, 32), (Resource.FromID(guiMgr.indexesProcessedMats[i])).icon);

                row++;
            }
        }
        else {
            if (GUI.Button(new Rect(12, 5 + (row - 1) * 32, 20, 20), string.Empty, guiMgr.maximizeButtonStyle))
                menuProcessed = true;

            if (GUI.Button(new Rect(8, (row - 1) * 32, viewWidth, 28), string.Empty, guiMgr.hiddenButtonStyle))
                menuProcessed = true;
        }

        // Tools
        GUI.Box(new Rect(8, row * 32, viewWidth, 28), string.Empty, guiMgr.boxStyle);
        guiMgr.DrawTextLeftWhite(new Rect(42, 4 + row * 32, 192, 28), "Hand Tools");
        row++;
        if (menuTools) {
            if (GUI.Button(new Rect(12, 5 + (row - 1) * 32, 20, 20), string.Empty, guiMgr.minimizeButtonStyle))
                menuTools = false;

            if (GUI.Button(new Rect(8, (row - 1) * 32, viewWidth, 28), string.Empty, guiMgr.hiddenButtonStyle))
                menuTools = false;

            // Hand tools come from the toolsSortType array, with the same row layout and selection
            // handling.
            for (int i = 0; i < guiMgr.toolsSortType.Length; i++) {
                if (GUI.Button(new Rect(8, 1 + row * 32, 272, 30), string.Empty, guiMgr.blankButtonStyle)) {
                    selectedRecipeIndex = 0;
                    deferTimeoutCurrentQueue = null;
                    selectedResource = Resource.FromID(guiMgr.toolsSortType[i]);
                }
                if (selectedResource == (Resource.FromID(guiMgr.toolsSortType[i]))) {
                    GUI.Box(new Rect(8, 1 + row * 32, 272, 30), string.Empty, guiMgr.selectedBoxStyle);
                    guiMgr.DrawTextLeftWhite(new Rect(48, 4 + row * 32, 200, 24), (Resource.FromID(guiMgr.toolsSortType[i])).name);
                    guiMgr.DrawTextRightWhite(new Rect(windowRect.width - 150, 4 + row * 32, 116, 24), Utility.FormatNumberPostfix(AManager<ResourceManager>.getInstance().materials[guiMgr.toolsSortType[i]]));
                }
                else {
                    guiMgr.DrawTextLeftBlack(new Rect(48, 4 + row * 32, 200, 24), (Resource.FromID(guiMgr.toolsSortType[i])).name);
                    guiMgr.DrawTextRightBlack(new Rect(windowRect.width - 150, 4 + row * 32, 116, 24), Utility.FormatNumberPostfix(AManager<ResourceManager>.getInstance().materials[guiMgr.toolsSortType[i]]));
                }
                GUI.DrawTexture(new Rect(12, 0 + row * 32, 32, 32), (Resource.FromID(guiMgr.toolsSortType[i])).icon);

                row++;
            }
        }
        else {
            if (GUI.Button(new Rect(12, 5 + (row - 1) * 32, 20, 20), string.Empty, guiMgr.maximizeButtonStyle))
                menuTools = true;

            if (GUI.Button(new Rect(8, (row - 1) * 32, viewWidth, 28), string.Empty, guiMgr.hiddenButtonStyle))
                menuTools = true;
        }

        // Weapons
        GUI.Box(new Rect(8, row * 32, viewWidth, 28), string.Empty, guiMgr.boxStyle);
        guiMgr.DrawTextLeftWhite(new Rect(42, 4 + row * 32, 192, 28), "Weapons");
        row++;
        if (menuWeapons) {
            if (GUI.Button(new Rect(12, 5 + (row - 1) * 32, 20, 20), string.Empty, guiMgr.minimizeButtonStyle))
                menuWeapons = false;

            if (GUI.Button(new Rect(8, (row - 1) * 32, viewWidth, 28), string.Empty, guiMgr.hiddenButtonStyle))
                menuWeapons = false;

            // Each weapon ID that is not skipped below takes one row.
            for (int i = 0; i < guiMgr.weaponsSortType.Length; i++) {
                // Skips an entry whose name matches the entry just before it, so runs of adjacent
                // same-named weapons show as one row. That row uses the first ID of the run for
                // its selection and stock count; an identical name that is not adjacent still gets
                // its own row.
                if (i > 0 && Resource.FromID(guiMgr.weaponsSortType[i]).name == Resource.FromID(guiMgr.weaponsSortType[i - 1]).name) continue;

                if (GUI.Button(new Rect(8, 1 + row * 32, 272, 30), string.Empty, guiMgr.blankButtonStyle)) {
                    selectedResource = Resource.FromID(guiMgr.weaponsSortType[i]);
                    selectedRecipeIndex = 0;
                    deferTimeoutCurrentQueue = null;
                }

                if (selectedResource == (Resource.FromID(guiMgr.weaponsSortType[i]))) {
                    GUI.Box(new Rect(8, 1 + row * 32, 272, 30), string.Empty, guiMgr.selectedBoxStyle);
                    guiMgr.DrawTextLeftWhite(new Rect(48, 4 + row * 32, 200, 24), (Resource.FromID(guiMgr.weaponsSortType[i])).name);
                    guiMgr.DrawTextRightWhite(new Rect(windowRect.width - 150, 4 + row * 32, 116, 24), Utility.FormatNumberPostfix(AManager<ResourceManager>.getInstance().materials[guiMgr.weaponsSortType[i]]));
                }
                else {
                    guiMgr.DrawTextLeftBlack(new Rect(48, 4 + row * 32, 200, 24), (Resource.FromID(guiMgr.weaponsSortType[i])).name);
                    guiMgr.DrawTextRightBlack(new Rect(windowRect.width - 150, 4 + row * 32, 116, 24), Utility.FormatNumberPostfix(AManager<ResourceManager>.getInstance().materials[guiMgr.weaponsSortType[i]]));
                }
                GUI.DrawTexture(new Rect(12, 0 + row * 32, 32, 32), (Resource.FromID(guiMgr.weaponsSortType[i])).icon);

                row++;
            }
        }
        else {
            if (GUI.Button(new Rect(12, 5 + (row - 1) * 32, 20, 20), string.Empty, guiMgr.maximizeButtonStyle))
                menuWeapons = true;

            if (GUI.Button(new Rect(8, (row - 1) * 32, viewWidth, 28), string.Empty, guiMgr.hiddenButtonStyle))
                menuWeapons = true;
        }

        // Armor
        GUI.Box(new Rect(8, row * 32, viewWidth, 28), string.Empty, guiMgr.boxStyle);
        guiMgr.DrawTextLeftWhite(new Rect(42, 4 + row * 32, 192, 28), "Armor");
        row++;
        if (menuArmor) {
            if (GUI.Button(new Rect(12, 5 + (row - 1) * 32, 20, 20), string.Empty, guiMgr.minimizeButtonStyle))
                menuArmor = false;

            if (GUI.Button(new Rect(8, (row - 1) * 32, viewWidth, 28), string.Empty, guiMgr.hiddenButtonStyle))
                menuArmor = false;

            // Armor rows are built from armorSortType in the same way as the other categories.
            for (int i = 0; i < guiMgr.armorSortType.Length; i++) {
                if (GUI.Button(new Rect(8, 1 + row * 32, 272, 30), string.Empty, guiMgr.blankButtonStyle)) {
                    selectedResource = Resource.FromID(guiMgr.armorSortType[i]);
                    selectedRecipeIndex = 0;
                    deferTimeoutCurrentQueue = null;
                }

                if (selectedResource == (Resource.FromID(guiMgr.armorSortType[i]))) {
                    GUI.Box(new Rect(8, 1 + row * 32, 272, 30), string.Empty, guiMgr.selectedBoxStyle);
                    guiMgr.DrawTextLeftWhite(new Rect(48, 4 + row * 32, 200, 24), (Resource.FromID(guiMgr.armorSortType[i])).name);
                    guiMgr.DrawTextRightWhite(new Rect(windowRect.width - 150, 4 + row * 32, 116, 24), Utility.FormatNumberPostfix(AManager<ResourceManager>.getInstance().materials[guiMgr.armorSortType[i]]));
                }
                else {
                    guiMgr.DrawTextLeftBlack(new Rect(48, 4 + row * 32, 200, 24), (Resource.FromID(guiMgr.armorSortType[i])).name);
                    guiMgr.DrawTextRightBlack(new Rect(windowRect.width - 150, 4 + row * 32, 116, 24), Utility.FormatNumberPostfix(AManager<ResourceManager>.getInstance().materials[guiMgr.armorSortType[i]]));
                }
                GUI.DrawTexture(new Rect(12, 0 + row * 32, 32, 32), (Resource.FromID(guiMgr.armorSortType[i])).icon);

                row++;
            }
        }
        else {
            if (GUI.Button(new Rect(12, 5 + (row - 1) * 32, 20, 20), string.Empty, guiMgr.maximizeButtonStyle))
                menuArmor = true;

            if (GUI.Button(new Rect(8, (row - 1) * 32, viewWidth, 28), string.Empty, guiMgr.hiddenButtonStyle))
                menuArmor = true;
        }

        // The total row count, headers included, is saved for the next pass's window height and
        // scroll content height.
        innerWindowHeight = row;

        GUI.EndScrollView();

        // The detail panel is drawn after the scroll view ends, so it uses screen coordinates
        // rather than scrolled ones.
        if (selectedResource != null) {
            DrawResource(windowRect);
        }

        // The title bar is itself a button. Clicking it closes the whole menu through MainMenus
        // and clears the selection, recipe index and pending queue edit, then returns before the
        // title text is drawn.
        if (GUI.Button(new Rect(menuPos, 6, menuSize, 28), string.Empty, guiMgr.menuButtonStyle2)) {
            GetComponent<MainMenus>().resourcesOpen = false;
            selectedResource = null;
            deferTimeoutCurrentQueue = null;
            selectedRecipeIndex = 0;
            return;
        }
        // The title text is drawn over the title button, 3 pixels lower than it.
        guiMgr.DrawTextCenteredWhite(new Rect(menuPos, 9, menuSize, 28), "Resources");
    }

    /// <summary>
    /// Real-time deadline for a pending queue edit typed into the queue field. Null means no edit
    /// is pending, which lets DrawResource refresh the field from the real queue.
    /// </summary>
    float? deferTimeoutCurrentQueue;
    /// <summary>
    /// The queue difference the pending deadline was started for. A different value restarts the
    /// one-second wait.
    /// </summary>
    int adjustAmountCurrentQueue;
    /// <summary>
    /// Text of the queue amount field. It keeps what the player typed while an edit is pending, and
    /// is replaced by the real queued amount otherwise.
    /// </summary>
    string shownAmountInCurrentQueue;
    /// <summary>
    /// Recipe whose queue the pending edit applies to. A different recipe also restarts the wait.
    /// </summary>
    CraftingRecipe deferRecipeCurrentQueue;
    /// <summary>
    /// Called on every pass while the typed amount differs from the queued amount. It applies the
    /// difference only after the same value for the same recipe has been seen for one second of
    /// real time, so typing several digits does not change the queue at each keystroke.
    /// </summary>
    void deferAdjustmentCurrentQueue(int adjustment, CraftingRecipe recipe) {
        // A new difference or recipe restarts the one-second deadline. Each change while typing
        // therefore pushes the edit back to one second after the last change.
        if (adjustment != adjustAmountCurrentQueue || recipe != deferRecipeCurrentQueue) {
            deferRecipeCurrentQueue = recipe;
            adjustAmountCurrentQueue = adjustment;
            deferTimeoutCurrentQueue = Time.realtimeSinceStartup + 1f;
        }
        // A lifted comparison with a null deadline is false. So when the difference and recipe
        // match the stored ones and no deadline is pending, execution falls through and the change
        // is applied in this same call.
        if (deferTimeoutCurrentQueue > Time.realtimeSinceStartup)
            return;
        // The deadline is cleared before the queue changes, so on the next pass DrawResource
        // reloads the field text from the real queue.
        deferTimeoutCurrentQueue = null;
        if (adjustment > 0) { // add to queue
            // Rounds up to whole crafts, so the queue may hold more than asked. With amountCrafted
            // 4 and a difference of +10: 10 / 4 = 2.5, rounded up to 3 crafts, giving 12 items
            // queued.
            int repetitionsToAdd = Mathf.CeilToInt((float)adjustment / (float)deferRecipeCurrentQueue.amountCrafted);
            for(int i = 0; i < repetitionsToAdd; i++) {
                AManager<CraftingManager>.getInstance().AddCraft(deferRecipeCurrentQueue);
            }
        } else if (adjustment < 0) { // remove from queue
            // Mathf.Abs(adjustment) / amountCrafted is integer division before the cast, so this
            // rounds toward fewer removals. With a difference of -10 and amountCrafted 4: 10 / 4 =
            // 2 queue entries removed.
            int itemsToRemoveFromQueue = Mathf.FloorToInt((float)(Mathf.Abs(adjustment) / deferRecipeCurrentQueue.amountCrafted));
            for (int i = 0; i < itemsToRemoveFromQueue; i++) {
                int index = -1;
                // The scan keeps overwriting index, so it ends on the last queue entry for this
                // resource and recipe. Each pass of the outer loop removes the most recently
                // queued one.
                for (int j = 0; j < AManager<CraftingManager>.getInstance().craftingQue.Count; j++) {
                    WorkCraftResource temp = AManager<CraftingManager>.getInstance().craftingQue[j];
                    if (temp.resource == selectedResource && temp.recipe == deferRecipeCurrentQueue)
                        index = j;
                }
                // When no matching entry is left, the remaining removals do nothing, so asking for
                // more than is queued just empties this recipe's entries.
                if (index != -1)
                    AManager<CraftingManager>.getInstance().craftingQue.RemoveRange(index, 1); // remove from queue
            }
        }
    }

    /// <summary>
    /// Draws the detail panel for selectedResource next to the list window. Non-craftable resources
    /// get a short info panel; craftable ones also get stats, recipe, queue and storage controls.
    /// Must only be called with selectedResource set.
    /// </summary>
    public void DrawResource(Rect windowRect)
    {
        Rect subWindowRect = new Rect(0, 0, 0, 0);
        Rect resourceRect = new Rect(0, 0, 0, 0);
        // By default the 356-pixel panel opens to the right of the list. If the objects menu is
        // open, the queue panel is closed and this panel moves to the left of the list.
        float xPos = windowRect.xMax;
        if (GetComponent<MainMenus>().objectsOpen) {
            GetComponent<MainMenus>().queueOpen = false;
            xPos = windowRect.x - 356;
        }

        // Mass line, with a storage category name for storageIndex 1 to 10. Any other index shows
        // the mass with no suffix.
        string mass = string.Empty + selectedResource.mass + " Mass";
        switch (selectedResource.storageIndex) {
            case 1: mass += " (Food)"; break;
            case 2: mass += " (Wood)"; break;
            case 3: mass += " (Masonry)"; break;
            case 4: mass += " (Metals)"; break;
            case 5: mass += " (Wheat)"; break;
            case 6: mass += " (Tools)"; break;
            case 7: mass += " (Weapons)"; break;
            case 8: mass += " (Armor)"; break;
            case 9: mass += " (Treasure)"; break;
            case 10: mass += " (Misc.)"; break;
        }

        // Non-craftable resources get a 160-pixel panel with name, description, mass and the three
        // toggles.
        if (!(selectedResource is CraftableResource)) {
            subWindowRect.height = 160;

            resourceRect = new Rect(xPos, windowRect.y + 50, 356, subWindowRect.height);
            guiMgr.DrawWindow(resourceRect, string.Empty, false);
            if (resourceRect.Contains(Event.current.mousePosition)) guiMgr.mouseInGUI = true;

            // The close button clears the selection and returns at once, so nothing below runs
            // with a null selectedResource.
            if (GUI.Button(new Rect(resourceRect.xMax - 26, resourceRect.yMin + 4, 20, 20), string.Empty, guiMgr.closeWindowButtonStyle)) {
                selectedResource = null;
                selectedRecipeIndex = 0;
                deferTimeoutCurrentQueue = null;
                return;
            }
            guiMgr.DrawTextLeftWhite(new Rect(resourceRect.xMin + 8, resourceRect.yMin + 4, 368, 32), selectedResource.name);

            GUI.Box(new Rect(resourceRect.xMin + 10, resourceRect.yMin + 38, resourceRect.width - 20, 82), string.Empty, guiMgr.boxStyle);
            guiMgr.DrawTextCenteredWhite(new Rect(resourceRect.xMin + 12, resourceRect.yMin + 40, resourceRect.width - 24, 82), selectedResource.description);

            // -- Track checkbox
            if (GUI.Button(new Rect(resourceRect.xMin + 10, resourceRect.yMax - 27, 100, 24), string.Empty, guiMgr.hiddenButtonStyle)) {
                // watchedResources holds resource indices, not Resource objects. A click removes
                // the index if present and adds it otherwise.
                if (guiMgr.watchedResources.Contains(selectedResource.index)) guiMgr.watchedResources.Remove(selectedResource.index);
                else {
                    guiMgr.watchedResources.Add(selectedResource.index);
                    // In this branch the list is re-sorted after each add.
                    guiMgr.watchedResources.Sort();
                }
            }

            // The checkbox state is recomputed from list membership on every pass and any change
            // made through the ref is discarded. The invisible button drawn above it is what
            // changes the state.
            bool toggler = guiMgr.watchedResources.Contains(selectedResource.index);
            guiMgr.DrawCheckBox(new Rect(resourceRect.xMin + 10, resourceRect.yMax - 27, 100, 24), "Track", ref toggler);

            // -- Buy checkbox
            if (GUI.Button(new Rect(resourceRect.xMin + 150, resourceRect.yMax - 27, 100, 24), string.Empty, guiMgr.hiddenButtonStyle)) {
                // The buy and sell lists on ResourceManager hold Resource objects. Each click
                // flips membership.
                if (AManager<ResourceManager>.getInstance().buyList.Contains(selectedResource)) AManager<ResourceManager>.getInstance().buyList.Remove(selectedResource);
                else AManager<ResourceManager>.getInstance().buyList.Add(selectedResource);
            }

            // As with Track, the Buy and Sell boxes only show membership; their toggling happens
            // in the invisible buttons above them.
            toggler = AManager<ResourceManager>.getInstance().buyList.Contains(selectedResource);
            guiMgr.DrawCheckBox(new Rect(resourceRect.xMin + 150, resourceRect.yMax - 27, 100, 24), "Buy", ref toggler);

            // -- Sell checkbox
            if (GUI.Button(new Rect(resourceRect.xMin + 286, resourceRect.yMax - 27, 100, 24), string.Empty, guiMgr.hiddenButtonStyle)) {
                if (AManager<ResourceManager>.getInstance().sellList.Contains(selectedResource)) AManager<ResourceManager>.getInstance().sellList.Remove(selectedResource);
                else AManager<ResourceManager>.getInstance().sellList.Add(selectedResource);
            }

            toggler = AManager<ResourceManager>.getInstance().sellList.Contains(selectedResource);
            guiMgr.DrawCheckBox(new Rect(resourceRect.xMin + 286, resourceRect.yMax - 27, 100, 24), "Sell", ref toggler);

            // The mass line is placed 92 pixels below the panel top, inside the 82-pixel
            // description box that starts at 38.
            guiMgr.DrawTextLeftWhite(new Rect(resourceRect.x + 20, resourceRect.y + 44 + 24 + 24, 300, 24), mass);
        }
        else {
            // Craftable resources get a 344-pixel panel with room for stats, the recipe box, and
            // the queue and storage rows.
            subWindowRect.height = 344;

            resourceRect = new Rect(xPos, windowRect.y + 50, 356, subWindowRect.height);
            guiMgr.DrawWindow(resourceRect, string.Empty, false);
            if (resourceRect.Contains(Event.current.mousePosition)) guiMgr.mouseInGUI = true;

            if (GUI.Button(new Rect(resourceRect.xMax - 26, resourceRect.yMin + 4, 20, 20), string.Empty, guiMgr.closeWindowButtonStyle)) {
                selectedResource = null;
                selectedRecipeIndex = 0;
                deferTimeoutCurrentQueue = null;
                return;
            }
            guiMgr.DrawTextLeftWhite(new Rect(resourceRect.xMin + 8, resourceRect.yMin + 4, 368, 32), selectedResource.name);

            GUI.Box(new Rect(resourceRect.xMin + 10, resourceRect.yMin + 38, resourceRect.width - 20, 82), string.Empty, guiMgr.boxStyle);

            // Armor shows a type line and then one stat line. The stat is chosen in this order:
            // damage reduction, then speed modifier, then block chance.
            if (selectedResource is Armor) {
                Armor tempArmor = (Armor)selectedResource;
                string type = string.Empty;
                switch (tempArmor.armorType) {
                    case EArmorType.HELMET: type = "Helmet"; break;
                    case EArmorType.CHEST: type = "Chest"; break;
                    case EArmorType.BOOTS: type = "Legs"; break;
                    case EArmorType.SHIELD: type = "Shield"; break;
                }

                // The Heavy or Light suffix is added only when the armor has no block chance.
                if (tempArmor.blockChance == 0) {
                    if (tempArmor.heavy) type += " (Heavy)";
                    else type += " (Light)";
                }

                guiMgr.DrawTextLeftWhite(new Rect(resourceRect.x + 20, resourceRect.y + 44, 200, 24), type);

                // Fractions are shown as percentages, so 0.25 reads "25% Damage Protection".
                if (tempArmor.damageReduction != 0) guiMgr.DrawTextLeftWhite(new Rect(resourceRect.x + 20, resourceRect.y + 44 + 24, 300, 24), string.Empty + tempArmor.damageReduction * 100 + "% Damage Protection");
                else if (tempArmor.speedMod != null) {
                    // speedMod is nullable; when present it is read as a multiplier. 1.5 gives
                    // floor(0.5 * 100) = "50% Speed Increase", and 0.75 gives floor(0.25 * 100) =
                    // "25% Speed Decrease".
                    if (tempArmor.speedMod >= 1) guiMgr.DrawTextLeftWhite(new Rect(resourceRect.x + 20, resourceRect.y + 44 + 24, 300, 24), string.Empty + Mathf.Floor((tempArmor.speedMod.Value - 1) * 100) + "% Speed Increase");
                    else guiMgr.DrawTextLeftWhite(new Rect(resourceRect.x + 20, resourceRect.y + 44 + 24, 300, 24), string.Empty + Mathf.Floor((1 - tempArmor.speedMod.Value) * 100) + "% Speed Decrease");
                }
                else guiMgr.DrawTextLeftWhite(new Rect(resourceRect.x + 20, resourceRect.y + 44 + 24, 300, 24), string.Empty + tempArmor.blockChance * 100 + "% Block Chance");
            }
            else if (selectedResource is Weapon) {
                Weapon tempWeapon = (Weapon)selectedResource;
                // Damage is shown when nonzero; otherwise range is shown, scaled by 5, so range 4
                // reads "20 Range".
                if (tempWeapon.damageAdd != 0) guiMgr.DrawTextLeftWhite(new Rect(resourceRect.x + 20, resourceRect.y + 44, 300, 24), string.Empty + tempWeapon.damageAdd + " Damage");
                else if (tempWeapon.range != 0) guiMgr.DrawTextLeftWhite(new Rect(resourceRect.x + 20, resourceRect.y + 44, 300, 24), string.Empty + tempWeapon.range * 5 + " Range");

                // Critical chance goes on the second stat line, so a weapon can show both lines.
                if (tempWeapon.criticalChance != 0) guiMgr.DrawTextLeftWhite(new Rect(resourceRect.x + 20, resourceRect.y + 44 + 24, 300, 24), string.Empty + (tempWeapon.criticalChance * 100) + "% Critical Chance");
            }
            else if (selectedResource is Tool) {
                Tool tool = (Tool)selectedResource;
                // A breakable tool shows only "Breakable". Otherwise a nonzero criticalChance is
                // shown as a percentage of bonus resources.
                if (tool.breakable) guiMgr.DrawTextLeftWhite(new Rect(resourceRect.x + 20, resourceRect.y + 44, 300, 24), string.Empty + "Breakable");
                else if (tool.criticalChance != 0) guiMgr.DrawTextLeftWhite(new Rect(resourceRect.x + 20, resourceRect.y + 44, 300, 24), string.Empty + tool.criticalChance * 100 + "% Bonus Resources");
            }

            guiMgr.DrawTextLeftWhite(new Rect(resourceRect.x + 20, resourceRect.y + 44 + 24 + 24, 300, 24), mass);

            // An inner frame holds the recipe, queue and storage controls. Everything below is
            // placed relative to resourceRect.
            guiMgr.DrawWindow(new Rect(resourceRect.xMin + 10, resourceRect.yMin + 124, resourceRect.width - 20, 184), string.Empty, false);
            CraftableResource temp = (CraftableResource)selectedResource;

            // Reads the recipe at selectedRecipeIndex, so that index must stay within this
            // resource's craftingRecipies array.
            guiMgr.DrawTextLeftWhite(new Rect(resourceRect.xMin + 20, resourceRect.yMin + 126, resourceRect.width - 20, 24), "Recipe: (Creates " + temp.craftingRecipies[selectedRecipeIndex].amountCrafted + ")");

            int maxRecipies = temp.craftingRecipies.Length;
            // Recipe picker buttons appear only when there is more than one recipe.
            if (maxRecipies > 1) {
                for (int i = maxRecipies - 1; i >= 0; i--) {
                    // Buttons run right to left: loop index i gets label maxRecipies - i and
                    // recipe index maxRecipies - i - 1. With 3 recipes, "1" sits at xMax - 98, "2"
                    // at xMax - 70 and "3" at xMax - 42.
                    if (selectedRecipeIndex == maxRecipies - i - 1) {
                        guiMgr.DrawButton(new Rect(resourceRect.xMax - 18 - 24 - 28 * i, resourceRect.yMin + 126, 22, 24), string.Empty + (maxRecipies - i), true);
                        guiMgr.DrawTextCenteredWhite(new Rect(resourceRect.xMax - 18 - 24 - 28 * i, resourceRect.yMin + 128, 22, 22), string.Empty + (maxRecipies - i));
                    }
                    else if (guiMgr.DrawButton(new Rect(resourceRect.xMax - 18 - 24 - 28 * i, resourceRect.yMin + 126, 22, 24), string.Empty + (maxRecipies - i))) {
                        // Switching recipe clears any pending queue edit, so the queue field
                        // reloads the new recipe's real amount.
                        deferTimeoutCurrentQueue = null;
                        selectedRecipeIndex = maxRecipies - i - 1;
                    }
                }
            }

            // Icon for the profession the recipe needs, placed under the recipe title.
            GUI.DrawTexture(new Rect(resourceRect.x + 28, resourceRect.y + 162, 32, 32), AManager<AssetManager>.getInstance().GetSkillIconFromProfession(temp.craftingRecipies[selectedRecipeIndex].requiredCrafter));
            // An empty label over the icon carries a slash-separated tooltip with the required
            // level and crafter. It is read by code that handles GUI tooltips.
            GUI.Label(new Rect(resourceRect.x + 28, resourceRect.y + 162, 32, 32), new GUIContent(string.Empty, "skill tooltip/" + temp.craftingRecipies[selectedRecipeIndex].requiredLevel + "/" + temp.craftingRecipies[selectedRecipeIndex].requiredCrafter));
            guiMgr.DrawTextLeftWhite(new Rect(resourceRect.x + 28 + 16, resourceRect.y + 180, 72, 28), "Lv." + temp.craftingRecipies[selectedRecipeIndex].requiredLevel);

            for (int i = 0; i < temp.craftingRecipies[selectedRecipeIndex].requiredResources.Count(); i++) {
                // Ingredients are drawn right to left from x + 292, 48 pixels apart. item1 is the
                // resource ID, used for the icon and tooltip, and item2 is the amount drawn beside
                // it.
                GUI.DrawTexture(new Rect(resourceRect.x + 292 - i * 48, resourceRect.y + 162, 32, 32), Resource.FromID(temp.craftingRecipies[selectedRecipeIndex].requiredResources[i].item1).icon);
                GUI.Label(new Rect(resourceRect.x + 292 - i * 48, resourceRect.y + 162, 32, 32), new GUIContent(string.Empty, "resource tooltip/" + (temp.craftingRecipies[selectedRecipeIndex].requiredResources[i].item1)));
                guiMgr.DrawTextLeftWhite(new Rect(resourceRect.x + 292 + 20 - i * 48, resourceRect.y + 180, 32, 32), string.Empty + temp.craftingRecipies[selectedRecipeIndex].requiredResources[i].item2);
            }

            // Builds the workshop line. An empty requirement reads "No Workshop"; otherwise names
            // are joined with " & ".
            string wshop = string.Empty;
            if (temp.craftingRecipies[selectedRecipeIndex].requiredWorkshops.Length == 0) {
                wshop = "No Workshop";
            }
            else {
                for (int i = 0; i < temp.craftingRecipies[selectedRecipeIndex].requiredWorkshops.Length; i++) {
                    bool deny = false;

                    // Any workshop already seen earlier in the array is skipped, so [A, B, A]
                    // reads "A & B".
                    for (int j = 0; j < i; j++) {
                        if (temp.craftingRecipies[selectedRecipeIndex].requiredWorkshops[i] == temp.craftingRecipies[selectedRecipeIndex].requiredWorkshops[j]) {
                            deny = true;
                        }
                    }

                    if (!deny) {
                        if (wshop != string.Empty) {
                            wshop += " & ";
                        }
                        wshop += temp.craftingRecipies[selectedRecipeIndex].requiredWorkshops[i];
                    }
                }
            }
            guiMgr.DrawTextRightBlack(new Rect(resourceRect.xMin + 8, resourceRect.yMin + 210, 328, 24), wshop);

            // Queued items for the selected recipe: each matching queue entry counts as one craft
            // of amountCrafted items. Three entries of a recipe making 4 give 12. This count
            // matches on recipe only, while the removal loops also require the resource to match.
            int amountInQueue = 0;
            for (int i = 0; i < AManager<CraftingManager>.getInstance().craftingQue.Count; i++) {
                WorkCraftResource tempQueue = AManager<CraftingManager>.getInstance().craftingQue[i];
                if (tempQueue.recipe == temp.craftingRecipies[selectedRecipeIndex]) amountInQueue += temp.craftingRecipies[selectedRecipeIndex].amountCrafted;
            }
            // The field is refreshed from the real queue only while no typed edit is pending, so
            // partial input is not overwritten while the player is typing.
            if(deferTimeoutCurrentQueue == null)
                shownAmountInCurrentQueue = amountInQueue.ToString();
            shownAmountInCurrentQueue = guiMgr.DrawTextFieldCenteredWhite("inQueue", new Rect(resourceRect.xMin + 228 + 24, resourceRect.yMin + 250, 56, 24), shownAmountInCurrentQueue, 4);
            int inputAmountInQueue;
            // Text that does not parse, including an empty field, yields 0. That asks for all of
            // this recipe's queued items to be removed once the one-second wait has passed.
            int.TryParse(shownAmountInCurrentQueue, out inputAmountInQueue);

            // Check or construct new jobs
            int diff = inputAmountInQueue - amountInQueue;
            // Any difference between the typed and real amounts is passed on every pass to the
            // deferred adjuster, which decides when to apply it.
            if (diff != 0) {
                deferAdjustmentCurrentQueue(diff, temp.craftingRecipies[selectedRecipeIndex]);
            }

            guiMgr.DrawTextLeftWhite(new Rect(resourceRect.xMin + 26, resourceRect.yMin + 250, 300, 24), "Currently in queue:");
            // Minus removes the last queued entry for this resource and recipe, or up to five such
            // entries while either Shift key is held. Each removal rescans the queue because the
            // previous one shifted it.
            if (GUI.Button(new Rect(resourceRect.xMin + 232, resourceRect.yMin + 250 + 2, 20, 20), string.Empty, guiMgr.minusButtonStyle)) {
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
                    for (int counter = 0; counter < 5; counter++) {
                        int index = -1;
                        for (int i = 0; i < AManager<CraftingManager>.getInstance().craftingQue.Count; i++) {
                            WorkCraftResource tempQueue = AManager<CraftingManager>.getInstance().craftingQue[i];
                            if (tempQueue.resource == selectedResource && tempQueue.recipe == temp.craftingRecipies[selectedRecipeIndex]) index = i;
                        }
                        if (index != -1)
                            AManager<CraftingManager>.getInstance().craftingQue.RemoveRange(index, 1); // remove from queue
                    }
                }
                else {
                    int index = -1;
                    for (int i = 0; i < AManager<CraftingManager>.getInstance().craftingQue.Count; i++) {
                        WorkCraftResource tempQueue = AManager<CraftingManager>.getInstance().craftingQue[i];
                        if (tempQueue.resource == selectedResource && tempQueue.recipe == temp.craftingRecipies[selectedRecipeIndex]) index = i;
                    }
                    if (index != -1)
                        AManager<CraftingManager>.getInstance().craftingQue.RemoveRange(index, 1); // remove from queue
                }
            }
            // Plus queues one craft, or five while Shift is held. Each craft adds amountCrafted
            // items to the count on the next pass.
            if (GUI.Button(new Rect(resourceRect.xMin + 308, resourceRect.yMin + 250 + 2, 20, 20), string.Empty, guiMgr.plusButtonStyle)) {
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
                    for (int i = 0; i < 5; i++) {
                        AManager<CraftingManager>.getInstance().AddCraft(temp.craftingRecipies[selectedRecipeIndex]);
                    }
                }
                else {
                    AManager<CraftingManager>.getInstance().AddCraft(temp.craftingRecipies[selectedRecipeIndex]);
                }
            }

            guiMgr.DrawTextLeftWhite(new Rect(resourceRect.xMin + 26, resourceRect.yMin + 276, resourceRect.width - 24 - 60 - 16, 24), "Maintain in storage:");
            int amountToKeepStored = 0;
            // A recipe with no stored target shows 0.
            if (AManager<ResourceManager>.getInstance().maintainInStorage.ContainsKey(temp.craftingRecipies[selectedRecipeIndex])) amountToKeepStored = AManager<ResourceManager>.getInstance().maintainInStorage[temp.craftingRecipies[selectedRecipeIndex]];
            string changableText = amountToKeepStored.ToString();
            // The field text is rebuilt from the stored target on every pass, so only an edit made
            // within this pass survives to the parse below.
            changableText = guiMgr.DrawTextFieldCenteredWhite("KeepAmount", new Rect(resourceRect.xMin + 228 + 24, resourceRect.yMin + 276, 56, 24), changableText, 4);
            int amountToKeepStoredChangable;
            int.TryParse(changableText, out amountToKeepStoredChangable);
            // Written back on every pass, so simply viewing a recipe creates its entry.
            // Non-numeric text stores 0.
            AManager<ResourceManager>.getInstance().maintainInStorage[temp.craftingRecipies[selectedRecipeIndex]] = amountToKeepStoredChangable;

            // Minus lowers the target by one craft's output and clamps at 0. With a target of 3
            // and amountCrafted 4 the result is -1, stored as 0.
            if (GUI.Button(new Rect(resourceRect.xMin + 232, resourceRect.yMin + 276 + 2, 20, 20), string.Empty, guiMgr.minusButtonStyle)) {
                if (AManager<ResourceManager>.getInstance().maintainInStorage.ContainsKey(temp.craftingRecipies[selectedRecipeIndex])) {
                    AManager<ResourceManager>.getInstance().maintainInStorage[temp.craftingRecipies[selectedRecipeIndex]] -= temp.craftingRecipies[selectedRecipeIndex].amountCrafted;

                    if (AManager<ResourceManager>.getInstance().maintainInStorage[temp.craftingRecipies[selectedRecipeIndex]] <= 0) {
                        AManager<ResourceManager>.getInstance().maintainInStorage[temp.craftingRecipies[selectedRecipeIndex]] = 0;
                    }
                }
            }
            // Plus raises the existing target by one craft's output.
            if (GUI.Button(new Rect(resourceRect.xMin + 308, resourceRect.yMin + 276 + 2, 20, 20), string.Empty, guiMgr.plusButtonStyle)) {
                if (AManager<ResourceManager>.getInstance().maintainInStorage.ContainsKey(temp.craftingRecipies[selectedRecipeIndex])) {
                    AManager<ResourceManager>.getInstance().maintainInStorage[temp.craftingRecipies[selectedRecipeIndex]] += temp.craftingRecipies[selectedRecipeIndex].amountCrafted;
                }
                else {
                    AManager<ResourceManager>.getInstance().maintainInStorage.Add(temp.craftingRecipies[selectedRecipeIndex], 1);
                }
            }

            // -- Track checkbox
            if (GUI.Button(new Rect(resourceRect.xMin + 10, resourceRect.yMax - 27, 100, 20), string.Empty, guiMgr.hiddenButtonStyle)) {
                // Track toggle for craftable resources. It flips membership of the resource index
                // in watchedResources.
                if (guiMgr.watchedResources.Contains(selectedResource.index)) guiMgr.watchedResources.Remove(selectedResource.index);
                else guiMgr.watchedResources.Add(selectedResource.index);
            }

            // As in the other branch, the checkbox only shows membership; the invisible button
            // above it changes it.
            bool toggler = guiMgr.watchedResources.Contains(selectedResource.index);
            guiMgr.DrawCheckBox(new Rect(resourceRect.xMin + 10, resourceRect.yMax - 27, 100, 20), "Track", ref toggler);

            // -- Buy checkbox
            if (GUI.Button(new Rect(resourceRect.xMin + 150, resourceRect.yMax - 27, 100, 24), string.Empty, guiMgr.hiddenButtonStyle)) {
                if (AManager<ResourceManager>.getInstance().buyList.Contains(selectedResource)) AManager<ResourceManager>.getInstance().buyList.Remove(selectedResource);
                else AManager<ResourceManager>.getInstance().buyList.Add(selectedResource);
            }

            toggler = AManager<ResourceManager>.getInstance().buyList.Contains(selectedResource);
            guiMgr.DrawCheckBox(new Rect(resourceRect.xMin + 150, resourceRect.yMax - 27, 100, 24), "Buy", ref toggler);

            // -- Sell checkbox
            if (GUI.Button(new Rect(resourceRect.xMin + 286, resourceRect.yMax - 27, 100, 24), string.Empty, guiMgr.hiddenButtonStyle)) {
                if (AManager<ResourceManager>.getInstance().sellList.Contains(selectedResource)) AManager<ResourceManager>.getInstance().sellList.Remove(selectedResource);
                else AManager<ResourceManager>.getInstance().sellList.Add(selectedResource);
            }

            toggler = AManager<ResourceManager>.getInstance().sellList.Contains(selectedResource);
            guiMgr.DrawCheckBox(new Rect(resourceRect.xMin + 286, resourceRect.yMax - 27, 100, 24), "Sell", ref toggler);
        }
    }

    /// <summary>
    /// Meant to be called once per frame by the owner of the menus. On the cancel key it closes the
    /// detail panel if one is open, or the whole menu if nothing is selected.
    /// </summary>
    public void CheckCancelHotkey()
    {
        if (AManager<Options>.getInstance().GetCancelKey()) {
            // The menu is closed only when nothing was selected before this press, so the first
            // press closes the detail panel and a second press closes the menu.
            if (selectedResource == null) {
                GetComponent<MainMenus>().resourcesOpen = false;
            }
            selectedResource = null;
            selectedRecipeIndex = 0;
            deferTimeoutCurrentQueue = null;
            // Unity's ResetInputAxes clears all input for the rest of the frame, so other handlers
            // do not also react to the same cancel press.
            Input.ResetInputAxes();
        }
    }
}
