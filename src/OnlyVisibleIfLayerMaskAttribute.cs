/*
 * Shows a field when the source LayerMask shares any bit with the stored mask; mask 6 against
 * stored 4 is visible.
 */
using UnityEngine;

public class OnlyVisibleIfLayerMaskAttribute : ConditionalHideAttribute
{
    public OnlyVisibleIfLayerMaskAttribute(string conditionalSourceField, int layerMaskValue) : base(
        conditionalSourceField, layerMaskValue)
    {
    }

    public override bool isVisible(object value)
    {
        return ((LayerMask) value & ((int) this.value)) != 0;
    }
}
