/*
 * Copies one RandomState's two words out and back in, and stores them as decimal strings under
 * seed1 and seed2.
 */
using System.Collections.Generic;

public class RandomStateSeed : ISerialized
{
    public void getFrom(RandomState state)
    {
        this.seed1 = state._seed1;
        this.seed2 = state._seed2;
    }

    public void setTo(RandomState state)
    {
        // Uses the two-word setSeed, so the state continues exactly where getFrom copied it.
        state.setSeed(this.seed1, this.seed2);
    }

    public void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        values.Add("seed1", this.seed1.ToString());
        values.Add("seed2", this.seed2.ToString());
    }

    public void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        object value;
        // A missing key leaves the field unchanged; a non-string value makes the cast throw, and
        // an unparsable string sets 0, since TryParse assigns its out argument on failure.
        if (values.TryGetValue("seed1", out value))
        {
            ulong.TryParse((string)value, out this.seed1);
        }
        object value2;
        if (values.TryGetValue("seed2", out value2))
        {
            ulong.TryParse((string)value2, out this.seed2);
        }
    }

    public bool canBeReferenced()
    {
        return false;
    }

    public string getReferenceName()
    {
        return "RandomStateSeed";
    }

    public string getId()
    {
        return string.Empty;
    }

    public void setIsDeserialized(bool value)
    {
    }

    public ulong seed1;

    public ulong seed2;
}
