/*
 * Mine track blocks choose their model shape from which of their four horizontal neighbours are
 * also mine tracks. The stone and grass variants differ only in the UV set in their constructors.
 * Each counts as track for the other because the neighbour test checks the shared base class.
 */
using System.Collections.Generic;
using Timber_and_Stone.API;
using Timber_and_Stone.Texture;
using UnityEngine;

namespace Timber_and_Stone.Blocks
{
    public abstract class ABlockMineTrack : ASimpleSolidBlock
    {
        public ABlockMineTrack(ushort id)
            : base(id)
        {
        }

        /// <summary>
        /// Reads the four neighbours, creates the model from the asset prefab when the caller
        /// passes none, sets the four connection flags, and only then calls SetProperRotation so it
        /// sees the new flags. The model is passed by ref, so a newly created instance goes back to
        /// the caller.
        /// </summary>
        public override BlockRenderCords renderBlock(IBlock block, ref Transform model)
        {
            BlockProperties prop = block.relative(1, 0, 0).properties;
            BlockProperties prop2 = block.relative(0, 0, 1).properties;
            BlockProperties prop3 = block.relative(-1, 0, 0).properties;
            BlockProperties prop4 = block.relative(0, 0, -1).properties;

            if (model == null)
            {
                model = (Transform)GameObject.Instantiate(AManager<AssetManager>.getInstance().minetracks, Vector3.zero, Quaternion.identity);
            }

            Minetrack track = model.GetComponent<Minetrack>();
            // The mapping is +z north, +x east, -z south and -x west.
            track.trackNorth = (prop2 is ABlockMineTrack);
            track.trackEast = (prop is ABlockMineTrack);
            track.trackSouth = (prop4 is ABlockMineTrack);
            track.trackWest = (prop3 is ABlockMineTrack);
            track.SetProperRotation();

            return base.renderBlock(block, ref model);
        }
        public override string getName()
        {
            return "Mine Track";
        }
        public override KeyValuePair<int, uint>[] getDrops()
        {
            return new KeyValuePair<int, uint>[] { new KeyValuePair<int, uint>(127, 1) };
        }
        public override Dictionary<Resource, ushort> getConstructingResource()
        {
            if (constructionResources == null)
            {
                constructionResources = new Dictionary<Resource, ushort>();
                constructionResources.Add(AManager<ResourceManager>.getInstance().resources[40], 1);
                constructionResources.Add(AManager<ResourceManager>.getInstance().resources[52], 1);
            }
            return constructionResources;
        }
    }

    public class BlockMineTrackStone : ABlockMineTrack
    {
        public BlockMineTrackStone(ushort id)
            : base(id)
        {
            this.setUVAll(new Vector2(0, 2));
        }
    }

    public class BlockMineTrackGrass : ABlockMineTrack
    {
        public BlockMineTrackGrass(ushort id)
            : base(id)
        {
            this.setUVAll(new Vector2(0, 0));
        }
    }
}
