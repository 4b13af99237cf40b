using UnityEngine;

/// <summary>
/// Shadows of passing clouds on the screen; cloudiness from 0 (clear sky) to 1 (overcast) is set
/// by the weather. Keeps the value it is given; draws nothing.
/// </summary>
public class ScreenSpaceCloudShadow : MonoBehaviour
{
    [Range(0f, 1f)] public float cloudiness;
}
