using System;

/// <summary>
/// Leaves the member out while it holds the given value (a default such as false, 0 or null), so
/// the file stays small; reading then keeps the member's initial value.
/// </summary>
public class DontSerializeIfValue : SerializationConstraintAttribute
{
    public readonly object value;

    public DontSerializeIfValue(object value)
    {
        this.value = value;
    }

    public override bool shouldSerialize(SerializationContext context, object value)
    {
        // A number given in another numeric type, such as 0 for a float member, still matches.
        if (isNumber(this.value) && isNumber(value))
        {
            return Convert.ToDouble(this.value) != Convert.ToDouble(value);
        }

        return !Equals(this.value, value);
    }

    private static bool isNumber(object value)
    {
        return value is IConvertible convertible && !(value is Enum) &&
               convertible.GetTypeCode() >= TypeCode.SByte && convertible.GetTypeCode() <= TypeCode.Decimal;
    }
}
