using UnityEngine;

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
    private Vector3 rotationAxis;

    [Serialized]
    protected State currentState = State.STOPPED;
    [Serialized]
    protected float currentSpeed;
    [Serialized]
    protected float maxSpeed = 10;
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
        if( !isDeserialized )
        {
            initialRotation = axis.localRotation;
        }
    }

    public void start()
    {
        currentRotation = 0;
        changeState( State.STARTING );
    }

    public void stop()
    {
        if( currentState != State.STOPPING && currentState != State.STOPPED )
        {
            changeState( State.REQUEST_STOP );
        }
    }

    public void pause()
    {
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
        float angle = interpolatedRotation.rawValue;
        tickMotor( dt, ref angle );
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
                currentSpeed = 0;
                return;
            case State.STARTING:
            case State.RUNNING:
                currentSpeed = Mathf.MoveTowards( currentSpeed, maxSpeed, (currentSpeed < maxSpeed ? accelerationSpeed : decelerationSpeed) * dt );
                if( currentState == State.STARTING && currentSpeed >= maxSpeed )
                {
                    changeState( State.RUNNING );
                }
                break;
            case State.PAUSING:
                currentSpeed = Mathf.MoveTowards( currentSpeed, 0, decelerationSpeed * dt );
                break;
            case State.REQUEST_STOP:
                // Brake over the distance to the rest angle, plus as many whole turns as the
                // braking needs.
                float brakingDistance = currentSpeed * currentSpeed / (2 * decelerationSpeed);
                stopDistance = Mathf.Repeat( (initialAngle - targetAngle) * direction, 360 );
                if( brakingDistance > stopDistance )
                {
                    stopDistance += Mathf.Ceil( (brakingDistance - stopDistance) / 360 ) * 360;
                }
                changeState( State.STOPPING );
                break;
        }

        float step = currentSpeed * dt;
        if( currentState == State.STOPPING )
        {
            float minSpeed = Mathf.Max( maxSpeed * minRotationSpeedPercent / 100, 1 );
            currentSpeed = Mathf.Min( Mathf.Max( currentSpeed, minSpeed ), Mathf.Max( Mathf.Sqrt( 2 * decelerationSpeed * stopDistance ), minSpeed ) );
            step = Mathf.Min( currentSpeed * dt, stopDistance );
            stopDistance -= step;
            if( stopDistance <= 0 )
            {
                currentSpeed = 0;
                currentRotation += step;
                targetAngle = initialAngle;
                return;
            }
        }
        currentRotation += step;
        targetAngle = Mathf.Repeat( targetAngle + step * direction, 360 );
    }

    public override void setPosition()
    {
        axis.localRotation = initialRotation * Quaternion.AngleAxis( interpolatedRotation.getValue(), rotationAxis );
    }

    public override void setEndPosition()
    {
        axis.localRotation = initialRotation * Quaternion.AngleAxis( interpolatedRotation.rawValue, rotationAxis );
    }
}
