/*
 * Launches a person out of a trash chute. On start it raises the arms, locks a screaming mouth,
 * attaches smoke particles and gives a random launch velocity. During a five-second windup the
 * person is held at the block centre while spinning faster. After that they move along a damped
 * arc while velocity.y is positive, then the person's fall routine takes over, and
 * TerrainTraversalBehaviour follows once fall returns false. Leaving stops the smoke and restores
 * arms and mouth.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;

public class ChuteShootBehaviour : PersonBehaviour {
  /// <summary>
  /// Seconds the person is held and spun at the chute before flying.
  /// </summary>
  private const float windupDuration = 5;

  [Serialized]
  private float windupCount;

  /// <summary>
  /// Not serialized; created anew on every Initialize and released in
  /// onChangeAwayFromThisBehaviour.
  /// </summary>
  private ResultActionComponentInstantiateLocal<ParticleSystem> smokeParticles;

  protected override void Initialize(bool isDeserialized, SerializationContext serializationContext) {
    base.Initialize(isDeserialized, serializationContext);

    ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(person.animator, Person.animationParamIsArmsRaised, true);
    person.setAnimationSpeedFromWalkingSpeed(0);

    person.lockMouthTo(PeopleFaceMaterialManager.MouthType.SCREAMING);
    ExecuteOnMainThread.add<ActionSetAnimatorFloat>().set(person.animator, Person.animationParamNausea, 0);

    smokeParticles = ExecuteOnMainThread.add<ResultActionComponentInstantiateLocal<ParticleSystem>>();
    smokeParticles.set(ScriptableSingleton<AssetManager>.Instance.zappedSmokeGO, person.ownTransform);

    // Skipped only when multiplayer state is being restored, where velocity and windupCount come
    // from the synchronized data. A saved single-player game draws a fresh launch.
    if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer)) {
      // instantly move person upwards
      person.velocity.y = RandomGenerator.Instance().Range(12f, 20f);
      person.velocity.x = RandomGenerator.Instance().Range(-3f, 3f);
      person.velocity.z = RandomGenerator.Instance().Range(-3f, 3f);

      windupCount = 0;
    }
  }

  public override void onChangeToThisBehaviour(
      PersonBehaviour fromBehaviour, bool isDeserialized, SerializationContext serializationContext
  ) {
    base.onChangeToThisBehaviour(fromBehaviour, isDeserialized, serializationContext);

    if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer)) {
      person.onMoved();
    }
  }

  public override void tick(float deltaTime) {
    base.tick(deltaTime);

    person.interpolateMovement();

    if (person is Guest) {
      person.Nausea += deltaTime / 12;
    }

    windupCount += deltaTime;
    if (windupCount > windupDuration) {
      if (person.velocity.y > 0) {
        Vector3 position = person.currentPosition;

        // apply gravity & air resistance
        person.velocity.y -= Global.GRAVITY * deltaTime;
        // Horizontal drag removes 95% of the speed per second, scaled by deltaTime.
        person.velocity.x -= person.velocity.x * 0.95f * deltaTime;
        person.velocity.z -= person.velocity.z * 0.95f * deltaTime;

        // limit fall speed
        float velocityY = Mathf.Max(-0.45f, person.velocity.y / 3 * deltaTime);
        position.y += velocityY;
        position.x += person.velocity.x / 3 * deltaTime;
        position.z += person.velocity.z / 3 * deltaTime;

        person.currentPosition = position;
      } else {
        // Once upward speed is gone, fall moves the person each tick until it returns false, which
        // ends the launch.
        if (!person.fall()) {
          person.instantlyChangeBehaviour<TerrainTraversalBehaviour>();
        }
      }
    } else {
      // During the windup the person is pinned to the chute block's centre.
      person.currentPosition = person.currentBlock.centerPosition;
    }

    // The spin rate ramps linearly from 0 to 1080 degrees per second over the windup; at 2.5 s it
    // is 540, and it stays at 1080 afterwards.
    person.currentRotation =
        Quaternion.Euler(0, Mathf.InverseLerp(0, windupDuration, windupCount) * 360 * 3 * deltaTime, 0) *
        person.currentRotation;
  }

  public override void onChangeAwayFromThisBehaviour() {
    base.onChangeAwayFromThisBehaviour();

    // Only an instantiated particle system can be stopped; it is stopped and then removed after a
    // 2 second delay.
    if (smokeParticles != null && smokeParticles.hasResult) {
      ExecuteOnMainThread.add<ActionParticleSystemStop>().set(smokeParticles.componentInstance, true);
      smokeParticles.stop(2);
      smokeParticles = null;
    }
    ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(person.animator, Person.animationParamIsArmsRaised, false);
    person.unlockMouth();
  }

  public override bool canUseBakedAnimations() {
    return false;
  }

  public override string getDescription() {
    TrashChute chutePrefab = ScriptableSingleton<AssetManager>.Instance.getPrefab<TrashChute>(Prefabs.TrashChute);
    return I18N.GetString("On {0}", chutePrefab.getName());
  }
}
