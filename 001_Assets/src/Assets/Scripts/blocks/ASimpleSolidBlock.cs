/*
 * Provides a base for solid cube-shaped blocks that keep one texture rectangle per face and turn a
 * block position into renderable triangles. Subclasses call the setUV methods to fill six face
 * slots, either with ready rectangles or with tile coordinates on a 64 by 64 grid. renderBlock
 * reads all 26 surrounding blocks. It emits a two-triangle quad for each face whose facing
 * neighbour is transparent, and shades each side-face corner darker for every opaque block
 * touching that corner. The face slots are instance state shared between the setters and
 * renderBlock, so later setter calls overwrite earlier ones.
 */
using System;
using UnityEngine;
using Timber_and_Stone.Utility;
using Timber_and_Stone.API;

namespace Timber_and_Stone.Blocks
{
    /// <summary>
    /// Subclasses supply the id passed on to BlockProperties and fill the face slots; the
    /// walkability and mesh building come from here.
    /// </summary>
    public abstract class ASimpleSolidBlock : BlockProperties
    {
        /// <summary>
        /// Fallback rectangle fetched from the AssetManager singleton as each instance is
        /// constructed, so the asset manager must be usable before any subclass is created.
        /// </summary>
        Rectangle uvUnknown = AssetManager.getInstance().GetTexture("unknown_d.png");
        /// <summary>
        /// Face slots indexed by the setters as 0 top, 1 north, 2 east, 3 south, 4 west and 5
        /// bottom. renderBlock reads slot 1 for the +z face, 2 for +x, 3 for -z, 4 for -x, 5 for -y
        /// and 0 for +y.
        /// </summary>
        private Rectangle[] uvCords  = new Rectangle[6];

        /// <summary>
        /// Only forwards the id; the face slots stay at their array defaults until a setUV method
        /// runs.
        /// </summary>
        public ASimpleSolidBlock(UInt16 id) : base(id){
        }
        /// <summary>
        /// Copies one rectangle into all six slots. It overwrites any face set earlier, so call it
        /// before the per-face setters.
        /// </summary>
        public void setUVAll(Rectangle rect)
        {
            for(int iter = 0; iter < 6; iter++)
            {
                uvCords[iter] = rect;
            }
        }
        /// <summary>
        /// Each single-face setter replaces one slot. Calling setUVAll and then, say, setUVTop
        /// gives one texture on five faces and another on top.
        /// </summary>
        public void setUVTop(Rectangle uv){uvCords[0] = uv;}
        public void setUVNorth(Rectangle uv){uvCords[1] = uv;}
        public void setUVEast(Rectangle uv){uvCords[2] = uv;}
        public void setUVSouth(Rectangle uv){uvCords[3] = uv;}
        public void setUVWest(Rectangle uv){uvCords[4] = uv;}
        public void setUVBottom(Rectangle uv){uvCords[5] = uv;}



        /// <summary>
        /// Treats uv as a tile position on a 64 by 64 grid. For uv (3,5) the rectangle starts at
        /// (3/64, 5/64) = (0.046875, 0.078125), and both remaining arguments are 1/64 = 0.015625,
        /// one tile across. Non-integer or out-of-range tile positions are not checked.
        /// </summary>
        public void setUVAll(Vector2 uv)
        {
            Rectangle rect = new Rectangle(uv.x / 64f, uv.y / 64f, 1f / 64f, 1f / 64f);
            for(int iter = 0; iter < 6; iter++)
            {
                uvCords[iter] = rect;
            }
        }
        /// <summary>
        /// Same tile-to-rectangle conversion as setUVAll(Vector2), applied to a single slot.
        /// </summary>
        public void setUVTop(Vector2 uv) { uvCords[0] = new Rectangle(uv.x / 64f, uv.y / 64f, 1f / 64f, 1f / 64f); }
        public void setUVNorth(Vector2 uv) {uvCords[1] = new Rectangle(uv.x / 64f, uv.y / 64f, 1f / 64f, 1f / 64f); }
        public void setUVEast(Vector2 uv) { uvCords[2] = new Rectangle(uv.x / 64f, uv.y / 64f, 1f / 64f, 1f / 64f); }
        public void setUVSouth(Vector2 uv) { uvCords[3] = new Rectangle(uv.x / 64f, uv.y / 64f, 1f / 64f, 1f / 64f); }
        public void setUVWest(Vector2 uv) { uvCords[4] = new Rectangle(uv.x / 64f, uv.y / 64f, 1f / 64f, 1f / 64f); }
        public void setUVBottom(Vector2 uv) { uvCords[5] = new Rectangle(uv.x / 64f, uv.y / 64f, 1f / 64f, 1f / 64f); }

