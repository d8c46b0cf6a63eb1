/*
 * An empty marker interface that declares no members for an implementer to supply.
 */
namespace Timber_and_Stone.API {
    public interface IBlockData {
    }
}
