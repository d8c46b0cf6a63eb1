using System;
using Timber_and_Stone.API;
using Timber_and_Stone.Texture;
using Timber_and_Stone.Utility;
using UnityEngine;

namespace Timber_and_Stone.Blocks
{
    /**
     * Creates water
     */
    public class BlockWater : BlockProperties
    {
        /// <summary>
        /// The water surface sits at 0.85 of the block height rather than flush with the top. The
        /// top quad and the upper edge of every side face use this value.
        /// </summary>
        public readonly float waterHeight = 0.85f;

        public BlockWater(UInt16 id) : base(id)
        {
        }

        public override bool isTransparent()
        {
            return true;
        }

        public override bool canUnitWalkThrough()
        {
            return false;
        }

        public override bool canUnitWalkOn()
        {
            return true;
        }

        /// <summary>
        /// Always emits the top surface quad. Adds a side quad only toward a horizontal neighbour
        /// that is transparent and is neither water nor flowing water. Opaque neighbours hide the
        /// side, and water neighbours share it, so no face is built between two water blocks. All
        /// triangles use shader 1.
        /// </summary>
        public override BlockRenderCords renderBlock(IBlock block, ref Transform model)
        {
            var totalTris = new BlockRenderCords();

            // With water below, side faces reach down to waterHeight - 1 = -0.15, which is the
            // surface level of the block beneath. This closes the gap between the two surfaces.
            // Without water below, side faces start at 0.
            bool fillBelow = block.relative(0, -1, 0).properties is BlockWater;

            // Render neighbouring transparent block sides
            BlockProperties rightN = block.relative(1, 0, 0).properties;
            // "up" and "down" here are the +z and -z neighbours. Only fillBelow looks at the block
            // underneath.
            BlockProperties upN = block.relative(0, 0, 1).properties;
            BlockProperties leftN = block.relative(-1, 0, 0).properties;
            BlockProperties downN = block.relative(0, 0, -1).properties;

            // The hash inputs are the absolute y and a constant. Every water block on the same
            // level therefore gets the same offset, and different levels get different ones.
            var hash = (uint)Hash.MurmurHash3(new[] {(int )block.coordinate.absolute.y, 314159});

            // The low 16 bits become the x offset and the high 16 bits the z offset, each divided
            // by 16, so both lie in 0 to 4095.9375. For example, a hash of 0x00200010 gives x =
            // 16/16 = 1 and z = 32/16 = 2.
            Vector3 offset = new Vector3(hash & 0xffff, 0,hash >> 16)/16.0f;

            BlockRenderCords.Vertex[] upSide = new BlockRenderCords.Vertex[4];

            // Surface UVs follow world z and x plus the level offset, one unit per block. This
            // lets the texture run on across neighbouring water blocks instead of repeating per
            // block.
            Rectangle uvS = new Rectangle(block.coordinate.absolute.z + offset.z, block.coordinate.absolute.x + offset.x, 1, 1);
            // Corners go around the quad as (x,z) = (0,0), (0,1), (1,1), (1,0). The two triangles
            // below split it into 0-1-3 and 1-2-3. Reordering the corners changes the winding.
            upSide[0] = new BlockRenderCords.Vertex
                            {
                                position = new Vector3(0, waterHeight, 0),
                                normal = new Vector3(0, 1, 0),
                                tangent = new Vector4(0.7f, 0, 0.7f, -1),
                                uv0 = new Vector3(uvS.xMin, uvS.yMin),
                                color = new Color(1, 1, 1)
                            };
            upSide[1] = new BlockRenderCords.Vertex
                            {
                                position = new Vector3(0, waterHeight, 1),
                                normal = new Vector3(0, 1, 0),
                                tangent = new Vector4(0.7f, 0, 0.7f, -1),
                                uv0 = new Vector3(uvS.xMax, uvS.yMin),
                                color = new Color(1, 1, 1)
                            };
            upSide[2] = new BlockRenderCords.Vertex
                            {
                                position = new Vector3(1, waterHeight, 1),
                                normal = new Vector3(0, 1, 0),
                                tangent = new Vector4(0.7f, 0, 0.7f, -1),
                                uv0 = new Vector3(uvS.xMax, uvS.yMax),
                                color = new Color(1, 1, 1)
                            };
            upSide[3] = new BlockRenderCords.Vertex
                            {
                                position = new Vector3(1, waterHeight, 0),
                                normal = new Vector3(0, 1, 0),
                                tangent = new Vector4(0.7f, 0, 0.7f, -1),
                                uv0 = new Vector3(uvS.xMin, uvS.yMax),
                                color = new Color(1, 1, 1)
                            };
            // Triangle 1
            totalTris.triangles.Add(new BlockRenderCords.Triangle { shader = 1, v0 = upSide[0], v1 = upSide[1], v2 = upSide[3] });
            // Triangle 2
            totalTris.triangles.Add(new BlockRenderCords.Triangle { shader = 1, v0 = upSide[1], v1 = upSide[2], v2 = upSide[3] });

            // This is the +x face, emitted only when the neighbour is see-through and not itself
            // water.
            if (rightN.isTransparent() && !(rightN is BlockWater || rightN is BlockWaterFlowing))
            {
                BlockRenderCords.Vertex[] rightSide = new BlockRenderCords.Vertex[4];
                // Every side face samples the same 0.0625-square corner of the texture, starting
                // at (0,0), wherever the block sits.
                Vector2 uv = new Vector2(0, 0);
                // The bottom edge uses fillBelow, and the top edge uses waterHeight.
                rightSide[0] = new BlockRenderCords.Vertex
                                   {
                                       position = new Vector3(1, fillBelow ? waterHeight - 1 : 0, 1),
                                       normal = new Vector3(1, 0, 0),
                                       tangent = new Vector4(0.7f, 0, 0.7f, -1),
                                       uv0 = uv,
                                       color = new Color(1, 1, 1)
                                   };
                rightSide[1] = new BlockRenderCords.Vertex
                                   {
                                       position = new Vector3(1, fillBelow ? waterHeight - 1 : 0, 0),
                                       normal = new Vector3(1, 0, 0),
                                       tangent = new Vector4(0.7f, 0, 0.7f, -1),
                                       uv0 = uv+new Vector2(0.0625f,0),
                                       color = new Color(1, 1, 1)
                                   };
                rightSide[2] = new BlockRenderCords.Vertex
                                   {
                                       position = new Vector3(1, waterHeight, 0),
                                       normal = new Vector3(1, 0, 0),
                                       tangent = new Vector4(0.7f, 0, 0.7f, -1),
                                       uv0 = uv + new Vector2(0.0625f, 0.0625f),
                                       color = new Color(1, 1, 1)
                                   };
                rightSide[3] = new BlockRenderCords.Vertex
                                   {
                                       position = new Vector3(1, waterHeight, 1),
                                       normal = new Vector3(1, 0, 0),
                                       tangent = new Vector4(0.7f, 0, 0.7f, -1),
                                       uv0 = uv + new Vector2(0, 0.0625f),
                                       color = new Color(1, 1, 1)
                                   };
                // Triangle 1
                totalTris.triangles.Add(new BlockRenderCords.Triangle { shader = 1, v0 = rightSide[0], v1 = rightSide[1], v2 = rightSide[3] });
                // Triangle 2
                totalTris.triangles.Add(new BlockRenderCords.Triangle { shader = 1, v0 = rightSide[1], v1 = rightSide[2], v2 = rightSide[3] });
            }

            // This is the +z face, with the same visibility rule as the +x face.
            if (upN.isTransparent() && !(upN is BlockWater || upN is BlockWaterFlowing))
            {
                BlockRenderCords.Vertex[] upSide2 = new BlockRenderCords.Vertex[4];
                Vector2 uv = new Vector2(0, 0);
                upSide2[0] = new BlockRenderCords.Vertex
                                 {
                                     position = new Vector3(0, fillBelow ? waterHeight - 1 : 0, 1),
                                     normal = new Vector3(0, 0, 1),
                                     tangent = new Vector4(0.7f, 0, 0.7f, -1),
                                     uv0 = uv,
                                     color = new Color(1, 1, 1)
                                 };
                upSide2[1] = new BlockRenderCords.Vertex
                                 {
                                     position = new Vector3(1, fillBelow ? waterHeight - 1 : 0, 1),
                                     normal = new Vector3(0, 0, 1),
                                     tangent = new Vector4(0.7f, 0, 0.7f, -1),
                                     uv0 = uv + new Vector2(0.0625f, 0),
                                     color = new Color(1, 1, 1)
                                 };
                upSide2[2] = new BlockRenderCords.Vertex
                                 {
                                     position = new Vector3(1, waterHeight, 1),
                                     normal = new Vector3(0, 0, 1),
                                     tangent = new Vector4(0.7f, 0, 0.7f, -1),
                                     uv0 = uv + new Vector2(0.0625f, 0.0625f),
                                     color = new Color(1, 1, 1)
                                 };
                upSide2[3] = new BlockRenderCords.Vertex
                                 {
                                     position = new Vector3(0, waterHeight, 1),
                                     normal = new Vector3(0, 0, 1),
                                     tangent = new Vector4(0.7f, 0, 0.7f, -1),
                                     uv0 = uv + new Vector2(0, 0.0625f),
                                     color = new Color(1, 1, 1)
                                 };
                // Triangle 1
                totalTris.triangles.Add(new BlockRenderCords.Triangle { shader = 1, v0 = upSide2[0], v1 = upSide2[1], v2 = upSide2[3] });
                // Triangle 2
                totalTris.triangles.Add(new BlockRenderCords.Triangle { shader = 1, v0 = upSide2[1], v1 = upSide2[2], v2 = upSide2[3] });
            }

            // This is the -x face, with the same visibility rule.
            if (leftN.isTransparent() && !(leftN is BlockWater || leftN is BlockWaterFlowing))
            {
                BlockRenderCords.Vertex[] leftSide = new BlockRenderCords.Vertex[4];
                Vector2 uv = new Vector2(0, 0);
                leftSide[0] = new BlockRenderCords.Vertex
                                  {
                                      position = new Vector3(0, fillBelow ? waterHeight - 1 : 0, 0),
                                      normal = new Vector3(-1, 0, 0),
                                      tangent = new Vector4(0.7f, 0, 0.7f, -1),
                                      uv0 = uv,
                                      color = new Color(1, 1, 1)
                                  };
                leftSide[1] = new BlockRenderCords.Vertex
                                  {
                                      position = new Vector3(0, fillBelow ? waterHeight - 1 : 0, 1),
                                      normal = new Vector3(-1, 0, 0),
                                      tangent = new Vector4(0.7f, 0, 0.7f, -1),
                                      uv0 = uv + new Vector2(0.0625f, 0),
                                      color = new Color(1, 1, 1)
                                  };
                leftSide[2] = new BlockRenderCords.Vertex
                                  {
                                      position = new Vector3(0, waterHeight, 1),
                                      normal = new Vector3(-1, 0, 0),
                                      tangent = new Vector4(0.7f, 0, 0.7f, -1),
                                      uv0 = uv + new Vector2(0.0625f, 0.0625f),
                                      color = new Color(1, 1, 1)
                                  };
                leftSide[3] = new BlockRenderCords.Vertex
                                  {
                                      position = new Vector3(0, waterHeight, 0),
                                      normal = new Vector3(-1, 0, 0),
                                      tangent = new Vector4(0.7f, 0, 0.7f, -1),
                                      uv0 = uv + new Vector2(0, 0.0625f),
                                      color = new Color(1, 1, 1)
                                  };
                // Triangle 1
                totalTris.triangles.Add(new BlockRenderCords.Triangle { shader = 1, v0 = leftSide[0], v1 = leftSide[1], v2 = leftSide[3] });
                // Triangle 2
                totalTris.triangles.Add(new BlockRenderCords.Triangle { shader = 1, v0 = leftSide[1], v1 = leftSide[2], v2 = leftSide[3] });
            }

            // This is the -z face, with the same visibility rule.
            if (downN.isTransparent() && !(downN is BlockWater || downN is BlockWaterFlowing))
            {
                BlockRenderCords.Vertex[] downSide2 = new BlockRenderCords.Vertex[4];
                Vector2 uv = new Vector2(0, 0);
                downSide2[0] = new BlockRenderCords.Vertex
                                   {
                                       position = new Vector3(1, fillBelow ? waterHeight - 1 : 0, 0),
                                       normal = new Vector3(0, 0, -1),
                                       tangent = new Vector4(0.7f, 0, 0.7f, -1),
                                       uv0 = uv,
                                       color = new Color(1, 1, 1)
                                   };
                downSide2[1] = new BlockRenderCords.Vertex
                                   {
                                       position = new Vector3(0, fillBelow ? waterHeight - 1 : 0, 0),
                                       normal = new Vector3(0, 0, -1),
                                       tangent = new Vector4(0.7f, 0, 0.7f, -1),
                                       uv0 = uv + new Vector2(0.0625f, 0),
                                       color = new Color(1, 1, 1)
                                   };
                downSide2[2] = new BlockRenderCords.Vertex
                                   {
                                       position = new Vector3(0, waterHeight, 0),
                                       normal = new Vector3(0, 0, -1),
                                       tangent = new Vector4(0.7f, 0, 0.7f, -1),
                                       uv0 = uv + new Vector2(0.0625f, 0.0625f),
                                       color = new Color(1, 1, 1)
                                   };
                downSide2[3] = new BlockRenderCords.Vertex
                                   {
                                       position = new Vector3(1, waterHeight, 0),
                                       normal = new Vector3(0, 0, -1),
                                       tangent = new Vector4(0.7f, 0, 0.7f, -1),
                                       uv0 = uv + new Vector2(0, 0.0625f),
                                       color = new Color(1, 1, 1)
                                   };
                // Triangle 1
                totalTris.triangles.Add(new BlockRenderCords.Triangle { shader = 1, v0 = downSide2[0], v1 = downSide2[1], v2 = downSide2[3] });
                // Triangle 2
                totalTris.triangles.Add(new BlockRenderCords.Triangle { shader = 1, v0 = downSide2[1], v1 = downSide2[2], v2 = downSide2[3] });
            }

            // The top quad is always present, so the result holds between 2 and 10 triangles.
            return totalTris;
        }

        public override string getName()
        {
            return "Water";
        }
    }
}
