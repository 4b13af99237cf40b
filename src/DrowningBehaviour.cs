/*
 * Simulates a person in water. They settle to a bobbing float height just under the surface with
 * splashes and a treading sound. Meanwhile Happiness and Thirst go down and Tiredness goes up.
 * After a deadline that depends on tiredness, and is halved in lava, they stop floating, sink and
 * die two seconds later. Rising more than 0.25 above the water ends it with
 * TerrainTraversalBehaviour. The saved flags floating, sinking and emerged record the phase so a
 * loaded game resumes in it; the particle and sound handles are not saved and are recreated
 * lazily.
 */
using System;
using UnityEngine;

public class DrowningBehaviour : PersonBehaviour {
  /// <summary>
  /// Base for the drowning deadline and the stat changes, before the tiredness and lava
  /// adjustments.
  /// </summary>
  private const float drowningDuration = 60; // seconds

  [Serialized]
  [DontSerializeIfValue(0)]
  private float drowningSinceTime;
  [Serialized]
  [DontSerializeIfValue(false)]
  private bool floating;
  [Serialized]
  [DontSerializeIfValue(false)]
  private bool sinking;
  [Serialized]
  [DontSerializeIfValue(false)]
  private bool emerged;

  /// <summary>
  /// Created in tick on first reaching the surface, not in Initialize.
  /// </summary>
  private ResultActionComponentInstantiate<ParticleSystem> drowningSplashes;
  private ResultActionPlaySoundFlat waterTreadingSound;

  protected override void Initialize(bool isDeserialized, SerializationContext serializationContext) {
    base.Initialize(isDeserialized, serializationContext);

    ExecuteOnMainThread.add<ActionAnimatorPlay>().set(person.animator, Person.animationDrowning);
    ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(person.animator, Person.animationParamIsDrowning, true);
    person.setAnimationSpeedFromWalkingSpeed(0);

    person.lockMouthTo(PeopleFaceMaterialManager.MouthType.SCREAMING);

    // Only a fresh start resets the phase, places a splashdown effect at the water surface and
    // plays the entry sound.
    if (!isDeserialized) {
      drowningSinceTime = 0;
      floating = false;
      sinking = false;
      emerged = false;

      LandPatch drownedTerrain = gameController.park.getTerrain(person.currentPosition);

      Vector3 splashdownPosition = person.currentPosition;
      splashdownPosition.y = drownedTerrain.WaterHeight;
      ActionComponentInstantiate splashdownInstantiation =
          ExecuteOnMainThread.add<ActionComponentInstantiate>();
      splashdownInstantiation.set(drownedTerrain.WaterBody.getDrowningSplashdownGO(), 2);
      splashdownInstantiation.setPosition(splashdownPosition);

      ExecuteOnMainThread.add<ActionPlaySoundFlat>()
          .set(ScriptableSingleton<SoundAssetManager>.Instance.personWaterSplashEnter, person.ownTransform);
    }
  }

