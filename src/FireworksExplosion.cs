/*
 * Spawns one explosion at a world position under a container object, and plays its loop and
 * explosion sounds. When Settings are given and this explosion allows it, the colors and size are
 * applied to the prefab's particle systems. Optional flash, smoke and light effects are added. The
 * method then waits for the remaining duration, stops the particles and loop sound, and destroys
 * the container after effectStopDuration. The wait starts from effectDuration, is replaced by a
 * positive settings.duration and is raised to smokeEffectDuration when smoke is spawned. If a
 * light exists, its curve animation uses up effectDuration of that wait.
 */
using System.Collections;
using UnityEngine;

public class FireworksExplosion : MonoBehaviour {

  [Header("Effect settings")]
  [Tooltip("Main explosion effect")]
  public FireworksExplosionParticles explosionEffect;

  [Tooltip("Duration of effect (after which stop is called on vfx instance)")]
  [Range(0, 10)]
  public float effectDuration;

  [Tooltip("Additional duration after vfx stop (after which the vfx instance is destroyed)")]
  [Range(0, 10)]
  public float effectStopDuration;

  [Tooltip("Optional effect light")]
  public Light effectLight;

  [Tooltip("Effect light curve")]
  public AnimationCurve effectLightCurve;

  [Range(0.5f, 1.5f)]
  public float sizeScaleFactor = 1f;

  [Tooltip("(Optional smoke effect)")]
  public ParticleSystem smokeEffect;

  [Tooltip("Duration of effect (after which the vfx instance is destroyed)")]
  [Range(0, 30)]
  public float smokeEffectDuration;

  public ParticleSystem flashEffect;
  public CaldavoEvent explosionSound;

  public CaldavoEvent loopSound;

  [Header("User settings")]
  [SerializeField]
  public bool canChangeColor1 = false;
  [SerializeField]
  public bool canChangeColor2 = false;
  [SerializeField]
  public bool canChangeSize = false;
  [SerializeField]
  public bool randomizeRotation = false;

