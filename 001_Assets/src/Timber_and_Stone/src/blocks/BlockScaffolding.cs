/*
 * Defines a see-through scaffolding block that units can walk through, that costs and drops one
 * unit of resource 40, and that builds its own mesh instead of a plain cube. renderBlock reads the
 * cells around the block. For each side that faces a transparent cell, it adds a textured quad
 * twice, once for each facing, so the thin frame shows from both sides. Faces shared with
 * neighbouring scaffolding are thinned out by a coordinate-parity rule, and taller panels are
 * raised on sides that open onto a drop. Textures come from a group created on first use and kept
 * in tex.
 */
using System.Collections.Generic;
using Timber_and_Stone.Texture;
using Timber_and_Stone.Utility;
using UnityEngine;

namespace Timber_and_Stone.Blocks
{
    public class BlockScaffolding : BlockProperties
    {
        /// <summary>
        /// Texture group for this instance; it is null until getTextures first runs, then reused by
        /// every render call.
        /// </summary>
        private Texture.ATextureGroup tex;

        public BlockScaffolding(ushort id) : base(id)
        {
        }

        public override string getName()
        {
            return "Scaffolding Base";
        }

        public override bool isTransparent()
        {
            return true;
        }

        /// <summary>
        /// Destroying the block yields one pair: resource index 40 with a count of 1, the same
        /// resource and amount that getConstructingResource charges.
        /// </summary>
        public override KeyValuePair<int, uint>[] getDrops()
        {
            return new KeyValuePair<int, uint>[] { new KeyValuePair<int, uint>(40, 1) };
        }

        /// <summary>
        /// Builds the cost table once into the inherited constructionResources field and returns
        /// that same dictionary on every later call, so the lookup of resource 40 in
        /// ResourceManager happens only the first time.
        /// </summary>
        public override Dictionary<Resource, ushort> getConstructingResource()
        {
            if (constructionResources == null)
            {
                constructionResources = new Dictionary<Resource, ushort>();
                constructionResources.Add(AManager<ResourceManager>.getInstance().resources[40], 1);
            }
            return constructionResources;
        }

		/// <summary>
		/// Units may pass through this base piece; BlockScaffoldingTop overrides this to false and
		/// lets units stand on it instead.
		/// </summary>
		public override bool canUnitWalkThrough ()
		{
			return true;
		}

        public override float getFlamability()
        {
            return 0.9F;
        }

        /// <summary>
        /// Creates the TextureGroupScaffolding on the first call and caches it; renderBlock calls
        /// this once per emitted face, so the cache keeps those calls from building new groups.
        /// </summary>
        public override ATextureGroup getTextures()
        {
            if (tex == null)
            {
                tex = new TextureGroupScaffolding("vanilla/scaffolding", "scaff");
            }
            return tex;
        }

