/*
 * Holds the triangles a block emits for rendering and turns such a list into a Unity mesh. Each
 * Triangle holds three Vertex values by copy plus a shader slot. GenerateMesh writes every
 * triangle as three unshared vertices and sorts its indices into one of three submeshes by that
 * slot.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Timber_and_Stone.Blocks 
{
    public class BlockRenderCords
    {
        public BlockRenderCords()
        {
            // Starts empty, and block renderers append to it, as the wild grass block does.
            this.triangles = new List<Triangle>();
        }

        public List<Triangle> triangles { get; private set; }

        /// <summary>
        /// For example, two triangles with shaders 2 and 0 give six vertices, with indices 0,1,2 in
        /// submesh 2 and 3,4,5 in submesh 0, leaving submesh 1 empty. A shader value above 2 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static void GenerateMesh(Mesh mesh, List<Triangle> triangles)
        {
            List<int>[] subtriangles = new List<int>[3];
            for (int i = 0; i < subtriangles.Length; i++)
                subtriangles[i] = new List<int>();

            Vector3[] vertices = new Vector3[triangles.Count * 3];
            Vector3[] normals = new Vector3[triangles.Count * 3];
            Vector4[] tangents = new Vector4[triangles.Count * 3];
            Vector2[] uv0 = new Vector2[triangles.Count * 3];
            Vector2[] uv1 = new Vector2[triangles.Count * 3];
            Color[] colors = new Color[triangles.Count * 3];
            int index = 0;

            foreach (Triangle t in triangles)
            {
                // Indices are consecutive because no vertex is shared between triangles, even when
                // two triangles reuse the same corner.
                subtriangles[t.shader].AddRange(new int[] { index, index + 1, index + 2 });

                vertices[index] = t.v0.position;
                normals[index] = t.v0.normal;
                tangents[index] = t.v0.tangent;
                // The Vertex UV fields are Vector3, so assigning them into these Vector2 arrays
                // drops the z component.
                uv0[index] = t.v0.uv0;
                uv1[index] = t.v0.uv1;
                colors[index] = t.v0.color;
                index++;
                
                vertices[index] = t.v1.position;
                normals[index] = t.v1.normal;
                tangents[index] = t.v1.tangent;
                uv0[index] = t.v1.uv0;
                uv1[index] = t.v1.uv1;
                colors[index] = t.v1.color;
                index++;
                
                vertices[index] = t.v2.position;
                normals[index] = t.v2.normal;
                tangents[index] = t.v2.tangent;
                uv0[index] = t.v2.uv0;
                uv1[index] = t.v2.uv1;
                colors[index] = t.v2.color;
                index++;
            }

            // Clearing first lets the new vertex array be shorter than the old one without stale
            // triangle indices pointing past its end.
            mesh.Clear();
            mesh.vertices = vertices;
            mesh.normals = normals;
            mesh.tangents = tangents;
            mesh.uv = uv0;
            mesh.uv1 = uv1;
            mesh.colors = colors;
            mesh.subMeshCount = subtriangles.Length;
            for (int i = 0; i < mesh.subMeshCount; i++)
                mesh.SetTriangles(subtriangles[i].ToArray(), i);
        }


        //Structures.
        public struct Vertex
        {
            public Vector3 position;
            public Vector3 normal;
            public Vector4 tangent;
            public Color color;
            public Vector3 uv0;
            public Vector3 uv1; 
        }

        public static class eShader
        {
            /// <summary>
            /// Matches the slot 2 the wild grass triangles are written with.
            /// </summary>
            public const ushort LightingTex = 2;
        }

        public class Triangle { 
            public ushort shader;
            public BlockRenderCords.Vertex v0, v1, v2;  
        }
    }
}
