/*
 * Simulates a jeep body bouncing over bumps placed on the track. Awake records each axle's
 * position in the car's local frame. onRepositionAxis then samples nearby JeepRideBump attachments
 * under every wheel, lifts the wheels, tilts the chassis to match them and applies the smoothed
 * height offset. reposition drives that height offset with a damped spring toward half of the
 * tallest bump found in the last onRepositionAxis pass, and RenderingValue blends it between
 * updates.
 */
using UnityEngine;

public class JeepRideCar : Car
{
    public const float wheelOffsetDistance = .25f;

    public Transform chassis;
    public Transform frontWheelLeft;
    public Transform frontWheelRight;
    public Transform backWheelLeft;
    public Transform backWheelRight;

    [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)] RenderingValue<float> heightOffset = new RenderingValue<float>();

    public float springStiffness = .2f;
    public float springDampening = .15f;

    float[] wheelSideOffsetDistances;
    float[] wheelLengthOffsetDistances;
    float[] wheelLocalYOffsets;
    float chassisOffsetY;

    [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)] float heightOffsetVelocity;
    /// <summary>
    /// Highest bump under any wheel from the last visible, movable onRepositionAxis pass;
    /// reposition aims the spring at half of it.
    /// </summary>
    [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)] float currentTallestBumpOffset;
    protected override void Awake()
    {
        base.Awake();

        wheelSideOffsetDistances = new float[drivingAxes.Length];
        wheelLengthOffsetDistances = new float[drivingAxes.Length];
        wheelLocalYOffsets = new float[drivingAxes.Length];

        for (int i = 0; i < drivingAxes.Length; ++i)
        {
            var axis = drivingAxes[i];
            // x is the sideways and z the lengthwise distance from the car origin, used later to
            // place each wheel on the track; y comes from the local position so the wheel can be
            // reset to it plus a bump.
            var localPos = transform.InverseTransformPoint(axis.axis.position);
            wheelSideOffsetDistances[i] = localPos.x;
            wheelLengthOffsetDistances[i] = localPos.z;
            wheelLocalYOffsets[i] = axis.axis.localPosition.y;
        }

        chassisOffsetY = chassis.localPosition.y;
    }

    protected override void onRepositionAxis(float deltaTime, float frontAxisPosition, float backAxisPosition)
    {
        base.onRepositionAxis(deltaTime, frontAxisPosition, backAxisPosition);

        // While guests board or leave, the chassis snaps back to its rest height and a level
        // rotation, skipping bump and spring visuals.
        if (train.isPositioningForLettingGuestsInOrOut)
        {
            var pos = chassis.localPosition;
            pos.y = chassisOffsetY;
            chassis.localPosition = pos;
            chassis.localRotation = Quaternion.identity;
            return;
        }

        // Off-screen cars skip all work, so wheel heights and currentTallestBumpOffset keep their
        // last values.
        if (!meshRenderer.isVisible) return;

        if (!train.cantMove)
        {
            currentTallestBumpOffset = 0;

            for (int i = 0; i < drivingAxes.Length; ++i)
            {
                var pos = track.getTForDistance(renderedTrackPosition, wheelLengthOffsetDistances[i], train.lane);
                var wheelPos = offsetWorldPositionFromTrackPosition(pos, train.lane) + transform.right * wheelSideOffsetDistances[i];
                
                var bumpOffset = 0f;
                // Scans segments from one before the back axle to one after the front axle,
                // wrapping around the track: with 10 segments, j = -1 maps to 9 and j = 11 maps to
                // 1.
                for (int j = Mathf.FloorToInt(backAxisPosition)-1; j <= Mathf.CeilToInt(frontAxisPosition)+1; ++j)
                {
                    var index = j;
                    if (index < 0) index += track.trackSegments.Count;
                    index %= track.trackSegments.Count;
                    var segment = track.trackSegments[index];

                    if (segment.trackAttachments != null)
                    {
                        foreach (var attachment in segment.trackAttachments)
                        {
                            var bump = attachment as JeepRideBump;
                            if (bump == null) continue;

                            var distance = bump.getDistance(wheelPos);
                            // A bump counts only inside half its width; overlapping bumps take the
                            // largest height, not the sum.
                            if (distance < bump.bumpWidth/2)
                            {
                                bumpOffset = Mathf.Max(bumpOffset, bump.getHeightOffset(distance));
                            }
                        }
                    }
                }

                currentTallestBumpOffset = Mathf.Max(currentTallestBumpOffset, bumpOffset);

                var wheelLocalPosition = drivingAxes[i].axis.localPosition;
                wheelLocalPosition.y = wheelLocalYOffsets[i] + bumpOffset;
                drivingAxes[i].axis.localPosition = wheelLocalPosition;
            }

            // The chassis forward follows the line from the back axle centre to the front axle
            // centre, and its up is perpendicular to that line and to the averaged left-right
            // axis, so it tilts with the raised wheels.
            var vectorLeft = frontWheelLeft.position - frontWheelRight.position;
            var frontCenter = (frontWheelLeft.position + frontWheelRight.position) / 2;
            var vectorRight = backWheelLeft.position - backWheelRight.position;
            var backCenter = (backWheelLeft.position + backWheelRight.position) / 2;
            var vectorUp = frontCenter - backCenter;
            var vectorForward = (vectorLeft + vectorRight) / 2;
            chassis.rotation = Quaternion.LookRotation(vectorUp, -Vector3.Cross(vectorUp, vectorForward));
        }

        // Applied even when the train can't move, so the spring keeps settling visibly.
        var pos_ = chassis.localPosition;
        pos_.y = chassisOffsetY + heightOffset.Lerp(getAnimationInterpolationFactor());
        chassis.localPosition = pos_;
    }

    public override void reposition(float deltaTime, float position, int lane, Car previousCar)
    {
        base.reposition(deltaTime, position, lane, previousCar);

        // The spring's rest point is half the tallest bump. Example: height 0 and bump 0.2 give a
        // target of 0.1; velocity gains 0.2 × 0.1 = 0.02, damping leaves 0.017, and the height
        // becomes 0.017.
        var currentOffset = currentTallestBumpOffset/2;
        var absoluteHeightOffset = heightOffset.current - currentOffset;

        heightOffsetVelocity += -springStiffness * absoluteHeightOffset;
        heightOffsetVelocity -= heightOffsetVelocity * springDampening;
        
        heightOffset.Set(heightOffset.current + heightOffsetVelocity);
    }
}
