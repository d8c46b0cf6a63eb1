/*
 * Construction categories, with NOBUILD first and so holding the default value zero.
 */
namespace Timber_and_Stone.Blocks {
    public enum eConstructionType {
        NOBUILD,
        TERRAIN,
        WALLS,
        FLOORING,
        ROOFING,
        UTILITY
    }
}
