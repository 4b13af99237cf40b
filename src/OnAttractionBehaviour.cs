/*
 * Runs a guest's time on an attraction seat. Entry needs an existing attraction and a seat;
 * otherwise the person is teleported and base entry is skipped. Initialize registers the guest and
 * derives per-second happiness and nausea rates from ratings and ride duration. Each tick, while
 * the seat moves, these rates apply, and happiness fades to a small loss once the stay runs past a
 * limit set by ride type. Tick also drives random cheering from a speed estimate that
 * tickMainThread samples, and repeats complaints when a countdown expires. Leaving stands the
 * person up and resets animation and head look.
 */
using System;
using UnityEngine;

public class OnAttractionBehaviour : PersonBehaviour {
  // the minimum / maximum acceptable time (in seconds) a guest should have to stay on an attraction at most
  private const float minAcceptableTimeOnAttraction = 180;
  private const float maxAcceptableTimeOnAttraction = 480;

  [NonSerialized]
  [SerializedReference]
  public Attraction attraction;

  // the parkTime when the person got on the attraction
  [Serialized]
  private int enteredAttractionTime;

  // per tick modifiers for happiness & nausea
  [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
  private float deltaHappiness;
  [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
  private float deltaNausea;

  // if when this countdown expires the guest has not gotten off the attraction yet, they'll
  // start complaining
  [Serialized]
  private float negativeDurationThoughtCountdown;
  // the idea here is that they'll think something about the duration once just to be annoying
  // and then once they're really fed up with it
  [Serialized]
  private int negativeDurationThoughtCount;

  /// <summary>
  /// Cheering state is local presentation and is not saved.
  /// </summary>
  private float cheeringCountdown;
  private float cheeringCooldown;

  /// <summary>
  /// Written by tickMainThread and read by getCurrentVelocityInKMH to estimate speed.
  /// </summary>
  private Vector3 lastPos;
  private Vector3 personForward;
  private Vector3 personPosition;
  private float personDeltaTime;

  public override void onChangeToThisBehaviour(
      PersonBehaviour fromBehaviour, bool isDeserialized, SerializationContext serializationContext
  ) {
    // Failing either check teleports the person away and returns without base entry.
    if (!SerializedMonoBehaviour.exists(attraction)) {
      Debug.LogWarning("No Attraction assigned!");
      person.teleportToValidPosition();
      return;
    }

    if (person.SittingOn == null) {
      Debug.LogWarning("Person is on Attraction, but has no Seat!");
      person.teleportToValidPosition();
      return;
    }

    base.onChangeToThisBehaviour(fromBehaviour, isDeserialized, serializationContext);
  }

  protected override void Initialize(bool isDeserialized, SerializationContext serializationContext) {
    base.Initialize(isDeserialized, serializationContext);

    if (!isDeserialized) {
      enteredAttractionTime = ParkInfo.ParkTime;
      person.lastAttractionEnterTime = ParkInfo.ParkTime;
    }

    attraction.addGuestOnRide((Guest) person);

    float duration = attraction.getDuration();
    // A missing or zero duration falls back to 90 seconds.
    if(duration <= 0) duration = 90;

    if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer)) {
      // Excitement 6 with a bracket match of 0.5 (lerp 0.75) over 90 seconds gives 0.05 happiness
      // per second.
      deltaHappiness =
          attraction.getExcitementRating() *
          Mathf.Lerp(0.5f, 1, attraction.calculateIntensityBracketMatch(person)) /
          duration;
      deltaNausea = person.getNauseaProducedFromNauseaRating(attraction.getNauseaRating()) / duration;
    }

    // A negative value makes the speed read 0 until tickMainThread has taken a fresh sample.
    personDeltaTime = -1;

    ((Guest) person).OnEnterAttraction.raise(attraction);

    if (canHeadLook()) {
      ExecuteOnMainThread.add<ActionStartHeadLook>().set(person);
    }

    cheeringCountdown = 0;

    if (!isDeserialized) {
      negativeDurationThoughtCountdown = 0;
      negativeDurationThoughtCount = 0;
    }

    person.setAnimationSpeedFromWalkingSpeed(0);
  }

