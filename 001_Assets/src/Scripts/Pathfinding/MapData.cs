/*
 * Plain data holder for one map cell: land, occupancy, river and coast flags, biome, position,
 * typography, and tree, mine and animal values.
 */
using UnityEngine;

#pragma warning disable 0649
public class MapData {

	public bool land;

	public bool occupied;

	public bool river;

	public bool coast;

	public string biome;

	public Vector3 position;

	public int typography;

	public float trees;

	public float mine_copper;
	public float mine_coal;
	public float mine_tin;
	public float mine_iron;

	public float animals_sheep;
	public float animals_boar;
	public float animals_chicken;

	public MapData () {

	}

}
