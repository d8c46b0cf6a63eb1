/*
 * Singleton base: the first Awake for each T stores itself as that T's instance, and any later
 * instance of the same T destroys its GameObject.
 */
using UnityEngine;

public abstract class AManager<T> : MonoBehaviour where T : AManager<T>
{
	private static T instance;

	protected AManager()
	{
	}

	public static T getInstance()
	{
		return instance;
	}

	protected virtual void Awake()
	{
		if (instance == null)
		{
			instance = (this as T);
		}
		else if (instance != this as T)
		{
			Destroy(gameObject);
		}
	}
}
