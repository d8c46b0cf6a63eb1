/*
 * A placeable guard post that keeps a pool of guard slots, checks whether its current spot can
 * take it, and draws a highlight over the reachable blocks within its radius. While not placed,
 * Update calls CheckPlacement every frame, which tints the HIGHLIGHT child blue or red and sets
 * canPlace. UpdateRadiusMesh marks the post placed, rebuilds the slots so assigned units drop
 * their task, and collects a diamond of coordinates around coordinate. It then shifts or drops
 * each coordinate by its neighbouring blocks and writes one box per coordinate into the CHUNKMESH
 * child through CreateVoxelMesh. GUIwindow draws the panel that changes radius and guard count and
 * can remove the post.
 */
using UnityEngine;
using System.Collections.Generic;

using Timber_and_Stone;
using Timber_and_Stone.Tasks;

public class GuardPoint : MonoBehaviour, IGUIWindow {

	/// <summary>
	/// One WorkGuardPosition per guard slot, holding a unit when occupied; its count is the guard
	/// limit, so maxGuards both reads and resizes this list.
	/// </summary>
	public List<WorkGuardPosition> work { get; private set; }
	
	public Coordinate coordinate;
	public int radius;
	public List<Coordinate> radiusCoords = new List<Coordinate>();

	public int maxGuards
	{
		get {return work.Count;}
		// Negative values clamp to zero, growth appends empty slots, and shrinking removes slots
		// from the end, interrupting any unit in a removed slot; going from 3 to 1 removes the
		// slots at index 2 then 1.
		set
		{
			if (value < 0)
				value = 0;
			while (value > work.Count)
				work.Add(new WorkGuardPosition(null, this));
			while (work.Count > value)
			{
				WorkGuardPosition wgp = work[work.Count - 1];
				if (wgp.unit != null)
					wgp.unit.interruptTask();
				work.RemoveAt(work.Count - 1);
			}
		}
	}
	public bool allowInfantry = true;
	public bool allowArchers = true;

	public bool canPlace;
	public bool placed;

	public List<Vector3> newVertices = new List<Vector3>();
	public List<int> newTriangles = new List<int>();
	
	void Awake()
	{
		// The list must exist before maxGuards is set, because the setter reads work.Count; the
		// post starts with one empty slot.
		work = new List<WorkGuardPosition>();
		maxGuards = 1;
		
	}
	// Update is called once per frame
	void Update ()
	{
		if(!placed)
			CheckPlacement();
	}

