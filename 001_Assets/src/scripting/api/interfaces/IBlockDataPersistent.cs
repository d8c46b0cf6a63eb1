/*
 * An empty marker interface, so every implementer is also an IBlockData.
 */
namespace Timber_and_Stone.API {
    public interface IBlockDataPersistent : IBlockData {
    }
}
