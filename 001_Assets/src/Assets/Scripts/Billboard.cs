/*
 * Turns the object to face the rendering camera, keeping only yaw.
 */
using UnityEngine;

public class Billboard : MonoBehaviour 
{
	void OnWillRenderObject()
	{
		transform.LookAt(Camera.current.transform);
		transform.localEulerAngles = new Vector3(0,transform.localEulerAngles.y,0);
	}
}
