/*
 * Base for guest history entries: the park time and position are stamped at construction, and each
 * subclass supplies a description.
 */
using UnityEngine;

public abstract class Experience : SerializedRawObject
{
    public Experience()
    {
    }

    public Experience(Vector3 position)
    {
        this.position = position;
        this.timeStamp = ParkInfo.ParkTime;
    }

    public virtual bool isEqualTo(Experience other)
    {
        // Compares runtime types only; subclasses add their own target check.
        return base.GetType() == other.GetType();
    }

    public abstract string getDescription();

    [Serialized]
    public int timeStamp
    {
        get;
        private set;
    }

    [Serialized]
    public Vector3 position
    {
        get;
        private set;
    }
}
