/*
 * Inspector-visible data for a debug Bezier path: color, title, offset, control points, size and
 * height-change values.
 */
using UnityEngine;

public class DebugBezierPath : MonoBehaviour 
{
    public Color color = Color.white;
    public string title;
    public Vector3 offset;
    public float maxDeltaHeightPerUnit = 1f;

    public float size = 1;
    
    public Vector3[] p;
    public float previousDeltaHeight;
    public float deltaHeight;
}
