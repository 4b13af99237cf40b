/*
 * Holds the bone that MonorailCar pins to the neighbouring car's back connector.
 */
using UnityEngine;

public class MonorailAccordion : MonoBehaviour
{
    public Transform endBone;
}
