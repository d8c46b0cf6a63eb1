/*
 * A bush that sits on one chunk block. It randomizes its look, tracks berries that regrow after a
 * timer, and switches child renderers between red, purple and empty meshes. It also swaps
 * materials to show whether it is queued for removal. Its GUI window adds it to or takes it off
 * the terrain manager's removal queue, and DeBush spawns particles, destroys the object and turns
 * its block into grass. Save writes a type name, version 1, the positions, the berry count and a
 * flag byte, and Load reads them back in the same order, parents the bush to its chunk, registers
 * it and finishes with Init(true).
 */
using UnityEngine;
using System;
using System.IO;
using Timber_and_Stone;

public class Shrub : MonoBehaviour, IGUIWindow {
	
	public Vector3 chunkPos;
	public Vector3 blockPos;
	public float health;
	public int berryCount;
	public float growCount;
	public int shrubIndex;
	public bool beingDeBushed, beingGathered, inChopQue;
	public Transform chopper;
	public Transform shrubParticles;
	public float berryCounter;
	public bool onFire;
	public Material queTextures;
	public Material textures;
	
	// Use this for initialization
	void Start () {
		health = 100;
	}
	
	void Update() {
		if(berryCount == 0)
		{
			// The timer only runs while the bush is empty. The threshold is 2*60*60 = 7200 seconds
			// of frame time.
			berryCounter += 1 * Time.deltaTime;
			if(berryCounter > 2 * 60 * 60)
			{
				berryCount = 8;
				berryCounter = 0;
				// ShowShrub only enables renderers, so the empty mesh has to be switched off first
				// or it would stay visible beside the new berry mesh.
				HideShrub ();
				ShowShrub();
			}
		}
	}
		

	/// <summary>
	/// Sets a random yaw of 0 to 359 degrees, since the integer Range excludes its maximum, and a
	/// uniform scale from 0.95 to 1.1.
	/// </summary>
	public void Init(bool loadGame) {
		Vector3 angles = transform.eulerAngles;
		angles.y = UnityEngine.Random.Range(0, 360);
		transform.eulerAngles = angles;
		
		float size = UnityEngine.Random.Range(0.95f, 1.1f);
		transform.localScale = new Vector3(size, size, size);
		
		if (loadGame) {
			if (berryCount <= 0) {
				// On load, berryCount already holds the saved value. An empty bush gets a random
				// head start of 0 to 6999 seconds on the 7200-second regrow timer, so loaded
				// bushes refill at different times.
				berryCounter = UnityEngine.Random.Range (0, 7000);
			}
			
			ShowShrub ();
			
			return;
		}
		
		// Range(0,3) yields 0, 1 or 2, and only 1 leaves the bush empty, so about one new bush in
		// three starts without berries.
		if (UnityEngine.Random.Range(0,3) == 1)
			berryCount = 0;
		else
			berryCount = 8;
		
		ShowShrub();
	}
	
	///Bush gather 8 berries and becomes empty
	public bool Gather() {
		// Switches the meshes directly instead of calling HideShrub and ShowShrub, and always
		// returns true.
		transform.Find("bushEmpty").renderer.enabled = true; 
		transform.Find("bushRed").renderer.enabled = false;
		transform.Find("bushPurple").renderer.enabled = false;
		berryCount = 0;
		return true;
	}
	
	public void HideShrub() {
		Renderer[] rend = GetComponentsInChildren<Renderer>();
		foreach(Renderer r in rend)
			r.enabled = false;
	}
	
	/// <summary>
	/// The colour is drawn again on each call at 50/50, so a refill can change a red bush to
	/// purple.
	/// </summary>
	public void ShowShrub() {
		if (berryCount > 0) {
			if (UnityEngine.Random.Range (0, 2) == 1) {
				transform.Find ("bushRed").renderer.enabled = true;
			} else {
				transform.Find ("bushPurple").renderer.enabled = true; 
			}
		} else
			transform.Find("bushEmpty").renderer.enabled = true;
	}
	
	/// <summary>
	/// Puts the queue material on every child renderer. RenderTextured below restores the normal
	/// material the same way.
	/// </summary>
	public void RenderQueued()
	{
		Renderer[] rend = GetComponentsInChildren<Renderer>();
		foreach(Renderer r in rend)
		{
			r.material = queTextures;
		}
	}
	
	public void RenderTextured()
	{
		Renderer[] rend = GetComponentsInChildren<Renderer>();
		foreach(Renderer r in rend)
		{
			r.material = textures;
		}
	}
	
	public void DeBush(Transform chopper) {
		RenderTextured();
		Instantiate(shrubParticles, transform.position + new Vector3(0, 0.15f, 0), Quaternion.identity);
		Destroy(gameObject);
		// The block is set to grass after Destroy is called; Destroy takes effect at the end of
		// the frame, so this call still runs.
		AManager<ChunkManager>.getInstance().SetBlock(Coordinate.FromChunkBlock(chunkPos, blockPos), Timber_and_Stone.Blocks.BlockProperties.BlockGrass);
	}
	
	public void OnTriggerEnter(Collider collider) {
		if (collider.transform.tag == "Arrow")
		{
			collider.transform.parent = this.transform; //So that it moves with all the voxels on the upper layers if the world is shifted.
			collider.transform.GetComponent<Arrow> ().Stick ();
		}
	}
	
