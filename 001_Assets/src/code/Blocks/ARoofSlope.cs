/*
 * Builds the mesh for a sloped roof block whose four top corners are each either raised to the top
 * of the cell or left at its base, as set by a four-bit variant mask stored in the block's
 * metadata. renderBlock reads that mask and emits the two-triangle top surface. It then adds a
 * side wall on each of the four sides, and a bottom face, but only where the neighbouring block is
 * transparent and is not a slope with a matching edge. A wall's texture can come from a
 * neighbouring block, combined with a roof overlay when the block's texture group is a
 * TextureGroupRoof. getVariations lists the masks offered as block variations.
 */
using Timber_and_Stone.API;
using Timber_and_Stone.Utility;
using UnityEngine;
using Timber_and_Stone.BlockData;
using Timber_and_Stone.Texture;

namespace Timber_and_Stone.Blocks {
    /// <summary>
    /// Corner bits as used by the vertex heights below: 1 is x=0,z=0, 2 is x=0,z=1, 4 is x=1,z=1
    /// and 8 is x=1,z=0.
    /// </summary>
    class ARoofSlope : ASlopeBlock {
        /// <summary>
        /// Passes the id straight to the base constructor; the class keeps no state of its own.
        /// </summary>
        public ARoofSlope(ushort id)
            : base(id) {
        }

