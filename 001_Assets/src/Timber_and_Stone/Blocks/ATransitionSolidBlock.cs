/*
 * Builds the mesh for solid cube blocks whose faces pick up texture transitions from the blocks
 * around them. renderBlock looks up neighbouring blocks by offset and always emits a top quad. It
 * then adds one quad for each of the +X, +Z, -Y, -X and -Z sides whose neighbour reports
 * isTransparent, so a result holds between 2 and 12 triangles. Every vertex packs texture corners
 * into its color and tangent vectors and a fake ambient-occlusion corner into uv0. Those values
 * come from the TextureManager singleton and from the ATextureGroup that each subclass supplies
 * through getTextures.
 */
using UnityEngine;
using Timber_and_Stone.Utility;
using Timber_and_Stone.Texture;
using Timber_and_Stone.API;



namespace Timber_and_Stone.Blocks{
	/// <summary>
	/// Subclasses only have to supply block data and a texture group; a subclass whose getTextures
	/// returns null renders nothing at all.
	/// </summary>
	public abstract class ATransitionSolidBlock : BlockProperties {
		public ATransitionSolidBlock (ushort id) : base(id) {}
		
		/// <summary>
		/// The model transform passed by ref is neither read nor assigned here, and each call
		/// builds a new BlockRenderCords.
		/// </summary>
		public override BlockRenderCords renderBlock (Timber_and_Stone.API.IBlock block, ref UnityEngine.Transform model) {

			TextureManager textureManager = AManager<TextureManager>.getInstance ();

			// A block with no texture group returns null instead of an empty mesh, so callers must
			// handle a null result.
			if(getTextures() == null){
				return null;
			}
			
			// Offsets are (x, y, z) from this block: front is +X, middle is directly above, right
			// is +Z, left is -Z, bottom is directly below and middlemiddle is -X. top, topmiddle
			// and topleft sit one level up, and middleleft is at (-1, 0, +1).
			BlockProperties 
			front = block.relative(1, 0, 0).properties, top = block.relative(0, 1, 1).properties,
			middle = block.relative(0, 1, 0).properties, right = block.relative(0, 0, 1).properties,
			left = block.relative(0, 0, -1).properties, bottom = block.relative(0, -1, 0).properties,
			topleft = block.relative(-1, 1, 1).properties, topmiddle = block.relative(-1, 1, 0).properties,
			topright = block.relative(-1, 1, -1).properties, middleleft = block.relative(-1, 0, 1).properties,
			middlemiddle = block.relative(-1, 0, 0).properties, bottomleft = block.relative(-1, -1, 1).properties;
			
			BlockRenderCords returnValue = new BlockRenderCords();
			
			// Scratch holder for the side faces, overwritten by each face branch before it is
			// read.
			STVector textureTmp;
			
			// The top quad is added in both branches; only its texturing depends on whether the
			// block directly above can be seen through.
			if(middle.isTransparent()) {
				BlockRenderCords.Vertex[] vertexs = new BlockRenderCords.Vertex[4];

				STVector[] textureNormalMRTD;
				// Each of the three upper neighbours is resolved the same way. A transparent slope
				// passes its own texture group, a transparent non-slope passes the group of the
				// block under it on this block's level, and an opaque neighbour passes null.
				// Example: if topmiddle is air, the group of middlemiddle at -X is passed in its
				// place.
				textureManager.GetTexture (block, getTextures(), top.isTransparent() ? (top is ASlopeBlock) ? top.getTextures() : right.getTextures() : null,
				                           topmiddle.isTransparent() ? (topmiddle is ASlopeBlock) ? topmiddle.getTextures() : middlemiddle.getTextures() : null,
				                           topleft.isTransparent() ? (topleft is ASlopeBlock) ? topleft.getTextures() : middleleft.getTextures() : null, out textureNormalMRTD);

				// The fakeAO corners are assigned rotated against the texture corners: the vertex
				// at (0,1,0), which takes the BL texture corners, takes fakeAO.BR.
				STVector fakeAO = textureManager.GetFakeAO(block, BlockFaces.PositiveY);
				
				// Each of the four STVectors returned by GetTexture gives one UV pair per vertex:
				// entries 0 and 1 fill color, and entries 2 and 3 fill tangent.
				vertexs[0] = new BlockRenderCords.Vertex (){ position = new Vector3 (0, 1, 0), normal = new Vector3 (0, 1, 0),
					color = new Vector4 (textureNormalMRTD [0].BL.x, textureNormalMRTD [0].BL.y, textureNormalMRTD [1].BL.x, textureNormalMRTD [1].BL.y),
					tangent = new Vector4 (textureNormalMRTD [2].BL.x, textureNormalMRTD [2].BL.y, textureNormalMRTD [3].BL.x, textureNormalMRTD [3].BL.y),
					uv0 = fakeAO.BR};
				
				vertexs[1] = new BlockRenderCords.Vertex (){ position = new Vector3 (0, 1, 1), normal = new Vector3 (0, 1, 0),
					color = new Vector4 (textureNormalMRTD [0].TL.x, textureNormalMRTD [0].TL.y, textureNormalMRTD [1].TL.x, textureNormalMRTD [1].TL.y),
					tangent = new Vector4 (textureNormalMRTD [2].TL.x, textureNormalMRTD [2].TL.y, textureNormalMRTD [3].TL.x, textureNormalMRTD [3].TL.y),
					uv0 = fakeAO.TR};
				
				vertexs[2] = new BlockRenderCords.Vertex (){ position = new Vector3 (1, 1, 1), normal = new Vector3 (0, 1, 0),
					color = new Vector4 (textureNormalMRTD [0].TR.x, textureNormalMRTD [0].TR.y, textureNormalMRTD [1].TR.x, textureNormalMRTD [1].TR.y),
					tangent = new Vector4 (textureNormalMRTD [2].TR.x, textureNormalMRTD [2].TR.y, textureNormalMRTD [3].TR.x, textureNormalMRTD [3].TR.y),
					uv0 = fakeAO.TL};
				
				vertexs[3] = new BlockRenderCords.Vertex (){ position = new Vector3 (1, 1, 0), normal = new Vector3 (0, 1, 0),
					color = new Vector4 (textureNormalMRTD [0].BR.x, textureNormalMRTD [0].BR.y, textureNormalMRTD [1].BR.x, textureNormalMRTD [1].BR.y),
					tangent = new Vector4 (textureNormalMRTD [2].BR.x, textureNormalMRTD [2].BR.y, textureNormalMRTD [3].BR.x, textureNormalMRTD [3].BR.y),
					uv0 = fakeAO.BL};
				
				// The two triangles share vertices 1 and 3 and split the unit square along one
				// diagonal. Every face except the bottom uses this (0,1,3),(1,2,3) order.
				returnValue.triangles.Add (new BlockRenderCords.Triangle (){ v0 = vertexs[0], v1 = vertexs[1], v2 = vertexs[3] });
				returnValue.triangles.Add (new BlockRenderCords.Triangle (){ v0 = vertexs[1], v1 = vertexs[2], v2 = vertexs[3] });
			} else {
				BlockRenderCords.Vertex[] vertexs = new BlockRenderCords.Vertex[4];

				// With an opaque block above, the top still gets a quad, but it uses the "unknown"
				// texture, a zeroed tangent and a default uv0.
				STVector unknownTexture = textureManager.GetTexture ("unknown");

				vertexs[0] = new BlockRenderCords.Vertex (){ position = new Vector3 (0, 1, 0), normal = new Vector3 (0, 1, 0), color = new Vector4 (unknownTexture.BR.x, unknownTexture.BR.y, 0, 0 ), tangent = new Vector4 (0, 0, 0, 0)};
				vertexs[1] = new BlockRenderCords.Vertex (){ position = new Vector3 (0, 1, 1), normal = new Vector3 (0, 1, 0), color = new Vector4 (unknownTexture.TR.x, unknownTexture.TR.y, 0, 0 ), tangent = new Vector4 (0, 0, 0, 0)};
				vertexs[2] = new BlockRenderCords.Vertex (){ position = new Vector3 (1, 1, 1), normal = new Vector3 (0, 1, 0), color = new Vector4 (unknownTexture.TL.x, unknownTexture.TL.y, 0, 0 ), tangent = new Vector4 (0, 0, 0, 0)};
				vertexs[3] = new BlockRenderCords.Vertex (){ position = new Vector3 (1, 1, 0), normal = new Vector3 (0, 1, 0), color = new Vector4 (unknownTexture.BL.x, unknownTexture.BL.y, 0, 0 ), tangent = new Vector4 (0, 0, 0, 0)};
				
				returnValue.triangles.Add (new BlockRenderCords.Triangle (){ v0 = vertexs[0], v1 = vertexs[1], v2 = vertexs[3] });
				returnValue.triangles.Add (new BlockRenderCords.Triangle (){ v0 = vertexs[1], v1 = vertexs[2], v2 = vertexs[3] });
			}
			
			// A side quad is added only toward a transparent neighbour, so the faces between two
			// solid blocks add no triangles.
			if(front.isTransparent()) {
				BlockRenderCords.Vertex[] vertexs = new BlockRenderCords.Vertex[4];

				// The face texture comes from this block's own group, keyed by the face direction.
				textureTmp = getTextures().GetTexture (block, BlockFaces.PositiveX);
				
				STVector fakeAO = textureManager.GetFakeAO (block, BlockFaces.PositiveX);

				// Stays default-constructed unless the texture group of the block above implements
				// IVerticalTransition. Its corners fill color z and w beside the face texture in x
				// and y.
				STVector verticalTransition = new STVector ();
				IVerticalTransition verticalTransitionGetter;
				// Reads the group of the block above (middle), not this block's own group, so the
				// transition data follows whatever sits on top.
				if (middle.getTextures ().TryCast<IVerticalTransition> (out verticalTransitionGetter))
					verticalTransition = verticalTransitionGetter.GetVerticalTransition (block, BlockFaces.PositiveX);
				
				vertexs[0] = new BlockRenderCords.Vertex (){ position = new Vector3 (1, 0, 1), normal = new Vector3 (1, 0, 0),
					color = new Vector4 (textureTmp.BR.x, textureTmp.BR.y, verticalTransition.BR.x, verticalTransition.BR.y),
					tangent = new Vector4 (0, 0, 0, 0),
					uv0 = fakeAO.TR};
				
				vertexs[1] = new BlockRenderCords.Vertex (){ position = new Vector3 (1, 0, 0), normal = new Vector3 (1, 0, 0),
					color = new Vector4 (textureTmp.BL.x, textureTmp.BL.y, verticalTransition.BL.x, verticalTransition.BL.y),
					tangent = new Vector4 (0, 0, 0, 0),
					uv0 = fakeAO.BR};
				
				vertexs[2] = new BlockRenderCords.Vertex (){ position = new Vector3 (1, 1, 0), normal = new Vector3 (1, 0, 0),
					color = new Vector4 (textureTmp.TL.x, textureTmp.TL.y, verticalTransition.TL.x, verticalTransition.TL.y),
					tangent = new Vector4 (0, 0, 0, 0),
					uv0 = fakeAO.BL};
				
				vertexs[3] = new BlockRenderCords.Vertex (){ position = new Vector3 (1, 1, 1), normal = new Vector3 (1, 0, 0),
					color = new Vector4 (textureTmp.TR.x, textureTmp.TR.y, verticalTransition.TR.x, verticalTransition.TR.y),
					tangent = new Vector4 (0, 0, 0, 0),
					uv0 = fakeAO.TL};
				
				returnValue.triangles.Add (new BlockRenderCords.Triangle (){ v0 = vertexs[0], v1 = vertexs[1], v2 = vertexs[3] });
				returnValue.triangles.Add (new BlockRenderCords.Triangle (){ v0 = vertexs[1], v1 = vertexs[2], v2 = vertexs[3] });
			}
			// +Z face, built the same way as the +X face, with its transition data also taken from
			// the block above.
			if(right.isTransparent()) {
				BlockRenderCords.Vertex[] vertexs = new BlockRenderCords.Vertex[4];
				
				
				textureTmp = getTextures().GetTexture (block, BlockFaces.PositiveZ);
				STVector fakeAO = textureManager.GetFakeAO (block, BlockFaces.PositiveZ);
				
				STVector verticalTransition = new STVector ();
				IVerticalTransition verticalTransitionGetter;
				if (middle.getTextures ().TryCast<IVerticalTransition> (out verticalTransitionGetter))
					verticalTransition = verticalTransitionGetter.GetVerticalTransition (block, BlockFaces.PositiveZ);

				vertexs [0] = new BlockRenderCords.Vertex () { position = new Vector3 (0, 0, 1), normal = new Vector3 (0, 0, 1),
					color = new Vector4 (textureTmp.BR.x, textureTmp.BR.y, verticalTransition.BR.x, verticalTransition.BR.y),
					tangent = new Vector4 (0, 0, 0, 0),
					uv0 = fakeAO.BR};
				
				vertexs[1] = new BlockRenderCords.Vertex (){ position = new Vector3 (1, 0, 1), normal = new Vector3 (0, 0, 1),
					color = new Vector4 (textureTmp.BL.x, textureTmp.BL.y, verticalTransition.BL.x, verticalTransition.BL.y),
					tangent = new Vector4 (0, 0, 0, 0),
					uv0 = fakeAO.BL};
				
				vertexs[2] = new BlockRenderCords.Vertex (){ position = new Vector3 (1, 1, 1), normal = new Vector3 (0, 0, 1),
					color = new Vector4 (textureTmp.TL.x, textureTmp.TL.y, verticalTransition.TL.x, verticalTransition.TL.y),
					tangent = new Vector4 (0, 0, 0, 0),
					uv0 = fakeAO.TL};
				
				vertexs[3] = new BlockRenderCords.Vertex (){ position = new Vector3 (0, 1, 1), normal = new Vector3 (0, 0, 1),
					color = new Vector4 (textureTmp.TR.x, textureTmp.TR.y, verticalTransition.TR.x, verticalTransition.TR.y),
					tangent = new Vector4 (0, 0, 0, 0),
					uv0 = fakeAO.TR};
				
				returnValue.triangles.Add (new BlockRenderCords.Triangle (){ v0 = vertexs[0], v1 = vertexs[1], v2 = vertexs[3] });
				returnValue.triangles.Add (new BlockRenderCords.Triangle (){ v0 = vertexs[1], v1 = vertexs[2], v2 = vertexs[3] });
			}
			// The bottom face takes no vertical transition, so color z and w are fixed at 0.
			if(bottom.isTransparent()) {
				BlockRenderCords.Vertex[] vertexs = new BlockRenderCords.Vertex[4];
				
				
				textureTmp = getTextures().GetTexture (block, BlockFaces.NegativeY);
				STVector fakeAO = textureManager.GetFakeAO (block, BlockFaces.NegativeY);
				
				vertexs[0] = new BlockRenderCords.Vertex (){ position = new Vector3 (1, 0, 0), normal = new Vector3 (0, -1, 0),
					color = new Vector4 (textureTmp.BR.x, textureTmp.BR.y, 0, 0),
					tangent = new Vector4 (0, 0, 0, 0),
					uv0 = fakeAO.BL};
				
				vertexs[1] = new BlockRenderCords.Vertex (){ position = new Vector3 (0, 0, 0), normal = new Vector3 (0, -1, 0),
					color = new Vector4 (textureTmp.BL.x, textureTmp.BL.y, 0, 0),
					tangent = new Vector4 (0, 0, 0, 0),
					uv0 = fakeAO.BR};
				
				vertexs[2] = new BlockRenderCords.Vertex (){ position = new Vector3 (0, 0, 1), normal = new Vector3 (0, -1, 0),
					color = new Vector4 (textureTmp.TL.x, textureTmp.TL.y, 0, 0),
					tangent = new Vector4 (0, 0, 0, 0),
					uv0 = fakeAO.TR};
				
				vertexs[3] = new BlockRenderCords.Vertex (){ position = new Vector3 (1, 0, 1), normal = new Vector3 (0, -1, 0),
					color = new Vector4 (textureTmp.TR.x, textureTmp.TR.y, 0, 0),
					tangent = new Vector4 (0, 0, 0, 0),
					uv0 = fakeAO.TL};
				
				// The bottom uses the order (0,2,1),(0,3,2), unlike the pattern shared by the
				// other faces.
				returnValue.triangles.Add (new BlockRenderCords.Triangle (){ v0 = vertexs[0], v1 = vertexs[2], v2 = vertexs[1]});
				returnValue.triangles.Add (new BlockRenderCords.Triangle (){ v0 = vertexs[0], v1 = vertexs[3], v2 = vertexs[2] });
			}
			// -X face, emitted when the neighbour at middlemiddle is transparent.
			if(middlemiddle.isTransparent()) {
				BlockRenderCords.Vertex[] vertexs = new BlockRenderCords.Vertex[4];
				
				textureTmp = getTextures().GetTexture (block, BlockFaces.NegativeX);
				STVector fakeAO = textureManager.GetFakeAO (block, BlockFaces.NegativeX);
				
				STVector verticalTransition = new STVector ();
				IVerticalTransition verticalTransitionGetter;
				if (middle.getTextures ().TryCast<IVerticalTransition> (out verticalTransitionGetter))
					verticalTransition = verticalTransitionGetter.GetVerticalTransition (block, BlockFaces.NegativeX);
				
				vertexs[0] = new BlockRenderCords.Vertex (){ position = new Vector3 (0, 0, 0), normal = new Vector3 (-1, 0, 0),
					color = new Vector4 (textureTmp.BR.x, textureTmp.BR.y, verticalTransition.BR.x, verticalTransition.BR.y),
					tangent = new Vector4 (0, 0, 0, 0),
					uv0 = fakeAO.BR};
				
				vertexs[1] = new BlockRenderCords.Vertex (){ position = new Vector3 (0, 0, 1), normal = new Vector3 (-1, 0, 0),
					color = new Vector4 (textureTmp.BL.x, textureTmp.BL.y, verticalTransition.BL.x, verticalTransition.BL.y),
					tangent = new Vector4 (0, 0, 0, 0),
					uv0 = fakeAO.TR};
				
				vertexs[2] = new BlockRenderCords.Vertex (){ position = new Vector3 (0, 1, 1), normal = new Vector3 (-1, 0, 0),
					color = new Vector4 (textureTmp.TL.x, textureTmp.TL.y, verticalTransition.TL.x, verticalTransition.TL.y),
					tangent = new Vector4 (0, 0, 0, 0),
					uv0 = fakeAO.TL};
				
				vertexs[3] = new BlockRenderCords.Vertex (){ position = new Vector3 (0, 1, 0), normal = new Vector3 (-1, 0, 0),
					color = new Vector4 (textureTmp.TR.x, textureTmp.TR.y, verticalTransition.TR.x, verticalTransition.TR.y),
					tangent = new Vector4 (0, 0, 0, 0),
					uv0 = fakeAO.BL};
				
				returnValue.triangles.Add (new BlockRenderCords.Triangle (){ v0 = vertexs[0], v1 = vertexs[1], v2 = vertexs[3] });
				returnValue.triangles.Add (new BlockRenderCords.Triangle (){ v0 = vertexs[1], v1 = vertexs[2], v2 = vertexs[3] });
			}
			// -Z face, emitted when the neighbour at left is transparent.
			if(left.isTransparent()) {
				BlockRenderCords.Vertex[] vertexs = new BlockRenderCords.Vertex[4];
				
				textureTmp = getTextures().GetTexture (block, BlockFaces.NegativeZ);
				STVector fakeAO = textureManager.GetFakeAO (block, BlockFaces.NegativeZ);
				
				STVector verticalTransition = new STVector ();
				IVerticalTransition verticalTransitionGetter;
				if (middle.getTextures ().TryCast<IVerticalTransition> (out verticalTransitionGetter))
					verticalTransition = verticalTransitionGetter.GetVerticalTransition (block, BlockFaces.NegativeZ);
				
				vertexs[0] = new BlockRenderCords.Vertex (){ position = new Vector3 (1, 0, 0), normal = new Vector3 (0, 0, -1),
					color = new Vector4 (textureTmp.BR.x, textureTmp.BR.y, verticalTransition.BR.x, verticalTransition.BR.y),
					tangent = new Vector4 (0, 0, 0, 0),
					uv0 = fakeAO.BL};
				
				vertexs[1] = new BlockRenderCords.Vertex (){ position = new Vector3 (0, 0, 0), normal = new Vector3 (0, 0, -1),
					color = new Vector4 (textureTmp.BL.x, textureTmp.BL.y, verticalTransition.BL.x, verticalTransition.BL.y),
					tangent = new Vector4 (0, 0, 0, 0),
					uv0 = fakeAO.BR};
				
				vertexs[2] = new BlockRenderCords.Vertex (){ position = new Vector3 (0, 1, 0), normal = new Vector3 (0, 0, -1),
					color = new Vector4 (textureTmp.TL.x, textureTmp.TL.y, verticalTransition.TL.x, verticalTransition.TL.y),
					tangent = new Vector4 (0, 0, 0, 0),
					uv0 = fakeAO.TR};
				
				vertexs[3] = new BlockRenderCords.Vertex (){ position = new Vector3 (1, 1, 0), normal = new Vector3 (0, 0, -1),
					color = new Vector4 (textureTmp.TR.x, textureTmp.TR.y, verticalTransition.TR.x, verticalTransition.TR.y),
					tangent = new Vector4 (0, 0, 0, 0),
					uv0 = fakeAO.TL};
				
				returnValue.triangles.Add (new BlockRenderCords.Triangle (){ v0 = vertexs[0], v1 = vertexs[1], v2 = vertexs[3] });
				returnValue.triangles.Add (new BlockRenderCords.Triangle (){ v0 = vertexs[1], v1 = vertexs[2], v2 = vertexs[3] });
			}
			// Always holds at least the two top triangles; with all five other sides open it holds
			// 12.
			return returnValue;
		}
		
		/// <summary>
		/// Every subclass can be walked on unless it overrides this.
		/// </summary>
		public override bool canUnitWalkOn () {
			return true;
		}
	}
}
