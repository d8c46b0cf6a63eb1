/*
 * Renders flowing water by picking one of three water models based on its four horizontal
 * neighbours. renderBlock looks at the blocks at +x, +z, -x and -z and sets one flowCon flag for
 * each neighbour that is still or flowing water. It then maps the combined flags to a side,
 * diagonal or upward fill model and turns that model about the vertical axis. The block is
 * transparent and units can walk through it, and a model is built only when the caller passes a
 * null reference.
 */
using System;
using Timber_and_Stone.API;
using Timber_and_Stone.Texture;
using Timber_and_Stone.Utility;
using UnityEngine;

namespace Timber_and_Stone.Blocks
{
    /**
     * Creates flowing water
     */
    public class BlockWaterFlowing : BlockProperties
    {
        public BlockWaterFlowing(UInt16 id) : base(id)
        {
        }

        public override bool isTransparent()
        {
            return true;
        }

        public override bool canUnitWalkThrough()
        {
            return true;
        }

        /// <summary>
        /// The result is handed back through the ref model, and the return value is null on every
        /// path. If a non-null model is passed in, it is left as it is, no neighbours are checked
        /// and nothing is instantiated.
        /// </summary>
        public override BlockRenderCords renderBlock(IBlock block, ref Transform model)
        {
            if (model == null)
            {
                Vector3 v;

                flowCon dim = flowCon.none;

                #region flow transparent calculation
                // A neighbour counts only when its properties are BlockWater or BlockWaterFlowing,
                // and any other type adds no flag.
                BlockProperties rightN = block.relative(1, 0, 0).properties;
                if (rightN is BlockWater || rightN is BlockWaterFlowing)
                {
                    dim |= flowCon.fP;
                }
                BlockProperties upN = block.relative(0, 0, 1).properties;
                if (upN is BlockWater || upN is BlockWaterFlowing)
                {
                    dim |= flowCon.fX;
                }
                BlockProperties leftN = block.relative(-1, 0, 0).properties;
                if (leftN is BlockWater || leftN is BlockWaterFlowing)
                {
                    dim |= flowCon.fN;
                }
                BlockProperties downN = block.relative(0, 0, -1).properties;
                if (downN is BlockWater || downN is BlockWaterFlowing)
                {
                    dim |= flowCon.fK;
                }
                #endregion
                
                // The side model is chosen for one neighbour, or for three neighbours where the
                // one opposite is missing. The rotation follows whichever flag is present without
                // its opposite. For example, water at +x alone gives fP, which matches the first
                // case and turns the side model to 270 degrees.
                switch(dim){
                    case flowCon.fP:
                    case flowCon.fP | flowCon.fX | flowCon.fK:
                        // Every model is instantiated at the origin with no rotation, and only its
                        // y Euler angle is set afterwards.
                        model = UnityEngine.Object.Instantiate(AManager<WaterManager>.getInstance().waterFillSideObj, Vector3.zero, Quaternion.identity) as Transform;
                        v = model.eulerAngles;
                        v.y = 270;
                        model.eulerAngles = v;
                        
                        break;
                    case flowCon.fX:
                    case flowCon.fX | flowCon.fN | flowCon.fP:
                        model = UnityEngine.Object.Instantiate(AManager<WaterManager>.getInstance().waterFillSideObj, Vector3.zero, Quaternion.identity) as Transform;
                        v = model.eulerAngles;
                        v.y = 180;
                        model.eulerAngles = v;
                        break;
                    case flowCon.fN:
                    case flowCon.fN | flowCon.fK | flowCon.fX:
                        model = UnityEngine.Object.Instantiate(AManager<WaterManager>.getInstance().waterFillSideObj, Vector3.zero, Quaternion.identity) as Transform;
                        v = model.eulerAngles;
                        v.y = 90;
                        model.eulerAngles = v;
                        break;
                    case flowCon.fK:
                    case flowCon.fK | flowCon.fN | flowCon.fP:
                        model = UnityEngine.Object.Instantiate(AManager<WaterManager>.getInstance().waterFillSideObj, Vector3.zero, Quaternion.identity) as Transform;
                        v = model.eulerAngles;
                        v.y = 0;
                        model.eulerAngles = v;
                        break;
                    // Two neighbours at a right angle select the diagonal model. Water at +x and
                    // -z gives fP | fK, which turns the model by 270 degrees.
                    case flowCon.fP | flowCon.fK:
                        model = UnityEngine.Object.Instantiate(AManager<WaterManager>.getInstance().waterFillDiagObj, Vector3.zero, Quaternion.identity) as Transform;
                        v = model.eulerAngles;
                        v.y = 270;
                        model.eulerAngles = v;
                        break;
                    case flowCon.fP | flowCon.fX:
                        model = UnityEngine.Object.Instantiate(AManager<WaterManager>.getInstance().waterFillDiagObj, Vector3.zero, Quaternion.identity) as Transform;
                        v = model.eulerAngles;
                        v.y = 180;
                        model.eulerAngles = v;
                        break;
                    case flowCon.fN | flowCon.fX:
                        model = UnityEngine.Object.Instantiate(AManager<WaterManager>.getInstance().waterFillDiagObj, Vector3.zero, Quaternion.identity) as Transform;
                        v = model.eulerAngles;
                        v.y = 90;
                        model.eulerAngles = v;
                        break;
                    case flowCon.fN | flowCon.fK:
                        model = UnityEngine.Object.Instantiate(AManager<WaterManager>.getInstance().waterFillDiagObj, Vector3.zero, Quaternion.identity) as Transform;
                        v = model.eulerAngles;
                        v.y = 0;
                        model.eulerAngles = v;
                        break;
                    // This case is reached with no water neighbours, with all four, or with an
                    // opposite pair such as fP | fN. All of these use the upward fill model
                    // without any rotation.
                    default:
                        model = UnityEngine.Object.Instantiate(AManager<WaterManager>.getInstance().waterFillUpObj, Vector3.zero, Quaternion.identity) as Transform;
                        break;
                }
            }
            return null;
        }

        public override string getName()
        {
            return "Flowing Water";
        }
    }
}