  private bool canHeadLook() {
    return attraction.isScenicRide && !(attraction is Rowboats);
  }

  public override void tick(float deltaTime) {
    base.tick(deltaTime);

    // Calculate if the person is cheering
    if (canCheer()) {
      // A positive countdown means the guest is cheering. Otherwise the cooldown runs down, and a
      // new cheer starts only on an exciting moment that wins a random draw against the intensity
      // match.
      if (cheeringCountdown <= 0) {
        cheeringCooldown -= deltaTime;

        if (cheeringCooldown <= 0 && isExciting()) {
          float intensityBracketMatch = attraction.calculateIntensityBracketMatch(person);

          if (RandomGenerator.NonSynchronized.value < intensityBracketMatch) {
            // Cheers last between 0.5 seconds and ten times the intensity match in seconds.
            cheeringCountdown = RandomGenerator.NonSynchronized.Range(0.05f, intensityBracketMatch) * 10;

            if (attraction.guestsCanRaiseArms) {
              ExecuteOnMainThread.add<ActionSetAnimatorBool>()
                  .set(person.animator, Person.animationParamIsArmsRaised, true);
            }

            person.lockMouthTo(PeopleFaceMaterialManager.MouthType.SHOUTING);

            gameController.park.rideScreamsController.addNoiseRequest(person, person.voiceContainer.scream);
          }
        }
      } else {
        cheeringCountdown -= deltaTime;

        if (cheeringCountdown <= 0) {
          ExecuteOnMainThread.add<ActionSetAnimatorBool>()
              .set(person.animator, Person.animationParamIsArmsRaised, false);
          person.unlockMouth();

          // After a cheer, the next one waits 2 to 10 seconds.
          cheeringCooldown = RandomGenerator.NonSynchronized.Range(2f, 10);
        }
      }
    }

    AttractionSeat seat = ((AttractionSeat) person.SittingOn);

    bool moving = seat.isMoving();

    // A flat ride allows 1.2 times its duration and a boat ride 8 times; other rides allow 1.2
    // times, capped at 480. With no duration or outdated stats the limit stays at 480, so a 300
    // second coaster gets 360 and a 500 second one gets 480.
    float timeLimit = maxAcceptableTimeOnAttraction;
    if (attraction.getDuration() > 0 && !attraction.statsAreOutdated) {
      if (attraction is FlatRide) {
        timeLimit = attraction.getDuration() * 1.2f;
      } else if (attraction is BoatRide) {
        timeLimit = attraction.getDuration() * 8;
      } else {
        // dont allow the estimation to go too far beyond the max. threshold
        timeLimit = Mathf.Min(attraction.getDuration() * 1.2f, timeLimit);
      }
    }

    // A control failure adds nausea even when the seat is not moving.
    if (moving || attraction.isBroken(Attraction.BreakReason.CONTROL_FAILURE)) {
      person.Nausea += deltaNausea * deltaTime;
    }

    if (moving) {
      float duration = attraction.getDuration();
      if(duration <= 0) duration = 90;

      float adjustedTimeLimit = timeLimit * person.getPatienceMultiplicator();
      // Full happiness applies up to the patience-scaled limit, then fades over the next 20% to a
      // loss of 0.0033333334 per second. With a limit of 360 the loss is reached at 432.
      float rideDeltaHappiness = Mathf.Lerp(
          deltaHappiness,
          -0.0033333334f,
          Mathf.InverseLerp(adjustedTimeLimit, adjustedTimeLimit * 1.2f, (float) (ParkInfo.ParkTime - enteredAttractionTime))
      );

      person.Happiness += rideDeltaHappiness * deltaTime;
      // Immersion moves toward the decoration score faster on shorter rides and for guests more
      // interested in scenery.
      person.Immersion = Mathf.Lerp(
          person.Immersion,
          attraction.getDecoResultScore(),
          deltaTime / duration * person.InterestedInScenery
      );
    }

    // transport rides shift tiredness (otherwise the person gets even more tired standing
    // still because of the slower walk animation)
    if (attraction is TransportRide) {
      // Lowers tiredness by about 0.0056 per second.
      person.Tiredness += deltaTime * -0.011111111f * 0.5f;
    }

    // Negative thoughts based on how long the guest has been on the ride
    if (negativeDurationThoughtCountdown <= 0) {
      // A limit of 120 is raised to 180 and, at Patience 1, stretched to 225 seconds.
      negativeDurationThoughtCountdown = Mathf.Max(minAcceptableTimeOnAttraction, timeLimit) *
          Mathf.Lerp(1, 1.25f, person.Patience);
    }

    negativeDurationThoughtCountdown -= deltaTime;
    if (negativeDurationThoughtCountdown < 0) {
      if (negativeDurationThoughtCount == 0) {
        person.think(
            new Thought(
              I18N.GetString("{0} is taking forever...", attraction.getCustomizedColorizedName()),
              Thought.Emotion.NEUTRAL,
              attraction
            )
        );
      } else {
        person.think(
            new Thought(
                I18N.GetString("I want to get off {0}!", attraction.getCustomizedColorizedName()),
                Thought.Emotion.ANGRY,
                attraction
            )
        );
      }

      negativeDurationThoughtCount++;
    }
  }

