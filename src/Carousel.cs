/*
 * Drives a carousel through a starting, running and stopping cycle on one rotator and animates its
 * horses from the axis angle. startCycle starts the rotator. tick moves to RUNNING once full speed
 * is reached and to STOPPING near the set number of rounds. Guests leave once the rotator has
 * stopped. Horses are posed on each update from rest poses cached once in static arrays, with even
 * and odd horses in opposite phase, and a control failure raises top speed and shakes the axis.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Carousel : FlatRide
{
    private enum State
    {
        STARTING,
        RUNNING,
        STOPPING
    }

    private const int accelerationSpeed = 3;

    private const float maxSpeed = 15f;

    public Transform mainAxis;

    public Transform[] evenHorses;

    public Transform[] oddHorses;

    private const float horseSwaysPerRotation = 4f;

    private const float horseSwaysDegrees = 5f;

    private const float horseUpDownTranslation = 0.03f;

    private float defaultHorseLocalPositionY = 0f;

    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private State currentState;

    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Rotator mainRotator = new Rotator();

    [Serialized]
    [DontInstantiateNewWhenDeserializing]
    private AttractionSettingRounds roundSettings = new AttractionSettingRounds(3);

    /// <summary>
    /// Rest poses are static: the first carousel to initialize fills them and every later one
    /// reuses them, so all carousels share that horse count and layout. Angles are stored in
    /// radians for quaternion.Euler.
    /// </summary>
    private static Vector3[] initialEvenHorseLocalEulerAngles;

    private static Vector3[] initialEvenHorseLocalPositions;

    private static Vector3[] initialOddHorseLocalEulerAngles;

    private static Vector3[] initialOddHorseLocalPositions;

    protected override void Awake()
    {
        base.Awake();
        addAttractionSetting(roundSettings);
    }

    public override void Initialize()
    {
        if (initialEvenHorseLocalEulerAngles == null)
        {
            initialEvenHorseLocalEulerAngles = new Vector3[evenHorses.Length];
            initialEvenHorseLocalPositions = new Vector3[evenHorses.Length];
            initialOddHorseLocalEulerAngles = new Vector3[oddHorses.Length];
            initialOddHorseLocalPositions = new Vector3[oddHorses.Length];
            for (int i = 0; i < evenHorses.Length; i++)
            {
                initialEvenHorseLocalEulerAngles[i] = evenHorses[i].localEulerAngles * ((float)Math.PI / 180f);
                initialEvenHorseLocalPositions[i] = evenHorses[i].localPosition;
            }
            for (int j = 0; j < oddHorses.Length; j++)
            {
                initialOddHorseLocalEulerAngles[j] = oddHorses[j].localEulerAngles * ((float)Math.PI / 180f);
                initialOddHorseLocalPositions[j] = oddHorses[j].localPosition;
            }
        }
        defaultHorseLocalPositionY = evenHorses[0].localPosition.y;
        addMotor(mainRotator).Initialize(mainAxis, accelerationSpeed);
        // A ride restored from a multiplayer save keeps the rotator's saved top speed, which may
        // be the raised broken speed.
        if (!base.isDeserialized || !base.deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
        {
            mainRotator.setMaxSpeed(maxSpeed);
        }
        repositionHorses();
        base.Initialize();
    }

    protected override bool startCycle()
    {
        currentState = State.STARTING;
        triggerAccelerateSound();
        mainRotator.start();
        return true;
    }

    public override void tick(StationController stationController)
    {
        // Only a present, non-active station halts the tick; with no station the ride keeps
        // running.
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
        {
            return;
        }
        mainRotator.tick(Time.deltaTime);
        switch (currentState)
        {
        case State.STARTING:
            if (mainRotator.reachedFullSpeed())
            {
                currentState = State.RUNNING;
            }
            break;
        case State.RUNNING:
            // Stopping begins a quarter rotation short of the round count, for example at 2.75
            // rotations for 3 rounds. While triggerIsBroken for control failure returns true, the
            // ride stays in RUNNING.
            if (!triggerIsBroken(Attraction.BreakReason.CONTROL_FAILURE) && mainRotator.getRotationsCount() >= (float)roundSettings.value - 0.25f)
            {
                currentState = State.STOPPING;
                mainRotator.stop();
                triggerDecelerateSound();
            }
            break;
        }
        if (isBroken(Attraction.BreakReason.CONTROL_FAILURE))
        {
            // The axis jumps up by a random 0 to 0.06 scaled by the speed fraction, so the shake
            // fades as the ride slows.
            mainAxis.transform.localPosition = new Vector3(0f, RandomGenerator.Instance().Range(0f, 0.06f * mainRotator.getCurrentSpeed() / mainRotator.getMaxSpeed()), 0f);
        }
        else
        {
            mainAxis.transform.localPosition = Vector3.zero;
        }
    }

    public override void eventUpdate()
    {
        base.eventUpdate();
        repositionHorses();
    }

    public override void setPositionsOnLetGuestsInOrOut()
    {
        base.setPositionsOnLetGuestsInOrOut();
        repositionHorses();
    }

    private void repositionHorses()
    {
        float y = mainAxis.localEulerAngles.y;
        // The phase is the axis angle times 4 in radians, giving four sways of ±5 degrees per
        // turn. Height is default + 0.03 + 0.03·cos(phase), so even horses range from default to
        // default + 0.06 and sit at the top at angle 0.
        float evenSwayAngle = Mathf.Sin(y * horseSwaysPerRotation * ((float)Math.PI / 180f)) * horseSwaysDegrees;
        float evenHorseHeight = defaultHorseLocalPositionY + horseUpDownTranslation + Mathf.Sin(y * horseSwaysPerRotation * ((float)Math.PI / 180f) + (float)Math.PI / 2f) * horseUpDownTranslation;
        for (int i = 0; i < evenHorses.Length; i++)
        {
            // Only the z rotation and the height are replaced; the rest comes from the cached rest
            // pose.
            Vector3 horseEulerAngles = initialEvenHorseLocalEulerAngles[i];
            horseEulerAngles.z = evenSwayAngle * ((float)Math.PI / 180f);
            evenHorses[i].localRotation = Unity.Mathematics.quaternion.Euler(horseEulerAngles);
            Vector3 horsePosition = initialEvenHorseLocalPositions[i];
            horsePosition.y = evenHorseHeight;
            evenHorses[i].localPosition = horsePosition;
        }
        // Odd horses use the negated phase, and sin(−phase + 4.7123890) is −1 at angle 0. They are
        // therefore at default height while even horses are at the top, and they sway the other
        // way.
        float oddSwayAngle = Mathf.Sin(0f - y * horseSwaysPerRotation * ((float)Math.PI / 180f)) * horseSwaysDegrees;
        float oddHorseHeight = defaultHorseLocalPositionY + horseUpDownTranslation + Mathf.Sin(0f - y * horseSwaysPerRotation * ((float)Math.PI / 180f) + 4.7123890f) * horseUpDownTranslation;
        for (int j = 0; j < oddHorses.Length; j++)
        {
            Vector3 horseEulerAngles = initialOddHorseLocalEulerAngles[j];
            horseEulerAngles.z = oddSwayAngle * ((float)Math.PI / 180f);
            oddHorses[j].localRotation = Unity.Mathematics.quaternion.Euler(horseEulerAngles);
            Vector3 horsePosition = initialOddHorseLocalPositions[j];
            horsePosition.y = oddHorseHeight;
            oddHorses[j].localPosition = horsePosition;
        }
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        return currentState == State.STOPPING && mainRotator.isStopped();
    }

    protected override void onConditionChanged(Attraction.Condition previousCondition)
    {
        base.onConditionChanged(previousCondition);
        switch (breakReason)
        {
        case Attraction.BreakReason.CONTROL_FAILURE:
            if (condition == Attraction.Condition.BROKEN)
            {
                // Breaking from control failure lifts top speed from 15 to 75; any other condition
                // change with that reason restores 15.
                mainRotator.setMaxSpeed(75f);
            }
            else
            {
                mainRotator.setMaxSpeed(maxSpeed);
            }
            break;
        }
    }
}
