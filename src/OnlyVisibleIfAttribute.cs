/*
 * Shows a field only when the source field's value equals the stored value, compared with
 * object.Equals.
 */
using UnityEngine;

public class OnlyVisibleIfAttribute : ConditionalHideAttribute
{
    public OnlyVisibleIfAttribute(string conditionalSourceField, object value) : base(conditionalSourceField, value)
    {
    }

    public override bool isVisible(object value)
    {
        return Equals(this.value, value);
    }
}
