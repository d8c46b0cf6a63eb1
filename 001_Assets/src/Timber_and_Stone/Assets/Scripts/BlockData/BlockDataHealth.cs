/*
 * Holds a block's hit points and saves them as a version-1 record made only of the float's bytes.
 */
using System;
using Timber_and_Stone.API;
using Timber_and_Stone.Tasks;
using UnityEngine;

namespace Timber_and_Stone.BlockData
{
    [Serializable]
    public class BlockDataHealth : IBlockData, IBlockDataSave
    {
        public float HitPoints;

        public BlockDataHealth(float hp)
        {
            HitPoints = hp;
        }

        public BlockDataHealth(byte[] bytes, ushort version)
        {
            switch (version)
            {
                case 1:
                    HitPoints = SaveHelper.GetSingle(bytes, 0);
                    break;

                // Unknown versions reset to 1 hit point rather than failing.
                default:
                    HitPoints = 1;
                    break;
            }
        }

        public void Save(out byte[] bytes, out ushort version)
        {
            version = 1;
            bytes = SaveHelper.GetBytes(HitPoints);
        }
    }
}
