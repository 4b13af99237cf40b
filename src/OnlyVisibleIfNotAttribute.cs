/*
 * Shows a field unless the source value equals the stored value under object.Equals.
 */
using UnityEngine;

public class OnlyVisibleIfNotAttribute : ConditionalHideAttribute
{
    public OnlyVisibleIfNotAttribute(string conditionalSourceField, object value) : base(conditionalSourceField, value)
    {
    }

    public override bool isVisible(object value)
    {
        return !Equals(this.value, value);
    }
}
