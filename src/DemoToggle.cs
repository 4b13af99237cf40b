/*
 * Data only: a set of objects paired with a visibility flag.
 */
using UnityEngine;

public class DemoToggle : MonoBehaviour
{
    public enum DemoVisibility
    {
        Visible,
        Invisible,
    }

    public GameObject[] gameObjects;
    public DemoVisibility demoVisibility;
}
