/*
 * Turns an hour and a minute hand to match the system clock's time of day, and runs its per-frame
 * update only while the object's renderer is visible to some camera.
 */
using UnityEngine;

public class AnalogClock : MonoBehaviour
{
    public Transform handHours;
    public Transform handMinutes;

    private void Start()
    {
        // Starts disabled, so Update runs only once a visibility callback turns it back on.
        OnBecameInvisible();
    }

    private void Update()
    {
        System.TimeSpan time = System.DateTime.Now.TimeOfDay;

        // At 15:30, TotalHours is 15.5, which gives 465 degrees: one full turn plus 105 degrees.
        handHours.localRotation = Quaternion.Euler(0, 0, ((float) time.TotalHours) * 360f / 12f);
        handMinutes.localRotation = Quaternion.Euler(0, 0, ((float) time.TotalMinutes) * 360f / 60f);
    }

    private void OnBecameVisible()
    {
        enabled = true;
    }

    private void OnBecameInvisible()
    {
        enabled = false;
    }
}
