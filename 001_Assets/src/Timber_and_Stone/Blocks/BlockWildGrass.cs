/*
 * Defines a grass block that adds a tuft of crossed wild-grass quads on top of its normal
 * transition-textured faces whenever the block above is air. The tuft's offset and turn come from
 * the block's coordinate hash, so each position gets a stable but varied placement. getTextures
 * creates both texture groups but returns only the grass transition group. renderBlock reads the
 * wild-grass group from its field, so getTextures must have run on the instance first.
 */
using System.Collections.Generic;
using Timber_and_Stone.API;
using UnityEngine;
using Timber_and_Stone.Texture;
using Timber_and_Stone.Utility;


namespace Timber_and_Stone.Blocks
{
    public class BlockWildGrass : ATransitionSolidBlock
    {
        private ATextureGroup tex;
        /// <summary>
        /// Set only inside getTextures and read by renderBlock for the tuft texture.
        /// </summary>
        private ATextureGroup wildgrass;

        public BlockWildGrass(ushort id)
            : base(id)
        {
        }

        public override KeyValuePair<int, uint>[] getDrops()
        {
            // Drops four of item 1, the same key and count as its construction cost, though the
            // block is not buildable.
            return new KeyValuePair<int, uint>[]{new KeyValuePair<int, uint>(1, 4)};
        }
        public override string getName()
        {
            return "Wild Grass";
        }
        public override bool isBuildable()
        {
            return false;
        }
        public override Dictionary<Resource, ushort> getConstructingResource()
        {
            if (constructionResources == null)
            {
                constructionResources = new Dictionary<Resource, ushort>();
                constructionResources.Add(AManager<ResourceManager>.getInstance().resources[1], 4);
            }
            return constructionResources;
        }

        public override float getFlamability()
        {
            return 0.75f;
        }
        public override ATextureGroup getTextures()
        {
            if (wildgrass == null)
                wildgrass = new TextureGroupWeeds("vanilla/wildgrass", "wildgrass");

            if (tex == null)
                tex = new TextureGroupTransitionBasic("vanilla/grass", "grass") { name = "vanilla/grass", priority = 100f };

            return tex;
        }

