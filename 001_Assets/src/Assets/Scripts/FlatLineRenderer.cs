/*
 * Builds a flat ribbon mesh of width lineWidth along the points in vertices, offset sideways only
 * in the horizontal plane. The mesh is rebuilt in LateUpdate only after Start or UpdateLine sets
 * the update flag. Each point gets a pair of side vertices. Corners get a miter point on the inner
 * side and extra outer vertices, with a filler quad for sharp turns. The u coordinate is 1 on one
 * edge of the ribbon and 0 on the other.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
class FlatLineRenderer : MonoBehaviour
{
	public Vector3[] vertices;
	
	public bool update = true;
	
	public float lineWidth = 1f;
	

	void Start ()
	{
		update = true;
	}

	void LateUpdate ()
	{
		// Clearing the flag here means one rebuild per change, not one per frame.
		if (!update) return;
		
		update = false;
		
		MeshFilter meshFilter = GetComponent<MeshFilter>();
		// The mesh is cleared before the length check, so fewer than two points leaves an empty
		// mesh.
		meshFilter.mesh.Clear();

		// Won't work unless we have at least 2 vertices.

		if (vertices.Length < 2) return;

		// Build our mesh.

		int next = 0, last = 1;

		List<Vector3> positions = new List<Vector3>(vertices.Length * 2);
		List<Vector2> uvs = new List<Vector2>(vertices.Length * 2);
        Vector3[] edgeVectors = new Vector3[vertices.Length - 1];
		List<int> indices = new List<int>(vertices.Length * 2);

		Vector2 UV_NO_UV = new Vector2(0f, 0f);
		Vector2 UV_A_UV = new Vector2(1f, 0f);

		// Pre-calculate our edge vectors.

		for (int i = 0; i < edgeVectors.Length; i++)
		{
			Vector3 edge = vertices[i + 1] - vertices[i];
			// Dropping y keeps the sideways offsets horizontal; each point keeps its own height.
			edge.y = 0f;
			edgeVectors[i] = edge.normalized;
			Debug.DrawLine(vertices[i], vertices[i] + edgeVectors[i], Color.green);
		}

		// Start off.

		Vector3 perp = Vector3.Cross(edgeVectors[0], Vector3.up) * lineWidth / 2f;

		int index = positions.Count;

		// next and last hold the indices of the previous cross-section's two vertices, which the
		// following triangles attach to.
		next = 0; last = 1;

		positions.Add(vertices[0] - perp);
		positions.Add(vertices[0] + perp);

		uvs.Add(UV_A_UV);
		uvs.Add(UV_NO_UV);

		Debug.DrawRay(positions[0], Vector3.up, Color.yellow);
		Debug.DrawRay(positions[1], Vector3.up, Color.magenta);

		for (int i = 1; i < vertices.Length - 1; i++)
		{
			// Calculate the angle between these two edges.

			float angle = Mathf.Atan2(edgeVectors[i - 1].z, edgeVectors[i - 1].x) - Mathf.Atan2(edgeVectors[i].z, edgeVectors[i].x);

			while (angle > Mathf.PI) angle -= Mathf.PI * 2f;
			while (angle < -Mathf.PI) angle += Mathf.PI * 2f;

			// Polyline corner handling.

			// Draw a negative miter towards an inside corner.
			
			Vector3 miter = Vector3.Cross((edgeVectors[i - 1] + edgeVectors[i]).normalized, Vector3.up) * 0.5f * lineWidth / (Mathf.Abs(Mathf.Cos(angle / 2f)) + 0.01f);

			index = positions.Count;

			// Negative turns put the miter point on one side and two points a full width away on
			// the other, one square to each edge. The previous pair is joined to them.
			if (angle < 0f)
			{
				positions.Add(vertices[i] + miter);
				positions.Add(positions[index] - Vector3.Cross(edgeVectors[i - 1], Vector3.up) * lineWidth);
				positions.Add(positions[index] - Vector3.Cross(edgeVectors[i], Vector3.up) * lineWidth);

				uvs.Add(UV_NO_UV);
				uvs.Add(UV_A_UV);
				uvs.Add(UV_A_UV);

				indices.AddRange(new int[] { 
					next, 
					last, 
					index + 1 
				});
				indices.AddRange(new int[] { 
					index + 1, 
					last, 
					index 
				});

				Debug.DrawRay(positions[index], Vector3.up, Color.magenta);
				Debug.DrawRay(positions[index + 1], Vector3.up, Color.cyan);
				Debug.DrawRay(positions[index + 2], Vector3.up, Color.yellow);

				// Handle the remaining space by extending a quad out the back.

				if (angle < -Mathf.PI / 3f)
				{
					positions.Add(positions[index] - Vector3.Cross((edgeVectors[i - 1] + edgeVectors[i]).normalized, Vector3.up) * lineWidth);

					uvs.Add(UV_A_UV);

					indices.AddRange(new int[] { 
						index + 1, 
						index, 
						index + 3 
					});
					indices.AddRange(new int[] { 
						index, 
						index + 2, 
						index + 3 
					});

					Debug.DrawRay(positions[index + 3], Vector3.up, Color.red);
				}

				// Otherwise, just maintain the triangle.

				else 
				{
					indices.AddRange(new int[] { 
						index + 1, 
						index, 
						index + 2
					});
				}

				// The following section continues from the outgoing edge's outer point and the
				// miter point.
				next = index + 2;
				last = index;
			}

			else if (angle > 0f)
			{
				positions.Add(vertices[i] - miter);
				positions.Add(positions[index] + Vector3.Cross(edgeVectors[i - 1], Vector3.up) * lineWidth);
				positions.Add(positions[index] + Vector3.Cross(edgeVectors[i], Vector3.up) * lineWidth);

				uvs.Add(UV_A_UV);
				uvs.Add(UV_NO_UV);
				uvs.Add(UV_NO_UV);

				indices.AddRange(new int[] { 
					next, 
					last, 
					index
				});
				indices.AddRange(new int[] { 
					index, 
					last, 
					index + 1
				});

				Debug.DrawRay(positions[index], Vector3.up, Color.yellow);
				Debug.DrawRay(positions[index + 1], Vector3.up, Color.cyan);
				Debug.DrawRay(positions[index + 2], Vector3.up, Color.magenta);

				// Handle the remaining space by extending a quad out the back.

				if (angle > Mathf.PI / 3f)
				{
					positions.Add(positions[index] + Vector3.Cross((edgeVectors[i - 1] + edgeVectors[i]).normalized, Vector3.up) * lineWidth);

					uvs.Add(UV_NO_UV);

					indices.AddRange(new int[] { 
						index, 
						index + 1, 
						index + 3
					});
					indices.AddRange(new int[] { 
						index + 2, 
						index, 
						index + 3 
					});

					Debug.DrawRay(positions[index + 3], Vector3.up, Color.red);
				}

				// Otherwise, just maintain the triangle.

				else 
				{
					indices.AddRange(new int[] { 
						index, 
						index + 1, 
						index + 2
					});
				}

				next = index;
				last = index + 2;
			}

			// Otherwise, just rotate through.

			else 
			{
				positions.Add(vertices[i] - miter);
				positions.Add(vertices[i] + miter);
				
				uvs.Add(UV_A_UV);
				uvs.Add(UV_NO_UV);

				indices.AddRange(new int[] { 
					next, 
					last, 
					index
				});
				indices.AddRange(new int[] { 
					index, 
					last, 
					index + 1
				});

				next = index;
				last = index + 1;

				Debug.DrawRay(positions[index], Vector3.up, Color.yellow);
				Debug.DrawRay(positions[index + 1], Vector3.up, Color.magenta);

				index = index + 2;
			}
		}

		// End off.

		Vector3 end = Vector3.Cross(edgeVectors[edgeVectors.Length - 1], Vector3.up) * lineWidth / 2f;

		index = positions.Count;

		positions.Add(vertices[vertices.Length - 1] - end);
		positions.Add(vertices[vertices.Length - 1] + end);

		uvs.Add(UV_A_UV);
		uvs.Add(UV_NO_UV);

		indices.AddRange(new int[] { 
			next, 
			last, 
			index
		});
		indices.AddRange(new int[] { 
			index, 
			last, 
			index + 1 
		});

		next = index;
		last = index + 1;

		Debug.DrawRay(positions[index], Vector3.up, Color.yellow);
		Debug.DrawRay(positions[index + 1], Vector3.up, Color.magenta);

		index = index + 2;

		// Assign our geometry.

		meshFilter.mesh.vertices = positions.ToArray();
		meshFilter.mesh.triangles = indices.ToArray();
		meshFilter.mesh.uv = uvs.ToArray();
		meshFilter.mesh.RecalculateNormals();
	}

	/// <summary>
	/// Keeps the given array itself and schedules a rebuild; later edits to that array need update
	/// set again.
	/// </summary>
	public void UpdateLine (Vector3[] vertices)
	{
		this.vertices = vertices;
		update = true;
	}
}
