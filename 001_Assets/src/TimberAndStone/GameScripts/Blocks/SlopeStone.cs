/*
 * Describes sloped stone terrain in the same way as sloped sand. It differs only in its name, the
 * resource number 2 used for drops and cost, and the textures it takes from the flat stone block.
 */
using System.Collections.Generic;
using Timber_and_Stone.Texture;

namespace Timber_and_Stone.Blocks
{
    internal class SlopeStone : ASlopeBlock
    {
        private ATextureGroup tex;

        public SlopeStone(ushort id) : base(id)
        {
        }

        public override string getName()
        {
            return "Stone";
        }

        public override bool isBuildable()
        {
            return true;
        }

        public override eConstructionType getConstructionType()
        {
            return eConstructionType.TERRAIN;
        }

        /// <summary>
        /// Each call returns a fresh array, so a caller may change it without affecting what other
        /// calls get.
        /// </summary>
        public override KeyValuePair<int, uint>[] getDrops()
        {
            return new KeyValuePair<int, uint>[1]
                   {
                       new KeyValuePair<int, uint>(2, 2)
                   };
        }

        public override Dictionary<Resource, ushort> getConstructingResource()
        {
            // The cost of two units of resource 2 is built once, on the first request, which is
            // the first point where the resource manager is needed.
            if (constructionResources == null)
            {
                constructionResources                = new Dictionary<Resource, ushort>();
                constructionResources[AManager<ResourceManager>.getInstance().resources[2]] = 2;
            }

            return constructionResources;
        }

        public override bool canUnitWalkThrough()
        {
            return false;
        }

        public override ATextureGroup getTextures()
        {
            if (tex == null)
                tex = BlockProperties.BlockStone.getTextures();
            return tex;
        }
    }
}