        /// <summary>
        /// Builds the mesh for one block in local unit-cube coordinates from (0,0,0) to (1,1,1).
        /// Each face is emitted only when the neighbour on that side is transparent, so a block
        /// enclosed on all six sides by opaque blocks returns an empty BlockRenderCords. The model
        /// parameter is passed by reference but is neither read nor changed here.
        /// </summary>
        public override BlockRenderCords renderBlock(IBlock block, ref Transform model)
        {
            // All 26 neighbours in the 3x3x3 cube around the block are fetched before any face
            // test. The side faces need edge and corner neighbours for shading, and several faces
            // share the same neighbours. Each variable holds the properties at the offset given to
            // relative.
            BlockProperties pxpypz = block.relative(1,1,1).properties;
            BlockProperties pxpy__ = block.relative(1,1,0).properties;
            BlockProperties pxpynz = block.relative(1,1,-1).properties;
            BlockProperties pxpzpz = block.relative(1,0,1).properties;
            BlockProperties pxpz__ = block.relative(1,0,0).properties;
            BlockProperties pxpznz = block.relative(1,0,-1).properties;
            BlockProperties pxypz = block.relative(1,-1,1).properties;
            BlockProperties pxy__ = block.relative(1,-1,0).properties;
            BlockProperties pxynz = block.relative(1,-1,-1).properties;
            BlockProperties _pypz = block.relative(0,1,1).properties;
            BlockProperties _py__ = block.relative(0,1,0).properties;
            BlockProperties _pynz = block.relative(0,1,-1).properties;
            BlockProperties _pzpz = block.relative(0,0,1).properties;
            BlockProperties _pz__ = block.relative(0,0,-1).properties;
            BlockProperties _ypz = block.relative(0,-1,1).properties;
            BlockProperties _y__ = block.relative(0,-1,0).properties;
            BlockProperties _ynz = block.relative(0,-1,-1).properties;
            BlockProperties nxpypz = block.relative(-1,1,1).properties;
            BlockProperties nxpy__ = block.relative(-1,1,0).properties;
            BlockProperties nxpynz = block.relative(-1,1,-1).properties;
            BlockProperties nxpzpz = block.relative(-1,0,1).properties;
            BlockProperties nxpz__ = block.relative(-1,0,0).properties;
            BlockProperties nxpznz = block.relative(-1,0,-1).properties;
            BlockProperties nxypz = block.relative(-1,-1,1).properties;
            BlockProperties nxy__ = block.relative(-1,-1,0).properties;
            BlockProperties nxynz = block.relative(-1,-1,-1).properties;
            // Starts empty and collects two triangles per visible face.
            BlockRenderCords cords = new BlockRenderCords();
            // Top face toward +y. Unlike the other faces, it stores the face rectangle corners in
            // the vertex color and takes uv0 from the fake ambient-occlusion rectangle, with no
            // neighbour-based darkening.
            if(_py__.isTransparent())
            {
                var vertices = new BlockRenderCords.Vertex[4];
                var uvRect = uvCords[0];
                if(!_py__.isTransparent())
                    uvRect = uvUnknown;
                vertices[0] = new BlockRenderCords.Vertex{
                    position = new Vector3(0,1,0),
                    normal = new Vector3(0,1,0),
                    tangent = new Vector4(0.7f,0,0.7f,-1),
                    color = new Vector4(uvRect.xMin, uvRect.yMin)
                };
                vertices[1] = new BlockRenderCords.Vertex{
                    position = new Vector3(0,1,1),
                    normal = new Vector3(0,1,0),
                    tangent = new Vector4(0.7f,0,0.7f,-1),
                    color = new Vector4(uvRect.xMin, uvRect.yMax)
                };
                vertices[2] = new BlockRenderCords.Vertex{
                    position = new Vector3(1,1,1),
                    normal = new Vector3(0,1,0),
                    tangent = new Vector4(0.7f,0,0.7f,-1),
                    color = new Vector4(uvRect.xMax, uvRect.yMax)
                };
                vertices[3] = new BlockRenderCords.Vertex{
                    position = new Vector3(1,1,0),
                    normal = new Vector3(0,1,0),
                    tangent = new Vector4(0.7f,0,0.7f,-1),
                    color = new Vector4(uvRect.xMax, uvRect.yMin)
                };
                if(_py__.isTransparent())
                {
                    // GetFakeAO supplies a rectangle for this block's +Y face. Its BR, TR, TL and
                    // BL corners go to vertices 0 to 3, so the vertex at (0,1,0) receives BR and
                    // the one at (1,1,1) receives TL.
                    var rect = TextureManager.getInstance().GetFakeAO(block, BlockFaces.PositiveY);
                    vertices[0].uv0 = rect.BR;
                    vertices[1].uv0 = rect.TR;
                    vertices[2].uv0 = rect.TL;
                    vertices[3].uv0 = rect.BL;
                }
                // Both triangles share vertices 1 and 3, splitting the quad along the diagonal
                // between them. Every face uses this same index order, (0,1,3) and (1,2,3).
                cords.triangles.Add(new BlockRenderCords.Triangle{v0 = vertices[0],v1 = vertices[1], v2 = vertices[3]});
                cords.triangles.Add(new BlockRenderCords.Triangle{v0 = vertices[1],v1 = vertices[2], v2 = vertices[3]});
            }
            // East face toward +x, textured from slot 2, with vertices (1,0,1), (1,0,0), (1,1,0),
            // (1,1,1). uv0 maps xMax to the z=1 edge and yMin to the bottom edge.
            if(pxpz__.isTransparent()){
                var vertices = new BlockRenderCords.Vertex[4];
                var uvRect = uvCords[2];
                vertices[0] = new BlockRenderCords.Vertex{
                    position = new Vector3(1,0,1),
                    normal = new Vector3(1,0,0),
                    tangent = new Vector4(0.7f,0,0.7f,-1),
                    uv0 = new Vector2(uvRect.xMax, uvRect.yMin)
                };
                vertices[1] = new BlockRenderCords.Vertex{
                    position = new Vector3(1,0,0),
                    normal = new Vector3(1,0,0),
                    tangent = new Vector4(0.7f,0,0.7f,-1),
                    uv0 = new Vector2(uvRect.xMin, uvRect.yMin)
                };
                vertices[2] = new BlockRenderCords.Vertex{
                    position = new Vector3(1,1,0),
                    normal = new Vector3(1,0,0),
                    tangent = new Vector4(0.7f,0,0.7f,-1),
                    uv0 = new Vector2(uvRect.xMin, uvRect.yMax)
                };
                vertices[3] = new BlockRenderCords.Vertex{
                    position = new Vector3(1,1,1),
                    normal = new Vector3(1,0,0),
                    tangent = new Vector4(0.7f,0,0.7f,-1),
                    uv0 = new Vector2(uvRect.xMax, uvRect.yMax)
                };
                // Corner shading starts at 0.95 and loses 0.2 for each opaque neighbour touching
                // that corner: the two edge neighbours beside it and the one diagonal neighbour at
                // the corner. A corner can lose at most three steps, so its level ranges from 0.95
                // down to 0.35.
                float color1 = 0.95f;
                float color2 = 0.95f;
                float color3 = 0.95f;
                float color4 = 0.95f;
                // The edge neighbour at (1,-1,0) darkens both bottom vertices (colors 1 and 2);
                // the (1,1,0) check below darkens both top vertices (colors 3 and 4).
                if(!pxy__.isTransparent())
                {
                    color1-=0.2f;
                    color2-=0.2f;
                }
                if(!pxpy__.isTransparent())
                {
                    color3-=0.2f;
                    color4-=0.2f;
                }
                // Side edges: offset (1,0,-1) darkens the two z=0 vertices and (1,0,1) the two z=1
                // vertices.
                if(!pxpznz.isTransparent())
                {
                    color2-=0.2f;
                    color3-=0.2f;
                }
                if(!pxpzpz.isTransparent())
                {
                    color1-=0.2f;
                    color4-=0.2f;
                }
                // Each corner neighbour darkens exactly one vertex. For example, with only
                // (1,-1,1) opaque, vertex 0 at (1,0,1) gets 0.75 while the other three stay at
                // 0.95.
                if(!pxypz.isTransparent())
                {
                    color1-=0.2f;
                }
                if(!pxynz.isTransparent())
                {
                    color2-=0.2f;
                }
                if(!pxpynz.isTransparent())
                {
                    color3-=0.2f;
                }
                if(!pxpypz.isTransparent())
                {
                    color4-=0.2f;
                }

                // Each vertex gets a grey of its level in r, g and b, with alpha 1 from Unity's
                // three-argument Color constructor.
                vertices[0].color = new Color(color1,color1,color1);
                vertices[1].color = new Color(color2,color2,color2);
                vertices[2].color = new Color(color3,color3,color3);
                vertices[3].color = new Color(color4,color4,color4);
                cords.triangles.Add(new BlockRenderCords.Triangle{v0 = vertices[0],v1 = vertices[1], v2 = vertices[3]});
                cords.triangles.Add(new BlockRenderCords.Triangle{v0 = vertices[1],v1 = vertices[2], v2 = vertices[3]});
            }
            // North face toward +z (offset (0,0,1)), textured from slot 1, with vertices (0,0,1),
            // (1,0,1), (1,1,1), (0,1,1).
            if(_pzpz.isTransparent())
            {
                var vertices = new BlockRenderCords.Vertex[4];
                var uvRect = uvCords[1];
                vertices[0] = new BlockRenderCords.Vertex{
                    position = new Vector3(0,0,1),
                    normal = new Vector3(0,0,1),
                    tangent = new Vector4(0.7f,0,0.7f,-1),
                    uv0 = new Vector2(uvRect.xMax, uvRect.yMin)
                };
                vertices[1] = new BlockRenderCords.Vertex{
                    position = new Vector3(1,0,1),
                    normal = new Vector3(0,0,1),
                    tangent = new Vector4(0.7f,0,0.7f,-1),
                    uv0 = new Vector2(uvRect.xMin, uvRect.yMin)
                };
                vertices[2] = new BlockRenderCords.Vertex{
                    position = new Vector3(1,1,1),
                    normal = new Vector3(0,0,1),
                    tangent = new Vector4(0.7f,0,0.7f,-1),
                    uv0 = new Vector2(uvRect.xMin, uvRect.yMax)
                };
                vertices[3] = new BlockRenderCords.Vertex{
                    position = new Vector3(0,1,1),
                    normal = new Vector3(0,0,1),
                    tangent = new Vector4(0.7f,0,0.7f,-1),
                    uv0 = new Vector2(uvRect.xMax, uvRect.yMax)
                };
                // Same 0.95 start and 0.2 steps as the east face. Here every neighbour checked
                // lies on the z+1 layer: below and above for the bottom and top pairs, and x-1 and
                // x+1 for the side pairs.
                float color1 = 0.95f;
                float color2 = 0.95f;
                float color3 = 0.95f;
                float color4 = 0.95f;
                if(!_ypz.isTransparent())
                {
                    color1-=0.2f;
                    color2-=0.2f;
                }
                if(!_pypz.isTransparent())
                {
                    color3-=0.2f;
                    color4-=0.2f;
                }
                if(!pxpzpz.isTransparent())
                {
                    color2-=0.2f;
                    color3-=0.2f;
                }
                if(!nxpzpz.isTransparent())
                {
                    color1-=0.2f;
                    color4-=0.2f;
                }
                if(!nxypz.isTransparent())
                {
                    color1-=0.2f;
                }
                if(!pxypz.isTransparent())
                {
                    color2-=0.2f;
                }
                if(!pxpypz.isTransparent())
                {
                    color3-=0.2f;
                }
                if(!nxpypz.isTransparent())
                {
                    color4-=0.2f;
                }
                vertices[0].color = new Color(color1,color1,color1);
                vertices[1].color = new Color(color2,color2,color2);
                vertices[2].color = new Color(color3,color3,color3);
                vertices[3].color = new Color(color4,color4,color4);
                cords.triangles.Add(new BlockRenderCords.Triangle{v0 = vertices[0],v1 = vertices[1], v2 = vertices[3]});
                cords.triangles.Add(new BlockRenderCords.Triangle{v0 = vertices[1],v1 = vertices[2], v2 = vertices[3]});
            }

            // Bottom face toward -y, textured from slot 5, with vertices (0,0,1), (0,0,0),
            // (1,0,0), (1,0,1).
            if(_y__.isTransparent())
            {
                var vertices = new BlockRenderCords.Vertex[4];
                var uvRect = uvCords[5];
                vertices[0] = new BlockRenderCords.Vertex{
                    position = new Vector3(0,0,1),
                    normal = new Vector3(0,-1,0),
                    tangent = new Vector4(0.7f,0,0.7f,-1),
                    uv0 = new Vector2(uvRect.xMax, uvRect.yMin)
                };
                vertices[1] = new BlockRenderCords.Vertex{
                    position = new Vector3(0,0,0),
                    normal = new Vector3(0,-1,0),
                    tangent = new Vector4(0.7f,0,0.7f,-1),
                    uv0 = new Vector2(uvRect.xMin, uvRect.yMin)
                };
                vertices[2] = new BlockRenderCords.Vertex{
                    position = new Vector3(1,0,0),
                    normal = new Vector3(0,-1,0),
                    tangent = new Vector4(0.7f,0,0.7f,-1),
                    uv0 = new Vector2(uvRect.xMin, uvRect.yMax)
                };
                vertices[3] = new BlockRenderCords.Vertex{
                    position = new Vector3(1,0,1),
                    normal = new Vector3(0,-1,0),
                    tangent = new Vector4(0.7f,0,0.7f,-1),
                    uv0 = new Vector2(uvRect.xMax, uvRect.yMax)
                };
                // Bottom shading starts at 1 rather than 0.95, so its floor with three opaque
                // neighbours is 0.4. For example, with only (-1,-1,0) and (0,-1,1) opaque, vertex
                // 0 at (0,0,1) drops to 0.6, vertices 1 and 3 drop to 0.8, and vertex 2 stays at
                // 1.
                float color1 = 1f;
                float color2 = 1f;
                float color3 = 1f;
                float color4 = 1f;
                // All neighbours checked here lie on the y-1 layer. The x and z edges pick the
                // vertex pairs, and the four diagonal corners each pick one vertex.
                if(!nxy__.isTransparent())
                {
                    color1-=0.2f;
                    color2-=0.2f;
                }
                if(!pxy__.isTransparent())
                {
                    color3-=0.2f;
                    color4-=0.2f;
                }
                if(!_ynz.isTransparent())
                {
                    color2-=0.2f;
                    color3-=0.2f;
                }
                if(!_ypz.isTransparent())
                {
                    color1-=0.2f;
                    color4-=0.2f;
                }
                if(!nxypz.isTransparent())
                {
                    color1-=0.2f;
                }
                if(!nxynz.isTransparent())
                {
                    color2-=0.2f;
                }
                if(!pxynz.isTransparent())
                {
                    color3-=0.2f;
                }
                if(!pxypz.isTransparent())
                {
                    color4-=0.2f;
                }
                vertices[0].color = new Color(color1,color1,color1);
                vertices[1].color = new Color(color2,color2,color2);
                vertices[2].color = new Color(color3,color3,color3);
                vertices[3].color = new Color(color4,color4,color4);
                cords.triangles.Add(new BlockRenderCords.Triangle{v0 = vertices[0],v1 = vertices[1], v2 = vertices[3]});
                cords.triangles.Add(new BlockRenderCords.Triangle{v0 = vertices[1],v1 = vertices[2], v2 = vertices[3]});
            }
            // West face toward -x, textured from slot 4, with vertices (0,0,0), (0,0,1), (0,1,1),
            // (0,1,0), mirroring the east face.
            if(nxpz__.isTransparent())
            {
                var vertices = new BlockRenderCords.Vertex[4];
                var uvRect = uvCords[4];
                vertices[0] = new BlockRenderCords.Vertex{
                    position = new Vector3(0,0,0),
                    normal = new Vector3(-1,0,0),
                    tangent = new Vector4(0.7f,0,0.7f,-1),
                    uv0 = new Vector2(uvRect.xMax, uvRect.yMin)
                };
                vertices[1] = new BlockRenderCords.Vertex{
                    position = new Vector3(0,0,1),
                    normal = new Vector3(-1,0,0),
                    tangent = new Vector4(0.7f,0,0.7f,-1),
                    uv0 = new Vector2(uvRect.xMin, uvRect.yMin)
                };
                vertices[2] = new BlockRenderCords.Vertex{
                    position = new Vector3(0,1,1),
                    normal = new Vector3(-1,0,0),
                    tangent = new Vector4(0.7f,0,0.7f,-1),
                    uv0 = new Vector2(uvRect.xMin, uvRect.yMax)
                };
                vertices[3] = new BlockRenderCords.Vertex{
                    position = new Vector3(0,1,0),
                    normal = new Vector3(-1,0,0),
                    tangent = new Vector4(0.7f,0,0.7f,-1),
                    uv0 = new Vector2(uvRect.xMax, uvRect.yMax)
                };
                // Shading on the x-1 layer: (-1,-1,0) and (-1,1,0) darken the bottom and top
                // pairs, and (-1,0,1) and (-1,0,-1) darken the z=1 and z=0 pairs.
                float color1 = 0.95f;
                float color2 = 0.95f;
                float color3 = 0.95f;
                float color4 = 0.95f;
                if(!nxy__.isTransparent())
                {
                    color1-=0.2f;
                    color2-=0.2f;
                }
                if(!nxpy__.isTransparent())
                {
                    color3-=0.2f;
                    color4-=0.2f;
                }
                if(!nxpzpz.isTransparent())
                {
                    color2-=0.2f;
                    color3-=0.2f;
                }
                if(!nxpznz.isTransparent())
                {
                    color1-=0.2f;
                    color4-=0.2f;
                }
                if(!nxynz.isTransparent())
                {
                    color1-=0.2f;
                }
                if(!nxypz.isTransparent())
                {
                    color2-=0.2f;
                }
                if(!nxpypz.isTransparent())
                {
                    color3-=0.2f;
                }
                if(!nxpynz.isTransparent())
                {
                    color4-=0.2f;
                }
                vertices[0].color = new Color(color1,color1,color1);
                vertices[1].color = new Color(color2,color2,color2);
                vertices[2].color = new Color(color3,color3,color3);
                vertices[3].color = new Color(color4,color4,color4);
                cords.triangles.Add(new BlockRenderCords.Triangle{v0 = vertices[0],v1 = vertices[1], v2 = vertices[3]});
                cords.triangles.Add(new BlockRenderCords.Triangle{v0 = vertices[1],v1 = vertices[2], v2 = vertices[3]});
            }
            // South face toward -z (offset (0,0,-1)), textured from slot 3, with vertices (1,0,0),
            // (0,0,0), (0,1,0), (1,1,0).
            if(_pz__.isTransparent())
            {
                var vertices = new BlockRenderCords.Vertex[4];
                var uvRect = uvCords[3];
                vertices[0] = new BlockRenderCords.Vertex{
                    position = new Vector3(1,0,0),
                    normal = new Vector3(0,0,-1),
                    tangent = new Vector4(0.7f,0,0.7f,-1),
                    uv0 = new Vector2(uvRect.xMax, uvRect.yMin)
                };
                vertices[1] = new BlockRenderCords.Vertex{
                    position = new Vector3(0,0,0),
                    normal = new Vector3(0,0,-1),
                    tangent = new Vector4(0.7f,0,0.7f,-1),
                    uv0 = new Vector2(uvRect.xMin, uvRect.yMin)
                };
                vertices[2] = new BlockRenderCords.Vertex{
                    position = new Vector3(0,1,0),
                    normal = new Vector3(0,0,-1),
                    tangent = new Vector4(0.7f,0,0.7f,-1),
                    uv0 = new Vector2(uvRect.xMin, uvRect.yMax)
                };
                vertices[3] = new BlockRenderCords.Vertex{
                    position = new Vector3(1,1,0),
                    normal = new Vector3(0,0,-1),
                    tangent = new Vector4(0.7f,0,0.7f,-1),
                    uv0 = new Vector2(uvRect.xMax, uvRect.yMax)
                };
                // Shading on the z-1 layer under the same rule. For example, vertex 0 at (1,0,0)
                // is darkened by (0,-1,-1), (1,0,-1) and (1,-1,-1), reaching 0.35 when all three
                // are opaque.
                float color1 = 0.95f;
                float color2 = 0.95f;
                float color3 = 0.95f;
                float color4 = 0.95f;
                if(!_ynz.isTransparent())
                {
                    color1-=0.2f;
                    color2-=0.2f;
                }
                if(!_pynz.isTransparent())
                {
                    color3-=0.2f;
                    color4-=0.2f;
                }
                if(!nxpznz.isTransparent())
                {
                    color2-=0.2f;
                    color3-=0.2f;
                }
                if(!pxpznz.isTransparent())
                {
                    color1-=0.2f;
                    color4-=0.2f;
                }
                if(!pxynz.isTransparent())
                {
                    color1-=0.2f;
                }
                if(!nxynz.isTransparent())
                {
                    color2-=0.2f;
                }
                if(!nxpynz.isTransparent())
                {
                    color3-=0.2f;
                }
                if(!pxpynz.isTransparent())
                {
                    color4-=0.2f;
                }
                vertices[0].color = new Color(color1,color1,color1);
                vertices[1].color = new Color(color2,color2,color2);
                vertices[2].color = new Color(color3,color3,color3);
                vertices[3].color = new Color(color4,color4,color4);
                cords.triangles.Add(new BlockRenderCords.Triangle{v0 = vertices[0],v1 = vertices[1], v2 = vertices[3]});
                cords.triangles.Add(new BlockRenderCords.Triangle{v0 = vertices[1],v1 = vertices[2], v2 = vertices[3]});
            }
            // Faces are added in the order top, east, north, bottom, west, south, so a given
            // face's triangles sit at different list positions depending on which earlier faces
            // were emitted.
            return cords;
        }

        /// <summary>
        /// Every block deriving from this class lets units walk on it unless a subclass overrides
        /// this.
        /// </summary>
        public override bool canUnitWalkOn()
        {
            return true;
        }


    }
}
