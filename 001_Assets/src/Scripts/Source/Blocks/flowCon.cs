using System;

namespace Timber_and_Stone.Blocks
{
    /**
     * Sides of a flowing water block that touch water: +X, +Z, -X, -Z
     */
    [Flags]
    public enum flowCon
    {
        none = 0,
        fP = 1,
        fX = 2,
        fN = 4,
        fK = 8
    }
}
