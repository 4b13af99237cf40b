/*
 * Runs a motion-simulator cycle: the platform raises through an animator trigger, then plays a
 * chain of random movement patterns until the accumulated pattern time exceeds the running movie's
 * duration. Each pattern moves five animator parameters from the previous targets to new ones. A
 * last three-second pattern returns them to zero, and then the platform lowers; guests leave once
 * the lowering animation time has passed. The random generator is seeded from the movie name at
 * each start, and its state is saved with the ride. A turbine spins up while the ride runs and
 * coasts down while lowering, and movie multipliers scale the ride's ratings.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

public class MotionSimulator : FlatRide
{
    public CaldavoEvent moveSound;
    public CaldavoEvent moveUpSound;
    public CaldavoEvent moveDownSound;

    public Transform hull, turbine;

    public delegate void OnSelectedMovieChangedHandler( int selectedMovieIndex );
    public event OnSelectedMovieChangedHandler OnSelectedMovieChanged;

    public Movie[] movies;
    
    /// <summary>
    /// Parameter and trigger names are hashed once, so the animator calls need no string lookups.
    /// </summary>
    [NonSerialized]
    public static readonly int animationParamTiltSide = Animator.StringToHash( "TiltSide" );
    [NonSerialized]
    public static readonly int animationParamTiltForward = Animator.StringToHash( "TiltForward" );
    [NonSerialized]
    public static readonly int animationParamTranslateSide = Animator.StringToHash( "TranslateSide" );
    [NonSerialized]
    public static readonly int animationParamTranslateForward = Animator.StringToHash( "TranslateForward" );
    [NonSerialized]
    public static readonly int animationParamTwist = Animator.StringToHash( "Twist" );
    [NonSerialized]
    public static readonly int animationTriggerRaise = Animator.StringToHash( "Raise" );
    [NonSerialized]
    public static readonly int animationTriggerLower = Animator.StringToHash( "Lower" );

    /// <summary>
    /// Full-path state names, hashed. The raising and lowering hashes are keys for the baked
    /// animation durations.
    /// </summary>
    [NonSerialized]
    public static readonly int animationTwisting = Animator.StringToHash( "Base Layer.Twist Tree" );
    [NonSerialized]
    public static readonly int animationLowering = Animator.StringToHash( "Base Layer.Lowering" );
    [NonSerialized]
    public static readonly int animationRaising = Animator.StringToHash( "Base Layer.Raising" );
    [NonSerialized]
    public static readonly int animationIdle = Animator.StringToHash( "Base Layer.Idle" );

    /// <summary>
    /// -1 means unset, and Initialize then takes the selected movie. The running movie stays fixed
    /// for a cycle while the selection may change.
    /// </summary>
    [Serialized]
    private int runningMovieIndex = -1;
    [Serialized]
    private int selectedMovieIndex;
    /// <summary>
    /// Counts down the length of the raise or lower animation.
    /// </summary>
    [Serialized]
    private float animationTimer;

    private Animator animator;
    private Movie currentMovie;


    /// <summary>
    /// Ranges from 0 to 1, where 1 is one turbine turn per second.
    /// </summary>
    private float turbineSpeed;
    private Motor.InterpolatedAngle turbineZAngle = new Motor.InterpolatedAngle();


    [Serialized]
    [DontSerializeIn( SerializationContext.Context.Blueprint )]
    State currentState;

    [Serialized]
    [DontSerializeIn( SerializationContext.Context.Blueprint )]
    float tiltSideFrom;
    [Serialized]
    [DontSerializeIn( SerializationContext.Context.Blueprint )]
    float tiltForwardFrom;
    [Serialized]
    [DontSerializeIn( SerializationContext.Context.Blueprint )]
    float translateSideFrom;
    [Serialized]
    [DontSerializeIn( SerializationContext.Context.Blueprint )]
    float translateForwardFrom;
    [Serialized]
    [DontSerializeIn( SerializationContext.Context.Blueprint )]
    float twistFrom;

    [Serialized]
    [DontSerializeIn( SerializationContext.Context.Blueprint )]
    float tiltSideTo;
    [Serialized]
    [DontSerializeIn( SerializationContext.Context.Blueprint )]
    float tiltForwardTo;
    [Serialized]
    [DontSerializeIn( SerializationContext.Context.Blueprint )]
    float translateSideTo;
    [Serialized]
    [DontSerializeIn( SerializationContext.Context.Blueprint )]
    float translateForwardTo;
    [Serialized]
    [DontSerializeIn( SerializationContext.Context.Blueprint )]
    float twistTo;
    /// <summary>
    /// Runs from 0 to 1 across one pattern. patternDuration is that pattern's length in seconds,
    /// and movieDuration sums the lengths of the patterns begun so far.
    /// </summary>
    [Serialized]
    [DontSerializeIn( SerializationContext.Context.Blueprint )]
    float progress;

    [Serialized]
    [DontSerializeIn( SerializationContext.Context.Blueprint )]
    float patternDuration;
    [Serialized]
    [DontSerializeIn( SerializationContext.Context.Blueprint )]
    float movieDuration;

    RandomState randomGenerator;

    /// <summary>
    /// Hull pose captured in Awake and restored when guests board or leave.
    /// </summary>
    private Vector3 initialHullLocalPosition;
    private Quaternion initialHullLocalRotation;

    protected override void Awake()
    {
        base.Awake();
        animator = GetComponent<Animator>();
        currentMovie = getSelectedMovie();
        approximateRideDuration = currentMovie.duration;

        initialHullLocalPosition = hull.localPosition;
        initialHullLocalRotation = hull.localRotation;

        randomGenerator = new RandomState( 0 );
        randomGenerator.logCalls = true;
    }

    public override void Initialize()
    {
        base.Initialize();
        if( isDeserialized )
        {
            // An unset running index falls back to the selected movie.
            if( runningMovieIndex == -1 )
                runningMovieIndex = selectedMovieIndex;

            currentMovie = getRunningMovie();
            approximateRideDuration = currentMovie.duration;

            // Puts the platform back in its raised pose for a ride loaded while raising or
            // running.
            if( currentState != State.LOWERING )
                animator.SetTrigger( animationTriggerRaise );
        }
    }

    protected override bool startCycle()
    {
        currentState = State.RAISING;
        animator.SetTrigger( animationTriggerRaise );

        // A progress of 1 makes the first running tick skip the easing and pick the first pattern
        // at once.
        progress = 1.0f;
        movieDuration = 0.0f;

        currentMovie = getSelectedMovie();
        runningMovieIndex = selectedMovieIndex;
        approximateRideDuration = currentMovie.duration;

        // A stable hash of the name seeds the generator, so each start of the same movie begins
        // from the same seed.
        randomGenerator.setSeed( currentMovie.name.GetStableHashCode() );

        moveUpSound.playFlat( transform );

        // The raise lasts as long as its baked animation, looked up by state hash.
        animationTimer = AssetManager.Instance.motionSimulatorBakedDurations.getDuration( animationRaising );

        triggerAccelerateSound();        

        return true;
    }

    public override void tick( StationController stationController )
    {
        // This runs before the station and breakdown checks, so the turbine keeps coasting even
        // while the ride is halted. It loses a fifth of full speed per second, about 5 seconds
        // from full to rest.
        if( currentState == State.LOWERING && turbineSpeed > 0 )
        {
            turbineSpeed = Mathf.Clamp01( turbineSpeed - Time.deltaTime / 5 );
        }

        // At full speed the turbine turns 360 degrees per second.
        turbineZAngle.set( turbineZAngle.rawValue + turbineSpeed * 360 * Time.deltaTime );
        
        if( stationController != null && stationController.getState() != StationController.State.ACTIVE )
            return;

        if( isBroken() )
            return;

        // Spin-up takes about 10 seconds from rest and happens only while the station is active
        // and the ride works.
        if( currentState != State.LOWERING && turbineSpeed < 1 )
        {
            turbineSpeed = Mathf.Clamp01( turbineSpeed + Time.deltaTime / 10 );
        }

        switch( currentState )
        {
            case State.RAISING:
                animationTimer -= Time.deltaTime;
                if( animationTimer <= 0 )
                {
                    currentState = State.RUNNING;
                }
                break;
            case State.RUNNING:
                if( progress < 1.0f )
                {
                    // A 2-second pattern moves progress by 0.5 each second.
                    progress += Time.deltaTime * 1.0f / patternDuration;
                    // Each parameter follows Mathfx.Hermite from its from value to its to value as
                    // progress goes from 0 to 1.
                    animator.SetFloat( animationParamTiltSide, Mathfx.Hermite( tiltSideFrom, tiltSideTo, progress ) );
                    animator.SetFloat( animationParamTiltForward, Mathfx.Hermite( tiltForwardFrom, tiltForwardTo, progress ) );
                    animator.SetFloat( animationParamTranslateSide, Mathfx.Hermite( translateSideFrom, translateSideTo, progress ) );
                    animator.SetFloat( animationParamTranslateForward, Mathfx.Hermite( translateForwardFrom, translateForwardTo, progress ) );
                    animator.SetFloat( animationParamTwist, Mathfx.Hermite( twistFrom, twistTo, progress ) );
                }
                else
                {
                    // Lowering waits for the zero-target pattern chosen below. With a 60-second
                    // movie and movieDuration reaching 61 at a pattern end, the 3-second return to
                    // zero plays first, and only when it completes does this branch fire.
                    if( movieDuration > currentMovie.duration )
                    {
                        currentState = State.LOWERING;
                        triggerDecelerateSound();
                        moveDownSound.playFlat( transform );
                        animator.SetTrigger( animationTriggerLower );
                        animationTimer = AssetManager.Instance.motionSimulatorBakedDurations.getDuration( animationLowering );
                    }
                    else
                    {
                        movieDuration += patternDuration;
                        // The old targets become the new starting values, so motion continues from
                        // where it is.
                        tiltSideFrom = tiltSideTo;
                        tiltForwardFrom = tiltForwardTo;
                        translateSideFrom = translateSideTo;
                        translateForwardFrom = translateForwardTo;
                        twistFrom = twistTo;

                        progress = 0;

                        if( movieDuration > currentMovie.duration )
                        {
                            // Once the movie time is used up, the last pattern brings every
                            // parameter to 0 over 3 seconds.
                            tiltSideTo = 0;
                            tiltForwardTo = 0;
                            translateSideTo = 0;
                            translateForwardTo = 0;
                            twistTo = 0;
                            patternDuration = 3;
                        }
                        else
                        {
                            // Each target is drawn within plus or minus the movie's range for that
                            // parameter, and the pattern length between its minimum and maximum
                            // duration.
                            tiltSideTo = randomGenerator.Range( -currentMovie.movementRangeTiltSide, currentMovie.movementRangeTiltSide );
                            tiltForwardTo = randomGenerator.Range( -currentMovie.movementRangeTiltForward, currentMovie.movementRangeTiltForward );
                            translateSideTo = randomGenerator.Range( -currentMovie.movementRangeTranslateSide, currentMovie.movementRangeTranslateSide );
                            translateForwardTo = randomGenerator.Range( -currentMovie.movementRangeTranslateForward, currentMovie.movementRangeTranslateForward );
                            twistTo = randomGenerator.Range( -currentMovie.movementRangeTwist, currentMovie.movementRangeTwist );
                            patternDuration = randomGenerator.Range( currentMovie.minMovementDuration, currentMovie.maxMovementDuration );

                            moveSound.playFlat( transform );
                        }
                    }
                }
                break;
            case State.LOWERING:
                // Only the timer runs here; shouldLetGuestsOut waits for it to reach zero.
                animationTimer -= Time.deltaTime;
                break;
        }
    }

    public override void eventUpdate()
    {
        base.eventUpdate();
        // The turbine turns around its local z axis by the blended angle.
        turbine.localRotation = quaternion.Euler( 0, 0, turbineZAngle.getValue() * Mathf.Deg2Rad );
    }

    public override void setPositionsOnLetGuestsInOrOut()
    {
        base.setPositionsOnLetGuestsInOrOut();
        hull.localPosition = initialHullLocalPosition;
        hull.localRotation = initialHullLocalRotation;
    }

    public Movie getSelectedMovie()
    {
        return getMovie( selectedMovieIndex );
    }

    public Movie getRunningMovie()
    {
        return getMovie( runningMovieIndex );
    }

    private Movie getMovie( int movieIndex )
    {
        // An out-of-range index, including -1, falls back to the first movie; an empty movies
        // array makes even that throw.
        if( movieIndex < 0 || movieIndex >= movies.Length )
        {
            return movies[0];
        }
        else
        {
            return movies[movieIndex];
        }
    }

    public void setMovie( int movieIndex )
    {
        // Only the selection changes. A running cycle keeps its movie until the next startCycle.
        selectedMovieIndex = movieIndex;
        if( OnSelectedMovieChanged != null )
            OnSelectedMovieChanged( movieIndex );
    }

    public override Dictionary<Attraction.PanelGroup, List<RectTransform>> getSettingsUIPanels()
    {
        Dictionary<PanelGroup, List<RectTransform>> panels = base.getSettingsUIPanels();
        // Appends a fresh copy of the panel prefab to the UNSORTED group, which the base result
        // must already contain.
        panels[PanelGroup.UNSORTED].Add( Instantiate( UIAssetManager.Instance.motionSimulatorSettingsPanelGO ) );
        return panels;
    }

    public override bool shouldLetGuestsOut( StationController stationController )
    {
        return currentState == State.LOWERING && animationTimer <= 0;
    }

    public override float getExcitementRating()
    {
        // The multipliers are limited to 0 to 1 in the inspector, so a movie can only lower or
        // keep a rating; a base of 5 with 0.8 gives 4. The intensity and nausea ratings work the
        // same way.
        float rating = base.getExcitementRating();
        if( currentMovie != null )
            rating *= currentMovie.excitementMultiplicator;
        return rating;
    }

    public override float getIntensityRating()
    {
        float rating = base.getIntensityRating();
        if( currentMovie != null )
            rating *= currentMovie.intensityMultiplicator;
        return rating;
    }

    public override float getNauseaRating()
    {
        float rating = base.getNauseaRating();
        if( currentMovie != null )
            rating *= currentMovie.nauseaMultiplicator;
        return rating;
    }

    [Serializable]
    public class Movie
    {
        public string name;
        /// <summary>
        /// Seconds of pattern time before the return to neutral begins.
        /// </summary>
        public int duration = 60;
        public float minMovementDuration = 1.0f;
        public float maxMovementDuration = 3.0f;
        /// <summary>
        /// The movement ranges scale the random targets of each animator parameter; the last three
        /// fields scale the ratings.
        /// </summary>
        [Range(0, 1)]
        public float movementRangeTiltSide = 1;
        [Range( 0, 1 )]
        public float movementRangeTiltForward = 1;
        [Range( 0, 1 )]
        public float movementRangeTranslateSide = 1;
        [Range( 0, 1 )]
        public float movementRangeTranslateForward = 1;
        [Range( 0, 1 )]
        public float movementRangeTwist = 1;
        [Range( 0, 1 )]
        public float excitementMultiplicator = 1;
        [Range( 0, 1 )]
        public float intensityMultiplicator = 1;
        [Range( 0, 1 )]
        public float nauseaMultiplicator = 1;
    }

    public override void serialize( SerializationContext context, Dictionary<string, object> values )
    {
        base.serialize( context, values );
        // Saved so that a loaded ride continues from the same generator state.
        RandomStateSeed seed = new RandomStateSeed();
        seed.getFrom( randomGenerator );
        values.Add( "randomState", Serializer.serialize( context, seed ) );
    }

    public override void deserialize( SerializationContext context, Dictionary<string, object> values )
    {
        base.deserialize( context, values );

        object outValue;
        // When neither key is present, the generator keeps the state it already had.
        if( values.TryGetValue( "randomState", out outValue ) )
        {
            RandomStateSeed seed = new RandomStateSeed();
            Serializer.deserialize( context, seed, (Dictionary<string, object>) outValue );
            seed.setTo( randomGenerator );
        }
        // legacy
        else if( values.TryGetValue( "randomGenerator", out outValue ) )
        {
            Serializer.deserialize( context, randomGenerator, (Dictionary<string, object>) outValue );
        }
    }

    enum State
    {
        /// <summary>
        /// RAISING is the default value of a fresh field.
        /// </summary>
        RAISING,
        RUNNING,
        LOWERING,
    }
}
