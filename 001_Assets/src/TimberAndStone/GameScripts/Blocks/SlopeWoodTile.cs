/*
 * Describes a wood tile roof slope, shaped like the thatch one: the roofing category, full
 * flamability, and drops and cost of two units of resource 40, with its own roof texture group
 * made on first use.
 */
using System.Collections.Generic;
using Timber_and_Stone.Texture;

namespace Timber_and_Stone.Blocks
{
    internal class SlopeWoodTile : ARoofSlope
    {
        private ATextureGroup tex;

        public SlopeWoodTile(ushort id) : base(id)
        {
        }

        public override string getName()
        {
            return "Wood Tile Roof";
        }

        public override bool isBuildable()
        {
            return true;
        }

        public override KeyValuePair<int, uint>[] getDrops()
        {
            return new KeyValuePair<int, uint>[1]
                   {
                       new KeyValuePair<int, uint>(40, 2)
                   };
        }

        public override eConstructionType getConstructionType()
        {
            return eConstructionType.ROOFING;
        }

        public override Dictionary<Resource, ushort> getConstructingResource()
        {
            if (constructionResources == null)
            {
                constructionResources                 = new Dictionary<Resource, ushort>();
                constructionResources[AManager<ResourceManager>.getInstance().resources[40]] = 2;
            }

            return constructionResources;
        }

        public override bool canUnitWalkThrough()
        {
            return false;
        }

        /// <summary>
        /// Returns 1, the same value the thatch roof uses; the sand and stone slope classes do not
        /// override this.
        /// </summary>
        public override float getFlamability()
        {
            return 1;
        }

        public override ATextureGroup getTextures()
        {
            if (tex == null)
                tex = new TextureGroupRoof("vanilla/roof-woodtile", "woodtile") { name = "vanilla/roof-woodtile" };
            return tex;
        }
    }
}