	public void CheckPlacement()
	{
		// Samples at a point offset 0.1 on x and z from the transform, the same offset
		// UpdateRadiusMesh uses as its mesh origin.
		Coordinate loc = Coordinate.FromWorld(transform.position + new Vector3(0.1f,0,0.1f));
		int blockID = AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(loc.chunk,loc.block)).properties.getID();
		int blockAboveID = AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(loc.chunk,loc.block) + Vector3i.up).properties.getID();
		
		// if there is no solid block to stand on ...
		if (blockID < 1 || blockAboveID < 0)
		{

			RenderRed();
			canPlace = false;
		}
		else if (blockID == 63 || blockID == 64)
		{
			// These two block IDs are rejected the same way as a missing floor.
			RenderRed();
			canPlace = false;
		}
		else
		{
			// Placement also fails if the floor block or the block above it is already designated
			// for work.
			if(!AManager<DesignManager>.getInstance().isBlockDesignatedForWork(loc) && !AManager<DesignManager>.getInstance().isBlockDesignatedForWork(loc + new Vector3i(0,1,0)))
			{
				// render the construction a constructable color
				if(canPlace == false)
				{
					// The blue material is only set on the change from invalid to valid, so it is
					// not reassigned every frame while the spot stays valid.
					RenderBlue();
					canPlace = true;
				}
			}
			else
			{
				RenderRed();
				canPlace = false;
			}
			
		}
	}

	public void RenderBlue()
	{
		transform.FindChild("HIGHLIGHT").GetComponent<Renderer>().material = AManager<DesignManager>.getInstance().highlightTextureBlue;
	}
	public void RenderRed()
	{
		transform.FindChild("HIGHLIGHT").GetComponent<Renderer>().material = AManager<DesignManager>.getInstance().highlightTextureRed;
	}

	public void UpdateRadiusMesh()
	{
		// Setting placed stops Update from calling CheckPlacement; coordinate and radius must be
		// set before this runs. The slot count is kept but every slot is replaced, so assigned
		// guards are interrupted on each radius change.
		placed = true;
		int max = maxGuards;
		foreach (WorkGuardPosition wgp in work)
		{
			if (wgp.unit != null)
				wgp.unit.interruptTask();
		}
		work.Clear();
		for(int i = 0; i < max; i++)
		{
			work.Add(new WorkGuardPosition(null,this));
		}
		Transform ch = transform.FindChild("CHUNKMESH");
		// Reading mesh gives this filter its own instance, so the sharedMesh fetched next is that
		// same cleared instance.
		ch.GetComponent<MeshFilter>().mesh.Clear();
		Mesh m = ch.GetComponent<MeshFilter>().sharedMesh;
		
		newVertices.Clear();
		newTriangles.Clear();
		// Each coordinate's world position is measured from s, so vertices end up local to this
		// object.
		Vector3 s = transform.position + new Vector3(0.1f,0,0.1f);
		
		radiusCoords.Clear();

		// Collects every x/z offset within Manhattan distance radius: for each z, x runs from
		// radius-|z| down to |z|-radius. Radius 2 gives rows of 1, 3, 5, 3, 1, so 13 coordinates;
		// radius 0 gives only coordinate. The offset is built as (z,0,x).
		for (int z = -radius; z <= radius; z++)
		{
			int depth = (Mathf.Abs(z)-radius);
			int depth2 = (radius-Mathf.Abs(z));
			for (int x = depth2; x >= depth; x--)
			{
				radiusCoords.Add(Coordinate.FromChunkBlock(coordinate.chunk,coordinate.block+new Vector3(z,0,x)));
			}

		}
		
		
		// Coordinates to drop are gathered here and removed after the loop, so indices stay stable
		// while entries are rewritten in place.
		List<Coordinate> temp = new List<Coordinate>();
		
		
		for(int i = 0; i < radiusCoords.Count; i++){
			int IDbase =  AManager<ChunkManager>.getInstance().GetBlock(radiusCoords[i]).properties.getID();
			int IDup =  AManager<ChunkManager>.getInstance().GetBlock(radiusCoords[i]+new Vector3i(0,1,0)).properties.getID();   
			int IDup2 =  AManager<ChunkManager>.getInstance().GetBlock(radiusCoords[i]+new Vector3i(0,2,0)).properties.getID();   
			int IDdown =  AManager<ChunkManager>.getInstance().GetBlock(radiusCoords[i]+new Vector3i(0,-1,0)).properties.getID();   
			
			// A base block with one of these three IDs drops the coordinate.
			if(IDbase == 62 || IDbase == 64 || IDbase == 98)
			{
				temp.Add(radiusCoords[i]);
			}
			else
			{
				// An empty base is kept only if the block below is not empty, and then is rebuilt
				// with Vector3.down added to its chunk part.
				if(IDbase == 0)
				{
					if(IDdown != 0){
						radiusCoords[i] = Coordinate.FromChunkBlock(radiusCoords[i].chunk+Vector3.down,radiusCoords[i].block);
					}else
					{
						temp.Add(radiusCoords[i]);
						continue;
					}
				}
				// IDup and IDup2 were read from the unshifted coordinate. If the block above is
				// not empty, the coordinate survives only when two above is empty, rebuilt with
				// Vector3.up added to its chunk part.
				if(IDup != 0) {
					if(IDup2 == 0){
						radiusCoords[i] = Coordinate.FromChunkBlock(radiusCoords[i].chunk+Vector3.up,radiusCoords[i].block);
						
					}else
					{
						temp.Add(radiusCoords[i]);
						continue;
					}
				}
			}
		}
		foreach(Coordinate t in temp)
		{
			radiusCoords.Remove(t);
		}
		
		foreach(Coordinate coord in radiusCoords)
		{
			// Every remaining coordinate gets five faces; no bottom face is built.
			CreateVoxelMesh(coord.world - s, true, true, true,  true, true);
		}
		
		// Vertices are assigned before triangles so every triangle index already points inside the
		// vertex array.
		m.vertices = newVertices.ToArray();
		m.triangles = newTriangles.ToArray();
		m.RecalculateNormals();
		m.RecalculateBounds();
	}
	
	/// <summary>
	/// Appends one quad per requested face of a 0.2 block, padded 0.01 outward on each side (from
	/// -0.01 to 0.21) so it sits just outside the block. The order vertices are added per face sets
	/// the triangle winding.
	/// </summary>
	public void CreateVoxelMesh(Vector3 position, bool top, bool front, bool back, bool left, bool right)
	{
		if(top){
			Vector3 a = new Vector3(-0.01f,0.21f,-0.01f) + position;
			Vector3 b = new Vector3(-0.01f,0.21f,0.21f) + position;
			Vector3 c = new Vector3(0.21f,0.21f,0.21f) + position;
			Vector3 d = new Vector3(0.21f,0.21f,-0.01f) + position;
			
			newVertices.Add(a);
			newVertices.Add(b);
			newVertices.Add(c);
			newVertices.Add(d);
			
			// a0 is the count after the four new vertices, so a0-4..a0-1 are this face's vertices;
			// the first face of an empty mesh gives triangles 0,1,2 and 2,3,0.
			int a0 = newVertices.Count;
			newTriangles.Add(a0-4);
			newTriangles.Add(a0-3);
			newTriangles.Add(a0-2);
			
			newTriangles.Add(a0-2);
			newTriangles.Add(a0-1);
			newTriangles.Add(a0-4);
		}
		if(front){
			
			Vector3 a = new Vector3(-0.01f,0.21f,-0.01f) + position;
			Vector3 b = new Vector3(0.21f,0.21f,-0.01f) + position;
			Vector3 c = new Vector3(-0.01f,-0.01f,-0.01f) + position;
			Vector3 d = new Vector3(0.21f,-0.01f,-0.01f) + position;
			
			newVertices.Add(c);
			newVertices.Add(a);
			newVertices.Add(b);
			newVertices.Add(d);
			
			int a0 = newVertices.Count;
			newTriangles.Add(a0-4);
			newTriangles.Add(a0-3);
			newTriangles.Add(a0-2);
			
			newTriangles.Add(a0-2);
			newTriangles.Add(a0-1);
			newTriangles.Add(a0-4);
		}
		if(back){
			
			Vector3 a = new Vector3(-0.01f,0.21f,0.21f) + position;
			Vector3 b = new Vector3(0.21f,0.21f,0.21f) + position;
			Vector3 c = new Vector3(-0.01f,-0.01f,0.21f) + position;
			Vector3 d = new Vector3(0.21f,-0.01f,0.21f) + position;
			
			newVertices.Add(d);
			newVertices.Add(b);
			newVertices.Add(a);
			newVertices.Add(c);
			
			int a0 = newVertices.Count;
			newTriangles.Add(a0-4);
			newTriangles.Add(a0-3);
			newTriangles.Add(a0-2);
			
			newTriangles.Add(a0-2);
			newTriangles.Add(a0-1);
			newTriangles.Add(a0-4);
		}
		if(left){
			
			Vector3 a = new Vector3(-0.01f,0.21f,-0.01f) + position;
			Vector3 b = new Vector3(-0.01f,0.21f,0.21f) + position;
			Vector3 c = new Vector3(-0.01f,-0.01f,-0.01f) + position;
			Vector3 d = new Vector3(-0.01f,-0.01f,0.21f) + position;
			
			newVertices.Add(d);
			newVertices.Add(b);
			newVertices.Add(a);
			newVertices.Add(c);
			
			int a0 = newVertices.Count;
			newTriangles.Add(a0-4);
			newTriangles.Add(a0-3);
			newTriangles.Add(a0-2);
			
			newTriangles.Add(a0-2);
			newTriangles.Add(a0-1);
			newTriangles.Add(a0-4);
		}
		if(right){
			
			Vector3 a = new Vector3(0.21f,0.21f,0.21f) + position;
			Vector3 b = new Vector3(0.21f,0.21f,-0.01f) + position;
			Vector3 c = new Vector3(0.21f,-0.01f,0.21f) + position;
			Vector3 d = new Vector3(0.21f,-0.01f,-0.01f) + position;
			
			newVertices.Add(d);
			newVertices.Add(b);
			newVertices.Add(a);
			newVertices.Add(c);
			
			int a0 = newVertices.Count;
			newTriangles.Add(a0-4);
			newTriangles.Add(a0-3);
			newTriangles.Add(a0-2);
			
			newTriangles.Add(a0-2);
			newTriangles.Add(a0-1);
			newTriangles.Add(a0-4);
		}
	}


    public void GUIwindow()
    {
        // With designations hidden, the selection is cleared and nothing is drawn.
        if (!AManager<DesignationManager>.getInstance().showingDesignations)
        {
            WorldManager.getInstance().controllerObj.GetComponent<ControlPlayer>().selectedObject = null;
            return;
        }

        var gui = GUIManager.getInstance();

        GUI.skin = gui.skin;

        var vpPos = Camera.main.WorldToViewportPoint(transform.position);
        // Viewport y grows upward while GUI y grows downward, hence Screen.height minus the scaled
        // y; the window sits 20 px right of the post.
        var rect = new Rect(Screen.width * vpPos.x + 20, Screen.height - Screen.height * vpPos.y, 320, 120);

        gui.DrawWindow(rect, "Guard Position", false);

        if (rect.Contains(Event.current.mousePosition))
        {
            GUIManager.getInstance().mouseInGUI = true;
        }

        // minus
        if (GUI.Button(new Rect(rect.xMin + 76, rect.yMin + 33, 18, 18), string.Empty, gui.minusButtonStyle))
        {
            // The mesh is rebuilt first, then guards are capped at the truncated max(radius/0.55,
            // 1): radius 2 gives 3.63, so 3; radius 0 gives 1.
            radius = Mathf.Max(0, radius - 1);
            UpdateRadiusMesh();

            maxGuards = Mathf.Min(maxGuards, (int)Mathf.Max(radius/0.55f,1f));
        }

        // plus
        if (GUI.Button(new Rect(rect.xMin + 120, rect.yMin + 33, 18, 18), string.Empty, gui.plusButtonStyle))
        {
            // Radius stops at 5, where the guard cap is 9 (5/0.55 = 9.09); the guard count is not
            // raised automatically.
            radius = Mathf.Min(radius + 1, 5);
            UpdateRadiusMesh();
        }
        gui.DrawTextLeftBlack(new Rect(rect.xMin + 16, rect.yMin + 34, 100, 22), "Size:");

        gui.DrawTextCenteredWhite(new Rect(rect.xMin + 100, rect.yMin + 34, 18, 22), radius.ToString());


        // minus
        if (GUI.Button(new Rect(rect.xMin + 244, rect.yMin + 33, 18, 18), string.Empty, gui.minusButtonStyle))
        {
            // This button keeps at least one guard, although the setter itself allows zero.
            maxGuards = Mathf.Max(1, maxGuards - 1);
        }
        // plus
        if (GUI.Button(new Rect(rect.xMin + 288, rect.yMin + 33, 18, 18), string.Empty, gui.plusButtonStyle))
        {
            // Adding guards respects the same radius-based cap used when shrinking.
            maxGuards = Mathf.Min(maxGuards + 1, (int)Mathf.Max(radius/0.55f,1f));
        }
        gui.DrawTextLeftBlack(new Rect(rect.xMin + 158, rect.yMin + 34, 100, 22), "Guards:");

        gui.DrawTextCenteredWhite(new Rect(rect.xMin + 268, rect.yMin + 34, 18, 22), maxGuards.ToString());

        gui.DrawCheckBox(new Rect(rect.xMin + 40, rect.yMin + 58, 120, 22), "Infantry", ref allowInfantry);
        gui.DrawCheckBox(new Rect(rect.xMin + 180, rect.yMin + 58, 120, 22), "Archers", ref allowArchers);

        if (gui.DrawButton(new Rect(rect.xMin + 24, rect.yMax - 34, rect.width - 48, 28), "Remove"))
        {
            // Removal clears the selection, unregisters the post from guardPositions, and
            // interrupts every assigned unit before destroying the object.
            WorldManager.getInstance().controllerObj.GetComponent<ControlPlayer>().selectedObject = null;

            AManager<DesignManager>.getInstance().guardPositions.Remove(this);
            foreach (WorkGuardPosition wgp in work)
            {
                if (wgp.unit != null)
                    wgp.unit.interruptTask();
            }
            Destroy(gameObject);
        }
    }
}
