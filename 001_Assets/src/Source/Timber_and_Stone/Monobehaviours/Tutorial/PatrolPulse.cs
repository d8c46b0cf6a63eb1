/*
 * Each frame, scales the object from scaleOffset up to scaleOffset plus pulseAmount and back,
 * taking one second each way.
 */
using UnityEngine;

public class PatrolPulse : MonoBehaviour {

	public Vector3 scaleOffset = new Vector3(1f, 1f, 1f);
	public float pulseAmount = 0.1f;
	
	void Update () {
		float i = Mathf.PingPong(Time.time, 1);
		transform.localScale = new Vector3(scaleOffset.x + i * pulseAmount, scaleOffset.y + i * pulseAmount, scaleOffset.z + i * pulseAmount);
	}
}
