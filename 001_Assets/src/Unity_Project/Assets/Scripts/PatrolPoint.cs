/*
 * Groups one patrol stop's coordinate, its path to the following stop and its marker transform.
 */
using UnityEngine;

namespace Timber_and_Stone {
    public struct PatrolPoint
	{
		public Coordinate coordinate;
		public PathFinderPath pathToNext;
		public Transform markerObj;
	}
}
