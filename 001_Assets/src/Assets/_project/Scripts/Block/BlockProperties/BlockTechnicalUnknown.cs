/*
 * Defines a visible placeholder block type, shown in white, whose name carries its numeric ID so
 * that different unknown blocks can be told apart.
 */
using UnityEngine;
using Timber_and_Stone.API;

namespace Timber_and_Stone.Blocks
{
    /**
     * Creates the technical block unknown to visualize unknown blocks.
     */
    public sealed class BlockTechnicalUnknown : BlockTechnical
    {

        public BlockTechnicalUnknown(ushort id) : base(id)
        {
            color = new Color(1,1,1);
            hide = false;
        }

        public override string getName()
        {
            return "Block Technical Unknown " + getID();
        }
    }
}
