using UnityEngine;

/// <summary>
/// Turns an axis between two local rotations, speeding up with the given acceleration (degrees
/// per second²) over the first half of the angle and braking over the second.
/// </summary>
public class RotateBetween : Motor
{
    public AttractionTransform axis { get; private set; }

    private Quaternion from;
    private Quaternion to;
    private float acceleration;
    private float angle;

    /// <summary>
    /// 0 at from, 1 at to.
    /// </summary>
    [Serialized]
    public float currentPosition { get; private set; }
    [Serialized]
    private float currentSpeed;
    [Serialized]
    private bool running;
    [Serialized]
    private bool runningFromTo;
    private Motor.InterpolatedFloat interpolatedPosition = new Motor.InterpolatedFloat();

    public void Initialize( Transform axis, Quaternion from, Quaternion to, float acceleration )
    {
        this.axis = axis.GetComponent<AttractionTransform>();
        this.from = from;
        this.to = to;
        this.acceleration = acceleration;
        angle = Quaternion.Angle( from, to );
        interpolatedPosition.reset( currentPosition );
    }

    /// <summary>
    /// False when already moving to or resting at to, so a caller asking every tick acts once.
    /// </summary>
    public bool startFromTo()
    {
        return start( true );
    }

    /// <summary>
    /// False when already moving to or resting at from.
    /// </summary>
    public bool startToFrom()
    {
        return start( false );
    }

    private bool start( bool fromTo )
    {
        if( runningFromTo == fromTo && ( running || currentPosition == ( fromTo ? 1 : 0 ) ) )
        {
            return false;
        }
        running = true;
        runningFromTo = fromTo;
        return true;
    }

    public override bool isStopped()
    {
        return !running;
    }

    public float getNormalizedPosition()
    {
        return currentPosition;
    }

    public override void tick( float dt )
    {
        if( running )
        {
            float target = runningFromTo ? 1 : 0;
            float remaining = Mathf.Abs( target - currentPosition ) * angle;
            // Accelerate until the braking angle v²/2a covers what is left.
            currentSpeed = Mathf.Min( currentSpeed + acceleration * dt, Mathf.Sqrt( 2 * acceleration * remaining ) );
            float step = Mathf.Max( currentSpeed, acceleration * dt ) * dt;
            if( step >= remaining )
            {
                currentPosition = target;
                currentSpeed = 0;
                running = false;
            }
            else
            {
                currentPosition = Mathf.MoveTowards( currentPosition, target, step / angle );
            }
        }
        interpolatedPosition.set( currentPosition );
    }

    public override void setPosition()
    {
        axis.localRotation = Quaternion.Slerp( from, to, interpolatedPosition.getValue() );
    }

    public override void setEndPosition()
    {
        axis.localRotation = Quaternion.Slerp( from, to, currentPosition );
    }
}
