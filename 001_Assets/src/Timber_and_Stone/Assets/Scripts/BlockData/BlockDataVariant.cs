/*
 * Holds a plain uint variant for a block and saves it as version 1 bytes, which the byte[]
 * constructor reads back from offset 0.
 */
using System.Text;
using Timber_and_Stone.API;

namespace Timber_and_Stone.BlockData
{
    public class BlockDataVariant : IBlockData, IBlockDataSave
    {
        public uint variant;

        public BlockDataVariant(uint variance)
        {
            variant = variance;
        }

        public BlockDataVariant(byte[] bytes, ushort version)
        {
            if (version == 1)
            {
                variant = SaveHelper.GetUInt32(bytes, 0);
            }
            else
            {
                // Any version other than 1 loads as variant 0.
                variant = 0;
            }
        }

        #region IBlockDataSave implementation

        public void Save(out byte[] bytes, out ushort version)
        {
            version = 1;
            bytes = SaveHelper.GetBytes(variant);
        }

        #endregion

        public static implicit operator uint(BlockDataVariant v)
        {
            // A null block data converts to 0, the same value an unknown save version gives.
            if (v == null)
            {
                return 0;
            }
            else
            {
                return v.variant;
            }
        }
    }

}
