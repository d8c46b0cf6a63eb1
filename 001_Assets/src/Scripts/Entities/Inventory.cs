/*
 * Keeps a count for each held resource, and a separate count of requested items by id. Add and
 * Remove keep only positive counts: adds of zero or less are ignored, and an entry is deleted when
 * it reaches zero, so Count and enumeration see only resources actually held. Int ids go through
 * Resource.FromID, so both overloads work on the same dictionary. Save and Load write and read one
 * text line that holds both maps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Timber_and_Stone
{
	public class Inventory : IEnumerable<KeyValuePair<Resource, int>>
	{
		private Dictionary<Resource, int> items = new Dictionary<Resource, int>();

		public Inventory()
		{
			requested = new Dictionary<int, int>();
		}

		/// <summary>
		/// Copies the item counts into a new dictionary; the requested map starts empty from
		/// this().
		/// </summary>
		public Inventory(Inventory inventory) : this()
		{
			items = new Dictionary<Resource, int>(inventory.items);
		}

		public Dictionary<int, int> requested { get; private set; }

		public int Count
		{
			get
			{
				return items.Count;
			}
		}

		public void Add(int id, int amount)
		{
			Add(Resource.FromID(id), amount);
		}

		public void Add(Resource resource, int amount)
		{
			if (amount <= 0)
			{
				return;
			}
			// Quantity reads a missing resource as zero, so the first Add creates the entry.
			items[resource] = Quantity(resource) + amount;
		}

		public bool Remove(int id)
		{
			return Remove(Resource.FromID(id), 1);
		}

		public bool Remove(int id, int amount)
		{
			return Remove(Resource.FromID(id), amount);
		}

		public bool Remove(Resource resource)
		{
			return Remove(resource, 1);
		}

		public bool Remove(Resource resource, int amount)
		{
			int quantity = Quantity(resource);
			// Asking for more than is held fails and changes nothing; taking exactly all of it
			// removes the key, so it no longer shows in Count.
			if (quantity < amount)
			{
				return false;
			}
			if (quantity == amount)
			{
				items.Remove(resource);
			}
			else
			{
				items[resource] = quantity - amount;
			}
			return true;
		}

		public bool Contains(int id)
		{
			return Quantity(id) > 0;
		}

		public bool Contains(int id, int amount)
		{
			return Quantity(id) >= amount;
		}

		public bool Contains(Resource resource)
		{
			return Quantity(resource) > 0;
		}

		public bool Contains(Resource resource, int amount)
		{
			return Quantity(resource) >= amount;
		}

		/// <summary>
		/// True if any single id is held; an empty list gives false.
		/// </summary>
		public bool Contains(List<int> ids)
		{
			foreach (int id in ids)
			{
				if (Contains(id))
				{
					return true;
				}
			}
			return false;
		}

		public int Quantity(int id)
		{
			return Quantity(Resource.FromID(id));
		}

		private int Quantity(Resource resource)
		{
			int quantity;
			// TryGetValue leaves zero when the key is missing, so unknown resources count as 0.
			items.TryGetValue(resource, out quantity);
			return quantity;
		}

		public float getWeight()
		{
			float weight = 0f;
			foreach (KeyValuePair<Resource, int> item in items)
			{
				// Total mass, e.g. 3 items of mass 2 plus 1 of mass 5 weighs 11.
				weight += item.Key.mass * item.Value;
			}
			return weight;
		}

		public Dictionary<int, int> getRequestedList()
		{
			// Returns a copy, so callers cannot change the live request counts.
			return new Dictionary<int, int>(requested);
		}

		public void addRequestedItem(int id)
		{
			int count;
			requested.TryGetValue(id, out count);
			requested[id] = count + 1;
		}

		public void removeRequestedItem(int id)
		{
			int count;
			if (!requested.TryGetValue(id, out count))
			{
				return;
			}
			// A count of one or less drops the key rather than leaving a zero entry.
			if (count > 1)
			{
				requested[id] = count - 1;
			}
			else
			{
				requested.Remove(id);
			}
		}

		public string getSaveLine()
		{
			List<string> itemList = new List<string>();
			foreach (KeyValuePair<Resource, int> item in items)
			{
				itemList.Add(item.Key.index + ":" + item.Value);
			}
			List<string> requestedList = new List<string>();
			foreach (KeyValuePair<int, int> item in requested)
			{
				requestedList.Add(item.Key + ":" + item.Value);
			}
			// Format is "index:count" pairs joined by commas, then a bar, then the request pairs,
			// e.g. "4:3,6:2|5:1"; an empty inventory starts with the bar.
			return string.Join(",", itemList.ToArray()) + "|" + string.Join(",", requestedList.ToArray());
		}

		public void loadSaveLine(string line)
		{
			items.Clear();
			requested.Clear();
			// The bar must be present because parts[1] is read; RemoveEmptyEntries skips an empty
			// side.
			string[] parts = line.Split('|');
			foreach (string entry in parts[0].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] pair = entry.Split(':');
				// Goes through Add, so zero or negative counts in the line are dropped.
				Add(int.Parse(pair[0]), int.Parse(pair[1]));
			}
			foreach (string entry in parts[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] pair = entry.Split(':');
				requested[int.Parse(pair[0])] = int.Parse(pair[1]);
			}
		}

		public void Save(Stream stream)
		{
			SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(getSaveLine()));
		}

		public void Load(Stream stream)
		{
			loadSaveLine(SaveHelper.GetString(stream));
		}

		public IEnumerator<KeyValuePair<Resource, int>> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
