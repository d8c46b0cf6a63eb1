/*
 * Represents a livestock zone as a set of chunk/block coordinates. Adding a coordinate paints it
 * with the livestock colour. While designations are shown, a window near the zone offers a Remove
 * button, which clears each block's livestock flag, unsets its colour, drops the zone from the
 * livestock list and destroys the object. The zone saves to and loads from one slash-separated
 * line, and the two methods must keep the same field order.
 */
using UnityEngine;
using System.Collections.Generic;
using Timber_and_Stone;

public class LivestockDesignation : ADesignation, IGUIWindow
{
    public void GUIwindow()
    {
        // When designations are hidden, the zone clears the player's selection and draws nothing.
        if (!DesignationManager.getInstance().showingDesignations)
        {
            WorldManager.getInstance().controllerObj.GetComponent<ControlPlayer>().selectedObject = null;
            return;
        }

        GUIManager iGUI = GUIManager.getInstance();
        GUI.skin = iGUI.skin;

        // Setup GUI window position.
        Vector3 vP = Camera.main.WorldToViewportPoint(this.transform.position);
        // The window sits 20px right of the zone's screen point, and y is flipped because GUI y
        // grows downward; at viewport (0.5, 0.5) on 1920x1080 this gives (980, 540).
        Rect rWin = new Rect(Screen.width * vP.x + 20f, Screen.height - Screen.height * vP.y, 262f, 76f);

        // This tells the shared GUIManager that the cursor is over this window.
        if (rWin.Contains(Event.current.mousePosition))
        {
            GUIManager.getInstance().mouseInGUI = true;
        }

        // Draw our background and information.
        iGUI.DrawWindow(rWin, "Livestock Designation", false);

        // Draw Button to Remove Designation
        if (iGUI.DrawButton(new Rect(rWin.xMin + 16f, rWin.yMax - 36f, rWin.width - 32f, 28f), "Remove"))
        {
            RemoveDesignation();
            // The selection is cleared because the selected object has just been destroyed.
            WorldManager.getInstance().controllerObj.GetComponent<ControlPlayer>().selectedObject = null;
        }
    }

    public LivestockDesignation() : base()
    {

    }

    public override void AddCoordinate(Coordinate coord)
    {
        base.AddCoordinate(coord);
        // The base call stores the coordinate, and Set then colours that cell.
        DesignationManager.getInstance().Set(coord, DesignationManager.LivestockColor);
    }

    public void RemoveDesignation()
    {
        // Remove any notational data that may be in chunks associated with this designation.
        for (int i = 0; i < this.coordinates.Count; i++)
        {
            Vector3 chunkpos = this.coordinates[i].chunk;
            Vector3 blockpos = this.coordinates[i].block;

            // This indexes the chunk array by the coordinate's chunk vector cast to int, then
            // clears the isLivestock flag on that block.
            ChunkManager.getInstance().chunkArray[(int)chunkpos.x, (int)chunkpos.y, (int)chunkpos.z].blocks[(int)blockpos.x, (int)blockpos.y, (int)blockpos.z].isLivestock = false;

            DesignationManager.getInstance().Unset(this.coordinates[i]);
        }

        // Remove from Container.
        DesignManager.getInstance().livestockZones.Remove(this.transform);

        // Destroy GameObject.
        Destroy(this.gameObject);
    }

    #region Save/Load Methods

    /// <summary>
    /// The line holds position x/y/z, scale x/y/z, the coordinate count, then every block as x,y,z,
    /// then every chunk as x,y,z, each followed by a slash.
    /// </summary>
    public string GetLivestockSaveLine()
    {
        string saveline = string.Empty;

        // Add the transform information to the line.
        saveline += this.transform.position.x + "/" + this.transform.position.y + "/" + this.transform.position.z + "/";
        saveline += this.transform.localScale.x + "/" + this.transform.localScale.y + "/" + this.transform.localScale.z + "/";

        // Add the count of coordinates to the line.
        saveline += string.Empty + this.coordinates.Count + "/";

        // Add the block list, then the chunk list, to the line.
        string chunklist = string.Empty;
        // Chunks are gathered separately and appended afterwards, so all blocks come before all
        // chunks; two coordinates give 7 + 2 + 2 fields.
        for (int i = 0; i < this.coordinates.Count; i++)
        {
            saveline += string.Empty + this.coordinates[i].block.x + "," + this.coordinates[i].block.y + "," + this.coordinates[i].block.z + "/";
            chunklist += string.Empty + this.coordinates[i].chunk.x + "," + this.coordinates[i].chunk.y + "," + this.coordinates[i].chunk.z + "/";
        }
        saveline += chunklist;

        return saveline;
    }

    public void LoadLivestockLine(string line)
    {
        // The trailing slash leaves an empty last element, which the indexing below never reads.
        string[] linedata = line.Split("/"[0]);

        // Set the Transform Properties
        this.transform.position = new Vector3(float.Parse(linedata[0]), float.Parse(linedata[1]), float.Parse(linedata[2]));
        this.transform.localScale = new Vector3(float.Parse(linedata[3]), float.Parse(linedata[4]), float.Parse(linedata[5]));

        // Create our lists.
        int count = int.Parse(linedata[6]);
        List<Vector3> blocks = new List<Vector3>();
        for (int i = 0; i < count; i++)
        {
            // Block i is at index 7 + i, after the six transform fields and the count.
            string[] blockdata = linedata[7 + i].Split(","[0]);
            blocks.Add(new Vector3(int.Parse(blockdata[0]), int.Parse(blockdata[1]), int.Parse(blockdata[2])));
        }

        // Apply our lists.
        for (int i = 0; i < count; i++)
        {
            // Chunk i follows all the blocks at index 7 + count + i and pairs with blocks[i].
            // Coordinates are added directly rather than through AddCoordinate, so no colours are
            // set here.
            string[] chunkdata = linedata[7 + count + i].Split(","[0]);
            this.coordinates.Add(Coordinate.FromChunkBlock(new Vector3(int.Parse(chunkdata[0]), int.Parse(chunkdata[1]), int.Parse(chunkdata[2])), blocks[i]));
        }
    }

    #endregion
}
