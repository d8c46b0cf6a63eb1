/*
 * Builds the mesh of a block whose top slopes between its four corners, each at height 0 or 1
 * according to its variant bit. renderBlock sets the corner heights, lays the top as two
 * triangles, adds a wall on each side whose neighbour is transparent, trimmed to the corner
 * heights, and adds a flat bottom when the block below is transparent. calculateNormals gives the
 * top one shared normal, and Vertex packs each texture coordinate into the vertex color and
 * tangent.
 */
using System;
using Timber_and_Stone.API;
using Timber_and_Stone.BlockData;
using Timber_and_Stone.Utility;
using UnityEngine;

namespace Timber_and_Stone.Blocks
{
    /**
     * A block whose top is sloped: BlockDataVariant holds which corners are up
     * (1: x0 z0, 2: x0 z1, 4: x1 z1, 8: x1 z0), 15 or none is a full block.
     */
    public abstract class ASlopeBlock : BlockProperties
    {
        /// <summary>
        /// Parallel arrays: side i faces the neighbour at sides[i], is textured with sideFaces[i],
        /// and runs between corners i and i + 1 of the corner order used in renderBlock.
        /// </summary>
        private static readonly Vector3i[] sides = { Vector3i.forward, Vector3i.right, Vector3i.backward, Vector3i.left };
        private static readonly BlockFaces[] sideFaces = { BlockFaces.PositiveZ, BlockFaces.PositiveX, BlockFaces.NegativeZ, BlockFaces.NegativeX };

        protected ASlopeBlock(ushort id) : base(id) { }

        /// <summary>
        /// The wall and bottom checks in renderBlock test this on neighbours, so two slopes side by
        /// side both draw the walls between them.
        /// </summary>
        public override bool isTransparent()
        {
            return true;
        }

        public override bool canUnitWalkOn()
        {
            return true;
        }

        public override IBlockData[][] getVariations()
        {
            // Twelve variants: the four single corners, the four adjacent pairs and the four
            // three-corner tops; 0, 15 and the diagonal pairs 5 and 10 are left out.
            return Array.ConvertAll(new uint[] { 3, 2, 7, 6, 4, 14, 12, 8, 13, 9, 1, 11 }, v => new IBlockData[] { new BlockDataVariant(v) });
        }

        /**
         * Sets the normals of the four corners (named by their variant bit) to the normal of the sloped top.
         */
        protected static void calculateNormals(uint variant, ref Vector3 n1, ref Vector3 n2, ref Vector3 n4, ref Vector3 n8)
        {
            float h1 = variant & 1, h2 = (variant >> 1) & 1, h4 = (variant >> 2) & 1, h8 = (variant >> 3) & 1;
            // Each axis tilts by half the height difference between its two sides: variant 3 (both
            // x0 corners up) gives (1, 1, 0), normalized to about (0.71, 0.71, 0) and leaning
            // toward the low x1 side, while variant 15 gives straight up.
            Vector3 normal = new Vector3((h1 + h2 - h4 - h8) / 2f, 1f, (h1 + h8 - h2 - h4) / 2f).normalized;
            // All four corners get this one normal, so the top shades as a single plane.
            n1 = n2 = n4 = n8 = normal;
        }

