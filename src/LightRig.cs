/*
 * Holds serialized references to a key light and a fill light, with no behavior of its own.
 */
using UnityEngine;

public class LightRig : MonoBehaviour
{
    public Light keyLight;

    public Light fillLight;
}
