/*
 * Spins this UI element about Z at 10 degrees per second of unscaled time, so it keeps turning
 * while time scale is zero.
 */
using UnityEngine;

public class SpinnerMover : MonoBehaviour
{

    private RectTransform rectTransform;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    private void Update()
    {
        rectTransform.Rotate(0f, 0f, Time.unscaledDeltaTime * 10f);
    }
}
