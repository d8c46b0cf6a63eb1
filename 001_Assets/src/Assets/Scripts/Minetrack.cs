/*
 * Orients a mine-track piece from its four horizontal neighbours. CheckNeighbors reads the block
 * IDs west, east, south and north of this piece's world coordinate and sets a direction flag for
 * each neighbour whose ID is -75 or -76. When init is true it also asks each such neighbour to
 * redo its own check, so both ends update. SetProperRotation then turns the flags into one visible
 * track mesh plus a Y rotation.
 */
using UnityEngine;
using Timber_and_Stone;

public class Minetrack : MonoBehaviour {
	public Vector3 chunkPos, blockPos;
	
	public int rotation=0;
	
	public bool trackNorth = false;
	public bool trackSouth = false;
	public bool trackEast = false;
	public bool trackWest = false;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// ShowTrack passes init true; neighbours are called with false so they do not call back, which
	/// keeps two adjacent pieces from recursing into each other. Flags are only set here, never
	/// cleared.
	/// </summary>
	public void CheckNeighbors(bool init) {
		int w = AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(chunkPos, blockPos)+new Vector3i(-1,0,0)).properties.getID();
		int e = AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(chunkPos, blockPos)+new Vector3i(1,0,0)).properties.getID();
		int s = AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(chunkPos, blockPos)+new Vector3i(0,0,-1)).properties.getID();
		int n = AManager<ChunkManager>.getInstance().GetBlock(Coordinate.FromChunkBlock(chunkPos, blockPos)+new Vector3i(0,0,1)).properties.getID();
		if (w==-75||w==-76) {
			trackWest = true;
			if (init) {
				var o = AManager<ChunkManager>.getInstance().GetObjAtPosition(chunkPos, blockPos, new Vector3(-1,0,0));
				o.GetComponent<Minetrack>().CheckNeighbors(false);
			}
		}
		if (e==-75||e==-76) {
			trackEast = true;
			if (init) {
				var o = AManager<ChunkManager>.getInstance().GetObjAtPosition(chunkPos, blockPos, new Vector3(1,0,0));
				o.GetComponent<Minetrack>().CheckNeighbors(false);
			}
		}
		if (s==-75||s==-76) {
			trackSouth = true;
			if (init) {
				var o = AManager<ChunkManager>.getInstance().GetObjAtPosition(chunkPos, blockPos, new Vector3(0,0,-1));
				o.GetComponent<Minetrack>().CheckNeighbors(false);
			}
		}
		if (n==-75||n==-76) {
			trackNorth = true;
			if (init) {
				var o = AManager<ChunkManager>.getInstance().GetObjAtPosition(chunkPos, blockPos, new Vector3(0,0,1));
				o.GetComponent<Minetrack>().CheckNeighbors(false);
			}
		}
		SetProperRotation();
	}
	
	/// <summary>
	/// Corners are tested before straights, so a piece with north, east and south neighbours takes
	/// the 90 degree corner. With only east or west neighbours, or none at all, the straight mesh
	/// is turned to 90.
	/// </summary>
	public void SetProperRotation() {
		if (trackNorth&&trackEast) ShowTrack2(90);
		else if (trackNorth&&trackWest) ShowTrack2(0);
		else if (trackSouth&&trackEast) ShowTrack2(180);
		else if (trackSouth&&trackWest) ShowTrack2(270);
		else if (trackSouth||trackNorth) ShowTrack1(0);
		else ShowTrack1(90);
		// eulerAngles returns a struct copy, so it is edited and then written back as a whole.
		Vector3 temp = transform.eulerAngles;
		temp.y = rotation;
		transform.eulerAngles = temp;
	}
	
	/// <summary>
	/// Each ShowTrack variant enables exactly one of three child renderers and stores the angle.
	/// The children must be named minetrack, minetrack2 and minetrack3.
	/// </summary>
	public void ShowTrack1(int angle) {
		transform.Find("minetrack").GetComponent<MeshRenderer>().enabled=true;
		transform.Find("minetrack2").GetComponent<MeshRenderer>().enabled=false;
		transform.Find("minetrack3").GetComponent<MeshRenderer>().enabled=false;
		rotation = angle;
	}
	
	public void ShowTrack2(int angle) {
		transform.Find("minetrack").GetComponent<MeshRenderer>().enabled=false;
		transform.Find("minetrack2").GetComponent<MeshRenderer>().enabled=true;
		transform.Find("minetrack3").GetComponent<MeshRenderer>().enabled=false;
		rotation = angle;
	}
	
	public void ShowTrack3(int angle) {
		transform.Find("minetrack").GetComponent<MeshRenderer>().enabled=false;
		transform.Find("minetrack2").GetComponent<MeshRenderer>().enabled=false;
		transform.Find("minetrack3").GetComponent<MeshRenderer>().enabled=true;
		rotation = angle;
	}
	
	public void ShowTrack() {
		CheckNeighbors(true);
	}
}
