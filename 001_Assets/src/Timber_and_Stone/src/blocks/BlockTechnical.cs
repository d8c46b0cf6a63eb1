/*
 * Defines a transparent helper block whose walkability comes from flag bits and which starts
 * hidden, so renderBlock returns null while hide stays true.
 */
using System;
using UnityEngine;

namespace Timber_and_Stone.Blocks
{
    public class BlockTechnical : BlockProperties
    {
        private readonly Vector2 uvCords = new Vector2(1, 6);
        protected Color color;
        public bool hide;

        private Flags flags;

        /// <summary>
        /// The bits combine: None gives a block units can neither stand on nor enter, while
        /// CanWalkOn | CanWalkThrough (0x3) makes both walk tests return true.
        /// </summary>
        [System.Flags]
        public enum Flags { None = 0x0, CanWalkOn = 0x1, CanWalkThrough = 0x2 };

        /// <summary>
        /// The shorter constructors all chain to the four-argument one, defaulting to white and no
        /// flags.
        /// </summary>
        public BlockTechnical(UInt16 id) : this(id, new UnityEngine.Color(1, 1, 1), Flags.None)
        {
        }

        public BlockTechnical(ushort id, Flags flags) : this(id, new UnityEngine.Color(1, 1, 1), flags)
        {
        }

        public BlockTechnical(ushort id, Color color) : this(id, color, Flags.None)
        {

        }

        public BlockTechnical(UInt16 id, Color color, Flags flags) : base(id)
        {
            this.color = color;
            // Every constructor starts the block hidden; hide is public, so a caller must clear it
            // before renderBlock returns anything other than null.
            this.hide = true;
            this.flags = flags;
        }

        public override bool isTransparent()
        {
            return true;
        }

        public override string getName()
        {
            return "Block Technical";
        }

        public override bool canUnitWalkOn()
        {
            return (flags & Flags.CanWalkOn) != 0;
        }

        public override bool canUnitWalkThrough()
        {
            return (flags & Flags.CanWalkThrough) != 0;
        }

        public override BlockRenderCords renderBlock(Timber_and_Stone.API.IBlock block, ref Transform model)
        {
            if (hide)
            {
                return null;
            }
            // A visible technical block returns a freshly constructed BlockRenderCords with
            // nothing added to it here.
            BlockRenderCords bcs = new BlockRenderCords();
            return bcs;
        }
    }
}
