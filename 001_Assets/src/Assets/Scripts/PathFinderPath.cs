using System.Collections.Generic;

using UnityEngine;

namespace Timber_and_Stone
{
	/// <summary>
	/// A route from start to target as a list of points. pathFound and microtime are left at their
	/// defaults here.
	/// </summary>
	public class PathFinderPath
	{
		public List<Vector3> path;
		public Coordinate start;
		public Coordinate target;
		public bool pathFound;
		public double microtime;

        /// <summary>
        /// Creates a path between two coordinates
        /// </summary>
        /// <param name="start">The start coordinate</param>
        /// <param name="target">The target coordinate</param>
		public PathFinderPath(Coordinate start,Coordinate target)
		{
			path = new List<Vector3>();
			this.start = start;
			this.target = target;
		}

        /// <summary>
        /// Creates a path given two chunkblocks
        /// </summary>
        /// <param name="startChunk">Starting chunk</param>
        /// <param name="startBlock">Starting block</param>
        /// <param name="targetChunk">Target chunk</param>
        /// <param name="targetBlock">Target block</param>
		public PathFinderPath(Vector3 startChunk, Vector3 startBlock, Vector3 targetChunk, Vector3 targetBlock)
		{
			path = new List<Vector3>();
			// Converts a chunk position plus a block inside it to one coordinate.
			start = Coordinate.FromChunkBlock(startChunk, startBlock);
			target = Coordinate.FromChunkBlock(targetChunk, targetBlock);
		}

		/// <summary>
		/// Creates a path with an existing list
		/// </summary>
		/// <param name="startChunk">Starting chunk</param>
		/// <param name="startBlock">Starting block</param>
		/// <param name="targetChunk">Target chunk</param>
		/// <param name="targetBlock">Target block</param>
		/// <param name="path">An existing list of points on this path.</param>
		public PathFinderPath(Vector3 startChunk, Vector3 startBlock, Vector3 targetChunk, Vector3 targetBlock, List<Vector3> path)
		{
			// Keeps the caller's list reference, so changes made through either one show in both.
			// A null list is stored as given.
			this.path = path;
			start = Coordinate.FromChunkBlock(startChunk, startBlock);
			target = Coordinate.FromChunkBlock(targetChunk, targetBlock);
		}
	}
}
