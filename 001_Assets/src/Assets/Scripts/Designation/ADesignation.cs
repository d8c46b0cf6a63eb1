/*
 * Base for a zone marked out as a list of block coordinates. Save and Load use a matching binary
 * layout: the type name, the coordinate count, then each coordinate's absolute x, y and z as
 * big-endian Int32.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using Timber_and_Stone;
using Timber_and_Stone.Utility;

public abstract class ADesignation : MonoBehaviour {
	public List<Coordinate> coordinates = new List<Coordinate>();

	public virtual void AddCoordinate(Coordinate coord) {
		coordinates.Add(coord);
	}

	public bool Contains(Coordinate coord) {
		return coordinates.Contains(coord);
	}

	public virtual void Save(Stream stream) {
		SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(GetType().Name));
		SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(coordinates.Count));
		foreach (Coordinate coord in coordinates) {
			SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(coord.absolute.x));
			SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(coord.absolute.y));
			SaveHelper.WriteBytes(stream, SaveHelper.GetBytes(coord.absolute.z));
		}
	}

	public virtual void Load(Stream stream) {
		// Skips the type name that Save writes first, so the count is read next.
		SaveHelper.GetString(stream);
		int count = SaveHelper.GetInt32(stream);
		for (int i = 0; i < count; i++) {
			// Goes through AddCoordinate so subclasses can add their own per-coordinate state; C#
			// evaluates arguments left to right, so the values are read as x, y, z.
			AddCoordinate(Coordinate.FromBlock(new Vector3i(SaveHelper.GetInt32(stream), SaveHelper.GetInt32(stream), SaveHelper.GetInt32(stream))));
		}
	}
}
