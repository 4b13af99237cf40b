/*
 * Turns a teacup platform on one motor and derives every other moving part from it. Spinners turn
 * at three times the platform angle in reverse, cups at three times forward, and the central pot
 * by an angle integrated from the motor speed. startCycle starts the motor; tick moves to RUNNING
 * at full speed and to STOPPING after the set rounds. eventUpdate and the guest-loading hook
 * redraw the derived parts.
 */
using UnityEngine;
using Unity.Mathematics;

public class Teacups : FlatRide
{
    public Transform mainAxis;
    public Transform pot;
    public Transform[] spinners;
    public Transform[] cups;
    private const int accelerationSpeed = 4;
    private const float maxSpeed = 40;
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)] private Rotator mainRotator = new Rotator();

    [Serialized, DontInstantiateNewWhenDeserializing] private AttractionSettingRounds roundSettings = new AttractionSettingRounds(5);
    [Serialized, DontInstantiateNewWhenDeserializing] private AttractionSettingDirection directionSettings = new AttractionSettingDirection(GlobalStrings.CLOCKWISE, GlobalStrings.COUNTERCLOCKWISE);
    /// <summary>
    /// Pot angle in degrees, integrated in tick and shown smoothed.
    /// </summary>
    [Serialized, DontInstantiateNewWhenDeserializing, OnlySerializeIn(SerializationContext.Context.Multiplayer)] private Motor.InterpolatedAngle potRotation = new Motor.InterpolatedAngle();

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)] private State currentState;
    /// <summary>
    /// Static, so shared by every Teacups instance: the first Initialize that finds it null fills
    /// it, sized by that instance's spinners and cups, and rotateSpinnersAndCups indexes it with
    /// each instance's own arrays.
    /// </summary>
    private static Vector3[] initialSpinnerLocalEulerAngles;
    private static Vector3[] initialCupLocalEulerAngles;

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
        this.addAttractionSetting(directionSettings);
    }

    public override void Initialize()
    {
        this.addMotor<Rotator>(mainRotator).Initialize(mainAxis, accelerationSpeed);
        // A multiplayer restore keeps the motor's saved max speed.
        if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
        {
            mainRotator.setMaxSpeed(maxSpeed);
        }

        if(initialSpinnerLocalEulerAngles == null)
        {
            initialSpinnerLocalEulerAngles = new Vector3[this.spinners.Length];
            for (int i = 0; i < this.spinners.Length; ++i)
            {
                // Radians, as quaternion.Euler expects.
                initialSpinnerLocalEulerAngles[i] = this.spinners[i].transform.localEulerAngles * Mathf.Deg2Rad;
            }

            initialCupLocalEulerAngles = new Vector3[this.cups.Length];
            for(int i = 0; i < this.cups.Length; ++i)
            {
                initialCupLocalEulerAngles[i] = this.cups[i].transform.localEulerAngles * Mathf.Deg2Rad;
            }
        }

        base.Initialize();
    }

    protected override bool startCycle()
    {
        this.mainRotator.setDirection(this.directionSettings.getDirection());

        this.currentState = State.STARTING;
        this.mainRotator.start();
        this.triggerAccelerateSound();

        return true;
    }
	
    public override void tick(StationController stationController)
    {
        if(stationController != null && stationController.getState() != StationController.State.ACTIVE)
            return;

        mainRotator.tick(Time.deltaTime);

        if(this.currentState == State.STARTING)
        {
            if(this.mainRotator.reachedFullSpeed())
            {
                this.currentState = State.RUNNING;
            }
        }
        else if(this.currentState == State.RUNNING)
        {
            // With 5 rounds, stopping starts after 4.25 rotations.
            if(this.mainRotator.getRotationsCount() >= this.roundSettings.value - 0.75f)
            {
                this.currentState = State.STOPPING;
                this.mainRotator.stop();
                this.triggerDecelerateSound();
            }
        }

        // Runs in every state, so the pot slows and stops with the platform; each tick subtracts
        // 1.2 × motor speed × dt.
        this.potRotation.set(this.potRotation.rawValue - Time.deltaTime * this.mainRotator.getCurrentSpeed() * 1.2f);
    }

    public override void eventUpdate()
    {
        base.eventUpdate();

        this.rotateSpinnersAndCups();
    }

    public override void setPositionsOnLetGuestsInOrOut()
    {
        base.setPositionsOnLetGuestsInOrOut();
        this.rotateSpinnersAndCups();
    }
    
    private void rotateSpinnersAndCups()
    {
        for(int i = 0; i < this.spinners.Length; ++i)
        {
            Vector3 eulerAngles = initialSpinnerLocalEulerAngles[i];
            // localEulerAngles.y is in degrees, 0–360; a platform at 30° puts the spinners at −90°
            // and the cups at +90°.
            eulerAngles.y = -mainAxis.localEulerAngles.y * 3.0f * Mathf.Deg2Rad;
            this.spinners[i].localRotation = quaternion.Euler(eulerAngles);
        }
        
        for(int i = 0; i < this.cups.Length; ++i)
        {
            Vector3 eulerAngles = initialCupLocalEulerAngles[i];
            eulerAngles.y = mainAxis.localEulerAngles.y * 3.0f * Mathf.Deg2Rad;
            this.cups[i].localRotation = quaternion.Euler(eulerAngles);
        }

        // The pot is drawn from its smoothed angle.
        this.pot.localRotation = quaternion.Euler(0.0f, this.potRotation.getValue() * Mathf.Deg2Rad, 0.0f);
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        // Only the motor decides; spinners and cups have no state of their own.
        return this.currentState == State.STOPPING && this.mainRotator.isStopped();
    }
}
