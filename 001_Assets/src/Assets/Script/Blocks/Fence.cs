/*
 * Turns a fence block's model to match its neighbours: it is rotated 90 degrees about Y only when
 * a fence lies on a Z-side neighbour and none lies on an X-side neighbour.
 */
using UnityEngine;
using Timber_and_Stone.API;
using Timber_and_Stone.Blocks;

public class Fence : MonoBehaviour, IBlockData {
	public IBlock block;

	public void SetProperRotation() {
		bool alongZ = block.relative(0, 0, 1).properties is BlockFence || block.relative(0, 0, -1).properties is BlockFence;
		bool alongX = block.relative(1, 0, 0).properties is BlockFence || block.relative(-1, 0, 0).properties is BlockFence;
		transform.localEulerAngles = new Vector3(0, alongZ && !alongX ? 90 : 0, 0);
	}
}
