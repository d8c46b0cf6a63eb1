/*
 * Adds this zone's coordinates to the design manager's shared road list without duplicates,
 * colours each as road, then has the manager reparse all roads.
 */
using UnityEngine;
using Timber_and_Stone;

public class RoadDesignation : ADesignation {
	public void UpdateWorldRoads() {
		DesignManager designManager = AManager<DesignManager>.getInstance();
		foreach (Coordinate coord in coordinates) {
			if (!designManager.roadCoords.Contains(coord)) {
				designManager.roadCoords.Add(coord);
			}
			AManager<DesignationManager>.getInstance().Set(coord, DesignationManager.RoadColor);
		}
		designManager.ParseAllRoads();
	}
}
