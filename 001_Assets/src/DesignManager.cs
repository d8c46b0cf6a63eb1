/*
 * Turns player box selections into build, mine, road and chop designations, checks farm, hall,
 * livestock and road zones, and offers the resulting work to units through task pools. While the
 * player drags, a Selecting* method fills selectedBlocks with an anchor world position at index 0
 * followed by integer offsets, and for builds RebuildSelectionMesh draws a preview from them. The
 * matching Close* method then checks each offset cell and adds or removes entries in the build and
 * mine dictionaries or in roadCoords. Start must run first, since it creates the pools, shares the
 * guard, patrol and farm collections with them, registers them and adds the save section.
 * DesignData writes every designation as length-prefixed sections and reads back three layouts,
 * checking each cell again as it is restored.
 */
using UnityEngine;
using System.Collections.Generic;
using Timber_and_Stone;
using Timber_and_Stone.Event;
using Timber_and_Stone.API.Event;
using Timber_and_Stone.API.Event.Task;
using System.IO;
using System.Linq;
using Timber_and_Stone.API;
using Timber_and_Stone.Utility;
using Tasks = Timber_and_Stone.Tasks;
using BlockData = Timber_and_Stone.BlockData;

/// <summary>
/// Singleton reached through getInstance. As an event listener it receives walk events once Start
/// has registered it with the event manager.
/// </summary>
public class DesignManager : AManager<DesignManager>, IEventListener {
	
	public readonly uint DesignationBlockLimit = 2500;
	
	/// <summary>
	/// Save section created in Start and registered with GameSave. It reads the pools and zone
	/// lists of this same instance when saving and writes into them when loading.
	/// </summary>
	private DesignData designData;

	/// <summary>
	/// The farm pool holds this same list object, so a zone that AddDesignation appends is offered
	/// for farm work at once. ParseFarmZone also scans it for overlaps.
	/// </summary>
	public List<Transform> farmZones;
	public List<Transform> roadZones;
	public List<Transform> livestockZones;
	/// <summary>
	/// Designated road cells. Being a List, Contains and Remove scan it linearly.
	/// CloseRoadSelection and the loaders edit it; ParseAllRoads and the walk handler read it.
	/// </summary>
	public List<Coordinate> roadCoords;
	/// <summary>
	/// Start gives the same set objects to the patrol and guard pools, so a route or point added
	/// here is offered as work with no further registration.
	/// </summary>
	public HashSet<PatrolRoute> patrolRoutes;
	public HashSet<GuardPoint> guardPositions;
	/// <summary>
	/// The one current hall zone. AddDesignation replaces it and destroys the previous object;
	/// RemoveOldHall clears the old hall first.
	/// </summary>
	public Transform hallZone;
	public Transform accessPointObj;
	public Transform patrolPointSelector;
	public Transform guardPointSelector;
	/// <summary>
	/// Selection workspace. Index 0 holds the anchor world position and every later entry is an
	/// integer offset from the start block, so each consumer starts at index 1.
	/// </summary>
	public List<Vector3> selectedBlocks;
	public List<Transform> selectedTrees;
	/// <summary>
	/// Road cells on the outer world boundary, with one flag per side below. ParseAllRoads rebuilds
	/// all of them from roadCoords.
	/// </summary>
	public List<Coordinate> edgeRoads;
	public bool edgeRoadNorth;
	public bool edgeRoadSouth;
	public bool edgeRoadWest;
	public bool edgeRoadEast;

	public Transform buildSelector;
	public Transform buildObject;
	public Transform mineObject;
	public Transform roadObject;
	/// <summary>
	/// Drag size the current selection was built for. While the size stays the same, a Selecting*
	/// call only updates materials. Setting x to -1000 forces the next call to rebuild.
	/// </summary>
	public Vector3 lastSize;

	public int chunkSizeX;
	public int chunkSizeZ;
	public int worldSizeX;
	public int worldSizeY;
	public int worldSizeZ;

	/// <summary>
	/// True while Left Alt and Left Shift are both held during a drag. The Close* methods then
	/// delete matching designations instead of adding new ones.
	/// </summary>
	public bool buildRemove;

	public Material buildTexture;
	public Material mineTexture;
	public Material chopTexture;
	public Material guardTexture;
	public Material roadTexture;
	public Material highlightTextureBlue;
	public Material highlightTextureRed;
	public Material highlightTextureYellow;
	public Material removeTexture;

	public Transform farmDesignation;
	public Transform roadDesignation;
	public Transform hallDesignation;
	public Transform livestockDesignation;

	/// <summary>
	/// Scratch buffers that RebuildSelectionMesh clears and CreateVoxelMesh appends to; their
	/// contents become the preview mesh arrays.
	/// </summary>
	public List<Vector3> newVertices;
	public List<int> newTriangles;

	public Transform debugGizmo;
	
	/// <summary>
	/// Build and mine orders are keyed by cell in these pools, and DesignData reads them directly
	/// when saving.
	/// </summary>
	private DesignBuildPool buildPool;
	private DesignMinePool minePool;
	private DesignFarmPool farmPool;
	
	private PatrolPool patrolPool;
	private GuardPool guardPool;
	private BallistaPool ballistaPool;

	/// <summary>
	/// The guard and patrol sets and roadCoords must exist before the pools and the save code use
	/// them. DesignData is created after the pools because Save reads buildPool and minePool.
	/// </summary>
	private void Start() {
		buildPool = new DesignBuildPool();
		minePool = new DesignMinePool();
		// The pool stores a reference to farmZones rather than a copy, so later changes to the
		// list show up in farm work lookups.
		farmPool = new DesignFarmPool(farmZones);
		
		guardPositions = new HashSet<GuardPoint>();
		patrolRoutes = new HashSet<PatrolRoute>();
		
		edgeRoads = new List<Coordinate>();
		
		patrolPool = new PatrolPool(patrolRoutes);
		guardPool = new GuardPool(guardPositions);
		
		ballistaPool = new BallistaPool();
		
		roadCoords = new List<Coordinate>();

		// The controller object must carry an AFactionController. Each pool goes into the
		// faction's work pool under its own string key.
		AFactionController controller = AManager<WorldManager>.getInstance().controllerObj.GetComponent<AFactionController>();
		controller.getWorkPool().RegisterPool("vanilla.build.blocks", buildPool);
		controller.getWorkPool().RegisterPool("vanilla.mine.blocks", minePool);
		controller.getWorkPool().RegisterPool("vanilla.farm.blocks", farmPool);
		controller.getWorkPool().RegisterPool("vanilla.military.patrol", patrolPool);
		controller.getWorkPool().RegisterPool("vanilla.military.guard", guardPool);
		controller.getWorkPool().RegisterPool("vanilla.military.ballista", ballistaPool);

		designData = new DesignData(this);
		// Registering under this key makes the game save call Save and Load on this section.
		GameSave.sections.Add("vanilla.designdata", designData);

		// Without this registration onBlockSetLow would never fire.
		EventManager.getInstance().Register(this);
	}

	private void Update() {
		// Releasing the Home key recomputes the edge road flags on demand.
		if (Input.GetKeyUp(KeyCode.Home)) {
			ParseAllRoads();
		}
	}

	/// <summary>
	/// Caches the world dimensions from ChunkManager. Each load routine calls this before it
	/// restores any cell.
	/// </summary>
	public void Init() {
		worldSizeX = AManager<ChunkManager>.getInstance().worldSize.x;
		worldSizeY = AManager<ChunkManager>.getInstance().worldSize.y;
		worldSizeZ = AManager<ChunkManager>.getInstance().worldSize.z;
	}

	public bool buildingPoolContains(Coordinate coord) {
		return buildPool.blocks.ContainsKey(coord);
	}

	/// <summary>
	/// Returns a snapshot of the keys. Orders added or completed afterwards do not change the
	/// returned array.
	/// </summary>
	public Coordinate[] getBuildPoolBlocks() {
		Coordinate[] coords = new Coordinate[buildPool.blocks.Count];
		buildPool.blocks.Keys.CopyTo(coords, 0);
		return coords;
	}

	/// <summary>
	/// The 0.1 nudge in x and z matches the loaders, which place the selector at coordinate.world
	/// minus (0.1, 0, 0.1). Adding it back gives the original cell, so a save and load round trip
	/// keeps the same coordinate. The radius mesh is refreshed only after the coordinate is set.
	/// </summary>
	public void AddGuardPoint(Transform selectorObj) {
		GuardPoint guardPoint = selectorObj.GetComponent<GuardPoint>();
		guardPoint.coordinate = Coordinate.FromWorld(selectorObj.position + new Vector3(0.1F, 0, 0.1F));
		guardPositions.Add(guardPoint);
		guardPoint.UpdateRadiusMesh();
	}
	
