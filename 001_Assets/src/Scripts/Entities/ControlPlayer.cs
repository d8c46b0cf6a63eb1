/*
 * Handles per-frame player input for the faction: camera movement, pause and depth keys, unit
 * selection, the right-click context menu, and designing zones and buildings. Update returns early
 * when control is off, when the game is not running, or when the escape menu is open, and it hands
 * everything to FirstPersonControls while a unit is driven in first person. Designing keeps a drag
 * box or a placement preview alive across frames: a click starts it, each frame resizes it to the
 * picked block, and releasing the button commits it to the design manager.
 */
using UnityEngine;
using System.Collections.Generic;
using Timber_and_Stone;
using Timber_and_Stone.API;
using Timber_and_Stone.Blocks;
using Timber_and_Stone.BlockData;
using Timber_and_Stone.Tasks;

public class ControlPlayer : AFactionController {
	// Cameras
	public Transform RTScamera;
	public Transform fullCamera;
	public Transform adventurerCam;
	public Transform sky;
	/// <summary>
	/// While false, Update does nothing but track real time.
	/// </summary>
	public bool canControl;
	/// <summary>
	/// Chooses which of RTScamera and fullCamera is enabled and zoomed; SwitchCamera flips it.
	/// </summary>
	public bool fullCameraControl;

	// Selection
	public MonoBehaviour selectedObject;
	/// <summary>
	/// While set, Update drives this unit through FirstPersonControls, and the unit's own eat and
	/// sleep logic stops.
	/// </summary>
	public APlayableEntity firstPersonUnit;

	// Designing
	public bool designing;
	public eDesignType designType;
	/// <summary>
	/// When set, the next Designing call undoes one step: it drops the last patrol point, or
	/// cancels the design for other types.
	/// </summary>
	public bool contextCancel;
	public Transform buildObj;
	public eChopType chopType;
	/// <summary>
	/// Crop index copied into new farm zones, in the same order as FarmDesignation's crop tables.
	/// </summary>
	public int cropType;
	public PatrolRoute patrolroute;
	public BlockProperties buildingMaterial;
	/// <summary>
	/// Variants of buildingMaterial; buildingVariationIndex picks one and is -1 when there are
	/// none.
	/// </summary>
	public IBlockData[][] buildingVariations;
	public int buildingVariationIndex;
	public int buildTile;
	public bool buildingTrimless;
	public bool buildingPillarless;

	/// <summary>
	/// The drag box being sized; startChunk and startBlock anchor its first corner.
	/// </summary>
	private Transform selectBox;
	private Vector3 startChunk;
	private Vector3 startBlock;
	private Vector3 selectSize;
	/// <summary>
	/// Preview object for single-point placement of structures, guard points and patrol points.
	/// </summary>
	private Transform placing;
	/// <summary>
	/// Real time of the previous frame, so camera speed ignores Time.timeScale and still works
	/// while paused.
	/// </summary>
	private float lastRealTime;