        public override BlockRenderCords renderBlock(IBlock block, ref Transform model)
        {
            BlockRenderCords cords = new BlockRenderCords();
            BlockDataVariant data = block.getMeta<BlockDataVariant>();
            // Also 15 when the block has no variant data or a value above 15.
            uint variant = (data == null || data.variant == 0 || data.variant > 15) ? 15u : data.variant;

            //corners going round the top: x0 z1, x1 z1, x1 z0, x0 z0
            float[] height = { (variant >> 1) & 1, (variant >> 2) & 1, (variant >> 3) & 1, variant & 1 };
            // Corner i of bottom sits under height[i]; the same index order is used by normals,
            // topUV and the walls.
            Vector3[] bottom = { new Vector3(0, 0, 1), new Vector3(1, 0, 1), new Vector3(1, 0, 0), new Vector3(0, 0, 0) };
            Vector3[] normals = new Vector3[4];
            // The argument order maps each bit to its corner index: bit 1 is corner 3, bit 2
            // corner 0, bit 4 corner 1 and bit 8 corner 2.
            calculateNormals(variant, ref normals[3], ref normals[0], ref normals[1], ref normals[2]);

            STVector top = getTextures().GetTexture(block, BlockFaces.PositiveY);
            // The z1 edge takes the top of the texture and the x0 edge its left side.
            Vector2[] topUV = { top.TL, top.TR, top.BR, top.BL };
            BlockRenderCords.Vertex[] tops = new BlockRenderCords.Vertex[4];
            for (int i = 0; i < 4; i++)
            {
                tops[i] = Vertex(bottom[i] + Vector3.up * height[i], normals[i], topUV[i]);
            }
            //split along the diagonal that leaves a lone corner in a triangle of its own
            int s = (variant == 1 || variant == 4 || variant == 11 || variant == 14) ? 1 : 0;
            // With s = 0 the top splits along corners 0 and 2 as (0,1,2) and (2,3,0); variants 1,
            // 4, 11 and 14 use s = 1, giving (1,2,3) and (3,0,1) along corners 1 and 3.
            cords.triangles.Add(new BlockRenderCords.Triangle { v0 = tops[s], v1 = tops[s + 1], v2 = tops[s + 2] });
            cords.triangles.Add(new BlockRenderCords.Triangle { v0 = tops[s + 2], v1 = tops[(s + 3) % 4], v2 = tops[s] });

            //side walls up to the corner heights, where the neighbour shows them
            for (int i = 0; i < 4; i++)
            {
                // Wall i runs from corner a to corner b: for i = 0 that is (1,0,1) to (0,0,1), the
                // z = 1 edge.
                int a = (i + 1) % 4, b = i;
                // An opaque neighbour hides this wall, so it is skipped.
                if (!block.relative(sides[i].x, 0, sides[i].z).properties.isTransparent())
                    continue;
                STVector wall = getTextures().GetTexture(block, sideFaces[i]);
                Vector3 normal = sides[i];
                BlockRenderCords.Vertex bottomA = Vertex(bottom[a], normal, wall.BL);
                BlockRenderCords.Vertex bottomB = Vertex(bottom[b], normal, wall.BR);
                BlockRenderCords.Vertex topA = Vertex(bottom[a] + Vector3.up * height[a], normal, wall.TL);
                BlockRenderCords.Vertex topB = Vertex(bottom[b] + Vector3.up * height[b], normal, wall.TR);
                // One triangle per raised end: both ends raised give a quad, one raised gives a
                // single triangle rising to that corner (topB sits on bottomB when height[b] is
                // 0), and neither raised gives no wall.
                if (height[a] > 0)
                    cords.triangles.Add(new BlockRenderCords.Triangle { v0 = bottomA, v1 = topA, v2 = topB });
                if (height[b] > 0)
                    cords.triangles.Add(new BlockRenderCords.Triangle { v0 = topB, v1 = bottomB, v2 = bottomA });
            }

            // The bottom is a full square, drawn only when the block below is transparent.
            if (block.relative(0, -1, 0).properties.isTransparent())
            {
                STVector bs = getTextures().GetTexture(block, BlockFaces.NegativeY);
                Vector2[] bottomUV = { bs.TL, bs.TR, bs.BR, bs.BL };
                BlockRenderCords.Vertex[] bvert = new BlockRenderCords.Vertex[4];
                for (int i = 0; i < 4; i++)
                {
                    bvert[i] = Vertex(bottom[i], Vector3.down, bottomUV[i]);
                }
                cords.triangles.Add(new BlockRenderCords.Triangle { v0 = bvert[3], v1 = bvert[2], v2 = bvert[0] });
                cords.triangles.Add(new BlockRenderCords.Triangle { v0 = bvert[0], v1 = bvert[2], v2 = bvert[1] });
            }
            return cords;
        }

        /// <summary>
        /// The texture coordinate goes into both color and tangent as (u, v, u, v); position and
        /// normal are passed through unchanged.
        /// </summary>
        private static BlockRenderCords.Vertex Vertex(Vector3 position, Vector3 normal, Vector2 uv)
        {
            return new BlockRenderCords.Vertex
            {
                position = position,
                normal = normal,
                color = new Vector4(uv.x, uv.y, uv.x, uv.y),
                tangent = new Vector4(uv.x, uv.y, uv.x, uv.y)
            };
        }
    }
}