  public IEnumerator execute(
    Vector3 position, 
    Fireworks.Settings settings = null, 
    Transform parentTransform = null,
    FireworksLaunch.LaunchHandle launchHandle = null) {
    GameObject fireworksObject = new GameObject("Fireworks Explosion");

    if (parentTransform != null) {
      fireworksObject.transform.parent = parentTransform;
      // The container sits at the parent's origin, while each spawned effect is placed at the
      // world position directly.
      fireworksObject.transform.localPosition = Vector3.zero;
      fireworksObject.layer = parentTransform.gameObject.layer;
    }
    
    FireworksExplosionParticles explosionParticles
      = Instantiate(explosionEffect, fireworksObject.transform);
    explosionParticles.transform.position = position;
    explosionParticles.gameObject.layer = fireworksObject.layer;
    if (randomizeRotation) {
      explosionParticles.transform.rotation = Random.rotation;
    }

    MHandle loopHandle = null;
    if (loopSound != null) {
      loopHandle = loopSound.playFlat(explosionParticles.transform, true);
      // The loop handle is attached to the launch handle, when one is given, as well as being
      // stopped at the end here.
      launchHandle?.attachMHandle(loopHandle);
    }

    explosionSound.playFlat(explosionParticles.transform, true);
    
    if (settings != null) {
      if (canChangeColor1) {
        foreach (ParticleSystem particles in explosionParticles.color1) {
          ParticleSystem.MainModule main = particles.main;
          Color color = settings.color1;
          // Alpha is forced to 1, so the chosen color's transparency is ignored.
          color.a = 1f;
          main.startColor = new ParticleSystem.MinMaxGradient(color);
        }
      }
      
      if (canChangeColor2) {
        foreach (ParticleSystem particles in explosionParticles.color2) {
          ParticleSystem.MainModule main = particles.main;
          Color color = settings.color2;
          color.a = 1f;
          main.startColor = new ParticleSystem.MinMaxGradient(color);
        }
      }

      if (canChangeSize) {
        // Scales the user's deviation from 1 by sizeScaleFactor. For example, sizeScale 1.5 and
        // factor 0.5 give 1 + 0.5 × 0.5 = 1.25, which multiplies the min and max start lifetime
        // and start speed of both groups.
        float scaleFactor = 1f + ((settings.sizeScale - 1f) * sizeScaleFactor);
        foreach (ParticleSystem particles in explosionParticles.color1) {
          ParticleSystem.MainModule main = particles.main;
          ParticleSystem.MinMaxCurve startLifetime = main.startLifetime;
          startLifetime.constantMin *= scaleFactor;
          startLifetime.constantMax *= scaleFactor;
          main.startLifetime = startLifetime;
          
          ParticleSystem.MinMaxCurve startSpeed = main.startSpeed;
          startSpeed.constantMin *= scaleFactor;
          startSpeed.constantMax *= scaleFactor;
          main.startSpeed = startSpeed;
        }
        
        foreach (ParticleSystem particles in explosionParticles.color2) {
          ParticleSystem.MainModule main = particles.main;
          ParticleSystem.MinMaxCurve startLifetime = main.startLifetime;
          startLifetime.constantMin *= scaleFactor;
          startLifetime.constantMax *= scaleFactor;
          main.startLifetime = startLifetime;
          
          ParticleSystem.MinMaxCurve startSpeed = main.startSpeed;
          startSpeed.constantMin *= scaleFactor;
          startSpeed.constantMax *= scaleFactor;
          main.startSpeed = startSpeed;
        }
      }
    }
    
    float remainingDuration = effectDuration;
    if (settings != null && settings.duration > 0) {
      remainingDuration = settings.duration;
    }

    if (flashEffect != null) {
      Transform flashInstance = Instantiate(flashEffect, fireworksObject.transform)
        .transform;
      flashInstance.position = position;
      flashInstance.gameObject.layer = fireworksObject.layer;
    }

    Transform smokeInstance = null;
    if (smokeEffect != null) {
      // Smoke is skipped only when settings ask to ignore it; otherwise it extends the wait to at
      // least smokeEffectDuration.
      if (settings == null || !settings.ignoreSmoke) {
        smokeInstance = Instantiate(smokeEffect, fireworksObject.transform)
          .transform;
        smokeInstance.transform.position = position;
        smokeInstance.gameObject.layer = fireworksObject.layer;
        remainingDuration = Mathf.Max(remainingDuration, smokeEffectDuration);
      }
    }

    if (effectLight != null) {
      Light effectLightInstance = Instantiate(effectLight, explosionParticles.transform);
      effectLightInstance.gameObject.layer = fireworksObject.layer;
      if (canChangeColor1 && settings != null) {
        effectLightInstance.color = settings.color1;
      }

      float intensity = effectLightInstance.intensity;
      // The light phase itself lasts effectDuration, so that much is taken off the later wait. For
      // example, a remaining 5 with effectDuration 2 leaves a 3-second wait, and a remaining 1
      // goes negative and skips the wait.
      remainingDuration -= effectDuration;
      for (float time = 0; time < effectDuration; time += Time.deltaTime) {
        // Evaluates the curve at the elapsed seconds and multiplies the prefab's intensity by it,
        // once per frame.
        effectLightInstance.intensity = intensity * effectLightCurve.Evaluate(Mathf.Clamp(time, 0, effectDuration));  
        yield return null;
      }

      if (Application.isPlaying) {
        Destroy(effectLightInstance.gameObject);
      } else {
        DestroyImmediate(effectLightInstance.gameObject);
      }
    }
    
    if (remainingDuration > 0) {
      yield return new WaitForSeconds(remainingDuration);
    }
    
    loopHandle?.Stop();
    foreach (ParticleSystem particle in explosionParticles.color1) {
      particle.Stop();
    }
    foreach (ParticleSystem particle in explosionParticles.color2) {
      particle.Stop();
    }
    
    Destroy(explosionParticles);
    
    // Gives stopped particles time to fade before the container is destroyed.
    if (effectStopDuration > 0) {
      yield return new WaitForSeconds(effectStopDuration);  
    }

    if (Application.isPlaying) {
      Destroy(fireworksObject);  
    } else {
      DestroyImmediate(fireworksObject);
    }
    
    
  }
}