  public override void tick(float deltaTime) {
    base.tick(deltaTime);

    person.interpolateMovement();

    // With Patience 0 Happiness drops by 1/60 per second; with Patience 1 it drops by 1/75.
    person.Happiness -= deltaTime / (drowningDuration * Mathf.Lerp(1, 1.25f, person.Patience));
    person.Tiredness += deltaTime / drowningDuration / 2;
    person.Thirst -= deltaTime / drowningDuration / 2;

    drowningSinceTime += deltaTime;

    Vector3 position = person.currentPosition;
    LandPatch terrain = gameController.park.getTerrain(position);

    Vector3 targetPosition = position;
    // The target sits 0.36 below the wave-offset water height and bobs by 1/80 using a sine of
    // time times 8.
    targetPosition.y = terrain.WaterHeight + Utility.getWaveOffset(position) - 0.36f +
        Mathf.Sin(ThreadTime.wrappedTime * 8) * 1 / 80f;

    if (position.y > terrain.WaterHeight + 0.25f) {
      person.instantlyChangeBehaviour<TerrainTraversalBehaviour>();
      return;
    }

    // Tiredness 0 gives 90 seconds and tiredness 1 gives 60; lava halves this to 45 and 30.
    float adjustedDrowningDuration = drowningDuration * Mathf.Lerp(1.5f, 1, person.Tiredness) *
        (terrain.WaterBody != null && terrain.WaterBody.isLava() ? 0.5f : 1);

    if (!floating) {
      // apply gravity and velocity
      if (position.y > targetPosition.y) {
        person.velocity.y -= Global.GRAVITY * deltaTime;
        // Caps the downward speed at 13.888889.
        person.velocity.y = Mathf.Max(person.velocity.y, -13.888889f);
      } else if (!sinking) {
        // Below the target and not yet sinking, the person is pushed up by 4 per second squared.
        person.velocity += Vector3.up * 4 * deltaTime;
      }

      // Position advances by a third of velocity per second.
      position += person.velocity / 3 * deltaTime;
    }

    // Fires the first time the person is within 0.2 of the target while not moving down.
    if (!emerged && person.velocity.y >= 0 && position.y >= targetPosition.y - 0.2f) {
      ExecuteOnMainThread.add<ActionPlaySoundFlat>()
          .set(ScriptableSingleton<SoundAssetManager>.Instance.personWaterSplashEmerge, person.ownTransform);
      waterTreadingSound = ExecuteOnMainThread.add<ResultActionPlaySoundFlat>();
      waterTreadingSound.set(ScriptableSingleton<SoundAssetManager>.Instance.personWaterSplashTread, person.ownTransform);
      emerged = true;
    }

    // Reaching the target while not moving down starts or continues floating.
    if (person.velocity.y >= 0 && position.y >= targetPosition.y) {
      // align position to water
      Vector3 splashesPosition = targetPosition;
      splashesPosition.y = terrain.WaterHeight;

      // The splash effect is created once; later ticks only move it, and only while the person is
      // visible and the instance exists.
      if (drowningSplashes == null) {
        drowningSplashes = ExecuteOnMainThread.add<ResultActionComponentInstantiate<ParticleSystem>>();
        drowningSplashes.set(terrain.WaterBody.getDrowningSplashesGO());
        drowningSplashes.setPosition(splashesPosition);
      }

      if (person.isVisible && drowningSplashes.hasResult) {
        ExecuteOnMainThread.add<ActionTransformSetPosition>().set(drowningSplashes.componentInstanceTransform, splashesPosition);
      }

      // The thought is chosen only on the transition into floating.
      if (!floating) {
        // start floating, print message once
        string[] texts = {
            I18N.GetString("Help!"),
            I18N.GetString("I can't swim!"),
            I18N.GetString("Glub glubbb...")
        };

        // In lava the person gets a Burned component lasting the drowning deadline; in water any
        // Burned is removed.
        if (terrain.WaterBody != null && terrain.WaterBody.isLava()) {
          person.think(new Thought(I18N.GetString(texts[0]), Thought.Emotion.SAD));
          ExecuteOnMainThread.add<ActionAddComponentOnce<Burned>>().addOnceTo(person, adjustedDrowningDuration);
        } else {
          ExecuteOnMainThread.add<ActionRemoveComponent<Burned>>().removeFrom(person);

          // People with MaxIntensity above 0.75 sometimes enjoy it, when the draw from Range(0,
          // 10) is 0.
          if (person.MaxIntensity > 0.75f && RandomGenerator.Instance().Range(0, 10) == 0) {
            person.think(new Thought(I18N.GetString("Weeee! Splish splash!"), Thought.Emotion.HAPPY));
          } else {
            person.think(new Thought(I18N.GetString(texts[RandomGenerator.Instance().Range(0, texts.Length)]),
                Thought.Emotion.SAD));
          }
        }
      }

      floating = true;
    }

    if (floating) {
      position = targetPosition;
      person.velocity.y = 0;
    }

    // Only while moving down, the position is clamped to the terrain height and all velocity is
    // cleared.
    if (person.velocity.y < 0) {
      // dont sink below ground
      float terrainHeight = gameController.park.getHeightAt(position);

      if (position.y < terrainHeight) {
        position.y = terrainHeight;
        person.velocity = Vector3.zero;
      }
    }

    person.currentPosition = position;
    // Resistance removes 198% of velocity per second, scaled by deltaTime.
    person.velocity -= person.velocity * 0.99f * deltaTime * 2; // air/water resistance

    if (drowningSinceTime > adjustedDrowningDuration) {
      // The drown sound plays once, because floating is cleared right after.
      if (floating) {
        ExecuteOnMainThread.add<ActionPlaySoundFlat>()
            .set(ScriptableSingleton<SoundAssetManager>.Instance.personWaterDrown, person.ownTransform);
      }

      floating = false;
      sinking = true;
      person.velocity -= Vector3.up * 3 * deltaTime;

      // trigger actual death
      if (drowningSinceTime > adjustedDrowningDuration + 2) {
        ExecuteOnMainThread.add<ActionPersonDie>().set(person, DeathReason.DROWNED);
      }
    }
  }

  public override void onChangeAwayFromThisBehaviour() {
    base.onChangeAwayFromThisBehaviour();

    if (drowningSplashes != null && drowningSplashes.hasResult) {
      ExecuteOnMainThread.add<ActionParticleSystemStop>().set(drowningSplashes.componentInstance, true);
      drowningSplashes.stop(2);
      drowningSplashes = null;
    }

    ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(person.animator, Person.animationParamIsDrowning, false);
    person.unlockMouth();

    // The treading sound exists only after emerging; stopping it here ends the loop.
    if (waterTreadingSound != null) {
      waterTreadingSound.stop();
      waterTreadingSound = null;
    }
  }

  public override bool canUseBakedAnimations() {
    // no recorded baked animation for this one
    return false;
  }

  public override string getDescription() {
    return I18N.GetString("Drowning");
  }
}
