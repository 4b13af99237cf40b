/*
 * Scales the transform from a single size value, clamped between minSize and maxSize and weighted
 * per axis by axisScale. The size is saved as a double, and OnSizeChanged is raised when the size
 * is set.
 */
using UnityEngine;

public class CustomSize : MonoBehaviour, IObjectCustomization
{
    public delegate void OnSizeChangedHandler();

    public event OnSizeChangedHandler OnSizeChanged;

    public float minSize = 1f;
    public float maxSize = 1f;
    public Vector3 axisScale = Vector3.one;

    [SerializeField]
    private float size = 1f;

    public void setValue(float value)
    {
        // The check runs before clamping, so an out-of-range value that clamps to the current size
        // still rewrites the scale and raises the event.
        if (value == this.size)
        {
            return;
        }
        this.size = Mathf.Clamp(value, minSize, maxSize);
        transform.localScale = getScaleFactor();
        if( OnSizeChanged != null )
            OnSizeChanged();
    }
	
	public Vector3 getScaleFactor()
	{
	    // Example: axisScale (1, 0, 1) with size 1.5 gives (1.5, 1, 1.5); a zero weight keeps that
	    // axis at 1.
	    return Vector3.one + (axisScale * (this.size - 1f));
	}

    public float getValue()
    {
        return size;
    }

    public object serialize()
    {
        return (double)size;
    }

    public void deserialize(SerializationContext context, object data)
    {
        setValue((float) (double) data);
    }
}
