/// <summary>
/// Base for statistics: subclasses supply a key, a localized label and a value type;
/// isMovingAverage is false unless overridden.
/// </summary>
public abstract class Stat
{
    public abstract string getName();

    public abstract string getDisplayName();

    public abstract Stat.StatType getStatType();

    public virtual bool isMovingAverage()
    {
        return false;
    }

    public enum StatType
    {
        INT = 0,
        FLOAT = 1,
        MONEY = 2
    }
}