        /// <summary>
        /// Returns the mesh for one scaffolding cell in local units, where the cell spans 0 to 1 on
        /// each axis and raised side panels reach up to y = 3. Every emitted face uses the
        /// LightingTex shader and a white vertex colour, and no face is ever produced on the bottom
        /// (-Y) side.
        /// </summary>
        public override BlockRenderCords renderBlock(API.IBlock block, ref Transform model)
        {
            TextureManager tm = AManager<TextureManager>.getInstance();
            if (getTextures() == null)
                return null;
            // relative takes x, y, z offsets from this block, so (1, 0, 0) is the +X neighbour,
            // (0, 1, 0) the cell directly above and (0, 0, ±1) the Z neighbours; properties is the
            // block type stored in that cell.
            BlockProperties dirPos_X = block.relative(1, 0, 0).properties;
            BlockProperties top = block.relative(0, 1, 1).properties;
            BlockProperties topTop = block.relative(0, 1, 0).properties;
            BlockProperties dirPos_Z = block.relative(0, 0, 1).properties;
            BlockProperties dirNeg_Z = block.relative(0, 0, -1).properties;
            BlockProperties bottom = block.relative(0, -1, 0).properties;

            BlockProperties dirPos_X_Top = block.relative(-1, 1, 1).properties;
            BlockProperties dirPos_X_TopTop = block.relative(-1, 1, 0).properties;
            BlockProperties dirPos_X_TopNeg = block.relative(-1, 1, -1).properties;
            BlockProperties dirPos_X_Bot = block.relative(-1, 0, 1).properties;
            // dirPos_X_Neigh is the cell at x - 1, and it is the neighbour tested for the
            // negative-X face further down.
            BlockProperties dirPos_X_Neigh = block.relative(-1, 0, 0).properties;
            BlockProperties dirPos_X_BotNeg = block.relative(-1, -1, 1).properties;

            // Collects triangles from every face test; if no test passes, it is returned empty
            // rather than null.
            BlockRenderCords bcs = new BlockRenderCords();

            // The top face and all raised side panels need open space above: the cell at (0, 1, 0)
            // must be transparent and not any kind of scaffolding, and the is test also excludes
            // BlockScaffoldingTop. In a stacked column the lower pieces fail this because a
            // scaffold sits above them.
            bool transTop = topTop.isTransparent() && !(topTop is BlockScaffolding);
            if (transTop)
            {
                BlockRenderCords.Vertex[] s_tops = new BlockRenderCords.Vertex[4];
                // GetTexture returns the UV rectangle for this face; its BL, TL, TR and BR corners
                // are pinned to the four quad corners so the image spans the face once.
                STVector uv1 = getTextures().GetTexture(block, BlockFaces.PositiveY);
                //Top Face
                s_tops[0] = new BlockRenderCords.Vertex() { position = new Vector3(0, 1, 0), normal = new Vector3(0, 1, 0), color = new Color(1, 1, 1, 1f), uv0 = uv1.BL };
                s_tops[1] = new BlockRenderCords.Vertex() { position = new Vector3(0, 1, 1), normal = new Vector3(0, 1, 0), color = new Color(1, 1, 1, 1f), uv0 = uv1.TL };
                s_tops[2] = new BlockRenderCords.Vertex() { position = new Vector3(1, 1, 1), normal = new Vector3(0, 1, 0), color = new Color(1, 1, 1, 1f), uv0 = uv1.TR };
                s_tops[3] = new BlockRenderCords.Vertex() { position = new Vector3(1, 1, 0), normal = new Vector3(0, 1, 0), color = new Color(1, 1, 1, 1f), uv0 = uv1.BR };

                // Quad corners 0 to 3 run around the face; triangles 0-1-3 and 1-2-3 share the
                // diagonal 1-3 to cover it.
                bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_tops[0], v1 = s_tops[1], v2 = s_tops[3] });
                bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_tops[1], v1 = s_tops[2], v2 = s_tops[3] });

                // After the normals are negated, the same two triangles are added again with
                // reversed winding (0-3-1 and 1-3-2), giving the quad a back side that can be seen
                // from the other direction. Every face in this method repeats this front-then-back
                // pattern.
                for (int i = 0; i < s_tops.Length; i++)
                {
                    s_tops[i].normal = -s_tops[i].normal;
                }
                bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_tops[0], v1 = s_tops[3], v2 = s_tops[1] });
                bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_tops[1], v1 = s_tops[3], v2 = s_tops[2] });
            }

            // The +X side is considered only when the +X cell is transparent; an opaque neighbour
            // hides that side entirely.
            if (dirPos_X.isTransparent())
            {
               // Between two scaffolds the shared plane is drawn by at most one of them. Example:
               // with scaffolds at x = 4 and x = 5, the one at 4 has an even x and draws the plane
               // at x = 5, while the one at 5 skips it through its own -X test. With scaffolds at
               // 5 and 6, 5 % 2 is 1, so that plane stays empty and framing appears on every other
               // plane. In C#, -3 % 2 is -1, so negative odd x also counts as odd.
               if (!(dirPos_X is BlockScaffolding) || block.coordinate.absolute.x % 2 == 0)
                {
                    BlockRenderCords.Vertex[] s_dirPos_X = new BlockRenderCords.Vertex[4];
                    STVector uv1 = getTextures().GetTexture(block, BlockFaces.PositiveX); 
                    s_dirPos_X[0] = new BlockRenderCords.Vertex() { position = new Vector3(1, 0, 1), normal = new Vector3(1, 0, 0), color = new Color(1, 1, 1, 1f), uv0 = uv1.BR };
                    s_dirPos_X[1] = new BlockRenderCords.Vertex() { position = new Vector3(1, 0, 0), normal = new Vector3(1, 0, 0), color = new Color(1, 1, 1, 1f), uv0 = uv1.BL };
                    s_dirPos_X[2] = new BlockRenderCords.Vertex() { position = new Vector3(1, 1, 0), normal = new Vector3(1, 0, 0), color = new Color(1, 1, 1, 1f), uv0 = uv1.TL };
                    s_dirPos_X[3] = new BlockRenderCords.Vertex() { position = new Vector3(1, 1, 1), normal = new Vector3(1, 0, 0), color = new Color(1, 1, 1, 1f), uv0 = uv1.TR };

                    bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirPos_X[0], v1 = s_dirPos_X[1], v2 = s_dirPos_X[3] });
                    bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirPos_X[1], v1 = s_dirPos_X[2], v2 = s_dirPos_X[3] });

                    for (int i = 0; i < s_dirPos_X.Length; i++)
                    {
                        s_dirPos_X[i].normal = -s_dirPos_X[i].normal;
                    }
                    bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirPos_X[0], v1 = s_dirPos_X[3], v2 = s_dirPos_X[1] });
                    bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirPos_X[1], v1 = s_dirPos_X[3], v2 = s_dirPos_X[2] });
                }
                // A raised panel goes on this side only when there is open space above, the +X
                // cell is not scaffolding, and units can walk through that cell.
                if (transTop && !(dirPos_X is BlockScaffolding) && dirPos_X.canUnitWalkThrough())
                {
                    // The cell below that neighbour, at (1, -1, 0), must also be one that cannot
                    // be walked on, meaning this side faces a drop. The panel stands on the x = 1
                    // plane from y = 1 up to y = 3, two units above this block.
                    if (!block.relative(1, -1, 0).properties.canUnitWalkOn())
                    {
                        BlockRenderCords.Vertex[] s_dirPos_XTop = new BlockRenderCords.Vertex[4];
                        STVector uv1 = getTextures().GetTexture(block, BlockFaces.EastVerticalInnerUp);
                        s_dirPos_XTop[0] = new BlockRenderCords.Vertex() { position = new Vector3(1, 1, 1), normal = new Vector3(1, 0, 0), color = new Color(1, 1, 1, 1f), uv0 = uv1.BR };
                        s_dirPos_XTop[1] = new BlockRenderCords.Vertex() { position = new Vector3(1, 1, 0), normal = new Vector3(1, 0, 0), color = new Color(1, 1, 1, 1f), uv0 = uv1.BL };
                        s_dirPos_XTop[2] = new BlockRenderCords.Vertex() { position = new Vector3(1, 3, 0), normal = new Vector3(1, 0, 0), color = new Color(1, 1, 1, 1f), uv0 = uv1.TL };
                        s_dirPos_XTop[3] = new BlockRenderCords.Vertex() { position = new Vector3(1, 3, 1), normal = new Vector3(1, 0, 0), color = new Color(1, 1, 1, 1f), uv0 = uv1.TR };

                        bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirPos_XTop[0], v1 = s_dirPos_XTop[1], v2 = s_dirPos_XTop[3] });
                        bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirPos_XTop[1], v1 = s_dirPos_XTop[2], v2 = s_dirPos_XTop[3] });

                        for (int i = 0; i < s_dirPos_XTop.Length; i++)
                        {
                            s_dirPos_XTop[i].normal = -s_dirPos_XTop[i].normal;
                        }
                        bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirPos_XTop[0], v1 = s_dirPos_XTop[3], v2 = s_dirPos_XTop[1] });
                        bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirPos_XTop[1], v1 = s_dirPos_XTop[3], v2 = s_dirPos_XTop[2] });
                    }
                }
            }

            // The -X face uses a stricter rule than +X: it is skipped whenever the x - 1 cell is
            // any scaffolding, with no parity check, which leaves the shared plane to the lower-x
            // block's +X test.
            if (dirPos_X_Neigh.isTransparent() && !(dirPos_X_Neigh is BlockScaffolding))
            {
                BlockRenderCords.Vertex[] s_dirNeg_X = new BlockRenderCords.Vertex[4];
                STVector uv1 = getTextures().GetTexture(block, BlockFaces.NegativeX); 
                s_dirNeg_X[0] = new BlockRenderCords.Vertex() { position = new Vector3(0, 0, 1), normal = new Vector3(1, 0, 0), color = new Color(1, 1, 1, 1f), uv0 = uv1.BR };
                s_dirNeg_X[1] = new BlockRenderCords.Vertex() { position = new Vector3(0, 0, 0), normal = new Vector3(1, 0, 0), color = new Color(1, 1, 1, 1f), uv0 = uv1.BL };
                s_dirNeg_X[2] = new BlockRenderCords.Vertex() { position = new Vector3(0, 1, 0), normal = new Vector3(1, 0, 0), color = new Color(1, 1, 1, 1f), uv0 = uv1.TL };
                s_dirNeg_X[3] = new BlockRenderCords.Vertex() { position = new Vector3(0, 1, 1), normal = new Vector3(1, 0, 0), color = new Color(1, 1, 1, 1f), uv0 = uv1.TR };

                bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirNeg_X[0], v1 = s_dirNeg_X[1], v2 = s_dirNeg_X[3] });
                bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirNeg_X[1], v1 = s_dirNeg_X[2], v2 = s_dirNeg_X[3] });

                for (int i = 0; i < s_dirNeg_X.Length; i++)
                {
                    s_dirNeg_X[i].normal = -s_dirNeg_X[i].normal;
                }
                bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirNeg_X[0], v1 = s_dirNeg_X[3], v2 = s_dirNeg_X[1] });
                bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirNeg_X[1], v1 = s_dirNeg_X[3], v2 = s_dirNeg_X[2] });

                // Unlike the +X panel, this one does not check whether units can walk through the
                // -X cell; it needs only open space above and a cell at (-1, -1, 0) that cannot be
                // walked on.
                if (transTop && !block.relative(-1, -1, 0).properties.canUnitWalkOn())
                {
                    BlockRenderCords.Vertex[] s_dirNeg_XTop = new BlockRenderCords.Vertex[4];
                    STVector uv = getTextures().GetTexture(block, BlockFaces.WestVerticalInnerUp); 
                    s_dirNeg_XTop[0] = new BlockRenderCords.Vertex() { position = new Vector3(0, 1, 1), normal = new Vector3(1, 0, 0), color = new Color(1, 1, 1, 1f), uv0 = uv.BR };
                    s_dirNeg_XTop[1] = new BlockRenderCords.Vertex() { position = new Vector3(0, 1, 0), normal = new Vector3(1, 0, 0), color = new Color(1, 1, 1, 1f), uv0 = uv.BL };
                    s_dirNeg_XTop[2] = new BlockRenderCords.Vertex() { position = new Vector3(0, 3, 0), normal = new Vector3(1, 0, 0), color = new Color(1, 1, 1, 1f), uv0 = uv.TL };
                    s_dirNeg_XTop[3] = new BlockRenderCords.Vertex() { position = new Vector3(0, 3, 1), normal = new Vector3(1, 0, 0), color = new Color(1, 1, 1, 1f), uv0 = uv.TR };

                    bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirNeg_XTop[0], v1 = s_dirNeg_XTop[1], v2 = s_dirNeg_XTop[3] });
                    bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirNeg_XTop[1], v1 = s_dirNeg_XTop[2], v2 = s_dirNeg_XTop[3] });

                    for (int i = 0; i < s_dirNeg_XTop.Length; i++)
                    {
                        s_dirNeg_XTop[i].normal = -s_dirNeg_XTop[i].normal;
                    }
                    bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirNeg_XTop[0], v1 = s_dirNeg_XTop[3], v2 = s_dirNeg_XTop[1] });
                    bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirNeg_XTop[1], v1 = s_dirNeg_XTop[3], v2 = s_dirNeg_XTop[2] });
                }
            }

            // Same rule as the +X face, applied on Z: a scaffold at +Z suppresses this face unless
            // this block's absolute z is even, so z = 2 draws the plane toward z = 3 while z = 3
            // does not draw its plane toward z = 4.
            if (dirPos_Z.isTransparent())
            {
                if (!(dirPos_Z is BlockScaffolding) || block.coordinate.absolute.z % 2 == 0)
                {
                    BlockRenderCords.Vertex[] s_dirPos_Z = new BlockRenderCords.Vertex[4];
                    STVector uv1 = getTextures().GetTexture(block, BlockFaces.PositiveZ);
                    s_dirPos_Z[0] = new BlockRenderCords.Vertex() { position = new Vector3(0, 0, 1), normal = new Vector3(0, 0, 1), color = new Color(1, 1, 1, 1f), uv0 = uv1.BR };
                    s_dirPos_Z[1] = new BlockRenderCords.Vertex() { position = new Vector3(1, 0, 1), normal = new Vector3(0, 0, 1), color = new Color(1, 1, 1, 1f), uv0 = uv1.BL };
                    s_dirPos_Z[2] = new BlockRenderCords.Vertex() { position = new Vector3(1, 1, 1), normal = new Vector3(0, 0, 1), color = new Color(1, 1, 1, 1f), uv0 = uv1.TL };
                    s_dirPos_Z[3] = new BlockRenderCords.Vertex() { position = new Vector3(0, 1, 1), normal = new Vector3(0, 0, 1), color = new Color(1, 1, 1, 1f), uv0 = uv1.TR };

                    bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirPos_Z[0], v1 = s_dirPos_Z[1], v2 = s_dirPos_Z[3] });
                    bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirPos_Z[1], v1 = s_dirPos_Z[2], v2 = s_dirPos_Z[3] });

                    for (int i = 0; i < s_dirPos_Z.Length; i++)
                    {
                        s_dirPos_Z[i].normal = -s_dirPos_Z[i].normal;
                    }
                    bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirPos_Z[0], v1 = s_dirPos_Z[3], v2 = s_dirPos_Z[1] });
                    bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirPos_Z[1], v1 = s_dirPos_Z[3], v2 = s_dirPos_Z[2] });
                }
                // The raised +Z panel uses the same three conditions as the +X one, with the drop
                // tested at (0, -1, 1).
                if (transTop && !(dirPos_Z is BlockScaffolding) && dirPos_Z.canUnitWalkThrough())
                {
                    if (!block.relative(0, -1, 1).properties.canUnitWalkOn())
                    {
                        BlockRenderCords.Vertex[] s_dirPos_ZTop = new BlockRenderCords.Vertex[4];
                        STVector uv1 = getTextures().GetTexture(block, BlockFaces.NorthVerticalInnerUp);
                        s_dirPos_ZTop[0] = new BlockRenderCords.Vertex() { position = new Vector3(0, 1, 1), normal = new Vector3(0, 0, 1), color = new Color(1, 1, 1, 1f), uv0 = uv1.BR };
                        s_dirPos_ZTop[1] = new BlockRenderCords.Vertex() { position = new Vector3(1, 1, 1), normal = new Vector3(0, 0, 1), color = new Color(1, 1, 1, 1f), uv0 = uv1.BL };
                        s_dirPos_ZTop[2] = new BlockRenderCords.Vertex() { position = new Vector3(1, 3, 1), normal = new Vector3(0, 0, 1), color = new Color(1, 1, 1, 1f), uv0 = uv1.TL };
                        s_dirPos_ZTop[3] = new BlockRenderCords.Vertex() { position = new Vector3(0, 3, 1), normal = new Vector3(0, 0, 1), color = new Color(1, 1, 1, 1f), uv0 = uv1.TR };

                        bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirPos_ZTop[0], v1 = s_dirPos_ZTop[1], v2 = s_dirPos_ZTop[3] });
                        bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirPos_ZTop[1], v1 = s_dirPos_ZTop[2], v2 = s_dirPos_ZTop[3] });

                        for (int i = 0; i < s_dirPos_ZTop.Length; i++)
                        {
                            s_dirPos_ZTop[i].normal = -s_dirPos_ZTop[i].normal;
                        }
                        bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirPos_ZTop[0], v1 = s_dirPos_ZTop[3], v2 = s_dirPos_ZTop[1] });
                        bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirPos_ZTop[1], v1 = s_dirPos_ZTop[3], v2 = s_dirPos_ZTop[2] });
                    }
                }
            }

            // Mirror of the -X test: skipped for any scaffolding at z - 1, so with scaffolds at z
            // = 2 and z = 3 the shared plane comes only from the block at z = 2.
            if (dirNeg_Z.isTransparent() && !(dirNeg_Z is BlockScaffolding))
            {
                BlockRenderCords.Vertex[] s_dirNeg_Z = new BlockRenderCords.Vertex[4];
                STVector uv1 = getTextures().GetTexture(block, BlockFaces.NegativeZ); 
                s_dirNeg_Z[0] = new BlockRenderCords.Vertex() { position = new Vector3(0, 0, 0), normal = new Vector3(0, 0, 1), color = new Color(1, 1, 1, 1f), uv0 = uv1.BR };
                s_dirNeg_Z[1] = new BlockRenderCords.Vertex() { position = new Vector3(1, 0, 0), normal = new Vector3(0, 0, 1), color = new Color(1, 1, 1, 1f), uv0 = uv1.BL };
                s_dirNeg_Z[2] = new BlockRenderCords.Vertex() { position = new Vector3(1, 1, 0), normal = new Vector3(0, 0, 1), color = new Color(1, 1, 1, 1f), uv0 = uv1.TL };
                s_dirNeg_Z[3] = new BlockRenderCords.Vertex() { position = new Vector3(0, 1, 0), normal = new Vector3(0, 0, 1), color = new Color(1, 1, 1, 1f), uv0 = uv1.TR };

                bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirNeg_Z[0], v1 = s_dirNeg_Z[1], v2 = s_dirNeg_Z[3] });
                bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirNeg_Z[1], v1 = s_dirNeg_Z[2], v2 = s_dirNeg_Z[3] });

                for (int i = 0; i < s_dirNeg_Z.Length; i++)
                {
                    s_dirNeg_Z[i].normal = -s_dirNeg_Z[i].normal;
                }
                bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirNeg_Z[0], v1 = s_dirNeg_Z[3], v2 = s_dirNeg_Z[1] });
                bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirNeg_Z[1], v1 = s_dirNeg_Z[3], v2 = s_dirNeg_Z[2] });

                // Like the -X panel, this needs only open space above and a non-walkable cell at
                // (0, -1, -1); the walk-through state of the -Z cell is not checked.
                if (transTop && !block.relative(0, -1, -1).properties.canUnitWalkOn())
                {
                    BlockRenderCords.Vertex[] s_dirNeg_ZTop = new BlockRenderCords.Vertex[4];
                    STVector uv = getTextures().GetTexture(block, BlockFaces.SouthVerticalInnerUp); 
                    s_dirNeg_ZTop[0] = new BlockRenderCords.Vertex() { position = new Vector3(0, 1, 0), normal = new Vector3(0, 0, 1), color = new Color(1, 1, 1, 1f), uv0 = uv.BR };
                    s_dirNeg_ZTop[1] = new BlockRenderCords.Vertex() { position = new Vector3(1, 1, 0), normal = new Vector3(0, 0, 1), color = new Color(1, 1, 1, 1f), uv0 = uv.BL };
                    s_dirNeg_ZTop[2] = new BlockRenderCords.Vertex() { position = new Vector3(1, 3, 0), normal = new Vector3(0, 0, 1), color = new Color(1, 1, 1, 1f), uv0 = uv.TL };
                    s_dirNeg_ZTop[3] = new BlockRenderCords.Vertex() { position = new Vector3(0, 3, 0), normal = new Vector3(0, 0, 1), color = new Color(1, 1, 1, 1f), uv0 = uv.TR };

                    bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirNeg_ZTop[0], v1 = s_dirNeg_ZTop[1], v2 = s_dirNeg_ZTop[3] });
                    bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirNeg_ZTop[1], v1 = s_dirNeg_ZTop[2], v2 = s_dirNeg_ZTop[3] });

                    for (int i = 0; i < s_dirNeg_ZTop.Length; i++)
                    {
                        s_dirNeg_ZTop[i].normal = -s_dirNeg_ZTop[i].normal;
                    }
                    bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirNeg_ZTop[0], v1 = s_dirNeg_ZTop[3], v2 = s_dirNeg_ZTop[1] });
                    bcs.triangles.Add(new BlockRenderCords.Triangle() { shader = BlockRenderCords.eShader.LightingTex, v0 = s_dirNeg_ZTop[1], v1 = s_dirNeg_ZTop[3], v2 = s_dirNeg_ZTop[2] });
                }
            }

            // Holds anywhere from none up to 36 triangles: four for the top, plus four each for up
            // to four side faces and four raised panels.
            return bcs;
        }

        /// <summary>
        /// Builds a preview volume filled with this block. When getVariations returns null, every
        /// data entry stays null; otherwise variationIndex picks one variation and must be a valid
        /// index into that array.
        /// </summary>
        public override void getPreviewBlocks(int variationIndex, out BlockProperties[,,] blocks, out API.IBlockData[,,][] datas)
        {
            API.IBlockData[][] possibleVariations = getVariations();
            API.IBlockData[] variation = null;
            if (possibleVariations != null)
            {
                variation = getVariations()[variationIndex];
            }

            // Both arrays are indexed [x, y, z]; the loops below visit 4 x 4 x 4 = 64 cells.
            blocks = new BlockProperties[4, 5, 4];
            datas = new API.IBlockData[4, 5, 4][];
            for (int x = 0; x < 4; x++)
            {
                for (int z = 0; z < 4; z++)
                {
                    for (int y = 0; y < 4; y++)
                    {
                        // Each visited cell points at this same instance and at the same variation
                        // array, so the cells share one data array rather than holding their own.
                        blocks[x, y, z] = this;
                        datas[x, y, z] = variation;
                    }
                }
            }
        }
    }
}