  public override void tickMainThread(float deltaTime) {
    base.tickMainThread(deltaTime);

    if(canCheer()) {
      lastPos = personPosition;
      personPosition = person.transform.position;

      // After a reset the first sample copies the current position, so the first speed reading is
      // 0.
      if (personDeltaTime < 0) {
        lastPos = personPosition;
      }

      personForward = person.transform.forward;
      personDeltaTime = deltaTime;
    }
  }

  private void OnBecameVisible() {
    // Unity raises this when the renderer becomes visible again; restarting sampling keeps a stale
    // position from giving a false speed.
    personDeltaTime = -1;
  }

  private bool canCheer() {
    // Cheering is limited to visible people on non-scenic rides that allow raised arms or screams.
    return (attraction.guestsCanRaiseArms || attraction.guestsCanScream) && !attraction.isScenicRide && person.isVisible;
  }

  public override void onChangeAwayFromThisBehaviour() {
    base.onChangeAwayFromThisBehaviour();

    person.standUp(false);
    if (SerializedMonoBehaviour.exists(attraction)) {
      ((Guest) person).onExitAttraction(attraction);
    }

    // Head look is stopped if it could have been started; it is also stopped when the attraction
    // is gone, because canHeadLook cannot be checked then.
    if (!SerializedMonoBehaviour.exists(attraction) || canHeadLook()) {
      ExecuteOnMainThread.add<ActionStopHeadLook>().set(person);
    }

    person.cullOffscreenAnimation = true;
    ExecuteOnMainThread.add<ActionSetAnimatorFloat>().set(person.animator, Person.animationParamDrivingSpeed, 1);
    ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(person.animator, Person.animationParamIsArmsRaised, false);

    person.unlockMouth();
  }

  private bool isExciting() {
    if (attraction.isBroken()) {
      return false;
    }

    float currentSpeedInKMH = getCurrentVelocityInKMH();

    // drops
    if (Vector3.Dot(personForward, Vector3.down) > 0 && currentSpeedInKMH > 15) {
      return true;
    }

    const float speedThresholdKMH = 30;
    if (currentSpeedInKMH > speedThresholdKMH) {
      return true;
    }

    return false;
  }

  private float getCurrentVelocityInKMH() {
    if (personDeltaTime <= 0) {
      return 0;
    }

    const int overrideWalkingSpeed = 3;
    const float secondsInAnHour = 3600f;
    const float metersInAnKilometer = 1f / 1000f;

    // Distance over time is scaled by 3 and then by 3.6; 0.1 units in 0.02 s gives 5, which
    // becomes 15 and then 54 km/h.
    return (personPosition - lastPos).magnitude / personDeltaTime * overrideWalkingSpeed * secondsInAnHour *
        metersInAnKilometer;
  }

  public override bool canPoseArms() {
    return attraction.guestsCanRaiseArms;
  }

  public override int getTickInterval() {
    return 25;
  }

  public override string getDescription() {
    return I18N.GetString("On {0}", attraction.getCustomizedColorizedName());
  }
}
