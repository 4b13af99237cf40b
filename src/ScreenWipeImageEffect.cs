using UnityEngine;

/// <summary>
/// Screen wipe of the trophy camera: weight runs from 0 (nothing covered) to 1 (fully covered).
/// Keeps the weight it is given; draws nothing.
/// </summary>
public class ScreenWipeImageEffect : MonoBehaviour
{
    [Range(0f, 1f)] public float weight;
}
