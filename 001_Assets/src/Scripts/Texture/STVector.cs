using UnityEngine;

namespace Timber_and_Stone.Utility
{
    /// <summary>
    /// The texture coordinates of the four corners of a face: top left, top right, bottom left, bottom right.
    /// </summary>
    public struct STVector
    {
        public Vector2 TL;
        public Vector2 TR;
        public Vector2 BL;
        public Vector2 BR;

        public STVector(Rectangle rect)
        {
            this.TL = new Vector2(rect.xMin, rect.yMin);
            this.TR = new Vector2(rect.xMax, rect.yMin);
            this.BL = new Vector2(rect.xMin, rect.yMax);
            this.BR = new Vector2(rect.xMax, rect.yMax);
        }

        private STVector(Vector2 tl, Vector2 tr, Vector2 bl, Vector2 br)
        {
            this.TL = tl;
            this.TR = tr;
            this.BL = bl;
            this.BR = br;
        }

        public STVector RotateR90()
        {
            return new STVector(this.BL, this.TL, this.BR, this.TR);
        }

        public STVector RotateL90()
        {
            return new STVector(this.TR, this.BR, this.TL, this.BL);
        }

        public STVector Rotate180()
        {
            return new STVector(this.BR, this.BL, this.TR, this.TL);
        }

        public STVector MirrorX()
        {
            return new STVector(this.TR, this.TL, this.BR, this.BL);
        }

        /// <summary>
        /// Mirrors along the diagonal through the top left corner: the top edge and the left edge swap.
        /// </summary>
        public STVector MirrorXY()
        {
            return new STVector(this.TL, this.BL, this.TR, this.BR);
        }
    }
}
