/*
 * A tracked ride type that only adds a configurable maximum bump velocity.
 */
using UnityEngine;

public class RiverRapids : TrackedRide {
    [Header("River Rapids Bumper Settings")] [Velocity("The maximum velocity transfered via a bump")]
    public float maximumBumpVelocity;
}
