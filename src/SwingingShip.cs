/*
 * Simulates a swinging ship as a damped gravity pendulum. It pumps energy near the bottom of each
 * swing until a target speed is reached, counts passes through the bottom as swings, then brakes
 * near the bottom until it settles. tick integrates the angle, runs the STARTING, RUNNING and
 * STOPPING states and plays swing sounds. eventUpdate blends previousAngle and currentAngle for
 * drawing. startCycle resets the angle and swing count but keeps any remaining velocity.
 */
using UnityEngine;
using Unity.Mathematics;

public class SwingingShip : FlatRide
{
    public Transform mainAxis;
    public CaldavoEvent swingLowSound;
    public CaldavoEvent swingMediumSound;
    public CaldavoEvent swingHighSound;
    
    /// <summary>
    /// Gravity uses three times this length, 13.5, as the effective pendulum length.
    /// </summary>
    private const float armLength = 4.5f;
    /// <summary>
    /// Angular speed in rad/s; pumping stops above it and STARTING ends once it is reached.
    /// </summary>
    private const float targetAngularVelocity = 0.7f;
    [Serialized, DontInstantiateNewWhenDeserializing] private AttractionSettingRounds roundSettings = new AttractionSettingRounds(3, I18N.GetString("Swings"));
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)] private State currentState;
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)] private float mainAxisAngularVelocity;
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)] private float currentAngle;
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)] private float previousAngle;
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)] private float angularAcceleration;
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)] private float completedSwings;
    /// <summary>
    /// −1 means tick has not run yet, so eventUpdate uses currentAngle as is.
    /// </summary>
    private float lastAngleChange = -1;

    private enum State
    {
        STARTING,
        RUNNING,
        STOPPING
    }
    
    protected override void Awake()
    {
        base.Awake();

        this.addAttractionSetting(roundSettings);
    }
	
    protected override bool startCycle()
    {
        this.currentState = State.STARTING;
        this.triggerAccelerateSound();
        this.currentAngle = 0.0f;
        this.completedSwings = 0;
        return true;
    }

    public override void tick(StationController stationController)
    {
        if(stationController != null && stationController.getState() != StationController.State.ACTIVE)
            return;

        // Kept to spot a velocity sign change, which marks a turning point for the swing sounds.
        float originalAxisAngularVelocity = mainAxisAngularVelocity;
        lastAngleChange = Time.time;
        
        this.angularAcceleration = (-Global.GRAVITY * Mathf.Sin(this.currentAngle)) / (armLength * 3.0f);
        this.mainAxisAngularVelocity += angularAcceleration * Time.deltaTime;
        // Damping removes 5% of the velocity per second.
        this.mainAxisAngularVelocity -= this.mainAxisAngularVelocity * 0.05f * Time.deltaTime;

        this.previousAngle = currentAngle;
        this.currentAngle += this.mainAxisAngularVelocity * Time.deltaTime;

        if(this.currentState == State.STARTING || this.currentState == State.RUNNING)
        {
            if(Mathf.Abs(this.mainAxisAngularVelocity) < targetAngularVelocity && Mathf.Abs(Mathf.DeltaAngle(this.currentAngle * Mathf.Rad2Deg, 0.0f)) < 15.0f)
            {
                // Within 15° of the bottom this adds 0.15 rad/s² in the direction of travel;
                // Mathf.Sign returns 1 for 0, so a ship at rest is pushed forward.
                this.mainAxisAngularVelocity += Time.deltaTime * 0.15f * Mathf.Sign(this.mainAxisAngularVelocity);
            }
        }

        if(this.currentState == State.STARTING)
        {
            if(Mathf.Abs(this.mainAxisAngularVelocity) >= targetAngularVelocity)
            {
                this.currentState = State.RUNNING;
                this.triggerDecelerateSound();
            }
        }
        else if(this.currentState == State.RUNNING)
        {
            // A sign change of the angle is one pass through the bottom, with 0 counted as
            // positive; with 3 rounds the ship stops after three crossings.
            if(Mathf.Sign(this.previousAngle) != Mathf.Sign(this.currentAngle))
            {
                this.completedSwings += 1.0f;
            }

            if(this.completedSwings >= this.roundSettings.value)
            {
                this.currentState = State.STOPPING;
            }
        }
        else if(this.currentState == State.STOPPING)
        {
            // Pumping has ended; an extra brake of 25% per second near the bottom drains the
            // swing.
            if(Mathf.Abs(Mathf.DeltaAngle(this.currentAngle * Mathf.Rad2Deg, 0.0f)) < 15.0f)
            {
                this.mainAxisAngularVelocity -= this.mainAxisAngularVelocity * 0.25f * Time.deltaTime;
            }
        }
        
        if (Mathf.Sign(originalAxisAngularVelocity) != Mathf.Sign(mainAxisAngularVelocity))
        {
	        // The amplitude at the turning point picks the sound: above 60°, 40° or 20°; below 20°
	        // none plays.
	        if (Mathf.Abs(currentAngle * Mathf.Rad2Deg) > 60)
	        {
		        swingHighSound.playFlat(this.transform);
	        }
	        else if (Mathf.Abs(currentAngle * Mathf.Rad2Deg) > 40)
	        {
		        swingMediumSound.playFlat(this.transform);
	        }
					
	        else if (Mathf.Abs(currentAngle * Mathf.Rad2Deg) > 20)
	        {
		        swingLowSound.playFlat(this.transform);
	        }
        }
    }

    public override void eventUpdate()
    {
        base.eventUpdate();

        float angle = currentAngle;
        // Blends only within one fixedDeltaTime after the last tick; half a step later the angle
        // is midway between previousAngle and currentAngle.
        if (lastAngleChange != -1 && lastAngleChange > Time.time - Time.fixedDeltaTime)
        {
	        angle = Mathf.Lerp(previousAngle, currentAngle, Mathf.Clamp01((Time.time - lastAngleChange) / Time.fixedDeltaTime));
        }
        
        // currentAngle is already in radians, as quaternion.Euler expects.
        this.mainAxis.localRotation = quaternion.Euler(angle, 0.0f, 0.0f);
    }

    public override void setPositionsOnLetGuestsInOrOut()
    {
        base.setPositionsOnLetGuestsInOrOut();

        this.mainAxis.localRotation = quaternion.Euler(currentAngle, 0.0f, 0.0f);
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        // Near-zero acceleration means sin(currentAngle) is near zero, so guests leave only when
        // the ship is almost still and near the bottom.
        return this.currentState == State.STOPPING && Mathf.Abs(this.mainAxisAngularVelocity) <= 0.01f && Mathf.Abs(angularAcceleration) <= 0.001f;
    }
}
