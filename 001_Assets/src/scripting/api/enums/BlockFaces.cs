/*
 * Flag set of the six cube faces, one bit each, plus compass aliases and masks combined by bitwise
 * OR.
 */
using System;

namespace Timber_and_Stone.Blocks {
    [Flags]
    public enum BlockFaces {
        PositiveY = 1 << 0,
        PositiveX = 1 << 1,
        PositiveZ = 1 << 2,
        NegativeX = 1 << 3,
        NegativeZ = 1 << 4,
        NegativeY = 1 << 5,
        /// <summary>
        /// The aliases reuse the face bits, so North equals PositiveZ and Bottom equals NegativeY.
        /// </summary>
        Top = BlockFaces.PositiveY, North = BlockFaces.PositiveZ, East = BlockFaces.PositiveX, South = BlockFaces.NegativeZ, West = BlockFaces.NegativeX, Bottom = BlockFaces.NegativeY,
        /// <summary>
        /// AnyXDir is 2 | 8, giving 10.
        /// </summary>
        AnyXDir = BlockFaces.PositiveX | BlockFaces.NegativeX, AnyZDir = BlockFaces.PositiveZ | BlockFaces.NegativeZ,
        NorthVerticalInnerUp = BlockFaces.Top | BlockFaces.North, EastVerticalInnerUp = BlockFaces.Top | BlockFaces.East, SouthVerticalInnerUp = BlockFaces.Top | BlockFaces.South, WestVerticalInnerUp = BlockFaces.Top | BlockFaces.West
    }
}