	#region PAK
	/// <summary>
	/// Builds slash-separated text from the chunk xyz, block xyz, berry count and queue flag,
	/// ending with a slash, for example "1/0/2/5/3/7/8/False/".
	/// </summary>
	public string GetSaveData() {
		string saveLine = "";
		saveLine += chunkPos.x;
		saveLine += "/" + chunkPos.y;
		saveLine += "/" + chunkPos.z;
		saveLine += "/" + blockPos.x;
		saveLine += "/" + blockPos.y;
		saveLine += "/" + blockPos.z;
		saveLine += "/" + berryCount;
		saveLine += "/" + inChopQue;
		saveLine +="/";
		return saveLine;
		
	}
	#endregion
	
	#region IGUIWindow implementation
	public void GUIwindow() {
		GUIManager gm = AManager<GUIManager>.getInstance();
		GUI.skin = gm.skin;
		
		Vector3 screenPoint = Camera.main.WorldToViewportPoint(transform.position);
		// The window is 206 by 74 and sits 20 pixels right of the bush's screen point. Viewport y
		// is flipped because GUI y grows downward.
		Rect r = new Rect(Screen.width * screenPoint.x + 20, Screen.height - Screen.height * screenPoint.y, 206, 74);
		
		// Sets the GUI manager's mouseInGUI flag while the cursor is over the window.
		if (r.Contains(Event.current.mousePosition))
			AManager<GUIManager>.getInstance().mouseInGUI = true;
		
		gm.DrawWindow(r, "Bush", false);
		
		if (inChopQue == false)
		{
			if (gm.DrawButton(new Rect(r.xMin + 10, r.yMin + 34, r.width - 20, 28), "Cut Down"))
			{

				AManager<TerrainObjectManager>.getInstance().AddToDeBushQue(this);
				if (AManager<Timber_and_Stone.DesignationManager>.getInstance().showingDesignations)
					this.RenderQueued();
				
				AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().selectedObject = null;
			}
		}
		else
		{
			if (gm.DrawButton(new Rect(r.xMin + 10, r.yMin + 34, r.width - 20, 28), "Do Not Cut"))
			{

				RenderTextured();
				AManager<TerrainObjectManager>.getInstance().RemoveFromDebushQue(this);
				inChopQue = false;
				
				AManager<WorldManager>.getInstance().controllerObj.GetComponent<ControlPlayer>().selectedObject = null;
			}
		}
	}
	#endregion
	
	#region Save / Load
	/// <summary>
	/// The field order here must match LoadVersion1: type name, ushort version, six floats, an int
	/// berry count, then one flag byte.
	/// </summary>
	public void Save (Stream ms) {
		SaveHelper.WriteBytes(ms, SaveHelper.GetBytes(GetType().ToString()));
		SaveHelper.WriteBytes(ms, SaveHelper.GetBytes((ushort) 1));
		SaveHelper.WriteBytes(ms, SaveHelper.GetBytes(chunkPos.x));
		SaveHelper.WriteBytes(ms, SaveHelper.GetBytes(chunkPos.y));
		SaveHelper.WriteBytes(ms, SaveHelper.GetBytes(chunkPos.z));

		SaveHelper.WriteBytes(ms, SaveHelper.GetBytes(blockPos.x));
		SaveHelper.WriteBytes(ms, SaveHelper.GetBytes(blockPos.y));
		SaveHelper.WriteBytes(ms, SaveHelper.GetBytes(blockPos.z));
		SaveHelper.WriteBytes(ms, SaveHelper.GetBytes(berryCount));
		
		// Bit 0 of the flag byte holds inChopQue.
		byte flags = 0x0;
		if (inChopQue) flags |= 0x1;
		
		ms.WriteByte(flags);
	}
	
	public void Load (Stream stream) {
		// The class name is read and discarded. Only version 1 is handled, so any other version
		// reads nothing past the version field.
		SaveHelper.GetString(stream); // Class Name
		ushort version = SaveHelper.GetUInt16(stream);
		
		switch (version) {
		case 0x1:
			LoadVersion1(stream);
			break;
		}
	}
	
	private void LoadVersion1(Stream stream) {
		// C# evaluates arguments left to right, so the GetSingle calls below read x, y and z in
		// order.
		float voxelSize = AManager<ChunkManager>.getInstance().voxelSize;
		
		chunkPos = new Vector3(SaveHelper.GetSingle(stream), SaveHelper.GetSingle(stream), SaveHelper.GetSingle(stream));
		blockPos = new Vector3(SaveHelper.GetSingle(stream), SaveHelper.GetSingle(stream), SaveHelper.GetSingle(stream));
		
		transform.parent = AManager<ChunkManager>.getInstance().chunkArray[(int) chunkPos.x, (int) chunkPos.y, (int) chunkPos.z].chunkObj.transform;
		// Centres the bush in x and z and puts it on top of the block in y. For example, with
		// voxelSize 0.2 and block (3,5,1) the local position is (0.7, 1.2, 0.3).
		transform.localPosition = new Vector3(blockPos.x * voxelSize + voxelSize / 2, blockPos.y * voxelSize + voxelSize, blockPos.z * voxelSize + voxelSize / 2);
		
		// The bush is registered before the berry count and flags are read. Init(true) runs last,
		// so it sees the loaded berryCount.
		AManager<TerrainObjectManager>.getInstance().AddShrub(this);
		
		berryCount = SaveHelper.GetInt32(stream);
		int flags = stream.ReadByte();
		inChopQue = (flags & 0x1) > 0;
		
		if (inChopQue)
			AManager<TerrainObjectManager>.getInstance().AddToDeBushQue(this);
		
		Init(true);
	}
	#endregion
}
