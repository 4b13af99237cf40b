/*
 * Motors advance at the simulation step through tick(dt) and store their results in interpolated
 * values. setPosition applies a value blended toward the latest step for smooth frames, and
 * setEndPosition applies the raw latest value. Each interpolated value blends from previous to
 * current over one fixed timestep after the last set. Pendulum swings an axis sinusoidally around
 * local z with an eased start and stop. Rotator spins an axis and brakes it to rest at
 * initialAngle, and PendulumRotator can replace that with gravity-driven swinging that stops when
 * it passes 0 or 180 slowly.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

public abstract class Motor : SerializedRawObject
{
    public abstract void tick( float dt );
    public abstract void setPosition();
    public abstract void setEndPosition();
    public abstract bool isStopped();

    public abstract class IInterpolatedValue<T> : SerializedRawObject
    {
        /// <summary>
        /// Until the first set, previous holds no real value, so the first set copies the new value
        /// into both ends.
        /// </summary>
        private bool hadValue;
        protected T previous;
        [Serialized]
        protected T current;
        /// <summary>
        /// Time of the last set or reset; -1 means never set.
        /// </summary>
        private float lastChange = -1;

        public abstract T getValue();

        public T rawValue
        {
            get { return current; }
        }

        protected float getInterpolationValue()
        {
            // Gives the fraction of a fixed timestep since the last set: with fixedDeltaTime 0.02,
            // a set at 1.00 read at 1.01 gives 0.5. Once a full step has passed, or before any
            // set, it is 1 and the current value is used.
            return (lastChange != -1 && lastChange >= Time.time - Time.fixedDeltaTime) ? Mathf.Clamp01( (Time.time - lastChange) / Time.fixedDeltaTime ) : 1;
        }

        public void set( T value )
        {
            lastChange = Time.time;
            if( !hadValue )
            {
                previous = value;
            }
            else
            {
                // Each set shifts the old current value to previous, so getValue blends across the
                // latest step.
                previous = current;
            }
            current = value;
            hadValue = true;
        }

        /// <summary>
        /// Jumps without blending.
        /// </summary>
        public void reset( T value )
        {
            lastChange = Time.time;
            previous = value;
            current = value;
            hadValue = true;
        }

        public override void deserialize( SerializationContext context, Dictionary<string, object> values )
        {
            base.deserialize( context, values );
            // Only current is saved, and copying it to previous stops a loaded value blending from
            // a default. hadValue stays false, so the first set after loading copies its value
            // into previous as well.
            previous = current;
        }
    }

    public class InterpolatedVector3 : IInterpolatedValue<Vector3>
    {
        public override Vector3 getValue()
        {
            return Vector3.Lerp( previous, current, getInterpolationValue() );
        }
    }

    public class InterpolatedAngle : IInterpolatedValue<float>
    {
        public override float getValue()
        {
            // DeltaAngle takes the shorter way round: previous 350 and current 10 blend through
            // 355 and 360 rather than sweeping back through 180.
            float deltaAngle = Mathf.DeltaAngle( previous, current );
            return previous + deltaAngle * getInterpolationValue();
        }

        public void addDelta( float delta )
        {
            // Shifting both ends by the same amount leaves the blend unchanged, and both are
            // wrapped into 0 to 360.
            previous = Mathf.Repeat( previous + delta, 360 );
            current = Mathf.Repeat( current + delta, 360 );
        }
    }

    public class InterpolatedFloat : IInterpolatedValue<float>
    {
        public override float getValue()
        {
            return Mathf.Lerp( previous, current, getInterpolationValue() );
        }

        public void addDelta( float delta )
        {
            // Unlike the angle version, there is no wrapping.
            previous += delta;
            current += delta;
        }
    }

    public class InterpolatedQuaternion : IInterpolatedValue<Quaternion>
    {
        public override Quaternion getValue()
        {
            return Quaternion.Lerp( previous, current, getInterpolationValue() );
        }
    }
}

public class Pendulum : Motor
{
    public AttractionTransform axis { get; private set; }

    public delegate void OnStateChangedHandler( Pendulum rotator );
    public event OnStateChangedHandler OnStateChanged;

    public enum State
    {
        STARTING,
        RUNNING,
        REQUEST_STOP,
        CONFIRM_STOP,
        STOPPING,
        STOPPED
    }

    /// <summary>
    /// Swing amplitude in degrees.
    /// </summary>
    private float angle;
    /// <summary>
    /// Phase in radians. frequencyInSeconds is the time per radian, so one full swing at 5 takes
    /// about 31.4 seconds.
    /// </summary>
    [Serialized]
    private float currentPosition;
    private float frequencyInSeconds = 5;
    private Motor.InterpolatedFloat interpolatedRotation = new Motor.InterpolatedFloat();
    [Serialized]
    private State currentState = State.STOPPED;
    private Vector3 initialEulerAngles;

    public void Initialize( Transform axis, float angle, float frequencyInSeconds )
    {
        this.axis = axis.GetComponent<AttractionTransform>();
        // Kept in radians because Unity.Mathematics quaternion.Euler takes radians; setPosition
        // keeps x and y and replaces z.
        this.initialEulerAngles = axis.localEulerAngles * Mathf.Deg2Rad;
        this.angle = angle;
        this.frequencyInSeconds = frequencyInSeconds;
        interpolatedRotation.set( axis.eulerAngles.z );
    }

    public bool start()
    {
        // Restarts from phase 0 and angle 0 from any state but STARTING, even mid-swing.
        if( currentState != State.STARTING )
        {
            changeState( State.STARTING );
            currentPosition = 0.0f;
            interpolatedRotation.set( 0 );
            return true;
        }
        return false;
    }

    public void stop()
    {
        // A repeated request while in REQUEST_STOP passes this check and fires the event again.
        if( currentState != State.CONFIRM_STOP && currentState != State.STOPPING && currentState != State.STOPPED )
        {
            changeState( State.REQUEST_STOP );
        }
    }

    public override bool isStopped()
    {
        return currentState == State.STOPPED;
    }
    
    public State getState()
    {
        return currentState;
    }

    private void changeState( State newState )
    {
        currentState = newState;
        if( OnStateChanged != null )
            OnStateChanged( this );
    }

    public override void tick( float dt )
    {
        if( currentState == State.REQUEST_STOP )
        {
            // A stop waits while the phase lies between π/2 and π, so the confirmed stop begins as
            // the phase next enters that window rather than partway through it.
            float relativePosition = currentPosition % (Mathf.PI * 2);
            if( relativePosition < Mathf.PI / 2 || relativePosition > Mathf.PI )
            {
                changeState( State.CONFIRM_STOP );
            }
        }

        if( currentState == State.CONFIRM_STOP )
        {
            // Stopping begins on the first tick with the phase in (π/2, π). The remap starts the
            // cosine fade near the current angle: phase 2.0 gives sin 0.909, and 2.0 mod π/2 =
            // 0.429 gives (cos + 1)/2 = 0.955 of the amplitude.
            if( Mathf.Sin( currentPosition ) > 0 && currentPosition % (Mathf.PI * 2) > Mathf.PI / 2 )
            {
                changeState( State.STOPPING );
                currentPosition = currentPosition % (Mathf.PI / 2);
            }
        }
        
        // RUNNING, REQUEST_STOP and CONFIRM_STOP all keep swinging. The checks above run first, so
        // a new STOPPING state takes its first step in this same tick.
        if( currentState != State.STOPPING && currentState != State.STOPPED && currentState != State.STARTING )
        {
            currentPosition += dt * 1 / frequencyInSeconds;
            interpolatedRotation.set( Mathf.Sin( currentPosition ) * angle );
        }

        if( currentState == State.STOPPING )
        {
            // At double rate, the fade over π radians of phase takes about 7.9 seconds at
            // frequency 5.
            currentPosition += dt * 1 / frequencyInSeconds * 2;
            if( currentPosition >= Mathf.PI )
            {
                changeState( State.STOPPED );
                interpolatedRotation.set( 0 );
            }
            else
            {
                interpolatedRotation.set( (Mathf.Cos( currentPosition ) + 1) / 2 * angle );
            }
        }

        if( currentState == State.STARTING )
        {
            currentPosition += dt * 1 / frequencyInSeconds * 2;
            // The angle rises from 0 to the full amplitude as the phase goes from 0 to π at double
            // rate.
            interpolatedRotation.set( (1 - (Mathf.Cos( currentPosition ) + 1) / 2) * angle );
            if( currentPosition >= Mathf.PI )
            {
                changeState( State.RUNNING );
                // Remaps to just past π/2 so the running sine continues from its peak: phase π +
                // 0.01 becomes π/2 + 0.01, where sin is about 1.
                currentPosition = currentPosition % (Mathf.PI / 2);
                currentPosition += Mathf.PI / 2;
            }
        }
    }

    public override void setPosition()
    {
        Vector3 euler = initialEulerAngles;
        // The stored angle is in degrees.
        euler.z = interpolatedRotation.getValue() * Mathf.Deg2Rad;
        axis.localRotation = quaternion.Euler( euler );
    }

    public override void setEndPosition()
    {
        Vector3 euler = initialEulerAngles;
        euler.z = interpolatedRotation.rawValue * Mathf.Deg2Rad;
        axis.localRotation = quaternion.Euler( euler );
    }
}

public class PendulumRotator : Rotator
{
    /// <summary>
    /// Read only in pendulum mode.
    /// </summary>
    private float armLengthInMeters;
    private float gravity;
    private float angularFriction;

    [Serialized]
    private float angularAcceleration;
    [Serialized]
    private float previousAngularAcceleration;
    [Serialized]
    private bool pendulum;

    public void setPendulumSettings( float armLengthInMeters, float gravity, float angularFriction )
    {
        this.armLengthInMeters = armLengthInMeters;
        this.gravity = gravity;
        this.angularFriction = angularFriction;
    }

    public void setActAsPendulum( bool pendulum )
    {
        this.pendulum = pendulum;
    }

    protected override void tickMotor( float dt, ref float targetAngle )
    {
        // Outside pendulum mode, or above maxSpeed (for example after setCurrentSpeed), the plain
        // Rotator behaviour applies.
        if( !pendulum || currentSpeed > maxSpeed )
        {
            base.tickMotor( dt, ref targetAngle );
            return;
        }
        if( currentState != State.STOPPING )
        {
            // Uses the pendulum gravity term −direction·g·sin(angle)/length in rad/s², converted
            // to degrees. With g 9.81, length 5 and an angle of 90 it is about −112 deg/s², which
            // is then clamped to the larger of the two speed rates.
            angularAcceleration = (-1)*direction * gravity * Mathf.Sin(targetAngle * Mathf.Deg2Rad) / armLengthInMeters * Mathf.Rad2Deg;
            
            float maxAcceleration = Mathf.Max( accelerationSpeed, decelerationSpeed );
            angularAcceleration = Mathf.Clamp( angularAcceleration, -maxAcceleration, maxAcceleration );

            currentSpeed += angularAcceleration * dt;
            // Friction removes angularFriction × dt of the speed each tick; 0.1 at a dt of 0.02
            // takes 0.2 percent.
            currentSpeed -= currentSpeed * angularFriction * dt;
            currentSpeed = Mathf.Clamp( currentSpeed, -maxSpeed, maxSpeed );
            
            // The speed can be negative here, so the rotation count can fall.
            currentRotation += currentSpeed * dt;
            targetAngle = Mathf.Repeat( targetAngle + currentSpeed * dt * direction, 360 );

            // The acceleration changes sign as the angle crosses 0 or 180. A stop is taken only
            // there, and only when both speed and acceleration are small.
            if( currentState == State.REQUEST_STOP && Mathf.Sign( angularAcceleration ) != Mathf.Sign( previousAngularAcceleration ) && Mathf.Abs( currentSpeed ) <= 0.5f && Mathf.Abs( angularAcceleration ) <= 0.3f )
            {
                changeState( State.STOPPING );
                // Snaps straight to rest, and the reset keeps it from blending from the old angle.
                // Rotator.tick then sees STOPPING at speed 0 and marks the rotator STOPPED.
                targetAngle = initialAngle;
                currentSpeed = 0;
                currentRotation = 0;
                interpolatedRotation.reset( 0 );
            }
        }
        // Updated every tick, even while stopping, for the sign comparison.
        previousAngularAcceleration = angularAcceleration;
    }

    public float getAngularAcceleration()
    {
        return angularAcceleration;
    }
}


/// <summary>
/// Turns an axis around one local direction, in degrees per second: starting accelerates to the
/// maximum speed, pausing slows to a standstill and waits, stopping brakes so that the axis comes
/// to rest at its initial rotation again (a whole number of turns). The angle is kept relative to
/// initialRotation.
/// </summary>
public class Rotator : Motor
{
    public AttractionTransform axis { get; private set; }

    public delegate void OnStateChangedHandler( Rotator rotator );
    public event OnStateChangedHandler OnStateChanged;

    public enum State
    {
        STARTING,
        RUNNING,
        PAUSING,
        REQUEST_STOP,
        STOPPING,
        STOPPED
    }

    [Serialized]
    public Quaternion initialRotation { get; private set; }
    /// <summary>
    /// The local axis the turn is made around; Vector3.up unless given.
    /// </summary>
    private Vector3 rotationAxis;

    [Serialized]
    protected State currentState = State.STOPPED;
    [Serialized]
    protected float currentSpeed;
    [Serialized]
    protected float maxSpeed = 10;
    /// <summary>
    /// The angle moves by step × direction, so −1 turns the other way while currentSpeed stays
    /// positive.
    /// </summary>
    [Serialized]
    protected int direction = 1;
    /// <summary>
    /// Degrees turned since the last start or resetRotations, whatever the direction.
    /// </summary>
    [Serialized]
    protected float currentRotation;
    /// <summary>
    /// Degrees left to turn while stopping.
    /// </summary>
    [Serialized]
    private float stopDistance;
    /// <summary>
    /// Both are in degrees per second squared. Initialize sets them to the same value, and
    /// setDecelerationSpeed changes the braking only.
    /// </summary>
    protected float accelerationSpeed;
    protected float decelerationSpeed;
    private float minRotationSpeedPercent;
    /// <summary>
    /// The angle a stop comes to rest at.
    /// </summary>
    protected float initialAngle = 0;

    [Serialized]
    [DontInstantiateNewWhenDeserializing]
    protected Motor.InterpolatedAngle interpolatedRotation = new Motor.InterpolatedAngle();
    private Motor.InterpolatedFloat interpolatedSpeed = new Motor.InterpolatedFloat();
    private Motor.InterpolatedFloat interpolatedRotationsCount = new Motor.InterpolatedFloat();

    public void Initialize( Transform axis, float accelerationSpeed )
    {
        Initialize( axis, accelerationSpeed, Vector3.up );
    }

    public void Initialize( Transform axis, float accelerationSpeed, Vector3 rotationAxis )
    {
        this.axis = axis.GetComponent<AttractionTransform>();
        this.accelerationSpeed = accelerationSpeed;
        this.decelerationSpeed = accelerationSpeed;
        this.rotationAxis = rotationAxis;
        // A loaded rotator keeps its saved initialRotation instead of taking the axis's current
        // pose.
        if( !isDeserialized )
        {
            initialRotation = axis.localRotation;
        }
    }

    /// <summary>
    /// Speeds up to the maximum speed. The turns are counted from here when starting at rest; a
    /// paused rotator keeps its count. False (and nothing changes) while already starting or
    /// running, so a caller asking every tick acts once.
    /// </summary>
    public bool start()
    {
        if( currentState == State.STARTING || currentState == State.RUNNING )
        {
            return false;
        }
        if( currentState == State.STOPPED )
        {
            currentRotation = 0;
            interpolatedRotationsCount.reset( 0 );
        }
        changeState( State.STARTING );
        return true;
    }

    /// <summary>
    /// True only when this call requests the stop.
    /// </summary>
    public bool stop()
    {
        if( currentState != State.REQUEST_STOP && currentState != State.STOPPING && currentState != State.STOPPED )
        {
            changeState( State.REQUEST_STOP );
            return true;
        }
        return false;
    }

    public void pause()
    {
        // Works from any state, even STOPPED. The speed falls to 0 and stays there until start or
        // stop.
        changeState( State.PAUSING );
    }

    public State getState()
    {
        return currentState;
    }

    protected void changeState( State newState )
    {
        currentState = newState;
        if( OnStateChanged != null )
            OnStateChanged( this );
    }

    public override bool isStopped()
    {
        return currentState == State.STOPPED;
    }

    public bool isStopping()
    {
        return currentState == State.STOPPING;
    }

    public bool isRequestingStopping()
    {
        return currentState == State.REQUEST_STOP;
    }

    public bool reachedFullSpeed()
    {
        return currentState == State.RUNNING;
    }

    public void setMaxSpeed( float maxSpeed )
    {
        this.maxSpeed = maxSpeed;
    }

    public float getMaxSpeed()
    {
        return maxSpeed;
    }

    public void setCurrentSpeed( float speed )
    {
        currentSpeed = speed;
    }

    public float getCurrentSpeed()
    {
        return currentSpeed;
    }

    public float getInterpolatedSpeed()
    {
        return interpolatedSpeed.getValue();
    }

    public void setDecelerationSpeed( float decelerationSpeed )
    {
        this.decelerationSpeed = decelerationSpeed;
    }

    /// <summary>
    /// The slowest speed of the last approach while stopping, in percent of the maximum speed, so
    /// that the axis does not creep into its rest position.
    /// </summary>
    public void setMinRotationSpeedPercent( float percent )
    {
        minRotationSpeedPercent = percent;
    }

    public void setDirection( int direction )
    {
        this.direction = direction;
    }

    public int getDirection()
    {
        return direction;
    }

    public float getRotationsCount()
    {
        // 900 degrees gives 2.5, of which getCompletedRotationsCount reports 2.
        return currentRotation / 360;
    }

    public int getCompletedRotationsCount()
    {
        return Mathf.FloorToInt( getRotationsCount() );
    }

    public float getInterpolatedRotationsCount()
    {
        return interpolatedRotationsCount.getValue();
    }

    public void resetRotations()
    {
        currentRotation = 0;
        interpolatedRotationsCount.reset( 0 );
    }

    /// <summary>
    /// The current angle away from initialRotation, 0 to 360.
    /// </summary>
    public float getAngle()
    {
        return Mathf.Repeat( interpolatedRotation.rawValue, 360 );
    }

    public bool isInAngleRange( float from, float to )
    {
        float angle = getAngle();
        // There is no wrap-around, so a range such as 350 to 10 matches no angle.
        return angle >= from && angle <= to;
    }

    /// <summary>
    /// Turns the axis by delta degrees at once.
    /// </summary>
    public void offsetAngle( float delta )
    {
        interpolatedRotation.addDelta( delta );
    }

    public void setInitialRotation( Quaternion rotation )
    {
        initialRotation = rotation;
    }

    /// <summary>
    /// Moves the rest position to rotation while the axis keeps its current orientation.
    /// </summary>
    public void resetInitialRotation( Quaternion rotation )
    {
        Quaternion current = initialRotation * Quaternion.AngleAxis( interpolatedRotation.rawValue, rotationAxis );
        initialRotation = rotation;
        setCurrentRotation( current );
    }

    /// <summary>
    /// Turns the axis at once to rotation, taken as a turn around the rotation axis.
    /// </summary>
    public void setCurrentRotation( Quaternion rotation )
    {
        float angle;
        Vector3 turnAxis;
        (Quaternion.Inverse( initialRotation ) * rotation).ToAngleAxis( out angle, out turnAxis );
        if( Vector3.Dot( turnAxis, rotationAxis ) < 0 )
        {
            angle = -angle;
        }
        interpolatedRotation.reset( Mathf.Repeat( angle, 360 ) );
    }

    public override void tick( float dt )
    {
        // tickMotor works on a copy of the raw angle, and the result is stored afterwards, so the
        // blend runs from the last step's angle.
        float angle = interpolatedRotation.rawValue;
        tickMotor( dt, ref angle );
        // Braking sets the speed to 0 on its last step, so STOPPED follows in that same tick.
        if( currentState == State.STOPPING && currentSpeed == 0 )
        {
            changeState( State.STOPPED );
        }
        interpolatedRotation.set( angle );
        interpolatedSpeed.set( currentSpeed );
        interpolatedRotationsCount.set( getRotationsCount() );
    }

    protected virtual void tickMotor( float dt, ref float targetAngle )
    {
        switch( currentState )
        {
            case State.STOPPED:
                // The return skips the step below, so a stopped axis keeps its angle.
                currentSpeed = 0;
                return;
            case State.STARTING:
            case State.RUNNING:
                // Speeds up to maxSpeed, or slows at the deceleration rate if maxSpeed was lowered
                // below the current speed.
                currentSpeed = Mathf.MoveTowards( currentSpeed, maxSpeed, (currentSpeed < maxSpeed ? accelerationSpeed : decelerationSpeed) * dt );
                if( currentState == State.STARTING && currentSpeed >= maxSpeed )
                {
                    changeState( State.RUNNING );
                }
                break;
            case State.PAUSING:
                // PAUSING has no exit here; the axis holds at speed 0 until start or stop.
                currentSpeed = Mathf.MoveTowards( currentSpeed, 0, decelerationSpeed * dt );
                break;
            case State.REQUEST_STOP:
                // Brake over the distance to the rest angle, plus as many whole turns as the
                // braking needs.
                float brakingDistance = currentSpeed * currentSpeed / (2 * decelerationSpeed);
                // Measures the distance to the rest angle in the direction of travel. For example,
                // speed 90 and deceleration 30 give a braking distance of 8100/60 = 135. From 300
                // to a rest angle of 0 the distance is 60, which is too short, so ceil(75/360) = 1
                // extra turn makes it 420.
                stopDistance = Mathf.Repeat( (initialAngle - targetAngle) * direction, 360 );
                if( brakingDistance > stopDistance )
                {
                    stopDistance += Mathf.Ceil( (brakingDistance - stopDistance) / 360 ) * 360;
                }
                // The code after the switch runs with the new state, so braking begins in this
                // same tick.
                changeState( State.STOPPING );
                break;
        }

        float step = currentSpeed * dt;
        if( currentState == State.STOPPING )
        {
            // The speed is held between a floor of minRotationSpeedPercent of maxSpeed (at least 1
            // degree per second) and the speed that can still brake over the remaining distance,
            // sqrt(2·deceleration·distance). In the example above, with 420 left the cap is about
            // 159, so 90 holds; with 15 left it drops to 30.
            float minSpeed = Mathf.Max( maxSpeed * minRotationSpeedPercent / 100, 1 );
            currentSpeed = Mathf.Min( Mathf.Max( currentSpeed, minSpeed ), Mathf.Max( Mathf.Sqrt( 2 * decelerationSpeed * stopDistance ), minSpeed ) );
            // The last step is cut to the remaining distance, so the axis does not pass the rest
            // angle.
            step = Mathf.Min( currentSpeed * dt, stopDistance );
            stopDistance -= step;
            if( stopDistance <= 0 )
            {
                currentSpeed = 0;
                currentRotation += step;
                // Lands exactly on initialAngle, without accumulated rounding.
                targetAngle = initialAngle;
                return;
            }
        }
        currentRotation += step;
        targetAngle = Mathf.Repeat( targetAngle + step * direction, 360 );
    }

    public override void setPosition()
    {
        // Turns around rotationAxis in the frame of initialRotation, using the blended angle.
        axis.localRotation = initialRotation * Quaternion.AngleAxis( interpolatedRotation.getValue(), rotationAxis );
    }

    public override void setEndPosition()
    {
        axis.localRotation = initialRotation * Quaternion.AngleAxis( interpolatedRotation.rawValue, rotationAxis );
    }
}
