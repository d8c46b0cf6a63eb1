/*
 * A patrol point marker. While unplaced, it rechecks every frame whether its block can hold a
 * point and tints itself blue or red to match. Once placed, it shows its 1-based index on screen.
 * When selected, its window edits the route's guard count, allowed unit kinds and loop mode, steps
 * to neighbouring points, or returns to route designing. PatrolRoute.AddPatrolPoint reads position
 * from here and sets route and index.
 */
using UnityEngine;

public class PatrolSelector : MonoBehaviour, IGUIWindow
{
    /// <summary>
    /// canPlace holds the last placement result; placed stops the per-frame checks and enables the
    /// label.
    /// </summary>
    public bool canPlace = false;
    public bool placed = false;
    public Timber_and_Stone.Coordinate position;
    public Timber_and_Stone.PatrolRoute route;
    /// <summary>
    /// The marker's 1-based position in route.patrolPoints.
    /// </summary>
    public int index;
    public Transform line;

    public void Init(bool blue)
    {
        if (blue)
        {
            RenderBlue();
        }
        animation.CrossFade("cone");
    }

    public void RenderBlue()
    {
        Renderer[] renderer = GetComponentsInChildren<Renderer>();
        foreach (Renderer rend in renderer)
        {
            rend.material = AManager<DesignManager>.getInstance().highlightTextureBlue;
        }

        // Set after the loop, so the route line ends with the guard material even if it is among
        // the children given the blue highlight.
        line.GetComponent<Renderer>().material = AManager<DesignManager>.getInstance().guardTexture;
    }

    /// <summary>
    /// Unlike RenderBlue, leaves the line's material unchanged.
    /// </summary>
    public void RenderRed()
    {
        Renderer[] renderer = GetComponentsInChildren<Renderer>();
        foreach (Renderer rend in renderer)
        {
            rend.material = AManager<DesignManager>.getInstance().highlightTextureRed;
        }
    }

    void Update()
    {
        if (!placed)
            CheckPlacement();
    }

    public void CheckPlacement()
    {
        position = Timber_and_Stone.Coordinate.FromWorld(this.transform.position);
        // Reads the block ID below the marker and the ID in its own cell.
        int valueMaterial = AManager<ChunkManager>.getInstance().GetBlock(Timber_and_Stone.Coordinate.FromChunkBlock(position.chunk, position.block) + Timber_and_Stone.Vector3i.down).properties.getID();
        int containedMaterial = AManager<ChunkManager>.getInstance().GetBlock(Timber_and_Stone.Coordinate.FromChunkBlock(position.chunk, position.block)).properties.getID();
        // Checks run in order, and the first match tints red: an ID below 1 underneath or a
        // negative ID in the cell, then ID 63 or 64 underneath, then a work designation on the
        // cell or the one below.
        if (valueMaterial < 1 || containedMaterial < 0)
        {
            // Ground is air, not placeable
            RenderRed();
            canPlace = false;
        }
        else if (valueMaterial == 63 || valueMaterial == 64)
        {
            // blocking surface
            RenderRed();
            canPlace = false;
        }
        else if (AManager<DesignManager>.getInstance().isBlockDesignatedForWork(position) || AManager<DesignManager>.getInstance().isBlockDesignatedForWork(position + new Timber_and_Stone.Vector3i(0, -1, 0)))
        {
            // Other design structure exist
            RenderRed();
            canPlace = false;
        }
        else
        {
            // Recolours only on a change from not placeable to placeable, while each red case
            // reapplies its material every frame.
            if (canPlace == false)
            {
                RenderBlue();
                canPlace = true;
            }
        }
    }

