/*
 * Keeps triggered true while any collider carrying an Enemy component is inside; destroyed
 * colliders are pruned each frame before the flag is set.
 */
using UnityEngine;
using System.Collections.Generic;

public class TriggerZone : MonoBehaviour {
	public bool triggered;
	private List<Collider> inside = new List<Collider>();

	void Update() {
		inside.RemoveAll(c => c == null);
		triggered = inside.Count > 0;
	}

	void OnTriggerEnter(Collider other) {
		if (other.GetComponent<Enemy>() != null && !inside.Contains(other)) {
			inside.Add(other);
		}
	}

	void OnTriggerExit(Collider other) {
		inside.Remove(other);
	}
}