        public override BlockRenderCords renderBlock(API.IBlock block, ref Transform model)
        {
            // The normal block faces come first, and the tuft triangles are appended to the same
            // list.
            BlockRenderCords ret = base.renderBlock(block, ref model);

            // The tuft is only added when the block directly above is air, so covered grass
            // renders as a plain block.
            if (block.relative(0, 1, 0).properties is BlockAir)
            {

                //Get the block hash.
                uint hash = (uint)ATextureGroup.TextureHash(block.coordinate);
                // Each of the low three bytes of the hash drives one placement value: b1 the x
                // offset, b2 the z offset and b3 the turn.
                byte b1 = (byte)hash;
                byte b2 = ((byte)(hash >> 8));
                byte b3 = ((byte)(hash >> 16));

                //Get the texture.
                STVector texture = wildgrass.GetTexture(block, BlockFaces.PositiveY);
                
                //Get the UVs
                Rectangle uvrect = new Rectangle(
                    texture.TL.x,
                    texture.TL.y,
                    texture.TR.x - texture.TL.x,
                    texture.BL.y - texture.TL.y);

                //Determine the transformation matrix.
                Matrix4x4 matrix = Matrix4x4.TRS(
                    new Vector3(0.1f + ((float)b1 / 320), 1, 0.1f + ((float)b2 / 320)),
                    Quaternion.Euler(new Vector3(0, ((float)b3) * 1.40625f, 0)),
                    new Vector3(0.5f, 1, 0.5f));

                // The offsets are 0.1 + b/320, so x and z run from 0.1 (b = 0) to about 0.897 (b =
                // 255). The turn is b3 × 1.40625 degrees, covering 0 to 358.59 in 256 steps.
                // Scaling x and z by 0.5 and lifting by 1 puts the quads at y 1 to 3 with corners
                // at ±0.5. The UV rectangle spans TL to TR across and TL to BL down.
                BlockRenderCords.Vertex[] list = new BlockRenderCords.Vertex[8];
                
                // The eight corners form two vertical quads: 0–3 on the diagonal from (-1,-1) to
                // (1,1) and 4–7 on the crossing diagonal from (-1,1) to (1,-1). Bottom corners sit
                // at y 0 with yMin and top corners at y 2 with yMax.
                list[0].position = new Vector3(-1f, 0, -1f);
                list[0].normal = new Vector3(0, 1, 0);
                list[0].color = new Color(1, 1, 1, 1);
                list[0].uv0 = new Vector2((float)uvrect.xMin, (float)uvrect.yMin);
                
                list[1].position = new Vector3(-1f, 2, -1f);
                list[1].normal = new Vector3(0, 1, 0);
                list[1].tangent = new Vector4(0.7f, 0, 0.7f, -1);
                list[1].color = new Color(1, 1, 1, 1);
                list[1].uv0 = new Vector2((float)uvrect.xMin, (float)uvrect.yMax);
                
                list[2].position = new Vector3(1f, 0, 1f);
                list[2].normal = new Vector3(0, 1, 0);
                list[2].color = new Color(1, 1, 1, 1);
                list[2].uv0 = new Vector2((float)uvrect.xMax, (float)uvrect.yMin);
                
                list[3].position = new Vector3(1f, 2, 1f);
                list[3].normal = new Vector3(0, 1, 0);
                list[3].color = new Color(1, 1, 1, 1);
                list[3].uv0 = new Vector2((float)uvrect.xMax, (float)uvrect.yMax);
                
                list[4].position = new Vector3(-1f, 0, 1f);
                list[4].normal = new Vector3(0, 1, 0);
                list[4].color = new Color(1, 1, 1, 1);
                list[4].uv0 = new Vector2((float)uvrect.xMin, (float)uvrect.yMin);
                
                list[5].position = new Vector3(-1f, 2, 1f);
                list[5].normal = new Vector3(0, 1, 0);
                list[5].color = new Color(1, 1, 1, 1);
                list[5].uv0 = new Vector2((float)uvrect.xMin, (float)uvrect.yMax);
                
                list[6].position = new Vector3(1f, 0, -1f);
                list[6].normal = new Vector3(0, 1, 0);
                list[6].color = new Color(1, 1, 1, 1);
                list[6].uv0 = new Vector2((float)uvrect.xMax, (float)uvrect.yMin);
                
                list[7].position = new Vector3(1f, 2, -1f);
                list[7].normal = new Vector3(0, 1, 0);
                list[7].color = new Color(1, 1, 1, 1);
                list[7].uv0 = new Vector2((float)uvrect.xMax, (float)uvrect.yMax);


                // Only positions are transformed, so the normals stay straight up for every corner
                // whatever the turn.
                for (int i = 0; i < 8; i++)
                    list[i].position = matrix.MultiplyPoint3x4(list[i].position);

                // Each quad is two triangles in slot 2: (0,1,3) and (0,3,2) for the first, (4,5,7)
                // and (4,7,6) for the second. The corner structs are copied into each triangle.
                ret.triangles.Add(new BlockRenderCords.Triangle { 
                    shader = 2,
                    v0 = list[0],
                    v1 = list[1],
                    v2 = list[3],
                });
                ret.triangles.Add(new BlockRenderCords.Triangle { 
                    shader = 2,
                    v0 = list[0],
                    v1 = list[3],
                    v2 = list[2],
                });
                ret.triangles.Add(new BlockRenderCords.Triangle { 
                    shader = 2,
                    v0 = list[4],
                    v1 = list[5],
                    v2 = list[7],
                });
                ret.triangles.Add(new BlockRenderCords.Triangle { 
                    shader = 2,
                    v0 = list[4],
                    v1 = list[7],
                    v2 = list[6],
                });
            }

            return ret;
        }     
    }
}
