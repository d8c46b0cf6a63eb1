/*
 * Holds a farm block's growth and timeout values and converts them to and from a six-byte save
 * record, version 1.
 */
using System;
using Timber_and_Stone.API;
using UnityEngine;

namespace Timber_and_Stone.BlockData
{
    [Serializable]
    public class BlockDataFarm : IBlockData, IBlockDataSave
    {
        public ushort timeout;
        public float growth = float.NaN;

        public BlockDataFarm()
        {
        }

        /// <summary>
        /// Any version other than 1 keeps the defaults: growth NaN and timeout 0.
        /// </summary>
        public BlockDataFarm(byte[] bytes, ushort version)
        {
            switch (version)
            {
                case 1:
                    growth = SaveHelper.GetSingle(bytes, 0);
                    timeout = SaveHelper.GetUInt16(bytes, 4);
                    break;
            }
        }

        public void Save(out byte[] bytes, out ushort version)
        {
            version = 1;
            // Layout: growth in bytes 0–3 as a float, timeout in bytes 4–5.
            bytes = new byte[6];
            byte[] tmp = SaveHelper.GetBytes(growth);
            Array.Copy(tmp, bytes, tmp.Length);
            tmp = SaveHelper.GetBytes(timeout);
            Array.Copy(tmp, 0, bytes, 4, tmp.Length);
        }
    }
}
