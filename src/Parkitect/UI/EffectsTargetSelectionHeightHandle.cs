/*
 * Connects the generic height handle to an effects target area: base position, height, limits and
 * setter all go through the area, with one unit per step. Every override reads the area, so
 * setSelectionArea has to run before the handle's first LateUpdate.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class EffectsTargetSelectionHeightHandle : AbstractHeightHandle
    {
        private EffectsTargetSelectionArea targetSelectionArea;
        
        public void setSelectionArea(EffectsTargetSelectionArea targetSelectionArea)
        {
            this.targetSelectionArea = targetSelectionArea;

            // Places the handle right away instead of waiting for the next LateUpdate.
            updatePosition();
        }

        protected override Vector3 getBasePosition()
        {
            return targetSelectionArea.getHeightHandleBasePosition();
        }

        protected override float getStepSize()
        {
            return 1;
        }

        protected override float getHeight()
        {
            return targetSelectionArea.getHeight();
        }

        protected override float getMinHeight()
        {
            return targetSelectionArea.minHeight;
        }

        protected override float getMaxHeight()
        {
            return targetSelectionArea.maxHeight;
        }

        protected override void setHeight(float height)
        {
            targetSelectionArea.setHeight(height);
        }
    }
}
