/*
 * While selecting is set, it follows the mouse each frame. It picks a voxel through the chunk
 * manager and moves a spawned wagon structure to that spot. goodPosition reports whether the
 * structure can be built there.
 */
using UnityEngine;
using System.Collections.Generic;
using Timber_and_Stone;

public class StartSelector : MonoBehaviour {
	
	public bool goodPosition = false;
	public bool selecting;
	
	public Material goodTex;
	public Material badTex;
	
	public List<Vector3> newVertices;
	public List<int> newTriangles;
	
	public float voxelSize;
	public int[,] heights;
	
	public Transform wagonObject;
	public Transform wagon;
	
	
	void Start()
	{
		// The wagon is spawned once at the origin and set up with Init(true) before any
		// positioning.
		wagon = GameObject.Instantiate(wagonObject, Vector3.zero, Quaternion.identity) as Transform;
		wagon.GetComponent<BuildStructure>().Init(true);
	}
	
	void Update()
	{
		if(selecting)
		{
			CheckPosition();
		}
	}
	
	public void CheckPosition()
	{
		RaycastHit hit;
		
		Vector3[] c = null;
		
		// A ray that hits a PickPlane starts the voxel pick at the hit point, along the
		// camera-to-hit direction. Any other hit, or no hit, picks from the camera along the mouse
		// ray.
		if(Physics.Raycast(Camera.mainCamera.ScreenPointToRay(Input.mousePosition), out hit)==true){
			if(hit.transform.tag == "PickPlane")
			{
				Vector3 inVec = hit.point - Camera.mainCamera.transform.position;
				inVec = inVec.normalized;
				c = AManager<ChunkManager>.getInstance().Pick(hit.point, inVec, true);
				if(c == null)
				{
					// A null pick shows the bad material, clears goodPosition and stops before the
					// wagon is moved.
					RenderBad();
					goodPosition = false;
					return;
				}
			}
			else
			{
				c = AManager<ChunkManager>.getInstance().Pick(Camera.mainCamera.transform.position, Camera.mainCamera.ScreenPointToRay(Input.mousePosition).direction, true);
				if(c == null)
				{
					RenderBad();
					goodPosition = false;
					return;
				}
			}
		}
		else
		{
			c = AManager<ChunkManager>.getInstance().Pick(Camera.mainCamera.transform.position, Camera.mainCamera.ScreenPointToRay(Input.mousePosition).direction, true);
			if(c == null)
			{
				RenderBad();
				goodPosition = false;
				return;
			}
		}
		
		// Element 0 of the pick is used as the chunk, and element 1 plus element 2 as the block.
		Vector3 pickedBlock = new Vector3(c[1].x, c[1].y, c[1].z);
		Vector3 startBlock = pickedBlock + c[2];
		Vector3 wagonPosition = AManager<ChunkManager>.getInstance().GetWorldPosition(c[0], startBlock);
		
		// Lowers the wagon by half a voxel from the returned world position.
		wagonPosition -= new Vector3(0, voxelSize/2, 0);
		wagon.position = wagonPosition;
		
		wagon.GetComponent<BuildStructure>().SetStartPositions(c[0], startBlock);
		// goodPosition takes the structure's canBuild value after SetStartPositions has run.
		goodPosition = wagon.GetComponent<BuildStructure>().canBuild;
	}
	
	public void RenderGood()
	{
		transform.renderer.material = goodTex;
	}
	
	public void RenderBad()
	{
		transform.renderer.material = badTex;
	}
}