        /// <summary>
        /// Returns a new BlockRenderCords holding triangles in block-local unit-cube coordinates;
        /// model is accepted by ref but not read or written here. Worked example for mask 6 (bits 2
        /// and 4): the z=1 corners sit at y=1 and the z=0 corners at y=0, so the top rises toward
        /// +z. The z=0 wall (mask &amp; 9 = 0) adds nothing and the z=1 wall (mask &amp; 6 = 6) is
        /// a full quad. The x=0 wall (mask &amp; 3 = 2) and the x=1 wall (mask &amp; 12 = 4) are
        /// single triangles.
        /// </summary>
        public override BlockRenderCords renderBlock(IBlock block, ref Transform model) {
            TextureManager textureManager = TextureManager.getInstance();

            BlockRenderCords cords = new BlockRenderCords();

            // Missing variant metadata falls back to mask 15, all four corners raised.
            BlockDataVariant variant = block.getMeta<BlockDataVariant>();
            //default variant
            uint realVariant = variant == null ? (uint)15 : variant.variant;
            // Mask 0 would leave every corner at y=0 and produce no walls, so it and anything
            // above 15 are treated as 15; a stored 16, for example, renders as a full cube with a
            // flat top.
            if (realVariant > 15 || realVariant == 0) {
                realVariant = 15;
            }

            // The z-1 and z+1 neighbours decide the walls at z=0 and z=1, and x-1 and x+1 the
            // walls at x=0 and x=1. The block below decides the bottom face and is also the
            // fallback source for wall textures.
            IBlock bleft = block.relative(0, 0, -1);
            IBlock bright = block.relative(0, 0, 1);
            IBlock bfront = block.relative(-1, 0, 0);
            IBlock bback = block.relative(1, 0, 0);
            IBlock below = block.relative(0, -1, 0);

            // Both arrays hold the same four top corners in the order (x0,z1), (x1,z1), (x1,z0),
            // (x0,z0). tri carries the top texture and tri2 the same texture turned a further
            // quarter turn left; the folded cases below take one triangle from each.
            BlockRenderCords.Vertex[] tri = new BlockRenderCords.Vertex[4];
            BlockRenderCords.Vertex[] tri2 = new BlockRenderCords.Vertex[4];

            STVector topUV = getTextures().GetTexture(block, BlockFaces.PositiveY);

            // The top texture's orientation depends on the mask: for example, mask 12 (both x=1
            // corners raised) turns it 90° right, while masks 2, 5, 6, 7, 10 and 15 match no case
            // and keep it as fetched.
            switch (realVariant) {
                case 1:
                case 3:
                case 11:
                    topUV = topUV.RotateL90();
                    break;
                case 4:
                case 12:
                case 14:
                    topUV = topUV.RotateR90();
                    break;
                case 8:
                case 9:
                case 13:
                    topUV = topUV.Rotate180();
                    break;
            }

            // Derived after the rotation switch, so it is always a quarter turn left of whatever
            // orientation the top ended up with.
            STVector topUV90 = topUV.RotateL90();

            // A corner's height is 1 when its mask bit is set and 0 otherwise; mask 6 gives y=1
            // here and at tri[1], and y=0 at tri[2] and tri[3]. The corner UV is written into both
            // halves of color and of tangent.
            tri[0] = new BlockRenderCords.Vertex {
                position = new Vector3(0, ((realVariant & 2) > 0) ? 1 : 0, 1),
                color = new Vector4(topUV.TL.x, topUV.TL.y, topUV.TL.x, topUV.TL.y),
                tangent = new Vector4(topUV.TL.x, topUV.TL.y, topUV.TL.x, topUV.TL.y)
            };
            tri[1] = new BlockRenderCords.Vertex {                
                position = new Vector3(1, ((realVariant & 4) > 0) ? 1 : 0, 1),
                color = new Vector4(topUV.TR.x, topUV.TR.y, topUV.TR.x, topUV.TR.y),
                tangent = new Vector4(topUV.TR.x, topUV.TR.y, topUV.TR.x, topUV.TR.y)
            };
            tri[2] = new BlockRenderCords.Vertex {                
                position = new Vector3(1, ((realVariant & 8) > 0) ? 1 : 0, 0),
                color = new Vector4(topUV.BR.x, topUV.BR.y, topUV.BR.x, topUV.BR.y),
                tangent = new Vector4(topUV.BR.x, topUV.BR.y, topUV.BR.x, topUV.BR.y)
            };
            tri[3] = new BlockRenderCords.Vertex {                
                position = new Vector3(0, ((realVariant & 1) > 0) ? 1 : 0, 0),
                color = new Vector4(topUV.BL.x, topUV.BL.y, topUV.BL.x, topUV.BL.y),
                tangent = new Vector4(topUV.BL.x, topUV.BL.y, topUV.BL.x, topUV.BL.y)
            };

            // Same positions and bits as tri, differing only in taking UVs from topUV90.
            tri2[0] = new BlockRenderCords.Vertex {                
                position = new Vector3(0, ((realVariant & 2) > 0) ? 1 : 0, 1),
                color = new Vector4(topUV90.TL.x, topUV90.TL.y, topUV90.TL.x, topUV90.TL.y),
                tangent = new Vector4(topUV90.TL.x, topUV90.TL.y, topUV90.TL.x, topUV90.TL.y)
            };
            tri2[1] = new BlockRenderCords.Vertex {                
                position = new Vector3(1, ((realVariant & 4) > 0) ? 1 : 0, 1),
                color = new Vector4(topUV90.TR.x, topUV90.TR.y, topUV90.TR.x, topUV90.TR.y),
                tangent = new Vector4(topUV90.TR.x, topUV90.TR.y, topUV90.TR.x, topUV90.TR.y)
            };
            tri2[2] = new BlockRenderCords.Vertex {                
                position = new Vector3(1, ((realVariant & 8) > 0) ? 1 : 0, 0),
                color = new Vector4(topUV90.BR.x, topUV90.BR.y, topUV90.BR.x, topUV90.BR.y),
                tangent = new Vector4(topUV90.BR.x, topUV90.BR.y, topUV90.BR.x, topUV90.BR.y)
            };
            tri2[3] = new BlockRenderCords.Vertex {                
                position = new Vector3(0, ((realVariant & 1) > 0) ? 1 : 0, 0),
                color = new Vector4(topUV90.BL.x, topUV90.BL.y, topUV90.BL.x, topUV90.BL.y),
                tangent = new Vector4(topUV90.BL.x, topUV90.BL.y, topUV90.BL.x, topUV90.BL.y)
            };

            // Normals are passed by ref in the corner order (x0,z0), (x0,z1), (x1,z1), (x1,z0)
            // together with the mask; tri2 is a separate vertex set and so gets its own call.
            calculateNormals(realVariant, ref tri[3].normal, ref tri[0].normal, ref tri[1].normal, ref tri[2].normal);
            calculateNormals(realVariant, ref tri2[3].normal, ref tri2[0].normal, ref tri2[1].normal, ref tri2[2].normal);

            // Splits the top quad along one diagonal. Masks 3, 6, 9 and 12 raise one whole edge,
            // so the quad is planar and the tri[0]-tri[2] diagonal with the unrotated set is used.
            switch (realVariant) {
                case (3):
                case (6):
                case (9):
                case (12):
                    cords.triangles.Add(new BlockRenderCords.Triangle {
                        v0 = tri[0],
                        v1 = tri[1],
                        v2 = tri[2]
                    });
                    cords.triangles.Add(new BlockRenderCords.Triangle {
                        v0 = tri[2],
                        v1 = tri[3],
                        v2 = tri[0]
                    });
                    break;
                // Each remaining pair couples a single raised corner with its complement, in which
                // only that corner is lowered. The diagonal always passes through that odd corner,
                // so both triangles slope, and one of them takes its UVs from tri2. For masks 4
                // and 11 the odd corner is tri[1], and the diagonal runs tri[1]-tri[3].
                case (4):
                case (11):
                    cords.triangles.Add(new BlockRenderCords.Triangle {
                        v0 = tri2[1],
                        v1 = tri2[2],
                        v2 = tri2[3]
                    });
                    cords.triangles.Add(new BlockRenderCords.Triangle {
                        v0 = tri[3],
                        v1 = tri[0],
                        v2 = tri[1]
                    });
                    break;
                // The odd corner is tri[0] (bit 2), so the diagonal runs tri[0]-tri[2], and tri2
                // supplies the first triangle.
                case (2):
                case (13):
                    cords.triangles.Add(new BlockRenderCords.Triangle {
                        v0 = tri2[0],
                        v1 = tri2[1],
                        v2 = tri2[2]
                    });
                    cords.triangles.Add(new BlockRenderCords.Triangle {
                        v0 = tri[2],
                        v1 = tri[3],
                        v2 = tri[0]
                    });
                    break;
                // The odd corner is tri[2] (bit 8), so the diagonal runs tri[0]-tri[2], and tri2
                // supplies the second triangle.
                case (7):
                case (8):
                    cords.triangles.Add(new BlockRenderCords.Triangle {
                        v0 = tri[0],
                        v1 = tri[1],
                        v2 = tri[2]
                    });
                    cords.triangles.Add(new BlockRenderCords.Triangle {
                        v0 = tri2[2],
                        v1 = tri2[3],
                        v2 = tri2[0]
                    });
                    break;
                // The odd corner is tri[3] (bit 1), so the diagonal runs tri[1]-tri[3], and tri2
                // supplies the triangle on the tri[0] side.
                case (14):
                case (1):
                    cords.triangles.Add(new BlockRenderCords.Triangle {
                        v0 = tri[1],
                        v1 = tri[2],
                        v2 = tri[3]
                    });
                    cords.triangles.Add(new BlockRenderCords.Triangle {
                        v0 = tri2[3],
                        v1 = tri2[0],
                        v2 = tri2[1]
                    });
                    break;
                // Reached only by masks 5, 10 and 15, because 0 and values above 15 were already
                // turned into 15.
                default:
                    cords.triangles.Add(new BlockRenderCords.Triangle {
                        v0 = tri[0],
                        v1 = tri[1],
                        v2 = tri[2]
                    });
                    cords.triangles.Add(new BlockRenderCords.Triangle {
                        v0 = tri[2],
                        v1 = tri[3],
                        v2 = tri[0]
                    });
                    break;
            }

            //generate back wall
            bool dfront = bleft.properties.isTransparent();
            // The z=0 wall is drawn only when the z-1 neighbour is transparent. A neighbouring
            // slope hides it when that neighbour's z=1 corners (bits 2 and 4) have the same
            // heights as this block's z=0 corners (bits 1 and 8), so the two faces meet along a
            // matching edge. For example, this mask 9 against a neighbour with mask 6 suppresses
            // the wall.
            if (dfront && bleft.properties is ASlopeBlock) {
                BlockDataVariant leftBlockData = bleft.getMeta<BlockDataVariant>();
                // A neighbouring slope without variant metadata fails this test, so the wall
                // stays.
                if (leftBlockData != null && (((uint)leftBlockData & 2) != 0) == ((realVariant & 1) != 0) && (((uint)leftBlockData & 4) != 0) == ((realVariant & 8) != 0)) {
                    dfront = false;
                }
            }
            if (dfront) {
                BlockRenderCords.Vertex[] tri3 = new BlockRenderCords.Vertex[4];

                ATextureGroup tgroup = getTextures();
                // This block's own wall texture is the default; bwoverlay stays
                // default-constructed unless the roof branch below replaces it.
                STVector bwall = tgroup.GetTexture(block, BlockFaces.NegativeZ);
                STVector bwoverlay = new STVector();
                
                // When mask & 9 is not 9 (a partial gable) and the group is a TextureGroupRoof, a
                // roof overlay is fetched; its flag is true when the x=0 corner is the raised one.
                // The base wall texture is then looked up from the block beyond that raised side
                // along x: mask 1 consults x-1 and mask 8 consults x+1.
                if ((realVariant & 9) != 9 && tgroup.TryCast<TextureGroupRoof>(out var roof)) {
                    bwoverlay = roof.GetOverlay(block, (realVariant & 9) == 1);

                    // bleft is reused as a scratch variable for this lookup; its original z-1
                    // value is not needed after the test above.
                    bleft = block.relative(((realVariant & 9) == 1) ? -1 : 1, 0, 0);
                    BlockProperties properties = bleft.properties;
                    // A missing neighbour, or another roof slope there, defers to the block below
                    // for the wall texture.
                    if (properties == null || (properties is ARoofSlope))
                        properties = below.properties;
                    if (properties != null) {
                        ATextureGroup textures = properties.getTextures();
                        if (textures != null) {
                            // The neighbour's group is asked for this block's NegativeZ face. If
                            // no properties or textures are found, the block's own wall texture is
                            // kept.
                            bwall = textures.GetTexture(block, BlockFaces.NegativeZ);
                        }
                    }

                }

                // The wall UV goes in color.xy and the overlay UV in color.zw. On this z=0 face,
                // x=1 takes the right-hand UV corners and x=0 the left-hand ones.
                tri3[0] = new BlockRenderCords.Vertex {
                    position = new Vector3(1, 0, 0),
                    normal = new Vector3(0, 0, -1),
                    color = new Vector4(bwall.BR.x, bwall.BR.y, bwoverlay.BR.x, bwoverlay.BR.y)
                };
                tri3[1] = new BlockRenderCords.Vertex {
                    position = new Vector3(0, 0, 0),
                    normal = new Vector3(0, 0, -1),
                    color = new Vector4(bwall.BL.x, bwall.BL.y, bwoverlay.BL.x, bwoverlay.BL.y)
                };
                tri3[2] = new BlockRenderCords.Vertex {
                    position = new Vector3(1, 1, 0),
                    normal = new Vector3(0, 0, -1),
                    color = new Vector4(bwall.TR.x, bwall.TR.y, bwoverlay.TR.x, bwoverlay.TR.y)
                };
                tri3[3] = new BlockRenderCords.Vertex {
                    position = new Vector3(0, 1, 0),
                    normal = new Vector3(0, 0, -1),
                    color = new Vector4(bwall.TL.x, bwall.TL.y, bwoverlay.TL.x, bwoverlay.TL.y)
                };
                // Mask 1 gives the triangle rising at x=0 (vertex 3), mask 8 the one rising at x=1
                // (vertex 2) and mask 9 the full quad; with both z=0 corners low (0), no wall
                // triangle is added.
                switch (realVariant & 9) {
                    case 1:
                        cords.triangles.Add(new BlockRenderCords.Triangle {
                            v0 = tri3[0],
                            v1 = tri3[1],
                            v2 = tri3[3]
                        });
                        break;
                    case 8:
                        cords.triangles.Add(new BlockRenderCords.Triangle {
                            v0 = tri3[0],
                            v1 = tri3[1],
                            v2 = tri3[2]
                        });
                        break;
                    case 9:
                        cords.triangles.Add(new BlockRenderCords.Triangle {
                            v0 = tri3[0],
                            v1 = tri3[1],
                            v2 = tri3[2]
                        });
                        cords.triangles.Add(new BlockRenderCords.Triangle {
                            v0 = tri3[1],
                            v1 = tri3[3],
                            v2 = tri3[2]
                        });
                        break;
                }

            }

            // The same test applies to the z=1 wall against the z+1 neighbour: that neighbour's
            // z=0 corners (bits 1 and 8) must match this block's z=1 corners (bits 2 and 4) for
            // the wall to be hidden.
            bool dback = bright.properties.isTransparent();
            if (dback && bright.properties is ASlopeBlock) {
                BlockDataVariant leftBlockData = bright.getMeta<BlockDataVariant>();
                if (leftBlockData != null && (((uint)leftBlockData & 1) != 0) == ((realVariant & 2) != 0) && (((uint)leftBlockData & 8) != 0) == ((realVariant & 4) != 0)) {
                    dback = false;
                }
            }
            if (dback) {
                BlockRenderCords.Vertex[] bfront_wall = new BlockRenderCords.Vertex[4];

                ATextureGroup tgroup = getTextures();
                STVector fwall = tgroup.GetTexture(block, BlockFaces.PositiveZ);
                STVector fwoverlay = new STVector();
                // The overlay flag is true when the x=1 corner (bit 4) is the raised one, and that
                // case consults x+1, otherwise x-1. Either way, the neighbour looked up lies on
                // the raised side.
                if ((realVariant & 6) != 6 && tgroup.TryCast<TextureGroupRoof>(out var roof)) {
                    fwoverlay = roof.GetOverlay(block, (realVariant & 6) == 4);

                    bleft = block.relative(((realVariant & 6) == 4) ? 1 : -1, 0, 0);
                    BlockProperties properties = bleft.properties;
                    if (properties == null || (properties is ARoofSlope))
                        properties = below.properties;
                    if (properties != null) {
                        ATextureGroup textures = properties.getTextures();
                        if (textures != null) {
                            fwall = textures.GetTexture(block, BlockFaces.PositiveZ);
                        }
                    }
                }

                // Seen from +z this face is mirrored, so x=1 takes the left-hand UV corners and
                // x=0 the right-hand ones, the reverse of the z=0 wall.
                bfront_wall[0] = new BlockRenderCords.Vertex {
                    position = new Vector3(1, 0, 1),
                    normal = new Vector3(0, 0, 1),
                    color = new Vector4(fwall.BL.x, fwall.BL.y, fwoverlay.BL.x, fwoverlay.BL.y)
                };
                bfront_wall[1] = new BlockRenderCords.Vertex {
                    position = new Vector3(0, 0, 1),
                    normal = new Vector3(0, 0, 1),
                    color = new Vector4(fwall.BR.x, fwall.BR.y, fwoverlay.BR.x, fwoverlay.BR.y)
                };
                bfront_wall[2] = new BlockRenderCords.Vertex {
                    position = new Vector3(1, 1, 1),
                    normal = new Vector3(0, 0, 1),
                    color = new Vector4(fwall.TL.x, fwall.TL.y, fwoverlay.TL.x, fwoverlay.TL.y)
                };
                bfront_wall[3] = new BlockRenderCords.Vertex {
                    position = new Vector3(0, 1, 1),
                    normal = new Vector3(0, 0, 1),
                    color = new Vector4(fwall.TR.x, fwall.TR.y, fwoverlay.TR.x, fwoverlay.TR.y)
                };
                // Mask 2 rises at x=0 (vertex 3), mask 4 at x=1 (vertex 2) and mask 6 is the full
                // quad; 0 adds nothing.
                switch (realVariant & 6) {
                    case 2:
                        cords.triangles.Add(new BlockRenderCords.Triangle {
                            v0 = bfront_wall[0],
                            v1 = bfront_wall[3],
                            v2 = bfront_wall[1]
                        });
                        break;
                    case 4:
                        cords.triangles.Add(new BlockRenderCords.Triangle {
                            v0 = bfront_wall[0],
                            v1 = bfront_wall[2],
                            v2 = bfront_wall[1]
                        });                        
                        break;
                    case 6:
                        cords.triangles.Add(new BlockRenderCords.Triangle {
                            v0 = bfront_wall[0],
                            v1 = bfront_wall[2],
                            v2 = bfront_wall[1]
                        });
                        cords.triangles.Add(new BlockRenderCords.Triangle {
                            v0 = bfront_wall[1],
                            v1 = bfront_wall[2],
                            v2 = bfront_wall[3]
                        });
                        break;
                }
            }

            // The x=0 wall checks the x-1 neighbour: its x=1 corners (bits 4 and 8) must match
            // this block's x=0 corners (bits 2 and 1) for the wall to be hidden.
            bool dleft = bfront.properties.isTransparent();
            if (dleft && bfront.properties is ASlopeBlock) {
                BlockDataVariant leftBlockData = bfront.getMeta<BlockDataVariant>();
                if (leftBlockData != null && (((uint)leftBlockData & 4) != 0) == ((realVariant & 2) != 0) && (((uint)leftBlockData & 8) != 0) == ((realVariant & 1) != 0)) {
                    dleft = false;
                }
            }
            if (dleft) {
                BlockRenderCords.Vertex[] bleft_wall = new BlockRenderCords.Vertex[4];

                ATextureGroup tgroup = getTextures();
                STVector lwall = tgroup.GetTexture(block, BlockFaces.NegativeX);
                STVector lwoverlay = new STVector();
                // The overlay flag is true when the z=1 corner (bit 2) is the raised one, and then
                // z+1 supplies the base texture; otherwise z-1 does.
                if ((realVariant & 3) != 3 && tgroup.TryCast<TextureGroupRoof>(out var roof)) {
                    lwoverlay = roof.GetOverlay(block, (realVariant & 3) == 2);

                    bleft = block.relative(0, 0, ((realVariant & 3) == 2) ? 1 : -1);
                    BlockProperties properties = bleft.properties;
                    if (properties == null || (properties is ARoofSlope))
                        properties = below.properties;
                    if (properties != null) {
                        ATextureGroup textures = properties.getTextures();
                        if (textures != null) {
                            lwall = textures.GetTexture(block, BlockFaces.NegativeX);
                        }
                    }
                }

                // On this x=0 face, z=0 takes the right-hand UV corners and z=1 the left-hand
                // ones.
                bleft_wall[0] = new BlockRenderCords.Vertex {
                    position = new Vector3(0, 0, 0),
                    normal = new Vector3(-1, 0, 0),
                    color = new Vector4(lwall.BR.x, lwall.BR.y, lwoverlay.BR.x, lwoverlay.BR.y)
                };
                bleft_wall[1] = new BlockRenderCords.Vertex {
                    position = new Vector3(0, 0, 1),
                    normal = new Vector3(-1, 0, 0),
                    color = new Vector4(lwall.BL.x, lwall.BL.y, lwoverlay.BL.x, lwoverlay.BL.y)
                };
                bleft_wall[2] = new BlockRenderCords.Vertex {
                    position = new Vector3(0, 1, 0),
                    normal = new Vector3(-1, 0, 0),
                    color = new Vector4(lwall.TR.x, lwall.TR.y, lwoverlay.TR.x, lwoverlay.TR.y)
                };
                bleft_wall[3] = new BlockRenderCords.Vertex {
                    position = new Vector3(0, 1, 1),
                    normal = new Vector3(-1, 0, 0),
                    color = new Vector4(lwall.TL.x, lwall.TL.y, lwoverlay.TL.x, lwoverlay.TL.y)
                };
                // Mask 1 uses vertex 2 (0,1,0) for a triangle rising at z=0, mask 2 uses vertex 3
                // (0,1,1) for one rising at z=1, and mask 3 covers the whole face.
                switch (realVariant & 3) {
                    case 1:
                        cords.triangles.Add(new BlockRenderCords.Triangle {
                            v0 = bleft_wall[0],
                            v1 = bleft_wall[1],
                            v2 = bleft_wall[2]
                        });
                        break;
                    case 2:
                        cords.triangles.Add(new BlockRenderCords.Triangle {
                            v0 = bleft_wall[0],
                            v1 = bleft_wall[1],
                            v2 = bleft_wall[3]
                        });
                        break;
                    case 3:
                        cords.triangles.Add(new BlockRenderCords.Triangle {
                            v0 = bleft_wall[0],
                            v1 = bleft_wall[1],
                            v2 = bleft_wall[2]
                        });
                        cords.triangles.Add(new BlockRenderCords.Triangle {
                            v0 = bleft_wall[1],
                            v1 = bleft_wall[3],
                            v2 = bleft_wall[2]
                        });
                        break;
                }
            }

            // The x=1 wall checks the x+1 neighbour: its x=0 corners (bits 2 and 1) must match
            // this block's x=1 corners (bits 4 and 8).
            bool dright = bback.properties.isTransparent();
            if (dright && bback.properties is ASlopeBlock) {
                BlockDataVariant leftBlockData = bback.getMeta<BlockDataVariant>();
                if (leftBlockData != null && (((uint)leftBlockData & 2) != 0) == ((realVariant & 4) != 0) && (((uint)leftBlockData & 1) != 0) == ((realVariant & 8) != 0)) {
                    dright = false;
                }
            }
            if (dright) {
                BlockRenderCords.Vertex[] bright_wall = new BlockRenderCords.Vertex[4];

                ATextureGroup tgroup = getTextures();
                STVector rwall = tgroup.GetTexture(block, BlockFaces.PositiveX);
                STVector rwoverlay = new STVector();
                // The overlay flag is true when the z=0 corner (bit 8) is the raised one, and that
                // case consults z-1; otherwise z+1 is consulted.
                if ((realVariant & 12) != 12 && tgroup.TryCast<TextureGroupRoof>(out var roof)) {
                    rwoverlay = roof.GetOverlay(block, (realVariant & 12) == 8);

                    bleft = block.relative(0, 0, ((realVariant & 12) == 8) ? -1 : 1);
                    BlockProperties properties = bleft.properties;
                    if (properties == null || (properties is ARoofSlope))
                        properties = below.properties;
                    if (properties != null) {
                        ATextureGroup textures = properties.getTextures();
                        if (textures != null) {
                            rwall = textures.GetTexture(block, BlockFaces.PositiveX);
                        }
                    }
                }
                
                // Mirrored against the x=0 wall: here z=0 takes the left-hand UV corners and z=1
                // the right-hand ones.
                bright_wall[0] = new BlockRenderCords.Vertex {
                    position = new Vector3(1, 0, 0),
                    normal = new Vector3(1, 0, 0),
                    color = new Vector4(rwall.BL.x, rwall.BL.y, rwoverlay.BL.x, rwoverlay.BL.y)
                };
                bright_wall[1] = new BlockRenderCords.Vertex {
                    position = new Vector3(1, 0, 1),
                    normal = new Vector3(1, 0, 0),
                    color = new Vector4(rwall.BR.x, rwall.BR.y, rwoverlay.BR.x, rwoverlay.BR.y)
                };
                bright_wall[2] = new BlockRenderCords.Vertex {
                    position = new Vector3(1, 1, 0),
                    normal = new Vector3(1, 0, 0),
                    color = new Vector4(rwall.TL.x, rwall.TL.y, rwoverlay.TL.x, rwoverlay.TL.y)
                };
                bright_wall[3] = new BlockRenderCords.Vertex {
                    position = new Vector3(1, 1, 1),
                    normal = new Vector3(1, 0, 0),
                    color = new Vector4(rwall.TR.x, rwall.TR.y, rwoverlay.TR.x, rwoverlay.TR.y)
                };
                // Mask 4 rises at z=1 (vertex 3), mask 8 at z=0 (vertex 2) and 12 is the full
                // quad; 0 adds nothing.
                switch (realVariant & 12) {
                    case 4:
                        cords.triangles.Add(new BlockRenderCords.Triangle {
                            v0 = bright_wall[0],
                            v1 = bright_wall[3],
                            v2 = bright_wall[1]
                        });
                        break;
                    case 8:
                        cords.triangles.Add(new BlockRenderCords.Triangle {
                            v0 = bright_wall[0],
                            v1 = bright_wall[2],
                            v2 = bright_wall[1]
                        });
                        break;
                    case 12:
                        cords.triangles.Add(new BlockRenderCords.Triangle {
                            v0 = bright_wall[0],
                            v1 = bright_wall[2],
                            v2 = bright_wall[1]
                        });
                        cords.triangles.Add(new BlockRenderCords.Triangle {
                            v0 = bright_wall[1],
                            v1 = bright_wall[2],
                            v2 = bright_wall[3]
                        });
                        break;
                }
            }

            //bottom
            if (below.properties.isTransparent()) {
                // Drawn whenever the block below is transparent, with no slope-matching test;
                // every bottom vertex sits at y=0, so this face is always the full square. Only
                // the xy part of color is set, because the two-argument Vector4 constructor leaves
                // z and w at zero, so no overlay is given.
                BlockRenderCords.Vertex[] bvert = new BlockRenderCords.Vertex[4];

                STVector bs = getTextures().GetTexture(block, BlockFaces.NegativeY);
                
                bvert[0] = new BlockRenderCords.Vertex {
                    position = new Vector3(0, 0, 0),
                    normal = new Vector3(0, -1, 0),
                    color = new Vector4(bs.BL.x, bs.BL.y)
                };
                bvert[1] = new BlockRenderCords.Vertex {
                    position = new Vector3(1, 0, 1),
                    normal = new Vector3(0, -1, 0),
                    color = new Vector4(bs.TR.x, bs.TR.y)
                };
                bvert[2] = new BlockRenderCords.Vertex {
                    position = new Vector3(0, 0, 1),
                    normal = new Vector3(0, -1, 0),
                    color = new Vector4(bs.TL.x, bs.TL.y)
                };
                bvert[3] = new BlockRenderCords.Vertex {
                    position = new Vector3(1, 0, 0),
                    normal = new Vector3(0, -1, 0),
                    color = new Vector4(bs.BR.x, bs.BR.y)
                };
                // The two triangles share the (0,0,1)-(1,0,0) diagonal.
                cords.triangles.Add(new BlockRenderCords.Triangle {
                    v0 = bvert[0],
                    v1 = bvert[3],
                    v2 = bvert[2]
                });
                cords.triangles.Add(new BlockRenderCords.Triangle {
                    v0 = bvert[2],
                    v1 = bvert[3],
                    v2 = bvert[1]
                });
            }
            
            // Triangles are returned in a fixed order: top, z=0 wall, z=1 wall, x=0 wall, x=1
            // wall, bottom, each part present only if its condition held.
            return cords;
        }


