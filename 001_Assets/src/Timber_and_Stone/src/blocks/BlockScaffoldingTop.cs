/*
 * Provides the uppermost scaffolding piece, which units stand on but cannot pass through, and
 * keeps scaffolding columns consistent as blocks change. Each instance registers itself with the
 * event manager when built, so both handlers receive EventBlockSet events. The low-priority
 * handler rewrites a top being placed beneath a base piece into a base. The monitor handler then
 * fixes the cell below, turning a base into a top when the scaffold above it goes away and a top
 * into a base when a scaffold is placed onto it.
 */
using System;
using Timber_and_Stone.API.Event;
using Timber_and_Stone.Event;
using Timber_and_Stone.Utility;
using UnityEngine;
using EventHandler = Timber_and_Stone.API.Event.EventHandler;

namespace Timber_and_Stone.Blocks
{
    public class BlockScaffoldingTop : BlockScaffolding, IEventListener
    {
        public BlockScaffoldingTop(ushort id) : base(id)
        {
            EventManager.getInstance().Register(this);
        }

        public override string getName()
        {
            return "Scaffolding";
        }

		public override bool canUnitWalkThrough ()
		{
			return false;
		}

		public override bool canUnitWalkOn ()
		{
			return true;
		}

        public override float getFlamability()
        {
            return 0.9F;
        }

        public override bool isBuildable()
        {
            return true;
        }

        public override eConstructionType getConstructionType()
        {
            return eConstructionType.UTILITY;
        }

        [EventHandler(Priority.Low)]
        public void onBlockSetLow(EventBlockSet evt)
        {
            if (evt.newBlock is BlockScaffoldingTop)
            {
                Coordinate coord = evt.coordinate + Vector3i.up;
                BlockProperties above = AManager<ChunkManager>.getInstance().GetBlock(coord).properties;
                // The check compares by reference with the shared BlockScaffolding instance, so a
                // top piece above does not trigger the swap.
                if (above != null && above == BlockProperties.BlockScaffolding)
                {
                    evt.newBlock = BlockProperties.BlockScaffolding;
                }
            }
        }

        [EventHandler(Priority.Monitor)]
        public void onBlockSetMonitor(EventBlockSet evt)
        {
            // Example: a base at y = 10 sits under a top at y = 11; when y = 11 becomes a
            // non-scaffold block, the piece at y = 10 is turned into a top.
            if (evt.oldBlock is BlockScaffolding && evt.newBlock != BlockProperties.BlockScaffolding && evt.newBlock != BlockProperties.BlockScaffoldingTop)
            {
                Coordinate coord = evt.coordinate + Vector3i.down;
                BlockProperties under = AManager<ChunkManager>.getInstance().GetBlock(coord).properties;
                if (under != null && under == BlockProperties.BlockScaffolding)
                {
                    AManager<ChunkManager>.getInstance().GetBlock(coord).properties = BlockProperties.BlockScaffoldingTop;
                }
            }
            // Example: placing any scaffold at y = 12 over a top at y = 11 turns y = 11 into a
            // base, so the top moves up with the column.
            if (evt.newBlock is BlockScaffolding)
            {
                Coordinate coord = evt.coordinate + Vector3i.down;
                BlockProperties under = AManager<ChunkManager>.getInstance().GetBlock(coord).properties;
                if (under != null && under == BlockProperties.BlockScaffoldingTop)
                {
                    AManager<ChunkManager>.getInstance().GetBlock(coord).properties = BlockProperties.BlockScaffolding;
                }
            }
        }
    }
}
