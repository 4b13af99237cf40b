/*
 * Holds a transform marker for a ride operator at an entrance booth.
 */
using UnityEngine;

public class RideEntranceBooth : MonoBehaviour {
    public Transform rideOperatorMarker;
}
