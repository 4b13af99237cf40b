using UnityEngine;

/// <summary>
/// Moves an axis on the straight line between two local positions, speeding up with the given
/// acceleration (centimetres per second²) over the first half and braking over the second.
/// </summary>
public class Mover : Motor
{
    public AttractionTransform axis { get; private set; }

    private Vector3 from;
    private Vector3 to;
    private float acceleration;
    /// <summary>
    /// Length of the way in centimetres.
    /// </summary>
    private float distance;

    /// <summary>
    /// 0 at from, 1 at to.
    /// </summary>
    [Serialized]
    private float currentPosition;
    [Serialized]
    private float currentSpeed;
    [Serialized]
    private bool running;
    [Serialized]
    private bool runningFromTo;
    private Motor.InterpolatedFloat interpolatedPosition = new Motor.InterpolatedFloat();

    public void Initialize( Transform axis, Vector3 from, Vector3 to, float acceleration )
    {
        this.axis = axis.GetComponent<AttractionTransform>();
        this.from = from;
        this.to = to;
        this.acceleration = acceleration;
        distance = Vector3.Distance( from, to ) * 100;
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

    public bool isRunningToFrom()
    {
        return running && !runningFromTo;
    }

    public bool reachedTarget()
    {
        return !running && currentPosition == (runningFromTo ? 1 : 0);
    }

    public float getPosition()
    {
        return currentPosition;
    }

    public override void tick( float dt )
    {
        if( running )
        {
            float target = runningFromTo ? 1 : 0;
            float remaining = Mathf.Abs( target - currentPosition ) * distance;
            // Accelerate until the braking distance v²/2a covers what is left.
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
                currentPosition = Mathf.MoveTowards( currentPosition, target, step / distance );
            }
        }
        interpolatedPosition.set( currentPosition );
    }

    public override void setPosition()
    {
        axis.localPosition = Vector3.Lerp( from, to, interpolatedPosition.getValue() );
    }

    public override void setEndPosition()
    {
        axis.localPosition = Vector3.Lerp( from, to, currentPosition );
    }
}
