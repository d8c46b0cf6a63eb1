/*
 * Base record for every game resource. Constructing one stores it in the ResourceManager's
 * resources array at its id and loads the icon at the same index, and FromID reads entries back
 * from that array. The storage queries subtract the current stock from the cap for this resource's
 * storageIndex.
 */
using UnityEngine;
using Timber_and_Stone.API;
using Timber_and_Stone.Utility.Tuple;
using System;

public class Resource {
	public enum Materials { Food = 4, Wheat = 13, Seedling = 17 }
	public enum Tools { WoodenFishingPole = 79, IronFishingPole = 80 }

	public int index;
	public int storageIndex;
	public Texture2D icon;
	public string name;
	public string uid;

	public float value;
	public float mass;

	public string description;
	
	public Resource(int id) {
		AManager<ResourceManager>.getInstance().resources[id] = this;
		index = id;
		icon = AManager<AssetManager>.getInstance().resourceIcons[id];
	}

	public static Resource FromID(int id) {
		return AManager<ResourceManager>.getInstance().resources[id];
	}

	private static Converter<int, Resource> fn = delegate (int id) { return FromID(id); };
	/// <summary>
	/// A call with a single int binds to the other FromID overload, because C# prefers the
	/// non-params form.
	/// </summary>
	public static Resource[] FromID(params int[] ids) {
		return Array.ConvertAll(ids, fn);
	}

	public float StorageAvailable() {
		var rsmgr = AManager<ResourceManager>.getInstance();
		// With a cap of 100 and 40 stored this returns 60. A full slot gives 0, so
		// isStorageAvailable returns false.
		return rsmgr.GetStorageCap(storageIndex) - rsmgr.currentStored[storageIndex];
	}
	public bool isStorageAvailable() {
		return StorageAvailable() > 0;
	}
}
