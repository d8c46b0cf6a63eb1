/*
 * Keeps a color for each designated block, split into groups that each own one mesh, and draws
 * those meshes every frame while designations are shown. Set and Unset change a block's entry and
 * mark the affected groups dirty. LateUpdate then rebuilds each dirty group's mesh, drops groups
 * left empty, and submits every remaining mesh for drawing. A block's cube gets only the faces
 * whose neighbor is not designated in any group, so touching designations form one shell.
 * ShowDesignations and HideDesignations flip the drawing flag and also toggle the queued trees and
 * the patrol and guard point markers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Timber_and_Stone.Profession;
using Timber_and_Stone.API;
using Timber_and_Stone.Utility;

namespace Timber_and_Stone
{
    class DesignationManager:AManager<DesignationManager>
    {
        public static readonly Color BuildColor = Color.blue;
        public static readonly Color MineColor = Color.red;
        public static readonly Color RoadColor = Color.cyan;
        public static readonly Color LivestockColor = Color.green;
        public static readonly Color FarmColor = Color.yellow;
        public static readonly Color HallColor = new Color(0.635294128f, 0, 1);

        public bool showingDesignations { get; private set; }

        /// <summary>
        /// While true, HideDesignations returns at once, so designations stay on screen.
        /// </summary>
        public bool contextDesignToggle = false;

        /// <summary>
        /// Every group holding blocks; a group emptied by Unset stays here until a LateUpdate that
        /// runs while designations are shown removes it.
        /// </summary>
        private List<DesignationGroup> designationGroups = new List<DesignationGroup>();
        /// <summary>
        /// Groups whose blocks changed since the last rebuild; as a set, a group marked several
        /// times is rebuilt once.
        /// </summary>
        private HashSet<DesignationGroup> dirtyGroups = new HashSet<DesignationGroup>();

        class DesignationGroup
        {
            /// <summary>
            /// Absolute block position to designation color; a position is in at most one group,
            /// because Set reuses the group that already holds it.
            /// </summary>
            public Dictionary<Vector3i, Color> blocks = new Dictionary<Vector3i, Color>();
            /// <summary>
            /// Rebuilt in place by Rebuild and drawn by LateUpdate.
            /// </summary>
            public Mesh mesh = new Mesh();

            ~DesignationGroup()
            {
                // The finalizer runs on the garbage collector's thread, so destroying the Unity
                // mesh is handed to UnityThreading.Dispatch rather than done here.
                UnityThreading.Dispatch(delegate()
                    {
                        UnityEngine.Object.Destroy(mesh);
                    });
            }
        }

        public void Start()
        {
            showingDesignations = false;
        }

        public void LateUpdate()
        {
            // Dirty marks made while hidden stay queued and are handled on the first frame after
            // designations are shown again.
            if (showingDesignations)
            {
                foreach(DesignationGroup dg in dirtyGroups)
                {
                    // An empty group is dropped from the list instead of rebuilt, and its mesh is
                    // left to the finalizer.
                    if(dg.blocks.Count > 0)
                        Rebuild(dg);
                    else
                        designationGroups.Remove(dg);
                }
                
                // Cleared after the loop because the set cannot be changed while it is being
                // enumerated.
                dirtyGroups.Clear();

                foreach(DesignationGroup dg in designationGroups)
                {
                    // Graphics.DrawMesh draws only for the current frame, so every group is
                    // resubmitted each LateUpdate, on layer 0 with the identity matrix because
                    // vertices are built from block positions.
                    Graphics.DrawMesh(dg.mesh, Matrix4x4.identity, AManager<AssetManager>.getInstance().designationMat, 0);
                }
            }
        }

        public bool isSet(Coordinate coord)
        {
            return isSet(coord.absolute);
        }

        /// <summary>
        /// Scans all groups in turn; Rebuild calls this six times per block, so the cost grows with
        /// the number of groups.
        /// </summary>
        public bool isSet(Vector3i coord)
        {
            foreach (DesignationGroup dg in designationGroups)
            {
                if(dg.blocks.ContainsKey(coord))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Picks the group that already holds the block. If none does, it picks the first group
        /// with room seen before the scan ends, or else a new group.
        /// </summary>
        public void Set(Coordinate coord, Color color)
        {
            DesignationGroup group = null;
            DesignationGroup other = null;
            foreach (DesignationGroup dg in designationGroups)
            {
                if(dg.blocks.ContainsKey(coord.absolute))
                {
                    group = dg;
                    break;
                }
                if(other == null)
                {
                    // A group takes new blocks only while it holds fewer than 50 × 50 = 2500, so
                    // no group grows past 2500 blocks.
                    if(dg.blocks.Count < 50*50)
                    {
                        other = dg;
                    }
                }
            }
            
            if(group == null)
            {
                if(other == null)
                {
                    group = new DesignationGroup();
                    designationGroups.Add(group);
                }
                else
                {
                    group = other;
                }
            }

            // Only a new block or a changed color marks the group dirty; setting the same color
            // again causes no rebuild.
            if (!(group.blocks.TryGetValue(coord.absolute, out Color c) && c == color))
            {
                group.blocks[coord.absolute] = color;
                dirtyGroups.Add(group);
            }
        }

        public void Unset(Coordinate coord)
        {
            // These are the six face neighbors whose cubes may have had a face hidden by this
            // block.
            Vector3i[] neighbors = {
                coord.absolute + Vector3i.up,
                coord.absolute + Vector3i.down,
                coord.absolute + Vector3i.left,
                coord.absolute + Vector3i.right,
                coord.absolute + Vector3i.forward,
                coord.absolute + Vector3i.backward,
            };

            bool removed = false;
            foreach(DesignationGroup dg in designationGroups)
            {
                if(dg.blocks.ContainsKey(coord.absolute))
                {
                    dg.blocks.Remove(coord.absolute);
                    dirtyGroups.Add(dg);
                    removed = true;
                    break;
                }
            }

            // Nothing was designated here, so no group changed and the neighbors need no rebuild.
            if(!removed)
            {
                return;
            }

            // Groups holding a neighbor are rebuilt so that the face that pointed at the removed
            // block is drawn now.
            foreach (DesignationGroup dg in designationGroups)
            {
                foreach(Vector3i neighbor in neighbors)
                {
                    if(dg.blocks.ContainsKey(neighbor))
                    {
                        dirtyGroups.Add(dg);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one mesh for the whole group, with a small colored cube per block. Each face is a
        /// quad of four vertices and two triangles, carrying the block's color on every vertex.
        /// </summary>
        private void Rebuild(DesignationGroup dg)
        {
            List<Vector3> verts = new List<Vector3>();
            List<Color> colors = new List<Color>();
            List<Vector2> uvs = new List<Vector2>();
            List<int> tris = new List<int>();

            // Every quad gets these same four UVs in the order its vertices are added.
            Vector2[] corners = new Vector2[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
            // The cube spans 0.2 units. For a block whose world position is (1, 2, 3), center is
            // (0.9, 2, 2.9) and the cube covers x 0.9–1.1, y 2–2.2, z 2.9–3.1.
            Vector3 offset = new Vector3(0.1f, 0, 0.1f);

            foreach(KeyValuePair<Vector3i, Color> singlepair in dg.blocks)
            {
                Coordinate block = Coordinate.FromBlock(singlepair.Key);
                Vector3 center = block.world - offset;

                // A face is emitted only when the block on that side is unset in every group, so
                // faces shared by two designated blocks are left out.
                if (!isSet(block + Vector3i.up))
                {
                    Vector3 ul = new Vector3(0, 0.2f, 0) + center;
                    Vector3 ll = new Vector3(0, 0.2f, 0.2f) + center;
                    Vector3 lr = new Vector3(0.2f, 0.2f, 0.2f) + center;
                    Vector3 ur = new Vector3(0.2f, 0.2f, 0) + center;

                    verts.Add(ul); verts.Add(ll); verts.Add(lr); verts.Add(ur);
                    colors.AddRange(new Color[] { singlepair.Value, singlepair.Value, singlepair.Value, singlepair.Value });
                    uvs.AddRange(corners);
                    // baseIndex is read after the four vertices are added, so baseIndex-4 to
                    // baseIndex-1 are the new quad. For the first quad that gives triangles 0,1,2
                    // and 2,3,0.
                    int baseIndex = verts.Count;
                    tris.Add(baseIndex - 4); tris.Add(baseIndex - 3); tris.Add(baseIndex - 2);
                    tris.Add(baseIndex - 2); tris.Add(baseIndex - 1); tris.Add(baseIndex - 4);
                }

                if (!isSet(block + Vector3i.down))
                {
                    Vector3 ul = new Vector3(0, 0, 0) + center;
                    Vector3 ll = new Vector3(0.2f, 0, 0) + center;
                    Vector3 lr = new Vector3(0.2f, 0, 0.2f) + center;
                    Vector3 ur = new Vector3(0, 0, 0.2f) + center;

                    verts.Add(ul); verts.Add(ll); verts.Add(lr); verts.Add(ur);
                    colors.AddRange(new Color[] { singlepair.Value, singlepair.Value, singlepair.Value, singlepair.Value });
                    uvs.AddRange(corners);
                    int baseIndex = verts.Count;
                    tris.Add(baseIndex - 4); tris.Add(baseIndex - 3); tris.Add(baseIndex - 2);
                    tris.Add(baseIndex - 2); tris.Add(baseIndex - 1); tris.Add(baseIndex - 4);
                }

                if (!isSet(block + Vector3i.backward))
                {
                    Vector3 ul = new Vector3(0, 0.2f, 0) + center;
                    Vector3 ll = new Vector3(0.2f, 0.2f, 0) + center;
                    Vector3 lr = new Vector3(0, 0, 0) + center;
                    Vector3 ur = new Vector3(0.2f, 0, 0) + center;

                    // The vertex order differs from the top face's, which changes the winding of
                    // the two triangles and so which side of the quad is its front.
                    verts.Add(lr); verts.Add(ul); verts.Add(ll); verts.Add(ur);
                    colors.AddRange(new Color[] { singlepair.Value, singlepair.Value, singlepair.Value, singlepair.Value });
                    uvs.AddRange(corners);
                    int baseIndex = verts.Count;
                    tris.Add(baseIndex - 4); tris.Add(baseIndex - 3); tris.Add(baseIndex - 2);
                    tris.Add(baseIndex - 2); tris.Add(baseIndex - 1); tris.Add(baseIndex - 4);
                }

                if (!isSet(block + Vector3i.forward))
                {
                    Vector3 ul = new Vector3(0, 0.2f, 0.2f) + center;
                    Vector3 ll = new Vector3(0.2f, 0.2f, 0.2f) + center;
                    Vector3 lr = new Vector3(0, 0, 0.2f) + center;
                    Vector3 ur = new Vector3(0.2f, 0, 0.2f) + center;

                    verts.Add(ur); verts.Add(ll); verts.Add(ul); verts.Add(lr);
                    colors.AddRange(new Color[] { singlepair.Value, singlepair.Value, singlepair.Value, singlepair.Value });
                    uvs.AddRange(corners);
                    int baseIndex = verts.Count;
                    tris.Add(baseIndex - 4); tris.Add(baseIndex - 3); tris.Add(baseIndex - 2);
                    tris.Add(baseIndex - 2); tris.Add(baseIndex - 1); tris.Add(baseIndex - 4);
                }

                if (!isSet(block + Vector3i.left))
                {
                    Vector3 ul = new Vector3(0, 0.2f, 0) + center;
                    Vector3 ll = new Vector3(0, 0.2f, 0.2f) + center;
                    Vector3 lr = new Vector3(0, 0, 0.2f) + center;
                    Vector3 ur = new Vector3(0, 0, 0) + center;

                    verts.Add(lr); verts.Add(ll); verts.Add(ul); verts.Add(ur);
                    colors.AddRange(new Color[] { singlepair.Value, singlepair.Value, singlepair.Value, singlepair.Value });
                    uvs.AddRange(corners);
                    int baseIndex = verts.Count;
                    tris.Add(baseIndex - 4); tris.Add(baseIndex - 3); tris.Add(baseIndex - 2);
                    tris.Add(baseIndex - 2); tris.Add(baseIndex - 1); tris.Add(baseIndex - 4);
                }

                if (!isSet(block + Vector3i.right))
                {
                    Vector3 ul = new Vector3(0.2f, 0.2f, 0.2f) + center;
                    Vector3 ll = new Vector3(0.2f, 0.2f, 0) + center;
                    Vector3 lr = new Vector3(0.2f, 0, 0.2f) + center;
                    Vector3 ur = new Vector3(0.2f, 0, 0) + center;

                    verts.Add(ur); verts.Add(ll); verts.Add(ul); verts.Add(lr);
                    colors.AddRange(new Color[] { singlepair.Value, singlepair.Value, singlepair.Value, singlepair.Value });
                    uvs.AddRange(corners);
                    int baseIndex = verts.Count;
                    tris.Add(baseIndex - 4); tris.Add(baseIndex - 3); tris.Add(baseIndex - 2);
                    tris.Add(baseIndex - 2); tris.Add(baseIndex - 1); tris.Add(baseIndex - 4);
                }
            }

            Mesh mesh = dg.mesh;
            // Clearing first keeps old triangle indices from pointing past a shorter new vertex
            // array while the arrays are assigned.
            mesh.Clear();
            mesh.vertices = verts.ToArray();
            mesh.uv = uvs.ToArray();
            mesh.colors = colors.ToArray();
            mesh.triangles = tris.ToArray();
            // Bounds are recomputed so that camera culling uses the new extent of the cubes.
            mesh.RecalculateBounds();
        }

        public void HideDesignations()
        {
            DesignManager dm = AManager<DesignManager>.getInstance();
            // This check comes before any change, so nothing is hidden while the toggle is on.
            if (contextDesignToggle == true) { return; }
            showingDesignations = false;
            AManager<TerrainObjectManager>.getInstance().HideTreesInQueue();
            foreach (PatrolRoute pr in dm.patrolRoutes)
            {
                foreach (PatrolPoint pp in pr.patrolPoints)
                {
                    // Disabling each child renderer hides the marker without deactivating its
                    // object.
                    Renderer[] blah = pp.markerObj.GetComponentsInChildren<Renderer>();
                    foreach (Renderer r in blah)
                    {
                        r.enabled = false;
                    }
                }
            }
            foreach (GuardPoint gp in dm.guardPositions)
            {
                Renderer[] blah = gp.GetComponentsInChildren<Renderer>();
                foreach (Renderer r in blah)
                {
                    r.enabled = false;
                }
            }

        }

        public void ShowDesignations()
        {
            // Unlike HideDesignations, this ignores contextDesignToggle.
            showingDesignations = true;
            DesignManager dm = AManager <DesignManager>.getInstance();
            AManager<TerrainObjectManager>.getInstance().ShowTreesInQueue();
            foreach (PatrolRoute pr in dm.patrolRoutes)
            {
                foreach (PatrolPoint pp in pr.patrolPoints)
                {
                    Renderer[] blah = pp.markerObj.GetComponentsInChildren<Renderer>();
                    foreach (Renderer r in blah)
                    {
                        r.enabled = true;
                    }
                }
            }
            foreach (GuardPoint gp in dm.guardPositions)
            {
                Renderer[] blah = gp.GetComponentsInChildren<Renderer>();
                foreach (Renderer r in blah)
                {
                    r.enabled = true;
                }
            }
        }
    }
}
