/*
 * Empty component with no fields or behavior of its own.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class DebugRenderCamera : MonoBehaviour
{
}