	void Update() {
		float delta = Time.realtimeSinceStartup - lastRealTime;
		lastRealTime = Time.realtimeSinceStartup;
		GUIManager guiMgr = AManager<GUIManager>.getInstance();
		// lastRealTime was already updated, so after a blocked period the next delta covers one
		// frame rather than the whole blocked time.
		if (!canControl || !guiMgr.inGame || guiMgr.escapeMenu > -1) {
			return;
		}
		Options options = AManager<Options>.getInstance();
		if (firstPersonUnit != null) {
			FirstPersonControls();
			return;
		}
		CameraControls(options, delta);
		// Pause toggles on timeScale, where 0 means paused.
		if (options.GetPauseKey()) {
			if (Time.timeScale == 0) AManager<TimeManager>.getInstance().play();
			else AManager<TimeManager>.getInstance().pause();
		}
		if (options.GetDepthLevelDownKey()) AManager<ChunkManager>.getInstance().ZLevelDown();
		if (options.GetDepthLevelUpKey()) AManager<ChunkManager>.getInstance().ZLevelUp(false);
		if (options.GetGridToggleKey()) options.showGrid = !options.showGrid;
		APlayableEntity entity = selectedObject as APlayableEntity;
		if (entity != null) {
			HumanSettlerWindow window = guiMgr.GetComponent<HumanSettlerWindow>();
			// The first pressed key wins: info 0, profession 1, equipment 2, preferences 3, none
			// -1.
			int menu = options.GetUnitInfoKey() ? 0 : options.GetUnitProfessionKey() ? 1 : options.GetUnitEquipmentKey() ? 2 : options.GetUnitPreferencesKey() ? 3 : -1;
			if (menu >= 0) {
				window.entity = entity;
				window.entityMenu = menu;
			}
			if (options.GetUnitHaltKey()) entity.interruptTask(new TaskStopped());
		}
		// A right click cancels an ongoing drag; otherwise it opens the context window at the
		// cursor, with y flipped because GUI coordinates start at the top.
		if (Input.GetMouseButtonDown(1) && !guiMgr.mouseInGUI) {
			if (selectBox != null) {
				CancelSelecting();
			} else {
				ContextWindow context = guiMgr.GetComponent<ContextWindow>();
				context.windowPos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
				context.contextState = "open";
			}
		}
		if (designing) {
			Designing(guiMgr);
		} else if (Input.GetMouseButtonDown(0) && !guiMgr.mouseInGUI) {
			RaycastHit hit;
			if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit)) {
				SelectObject(hit.transform, false);
			} else {
				DeSelect();
			}
		}
	}

	/// <summary>
	/// Moves the rig along its own axes, scaled by real-time delta, and clamps x and z to within
	/// ±edge. Rotation turns the rig, and zoom moves the active camera along its own forward.
	/// Holding the middle mouse in full-camera mode adds mouse look: yaw on the rig, pitch on the
	/// camera.
	/// </summary>
	private void CameraControls(Options options, float delta) {
		Vector3 move = Vector3.zero;
		if (options.GetCameraForwardKey()) move += Vector3.forward;
		if (options.GetCameraBackwardKey()) move += Vector3.back;
		if (options.GetCameraLeftKey()) move += Vector3.left;
		if (options.GetCameraRightKey()) move += Vector3.right;
		transform.Translate(move * options.scrollSpeed * delta, Space.Self);
		float edge = AManager<WorldManager>.getInstance().GetEdgePosition();
		transform.position = new Vector3(Mathf.Clamp(transform.position.x, -edge, edge), transform.position.y, Mathf.Clamp(transform.position.z, -edge, edge));
		if (options.GetCameraRotateLeftKey()) transform.Rotate(0, -options.rotateSpeed * delta, 0);
		if (options.GetCameraRotateRightKey()) transform.Rotate(0, options.rotateSpeed * delta, 0);
		Transform cam = fullCameraControl ? fullCamera : RTScamera;
		if (options.GetCameraZoomInKey()) cam.localPosition += cam.localRotation * Vector3.forward * options.zoomSpeed * delta;
		if (options.GetCameraZoomOutKey()) cam.localPosition -= cam.localRotation * Vector3.forward * options.zoomSpeed * delta;
		if (fullCameraControl && Input.GetMouseButton(2)) {
			transform.Rotate(0, Input.GetAxis("Mouse X") * options.rotateSpeed * delta, 0);
			fullCamera.Rotate(-Input.GetAxis("Mouse Y") * options.rotateSpeed * delta, 0, 0);
		}
	}

	private void Designing(GUIManager guiMgr) {
		ChunkManager cm = AManager<ChunkManager>.getInstance();
		DesignManager dm = AManager<DesignManager>.getInstance();
		if (contextCancel) {
			contextCancel = false;
			if (designType == eDesignType.PATROL) {
				if (patrolroute.patrolPoints.Count > 0) patrolroute.RemoveLastPoint();
			} else {
				CancelDesigning(true);
			}
			return;
		}
		// c is null when the ray hits no block.
		Vector3[] c = cm.Pick(Camera.main.transform.position, Camera.main.ScreenPointToRay(Input.mousePosition).direction, true);
		bool click = Input.GetMouseButtonDown(0) && !guiMgr.mouseInGUI;
		bool onTop = designType == eDesignType.BUILD || designType == eDesignType.STRUCTURE || designType == eDesignType.PATROL;
		// Build, structure and patrol target the cell at c[1] + c[2]; other types use c[1]. Every
		// use of target below first checks that c is not null.
		Coordinate target = c == null ? default(Coordinate) : Coordinate.FromChunkBlock(c[0], onTop ? c[1] + c[2] : c[1]);
		if (designType == eDesignType.STRUCTURE) {
			// The preview is created once and kept across frames. A click where the structure
			// reports canBuild hands it to the crafting manager and clears placing, so the next
			// frame starts a new preview.
			if (placing == null) {
				placing = Instantiate(buildObj, Vector3.zero, Quaternion.identity) as Transform;
				placing.GetComponent<BuildStructure>().Init(true);
				placing.GetComponent<BuildStructure>().choosing = true;
			}
			BuildStructure structure = placing.GetComponent<BuildStructure>();
			if (c != null) {
				placing.position = cm.GetWorldPosition(c[0], c[1] + c[2]) - new Vector3(0, cm.voxelSize / 2, 0);
				structure.SetStartPositions(c[0], c[1] + c[2]);
			}
			if (click && c != null && structure.canBuild) {
				structure.choosing = false;
				AManager<CraftingManager>.getInstance().AddStructure(placing);
				placing = null;
			}
			return;
		}
		if (designType == eDesignType.GUARD || designType == eDesignType.PATROL) {
			if (placing == null) {
				placing = Instantiate(designType == eDesignType.GUARD ? dm.guardPointSelector : dm.patrolPointSelector, Vector3.zero, Quaternion.identity) as Transform;
				if (designType == eDesignType.PATROL) placing.GetComponent<PatrolSelector>().Init(true);
			}
			if (c != null) {
				placing.position = designType == eDesignType.GUARD ? target.world - new Vector3(.1f, 0, .1f) : target.world;
			}
			// Each successful click places a point and clears placing, so a new selector appears
			// next frame and the patrol route grows by one point per click.
			if (click && c != null) {
				if (designType == eDesignType.GUARD && placing.GetComponent<GuardPoint>().canPlace) {
					placing.GetComponent<GuardPoint>().placed = true;
					dm.AddGuardPoint(placing);
					placing = null;
				} else if (designType == eDesignType.PATROL && placing.GetComponent<PatrolSelector>().canPlace) {
					patrolroute.AddPatrolPoint(placing);
					placing.GetComponent<PatrolSelector>().placed = true;
					placing = null;
				}
			}
			return;
		}
		// A click anchors the drag at the target and spawns the selection prefab: build uses
		// buildObject, mine and chop share mineObject, and every other type uses roadObject.
		if (click && c != null) {
			startChunk = target.chunk;
			startBlock = target.block;
			Transform prefab = designType == eDesignType.BUILD ? dm.buildObject : designType == eDesignType.MINE || designType == eDesignType.CHOP ? dm.mineObject : dm.roadObject;
			selectBox = Instantiate(prefab, Vector3.zero, Quaternion.identity) as Transform;
			guiMgr.designSelection = selectBox;
			dm.lastSize = Vector3.zero;
		}
		if (selectBox == null) {
			return;
		}
		if (c != null) {
			// The size includes the end cell, so it is diff plus one in the drag's direction:
			// dragging x from 5 to 3 gives diff -2 and size -3. Types other than build, mine and
			// road are one block tall.
			Vector3i diff = target.absolute - Coordinate.FromChunkBlock(startChunk, startBlock).absolute;
			bool flat = designType != eDesignType.BUILD && designType != eDesignType.MINE && designType != eDesignType.ROAD;
			selectSize = new Vector3(diff.x + (diff.x < 0 ? -1 : 1), flat ? 1 : diff.y + (diff.y < 0 ? -1 : 1), diff.z + (diff.z < 0 ? -1 : 1));
			// Chop boxes are drawn 10 tall whatever the drag.
			selectBox.localScale = new Vector3(selectSize.x, designType == eDesignType.CHOP ? 10 : selectSize.y, selectSize.z);
			// Places the box at the start cell's corner; on a negative axis it shifts by one voxel
			// so the negatively scaled box still covers the start cell.
			selectBox.position = cm.GetWorldPosition(startChunk, startBlock) - Vector3.one * cm.voxelSize / 2
				+ new Vector3(selectSize.x < 0 ? cm.voxelSize : 0, selectSize.y < 0 ? cm.voxelSize : 0, selectSize.z < 0 ? cm.voxelSize : 0);
		}
		// The manager previews the area every frame while the drag lasts.
		switch (designType) {
			case eDesignType.BUILD: dm.SelectingBuildArea(selectSize, startChunk, startBlock, selectBox); break;
			case eDesignType.MINE: dm.SelectingMineArea(selectSize, startChunk, startBlock, selectBox); break;
			case eDesignType.ROAD: dm.SelectingRoadArea(selectSize, startChunk, startBlock, selectBox); break;
			case eDesignType.CHOP: dm.SelectingChopArea(selectSize, startChunk, startBlock, selectBox); break;
		}
		// Nothing is committed until the left button is released.
		if (!Input.GetMouseButtonUp(0)) {
			return;
		}
		switch (designType) {
			case eDesignType.BUILD:
				List<IBlockData> data = new List<IBlockData>();
				// Passes on the chosen variation's data plus a texture-variant flag when trimless
				// or pillarless is set; with neither, null is passed.
				if (buildingVariations != null && buildingVariationIndex >= 0) data.AddRange(buildingVariations[buildingVariationIndex]);
				if (buildingTrimless || buildingPillarless) data.Add(new BlockDataTextureVariant((buildingTrimless ? TextureVariant.Trimless : TextureVariant.None) | (buildingPillarless ? TextureVariant.Pillar : TextureVariant.None)));
				dm.CloseBuildSelection(startChunk, startBlock, buildingMaterial, data.Count > 0 ? data.ToArray() : null, selectBox);
				break;
			case eDesignType.MINE: dm.CloseMineSelection(startChunk, startBlock, selectBox); break;
			case eDesignType.ROAD: dm.CloseRoadSelection(startChunk, startBlock, selectBox); break;
			case eDesignType.CHOP: dm.CloseChopSelection(startChunk, startBlock, selectBox, chopType); break;
			default:
				// Farm, hall and livestock zones are built here, with one coordinate per column of
				// the drag at the start's height, stepping toward negative sizes; e.g. size (-2,
				// 1, 3) adds 2 × 3 = 6 coordinates.
				Transform zone = Instantiate(designType == eDesignType.FARM ? dm.farmDesignation : designType == eDesignType.HALL ? dm.hallDesignation : dm.livestockDesignation, selectBox.position, Quaternion.identity) as Transform;
				for (int x = 0; x != (int)selectSize.x; x += selectSize.x < 0 ? -1 : 1) {
					for (int z = 0; z != (int)selectSize.z; z += selectSize.z < 0 ? -1 : 1) {
						zone.GetComponent<ADesignation>().AddCoordinate(Coordinate.FromChunkBlock(startChunk, startBlock + new Vector3(x, 0, z)));
					}
				}
				// Only farms take the crop chosen in the menu.
				if (designType == eDesignType.FARM) zone.GetComponent<FarmDesignation>().crop = cropType;
				dm.AddDesignation(zone, designType);
				Destroy(selectBox.gameObject);
				break;
		}
		// Clears the drag so the next click starts a new one.
		selectBox = null;
		guiMgr.designSelection = null;
	}

	/// <summary>
	/// Destroys any drag box or preview and clears the design manager's selection state; each step
	/// checks or clears its own object, so it also works when nothing is active.
	/// </summary>
	private void CancelSelecting() {
		if (selectBox != null) Destroy(selectBox.gameObject);
		if (placing != null) Destroy(placing.gameObject);
		selectBox = null;
		placing = null;
		AManager<GUIManager>.getInstance().designSelection = null;
		AManager<DesignManager>.getInstance().selectedBlocks.Clear();
		AManager<DesignManager>.getInstance().CancelSelecting();
	}

	/// <summary>
	/// Cancels any current design without closing the menu and drops the selection. A build design
	/// needs buildingMaterial already set and starts on its first variation (-1 if there are none);
	/// a patrol design gets a new route.
	/// </summary>
	public void StartDesigning(eDesignType type) {
		CancelDesigning(false);
		DeSelect();
		designing = true;
		designType = type;
		if (type == eDesignType.BUILD) {
			buildingVariations = buildingMaterial.getVariations();
			buildingVariationIndex = buildingVariations == null || buildingVariations.Length == 0 ? -1 : 0;
		} else if (type == eDesignType.PATROL) {
			patrolroute = new PatrolRoute();
		}
		AManager<DesignationManager>.getInstance().ShowDesignations();
	}

	/// <summary>
	/// A patrol route with at least one point is kept in the manager's route list, and an empty one
	/// is dropped. Designations stay visible when the context toggle has them on. closeMenu also
	/// resets the design and military menus.
	/// </summary>
	public void CancelDesigning(bool closeMenu) {
		CancelSelecting();
		if (designing && designType == eDesignType.PATROL && patrolroute != null && patrolroute.patrolPoints.Count > 0) {
			AManager<DesignManager>.getInstance().patrolRoutes.Add(patrolroute);
		}
		designing = false;
		if (!AManager<DesignationManager>.getInstance().contextDesignToggle) {
			AManager<DesignationManager>.getInstance().HideDesignations();
		}
		if (closeMenu) {
			GUIManager guiMgr = AManager<GUIManager>.getInstance();
			guiMgr.DesignRestart();
			guiMgr.GetComponent<DesignMenu>().designMenu = eDesignMenu.NONE;
			guiMgr.GetComponent<DesignMenu>().militaryMenu = 0;
		}
	}

	/// <summary>
	/// Walks up from the hit transform until a component is found. On each level it tries a
	/// playable entity, then a structure, then any behaviour implementing IGUIWindow. Only entities
	/// and structures get highlighted, and specifyAction also points the settler window at the
	/// entity.
	/// </summary>
	public void SelectObject(Transform obj, bool specifyAction) {
		DeSelect();
		for (Transform t = obj; t != null && selectedObject == null; t = t.parent) {
			selectedObject = t.GetComponent<APlayableEntity>();
			if (selectedObject == null) selectedObject = t.GetComponent<BuildStructure>();
			if (selectedObject == null) selectedObject = t.GetComponent(typeof(IGUIWindow)) as MonoBehaviour;
		}
		if (selectedObject is APlayableEntity) {
			((APlayableEntity)selectedObject).Select();
			if (specifyAction) AManager<GUIManager>.getInstance().GetComponent<HumanSettlerWindow>().entity = (APlayableEntity)selectedObject;
		} else if (selectedObject is BuildStructure) {
			((BuildStructure)selectedObject).Select();
		}
	}

	public void DeSelect() {
		if (selectedObject is APlayableEntity) {
			((APlayableEntity)selectedObject).Deselect();
		} else if (selectedObject is BuildStructure) {
			((BuildStructure)selectedObject).Deselect();
		}
		selectedObject = null;
	}

	public void MoveToPosition(Vector3 position) {
		transform.position = position;
	}

	/// <summary>
	/// Afterwards exactly one of the two overhead cameras is enabled.
	/// </summary>
	public void SwitchCamera() {
		fullCameraControl = !fullCameraControl;
		RTScamera.camera.enabled = !fullCameraControl;
		fullCamera.camera.enabled = fullCameraControl;
	}

	/// <summary>
	/// Parents the adventurer camera to the unit at height 0.35, facing the unit's yaw, and
	/// disables both overhead cameras.
	/// </summary>
	public void CreateFirstPersonView(APlayableEntity entity) {
		firstPersonUnit = entity;
		adventurerCam.parent = entity.transform;
		adventurerCam.localPosition = new Vector3(0, 0.35f, 0);
		adventurerCam.eulerAngles = new Vector3(0, entity.transform.eulerAngles.y, 0);
		adventurerCam.camera.enabled = true;
		RTScamera.camera.enabled = false;
		fullCamera.camera.enabled = false;
	}

	/// <summary>
	/// Restores the overhead camera chosen by fullCameraControl, moves the rig to the unit and
	/// interrupts its task; firstPersonUnit must still be set until the last line.
	/// </summary>
	public void CancelFirstPersonView() {
		adventurerCam.camera.enabled = false;
		adventurerCam.parent = transform;
		RTScamera.camera.enabled = !fullCameraControl;
		fullCamera.camera.enabled = fullCameraControl;
		MoveToPosition(firstPersonUnit.transform.position);
		firstPersonUnit.interruptTask();
		firstPersonUnit = null;
	}

	/// <summary>
	/// Flattens the camera's forward onto the ground; (z, 0, -x) is that direction turned 90
	/// degrees clockwise seen from above, i.e. to the right, so (0,0,1) gives (1,0,0). Normalizing
	/// keeps diagonals from being faster, and with no keys pressed the result is zero.
	/// </summary>
	public Vector3 FirstPersonControlsGetDirectionVector() {
		Options options = AManager<Options>.getInstance();
		Vector3 forward = adventurerCam.forward;
		forward.y = 0;
		forward.Normalize();
		Vector3 right = new Vector3(forward.z, 0, -forward.x);
		Vector3 v = Vector3.zero;
		if (options.GetCameraForwardKey()) v += forward;
		if (options.GetCameraBackwardKey()) v -= forward;
		if (options.GetCameraLeftKey()) v -= right;
		if (options.GetCameraRightKey()) v += right;
		return v.normalized;
	}

	/// <summary>
	/// Ends first-person mode if the unit has died. Mouse X turns the camera about the world up
	/// axis, and while an attack task is on top, no new action starts.
	/// </summary>
	private void FirstPersonControls() {
		if (!firstPersonUnit.isAlive()) {
			CancelFirstPersonView();
			return;
		}
		adventurerCam.Rotate(0, Input.GetAxis("Mouse X") * AManager<Options>.getInstance().rotateSpeed * Time.deltaTime, 0, Space.World);
		if (firstPersonUnit.peekTaskStack() is TaskAdventureAttack) {
			return;
		}
		RaycastHit hit;
		// A right click on a built structure within 0.5 units with storage index 7, 8 or 99 opens
		// it as the adventure storage.
		if (Input.GetMouseButtonDown(1) && !AManager<GUIManager>.getInstance().mouseInGUI && Physics.Raycast(adventurerCam.camera.ScreenPointToRay(Input.mousePosition), out hit, 0.5f)) {
			BuildStructure storage = hit.transform.GetComponent<BuildStructure>();
			if (storage != null && storage.isBuilt && (storage.storageIndex == 7 || storage.storageIndex == 8 || storage.storageIndex == 99)) {
				AManager<GUIManager>.getInstance().adventureStorage = hit.transform;
			}
		}
		// Priority each frame: a left click attacks; otherwise movement input starts walking
		// unless the unit is already walking; otherwise an empty task stack gets TaskAdventure.
		if (Input.GetMouseButtonDown(0) && !AManager<GUIManager>.getInstance().mouseInGUI) {
			firstPersonUnit.interruptTask(new TaskAdventureAttack(firstPersonUnit));
		} else if (FirstPersonControlsGetDirectionVector() != Vector3.zero && !(firstPersonUnit.peekTaskStack() is TaskAdventureWalk)) {
			firstPersonUnit.interruptTask(new TaskAdventureWalk(firstPersonUnit));
		} else if (firstPersonUnit.peekTaskStack() == null) {
			firstPersonUnit.interruptTask(new TaskAdventure());
		}
	}
}
