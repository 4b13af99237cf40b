using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Small helpers on engine types, callable as extension methods or directly.
/// </summary>
public static class ExtensionMethods
{
    /// <summary>
    /// Whether the object is there and not killed (SerializedMonoBehaviour.exists as an extension).
    /// </summary>
    public static bool exists(this SerializedMonoBehaviour smb)
    {
        return SerializedMonoBehaviour.exists(smb);
    }

    /// <summary>
    /// Angle in degrees between two rotations.
    /// </summary>
    public static float Angle(this quaternion a, quaternion b)
    {
        return Quaternion.Angle(a, b);
    }

    /// <summary>
    /// Turns from towards to by at most maxDegreesDelta degrees.
    /// </summary>
    public static quaternion RotateTowards(this quaternion from, quaternion to, float maxDegreesDelta)
    {
        return Quaternion.RotateTowards(from, to, maxDegreesDelta);
    }

    /// <summary>
    /// The first transform named name below parent, depth first (parent itself not included), or
    /// null.
    /// </summary>
    public static Transform FindRecursive(this Transform parent, string name)
    {
        foreach (Transform child in parent)
        {
            if (child.name == name)
                return child;
            Transform found = FindRecursive(child, name);
            if (found != null)
                return found;
        }

        return null;
    }

    /// <summary>
    /// Whether the point lies in front of the main camera and inside its view.
    /// </summary>
    public static bool IsSeenByCamera(Vector3 position)
    {
        Camera camera = Camera.main;
        if (camera == null)
            return false;
        Vector3 viewportPoint = camera.WorldToViewportPoint(position);
        return viewportPoint.z > 0f && viewportPoint.x >= 0f && viewportPoint.x <= 1f && viewportPoint.y >= 0f && viewportPoint.y <= 1f;
    }
}
