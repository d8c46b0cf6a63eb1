/*
 * Draws the Design side panel as an immediate-mode GUI menu and turns button clicks into
 * menu-state changes and calls on the ControlPlayer component of guiMgr.controllerObj.
 * DrawDesignMenu is the entry point. It switches on designMenu and hands off to DrawObjectsMenu
 * (and from there DrawStorageMenu), ChooseBuildMaterial, ChooseFarmType or MilitaryDesign, and it
 * ends each call with CheckForDesignClose. The state lives in the fields designMenu, objectsMenu,
 * storageMenu, militaryMenu, buildTypeChosen and farmTypeChosen, so each pass draws whatever the
 * previous click selected. Construction has three steps: pick a category, pick a material from
 * blockList, then pick a shape beside a preview mesh that SingleBlockRender rebuilds only when
 * updateCube is set. Start must run before any drawing, because it sets guiMgr and sbr.
 * CheckCancelHotkey steps the same state back one level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Timber_and_Stone.API;
using Timber_and_Stone.Blocks;
using Timber_and_Stone.GUI;

public class DesignMenu : MonoBehaviour
{
    /// <summary>
    /// Cached in Start. Every drawing method uses it for windows, buttons, styles, textures, the
    /// index lists and controllerObj.
    /// </summary>
    private GUIManager guiMgr;
    /// <summary>
    /// Set once a material has been picked in a construction category. It switches that category's
    /// case in DrawDesignMenu from the material list to the shape picker. The header buttons, the
    /// close strip and the cancel hotkey clear it.
    /// </summary>
    private bool buildTypeChosen = false;
    /// <summary>
    /// Set when a crop is picked in ChooseFarmType. It switches the FARM case from the scrolling
    /// crop list to a single header. The FARM header, the close strip and the cancel hotkey clear
    /// it.
    /// </summary>
    private bool farmTypeChosen = false;
    private Vector2 buildScrollPosition;
    /// <summary>
    /// Scroll offset of the crop list. It is stored back from GUI.BeginScrollView on every pass, so
    /// the offset persists between frames.
    /// </summary>
    private Vector2 farmScrollPosition;

    /// <summary>
    /// Top-level menu state read by DrawDesignMenu. NONE shows the base list of eight buttons.
    /// </summary>
    public eDesignMenu designMenu;
    /// <summary>
    /// Military submenu state: 0 shows the Guard/Patrol list, 1 is guard placement and 2 is patrol
    /// placement. MilitaryDesign draws nothing for any other value.
    /// </summary>
    public int militaryMenu = 0;

    /// <summary>
    /// Display order of the storage category buttons. DrawStorageMenu maps each number to a label
    /// and an eStorageMenu value, so the first button is Armor (8) and the fourth is Food / Seed
    /// (1). The same numbers 1 to 10 come back as storageItemIndex and are compared with
    /// BuildStructure.storageIndex. A number outside 1 to 10 would show an "Unknown" button that
    /// leads back to NONE.
    /// </summary>
    private List<int> storageMenuOrder = new List<int> { 8, 7, 6, 1, 5, 9, 2, 4, 3, 10 };

    /// <summary>
    /// Number of material rows counted during the previous draw of a category list. Window height
    /// is computed from it before it is reset and recounted, so the height always lags one pass.
    /// With 5 materials the window is 48 + 6 * 28 = 216 tall. The first pass after a category
    /// switch uses the old category's count.
    /// </summary>
    public int buildMatCount;
    /// <summary>
    /// Set whenever the selected block or shape variation changes. The next shape-picker pass
    /// rebuilds the preview mesh once and clears the flag, so the mesh is not rebuilt on every GUI
    /// event.
    /// </summary>
    private bool updateCube = false;
    public eObjectsMenu objectsMenu = eObjectsMenu.NONE;
    public eStorageMenu storageMenu = eStorageMenu.NONE;

    /// <summary>
    /// Maps construction type to group display name to BlockGroup. The material lists iterate it,
    /// and the shape picker looks up the current block's group through getConstructionType() and
    /// getName(). That indexer throws KeyNotFoundException if either key is missing.
    /// </summary>
    public Dictionary<eConstructionType, Dictionary<string, BlockProperties.BlockGroup>> blockList = new Dictionary<eConstructionType, Dictionary<string, BlockProperties.BlockGroup>>();
    /// <summary>
    /// Builds the preview mesh on guiMgr.cube's GameObject. The mesh renderer's materials are
    /// assigned separately after each rebuild.
    /// </summary>
    private SingleBlockRender sbr;

    /// <summary>
    /// Unity calls this once before the first frame. The GUIManager singleton and guiMgr.cube must
    /// already exist, because the preview renderer is bound to that cube here.
    /// </summary>
    public void Start()
    {
        guiMgr = AManager<GUIManager>.getInstance();
        designMenu = eDesignMenu.NONE;

        sbr = new SingleBlockRender(guiMgr.cube.gameObject);
    }

    /// <summary>
    /// Draws the panel for the current designMenu state. menuPos is the panel's x position and
    /// menuSize its width. Every window starts at y 6. Each case sets guiMgr.mouseInGUI while the
    /// pointer is inside its window, so code reading that flag can tell the pointer is over the
    /// menu. It reads Event.current, so it has to run during a GUI pass.
    /// </summary>
    public void DrawDesignMenu(int menuPos, int menuSize)
    {
        switch (designMenu)
        {
            // base menu //
            case eDesignMenu.NONE:
                // The 328-tall window fits eight 28-tall buttons at y 40 to 296, 32 apart. The
                // last one ends at 324.
                Rect menuArea = new Rect(menuPos, 6, menuSize, 328);
                if (menuArea.Contains(Event.current.mousePosition))
                    guiMgr.mouseInGUI = true;
                guiMgr.DrawWindow(menuArea, string.Empty);
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 40, menuSize - 16, 28), "Objects"))
                {
                    // objectsMenu is reset so the Objects submenu always opens on its category
                    // list, whatever it showed last time.
                    designMenu = eDesignMenu.OBJECTS;
                    objectsMenu = eObjectsMenu.NONE;
                }
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 72, menuSize - 16, 28), "Dig / Mine"))
                {
                    // Dig, Roads, Hall and Livestock Pens start designing at once and show only a
                    // header. Construction, Farms, Remove Trees and Military first open a submenu.
                    designMenu = eDesignMenu.MINE;
                    guiMgr.controllerObj.GetComponent<ControlPlayer>().StartDesigning(eDesignType.MINE);
                }
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 104, menuSize - 16, 28), "Construction"))
                {
                    designMenu = eDesignMenu.BUILD;
                }
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 136, menuSize - 16, 28), "Farms"))
                {
                    designMenu = eDesignMenu.FARM;
                }
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 168, menuSize - 16, 28), "Remove Trees"))
                {
                    designMenu = eDesignMenu.CHOP;
                }
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 200, menuSize - 16, 28), "Roads"))
                {
                    designMenu = eDesignMenu.ROAD;
                    guiMgr.controllerObj.GetComponent<ControlPlayer>().StartDesigning(eDesignType.ROAD);
                }
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 232, menuSize - 16, 28), "Hall"))
                {
                    designMenu = eDesignMenu.HALL;
                    guiMgr.controllerObj.GetComponent<ControlPlayer>().StartDesigning(eDesignType.HALL);
                }
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 264, menuSize - 16, 28), "Livestock Pens"))
                {
                    designMenu = eDesignMenu.LIVESTOCK;
                    guiMgr.controllerObj.GetComponent<ControlPlayer>().StartDesigning(eDesignType.LIVESTOCK);
                }
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 296, menuSize - 16, 28), "Military"))
                {
                    designMenu = eDesignMenu.MILITARY;
                }
                break;

            // construction menu //
            case eDesignMenu.BUILD:
                // On this level ChooseBuildMaterial draws the five category buttons, because
                // designMenu is still BUILD. The header is drawn afterwards so it sits over that
                // window's top.
                if (!buildTypeChosen)
                    ChooseBuildMaterial(menuPos, menuSize);
                // Leaving Construction cancels any active design and clears the material choice,
                // so re-entering starts from the category list.
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 38, menuSize - 16, 28), "Construction", true))
                {
                    designMenu = eDesignMenu.NONE;
                    buildTypeChosen = false;
                    guiMgr.controllerObj.GetComponent<ControlPlayer>().CancelDesigning(false);
                }
                break;
            case eDesignMenu.Flooring:
            case eDesignMenu.Terrain:
            case eDesignMenu.Roofing:
            case eDesignMenu.Utility:
            case eDesignMenu.Walls:
                // Each category case has two phases. While no material is chosen it shows the
                // material list. After a pick it shows the shape picker with its preview.
                if (!buildTypeChosen)
                {
                    ChooseBuildMaterial(menuPos, menuSize);
                    // The header label is the enum name with underscores turned into spaces.
                    // Clicking it goes back up to the category list (BUILD).
                    if (guiMgr.DrawButton(new Rect(menuPos + 8, 38, menuSize - 16, 28), designMenu.ToString().Replace('_', ' ')))
                    {
                        designMenu = eDesignMenu.BUILD;
                        buildTypeChosen = false;
                        guiMgr.controllerObj.GetComponent<ControlPlayer>().CancelDesigning(false);
                    }
                }
                else
                {
                    // Tall enough for the header, the preview box (y 72 to 264), the shape row at
                    // y 271 and the trim/pillar row at y 314 to 354.
                    int extraHeight = 352;

                    menuArea = new Rect(menuPos, 6, menuSize, extraHeight);
                    if (menuArea.Contains(Event.current.mousePosition))
                        guiMgr.mouseInGUI = true;
                    guiMgr.DrawWindow(menuArea, string.Empty);

                    GUI.Box(new Rect(menuPos + 4, 72, menuSize - 8, 192), string.Empty, guiMgr.boxStyle);

                    ControlPlayer control = guiMgr.controllerObj.GetComponent<ControlPlayer>();
                    // The tile the controller currently builds decides the header name, the shape
                    // group and the preview. It comes from BlockProperties.blocks indexed by
                    // control.buildTile.
                    BlockProperties prop = BlockProperties.blocks[control.buildTile];
                    Transform trans = guiMgr.cube;
                    Vector3 eul = control.transform.localEulerAngles;
                    // The preview cube copies the controller's Euler angles with the yaw negated.
                    trans.localEulerAngles = new Vector3(eul.x, -eul.y, eul.z);

                    // The rotate key cycles the shape variation. A null or empty variation array
                    // gives index -1, a single variation gives 0, and otherwise the index advances
                    // modulo the length. With 3 variations, 2 becomes 0, and a starting -1 becomes
                    // 0. Only the multi-variation case marks the preview for a rebuild.
                    if (Event.current.type == EventType.keyDown && AManager<Options>.getInstance().GetStructureRotateKey())
                    {
                        if (control.buildingVariations == null)
                        {
                            control.buildingVariationIndex = -1;
                        }
                        else if (control.buildingVariations.Length <= 1)
                        {
                            if (control.buildingVariations.Length == 0)
                                control.buildingVariationIndex = -1;
                            else control.buildingVariationIndex = 0;
                        }
                        else
                        {
                            control.buildingVariationIndex = (control.buildingVariationIndex + 1) % control.buildingVariations.Length;

                            updateCube = true;
                        }
                        // Clears all input for the rest of the frame, so this key press is not
                        // handled a second time elsewhere.
                        UnityEngine.Input.ResetInputAxes();
                    }

                    if (updateCube)
                    {
                        // The flag is cleared before the rebuild, so a preview that throws is
                        // attempted once per change, not on every GUI event.
                        updateCube = false;
                        try
                        {
                            BlockProperties[,,] blocks;
                            IBlockData[,,][] properDataArray;

                            // Fills the block array and its per-block data for the chosen
                            // variation index, and the renderer turns them into the preview mesh.
                            prop.getPreviewBlocks(control.buildingVariationIndex, out blocks, out properDataArray);

                            sbr.SetBlocks(blocks, properDataArray);
                        }
                        catch (Exception e)
                        {
                            // A failed rebuild is only reported as a text line. The method goes on
                            // and the material assignment below still runs.
                            GUIManager.getInstance().AddTextLine("SBR", e);
                        }

                        // Gives the preview mesh the same material set the chunk meshes use, so
                        // preview blocks can use the world's textures.
                        trans.GetComponent<MeshRenderer>().sharedMaterials = ChunkManager.getInstance().materials;
                    }

                    // Draws guiMgr.constructionTexture into the preview box, 180 of the box's 192
                    // pixels tall, scaled and cropped to fill it.
                    GUI.DrawTexture(new Rect(menuPos + 4, 72, menuSize - 8, 180), guiMgr.constructionTexture, ScaleMode.ScaleAndCrop);

                    // The header shows the block's name. Clicking it returns to the material list
                    // of the same category, because designMenu is not changed. Designing is
                    // cancelled as well.
                    if (guiMgr.DrawButton(new Rect(menuPos + 8, 38, menuSize - 16, 28), prop.getName()))
                    {
                        buildTypeChosen = false;
                        guiMgr.controllerObj.GetComponent<ControlPlayer>().CancelDesigning(false);
                    }
                    // Looks up the group of the current block, which holds up to four shape
                    // variants: full, slope, stair and wedge. Their buttons sit in one row at x
                    // offsets 19, 71, 123 and 175 (19 + 52 * gridX), each 40 square.
                    BlockProperties.BlockGroup group = blockList[prop.getConstructionType()][prop.getName()];
                    int gridX = 0;
                    Rect area = new Rect(menuPos + 19 + gridX * 52, 271, 40, 40);
                    // isOn lights the button whose variant is the current material. DrawButton
                    // runs before the null test, so every button is drawn even when its variant is
                    // missing. A click on a missing variant is ignored.
                    bool isOn = group.full != null && control.buildingMaterial == group.full;
                    if (guiMgr.DrawButton(area, string.Empty, isOn) && group.full != null)
                    {
                        // Switching shape cancels the current design before setting the new
                        // material and tile, then restarts BUILD designing. The shape picker stays
                        // open and the preview is rebuilt.
                        control.CancelDesigning(false);
                        control.buildingMaterial = group.full;
                        control.buildTile = group.full.getID();
                        control.StartDesigning(eDesignType.BUILD);
                        buildTypeChosen = true;

                        updateCube = true;
                    }
                    Rect iconArea = new Rect(menuPos + 23 + gridX * 52, 276, 32, 32);
                    // The icon is drawn 4 pixels inside the button, on top of it.
                    GUI.DrawTexture(iconArea, guiMgr.button_cube);

                    if (group.full == null)
                    {
                        // A missing variant is covered with an empty Box, so it looks disabled.
                        GUI.Box(area, string.Empty);
                    }
                    gridX++;
                    area = new Rect(menuPos + 19 + gridX * 52, 271, 40, 40);
                    // Same pattern as the full block, for the slope variant in the second slot.
                    isOn = group.slope != null && control.buildingMaterial == group.slope;
                    if (guiMgr.DrawButton(area, string.Empty, isOn) && group.slope != null)
                    {
                        control.CancelDesigning(false);
                        control.buildingMaterial = group.slope;
                        control.buildTile = group.slope.getID();
                        control.StartDesigning(eDesignType.BUILD);
                        buildTypeChosen = true;

                        updateCube = true;
                    }
                    iconArea = new Rect(menuPos + 23 + gridX * 52, 276, 32, 32);
                    GUI.DrawTexture(iconArea, guiMgr.button_slope);

                    if (group.slope == null)
                    {
                        GUI.Box(area, string.Empty);
                    }
                    gridX++;
                    area = new Rect(menuPos + 19 + gridX * 52, 271, 40, 40);
                    // Same pattern for the stair variant in the third slot.
                    isOn = group.stair != null && control.buildingMaterial == group.stair;
                    if (guiMgr.DrawButton(area, string.Empty, isOn) && group.stair != null)
                    {
                        control.CancelDesigning(false);
                        control.buildingMaterial = group.stair;
                        control.buildTile = group.stair.getID();
                        control.StartDesigning(eDesignType.BUILD);
                        buildTypeChosen = true;

                        updateCube = true;
                    }
                    iconArea = new Rect(menuPos + 23 + gridX * 52, 276, 32, 32);
                    GUI.DrawTexture(iconArea, guiMgr.button_stair);

                    if (group.stair == null)
                    {
                        GUI.Box(area, string.Empty);
                    }
                    gridX++;
                    area = new Rect(menuPos + 19 + gridX * 52, 271, 40, 40);
                    // Same pattern for the wedge variant in the fourth slot.
                    isOn = group.wedge != null && control.buildingMaterial == group.wedge;
                    if (guiMgr.DrawButton(area, string.Empty, isOn) && group.wedge != null)
                    {
                        control.CancelDesigning(false);
                        control.buildingMaterial = group.wedge;
                        control.buildTile = group.wedge.getID();
                        control.StartDesigning(eDesignType.BUILD);
                        buildTypeChosen = true;
                        updateCube = true;
                    }
                    iconArea = new Rect(menuPos + 23 + gridX * 52, 276, 32, 32);
                    GUI.DrawTexture(iconArea, guiMgr.button_wedge);

                    if (group.wedge == null)
                    {
                        GUI.Box(area, string.Empty);
                    }
                    gridX++;

                    // Second row: trim and pillar toggles at x offsets 71 and 123, y 314. They
                    // only respond in Walls. Other categories draw them with a Box over them.
                    int gridY = 314;
                    gridX = 0;
                    area = new Rect(menuPos + 71 + gridX * 52, gridY, 40, 40);
                    iconArea = new Rect(menuPos + 75 + gridX * 52, gridY + 4, 32, 32);
                    // The trim button shows as on while buildingTrimless is false. The pillar
                    // button below shows as on while buildingPillarless is true. The two buttons
                    // show the flag in opposite senses.
                    if (guiMgr.DrawButton(area, string.Empty, !control.buildingTrimless) && designMenu == eDesignMenu.Walls)
                    {
                        control.buildingTrimless = !control.buildingTrimless;
                    }
                    GUI.DrawTexture(iconArea, guiMgr.button_trim);
                    if (designMenu != eDesignMenu.Walls)
                    {
                        GUI.Box(area, string.Empty);
                    }
                    gridX++;
                    area = new Rect(menuPos + 71 + gridX * 52, gridY, 40, 40);
                    iconArea = new Rect(menuPos + 75 + gridX * 52, gridY + 4, 32, 32);
                    if (guiMgr.DrawButton(area, string.Empty, control.buildingPillarless) && designMenu == eDesignMenu.Walls)
                    {
                        control.buildingPillarless = !control.buildingPillarless;
                    }
                    GUI.DrawTexture(iconArea, guiMgr.button_pillar);
                    if (designMenu != eDesignMenu.Walls)
                    {
                        GUI.Box(area, string.Empty);
                    }
                    gridX++;
                }
                break;

            // mine and chop menus //
            case eDesignMenu.MINE:
                // 68 tall holds only the header button at y 38 to 66. Clicking the header ends
                // mining and returns to the base list.
                menuArea = new Rect(menuPos, 6, menuSize, 68);
                if (menuArea.Contains(Event.current.mousePosition))
                    guiMgr.mouseInGUI = true;
                guiMgr.DrawWindow(menuArea, string.Empty);
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 38, menuSize - 16, 28), "Dig / Mine", true))
                {
                    designMenu = eDesignMenu.NONE;
                    guiMgr.controllerObj.GetComponent<ControlPlayer>().CancelDesigning(false);
                }
                break;
            case eDesignMenu.CHOP:
                // 142 tall fits the header plus the Chop Mature and Clear Cut buttons at y 80 and
                // 112.
                menuArea = new Rect(menuPos, 6, menuSize, 142);
                if (menuArea.Contains(Event.current.mousePosition))
                    guiMgr.mouseInGUI = true;
                guiMgr.DrawWindow(menuArea, string.Empty);
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 38, menuSize - 16, 28), "Remove Trees", true))
                {
                    designMenu = eDesignMenu.NONE;
                    guiMgr.controllerObj.GetComponent<ControlPlayer>().CancelDesigning(false);
                }
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 80, menuSize - 16, 28), "Chop Mature"))
                {
                    designMenu = eDesignMenu.MATURE;
                    // chopType is set before StartDesigning, so the new CHOP design starts with
                    // the chosen mode.
                    guiMgr.controllerObj.GetComponent<ControlPlayer>().chopType = eChopType.MATURE;
                    guiMgr.controllerObj.GetComponent<ControlPlayer>().StartDesigning(eDesignType.CHOP);
                }
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 112, menuSize - 16, 28), "Clear Cut"))
                {
                    designMenu = eDesignMenu.CLEARCUT;
                    guiMgr.controllerObj.GetComponent<ControlPlayer>().chopType = eChopType.CLEARCUT;
                    guiMgr.controllerObj.GetComponent<ControlPlayer>().StartDesigning(eDesignType.CHOP);
                }
                break;
            case eDesignMenu.MATURE:
                menuArea = new Rect(menuPos, 6, menuSize, 68);
                if (menuArea.Contains(Event.current.mousePosition))
                    guiMgr.mouseInGUI = true;
                guiMgr.DrawWindow(menuArea, string.Empty);
                // This header goes back to the Remove Trees list, not the base menu, and cancels
                // the chop design.
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 38, menuSize - 16, 28), "Chop Mature"))
                {
                    designMenu = eDesignMenu.CHOP;
                    guiMgr.controllerObj.GetComponent<ControlPlayer>().CancelDesigning(false);
                }
                break;
            case eDesignMenu.CLEARCUT:
                menuArea = new Rect(menuPos, 6, menuSize, 68);
                if (menuArea.Contains(Event.current.mousePosition))
                    guiMgr.mouseInGUI = true;
                guiMgr.DrawWindow(menuArea, string.Empty);
                // Same as the Chop Mature header: back to the Remove Trees list, cancelling the
                // design.
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 38, menuSize - 16, 28), "Clear Cut"))
                {
                    designMenu = eDesignMenu.CHOP;
                    guiMgr.controllerObj.GetComponent<ControlPlayer>().CancelDesigning(false);
                }
                break;

            // roads menu //
            case eDesignMenu.ROAD:
                // Roads, Hall and Livestock Pens show only their header while designing. Clicking
                // it cancels and returns to the base list.
                menuArea = new Rect(menuPos, 6, menuSize, 68);
                if (menuArea.Contains(Event.current.mousePosition))
                    guiMgr.mouseInGUI = true;
                guiMgr.DrawWindow(menuArea, string.Empty);
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 38, menuSize - 16, 28), "Roads", true))
                {
                    designMenu = eDesignMenu.NONE;
                    guiMgr.controllerObj.GetComponent<ControlPlayer>().CancelDesigning(false);
                }
                break;

            // hall menu //
            case eDesignMenu.HALL:
                menuArea = new Rect(menuPos, 6, menuSize, 68);
                if (menuArea.Contains(Event.current.mousePosition))
                    guiMgr.mouseInGUI = true;
                guiMgr.DrawWindow(menuArea, string.Empty);
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 38, menuSize - 16, 28), "Hall", true))
                {
                    designMenu = eDesignMenu.NONE;
                    guiMgr.controllerObj.GetComponent<ControlPlayer>().CancelDesigning(false);
                }
                break;

            // livestock menu //
            case eDesignMenu.LIVESTOCK:
                menuArea = new Rect(menuPos, 6, menuSize, 68);
                if (menuArea.Contains(Event.current.mousePosition))
                    guiMgr.mouseInGUI = true;
                guiMgr.DrawWindow(menuArea, string.Empty);
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 38, menuSize - 16, 28), "Livestock Pens", true))
                {
                    designMenu = eDesignMenu.NONE;
                    guiMgr.controllerObj.GetComponent<ControlPlayer>().CancelDesigning(false);
                }
                break;

            // farm menu //
            case eDesignMenu.FARM:
                // Before a crop is picked, the window is 334 tall to hold the scroll view (y 68 to
                // 330) that ChooseFarmType draws. After the pick it shrinks to a 68-tall header.
                if (!farmTypeChosen)
                {
                    menuArea = new Rect(menuPos, 6, menuSize, 334);
                    if (menuArea.Contains(Event.current.mousePosition))
                        guiMgr.mouseInGUI = true;
                    guiMgr.DrawWindow(menuArea, string.Empty);

                    ChooseFarmType(menuPos, menuSize);

                    // This header only changes designMenu. Unlike the other headers it does not
                    // call CancelDesigning.
                    if (guiMgr.DrawButton(new Rect(menuPos + 8, 38, menuSize - 16, 28), "Farms", true))
                        designMenu = eDesignMenu.NONE;
                }
                else
                {
                    menuArea = new Rect(menuPos, 6, menuSize, 68);
                    if (menuArea.Contains(Event.current.mousePosition))
                        guiMgr.mouseInGUI = true;
                    guiMgr.DrawWindow(menuArea, string.Empty);

                    if (guiMgr.DrawButton(new Rect(menuPos + 8, 38, menuSize - 16, 28), "Farms"))
                    {
                        // Cancels the farm design and shows the crop list again, staying in FARM.
                        guiMgr.controllerObj.GetComponent<ControlPlayer>().CancelDesigning(false);
                        farmTypeChosen = false;
                    }
                }
                break;

            // military menu //
            case eDesignMenu.MILITARY:
                MilitaryDesign(menuPos, menuSize);
                break;

            // object menu //
            case eDesignMenu.OBJECTS:
                DrawObjectsMenu(menuPos, menuSize);
                break;
        }

        // Drawn after the active case, so the title strip at y 6 to 34 is laid over the top of
        // whichever window was just drawn.
        CheckForDesignClose(menuPos, menuSize);
    }

    /// <summary>
    /// Draws the Objects submenu chosen by objectsMenu. Each list case shares one layout: a window
    /// of 74 + count * 28, a header at y 40, and rows at 76 + row * 28. With 3 workshops the window
    /// is 158 tall and ends at y 164, and the last row ends at 160. gridY is the row counter and
    /// starts at 0 for each call.
    /// </summary>
    private void DrawObjectsMenu(int menuPos, int menuSize)
    {
        int gridY = 0;

        switch (objectsMenu)
        {
            // top object menu //
            case eObjectsMenu.NONE:
                // 336 tall fits the header at 40 and eight category buttons at y 80 to 304, 32
                // apart.
                Rect menuArea = new Rect(menuPos, 6, menuSize, 336);
                if (menuArea.Contains(Event.current.mousePosition))
                    guiMgr.mouseInGUI = true;
                guiMgr.DrawWindow(menuArea, string.Empty);
                // Leaving Objects returns to the design base list and cancels any structure being
                // placed.
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 40, menuSize - 16, 28), "Objects", true))
                {
                    designMenu = eDesignMenu.NONE;
                    guiMgr.controllerObj.GetComponent<ControlPlayer>().CancelDesigning(false);
                }
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 80, menuSize - 16, 28), "Workshops"))
                {
                    objectsMenu = eObjectsMenu.WORKSHOPS;
                }
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 112, menuSize - 16, 28), "Doors"))
                {
                    objectsMenu = eObjectsMenu.DOORS;
                }
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 144, menuSize - 16, 28), "Furniture"))
                {
                    objectsMenu = eObjectsMenu.FURNITURE;
                }
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 176, menuSize - 16, 28), "Military"))
                {
                    objectsMenu = eObjectsMenu.MILITARY;
                }
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 208, menuSize - 16, 28), "Siegecraft"))
                {
                    objectsMenu = eObjectsMenu.SIEGECRAFT;
                }
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 240, menuSize - 16, 28), "Lighting"))
                {
                    objectsMenu = eObjectsMenu.LIGHTING;
                }
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 272, menuSize - 16, 28), "Decor"))
                {
                    objectsMenu = eObjectsMenu.DECOR;
                }
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 304, menuSize - 16, 28), "Storage"))
                {
                    objectsMenu = eObjectsMenu.STORAGE;
                }
                break;

            // workshops //
            case eObjectsMenu.WORKSHOPS:
                menuArea = new Rect(menuPos, 6, menuSize, 74 + guiMgr.indexesWorkshops.Count * 28);
                if (menuArea.Contains(Event.current.mousePosition))
                    guiMgr.mouseInGUI = true;
                guiMgr.DrawWindow(menuArea, string.Empty);
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 40, menuSize - 16, 28), "Workshops", true))
                {
                    objectsMenu = eObjectsMenu.NONE;
                }

                for (int i = 0; i < guiMgr.indexesWorkshops.Count; i++)
                {
                    // An invisible button carries the tooltip key "buildstructure tooltip/" plus
                    // the resource index. The name is drawn separately, 2 pixels lower, with
                    // DrawTextCenteredBlack. A click puts that prefab's entry from
                    // ResourceManager.buildObjects into buildObj and starts STRUCTURE designing.
                    // The list stays open, so another item can be picked at once.
                    if (GUI.Button(new Rect(menuPos + 10, 76 + gridY * 28, menuSize - 20, 28),
                        new GUIContent(string.Empty, "buildstructure tooltip/" + guiMgr.indexesWorkshops[i]), guiMgr.blankButtonStyle))
                    {
                        guiMgr.controllerObj.GetComponent<ControlPlayer>().buildObj = AManager<ResourceManager>.getInstance().buildObjects[guiMgr.indexesWorkshops[i]];
                        guiMgr.controllerObj.GetComponent<ControlPlayer>().StartDesigning(eDesignType.STRUCTURE);
                    }
                    guiMgr.DrawTextCenteredBlack(new Rect(menuPos + 10, 78 + gridY * 28, menuSize - 20, 28),
                        AManager<ResourceManager>.getInstance().buildObjects[guiMgr.indexesWorkshops[i]].GetComponent<BuildStructure>().structureName);
                    gridY++;
                }
                break;

            // doors //
            case eObjectsMenu.DOORS:
                menuArea = new Rect(menuPos, 6, menuSize, 74 + guiMgr.indexesDoors.Count * 28);
                if (menuArea.Contains(Event.current.mousePosition))
                    guiMgr.mouseInGUI = true;
                guiMgr.DrawWindow(menuArea, string.Empty);
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 40, menuSize - 16, 28), "Doors", true))
                {
                    objectsMenu = eObjectsMenu.NONE;
                }

                for (int i = 0; i < guiMgr.indexesDoors.Count; i++)
                {
                    // Same row pattern as Workshops, over guiMgr.indexesDoors.
                    if (GUI.Button(new Rect(menuPos + 10, 76 + gridY * 28, menuSize - 20, 28),
                        new GUIContent(string.Empty, "buildstructure tooltip/" + guiMgr.indexesDoors[i]), guiMgr.blankButtonStyle))
                    {
                        guiMgr.controllerObj.GetComponent<ControlPlayer>().buildObj = AManager<ResourceManager>.getInstance().buildObjects[guiMgr.indexesDoors[i]];
                        guiMgr.controllerObj.GetComponent<ControlPlayer>().StartDesigning(eDesignType.STRUCTURE);
                    }
                    guiMgr.DrawTextCenteredBlack(new Rect(menuPos + 10, 78 + gridY * 28, menuSize - 20, 28),
                        AManager<ResourceManager>.getInstance().buildObjects[guiMgr.indexesDoors[i]].GetComponent<BuildStructure>().structureName);
                    gridY++;
                }
                break;

            // furniture //
            case eObjectsMenu.FURNITURE:
                menuArea = new Rect(menuPos, 6, menuSize, 74 + guiMgr.indexesFurniture.Count * 28);
                if (menuArea.Contains(Event.current.mousePosition))
                    guiMgr.mouseInGUI = true;
                guiMgr.DrawWindow(menuArea, string.Empty);
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 40, menuSize - 16, 28), "Furniture", true))
                {
                    objectsMenu = eObjectsMenu.NONE;
                }

                for (int i = 0; i < guiMgr.indexesFurniture.Count; i++)
                {
                    // Same row pattern over guiMgr.indexesFurniture.
                    if (GUI.Button(new Rect(menuPos + 10, 76 + gridY * 28, menuSize - 20, 28),
                        new GUIContent(string.Empty, "buildstructure tooltip/" + guiMgr.indexesFurniture[i]), guiMgr.blankButtonStyle))
                    {
                        guiMgr.controllerObj.GetComponent<ControlPlayer>().buildObj = AManager<ResourceManager>.getInstance().buildObjects[guiMgr.indexesFurniture[i]];
                        guiMgr.controllerObj.GetComponent<ControlPlayer>().StartDesigning(eDesignType.STRUCTURE);
                    }
                    guiMgr.DrawTextCenteredBlack(new Rect(menuPos + 10, 78 + gridY * 28, menuSize - 20, 28),
                        AManager<ResourceManager>.getInstance().buildObjects[guiMgr.indexesFurniture[i]].GetComponent<BuildStructure>().structureName);
                    gridY++;
                }
                break;

            // military //
            case eObjectsMenu.MILITARY:
                menuArea = new Rect(menuPos, 6, menuSize, 74 + guiMgr.indexesMilitary.Count * 28);
                if (menuArea.Contains(Event.current.mousePosition))
                    guiMgr.mouseInGUI = true;
                guiMgr.DrawWindow(menuArea, string.Empty);
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 40, menuSize - 16, 28), "Military", true))
                {
                    objectsMenu = eObjectsMenu.NONE;
                }

                for (int i = 0; i < guiMgr.indexesMilitary.Count; i++)
                {
                    // Same row pattern over guiMgr.indexesMilitary.
                    if (GUI.Button(new Rect(menuPos + 10, 76 + gridY * 28, menuSize - 20, 28),
                        new GUIContent(string.Empty, "buildstructure tooltip/" + guiMgr.indexesMilitary[i]), guiMgr.blankButtonStyle))
                    {
                        guiMgr.controllerObj.GetComponent<ControlPlayer>().buildObj = AManager<ResourceManager>.getInstance().buildObjects[guiMgr.indexesMilitary[i]];
                        guiMgr.controllerObj.GetComponent<ControlPlayer>().StartDesigning(eDesignType.STRUCTURE);
                    }
                    guiMgr.DrawTextCenteredBlack(new Rect(menuPos + 10, 78 + gridY * 28, menuSize - 20, 28),
                        AManager<ResourceManager>.getInstance().buildObjects[guiMgr.indexesMilitary[i]].GetComponent<BuildStructure>().structureName);
                    gridY++;
                }
                break;

            // siegecraft //
            case eObjectsMenu.SIEGECRAFT:
                menuArea = new Rect(menuPos, 6, menuSize, 74 + guiMgr.indexesSiegecraft.Count * 28);
                if (menuArea.Contains(Event.current.mousePosition))
                    guiMgr.mouseInGUI = true;
                guiMgr.DrawWindow(menuArea, string.Empty);
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 40, menuSize - 16, 28), "Siegecraft", true))
                {
                    objectsMenu = eObjectsMenu.NONE;
                }

                for (int i = 0; i < guiMgr.indexesSiegecraft.Count; i++)
                {
                    // Same row pattern over guiMgr.indexesSiegecraft.
                    if (GUI.Button(new Rect(menuPos + 10, 76 + gridY * 28, menuSize - 20, 28),
                        new GUIContent(string.Empty, "buildstructure tooltip/" + guiMgr.indexesSiegecraft[i]), guiMgr.blankButtonStyle))
                    {
                        guiMgr.controllerObj.GetComponent<ControlPlayer>().buildObj = AManager<ResourceManager>.getInstance().buildObjects[guiMgr.indexesSiegecraft[i]];
                        guiMgr.controllerObj.GetComponent<ControlPlayer>().StartDesigning(eDesignType.STRUCTURE);
                    }
                    guiMgr.DrawTextCenteredBlack(new Rect(menuPos + 10, 78 + gridY * 28, menuSize - 20, 28),
                        AManager<ResourceManager>.getInstance().buildObjects[guiMgr.indexesSiegecraft[i]].GetComponent<BuildStructure>().structureName);
                    gridY++;
                }
                break;

            // lighting //
            case eObjectsMenu.LIGHTING:
                menuArea = new Rect(menuPos, 6, menuSize, 74 + guiMgr.indexesLighting.Count * 28);
                if (menuArea.Contains(Event.current.mousePosition))
                    guiMgr.mouseInGUI = true;
                guiMgr.DrawWindow(menuArea, string.Empty);
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 40, menuSize - 16, 28), "Lighting", true))
                {
                    objectsMenu = eObjectsMenu.NONE;
                }

                for (int i = 0; i < guiMgr.indexesLighting.Count; i++)
                {
                    // Same row pattern over guiMgr.indexesLighting.
                    if (GUI.Button(new Rect(menuPos + 10, 76 + gridY * 28, menuSize - 20, 28),
                        new GUIContent(string.Empty, "buildstructure tooltip/" + guiMgr.indexesLighting[i]), guiMgr.blankButtonStyle))
                    {
                        guiMgr.controllerObj.GetComponent<ControlPlayer>().buildObj = AManager<ResourceManager>.getInstance().buildObjects[guiMgr.indexesLighting[i]];
                        guiMgr.controllerObj.GetComponent<ControlPlayer>().StartDesigning(eDesignType.STRUCTURE);
                    }
                    guiMgr.DrawTextCenteredBlack(new Rect(menuPos + 10, 78 + gridY * 28, menuSize - 20, 28),
                        AManager<ResourceManager>.getInstance().buildObjects[guiMgr.indexesLighting[i]].GetComponent<BuildStructure>().structureName);
                    gridY++;
                }
                break;

            // decor //
            case eObjectsMenu.DECOR:
                menuArea = new Rect(menuPos, 6, menuSize, 74 + guiMgr.indexesDecor.Count * 28);
                if (menuArea.Contains(Event.current.mousePosition))
                    guiMgr.mouseInGUI = true;
                guiMgr.DrawWindow(menuArea, string.Empty);
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 40, menuSize - 16, 28), "Decor", true))
                {
                    objectsMenu = eObjectsMenu.NONE;
                }

                for (int i = 0; i < guiMgr.indexesDecor.Count; i++)
                {
                    if (GUI.Button(new Rect(menuPos + 10, 76 + gridY * 28, menuSize - 20, 28),
                        new GUIContent(string.Empty, "buildstructure tooltip/" + guiMgr.indexesDecor[i]), guiMgr.blankButtonStyle))
                    {
                        // In the Decor list, input is cleared for the rest of the frame before the
                        // structure design starts. The workshop, door, furniture, military,
                        // siegecraft and lighting lists do not do this.
                        UnityEngine.Input.ResetInputAxes();
                        guiMgr.controllerObj.GetComponent<ControlPlayer>().buildObj = AManager<ResourceManager>.getInstance().buildObjects[guiMgr.indexesDecor[i]];
                        guiMgr.controllerObj.GetComponent<ControlPlayer>().StartDesigning(eDesignType.STRUCTURE);
                    }
                    guiMgr.DrawTextCenteredBlack(new Rect(menuPos + 10, 78 + gridY * 28, menuSize - 20, 28),
                        AManager<ResourceManager>.getInstance().buildObjects[guiMgr.indexesDecor[i]].GetComponent<BuildStructure>().structureName);
                    gridY++;
                }
                break;
            case eObjectsMenu.STORAGE:
                // Storage has its own two-level menu. gridY is still 0 here, so its rows start at
                // the top.
                DrawStorageMenu(menuPos, menuSize, gridY);
                break;
        }
    }

    /// <summary>
    /// With storageMenu at NONE it lists the categories from storageMenuOrder. Otherwise it lists
    /// only the storage structures whose storageIndex matches the chosen category's number. gridY
    /// is the starting row for both lists.
    /// </summary>
    private void DrawStorageMenu(int menuPos, int menuSize, int gridY)
    {
        if (storageMenu == eStorageMenu.NONE)
        {

            // The height adds two rows to the category count: 10 categories give 68 + 12 * 28 =
            // 404. Rows are spaced 32 apart from y 84, so the tenth ends at 400, inside the
            // window's bottom at 410.
            Rect menuArea = new Rect(menuPos, 6, menuSize, 68 + (storageMenuOrder.Count + 2) * 28);
            if (menuArea.Contains(Event.current.mousePosition))
                guiMgr.mouseInGUI = true;
            guiMgr.DrawWindow(menuArea, string.Empty);

            // Returns to the Objects category list. It also resets storageMenu, so Storage reopens
            // on its category list, and cancels any placement.
            if (guiMgr.DrawButton(new Rect(menuPos + 8, 40, menuSize - 16, 28), "Storage", true))
            {
                objectsMenu = eObjectsMenu.NONE;
                storageMenu = eStorageMenu.NONE;
                guiMgr.controllerObj.GetComponent<ControlPlayer>().CancelDesigning(false);
            }

            string labelText = string.Empty;
            eStorageMenu nextStorageMenu = eStorageMenu.NONE;

            // labelText and nextStorageMenu are reassigned on every pass of the loop, so each
            // button gets only its own number's mapping.
            foreach (int i in storageMenuOrder)
            {
                switch (i)
                {
                    case 1:
                        labelText = "Food / Seed";
                        nextStorageMenu = eStorageMenu.FOOD;
                        break;
                    case 2:
                        labelText = "Wood";
                        nextStorageMenu = eStorageMenu.WOOD;
                        break;
                    case 3:
                        labelText = "Masonry";
                        nextStorageMenu = eStorageMenu.MASONRY;
                        break;
                    case 4:
                        labelText = "Metal";
                        nextStorageMenu = eStorageMenu.METAL;
                        break;
                    case 5:
                        labelText = "Wheat";
                        nextStorageMenu = eStorageMenu.WHEAT;
                        break;
                    case 6:
                        labelText = "Tools";
                        nextStorageMenu = eStorageMenu.TOOL;
                        break;
                    case 7:
                        labelText = "Weapons";
                        nextStorageMenu = eStorageMenu.WEAPON;
                        break;
                    case 8:
                        labelText = "Armor";
                        nextStorageMenu = eStorageMenu.ARMOR;
                        break;
                    case 9:
                        labelText = "Treasure";
                        nextStorageMenu = eStorageMenu.TREASURE;
                        break;
                    case 10:
                        labelText = "Miscellaneous";
                        nextStorageMenu = eStorageMenu.MISC;
                        break;
                    default:
                        labelText = "Unknown";
                        nextStorageMenu = eStorageMenu.NONE;
                        break;
                }

                if (guiMgr.DrawButton(new Rect(menuPos + 8, 84 + gridY * 32, menuSize - 16, 28), labelText))
                {
                    objectsMenu = eObjectsMenu.STORAGE;
                    // Takes effect on the next draw, which then shows that category's structures.
                    storageMenu = nextStorageMenu;
                }
                gridY++;
            }
        }
        else
        {
            string labelText = string.Empty;
            int storageItemIndex = 0;
            // Turns the chosen category back into the same number 1 to 10 used in
            // storageMenuOrder. That number selects the matching structures below. Unknown states
            // map to 0.
            switch (storageMenu)
            {
                case eStorageMenu.FOOD:
                    labelText = "Food / Seed";
                    storageItemIndex = 1;
                    break;
                case eStorageMenu.WOOD:
                    labelText = "Wood";
                    storageItemIndex = 2;
                    break;
                case eStorageMenu.MASONRY:
                    labelText = "Masonry";
                    storageItemIndex = 3;
                    break;
                case eStorageMenu.METAL:
                    labelText = "Metal";
                    storageItemIndex = 4;
                    break;
                case eStorageMenu.WHEAT:
                    labelText = "Wheat";
                    storageItemIndex = 5;
                    break;
                case eStorageMenu.TOOL:
                    labelText = "Tools";
                    storageItemIndex = 6;
                    break;
                case eStorageMenu.WEAPON:
                    labelText = "Weapons";
                    storageItemIndex = 7;
                    break;
                case eStorageMenu.ARMOR:
                    labelText = "Armor";
                    storageItemIndex = 8;
                    break;
                case eStorageMenu.TREASURE:
                    labelText = "Treasure";
                    storageItemIndex = 9;
                    break;
                case eStorageMenu.MISC:
                    labelText = "Miscellaneous";
                    storageItemIndex = 10;
                    break;
                default:
                    labelText = "Unknown";
                    storageItemIndex = 0;
                    break;
            }

            // Maps each matching structure to its position in guiMgr.indexesStorage, so the
            // tooltip key can be rebuilt from it. Add throws ArgumentException if two index
            // entries resolve to the same BuildStructure.
            Dictionary<BuildStructure, int> storages = new Dictionary<BuildStructure, int>();
            for (int i = 0; i < guiMgr.indexesStorage.Count; i++)
            {
                BuildStructure bs = AManager<ResourceManager>.getInstance().buildObjects[guiMgr.indexesStorage[i]].GetComponent<BuildStructure>();

                if (bs.storageIndex != storageItemIndex)
                    continue;

                storages.Add(bs, i);
            }

            // 79 + count * 28. With 4 matching structures the window is 191 tall. An empty
            // category still shows the header.
            Rect menuArea = new Rect(menuPos, 6, menuSize, 79 + storages.Count * 28);
            if (menuArea.Contains(Event.current.mousePosition))
                guiMgr.mouseInGUI = true;
            guiMgr.DrawWindow(menuArea, string.Empty);

            // Returns to the storage category list, staying in Storage, and cancels placement.
            if (guiMgr.DrawButton(new Rect(menuPos + 8, 40, menuSize - 16, 28), labelText, true))
            {
                objectsMenu = eObjectsMenu.STORAGE;
                storageMenu = eStorageMenu.NONE;
                guiMgr.controllerObj.GetComponent<ControlPlayer>().CancelDesigning(false);
            }


            foreach (KeyValuePair<BuildStructure, int> pair in storages)
            {
                BuildStructure bs = pair.Key;
                int i = pair.Value;
                // Same row layout as the other object lists. The tooltip key uses the resource
                // index, while buildObj is set from the structure's own transform.
                if (GUI.Button(new Rect(menuPos + 10, 76 + gridY * 28, menuSize - 20, 28),
                    new GUIContent(string.Empty, "buildstructure tooltip/" + guiMgr.indexesStorage[i]), guiMgr.blankButtonStyle))
                {
                    UnityEngine.Input.ResetInputAxes();
                    guiMgr.controllerObj.GetComponent<ControlPlayer>().buildObj = bs.transform;
                    guiMgr.controllerObj.GetComponent<ControlPlayer>().StartDesigning(eDesignType.STRUCTURE);
                }
                guiMgr.DrawTextCenteredBlack(new Rect(menuPos + 10, 78 + gridY * 28, menuSize - 20, 28),
                    bs.structureName);
                gridY++;
            }
        }
    }

    /// <summary>
    /// Draws the panel's title strip as a full-width button. A click closes the panel through
    /// MainMenus.designOpen and cancels designing, passing true instead of the false used by every
    /// other cancel in this class. It also resets the construction and farm choices and designMenu.
    /// objectsMenu, storageMenu and militaryMenu keep their values. The "Design" label is drawn
    /// only on passes where the strip was not clicked.
    /// </summary>
    private void CheckForDesignClose(int menuPos, int menuSize)
    {
        if (GUI.Button(new Rect(menuPos, 6, menuSize, 28), string.Empty, guiMgr.menuButtonStyle2))
        {
            GetComponent<MainMenus>().designOpen = false;
            guiMgr.controllerObj.GetComponent<ControlPlayer>().CancelDesigning(true);
            buildTypeChosen = false;
            farmTypeChosen = false;
            designMenu = eDesignMenu.NONE;
        }
        else guiMgr.DrawTextCenteredWhite(new Rect(menuPos, 9, menuSize, 28), "Design");
    }

    /// <summary>
    /// On BUILD it draws the category list. In a category it lists that category's material groups
    /// from blockList, using each group's default block. A click selects the block, starts BUILD
    /// designing, marks the material chosen, turns trim and pillars back on by clearing both
    /// "-less" flags, and requests a preview rebuild. The next DrawDesignMenu pass then shows the
    /// shape picker.
    /// </summary>
    public void ChooseBuildMaterial(int menuPos, int menuSize)
    {
        int gridY = 0;
        ControlPlayer player = guiMgr.controllerObj.GetComponent<ControlPlayer>();

        switch (designMenu)
        {
            // construction //
            case eDesignMenu.BUILD:
                // 244 tall fits five buttons at y 80 to 208. The caller draws the Construction
                // header at 38.
                Rect menuArea = new Rect(menuPos, 6, menuSize, 244);
                if (menuArea.Contains(Event.current.mousePosition))
                    guiMgr.mouseInGUI = true;
                guiMgr.DrawWindow(menuArea, string.Empty);
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 80, menuSize - 16, 28), "Terrain"))
                {
                    designMenu = eDesignMenu.Terrain;
                }
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 112, menuSize - 16, 28), "Walls"))
                {
                    designMenu = eDesignMenu.Walls;
                }
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 144, menuSize - 16, 28), "Flooring"))
                {
                    designMenu = eDesignMenu.Flooring;
                }
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 176, menuSize - 16, 28), "Roofing"))
                {
                    designMenu = eDesignMenu.Roofing;
                }
                if (guiMgr.DrawButton(new Rect(menuPos + 8, 208, menuSize - 16, 28), "Utility"))
                {
                    designMenu = eDesignMenu.Utility;
                }
                break;

            // walls //
            case eDesignMenu.Walls:
                // The height comes from the count left by the previous pass, and the count is then
                // rebuilt in the loop. If blockList has no WALLS entry the window is drawn and the
                // count stays 0, so the next pass draws a 76-tall empty window.
                menuArea = new Rect(menuPos, 6, menuSize, 48 + (buildMatCount + 1) * 28);
                if (menuArea.Contains(Event.current.mousePosition))
                    guiMgr.mouseInGUI = true;
                guiMgr.DrawWindow(menuArea, string.Empty);
                buildMatCount = 0;
                if (!blockList.ContainsKey(eConstructionType.WALLS))
                    break;
                foreach (KeyValuePair<string, BlockProperties.BlockGroup> pair in blockList[eConstructionType.WALLS])
                {
                    // gridY is incremented before drawing, so the first row sits at 42 + 28 = 70,
                    // just below the header at 38 to 66.
                    gridY++;
                    buildMatCount++;
                    BlockProperties prop = pair.Value.getDefault();
                    // The tooltip key is "constructionmaterial tooltip/" plus the default block's
                    // ID. The button has no text. The group's key is drawn over it as the label.
                    if (GUI.Button(new Rect(menuPos + 10, 42 + gridY * 28, menuSize - 20, 28),
                        new GUIContent(string.Empty, "constructionmaterial tooltip/" + prop.getID()), guiMgr.blankButtonStyle))
                    {
                        player.buildingMaterial = prop;
                        player.buildTile = prop.getID();
                        player.StartDesigning(eDesignType.BUILD);
                        buildTypeChosen = true;
                        player.buildingTrimless = false;
                        player.buildingPillarless = false;

                        updateCube = true;
                    }
                    guiMgr.DrawTextCenteredBlack(new Rect(menuPos, 46 + gridY * 28, menuSize, 24), pair.Key);
                }
                break;

            // terrain //
            case eDesignMenu.Terrain:
                // Same flow as Walls, over the TERRAIN groups.
                menuArea = new Rect(menuPos, 6, menuSize, 48 + (buildMatCount + 1) * 28);
                if (menuArea.Contains(Event.current.mousePosition))
                    guiMgr.mouseInGUI = true;
                guiMgr.DrawWindow(menuArea, string.Empty);
                buildMatCount = 0;
                if (!blockList.ContainsKey(eConstructionType.TERRAIN))
                    break;
                foreach (KeyValuePair<string, BlockProperties.BlockGroup> pair in blockList[eConstructionType.TERRAIN])
                {
                    gridY++;
                    buildMatCount++;
                    BlockProperties prop = pair.Value.getDefault();
                    if (GUI.Button(new Rect(menuPos + 10, 42 + gridY * 28, menuSize - 20, 28),
                        new GUIContent(string.Empty, "constructionmaterial tooltip/" + prop.getID()), guiMgr.blankButtonStyle))
                    {
                        player.buildingMaterial = prop;
                        player.buildTile = prop.getID();
                        player.StartDesigning(eDesignType.BUILD);
                        buildTypeChosen = true;
                        player.buildingTrimless = false;
                        player.buildingPillarless = false;

                        updateCube = true;
                    }
                    guiMgr.DrawTextCenteredBlack(new Rect(menuPos, 46 + gridY * 28, menuSize, 24), pair.Key);
                }
                break;

            // flooring //
            case eDesignMenu.Flooring:
                // Same flow as Walls, over the FLOORING groups.
                menuArea = new Rect(menuPos, 6, menuSize, 48 + (buildMatCount + 1) * 28);
                if (menuArea.Contains(Event.current.mousePosition))
                    guiMgr.mouseInGUI = true;
                guiMgr.DrawWindow(menuArea, string.Empty);
                buildMatCount = 0;
                if (!blockList.ContainsKey(eConstructionType.FLOORING))
                    break;
                foreach (KeyValuePair<string, BlockProperties.BlockGroup> pair in blockList[eConstructionType.FLOORING])
                {
                    gridY++;
                    buildMatCount++;
                    BlockProperties prop = pair.Value.getDefault();
                    if (GUI.Button(new Rect(menuPos + 10, 42 + gridY * 28, menuSize - 20, 28),
                        new GUIContent(string.Empty, "constructionmaterial tooltip/" + prop.getID()), guiMgr.blankButtonStyle))
                    {
                        player.buildingMaterial = prop;
                        player.buildTile = prop.getID();
                        player.StartDesigning(eDesignType.BUILD);
                        buildTypeChosen = true;
                        player.buildingTrimless = false;
                        player.buildingPillarless = false;

                        updateCube = true;
                    }
                    guiMgr.DrawTextCenteredBlack(new Rect(menuPos, 46 + gridY * 28, menuSize, 24), pair.Key);
                }
                break;

            // roofing //
            case eDesignMenu.Roofing:
                // Same flow as Walls, over the ROOFING groups.
                menuArea = new Rect(menuPos, 6, menuSize, 48 + (buildMatCount + 1) * 28);
                if (menuArea.Contains(Event.current.mousePosition))
                    guiMgr.mouseInGUI = true;
                guiMgr.DrawWindow(menuArea, string.Empty);
                buildMatCount = 0;
                if (!blockList.ContainsKey(eConstructionType.ROOFING))
                    break;
                foreach (KeyValuePair<string, BlockProperties.BlockGroup> pair in blockList[eConstructionType.ROOFING])
                {
                    gridY++;
                    buildMatCount++;
                    BlockProperties prop = pair.Value.getDefault();
                    if (GUI.Button(new Rect(menuPos + 10, 42 + gridY * 28, menuSize - 20, 28),
                        new GUIContent(string.Empty, "constructionmaterial tooltip/" + prop.getID()), guiMgr.blankButtonStyle))
                    {
                        player.buildingMaterial = prop;
                        player.buildTile = prop.getID();
                        player.StartDesigning(eDesignType.BUILD);
                        buildTypeChosen = true;
                        player.buildingTrimless = false;
                        player.buildingPillarless = false;

                        updateCube = true;
                    }
                    guiMgr.DrawTextCenteredBlack(new Rect(menuPos, 46 + gridY * 28, menuSize, 24), pair.Key);
                }
                break;

            // utility //
            case eDesignMenu.Utility:
                // Same flow as Walls, over the UTILITY groups.
                menuArea = new Rect(menuPos, 6, menuSize, 48 + (buildMatCount + 1) * 28);
                if (menuArea.Contains(Event.current.mousePosition))
                    guiMgr.mouseInGUI = true;
                guiMgr.DrawWindow(menuArea, string.Empty);
                buildMatCount = 0;
                if (!blockList.ContainsKey(eConstructionType.UTILITY))
                    break;
                foreach (KeyValuePair<string, BlockProperties.BlockGroup> pair in blockList[eConstructionType.UTILITY])
                {
                    gridY++;
                    buildMatCount++;
                    BlockProperties prop = pair.Value.getDefault();
                    if (GUI.Button(new Rect(menuPos + 10, 42 + gridY * 28, menuSize - 20, 28),
                        new GUIContent(string.Empty, "constructionmaterial tooltip/" + prop.getID()), guiMgr.blankButtonStyle))
                    {
                        player.buildingMaterial = prop;
                        player.buildTile = prop.getID();
                        player.StartDesigning(eDesignType.BUILD);
                        buildTypeChosen = true;
                        player.buildingTrimless = false;
                        player.buildingPillarless = false;

                        updateCube = true;
                    }
                    guiMgr.DrawTextCenteredBlack(new Rect(menuPos, 46 + gridY * 28, menuSize, 24), pair.Key);
                }
                break;
        }
    }

    /// <summary>
    /// Draws the scrollable crop list inside the FARM window. It has one 32-tall row per entry in
    /// guiMgr.indexesFarmingMats, with an icon, a shortened name and the stored amount. A click
    /// sets the controller's crop, starts FARM designing and sets farmTypeChosen, so the next pass
    /// shows the single header.
    /// </summary>
    public void ChooseFarmType(int menuPos, int menuSize)
    {
        int gridY = 0;
        // The view is 262 tall from y 68. The inner content is count * 32 tall, so scrolling only
        // starts once the rows exceed the view. 9 crops give 288.
        Rect scrollViewRect = new Rect(menuPos, 68, menuSize - 8, 262);
        Rect scrollViewRectInner = new Rect(0.0f, 0.0f, 200, guiMgr.indexesFarmingMats.Count * 32);
        // Coordinates inside the view are relative to it. BeginScrollView returns the updated
        // offset, which is stored for the next pass, and it must be paired with the EndScrollView
        // at the end.
        farmScrollPosition = GUI.BeginScrollView(scrollViewRect, farmScrollPosition, scrollViewRectInner);
        for (int i = 0; i < guiMgr.indexesFarmingMats.Count; i++)
        {
            if (GUI.Button(new Rect(10, 8 + gridY * 32, 206, 32), string.Empty, guiMgr.blankButtonStyle))
            {
                // cropType is the resource ID minus 30, so ID 35 would give crop type 5.
                guiMgr.controllerObj.GetComponent<ControlPlayer>().cropType = guiMgr.indexesFarmingMats[i] - 30;
                guiMgr.controllerObj.GetComponent<ControlPlayer>().StartDesigning(eDesignType.FARM);
                farmTypeChosen = true;
            }
            GUI.DrawTexture(new Rect(8, 4 + gridY * 32, 32, 32), Resource.FromID(guiMgr.indexesFarmingMats[i]).icon);
            string resName = Resource.FromID(guiMgr.indexesFarmingMats[i]).name;
            // Drops the last five characters, the length of "Seeds", whatever they are. An
            // 11-character name keeps its first 6 characters. A name shorter than five characters
            // makes Remove throw ArgumentOutOfRangeException.
            resName = resName.Remove(resName.Length - "Seeds".Length);
            guiMgr.DrawTextLeftBlack(new Rect(44, 14 + gridY * 32, 142, 24), resName);
            // The right-aligned figure is ResourceManager.materials at the same resource ID,
            // converted with ToString.
            guiMgr.DrawTextRightBlack(new Rect(58, 14 + gridY * 32, 152, 24), AManager<ResourceManager>.getInstance().materials[guiMgr.indexesFarmingMats[i]].ToString());
            gridY++;
        }
        GUI.EndScrollView();
    }

    /// <summary>
    /// Draws the Military submenu by militaryMenu. State 0 is a 134-tall list with Guard Positions
    /// at y 72 and Patrol Routes at y 100. States 1 and 2 show only a header while placing. These
    /// windows are titled "Design", unlike the untitled windows elsewhere in this class.
    /// </summary>
    public void MilitaryDesign(int menuPos, int menuSize)
    {
        if (militaryMenu == 0)
        {
            Rect menuArea = new Rect(menuPos, 6, menuSize, 134);
            if (menuArea.Contains(Event.current.mousePosition))
                guiMgr.mouseInGUI = true;
            guiMgr.DrawWindow(menuArea, "Design");
            // As in the object lists, an invisible button plus a separate centred label. A click
            // moves to state 1 and starts GUARD designing.
            if (GUI.Button(new Rect(menuPos + 10, 72, menuSize - 20, 28), string.Empty, guiMgr.blankButtonStyle))
            {
                militaryMenu = 1;
                guiMgr.controllerObj.GetComponent<ControlPlayer>().StartDesigning(eDesignType.GUARD);
            }
            guiMgr.DrawTextCenteredBlack(new Rect(menuPos + 10, 74, menuSize - 20, 28), "Guard Positions");
            if (GUI.Button(new Rect(menuPos + 10, 100, menuSize - 20, 28), string.Empty, guiMgr.blankButtonStyle))
            {
                militaryMenu = 2;
                guiMgr.controllerObj.GetComponent<ControlPlayer>().StartDesigning(eDesignType.PATROL);
            }
            guiMgr.DrawTextCenteredBlack(new Rect(menuPos + 10, 102, menuSize - 20, 28), "Patrol Routes");

            // Drawn after the list so it sits at the top. Leaving Military cancels designing and
            // resets militaryMenu to 0, so the list shows next time.
            if (guiMgr.DrawButton(new Rect(menuPos + 8, 38, menuSize - 16, 28), "Military"))
            {
                designMenu = eDesignMenu.NONE;
                guiMgr.controllerObj.GetComponent<ControlPlayer>().CancelDesigning(false);
                militaryMenu = 0;
            }
        }
        else if (militaryMenu == 1)
        {
            Rect menuArea = new Rect(menuPos, 6, menuSize, 68);
            if (menuArea.Contains(Event.current.mousePosition))
                guiMgr.mouseInGUI = true;
            guiMgr.DrawWindow(menuArea, "Design");
            // Goes back to the military list (state 0) and cancels placement. designMenu stays
            // MILITARY.
            if (guiMgr.DrawButton(new Rect(menuPos + 8, 38, menuSize - 16, 32), "Guard Positions"))
            {
                militaryMenu = 0;
                guiMgr.controllerObj.GetComponent<ControlPlayer>().CancelDesigning(false);
            }
        }
        else if (militaryMenu == 2)
        {
            Rect menuArea = new Rect(menuPos, 6, menuSize, 68);
            if (menuArea.Contains(Event.current.mousePosition))
                guiMgr.mouseInGUI = true;
            guiMgr.DrawWindow(menuArea, "Design");
            // Same as the guard header, for patrol routes.
            if (guiMgr.DrawButton(new Rect(menuPos + 8, 38, menuSize - 16, 32), "Patrol Routes"))
            {
                militaryMenu = 0;
                guiMgr.controllerObj.GetComponent<ControlPlayer>().CancelDesigning(false);
            }
        }
    }

    /// <summary>
    /// Steps the menu back one level when the cancel key is reported. From NONE it closes the
    /// panel. From a construction category it first leaves the shape picker, then goes back to the
    /// category list. From FARM it first leaves the picked crop, then goes to the base list. Every
    /// other state, including MATURE, CLEARCUT and any Objects or Military submenu, jumps straight
    /// to NONE. It changes only menu state and calls no ControlPlayer method.
    /// </summary>
    public void CheckCancelHotkey()
    {
        if (AManager<Options>.getInstance().GetCancelKey())
        {
            switch (designMenu)
            {
                case eDesignMenu.NONE:
                    GetComponent<MainMenus>().designOpen = false;
                    break;
                case eDesignMenu.Flooring:
                case eDesignMenu.Terrain:
                case eDesignMenu.Roofing:
                case eDesignMenu.Utility:
                case eDesignMenu.Walls:
                    if (buildTypeChosen)
                        buildTypeChosen = false;
                    else designMenu = eDesignMenu.BUILD;
                    break;
                case eDesignMenu.FARM:
                    if (farmTypeChosen)
                        farmTypeChosen = false;
                    else designMenu = eDesignMenu.NONE;
                    break;
                default:
                    designMenu = eDesignMenu.NONE;
                    break;
            }
            // Clears input for the rest of the frame, so one cancel press is not also handled by
            // other code this frame.
            UnityEngine.Input.ResetInputAxes();
        }
    }
}
