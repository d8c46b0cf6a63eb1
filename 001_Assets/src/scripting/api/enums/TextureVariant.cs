/*
 * Byte-sized texture variant flags, as powers of two so they can be combined.
 */
using System;

namespace Timber_and_Stone.BlockData {
    [Flags]
    public enum TextureVariant : byte {
        None = 0,
        Trimless = 1,
        Pillar = 2,
        Variant2 = 4
    }
}
