/*
 * Gives each faction controller its own WorkPool, created along with the object.
 */
using UnityEngine;
using Timber_and_Stone.Tasks;

public abstract class AFactionController : MonoBehaviour
{
	private WorkPool workPool = new WorkPool();

	public WorkPool getWorkPool()
	{
		return workPool;
	}
}