	/// <summary>
	/// Only switches between removal and chop mode and picks the box material. Tree gathering
	/// happens in CloseChopSelection.
	/// </summary>
	public void SelectingChopArea(Vector3 size, Vector3 startChunk, Vector3 startBlock, Transform boxSelector) {
		if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKey(KeyCode.LeftShift)) {
			buildRemove = true;
			boxSelector.renderer.material = removeTexture;
		} else {
			buildRemove = false;
			boxSelector.renderer.material = chopTexture;
		}
	}

	/// <summary>
	/// Called on each drag update with size in blocks per axis; a component is negative when the
	/// drag goes backwards. Modifiers choose the shape: Left Alt gives walls, Left Shift a
	/// one-block-thick wall, Left Control a dotted line, and no modifier a solid box. The removal
	/// combination always gets the solid box, because every shape branch requires buildRemove to be
	/// false.
	/// </summary>
	public void SelectingBuildArea(Vector3 size, Vector3 startChunk, Vector3 startBlock, Transform boxSelector) {
        if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKey(KeyCode.LeftShift)) {
            buildRemove = true;
            buildSelector.renderer.material = removeTexture;
        } else {
            buildRemove = false;
            buildSelector.renderer.material = buildTexture;
        }
		// Pressing or releasing a modifier changes the shape without changing size. Setting
		// lastSize.x to -1000 makes the size test below fail, so the shape is rebuilt on this
		// call.
		if (Input.GetKeyDown(KeyCode.LeftShift) ||
            Input.GetKeyUp(KeyCode.LeftShift) ||
			Input.GetKeyDown(KeyCode.LeftAlt) ||
			Input.GetKeyUp(KeyCode.LeftAlt) ||
			Input.GetKeyDown(KeyCode.LeftControl) ||
			Input.GetKeyUp(KeyCode.LeftControl)) {
			lastSize.x = -1000;
		}
		if (size != lastSize) {
			selectedBlocks.Clear();
			// The anchor goes in first, as a world position, which is why every later loop over
			// selectedBlocks starts at 1.
			selectedBlocks.Add(AManager<ChunkManager>.getInstance().GetWorldPosition(startChunk, startBlock));
			// The generic box selector is hidden and the build preview mesh shown in its place.
			boxSelector.GetComponent<MeshRenderer>().renderer.enabled = false;
			buildSelector.GetComponent<MeshRenderer>().renderer.enabled = true;
			// A cell is kept when k or i is on its first or last layer; y is not tested, so walls
			// run the full height. Example: size (4,2,3) keeps the cells with i in {0,3} or k in
			// {0,2}, which is 10 of the 12 cells per layer and 20 in all.
			if (Input.GetKey (KeyCode.LeftAlt) && !buildRemove) {
				// The loops step toward size in the direction of its sign and stop when the
				// counter equals it, so size.x = -3 visits 0, -1 and -2. The exit test is
				// equality, so this relies on whole-number sizes, and a zero size adds no cells.
				for (int i=0; i!=size.x; ) {
					for (int j=0; j!=size.y; ) {
						for (int k=0; k!=size.z; ) {
							if (k == 0 || Mathf.Abs(k) == Mathf.Abs(size.z)-1 || i == 0 || Mathf.Abs(i) == Mathf.Abs(size.x)-1) {
								selectedBlocks.Add(new Vector3(i ,j ,k));
							}		
							if (size.z < 0) {
								k --;
							} else {
								k ++;
							}
						}
						if (size.y < 0) {
							j --;
						} else {
							j ++;
						}
					}
					if (size.x < 0) {
						i --;
					} else {
						i ++;
					}
				}
			} else if (Input.GetKey(KeyCode.LeftShift) && !buildRemove) {
				// The wall follows the longer horizontal axis, and on a tie (|x| == |z|) it
				// follows z. The other horizontal axis stays at 0, so the wall is one block thick.
				if (Mathf.Abs(size.x) > Mathf.Abs(size.z)) {
					for (int i=0; i!=size.x; ) {
						for (int j=0; j!=size.y; ) {
							selectedBlocks.Add(new Vector3(i, j, 0));
							if (size.y < 0) {
								j --;
							}else {
								j ++;
							}
						}
						if (size.x < 0) {
							i --;
						} else {
							i ++;
						}
					}
				} else {
					for (int i=0; i!=size.z; ) {
						for (int j=0; j!=size.y; ) {
							selectedBlocks.Add(new Vector3(0, j, i));
							if (size.y < 0) {
								j --;
							}else {
								j ++;
							}
						}
						if (size.z < 0) {
							i --;
						} else {
							i ++;
						}
					}
				}
			} else if (Input.GetKey(KeyCode.LeftControl) && !buildRemove) {
				// Places every second cell along the longer horizontal axis at height 0. For
				// size.x = 5 this gives i = 0, 2 and 4; then 6 > 5 breaks. For size.x = 4 the loop
				// ends when i reaches 4, giving 0 and 2.
				if (Mathf.Abs(size.x) > Mathf.Abs(size.z)) {
					for (int i=0; i!=size.x; ) {
						selectedBlocks.Add(new Vector3(i, 0, 0));
						if (size.x < 0) {
							i-=2;
							// A step of 2 can jump past an odd size without ever equalling it.
							// These breaks end the loop once the counter passes size, for example
							// at -6 when size.x = -5.
							if (i < size.x) { 
								break;
							}
						} else {
							i+=2;
							if (i > size.x) {
								break;
							}
						}
					} 
				} else {
					for (int i=0; i!=size.z; ) {
						selectedBlocks.Add(new Vector3(0, 0, i));
						if (size.z < 0) {
							i-=2;
							if (i < size.z) {
								break;
							}
						} else {
							i+=2;
							if (i > size.z) {
								break;
							}
						}
					} 
				}
			} else {
				// Solid box: every cell between 0 and size on all three axes, so size (2,1,3) adds
				// 6 offsets.
				for (int i=0; i!=size.x; ) {
					for (int j=0; j!=size.y; ) {
						for (int k=0; k!=size.z; ) {
							selectedBlocks.Add(new Vector3(i ,j ,k));
							if (size.z < 0) {
								k --;
							} else {
								k ++;
							}
						}
						if (size.y < 0) {
							j --;
						} else {
							j ++;
						}
					}
					if (size.x < 0) {
						i --;
					} else {
						i ++;
					}
				}
			}
			// Only the build mode draws its own mesh. Roads and mines show the box selector
			// itself.
			RebuildSelectionMesh(1);
			lastSize = size;
		}
	}

	/// <summary>
	/// Builds the preview mesh from selectedBlocks and leaves out faces shared with another
	/// selected cell. The only caller passes 1, which selects buildSelector.
	/// </summary>
	public void RebuildSelectionMesh(int type) {
		Transform selector = null;
		if (type == 1) {
			selector = buildSelector;
		}
		selector.GetComponent<MeshFilter>().mesh.Clear();
		// A fresh Mesh replaces the cleared one, so no vertices from the previous drag remain.
		Mesh mesh = new Mesh();
		selector.GetComponent<MeshFilter>().mesh = mesh;
		newVertices.Clear();
		newTriangles.Clear();

		// Anchor world position shifted by 0.1 on each axis. Each offset is scaled by 0.2, so one
		// cell is drawn as a 0.2-unit cube. Example: offset (2,0,1) is drawn at pos + (0.4, 0,
		// 0.2).
		Vector3 pos = selectedBlocks[0] - new Vector3(.1F, .1F, .1F);
		// A HashSet makes each neighbour test constant time. The loop below still starts at 1 so
		// the anchor itself is not drawn.
		HashSet<Vector3> blocksContains = new HashSet<Vector3>(selectedBlocks);
		for (int j=1; j<selectedBlocks.Count; j++) {
			bool top = true;
			bool back = true;
			bool left = true;
			bool right = true;
			bool forward = true;
			// Five neighbours are tested and the one below is not. CreateVoxelMesh adds no bottom
			// face in either branch.
			if (blocksContains.Contains(selectedBlocks[j] + new Vector3(-1F, 0F, 0F))) {
				left = false;
			}
			if (blocksContains.Contains(selectedBlocks[j] + new Vector3(1F, 0F, 0F))) {
				right = false;
			}
			if (blocksContains.Contains(selectedBlocks[j] + new Vector3(0F, 1F, 0F))) {
				top = false;
			}
			if (blocksContains.Contains(selectedBlocks[j] + new Vector3(0F, 0F, 1F))) {
				forward = false;
			}
			if (blocksContains.Contains(selectedBlocks[j] + new Vector3(0F, 0F, -1F))) {
				back = false;
			}
			// The -z flag goes into the parameter named front, which draws the quad at z = -0.01.
			// The +z flag goes into back, drawn at z = 0.21. Each face therefore matches its own
			// neighbour test.
			CreateVoxelMesh(pos + selectedBlocks[j]*.2F, top, back, forward, left, right);
		}

		mesh.vertices = newVertices.ToArray();
		mesh.triangles = newTriangles.ToArray();
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
	}
	
	/// <summary>
	/// Appends the quads for one preview cell to newVertices and newTriangles, each quad as four
	/// vertices and two triangles. The quads span -0.01 to 0.21, so they stick out 0.01 past each
	/// side of the 0.2 cell.
	/// </summary>
	public void CreateVoxelMesh(Vector3 position, bool top, bool front, bool back, bool left, bool right) {
		// The player's current building material is read on every call, so a change of material
		// shows on the next rebuild.
		ControlPlayer player = AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>();
		if (player.buildingMaterial is Timber_and_Stone.Blocks.ASlopeBlock) {
			// The variant comes from the first BlockDataVariant in the current variation set. If
			// there is none, 15 is used.
			BlockData.BlockDataVariant dataVariant = player.buildingVariations[player.buildingVariationIndex].FirstOrDefault(data => data is BlockData.BlockDataVariant) as BlockData.BlockDataVariant;
			uint variant = dataVariant != null ? dataVariant.variant : 15U;
			
			// A top corner is raised to 0.21 when its bit is set and stays at 0 otherwise: bit 1
			// is (-x,-z), bit 2 is (-x,+z), bit 4 is (+x,+z) and bit 8 is (+x,-z). The default 15
			// raises all four, giving a flat top. Variant 3 raises only the two -x corners, so the
			// top slopes down toward +x.
			Vector3 v1 = new Vector3(-0.01F, ((variant & 1) > 0 ? 1 : 0) * 0.21F, -0.01F) + position;
			Vector3 v2 = new Vector3(-0.01F, ((variant & 2) > 0 ? 1 : 0) * 0.21F, 0.21F) + position;
			Vector3 v3 = new Vector3(0.21F, ((variant & 4) > 0 ? 1 : 0) * 0.21F, 0.21F) + position;
			Vector3 v4 = new Vector3(0.21F, ((variant & 8) > 0 ? 1 : 0) * 0.21F, -0.01F) + position;
			Vector3 v5 = new Vector3(-0.01F, -0.01F, -0.01F) + position;
			Vector3 v6 = new Vector3(-0.01F, -0.01F, 0.21F) + position;
			Vector3 v7 = new Vector3(0.21F, -0.01F, 0.21F) + position;
			Vector3 v8 = new Vector3(0.21F, -0.01F, -0.01F) + position;
			newVertices.Add(v1);
			newVertices.Add(v2);
			newVertices.Add(v3);
			newVertices.Add(v4);
			// With n vertices after adding the quad, its triangles are (n-4, n-3, n-2) and (n-2,
			// n-1, n-4). After the first quad n = 4, which gives 0,1,2 and 2,3,0.
			int vertCount1 = newVertices.Count;
			newTriangles.Add(vertCount1 - 4);
			newTriangles.Add(vertCount1 - 3);
			newTriangles.Add(vertCount1 - 2);
			newTriangles.Add(vertCount1 - 2);
			newTriangles.Add(vertCount1 - 1);
			newTriangles.Add(vertCount1 - 4);
			
			// The slope branch ignores the face flags and always adds five quads: the sloped top,
			// the -z and +z sides and the -x and +x sides. The upper corners of each side follow
			// the raised top corners.
			newVertices.Add(v5);
			newVertices.Add(v1);
			newVertices.Add(v4);
			newVertices.Add(v8);
			int vertCount2 = newVertices.Count;
			newTriangles.Add(vertCount2 - 4);
			newTriangles.Add(vertCount2 - 3);
			newTriangles.Add(vertCount2 - 2);
			newTriangles.Add(vertCount2 - 2);
			newTriangles.Add(vertCount2 - 1);
			newTriangles.Add(vertCount2 - 4);
			
			newVertices.Add(v7);
			newVertices.Add(v3);
			newVertices.Add(v2);
			newVertices.Add(v6);
			int vertCount3 = newVertices.Count;
			newTriangles.Add(vertCount3 - 4);
			newTriangles.Add(vertCount3 - 3);
			newTriangles.Add(vertCount3 - 2);
			newTriangles.Add(vertCount3 - 2);
			newTriangles.Add(vertCount3 - 1);
			newTriangles.Add(vertCount3 - 4);
			
			newVertices.Add(v6);
			newVertices.Add(v2);
			newVertices.Add(v1);
			newVertices.Add(v5);
			int vertCount4 = newVertices.Count;
			newTriangles.Add(vertCount4 - 4);
			newTriangles.Add(vertCount4 - 3);
			newTriangles.Add(vertCount4 - 2);
			newTriangles.Add(vertCount4 - 2);
			newTriangles.Add(vertCount4 - 1);
			newTriangles.Add(vertCount4 - 4);
			
			newVertices.Add(v8);
			newVertices.Add(v4);
			newVertices.Add(v3);
			newVertices.Add(v7);
			int vertCount5 = newVertices.Count;
			newTriangles.Add(vertCount5 - 4);
			newTriangles.Add(vertCount5 - 3);
			newTriangles.Add(vertCount5 - 2);
			newTriangles.Add(vertCount5 - 2);
			newTriangles.Add(vertCount5 - 1);
			newTriangles.Add(vertCount5 - 4);
		} else {
			// In the cube branch a face is added only when its flag is true, so cells inside the
			// selection add no quads between each other.
			if (top) {
				Vector3 v1 = new Vector3(-0.01F, 0.21F, -0.01F) + position;
				Vector3 v2 = new Vector3(-0.01F, 0.21F, 0.21F) + position;
				Vector3 v3 = new Vector3(0.21F, 0.21F, 0.21F) + position;
				Vector3 v4 = new Vector3(0.21F, 0.21F, -0.01F) + position;
				newVertices.Add(v1);
				newVertices.Add(v2);
				newVertices.Add(v3);
				newVertices.Add(v4);
				int vertCount = newVertices.Count;
				newTriangles.Add(vertCount - 4);
				newTriangles.Add(vertCount - 3);
				newTriangles.Add(vertCount - 2);
				newTriangles.Add(vertCount - 2);
				newTriangles.Add(vertCount - 1);
				newTriangles.Add(vertCount - 4);
			}
			if (front) {
				Vector3 v1 = new Vector3(-0.01F, 0.21F, -0.01F) + position;
				Vector3 v2 = new Vector3(0.21F, 0.21F, -0.01F) + position;
				Vector3 v3 = new Vector3(-0.01F, -0.01F, -0.01F) + position;
				Vector3 v4 = new Vector3(0.21F, -0.01F, -0.01F) + position;
				// The vertices are added in a different order for each face. That order fixes the
				// triangle winding and so which side of the quad faces out.
				newVertices.Add(v3);
				newVertices.Add(v1);
				newVertices.Add(v2);
				newVertices.Add(v4);
				int vertCount = newVertices.Count;
				newTriangles.Add(vertCount - 4);
				newTriangles.Add(vertCount - 3);
				newTriangles.Add(vertCount - 2);
				newTriangles.Add(vertCount - 2);
				newTriangles.Add(vertCount - 1);
				newTriangles.Add(vertCount - 4);
			}
			if (back) {
				Vector3 v1 = new Vector3(-0.01F, 0.21F, 0.21F) + position;
				Vector3 v2 = new Vector3(0.21F, 0.21F, 0.21F) + position;
				Vector3 v3 = new Vector3(-0.01F, -0.01F, 0.21F) + position;
				Vector3 v4 = new Vector3(0.21F, -0.01F, 0.21F) + position;
				newVertices.Add(v4);
				newVertices.Add(v2);
				newVertices.Add(v1);
				newVertices.Add(v3);
				int vertCount = newVertices.Count;
				newTriangles.Add(vertCount - 4);
				newTriangles.Add(vertCount - 3);
				newTriangles.Add(vertCount - 2);
				newTriangles.Add(vertCount - 2);
				newTriangles.Add(vertCount - 1);
				newTriangles.Add(vertCount - 4);
			}
			if (left) {
				Vector3 v1 = new Vector3(-0.01F, 0.21F, -0.01F) + position;
				Vector3 v2 = new Vector3(-0.01F, 0.21F, 0.21F) + position;
				Vector3 v3 = new Vector3(-0.01F, -0.01F, -0.01F) + position;
				Vector3 v4 = new Vector3(-0.01F, -0.01F, 0.21F) + position;
				newVertices.Add(v4);
				newVertices.Add(v2);
				newVertices.Add(v1);
				newVertices.Add(v3);
				int vertCount = newVertices.Count;
				newTriangles.Add(vertCount - 4);
				newTriangles.Add(vertCount - 3);
				newTriangles.Add(vertCount - 2);
				newTriangles.Add(vertCount - 2);
				newTriangles.Add(vertCount - 1);
				newTriangles.Add(vertCount - 4);
			}
			if (right) {
				Vector3 v1 = new Vector3(0.21F, 0.21F, 0.21F) + position;
				Vector3 v2 = new Vector3(0.21F, 0.21F, -0.01F) + position;
				Vector3 v3 = new Vector3(0.21F, -0.01F, 0.21F) + position;
				Vector3 v4 = new Vector3(0.21F, -0.01F, -0.01F) + position;
				newVertices.Add(v4);
				newVertices.Add(v2);
				newVertices.Add(v1);
				newVertices.Add(v3);
				int vertCount = newVertices.Count;
				newTriangles.Add(vertCount - 4);
				newTriangles.Add(vertCount - 3);
				newTriangles.Add(vertCount - 2);
				newTriangles.Add(vertCount - 2);
				newTriangles.Add(vertCount - 1);
				newTriangles.Add(vertCount - 4);
			}
		}
	}

	/// <summary>
	/// Clears the build preview and hides it. The selected blocks list is kept.
	/// </summary>
	public void CancelSelecting() {
		buildSelector.GetComponent<MeshFilter>().mesh.Clear();
		buildSelector.renderer.enabled = false;
	}
	
	/// <summary>
	/// Drops orders made invalid by a change at coordinate: a build order on the cell itself and a
	/// mine order on the cell below. Both paths unset the marker at coordinate. Unlike the Close*
	/// removal paths, no working unit is interrupted.
	/// </summary>
	public void ReValidateBlock(Coordinate coordinate) {
		if (buildPool.blocks.ContainsKey(coordinate)) {
			buildPool.blocks.Remove(coordinate);
			AManager<DesignationManager>.getInstance().Unset(coordinate);
		}
		if (minePool.blocks.ContainsKey(coordinate + Vector3.down)) {
			minePool.blocks.Remove(coordinate + Vector3.down);
			AManager<DesignationManager>.getInstance().Unset(coordinate);
		}
	}

	/// <summary>
	/// Checks the build and mine orders, farm cells and military points in that order, and returns
	/// at the first match.
	/// </summary>
	public bool isBlockDesignatedForWork(Coordinate coordinate){
		if (buildPool.blocks.ContainsKey(coordinate)) {
			return true;
		}
		if (minePool.blocks.ContainsKey(coordinate)) {
			return true;
		}
		if (AManager<ChunkManager>.getInstance().CheckForFarmBlock(coordinate.chunk, coordinate.block, Vector3.zero)) {
			return true;	
		}
		if (isBlockInMilitaryDesignations(coordinate)) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// A guard point matches its own cell, while a patrol point matches the cell one below its
	/// stored coordinate. Both scans are linear over every point.
	/// </summary>
	public bool isBlockInMilitaryDesignations(Coordinate coordinate) {
		foreach (GuardPoint guardPosition in guardPositions) {
			if (guardPosition.coordinate == coordinate) {
				return true;
			}
		}
		foreach (PatrolRoute route in patrolRoutes) {
			foreach (PatrolPoint patrolPoint in route.patrolPoints) {
				if (patrolPoint.coordinate - new Vector3i(0, 1, 0) == coordinate) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// farmState is indexed in step with coordinates. Only the first matching cell across all zones
	/// is updated, and a cell that is in no zone changes nothing.
	/// </summary>
	public void ChangeFarmState(Vector3 chunk, Vector3 block, int state) {
		for (int i=0; i<farmZones.Count; i++) {
			for (int j=0; j<farmZones[i].GetComponent<FarmDesignation>().coordinates.Count; j++) {
				if (farmZones[i].GetComponent<FarmDesignation>().coordinates[j].chunk == chunk 
				    && farmZones[i].GetComponent<FarmDesignation>().coordinates[j].block == block) {
					farmZones[i].GetComponent<FarmDesignation>().farmState[j] = state;
					return;
				}
			}
		}
	}

	/// <summary>
	/// Uses the same solid box as build mode but draws no preview mesh. Modifier presses do not
	/// reset lastSize here, so switching to removal only changes the material.
	/// </summary>
	public void SelectingRoadArea(Vector3 size, Vector3 startChunk, Vector3 startBlock, Transform boxSelector) {
		if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKey(KeyCode.LeftShift)) {
			buildRemove = true;
			boxSelector.renderer.material = removeTexture;
		} else {
			buildRemove = false;
			boxSelector.renderer.material = roadTexture;
		}
		if (size != lastSize) {
			selectedBlocks.Clear();
			selectedBlocks.Add(AManager<ChunkManager>.getInstance().GetWorldPosition(startChunk, startBlock));
			boxSelector.GetComponent<MeshRenderer>().renderer.enabled = true;
			for (int i=0; i!=size.x; ) {
				for (int j=0; j!=size.y; ) {
					for (int k=0; k!=size.z; ) {
						selectedBlocks.Add(new Vector3(i ,j ,k));
						if (size.z < 0) {
							k --;
						} else {
							k ++;
						}
					}
					if (size.y < 0) {
						j --;
					} else {
						j ++;
					}
				}
				if (size.x < 0) {
					i --;
				} else {
					i ++;
				}
			}
			lastSize = size;
		}
	}

	/// <summary>
	/// Same flow as SelectingRoadArea, but with the mine material; CloseMineSelection reads the
	/// result.
	/// </summary>
	public void SelectingMineArea(Vector3 size, Vector3 startChunk, Vector3 startBlock, Transform boxSelector) {
		if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKey(KeyCode.LeftShift)) {
			buildRemove = true;
			boxSelector.renderer.material = removeTexture;
		} else {
			buildRemove = false;
			boxSelector.renderer.material = mineTexture;
		}
		if (size != lastSize) {
			selectedBlocks.Clear();
			selectedBlocks.Add(AManager<ChunkManager>.getInstance().GetWorldPosition(startChunk, startBlock));
			boxSelector.GetComponent<MeshRenderer>().renderer.enabled = true;
			for (int i=0; i!=size.x; ) {
				for (int j=0; j!=size.y; ) {
					for (int k=0; k!=size.z; ) {
						selectedBlocks.Add(new Vector3(i ,j ,k));
						if (size.z < 0) {
							k --;
						} else {
							k ++;
						}
					}
					if (size.y < 0) {
						j --;
					} else {
						j ++;
					}
				}
				if (size.x < 0) {
					i --;
				} else {
					i ++;
				}
			}
			lastSize = size;
		}
	}

	/// <summary>
	/// Both branches first pass the box's collider bounds to CheckChopDesignation, then work
	/// through selectedTrees. The method ends by clearing that list and destroying the box.
	/// </summary>
	public void CloseChopSelection(Vector3 startChunk, Vector3 startBlock, Transform currentSelectBox, eChopType choptype) {
		if (buildRemove) {
			AManager<TerrainObjectManager>.getInstance().CheckChopDesignation(currentSelectBox.collider.bounds);
			for (int i=0; i<selectedTrees.Count; i++) {
				AManager<TerrainObjectManager>.getInstance().RemoveFromChopQueue(selectedTrees[i].GetComponent<TreeFlora>());
			}
		} else {
			AManager<TerrainObjectManager>.getInstance().CheckChopDesignation(currentSelectBox.collider.bounds);
			for (int i=0; i<selectedTrees.Count; i++) {
				TreeFlora tree = selectedTrees[i].GetComponent<TreeFlora>();
				switch (choptype) {
						
					// Clearcut sets the destump and queued flags before queueing, so every
					// selected tree is taken no matter its health.
					case eChopType.CLEARCUT:
						tree.inChopQue = true;
						tree.destump = true;
						AManager<TerrainObjectManager>.getInstance().AddToChopQue(tree);
						break;
						
					// Any other chop type acts like MATURE, which queues a tree only when its
					// health is above 90.
					default:
					case eChopType.MATURE:
						if (tree.health > 90) {
							AManager<TerrainObjectManager>.getInstance().AddToChopQue(tree);
						}
						break;
				}
			}
		} 
		selectedTrees.Clear();
		Destroy(currentSelectBox.gameObject);
	}

	/// <summary>
	/// Each offset from index 1 on is turned into a coordinate relative to the start chunk and
	/// block. In removal mode matching build orders are deleted; otherwise each cell that passes
	/// ValidateBuildBlock is designated.
	/// </summary>
	public void CloseBuildSelection(Vector3 startChunk, Vector3 startBlock, Timber_and_Stone.Blocks.BlockProperties newBlock, IBlockData[] blockData, Transform currentSelectBox) {
		Debug.Log(newBlock);
		if (buildRemove) {
			for (int j=1; j<selectedBlocks.Count; j++) {
				Coordinate coordinate = Coordinate.FromChunkBlock(startChunk, startBlock + selectedBlocks[j]);
				Tasks.WorkBuildBlock work;
				if (buildPool.blocks.TryGetValue(coordinate, out work)) {
					// A unit is interrupted only while this work is still on its task stack. A
					// stale assignment is simply dropped with the entry.
					if (work.unit != null) {
						if (work.unit.taskStackContains(work)) {
							work.unit.interruptTask();
						}
					}
					buildPool.blocks.Remove(coordinate);
					AManager<DesignationManager>.getInstance().Unset(coordinate);
				}
			}
		} else {
			for (int j=1; j<selectedBlocks.Count; j++) {
				Coordinate coordinate = Coordinate.FromChunkBlock(startChunk, startBlock + selectedBlocks[j]);
				if (!ValidateBuildBlock(coordinate, newBlock.getID())) {
					continue;
				}
				// The marker is set even when the cell already has an order. In that case the
				// existing order keeps its earlier block type and data, because the entry is not
				// replaced.
				AManager<DesignationManager>.getInstance().Set(coordinate, DesignationManager.BuildColor);
				if (!buildPool.blocks.ContainsKey(coordinate)) {
					buildPool.blocks.Add(coordinate, new Tasks.WorkBuildBlock(buildPool, coordinate, newBlock, blockData));
				}
			}
		}
		// The selection list and preview mesh are cleared so the next drag starts empty.
		selectedBlocks.Clear();
		buildSelector.GetComponent<MeshFilter>().mesh.Clear();
		Destroy(currentSelectBox.gameObject);
	}

	/// <summary>
	/// Mirrors CloseBuildSelection for the mine pool. A mine order carries only its coordinate.
	/// </summary>
	public void CloseMineSelection(Vector3 startChunk, Vector3 startBlock, Transform currentSelectBox) {
		if (buildRemove) {
			for (int j=1; j<selectedBlocks.Count; j++) {
				Coordinate coordinate = Coordinate.FromChunkBlock(startChunk, startBlock + selectedBlocks[j]);
				Tasks.WorkMineBlock work;
				if (minePool.blocks.TryGetValue(coordinate, out work)) {
					if (work.unit != null) {
						if (work.unit.taskStackContains(work)) {
							work.unit.interruptTask();
						}
					}
					minePool.blocks.Remove(coordinate);
					AManager<DesignationManager>.getInstance().Unset(coordinate);
				}
			}
			
		} else {
			for (int j=1; j<selectedBlocks.Count; j++) {
				Coordinate coordinate = Coordinate.FromChunkBlock(startChunk, startBlock + selectedBlocks[j]);
				if (!ValidateMineBlock(coordinate)) {
					continue;
				}
				AManager<DesignationManager>.getInstance().Set(coordinate, DesignationManager.MineColor);
				if (!minePool.blocks.ContainsKey(coordinate)) {
					minePool.blocks.Add(coordinate, new Tasks.WorkMineBlock(minePool, coordinate));
				}
			}
		}
		selectedBlocks.Clear();
		buildSelector.GetComponent<MeshFilter>().mesh.Clear();
		Destroy(currentSelectBox.gameObject);
	}

	/// <summary>
	/// Removal clears the road flag in the chunk data directly. Adding relies on ValidateRoadBlock,
	/// which sets that flag itself when a cell passes.
	/// </summary>
	public void CloseRoadSelection(Vector3 startChunk, Vector3 startBlock, Transform currentSelectBox) {
		if (buildRemove) {
			for (int j=1; j<selectedBlocks.Count; j++) {
				Coordinate coordinate = Coordinate.FromChunkBlock(startChunk, startBlock + selectedBlocks[j]);
				if (roadCoords.Contains(coordinate)) {
					roadCoords.Remove(coordinate);
					AManager<DesignationManager>.getInstance().Unset(coordinate);
					// Indexes chunkArray and then blocks with the coordinate's chunk and block
					// parts; both must be inside the world.
					AManager<ChunkManager>.getInstance().chunkArray[coordinate.chunk.x, coordinate.chunk.y, coordinate.chunk.z].blocks[coordinate.block.x, coordinate.block.y, coordinate.block.z].isRoad = false;
				}
			}
			
		} else {
			for (int j=1; j<selectedBlocks.Count; j++) {
				Coordinate coordinate = Coordinate.FromChunkBlock(startChunk, startBlock + selectedBlocks[j]);
				if (!ValidateRoadBlock(coordinate)) {
					continue;
				}
				AManager<DesignationManager>.getInstance().Set(coordinate, DesignationManager.RoadColor);
				if (!roadCoords.Contains(coordinate)) {
					roadCoords.Add(coordinate);
				}
			}
		}
		selectedBlocks.Clear();
		Destroy(currentSelectBox.gameObject);
		// Edge road flags depend on roadCoords, so they are recomputed after every road change.
		ParseAllRoads();
	}
	
	/// <summary>
	/// Decides whether a build order may go at coord. The checks run in order and the first failure
	/// returns false. It reads the block IDs of the cell, the cell above and the cell below, and
	/// casts a ray downward from 0.6 above the cell to find the floor.
	/// </summary>
	private bool ValidateBuildBlock(Coordinate coord, int buildTile) {
		// The top two chunk layers are refused. With worldSize.y = 10, chunk.y 8 and 9 are
		// rejected.
		if (coord.chunk.y >= AManager<ChunkManager>.getInstance().worldSize.y-2) {
			return false;
		}
		int curID = AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(coord.chunk, coord.block)).properties.getID();
		int topID = AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(coord.chunk, coord.block + Vector3.up)).properties.getID();
		int botID = AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(coord.chunk, coord.block + Vector3.down)).properties.getID();
		// A road or farm designation on the cell below blocks building here.
		if (AManager<ChunkManager>.getInstance().CheckForRoadBlock(coord.chunk, coord.block, Vector3.down)) {
			return false;
		}
		if (AManager<ChunkManager>.getInstance().CheckForFarmBlock(coord.chunk, coord.block, Vector3.down)) {
			return false;
		}
		if (botID == 19) {
			return false;
		}
        if (topID == 80) {
			return false;
        }
		// Refused when a guard point is directly below (its coordinate plus one up equals coord)
		// or when a patrol point sits on the cell itself.
		foreach (GuardPoint guardPosition in guardPositions) {
			if (guardPosition.coordinate + new Vector3i(0, 1, 0) == coord) {
				return false;
			}
		}
		foreach (PatrolRoute route in patrolRoutes) {
			foreach (PatrolPoint patrolPoint in route.patrolPoints) {
				if (patrolPoint.coordinate == coord) {
					return false;
				}
			}
		}
		// The target must have ID 0 or 80. Any other existing block refuses the order.
		if (curID != 0 && curID != 80) {
		    return false;
		}
		if (botID > 40 && botID < 60) {
		    return false;
		}
		// A build of tile 75 needs a block below with an ID from 1 to 10, other than 6.
		if (buildTile == 75) {
			if (botID > 10 || botID < 1 || botID == 6) {
				return false;
			}
		}
		// A shrub base one or two cells below also refuses the order.
		if (botID == Timber_and_Stone.Blocks.BlockProperties.BlockShrubBase.getID() || 
			AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(coord.chunk, coord.block + Vector3.down + Vector3.down)).properties.getID() == Timber_and_Stone.Blocks.BlockProperties.BlockShrubBase.getID()) {
			return false;
		}
		// Pick returns the hit's chunk at index 0 and block at index 1. If the floor found has ID
		// 64 or 65, the build must be more than 25 chunk-y levels above it. Example: a floor at
		// chunk.y 3 refuses coord values with chunk.y up to 28.
		Vector3[] blockResult = AManager<ChunkManager>.getInstance().Pick(coord.world + new Vector3(0, 0.6F, 0), Vector3.down, false);
		Coordinate floorCoord = Coordinate.FromChunkBlock(blockResult[0], blockResult[1]);
		int floorID = AManager<ChunkManager>.getInstance().GetBlock(floorCoord).properties.getID();
		if (floorID == 64 || floorID == 65) {
			if ((coord.chunk.y - floorCoord.chunk.y) <= 25) {
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Returns at the first failed check. The loaders also call it, so restored mine orders must
	/// pass the same rules.
	/// </summary>
	private bool ValidateMineBlock (Coordinate coord) {
		if (coord.chunk.y == 0) { 
			// Due to an issue with mining block at the chunk height 0, we forbid mining blocks at 'ground level'
			return false;
		}
		int curID = AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(coord.chunk, coord.block)).properties.getID();
		int topID = AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(coord.chunk, coord.block + Vector3i.up)).properties.getID();
		// IDs 62 to 65 on the cell cannot be mined.
		if (curID > 61 && curID < 66) {
			return false;
		}
		if (curID <= 0 || curID == 80 || curID == 98 || curID == 97 || curID == 96 || curID == 95) {
            return false;
        }
		if (topID == 80 || topID == 98 || topID == 97 || topID == 96 || topID == 95 || topID == 19) { // Disallow mining blocks with non-mineable above them
			return false;
		}
		// A guard point on the same cell, or a patrol point stored one cell above coord, blocks
		// mining.
		foreach (GuardPoint guardPosition in guardPositions) {
			if (guardPosition.coordinate == coord) {
				return false;
			}
		}
		foreach (PatrolRoute route in patrolRoutes) {
			foreach (PatrolPoint patrolPoint in route.patrolPoints) {
				if (patrolPoint.coordinate + new Vector3i(0, -1, 0) == coord) {
					return false;
				}
			}
		}
		// Farm, road and livestock cells are all protected from mining.
		if (AManager<ChunkManager>.getInstance().CheckForFarmBlock(coord.chunk, coord.block, Vector3.zero)) {
			return false;
		}
		if (AManager<ChunkManager>.getInstance().CheckForRoadBlock(coord.chunk, coord.block, Vector3.zero)) {
			return false;
		}
		if (AManager<ChunkManager>.getInstance().CheckForLivestockBlock(coord.chunk, coord.block, Vector3.zero)) {
			return false;
		}
        // Scaffolding is not queued. It is taken down at once: it becomes water if it touches
        // water, otherwise air with its drops added straight to resources. The false result keeps
        // it out of the pool, and this also happens when a save is loaded.
        if (curID == Timber_and_Stone.Blocks.BlockProperties.BlockScaffolding.getID() || curID == Timber_and_Stone.Blocks.BlockProperties.BlockScaffoldingTop.getID()) {
			if (AManager<ChunkManager>.getInstance().BlockTouchingWater(coord)) {
				AManager<WaterManager>.getInstance().AddWaterBlock(coord.chunk, coord.block, true, false);
				// The water block is registered with WaterManager before the cell's properties are
				// switched to water.
				AManager<ChunkManager>.getInstance().GetBlock(coord).properties = Timber_and_Stone.Blocks.BlockProperties.BlockWater;
			} else {
				AManager<ChunkManager>.getInstance().SetBlock(coord, Timber_and_Stone.Blocks.BlockProperties.BlockAir);
				foreach (KeyValuePair<int, uint> pair in Timber_and_Stone.Blocks.BlockProperties.BlockScaffolding.getDrops()) {
					AManager<ResourceManager>.getInstance().AddResource(pair.Key, pair.Value);
				}
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Recomputes the edge flags and edgeRoads from scratch over roadCoords. A cell counts when it
	/// is in the first or last chunk along x or z and at block index 0 or 31 within it, the edges
	/// of the 32-wide chunks that ParseRoad's wrapping uses. A corner cell is added once for each
	/// edge it touches, so it can appear twice.
	/// </summary>
	public void ParseAllRoads() {
		edgeRoadSouth = false;
		edgeRoadNorth = false;
		edgeRoadEast = false;
		edgeRoadWest = false;
		edgeRoads.Clear();
		foreach (Coordinate coordinate in roadCoords) {
			//Here we detect whether a road has been adjacent to the world boundary.
			//Then essentially mark a flag (for each direction) and add the appropriate roads coordinates
			//to a list so we can use that later.
			if (coordinate.chunk.x == 0) {
				if (coordinate.block.x == 0) {
					edgeRoads.Add(coordinate);
					edgeRoadWest = true;
				}
			}
			if (coordinate.chunk.x == AManager<ChunkManager>.getInstance().worldSize.x - 1) {
				if (coordinate.block.x == 31) {
					edgeRoads.Add(coordinate);
					edgeRoadEast = true;
				}
			}
			if (coordinate.chunk.z == 0) {
				if (coordinate.block.z == 0) {
					edgeRoads.Add(coordinate);
					edgeRoadSouth = true;
				}
			}
			if (coordinate.chunk.z == AManager<ChunkManager>.getInstance().worldSize.z - 1) {
				if (coordinate.block.z == 31) {
					edgeRoads.Add(coordinate);
					edgeRoadNorth = true;
				}
			}
		}
	}

	/// <summary>
	/// The first pass normalises each coordinate through FromChunkBlock and rejects the whole zone
	/// if any cell fails. Only then does the second pass mark cells, so a rejected zone leaves no
	/// flags set. IDs 1 to 39 and 66 to 72 are allowed, with a transparent block above: 70 passes
	/// the range test and 45 fails.
	/// </summary>
	public bool ParseLivestock(Transform zone) {
		for (int j=0; j<zone.GetComponent<LivestockDesignation>().coordinates.Count; j++) {
			Vector3 chunk = zone.GetComponent<LivestockDesignation>().coordinates[j].chunk;
			Vector3 block = zone.GetComponent<LivestockDesignation>().coordinates[j].block;
			zone.GetComponent<LivestockDesignation>().coordinates[j] = Coordinate.FromChunkBlock(chunk, block);
			int id = AManager<ChunkManager>.getInstance().GetBlock(zone.GetComponent<LivestockDesignation>().coordinates[j]).properties.getID();
			Timber_and_Stone.Blocks.BlockProperties carrier = AManager<ChunkManager>.getInstance().GetBlock(zone.GetComponent<LivestockDesignation>().coordinates[j]+Vector3i.up).properties;
			if (id <= 0 || (id > 39 && (id > 72 || id < 66) || !carrier.isTransparent())) {
				// On failure the zone removes its own designation and the caller, AddDesignation,
				// destroys the object.
				AManager<GUIManager>.getInstance().AddTextLine("Invalid livestock designation.", zone);
				zone.GetComponent<LivestockDesignation>().RemoveDesignation();
				return false;
			}
		}
		for (int j=0; j<zone.GetComponent<LivestockDesignation>().coordinates.Count; j++) {
			Vector3 chunk = zone.GetComponent<LivestockDesignation>().coordinates[j].chunk;
			Vector3 block = zone.GetComponent<LivestockDesignation>().coordinates[j].block;
			AManager<ChunkManager>.getInstance().chunkArray[(int)chunk.x, (int)chunk.y, (int)chunk.z].blocks[(int)block.x, (int)block.y, (int)block.z].isLivestock = true;
            // Each cell gets both the livestock flag in the chunk data and a coloured designation
            // marker.
            AManager<DesignationManager>.getInstance().Set(Coordinate.FromChunkBlock(chunk, block), DesignationManager.LivestockColor);
		}
		return true;
	}

	/// <summary>
	/// Accepts IDs 1 to 39, 66 to 72 and 85 to 88, with a transparent, non-slope block above. On
	/// success it sets isRoad in the chunk data, before the caller has added the cell to
	/// roadCoords.
	/// </summary>
	public bool ValidateRoadBlock(Coordinate coord) {
		int curID = AManager<ChunkManager>.getInstance().GetBlock(coord).properties.getID();
		Timber_and_Stone.Blocks.BlockProperties above = AManager<ChunkManager>.getInstance().GetBlock(coord + Vector3i.up).properties;
		if (curID <= 0 || (curID > 39 && (curID > 72 || curID < 66) && (curID < 85 || curID > 88) || !above.isTransparent() || above is Timber_and_Stone.Blocks.ASlopeBlock)) {
            return false;
        }
		AManager<ChunkManager>.getInstance().chunkArray[coord.chunk.x, coord.chunk.y, coord.chunk.z].blocks[coord.block.x, coord.block.y, coord.block.z].isRoad = true;
		return true;
	}

	/// <summary>
	/// Block offsets on x and z are wrapped into chunk steps of 32: block.x = -3 becomes chunk.x -
	/// 1 and block.x 29, and block.x = 35 becomes chunk.x + 1 and block.x 3. A y offset is folded
	/// whole into chunk.y, leaving block.y at 0.
	/// </summary>
	public bool ParseRoad(Transform zone) {
		for (int j=0; j<zone.GetComponent<RoadDesignation>().coordinates.Count; j++) {
			Vector3 chunk = zone.GetComponent<RoadDesignation>().coordinates[j].chunk;
			Vector3 block = zone.GetComponent<RoadDesignation>().coordinates[j].block;
			while (block.x < 0) {
				chunk.x -= 1;
				block.x = 32 + block.x;
			}
			while (block.x > 31) {
				chunk.x += 1;
				block.x = block.x - 32;
			}
			while (block.y < 0) {
				chunk.y += block.y;
				block.y = 0;
			}
			while (block.y > 0) {
				chunk.y += block.y;
				block.y = 0;
			}
			while (block.z < 0) {
				chunk.z -= 1;
				block.z = 32 + block.z;
			}
			while (block.z > 31) {
				chunk.z += 1;
				block.z = block.z - 32;
			}
			zone.GetComponent<RoadDesignation>().coordinates[j] = Coordinate.FromChunkBlock(chunk, block);
			int id = AManager<ChunkManager>.getInstance().GetBlock(zone.GetComponent<RoadDesignation>().coordinates[j]).properties.getID();
			int carrier = AManager<ChunkManager>.getInstance().GetBlock(zone.GetComponent<RoadDesignation>().coordinates[j] + Vector3i.up).properties.getID();
			// The cell must pass the same ID ranges as ValidateRoadBlock. The block above must
			// have ID 0 or one of -99, -98, -97 or -95.
			if (id <= 0 || (id > 39 && (id > 72 || id < 66) && (id < 85 || id > 88) || (carrier != 0 && carrier != -99 && carrier != -98 && carrier != -95 && carrier != -97))) {
				AManager<GUIManager>.getInstance().AddTextLine("Invalid road designation.", zone);
				// Unlike the other zone parsers, this one leaves the zone in place on failure and
				// only reports it.
				return false;
			}
		}
		for (int j=0; j<zone.GetComponent<RoadDesignation>().coordinates.Count; j++) {
			Vector3 chunk = zone.GetComponent<RoadDesignation>().coordinates[j].chunk;
			Vector3 block = zone.GetComponent<RoadDesignation>().coordinates[j].block;
			AManager<ChunkManager>.getInstance().chunkArray[(int)chunk.x, (int)chunk.y, (int)chunk.z].blocks[(int)block.x, (int)block.y, (int)block.z].isRoad = true;
		}
		// The zone refreshes its world roads only after every cell has been flagged.
		zone.GetComponent<RoadDesignation>().UpdateWorldRoads();
		return true;
	}
	
	/// <summary>
	/// Any cell whose ID is 0 rejects the whole hall. Otherwise the previous hall is removed before
	/// the new cells are marked, so cells the two halls share stay flagged.
	/// </summary>
	public bool ParseHall(Transform zone) {
		for (int j=0; j<zone.GetComponent<HallDesignation>().coordinates.Count; j++) {
			int carrier = AManager<ChunkManager>.getInstance().GetBlock(zone.GetComponent<HallDesignation>().coordinates[j]).properties.getID();
			if (carrier == 0) {
				AManager<GUIManager>.getInstance().AddTextLine("Invalid hall designation.");
				zone.GetComponent<HallDesignation>().RemoveHall();
				return false;
			}
		}	
		RemoveOldHall();
		for (int j=0; j<zone.GetComponent<HallDesignation>().coordinates.Count; j++) {
			Vector3 chunk = zone.GetComponent<HallDesignation>().coordinates[j].chunk;
			Vector3 block = zone.GetComponent<HallDesignation>().coordinates[j].block;
			// Hall cells are flagged as road as well as hall.
			AManager<ChunkManager>.getInstance().chunkArray[(int)chunk.x, (int)chunk.y, (int)chunk.z].blocks[(int)block.x, (int)block.y, (int)block.z].isRoad = true;
			AManager<ChunkManager>.getInstance().chunkArray[(int)chunk.x, (int)chunk.y, (int)chunk.z].blocks[(int)block.x, (int)block.y, (int)block.z].isHall = true;
		}
		return true;
	}
	
	public void RemoveOldHall() {
		if (hallZone == null) { return; }
		hallZone.GetComponent<HallDesignation>().RemoveHall();
	}

	/// <summary>
	/// Because &amp;&amp; binds tighter than ||, a cell fails when its ID is above 7 other than 11
	/// or 12, when the ID is 0 or below, or when the block above is neither 0 nor -99. ID 11 with 0
	/// above passes; ID 9 fails. Any failure removes the whole farm.
	/// </summary>
	public bool ParseFarmZone(Transform zone) {
		for (int j=0; j<zone.GetComponent<FarmDesignation>().coordinates.Count; j++) {
			int id = AManager<ChunkManager>.getInstance().GetBlock(zone.GetComponent<FarmDesignation>().coordinates[j]).properties.getID();
			int carrier = AManager<ChunkManager>.getInstance().GetBlock(zone.GetComponent<FarmDesignation>().coordinates[j] + Vector3i.up).properties.getID();
			if ((id > 7 && id != 11 && id != 12) || (id == 0 || id < 0 || carrier != 0 && carrier != -99)) {
                AManager<GUIManager>.getInstance().AddTextLine("Farms can only be designated on flat dirt and grass.");
				zone.GetComponent<FarmDesignation>().RemoveFarm();
				return false;
			}
			if (AManager<ChunkManager>.getInstance().CheckForRoadBlock(zone.GetComponent<FarmDesignation>().coordinates[j].chunk, zone.GetComponent<FarmDesignation>().coordinates[j].block, Vector3.zero)) {
				AManager<GUIManager>.getInstance().AddTextLine("Farms cannot be built in road designations.");
				zone.GetComponent<FarmDesignation>().RemoveFarm();
				return false;
			}
			// The zone being parsed is not yet in farmZones, because AddDesignation appends it
			// only after parsing succeeds. So this checks only against the other farms.
			for (int i=0; i<farmZones.Count; i++) {
				if (farmZones[i].GetComponent<FarmDesignation>().Contains(zone.GetComponent<FarmDesignation>().coordinates[j])) {
					AManager<GUIManager>.getInstance().AddTextLine("Farming designations cannot overlap.");
					zone.GetComponent<FarmDesignation>().RemoveFarm();
					return false;
				}
			}
		}
		SetFarmBlocks(zone);
		return true;
	}

	/// <summary>
	/// Sets only the farm flag in the chunk data. It is called again after a loaded farm has read
	/// its coordinates.
	/// </summary>
	public void SetFarmBlocks(Transform zone) {
		for (int j=0; j<zone.GetComponent<FarmDesignation>().coordinates.Count; j++) {
			Vector3 chunk = zone.GetComponent<FarmDesignation>().coordinates[j].chunk;
			Vector3 block = zone.GetComponent<FarmDesignation>().coordinates[j].block;
			AManager<ChunkManager>.getInstance().chunkArray[(int)chunk.x, (int)chunk.y, (int)chunk.z].blocks[(int)block.x, (int)block.y, (int)block.z].isFarm = true;
		}
	}
	
	/// <summary>
	/// The zone's renderer is hidden first. A zone that fails its parser is destroyed. A valid hall
	/// replaces hallZone and destroys the old object, after ParseHall has already cleared its
	/// cells. For any other type the zone is only hidden.
	/// </summary>
	public void AddDesignation(Transform design, eDesignType type) {
		design.renderer.enabled = false;
		if (type == eDesignType.FARM) {
			if (!ParseFarmZone(design)) {
				Destroy(design.gameObject);
				return;
			} else {
				farmZones.Add(design);
			}
		} else if (type == eDesignType.HALL) {
			if (!ParseHall(design)) {
				Destroy(design.gameObject);
				return;
			} else {
				if (hallZone != null) {
					Destroy(hallZone.gameObject);
				}
				hallZone = design;
				hallZone.GetComponent<HallDesignation>().InitHall();
			}
		} else if (type == eDesignType.LIVESTOCK) {
			if (!ParseLivestock(design)) {
				Destroy(design.gameObject);
				return;
			} else {
				livestockZones.Add(design);
			}
		}
	}
	
	/// <summary>
	/// Scans every work item of every guard point that is not being worked. It keeps the one whose
	/// priority is below the incoming metric and that the entity can do. The metric is lowered in
	/// place, so later pools must beat it, and null is returned when nothing qualifies.
	/// </summary>
	private class GuardPool : Timber_and_Stone.Tasks.iPool {
		public HashSet<GuardPoint> guardPoints { get; private set; }
		
		public GuardPool(HashSet<GuardPoint> guardPoints) {
			this.guardPoints = guardPoints;
		}
		
		public Timber_and_Stone.Tasks.AWorkTask getWork(ALivingEntity entity, ref float metric) {
			Timber_and_Stone.Tasks.AWorkTask result = null;
			foreach (GuardPoint guardPosition in guardPoints) {
				foreach (Timber_and_Stone.Tasks.WorkGuardPosition work in guardPosition.work) {
					if (!work.isBeingWorked()) {
						float priorityMetric = work.getPriority(entity);
						if (priorityMetric < metric && entity.canPerformWork(work)) {
							metric = priorityMetric;
							result = work;
						}
					}
				}
			}
			return result;
		}
		
		/// <summary>
		/// Guard work stays attached to its point, so nothing is removed on completion.
		/// </summary>
		public void onComplete(Timber_and_Stone.Tasks.AWorkTask task) {}
	}
	
	/// <summary>
	/// Same lowest-metric scan as GuardPool, over the work of each route in the shared set.
	/// </summary>
	private class PatrolPool : Timber_and_Stone.Tasks.iPool {
		public HashSet<PatrolRoute> routes { get; private set; }
		
		public PatrolPool(HashSet<PatrolRoute> routes) {
			this.routes = routes;
		}
		
		public  Timber_and_Stone.Tasks.AWorkTask getWork(ALivingEntity entity, ref float metric) {
			Timber_and_Stone.Tasks.AWorkTask result = null;
			foreach (PatrolRoute route in routes) {
				foreach (Timber_and_Stone.Tasks.WorkPatrolRoute work in route.work) {
					if (!work.isBeingWorked()) {
						float priorityMetric = work.getPriority(entity);
						if (priorityMetric < metric && entity.canPerformWork(work)) {
							metric = priorityMetric;
							result = work;
						}
					}
				}
			}
			return result;
		}
		
		public void onComplete(Timber_and_Stone.Tasks.AWorkTask task) {}
	}
	
	/// <summary>
	/// Finds candidates by scanning built structures for a Ballista component. Each ballista offers
	/// one work task.
	/// </summary>
	private class BallistaPool : Timber_and_Stone.Tasks.iPool {
		
		public Timber_and_Stone.Tasks.AWorkTask getWork(ALivingEntity entity, ref float metric) {
			Timber_and_Stone.Tasks.AWorkTask result = null;
			foreach (BuildStructure structure in AManager<CraftingManager>.getInstance().builtStructures) {
				Ballista ballista = structure.GetComponent<Ballista>();
				if (ballista == null) {
					continue;
				}
				if (!ballista.workTask.isBeingWorked()) {
					float priorityMetric = ballista.workTask.getPriority(entity);
					if (priorityMetric < metric && entity.canPerformWork(ballista.workTask)) {
						metric = priorityMetric;
						result = ballista.workTask;
					}
				}
			}
			return result;
		}
		
		public void onComplete(Timber_and_Stone.Tasks.AWorkTask task) {}
	}
	
	/// <summary>
	/// One order per cell, keyed by coordinate. The Close* methods, ReValidateBlock and the loaders
	/// edit this dictionary directly.
	/// </summary>
	private class DesignBuildPool : Timber_and_Stone.Tasks.iPool{
		public Dictionary<Coordinate, Timber_and_Stone.Tasks.WorkBuildBlock> blocks = new Dictionary<Coordinate, Timber_and_Stone.Tasks.WorkBuildBlock>();

		public Timber_and_Stone.Tasks.AWorkTask getWork(ALivingEntity entity, ref float metric) {
			Coordinate entityCoord = entity.coordinate;
			Timber_and_Stone.Tasks.AWorkTask result = null;
			foreach (KeyValuePair<Coordinate, Timber_and_Stone.Tasks.WorkBuildBlock> pair in blocks) {
				// An assigned unit that no longer has this work on its task stack is cleared,
				// which frees the order. A unit that still holds it keeps it, and the entry is
				// skipped.
				if (pair.Value.unit != null) {
					if (!pair.Value.unit.taskStackContains(pair.Value)) {
						pair.Value.unit = null;
					} else {
						continue;
					}
				}
				// The lowest priority below the incoming metric wins, and the metric is tightened
				// as the scan goes.
				float priorityMetric = pair.Value.getPriority(entity);
				if (priorityMetric < metric && entity.canPerformWork(pair.Value)) {
					metric = priorityMetric;
					result = pair.Value;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Only a successful completion removes the order and its marker. A failed or interrupted
		/// order stays queued for another unit.
		/// </summary>
		public void onComplete(Timber_and_Stone.Tasks.AWorkTask t) {
			if (t.completedSuccessfully) {
				Timber_and_Stone.Tasks.WorkBuildBlock work = t as Timber_and_Stone.Tasks.WorkBuildBlock;
				if (work != null) {
					this.blocks.Remove(work.coordinate);
					AManager<DesignationManager>.getInstance().Unset(work.coordinate);
				}
			}
		}
	}

	/// <summary>
	/// Same assignment cleanup and lowest-metric choice as DesignBuildPool, over mine orders.
	/// </summary>
	private class DesignMinePool : Timber_and_Stone.Tasks.iPool{
		public Dictionary<Coordinate, Timber_and_Stone.Tasks.WorkMineBlock> blocks = new Dictionary<Coordinate, Timber_and_Stone.Tasks.WorkMineBlock>();

		public Timber_and_Stone.Tasks.AWorkTask getWork(ALivingEntity entity, ref float metric) {
			Coordinate entityCoord = entity.coordinate;
			Timber_and_Stone.Tasks.AWorkTask result = null;
			foreach (KeyValuePair<Coordinate, Timber_and_Stone.Tasks.WorkMineBlock> pair in blocks) {
				if (pair.Value.unit != null) {
					if (!pair.Value.unit.taskStackContains(pair.Value)) {
						pair.Value.unit = null;
					} else {
						continue;
					}
				}
				float priorityMetric = pair.Value.getPriority(entity);
				if (priorityMetric < metric && entity.canPerformWork(pair.Value)) {
					metric = priorityMetric;
					result = pair.Value;
				}
			}
			return result;
		}

		public void onComplete(Timber_and_Stone.Tasks.AWorkTask t) {
			if (t.completedSuccessfully) {
				Timber_and_Stone.Tasks.WorkMineBlock work = t as Timber_and_Stone.Tasks.WorkMineBlock;
				if (work != null) {
					this.blocks.Remove(work.coordinate);
                    AManager<DesignationManager>.getInstance().Unset(work.coordinate);
				}
			}
		}
	}

	/// <summary>
	/// Passes the shared ref metric to each farm designation's own getWork. The last non-null
	/// result replaces any earlier one.
	/// </summary>
	private class DesignFarmPool : Timber_and_Stone.Tasks.iPool{
		List<Transform> farmDesignations;
		public DesignFarmPool(List<Transform> farms){
			farmDesignations = farms;
		}
		
		public Timber_and_Stone.Tasks.AWorkTask getWork(ALivingEntity entity, ref float metric){
			Timber_and_Stone.Tasks.AWorkTask result = null;
			foreach(FarmDesignation designation in farmDesignations.GetComponentList<FarmDesignation>()) {
				Timber_and_Stone.Tasks.AWorkTask newResult = designation.getWork(entity, ref metric);
				if (newResult != null) {
					result = newResult;
				}
			}
			return result;
		}
		
		public void onComplete(Timber_and_Stone.Tasks.AWorkTask t) {}
	}
	
	/// <summary>
	/// Runs at Monitor priority for walk events. About one step in twenty (Random.value below 0.05)
	/// onto a road cell wears the block underneath: grass becomes dirt and sloped grass becomes
	/// sloped dirt.
	/// </summary>
	[EventHandler(Priority.Monitor)]
	public void onBlockSetLow(EventWalkBlock evt) {
		if (Random.value < .05F && roadCoords.Contains(evt.coordinate + Vector3i.down)) {
			Timber_and_Stone.API.IBlock block = AManager<ChunkManager>.getInstance().GetBlock(evt.coordinate + Vector3i.down);
			if (block.properties is Timber_and_Stone.Blocks.BlockGrass) {
				block.properties = Timber_and_Stone.Blocks.BlockProperties.BlockDirt;
            } else if (block.properties is Timber_and_Stone.Blocks.SlopeGrass) {
                // The variant meta is read before the properties change and set again after, so
                // the slope keeps its variant.
                Timber_and_Stone.BlockData.BlockDataVariant meta = block.getMeta<Timber_and_Stone.BlockData.BlockDataVariant>();
                block.properties = Timber_and_Stone.Blocks.BlockProperties.SlopeDirt;
				block.setMeta(meta);
			}
		}
	}
	
	/// <summary>
	/// Save section that writes and restores every designation of the parent manager in one
	/// length-prefixed block.
	/// </summary>
	private class DesignData : ISaveSection {
		private DesignManager parent;
		
		public DesignData(DesignManager parent) {
			this.parent = parent;
		}
		
		public float priority {
			get { return -40F; }
		}
		
		/// <summary>
		/// Writes version 3. All data is built in systemData and then written with a 64-bit total
		/// length in front. Each section is a 32-bit length followed by its bytes. The build, mine,
		/// road, guard and patrol sections start with their name string, which the loader reads to
		/// choose a handler.
		/// </summary>
		public void Save(Stream stream, out ushort version) {
			version = 3;
			MemoryStream systemData = new MemoryStream();
			// Each farm becomes its own section, written by FarmDesignation.Save.
			for (int j=0; j<parent.farmZones.Count; j++) {
				MemoryStream design = new MemoryStream();
				parent.farmZones[j].GetComponent<FarmDesignation>().Save(design);
				SaveHelper.WriteBytes(systemData, SaveHelper.GetBytes((uint) design.Length));
				design.Seek(0, SeekOrigin.Begin);
				SaveHelper.CopyStream(design, systemData);
			}
			MemoryStream data = new MemoryStream();
			SaveHelper.WriteBytes(data, SaveHelper.GetBytes("BuildDesignation"));
			foreach (KeyValuePair<Coordinate, Timber_and_Stone.Tasks.WorkBuildBlock> pair in parent.buildPool.blocks) {
				// Each build order is its absolute x, y and z, then the target block ID, then a
				// 16-bit length of its block data, which is 0 when there is none.
				SaveHelper.WriteBytes(data, SaveHelper.GetBytes(pair.Key.absolute.x));
				SaveHelper.WriteBytes(data, SaveHelper.GetBytes(pair.Key.absolute.y));
				SaveHelper.WriteBytes(data, SaveHelper.GetBytes(pair.Key.absolute.z));
				SaveHelper.WriteBytes(data, SaveHelper.GetBytes(pair.Value.newBlock.getID()));
				if (pair.Value.newBlockData != null) {
					MemoryStream additionalData = new MemoryStream();
					// Each saveable entry is written as its ToString text, its data version, its
					// content length and its content. Entries that cannot be saved are skipped.
					// LoadVersion3 resolves the text with System.Type.GetType, so it must be a
					// type name that call can find.
					foreach (IBlockData blockData in pair.Value.newBlockData) {
						IBlockDataSave blockDataSave = blockData as IBlockDataSave;
						if (blockDataSave == null) {
							continue;
						}
						SaveHelper.WriteBytes(additionalData, SaveHelper.GetBytes(blockDataSave.ToString()));
						byte[] dataContent;
						ushort dataVersion;
						blockDataSave.Save(out dataContent, out dataVersion);
						SaveHelper.WriteBytes(additionalData, SaveHelper.GetBytes(dataVersion));
						SaveHelper.WriteBytes(additionalData, SaveHelper.GetBytes(dataContent.Length));
						SaveHelper.WriteBytes(additionalData, dataContent);
					}
					SaveHelper.WriteBytes(data, SaveHelper.GetBytes((ushort) additionalData.Length));
					additionalData.Seek(0, SeekOrigin.Begin);
					SaveHelper.CopyStream(additionalData, data);
				} else {
					SaveHelper.WriteBytes(data, SaveHelper.GetBytes((ushort) 0));
				}
			}
			SaveHelper.WriteBytes(systemData, SaveHelper.GetBytes((uint) data.Length));
			data.Seek(0, SeekOrigin.Begin);
			SaveHelper.CopyStream(data, systemData);
			
			data = new MemoryStream();
			// Mine orders are three absolute coordinates each, with no extra data.
			SaveHelper.WriteBytes(data, SaveHelper.GetBytes("MineDesignation"));
			foreach (KeyValuePair<Coordinate, Timber_and_Stone.Tasks.WorkMineBlock> pair in parent.minePool.blocks) {
				SaveHelper.WriteBytes(data, SaveHelper.GetBytes(pair.Key.absolute.x));
				SaveHelper.WriteBytes(data, SaveHelper.GetBytes(pair.Key.absolute.y));
				SaveHelper.WriteBytes(data, SaveHelper.GetBytes(pair.Key.absolute.z));
			}
			SaveHelper.WriteBytes(systemData, SaveHelper.GetBytes((uint) data.Length));
			data.Seek(0, SeekOrigin.Begin);
			SaveHelper.CopyStream(data, systemData);

			data = new MemoryStream();
			SaveHelper.WriteBytes(data, SaveHelper.GetBytes("RoadDesignation"));
			for (int j=0; j<parent.roadCoords.Count; j++) {
				SaveHelper.WriteBytes(data, SaveHelper.GetBytes(parent.roadCoords[j].absolute.x));
				SaveHelper.WriteBytes(data, SaveHelper.GetBytes(parent.roadCoords[j].absolute.y));
				SaveHelper.WriteBytes(data, SaveHelper.GetBytes(parent.roadCoords[j].absolute.z));
			}
			SaveHelper.WriteBytes(systemData, SaveHelper.GetBytes((uint) data.Length));
			data.Seek(0, SeekOrigin.Begin);
			SaveHelper.CopyStream(data, systemData);
			
			// All livestock zones share one section, and the loader calls Load repeatedly until
			// the section is used up. With no zones the length is 0, and the loader skips such
			// sections.
			data = new MemoryStream();
			for (int j=0; j<parent.livestockZones.Count; j++) {
				parent.livestockZones[j].GetComponent<LivestockDesignation>().Save(data);
			}
			SaveHelper.WriteBytes(systemData, SaveHelper.GetBytes((uint) data.Length));
			data.Seek(0, SeekOrigin.Begin);
			SaveHelper.CopyStream(data, systemData);
			
			// The hall section is written only when a hall exists.
			if (parent.hallZone != null) {
				data = new MemoryStream();
				parent.hallZone.GetComponent<HallDesignation>().Save(data);
				SaveHelper.WriteBytes(systemData, SaveHelper.GetBytes((uint) data.Length));
				data.Seek(0, SeekOrigin.Begin);
				SaveHelper.CopyStream(data, systemData);
			}

			data = new MemoryStream();
			SaveHelper.WriteBytes(data, SaveHelper.GetBytes("GuardPosition"));
			foreach (GuardPoint guardPoint in parent.guardPositions) {
				SaveHelper.WriteBytes(data, SaveHelper.GetBytes(guardPoint.coordinate.absolute.x));
				SaveHelper.WriteBytes(data, SaveHelper.GetBytes(guardPoint.coordinate.absolute.y));
				SaveHelper.WriteBytes(data, SaveHelper.GetBytes(guardPoint.coordinate.absolute.z));
				SaveHelper.WriteBytes(data, SaveHelper.GetBytes(guardPoint.maxGuards));
				SaveHelper.WriteBytes(data, SaveHelper.GetBytes(guardPoint.radius));
				// Flag byte: 1 means archers allowed and 2 means infantry allowed, so both give 3.
				byte guardData = 0;
				if (guardPoint.allowArchers) {
					guardData |= (1);
				}
				if (guardPoint.allowInfantry) {
					guardData |= (2);
				}
				data.WriteByte(guardData);
			}
			SaveHelper.WriteBytes(systemData, SaveHelper.GetBytes((uint) data.Length));
			data.Seek(0, SeekOrigin.Begin);
			SaveHelper.CopyStream(data, systemData);

			data = new MemoryStream();
			SaveHelper.WriteBytes(data, SaveHelper.GetBytes("PatrolRoute"));
			foreach (PatrolRoute route in parent.patrolRoutes) {
				// Each route is a 16-bit-length blob holding maxWorkers, a flag byte (4 adds loop,
				// so archers with loop is 5), and then each point as a 16-bit length followed by
				// three absolute coordinates.
				MemoryStream additionalData = new MemoryStream();
				SaveHelper.WriteBytes(additionalData, SaveHelper.GetBytes(route.maxWorkers));
				byte routeData = 0;
				if (route.allowArchers) {
					routeData |= (1);
				}
				if (route.allowInfantry) {
					routeData |= (2);
				}
				if (route.loop) {
					routeData |= (4);
				}
				additionalData.WriteByte(routeData);
				foreach (PatrolPoint patrolPoint in route.patrolPoints) {
					MemoryStream patrolData = new MemoryStream();
					SaveHelper.WriteBytes(patrolData, SaveHelper.GetBytes(patrolPoint.coordinate.absolute.x));
					SaveHelper.WriteBytes(patrolData, SaveHelper.GetBytes(patrolPoint.coordinate.absolute.y));
					SaveHelper.WriteBytes(patrolData, SaveHelper.GetBytes(patrolPoint.coordinate.absolute.z));
					SaveHelper.WriteBytes(additionalData, SaveHelper.GetBytes((ushort) patrolData.Length));
					patrolData.Seek(0, SeekOrigin.Begin);
					SaveHelper.CopyStream(patrolData, additionalData);
				}
				SaveHelper.WriteBytes(data, SaveHelper.GetBytes((ushort) additionalData.Length));
				additionalData.Seek(0, SeekOrigin.Begin);
				SaveHelper.CopyStream(additionalData, data);
			}
			SaveHelper.WriteBytes(systemData, SaveHelper.GetBytes((uint) data.Length));
			data.Seek(0, SeekOrigin.Begin);
			SaveHelper.CopyStream(data, systemData);
			
			// The 64-bit length lets a reader skip the whole section. The loaders read it but
			// bound their loops by the stream length instead.
			SaveHelper.WriteBytes(stream, SaveHelper.GetBytes((ulong) systemData.Length));
			systemData.Seek(0, SeekOrigin.Begin);
			SaveHelper.CopyStream(systemData, stream);
		}
		
		/// <summary>
		/// A null stream loads nothing. Version numbers other than 1, 2 and 3 also load nothing.
		/// </summary>
		public void Load(Stream stream, ushort version) {
			if (stream == null) {
				return;
			}
			switch (version) {
				case 1:
					LoadVersion1(stream);
					break;
				case 2:
					LoadVersion2(stream);
					break;
				case 3:
					LoadVersion3(stream);
					break;
			}
		}

		/// <summary>
		/// Oldest layout: 16-bit section lengths and coordinates stored as chunk and block triples.
		/// A section with an unknown name is skipped with no message.
		/// </summary>
		private void LoadVersion1(Stream stream) {
			DesignManager.getInstance().Init();
			ushort size = SaveHelper.GetUInt16(stream);
			
			DesignationManager design = DesignationManager.getInstance();
			while (stream.Position < stream.Length) {
				MemoryStream data = new MemoryStream();
				ushort sectionLength = SaveHelper.GetUInt16(stream);
				// A zero-length section has no body, so the loop moves straight on to the next
				// length prefix.
				if (sectionLength < 1) {
					continue;
				}
				byte[] byteBuffer = new byte[sectionLength];
				stream.Read(byteBuffer, 0, sectionLength);
				SaveHelper.WriteBytes(data, byteBuffer);
				data.Seek(0, SeekOrigin.Begin);
				// The name is only peeked: the stream is rewound so each handler reads the whole
				// section, name included.
				string section = SaveHelper.GetString(data);
				data.Seek(0, SeekOrigin.Begin);
				switch (section) {
					case "FarmDesignation": {
						// AddDesignation runs before Load, so the parse checks see the fresh
						// instance's coordinates. SetFarmBlocks is called again after Load to flag
						// the loaded cells.
						Transform farm = GameObject.Instantiate(DesignManager.getInstance().farmDesignation, Vector3.zero, Quaternion.identity) as Transform;
						DesignManager.getInstance().AddDesignation(farm, eDesignType.FARM);
						farm.GetComponent<FarmDesignation>().Load(data);
						DesignManager.getInstance().SetFarmBlocks(farm);
						farm.renderer.enabled = false;
						break;
					}
					case "BuildDesignation": {
						// Reading the name string again skips past it to the first entry.
						string loadObjType = SaveHelper.GetString(data);
						while (data.Position < data.Length) {
							Coordinate coordinate = Coordinate.FromChunkBlock(
								new Vector3(SaveHelper.GetInt32(data), SaveHelper.GetInt32(data), SaveHelper.GetInt32(data)),
								new Vector3(SaveHelper.GetInt32(data), SaveHelper.GetInt32(data), SaveHelper.GetInt32(data))
							);
							// Version 1 orders carry no block data, so the order is built from the
							// ID alone.
							int newBlock = SaveHelper.GetUInt16(data);
							// Each restored cell is checked again. Cells that no longer pass are
							// dropped with no message.
							if (DesignManager.getInstance().ValidateBuildBlock(coordinate, newBlock)) {
								design.Set(coordinate, DesignationManager.BuildColor);
								if (!DesignManager.getInstance().buildPool.blocks.ContainsKey(coordinate)) {
									DesignManager.getInstance().buildPool.blocks.Add(coordinate, new Tasks.WorkBuildBlock(DesignManager.getInstance().buildPool, coordinate, Timber_and_Stone.Blocks.BlockProperties.blocks[(int) newBlock]));
								}
							}
						}
						break;
					}
					case "MineDesignation": {
						string loadObjType = SaveHelper.GetString(data);
						while (data.Position < data.Length) {
							Coordinate coordinate = Coordinate.FromChunkBlock(
								new Vector3(SaveHelper.GetInt32(data), SaveHelper.GetInt32(data), SaveHelper.GetInt32(data)),
								new Vector3(SaveHelper.GetInt32(data), SaveHelper.GetInt32(data), SaveHelper.GetInt32(data))
							);
							if (DesignManager.getInstance().ValidateMineBlock(coordinate)) {
								design.Set(coordinate, DesignationManager.MineColor);
								if (!DesignManager.getInstance().minePool.blocks.ContainsKey(coordinate)) {
									DesignManager.getInstance().minePool.blocks.Add(coordinate, new Tasks.WorkMineBlock(DesignManager.getInstance().minePool, coordinate));
								}
							}
						}
						break;
					}
					case "RoadDesignation": {
						string loadObjType = SaveHelper.GetString(data);
						while (data.Position < data.Length) {
							Coordinate coordinate = Coordinate.FromChunkBlock(
								new Vector3(SaveHelper.GetInt32(data), SaveHelper.GetInt32(data), SaveHelper.GetInt32(data)),
								new Vector3(SaveHelper.GetInt32(data), SaveHelper.GetInt32(data), SaveHelper.GetInt32(data))
							);
							if (DesignManager.getInstance().ValidateRoadBlock(coordinate)) {
								design.Set(coordinate, DesignationManager.RoadColor);
								if (!DesignManager.getInstance().roadCoords.Contains(coordinate)) {
									DesignManager.getInstance().roadCoords.Add(coordinate);
								}
							}
						}
						break;
					}
					case "LivestockDesignation": {
						while (data.Position < data.Length) {
							// Load runs before AddDesignation here, so ParseLivestock checks the
							// loaded cells and destroys a zone that no longer fits.
							Transform design0 = GameObject.Instantiate(DesignManager.getInstance().livestockDesignation, Vector3.zero, Quaternion.identity) as Transform;
							design0.GetComponent<LivestockDesignation>().Load(data);
							DesignManager.getInstance().AddDesignation(design0, eDesignType.LIVESTOCK);
							design0.renderer.enabled = false;
						}
						break;
					}
					case "HallDesignation": {
						Transform design0 = GameObject.Instantiate(DesignManager.getInstance().hallDesignation, Vector3.zero, Quaternion.identity) as Transform;
						design0.GetComponent<HallDesignation>().Load(data);
						DesignManager.getInstance().AddDesignation(design0, eDesignType.HALL);
						design0.renderer.enabled = false;
						break;
					}
					// Version 1 stored guard coordinates as six floats, chunk then block.
					case "GuardPosition": {
						string loadObjType = SaveHelper.GetString(data);
						while (data.Position < data.Length) {
							Coordinate coordinate = Coordinate.FromChunkBlock(
								new Vector3(SaveHelper.GetSingle(data), SaveHelper.GetSingle(data), SaveHelper.GetSingle(data)),
								new Vector3(SaveHelper.GetSingle(data), SaveHelper.GetSingle(data), SaveHelper.GetSingle(data))
							);
							Transform design0 = GameObject.Instantiate(DesignManager.getInstance().guardPointSelector, coordinate.world-new Vector3(.1F, 0F, .1F), Quaternion.identity) as Transform;
							GuardPoint guardPoint = design0.GetComponent<GuardPoint>();
							guardPoint.maxGuards = SaveHelper.GetInt32(data);
							guardPoint.radius = SaveHelper.GetInt32(data);
							int guardData = data.ReadByte();
							guardPoint.allowArchers = (guardData & 1) > 0;
							guardPoint.allowInfantry = (guardData & 2) > 0;
							DesignManager.getInstance().AddGuardPoint(design0);
						}
						break;
					}
					case "PatrolRoute": {
						string loadObjType = SaveHelper.GetString(data);
						// In this layout each section holds one route, and its points follow the
						// flag byte directly.
						PatrolRoute route = new PatrolRoute();
						DesignManager.getInstance().patrolRoutes.Add(route);
						route.maxWorkers = SaveHelper.GetInt32(data);
						int routeBuffer = data.ReadByte();
						route.allowArchers = (routeBuffer & 1) > 0;
						route.allowInfantry = (routeBuffer & 2) > 0;
						route.loop = (routeBuffer & 4) > 0;
						while (data.Position < data.Length) {
							// The per-point length is read to step past it. The point is then read
							// field by field.
							ushort patrolLength = SaveHelper.GetUInt16(data);
							Coordinate coordinate = Coordinate.FromChunkBlock(
								new Vector3(SaveHelper.GetSingle(data), SaveHelper.GetSingle(data), SaveHelper.GetSingle(data)),
								new Vector3(SaveHelper.GetSingle(data), SaveHelper.GetSingle(data), SaveHelper.GetSingle(data))
							);
							// CheckPlacement runs before the point joins the route, and placed is
							// set only after it has been added.
							Transform patrolPoint = GameObject.Instantiate(DesignManager.getInstance().patrolPointSelector, coordinate.world, Quaternion.identity) as Transform;
							patrolPoint.GetComponent<PatrolSelector>().CheckPlacement();
							route.AddPatrolPoint(patrolPoint);
							patrolPoint.GetComponent<PatrolSelector>().placed = true;
						}
						break;
					}
					case "": {
						break;
					}
				}
			}
			// Once every section is loaded, the edge roads are recomputed and the designation
			// markers hidden.
			DesignManager.getInstance().ParseAllRoads();
			DesignationManager.getInstance().HideDesignations();
		}
		
		/// <summary>
		/// Same flow as version 1, but with 32-bit section lengths and absolute three-int
		/// coordinates. Each known case uses continue, so only an unknown name reaches the message
		/// after the switch.
		/// </summary>
		private void LoadVersion2(Stream stream) {
			DesignManager.getInstance().Init();
			ulong size = SaveHelper.GetUInt64(stream);
			
			DesignationManager design = DesignationManager.getInstance();
			while (stream.Position < stream.Length) {
				MemoryStream data = new MemoryStream();
				int sectionLength = (int) SaveHelper.GetUInt32(stream);
				if (sectionLength < 1) { continue; }
				byte[] byteBuffer = new byte[sectionLength];
				stream.Read(byteBuffer, 0, sectionLength);
				SaveHelper.WriteBytes(data, byteBuffer);
				data.Seek(0, SeekOrigin.Begin);
				string section = SaveHelper.GetString(data);
				data.Seek(0, SeekOrigin.Begin);
				switch (section) {
					case "FarmDesignation": {
						Transform farm = GameObject.Instantiate(DesignManager.getInstance().farmDesignation, Vector3.zero, Quaternion.identity) as Transform;
						DesignManager.getInstance().AddDesignation(farm, eDesignType.FARM);
						farm.GetComponent<FarmDesignation>().Load(data);
						DesignManager.getInstance().SetFarmBlocks(farm);
						farm.renderer.enabled = false;
						continue;
					}
					case "BuildDesignation": {
						string loadObjType = SaveHelper.GetString(data);
						while (data.Position < data.Length) {
							Coordinate coordinate = Coordinate.FromBlock(new Vector3i(SaveHelper.GetInt32(data), SaveHelper.GetInt32(data), SaveHelper.GetInt32(data)));
							int newBlock = SaveHelper.GetUInt16(data);
							if (DesignManager.getInstance().ValidateBuildBlock(coordinate, newBlock)) {
								design.Set(coordinate, DesignationManager.BuildColor);
								if (!DesignManager.getInstance().buildPool.blocks.ContainsKey(coordinate)) {
										DesignManager.getInstance().buildPool.blocks.Add(coordinate, new Tasks.WorkBuildBlock(DesignManager.getInstance().buildPool, coordinate, Timber_and_Stone.Blocks.BlockProperties.blocks[(int) newBlock]));
								}
							}
						}
						continue;
					}
					case "MineDesignation": {
						string loadObjType = SaveHelper.GetString(data);
						while (data.Position < data.Length) {
							Coordinate coordinate = Coordinate.FromBlock(new Vector3i(SaveHelper.GetInt32(data), SaveHelper.GetInt32(data), SaveHelper.GetInt32(data)));
							if (DesignManager.getInstance().ValidateMineBlock(coordinate)) {
								design.Set(coordinate, DesignationManager.MineColor);
								if (!DesignManager.getInstance().minePool.blocks.ContainsKey(coordinate)) {
									DesignManager.getInstance().minePool.blocks.Add(coordinate, new Tasks.WorkMineBlock(DesignManager.getInstance().minePool, coordinate));
								}
							}
						}
						continue;
					}
					case "RoadDesignation": {
						string loadObjType = SaveHelper.GetString(data);
						while (data.Position < data.Length) {
							Coordinate coordinate = Coordinate.FromBlock(new Vector3i(SaveHelper.GetInt32(data), SaveHelper.GetInt32(data), SaveHelper.GetInt32(data)));
							if (DesignManager.getInstance().ValidateRoadBlock(coordinate)) {
								design.Set(coordinate, DesignationManager.RoadColor);
								if (!DesignManager.getInstance().roadCoords.Contains(coordinate)) {
									DesignManager.getInstance().roadCoords.Add(coordinate);
								}
							}
						}
						continue;
					}
					case "LivestockDesignation": {
						while (data.Position < data.Length) {
							Transform design0 = GameObject.Instantiate(DesignManager.getInstance().livestockDesignation, Vector3.zero, Quaternion.identity) as Transform;
							design0.GetComponent<LivestockDesignation>().Load(data);
							DesignManager.getInstance().AddDesignation(design0, eDesignType.LIVESTOCK);
							design0.renderer.enabled = false;
						}
						continue;
					}
					case "HallDesignation": {
						Transform design0 = GameObject.Instantiate(DesignManager.getInstance().hallDesignation, Vector3.zero, Quaternion.identity) as Transform;
						design0.GetComponent<HallDesignation>().Load(data);
						DesignManager.getInstance().AddDesignation(design0, eDesignType.HALL);
						design0.renderer.enabled = false;
						continue;
					}
					case "GuardPosition": {
						string loadObjType = SaveHelper.GetString(data);
						while (data.Position < data.Length) {
							Coordinate coordinate = Coordinate.FromBlock(new Vector3i(SaveHelper.GetInt32(data), SaveHelper.GetInt32(data), SaveHelper.GetInt32(data)));
							Transform design0 = GameObject.Instantiate(DesignManager.getInstance().guardPointSelector, coordinate.world-new Vector3(.1F, 0F, .1F), Quaternion.identity) as Transform;
							GuardPoint guardPoint = design0.GetComponent<GuardPoint>();
							guardPoint.maxGuards = SaveHelper.GetInt32(data);
							guardPoint.radius = SaveHelper.GetInt32(data);
							int guardData = data.ReadByte();
							guardPoint.allowArchers = (guardData & 1) > 0;
							guardPoint.allowInfantry = (guardData & 2) > 0;
							DesignManager.getInstance().AddGuardPoint(design0);
						}
						continue;
					}
					case "PatrolRoute": {
						string loadObjType = SaveHelper.GetString(data);
						// All routes share one section, each route a 16-bit-length blob. The blob
						// is copied into its own stream so reading a route's points stops at the
						// end of that route.
						while (data.Position < data.Length) {
							int entrySize = SaveHelper.GetUInt16(data);
							MemoryStream routeData = new MemoryStream();
							byte[] entryByteBuffer = new byte[entrySize];
							data.Read(entryByteBuffer, 0, entrySize);
							SaveHelper.WriteBytes(routeData, entryByteBuffer);
							routeData.Seek(0, SeekOrigin.Begin);
							PatrolRoute route = new PatrolRoute();
							DesignManager.getInstance().patrolRoutes.Add(route);
							route.maxWorkers = SaveHelper.GetInt32(routeData);
							int routeBuffer = routeData.ReadByte();
							route.allowArchers = (routeBuffer & 1) > 0;
							route.allowInfantry = (routeBuffer & 2) > 0;
							route.loop = (routeBuffer & 4) > 0;
							while (routeData.Position < routeData.Length) {
								ushort patrolLength = SaveHelper.GetUInt16(routeData);
								Coordinate coordinate = Coordinate.FromBlock(new Vector3i(SaveHelper.GetInt32(routeData), SaveHelper.GetInt32(routeData), SaveHelper.GetInt32(routeData)));
								Transform patrolPoint = GameObject.Instantiate(DesignManager.getInstance().patrolPointSelector, coordinate.world, Quaternion.identity) as Transform;
								patrolPoint.GetComponent<PatrolSelector>().CheckPlacement();
								route.AddPatrolPoint(patrolPoint);
								patrolPoint.GetComponent<PatrolSelector>().placed = true;
							}
						}
						continue;
					}
					case "": {
						continue;
					}
				}
				AManager<GUIManager>.getInstance().AddTextLine("No handler for: " + section + " (Please report this)");
			}
			DesignManager.getInstance().ParseAllRoads();
			DesignationManager.getInstance().HideDesignations();
		}
		
		/// <summary>
		/// Same as version 2, except that build orders also carry a 16-bit-length block data list.
		/// </summary>
		private void LoadVersion3(Stream stream) {
			DesignManager.getInstance().Init();
			ulong size = SaveHelper.GetUInt64(stream);
			
			DesignationManager design = DesignationManager.getInstance();
			while (stream.Position < stream.Length) {
				MemoryStream data = new MemoryStream();
				int sectionLength = (int) SaveHelper.GetUInt32(stream);
				if (sectionLength < 1) { continue; }
				byte[] byteBuffer = new byte[sectionLength];
				stream.Read(byteBuffer, 0, sectionLength);
				SaveHelper.WriteBytes(data, byteBuffer);
				data.Seek(0, SeekOrigin.Begin);
				string section = SaveHelper.GetString(data);
				data.Seek(0, SeekOrigin.Begin);
				switch (section) {
					case "FarmDesignation": {
						Transform farm = GameObject.Instantiate(DesignManager.getInstance().farmDesignation, Vector3.zero, Quaternion.identity) as Transform;
						DesignManager.getInstance().AddDesignation(farm, eDesignType.FARM);
						farm.GetComponent<FarmDesignation>().Load(data);
						DesignManager.getInstance().SetFarmBlocks(farm);
						farm.renderer.enabled = false;
						continue;
					}
					case "BuildDesignation": {
						string loadObjType = SaveHelper.GetString(data);
						while (data.Position < data.Length) {
							Coordinate coordinate = Coordinate.FromBlock(new Vector3i(SaveHelper.GetInt32(data), SaveHelper.GetInt32(data), SaveHelper.GetInt32(data)));
							int newBlock = SaveHelper.GetUInt16(data);
							
							List<IBlockData> blockData = new List<IBlockData>();
							// A length of 0 means the order has no block data, and nothing more is
							// read for it.
							int dataLength = SaveHelper.GetUInt16(data);
							if (dataLength > 0) {
								MemoryStream additionalData = new MemoryStream();
								byte[] dataByteBuffer = new byte[dataLength];
								data.Read(dataByteBuffer, 0, dataLength);
								SaveHelper.WriteBytes(additionalData, dataByteBuffer);
								additionalData.Seek(0, SeekOrigin.Begin);
								while (additionalData.Position < additionalData.Length) {
									System.Type type = System.Type.GetType(SaveHelper.GetString(additionalData));
									ushort dataVersion = SaveHelper.GetUInt16(additionalData);
									int contentLength = SaveHelper.GetInt32(additionalData);
									dataByteBuffer = new byte[contentLength];
									// The content is read before the type check so the stream
									// stays aligned even when the entry is skipped.
									additionalData.Read(dataByteBuffer, 0, contentLength);
									// An entry is skipped if its type name does not resolve, if
									// the type is abstract, or if it lacks either interface.
									if (type == null || type.IsAbstract || !typeof(IBlockData).IsAssignableFrom(type) || !typeof(IBlockDataSave).IsAssignableFrom(type)) {
										continue;
									}
									// The type must have a constructor taking the content bytes
									// and the data version.
									IBlockData newBlockData = System.Activator.CreateInstance(type, dataByteBuffer, dataVersion) as IBlockData;
									blockData.Add(newBlockData);
								}
							}
							
							if (DesignManager.getInstance().ValidateBuildBlock(coordinate, newBlock)) {
								design.Set(coordinate, DesignationManager.BuildColor);
								if (!DesignManager.getInstance().buildPool.blocks.ContainsKey(coordinate)) {
									// Without restored data the order is built the same way as in
									// the older layouts.
									if (blockData.Count > 0) {
										DesignManager.getInstance().buildPool.blocks.Add(coordinate, new Tasks.WorkBuildBlock(DesignManager.getInstance().buildPool, coordinate, Timber_and_Stone.Blocks.BlockProperties.blocks[(int) newBlock], blockData.ToArray()));
									} else {
										DesignManager.getInstance().buildPool.blocks.Add(coordinate, new Tasks.WorkBuildBlock(DesignManager.getInstance().buildPool, coordinate, Timber_and_Stone.Blocks.BlockProperties.blocks[(int) newBlock]));
									}
								}
							}
						}
						continue;
					}
					case "MineDesignation": {
						string loadObjType = SaveHelper.GetString(data);
						while (data.Position < data.Length) {
							Coordinate coordinate = Coordinate.FromBlock(new Vector3i(SaveHelper.GetInt32(data), SaveHelper.GetInt32(data), SaveHelper.GetInt32(data)));
							if (DesignManager.getInstance().ValidateMineBlock(coordinate)) {
								design.Set(coordinate, DesignationManager.MineColor);
								if (!DesignManager.getInstance().minePool.blocks.ContainsKey(coordinate)) {
									DesignManager.getInstance().minePool.blocks.Add(coordinate, new Tasks.WorkMineBlock(DesignManager.getInstance().minePool, coordinate));
								}
							}
						}
						continue;
					}
					case "RoadDesignation": {
						string loadObjType = SaveHelper.GetString(data);
						while (data.Position < data.Length) {
							Coordinate coordinate = Coordinate.FromBlock(new Vector3i(SaveHelper.GetInt32(data), SaveHelper.GetInt32(data), SaveHelper.GetInt32(data)));
							if (DesignManager.getInstance().ValidateRoadBlock(coordinate)) {
								design.Set(coordinate, DesignationManager.RoadColor);
								if (!DesignManager.getInstance().roadCoords.Contains(coordinate)) {
									DesignManager.getInstance().roadCoords.Add(coordinate);
								}
							}
						}
						continue;
					}
					case "LivestockDesignation": {
						while (data.Position < data.Length) {
							Transform design0 = GameObject.Instantiate(DesignManager.getInstance().livestockDesignation, Vector3.zero, Quaternion.identity) as Transform;
							design0.GetComponent<LivestockDesignation>().Load(data);
							DesignManager.getInstance().AddDesignation(design0, eDesignType.LIVESTOCK);
							design0.renderer.enabled = false;
						}
						continue;
					}
					case "HallDesignation": {
						Transform design0 = GameObject.Instantiate(DesignManager.getInstance().hallDesignation, Vector3.zero, Quaternion.identity) as Transform;
						design0.GetComponent<HallDesignation>().Load(data);
						DesignManager.getInstance().AddDesignation(design0, eDesignType.HALL);
						design0.renderer.enabled = false;
						continue;
					}
					case "GuardPosition": {
						string loadObjType = SaveHelper.GetString(data);
						while (data.Position < data.Length) {
							Coordinate coordinate = Coordinate.FromBlock(new Vector3i(SaveHelper.GetInt32(data), SaveHelper.GetInt32(data), SaveHelper.GetInt32(data)));
							Transform design0 = GameObject.Instantiate(DesignManager.getInstance().guardPointSelector, coordinate.world-new Vector3(.1F, 0F, .1F), Quaternion.identity) as Transform;
							GuardPoint guardPoint = design0.GetComponent<GuardPoint>();
							guardPoint.maxGuards = SaveHelper.GetInt32(data);
							guardPoint.radius = SaveHelper.GetInt32(data);
							int guardData = data.ReadByte();
							guardPoint.allowArchers = (guardData & 1) > 0;
							guardPoint.allowInfantry = (guardData & 2) > 0;
							DesignManager.getInstance().AddGuardPoint(design0);
						}
						continue;
					}
					// Routes are read as in version 2.
					case "PatrolRoute": {
						string loadObjType = SaveHelper.GetString(data);
						while (data.Position < data.Length) {
							int entrySize = SaveHelper.GetUInt16(data);
							MemoryStream routeData = new MemoryStream();
							byte[] entryByteBuffer = new byte[entrySize];
							data.Read(entryByteBuffer, 0, entrySize);
							SaveHelper.WriteBytes(routeData, entryByteBuffer);
							routeData.Seek(0, SeekOrigin.Begin);
							PatrolRoute route = new PatrolRoute();
							DesignManager.getInstance().patrolRoutes.Add(route);
							route.maxWorkers = SaveHelper.GetInt32(routeData);
							int routeBuffer = routeData.ReadByte();
							route.allowArchers = (routeBuffer & 1) > 0;
							route.allowInfantry = (routeBuffer & 2) > 0;
							route.loop = (routeBuffer & 4) > 0;
							int j = 0;
							while (routeData.Position < routeData.Length) {
								ushort patrolLength = SaveHelper.GetUInt16(routeData);
								Coordinate coordinate = Coordinate.FromBlock(new Vector3i(SaveHelper.GetInt32(routeData), SaveHelper.GetInt32(routeData), SaveHelper.GetInt32(routeData)));
								Transform patrolPoint = GameObject.Instantiate(DesignManager.getInstance().patrolPointSelector, coordinate.world, Quaternion.identity) as Transform;
								patrolPoint.GetComponent<PatrolSelector>().CheckPlacement();
								route.AddPatrolPoint(patrolPoint);
								patrolPoint.GetComponent<PatrolSelector>().placed = true;
								j++;
							}
						}
						continue;
					}
					case "": {
						continue;
					}
				}
				AManager<GUIManager>.getInstance().AddTextLine("No handler for: " + section + " (Please report this)");
			}
			// As in the older layouts, edge roads are recomputed and the markers hidden after
			// loading.
			DesignManager.getInstance().ParseAllRoads();
			DesignationManager.getInstance().HideDesignations();
		}
	}
}