    void OnGUI()
    {
        // No label is drawn before placement or while the route line is hidden.
        if (!placed || !line.GetComponent<Renderer>().enabled)
            return;
        // Viewport y grows upward and GUI y downward, hence Screen.height minus; the 30×30 box is
        // centred on a point 0.7 above the marker.
        Vector3 screenPos = Camera.main.WorldToViewportPoint(this.transform.position + new Vector3(0f, 0.7f, 0f));
        AManager<GUIManager>.getInstance().DrawTextCenteredWhite(new Rect(Screen.width * screenPos.x - 15f, Screen.height - Screen.height * screenPos.y - 15f, 30f, 30f), "" + index);
    }
    public void GUIwindow()
    {
        // When designations are hidden, the marker is deselected instead of drawn.
        if (!AManager<Timber_and_Stone.DesignationManager>.getInstance().showingDesignations)
        {
            AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().selectedObject = null;
            return;
        }
        GUIManager guiMngr = AManager<GUIManager>.getInstance();
        GUI.skin = guiMngr.skin;
        Vector3 screenPos = Camera.main.WorldToViewportPoint(this.transform.position);
        Rect subWindow = new Rect(Screen.width * screenPos.x + 20f, Screen.height - Screen.height * screenPos.y, 412f, 164f);
        guiMngr.DrawWindow(subWindow, "Patrol Route  (Point " + index + " of " + route.patrolPoints.Count + ")", false);
        if (subWindow.Contains(Event.current.mousePosition))
            AManager<GUIManager>.getInstance().mouseInGUI = true;

        // The buttons keep guards between 1 and 8, narrower than the setter's floor of 0; pressing
        // minus at 1 leaves it at 1.
        if (GUI.Button(new Rect(subWindow.xMin + 94f, subWindow.yMin + 33f, 18f, 18f), "", guiMngr.minusButtonStyle))
            route.maxWorkers = Mathf.Max(1, route.maxWorkers - 1);
        if (GUI.Button(new Rect(subWindow.xMin + 138f, subWindow.yMin + 33f, 18f, 18f), "", guiMngr.plusButtonStyle))
            route.maxWorkers = Mathf.Min(route.maxWorkers + 1, 8);
        guiMngr.DrawTextLeftBlack(new Rect(subWindow.xMin + 16f, subWindow.yMin + 34f, 100f, 22f), "Guards:");
        guiMngr.DrawTextCenteredWhite(new Rect(subWindow.xMin + 118f, subWindow.yMin + 34f, 18f, 22f), route.maxWorkers.ToString());
        guiMngr.DrawCheckBox(new Rect(subWindow.xMin + 178f, subWindow.yMin + 34f, 108f, 22f), "Infantry", ref route.allowInfantry);
        guiMngr.DrawCheckBox(new Rect(subWindow.xMin + 290f, subWindow.yMin + 34f, 108f, 22f), "Archers", ref route.allowArchers);
        // Keeps the old loop mode, so paths are recomputed only when a radio button actually
        // changed it.
        bool tmp = route.loop;
        guiMngr.DrawTextLeftBlack(new Rect(subWindow.xMin + 16f, subWindow.yMin + 34f + 24f, 150f, 22f), "Route Path:");
        if (guiMngr.DrawRadioButton(new Rect(subWindow.xMin + 178f, subWindow.yMin + 34f + 24f, 108f, 22f), "Loop", route.loop))
            route.loop = true;
        if (guiMngr.DrawRadioButton(new Rect(subWindow.xMin + 290f, subWindow.yMin + 34f + 24f, 118f, 22f), "PingPong", !route.loop))
            route.loop = false;
        if (tmp != route.loop)
            route.UpdatePaths();

        if (guiMngr.DrawButton(new Rect(subWindow.x + 70f, subWindow.yMax - 64f, 134f, 28f), "Previous"))
        {
            // Because index is 1-based, index - 2 is the previous point's list slot: point 3
            // selects patrolPoints[1], which is point 2, and point 1 wraps to the last point.
            if (index > 1)
                AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().selectedObject = route.patrolPoints[index - 2].markerObj.GetComponent<MonoBehaviour>();
            else
                AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().selectedObject = route.patrolPoints[route.patrolPoints.Count - 1].markerObj.GetComponent<MonoBehaviour>();
        }
        if (guiMngr.DrawButton(new Rect(subWindow.x + 208f, subWindow.yMax - 64f, 134f, 28f), "Next"))
        {
            // For a 1-based index, patrolPoints[index] is the next point; the last point wraps to
            // the first.
            if (index < route.patrolPoints.Count)
                AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().selectedObject = route.patrolPoints[index].markerObj.GetComponent<MonoBehaviour>();
            else
                AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().selectedObject = route.patrolPoints[0].markerObj.GetComponent<MonoBehaviour>();
        }

        if (guiMngr.DrawButton(new Rect(subWindow.x + 60f, subWindow.yMax - 34f, subWindow.width - 120f, 28f), "Edit Route"))
        {
            // Deselects the marker, enters patrol designing with this route as the one being
            // edited, and shows designations.
            AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().selectedObject = null;
            AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().StartDesigning(eDesignType.PATROL);
            AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().patrolroute = route;
            AManager<Timber_and_Stone.DesignationManager>.getInstance().ShowDesignations();
        }
    }
}
