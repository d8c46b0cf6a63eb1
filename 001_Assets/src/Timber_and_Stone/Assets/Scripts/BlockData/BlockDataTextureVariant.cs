/*
 * Holds a block's texture-variant flags, narrowed to one byte, built from raw numbers or saved
 * bytes, tested and changed bit by bit, and saved again. Save writes version 1 with the flags
 * widened to a uint, and the byte[] constructor reads that layout back, so the two must change
 * together.
 */
using System.Text;
using Timber_and_Stone.API;

namespace Timber_and_Stone.BlockData
{
    public class BlockDataTextureVariant : IBlockData, IBlockDataSave
    {
        public TextureVariant variant;

        public BlockDataTextureVariant(byte flags) : this((TextureVariant) flags)
        {
        }

        /// <summary>
        /// Only the low byte is kept, so 0x1FF becomes 0xFF.
        /// </summary>
        public BlockDataTextureVariant(uint flags) : this((TextureVariant) (byte) flags)
        {
        }

        public BlockDataTextureVariant(TextureVariant flags)
        {
            this.variant = flags;
        }

        public BlockDataTextureVariant(byte[] bytes, ushort version)
        {
            if (version == 1)
            {
                // Version 1 holds a uint at offset 0, and only its low byte is kept.
                variant = (TextureVariant) (byte) SaveHelper.GetUInt32(bytes, 0);
            }
            else
            {
                // Any other version loads as no flags instead of failing.
                variant = TextureVariant.None;
            }
        }

        public bool checkVariant(TextureVariant flags)
        {
            // True when any requested bit is set, not all of them: variant 0b101 checked against
            // 0b110 gives 0b100, so true.
            return (((byte) variant) & ((byte) flags)) > 0;
        }

        public void setVariant(TextureVariant flags, bool value)
        {
            if (value)
            {
                variant |= flags;
            }
            else
            {
                variant &= ~flags;
            }
        }

        #region IBlockDataSave implementation

        public void Save(out byte[] bytes, out ushort version)
        {
            version = 1;
            bytes = SaveHelper.GetBytes((uint) variant);
        }

        #endregion

        public static implicit operator uint(BlockDataTextureVariant v)
        {
            if (v == null)
            {
                return 0;
            }
            else
            {
                return (byte) v.variant;
            }
        }
    }

}