        /// <summary>
        /// Twelve entries in groups of three, each group holding an edge slope, a single raised
        /// corner and a three-corner mask: (3,2,7), (6,4,14), (12,8,13), (9,1,11). Each group is
        /// the previous one with every corner bit moved one step around the square (1 to 2 to 4 to
        /// 8 to 1). Masks 5, 10 and 15 are not listed, and every entry carries
        /// TextureVariant.Variant2.
        /// </summary>
        public override IBlockData[][] getVariations() {
            return new IBlockData[][] {
                new IBlockData[]{ new BlockDataVariant(3), new BlockDataTextureVariant(TextureVariant.Variant2) },
                new IBlockData[]{ new BlockDataVariant(2), new BlockDataTextureVariant(TextureVariant.Variant2) },
                new IBlockData[] { new BlockDataVariant(7), new BlockDataTextureVariant(TextureVariant.Variant2) },
                new IBlockData[] { new BlockDataVariant(6), new BlockDataTextureVariant(TextureVariant.Variant2) },
                new IBlockData[] { new BlockDataVariant(4), new BlockDataTextureVariant(TextureVariant.Variant2) },
                new IBlockData[] { new BlockDataVariant(14), new BlockDataTextureVariant(TextureVariant.Variant2) },
                new IBlockData[] { new BlockDataVariant(12), new BlockDataTextureVariant(TextureVariant.Variant2) },
                new IBlockData[] { new BlockDataVariant(8), new BlockDataTextureVariant(TextureVariant.Variant2) },
                new IBlockData[] { new BlockDataVariant(13), new BlockDataTextureVariant(TextureVariant.Variant2) },
                new IBlockData[] { new BlockDataVariant(9), new BlockDataTextureVariant(TextureVariant.Variant2) },
                new IBlockData[] { new BlockDataVariant(1), new BlockDataTextureVariant(TextureVariant.Variant2) },
                new IBlockData[] { new BlockDataVariant(11), new BlockDataTextureVariant(TextureVariant.Variant2) },
            };
        }
    }
}
