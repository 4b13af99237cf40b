/*
 * Keeps a standing person watching a firework effect box and eases the head toward it, with no
 * final cheer. The watch lasts a random 30–60 seconds. As soon as the box's effect runner stops
 * playing, the remaining time is replaced once by 5–10 seconds. initialize queues one coroutine
 * that fades in the head layer and one that glances vertically; run stops the glancing when it
 * succeeds. effectsAreRunning and remainingDuration are serialized, so a restored node resumes
 * where it left off.
 */
using System;
using System.Collections;
using BehaviourTree;
using I2.Loc;
using UnityEngine;

using Random = UnityEngine.Random;

public class WatchFireworksAction : Node
{
    private string inWatchedPosition;
    private string inEffectBox;
    private Person person;
    private Quaternion currentHeadRotation;
    private Quaternion rotateHeadTo;
    private EffectBox effectBox;
    private Coroutine lookAroundCoroutine;
    private DataContext dataContext;

    [Serialized]
    private bool effectsAreRunning;

    [Serialized]
    private float remainingDuration;

    public WatchFireworksAction(string inWatchedPosition, string inEffectBox)
    {
        this.inWatchedPosition = inWatchedPosition;
        this.inEffectBox = inEffectBox;
    }

    public override void initialize(DataContext dataContext, bool isDeserialized, SerializationContext serializationContext)
    {
        base.initialize(dataContext, isDeserialized, serializationContext);
        this.dataContext = dataContext;
        person = dataContext.person;
        person.velocity = Vector3.zero;
        person.setAnimationSpeedFromWalkingSpeed(0);

        ExecuteOnMainThread.add(startTracking);
        ExecuteOnMainThread.add<ActionSetAnimatorFloat>().set(person.animator, Person.animationParamHeadVertical, 0);

        // Resolved once; run reads its runner state every tick.
        effectBox = dataContext.get<EffectBox>(inEffectBox);

        Vector3 dir = dataContext.getVector3(inWatchedPosition) - person.currentPosition;
        rotateHeadTo = Quaternion.LookRotation(dir, person.ownUp);
        // Head target relative to the body, built from the unsmoothed rotation and up vector.
        rotateHeadTo = Quaternion.Inverse(person.currentRotation) * rotateHeadTo;

        ExecuteOnMainThread.add(startLookAround);

        if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer))
        {
            effectsAreRunning = true;
            // Upper bound that applies while the show is still playing.
            remainingDuration = RandomGenerator.Instance().Range(30f, 60f);
        }
    }

    protected override Result run(float deltaTime, DataContext dataContext)
    {
        remainingDuration -= deltaTime;
        // Tiredness 0 gives a speed of 3.5 per second; tiredness 1 gives 2.5.
        float lerpSpeed = 2.5f + (1-person.Tiredness)*1;

        currentHeadRotation = Quaternion.Lerp(currentHeadRotation, rotateHeadTo, deltaTime * lerpSpeed);

        // Signed shortest angle, so an Euler x of 350 is sent as 10.
        ExecuteOnMainThread.add<ActionSetAnimatorFloat>().set(person.animator, Person.animationParamHeadHorizontal, Mathf.DeltaAngle(currentHeadRotation.eulerAngles.x, 0));

        // Runs before the duration check, so the reset applies even if time ran out on the same
        // tick. Example: a show ending with 20 seconds left shortens the wait to 5–10. Clearing
        // the flag stops it from re-rolling each tick.
        if (effectsAreRunning && effectBox.effectRunner.state != EffectRunner.State.PLAYING)
        {
            effectsAreRunning = false;
            remainingDuration = RandomGenerator.Instance().Range(5f, 10f);
        }

        if (remainingDuration > 0)
        {
            return Result.RUNNING;
        }

        ExecuteOnMainThread.add(stopLookAround);

        return Result.SUCCESS;
    }

    private void startTracking()
    {
        person.StartCoroutine(startTrackingAnim());
    }

    private void startLookAround()
    {
        lookAroundCoroutine = person.StartCoroutine(lookAround());
    }

    public void stopLookAround()
    {
        // Nothing to stop if the person is gone or the loop never started.
        if (!SerializedMonoBehaviour.exists(person) || lookAroundCoroutine == null) return;

        person.StopCoroutine(lookAroundCoroutine);
    }

    private IEnumerator startTrackingAnim()
    {
        float t = 0;
        while (t < 1)
        {
            t = Mathf.Clamp01(t + Time.deltaTime * 2);
            // Hermite eases the weight from 0 to 1 over about half a second.
            person.animator.SetLayerWeight(Person.animationHeadLayerIndex, Mathfx.Hermite(0, 1, t));
            yield return null;
        }
    }

    /// <summary>
    /// Lets the guest look away after a certain time to simulate that they are getting bored.
    /// Is ran on the game loop thread, so only sets animation triggers and starts coroutines.
    /// Guest will finish tracking when reaching 0 head rotation, we don't worry about that here.
    /// </summary>
    /// <returns></returns>
    private IEnumerator lookAround()
    {
        // Loops until stopped through stopLookAround.
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(2f, 6f));

            var t = 0f;
            float fromRotation = person.animator.GetFloat(Person.animationParamHeadVertical);
            float toRotation = Random.Range(-20f, 20f);
            while (t < 1)
            {
                // Each glance blends to a random angle within ±20 over about one second.
                t = Mathf.Clamp01(t + Time.deltaTime);
                person.animator.SetFloat(Person.animationParamHeadVertical, Mathfx.Hermite(fromRotation, toRotation, t));
                yield return null;
            }
            yield return null;
        }
    }
}
