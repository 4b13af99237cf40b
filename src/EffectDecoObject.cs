/*
 * Lets a decoration act as a timed effect on an effect box timeline. While an entry runs, it
 * inverts the object's default on/off state across its GameObjects, behaviours, particle emission,
 * light controllers and door, and fades its Light components out or in at both ends. linkEffectBox
 * puts the object under effect-box control and applies the default state. unlinkEffectBox releases
 * that control once the last box is gone. Each execution is a coroutine wrapped in an
 * EffectRunner.ExecutionHandle; starting one aborts any still tracked, and an abort snaps
 * everything back to the default state. Light intensities recorded in Awake are the values that
 * fades and resets return to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EffectDecoObject : MonoBehaviour, IEffect, ISeekableEffect, IResizableEffect
{
    /// <summary>
    /// minDuration and maxDuration are the bounds applied by clampDuration to an entry's duration.
    /// </summary>
    [Range(0.5f, 5)]
    public float minDuration = 0.5f;
    
    [Range(0.5f, 600)]
    public float maxDuration = 600f;

    /// <summary>
    /// Applied to an entry once, in initializeOnFirstAssignment.
    /// </summary>
    [Range(0.5f, 5)]
    public float defaultDuration = 1f;
    
    /// <summary>
    /// Filled in the inspector, through addLightController, or replaced with the fence's child
    /// controllers in onFenceInitialized.
    /// </summary>
    [SerializeField]
    private List<LightController> lightControllers = new List<LightController>();
    [SerializeField]
    private List<GameObject> gameObjects = new List<GameObject>();
    [SerializeField]
    private List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
    [SerializeField]    
    private List<ParticleSystem> particleSystems = new List<ParticleSystem>();
    
    /// <summary>
    /// Upper bound for each light fade. executeRoutine uses the smaller of this and half the
    /// remaining wait, so a fade out and a fade in always fit inside the entry.
    /// </summary>
    [Header("Lights")]
    [SerializeField]
    private float lightFadeDuration = 0.2f;

    [SerializeField]
    private List<Light> lights = new List<Light>();

    public delegate void OnDefaultEnabledChanged(bool enabled);
    
    public event OnDefaultEnabledChanged onDefaultEnabledChanged;

    public CustomParticleSystemSettings customParticleSystemSettings { get; private set; }

    //the handles of linked effect boxes
    private List<EffectBoxHandle> effectBoxHandles;
    
    private IEffectDecoObjectProperties __effectObject;

    /// <summary>
    /// Fetched lazily and cached. Callers dereference it without a null check, so the GameObject is
    /// expected to carry an IEffectDecoObjectProperties component.
    /// </summary>
    private IEffectDecoObjectProperties effectObject
    {
        get
        {
            if (__effectObject == null)
            {
                __effectObject = GetComponent<IEffectDecoObjectProperties>();
            }

            return __effectObject;
        }
    }

    private BuildableObject __buildableObject;

    private BuildableObject buildableObject
    {
        get
        {
            if (__buildableObject == null)
            {
                __buildableObject = GetComponent<BuildableObject>();
            }

            return __buildableObject;
        }
    }

    /// <summary>
    /// Created on the first execution. Handles leave it in onComplete.
    /// </summary>
    private List<EffectRunner.ExecutionHandle> executionHandles;

    [SerializeField]
    private Fence fence;
    [SerializeField]
    private Door door;

    /// <summary>
    /// Stays null when there are no lights. Every loop that indexes it runs over lights.Count, so
    /// none of them touch it in that case.
    /// </summary>
    private float[] defaultLightIntensities;

    /// <summary>
    /// Records light intensities before any fade can change them, because these values are the
    /// targets of every later fade and reset.
    /// </summary>
    private void Awake()
    {
        if (fence != null) fence.onFenceInitialized += onFenceInitialized;
        
        if (lights.Count > 0)
        {
            defaultLightIntensities = new float[lights.Count];
            
            for (int i = 0; i < lights.Count; i++)
            {
                defaultLightIntensities[i] = lights[i].intensity;
            }
        }

        customParticleSystemSettings = GetComponent<CustomParticleSystemSettings>();
    }

    /// <summary>
    /// Tells each linked box that this object is gone, then force-aborts running executions. It
    /// iterates over an array snapshot so the loop is unaffected if aborting removes handles from
    /// the list.
    /// </summary>
    private void OnDestroy()
    {
        if (effectBoxHandles != null)
        {
            foreach (EffectBoxHandle handle in effectBoxHandles)
            {
                handle.effectBox.onLinkedObjectDestroyed(this);
            }
        }

        if (executionHandles != null && executionHandles.Count > 0)
        {
            foreach (EffectRunner.ExecutionHandle controller in executionHandles.ToArray())
            {
                controller.forceAbort();
            }
        }

        if (fence != null) fence.onFenceInitialized -= onFenceInitialized;
    }

    private void onFenceInitialized()
    {
        // Unity's list overload overwrites lightControllers with the controllers found under the
        // fence.
        fence.GetComponentsInChildren(lightControllers);
    }

    /// <summary>
    /// Per-entry size for the custom particle settings. A value of 0 means unset: it is skipped
    /// when serializing and ignored by executeRoutine.
    /// </summary>
    public class Settings : EffectEntry.AbstractSettings
    {
        public delegate void OnSizeChangedHandler();

        public event OnSizeChangedHandler onSizeChanged;
        
        [Serialized]
        [DontSerializeIfValue(0)]
        public float size { get; private set; }

        /// <summary>
        /// Raises onSizeChanged only when the value actually differs.
        /// </summary>
        public void setSize(float size)
        {
            if (this.size != size)
            {
                this.size = size;
                onSizeChanged?.Invoke();
            }
        }
        
        /// <summary>
        /// The copy carries only the size; subscribers to onSizeChanged are not carried over.
        /// </summary>
        public override EffectEntry.AbstractSettings copy()
        {
            return new Settings
            {
                size = size
            };
        }
    }

    /// <summary>
    /// Any seek time is accepted. executeRoutine shortens the wait by the seek time instead.
    /// </summary>
    public bool canSeekTo(EffectEntry effectEntry, float time)
    {
        return true;
    }

    /// <summary>
    /// Every tracked execution is aborted, newest first, before the new one is created. Their
    /// onAbort restores the default state before the new routine takes over.
    /// </summary>
    public EffectRunner.ExecutionHandle seekToAndExecute(EffectEntry effectEntry, float seekTime)
    {
        if (executionHandles == null)
        {
            executionHandles = new List<EffectRunner.ExecutionHandle>();
        }
        else
        {
            for (int i = executionHandles.Count - 1; i >= 0; i--)
            {
                executionHandles[i].abort();
            }
        }
        
        EffectRunner.ExecutionHandle handle = new EffectRunner.ExecutionHandle(this, 
            executeRoutine(effectEntry, seekTime), true);

        handle.onAbort += onAbort;
        handle.onComplete += onComplete;

        executionHandles.Add(handle);
        
        return handle;
    }

    public EffectRunner.ExecutionHandle execute(EffectEntry effectEntry)
    {
        return seekToAndExecute(effectEntry, 0);
    }

    /// <summary>
    /// Restores the default state at once, without fades. When the default is on, lights go back to
    /// the intensities recorded in Awake.
    /// </summary>
    private void onAbort(EffectRunner.ExecutionHandle handle)
    {
        if (!effectObject.getEffectDefaultEnabled())
        {
            disableComponents();

            foreach (Light l in lights)
            {
                l.enabled = false;
            }
        }
        else
        {
            enableComponents();

            for (int i = 0; i < lights.Count; i++)
            {
                lights[i].enabled = true;
                lights[i].intensity = defaultLightIntensities[i];
            }
        }
    }

    /// <summary>
    /// Runs for both successful and unsuccessful completion.
    /// </summary>
    private void onComplete(EffectRunner.ExecutionHandle handle, bool successful)
    {
        executionHandles.Remove(handle);
    }

    /// <summary>
    /// The door is optional. When a door is present, it is opened along with the other components.
    /// </summary>
    private void enableComponents()
    {
        foreach (GameObject gameObject in gameObjects)
        {
            gameObject.SetActive(true);
        }

        foreach (MonoBehaviour behaviour in behaviours)
        {
            behaviour.enabled = true;
        }

        foreach (ParticleSystem particleSystem in particleSystems)
        {
            ParticleSystem.EmissionModule emission = particleSystem.emission;
            emission.enabled = true;
        }

        foreach (LightController lc in lightControllers)
        {
            lc.setForceEnabled(true);
            lc.setEnabled(true);
        }
        
        door?.manualOpen();
    }

    private void disableComponents()
    {
        foreach (GameObject gameObject in gameObjects)
        {
            gameObject.SetActive(false);
        }

        foreach (MonoBehaviour behaviour in behaviours)
        {
            behaviour.enabled = false;
        }

        foreach (ParticleSystem particleSystem in particleSystems)
        {
            ParticleSystem.EmissionModule emission = particleSystem.emission;
            emission.enabled = false;

            // While a game is loading, particles already emitted are cleared so that a disabled
            // system shows nothing.
            if (GameController.Instance.isLoadingGame)
            {
                particleSystem.Clear(true);
            }
        }

        foreach (LightController lc in lightControllers)
        {
            lc.setForceEnabled(false);
            lc.setEnabled(false);
        }
        
        door?.manualClose();
    }

    /// <summary>
    /// Starts from each light's current intensity, so a fade that begins mid-level continues from
    /// there. InverseLerp(fadeTime, 0, remaining) rises from 0 to 1. For example, with fadeTime 0.2
    /// and 0.15 remaining, intensities are a quarter of the way to their defaults.
    /// </summary>
    private IEnumerator fadeLightsOn(float fadeTime)
    {
        float remainingTime = fadeTime;

        float[] startLightIntensities = new float[lights.Count];

        for (int j = 0; j < lights.Count; j++)
        {
            lights[j].enabled = true;
            startLightIntensities[j] = lights[j].intensity;
        }

        foreach (Light l in lights)
        {
            l.enabled = true;
        }

        while (remainingTime > 0)
        {
            remainingTime -= Time.deltaTime;
            float invLerpValue = Mathf.InverseLerp(fadeTime, 0f, remainingTime);

            for (int j = 0; j < lights.Count; j++)
            {
                lights[j].intensity = Mathf.Lerp(startLightIntensities[j], defaultLightIntensities[j], invLerpValue);
            }

            yield return null;
        }

        // Sets the exact defaults, including when fadeTime is 0 and the loop never runs.
        for (int j = 0; j < lights.Count; j++)
        {
            lights[j].intensity = defaultLightIntensities[j];
        }
    }

    /// <summary>
    /// Scales down from the recorded default rather than from the current intensity. InverseLerp(0,
    /// fadeTime, remaining) falls from 1 to 0, after which lights are zeroed and disabled.
    /// </summary>
    private IEnumerator fadeLightsOff(float fadeTime)
    {
        float remainingTime = fadeTime;

        while (remainingTime > 0)
        {
            remainingTime -= Time.deltaTime;
            float invLerpValue = Mathf.InverseLerp(0f, fadeTime, remainingTime);

            for (int j = 0; j < lights.Count; j++)
            {
                lights[j].intensity = invLerpValue * defaultLightIntensities[j];
            }

            yield return null;
        }

        foreach (Light l in lights)
        {
            l.intensity = 0f;
            l.enabled = false;
        }
    }

    public IEnumerator executeRoutine(EffectEntry effectEntry, float seekTime)
    {
        // The wait is the entry duration minus any seek. If nothing remains, the routine ends
        // without touching any component.
        float waitDuration = effectEntry.duration;

        if (seekTime > 0)
        {
            waitDuration -= seekTime;
        }

        if (waitDuration <= 0) yield break;

        // For example, a 1 s entry seeked to 0.7 leaves 0.3. The fade is min(0.2, 0.15) = 0.15,
        // the two fades consume the full 0.3, and the WaitForSeconds step is skipped.
        float fadeTime = Mathf.Min(lightFadeDuration, waitDuration / 2);

        //update the size of the particle systems
        if (effectEntry.settings is Settings settings && settings.size != 0f)
        {
            customParticleSystemSettings?.setValueVolatile(settings.size);
        }

        // Light controllers get the same fade time, so they switch in step with the Light fades.
        foreach (LightController c in lightControllers)
        {
            c.enableFixedDuration(fadeTime);
        }

        IEnumerator fadeRoutine;

        // Default on: everything is switched off and the lights fade out for the entry, then fade
        // back in and everything is switched on. The else branch is the mirror image for objects
        // that default to off.
        if (effectObject.getEffectDefaultEnabled())
        {
            disableComponents();

            if (lights.Count > 0)
            {
                // Both fades are subtracted up front, because they are played inside the entry's
                // duration.
                waitDuration -= fadeTime * 2;
                fadeRoutine = fadeLightsOff(fadeTime);

                while (fadeRoutine.MoveNext())
                {
                    yield return fadeRoutine.Current;
                }
            }

            // Waits shorter than a millisecond are skipped rather than yielding a WaitForSeconds.
            if (waitDuration > 0.001f)
            {
                yield return new WaitForSeconds(waitDuration);
            }

            if (lights.Count > 0)
            {
                fadeRoutine = fadeLightsOn(fadeTime);

                while (fadeRoutine.MoveNext())
                {
                    yield return fadeRoutine.Current;
                }
            }

            enableComponents();
        }
        else
        {
            enableComponents();

            if (lights.Count > 0)
            {
                waitDuration -= fadeTime * 2;
                fadeRoutine = fadeLightsOn(fadeTime);

                while (fadeRoutine.MoveNext())
                {
                    yield return fadeRoutine.Current;
                }
            }

            if (waitDuration > 0.001f)
            {
                yield return new WaitForSeconds(waitDuration);
            }

            if (lights.Count > 0)
            {
                fadeRoutine = fadeLightsOff(fadeTime);

                while (fadeRoutine.MoveNext())
                {
                    yield return fadeRoutine.Current;
                }
            }

            disableComponents();
        }
    }

    /// <summary>
    /// Register a new effect box that controls this effect
    /// </summary>
    /// <param name="effectBox">the effect box to register</param>
    public EffectBoxHandle linkEffectBox(EffectBox effectBox)
    {
        // Each call adds a new handle to the list. The object stays under effect-box control until
        // the list empties in unlinkEffectBox.
        if (effectBoxHandles == null)
        {
            effectBoxHandles = new List<EffectBoxHandle>();
        }

        EffectBoxHandle handle = new EffectBoxHandle(effectBox);
        
        effectBoxHandles.Add(handle);

        foreach (LightController c in lightControllers)
        {
            // Light controllers get a fixed 0.5 s duration while linked. The last unlink turns
            // this off again.
            c.enableFixedDuration(0.5f);
        }
        
        // Marks the door for manual control while linked. The last unlink closes the door and
        // clears this flag.
        if (door != null) door.manualControl = true;

        // Applies the default state at once, so the object sits at its resting state between
        // executions.
        if (!effectObject.getEffectDefaultEnabled())
        {
            disableComponents();

            foreach (Light l in lights)
            {
                l.enabled = false;
            }
        }
        else
        {
            enableComponents();

            for (int i = 0; i < lights.Count; i++)
            {
                lights[i].intensity = defaultLightIntensities[i];
                lights[i].enabled = true;
            }
        }
        
        return handle;
    }

    /// <summary>
    /// Unregister an effect box that no longer controls this effect
    /// </summary>
    /// <param name="effectBoxHandle">the handle of the effect box</param>
    public void unlinkEffectBox(EffectBoxHandle effectBoxHandle)
    {
        if (effectBoxHandles == null) return;
        
        effectBoxHandles.Remove(effectBoxHandle);

        // Everything below runs only when the last linked box is removed.
        if (effectBoxHandles.Count == 0)
        {
            if (customParticleSystemSettings != null)
            {
                // Re-applies the stored value as the volatile one, undoing any size set by an
                // entry.
                customParticleSystemSettings.setValueVolatile(customParticleSystemSettings.getValue());
            }

            effectBoxHandles = null;

            // With the default off, components and lights are switched on at their recorded
            // intensities on release.
            if (!effectObject.getEffectDefaultEnabled())
            {
                enableComponents();

                for (int i = 0; i < lights.Count; i++)
                {
                    lights[i].intensity = defaultLightIntensities[i];
                    lights[i].enabled = true;
                }

                effectObject.setEffectDefaultEnabled(false);
            }

            foreach (LightController c in lightControllers)
            {
                c.disableFixedDuration();
            }

            // The door is closed and handed back from manual control.
            if (door != null)
            {
                door.manualClose();
                door.manualControl = false;
            }
        }
    }

    public SerializedMonoBehaviour getEffectBehaviour()
    {
        return GetComponent<SerializedMonoBehaviour>();
    }

    public AbstractEditorPanel createEditorPanel(EffectEntry effectEntry, RectTransform parentRectTransform)
    {
        DecoEffectEditorPanel panel = Instantiate(UIAssetManager.Instance.decoEffectEditorPanel, parentRectTransform);
        panel.setEffectEntry(effectEntry);
        return panel;
    }

    /// <summary>
    /// A new entry starts at defaultDuration, which EffectEntry.setEffect calls only for a first,
    /// non-copied assignment.
    /// </summary>
    public void initializeOnFirstAssignment(EffectEntry effectEntry)
    {
        effectEntry.setDuration(defaultDuration);
    }

    public string getName(EffectEntry effectEntry)
    {
        return buildableObject?.getName();
    }

    public interface IEffectDecoObjectProperties
    {
        bool getEffectDefaultEnabled();

        void setEffectDefaultEnabled(bool enabled);
    }

    public bool getDefaultEnabled()
    {
        return effectObject.getEffectDefaultEnabled();
    }

    /// <summary>
    /// Does nothing when the value is unchanged. Otherwise it stores the value, applies the state
    /// immediately without fades, and raises onDefaultEnabledChanged.
    /// </summary>
    public void setDefaultEnabled(bool enabled)
    {
        if (effectObject.getEffectDefaultEnabled() != enabled)
        {
            effectObject.setEffectDefaultEnabled(enabled);
        
            if (enabled)
            {
                enableComponents();

                for (int i = 0; i < lights.Count; i++)
                {
                    lights[i].intensity = defaultLightIntensities[i];
                    lights[i].enabled = true;
                }
            }
            else
            {
                disableComponents();

                foreach (Light l in lights)
                {
                    l.enabled = false;
                }
            }

            onDefaultEnabledChanged?.Invoke(enabled);
        }
    }

    public void addLightController(LightController lightControllers)
    {
        this.lightControllers.Add(lightControllers);
    }

    public void addParticleSystem(ParticleSystem particleSystem)
    {
        particleSystems.Add(particleSystem);
    }

    public Sprite getSprite(EffectEntry effectEntry)
    {
        // The light icon is used for a PathAttachment or for any object with light controllers;
        // every other object gets the generic icon.
        return (effectObject is PathAttachment || lightControllers.Count > 0) ? UIAssetManager.Instance.effectIconLight : UIAssetManager.Instance.effectIconGeneric;
    }

    public bool canResizeEffect(EffectEntry effectEntry)
    {
        return true;
    }

    /// <summary>
    /// Limits durations to the inspector range, for example 700 becomes 600 with the default
    /// maxDuration.
    /// </summary>
    public float clampDuration(EffectEntry effectEntry, float duration)
    {
        return Mathf.Clamp(duration, minDuration, maxDuration);
    }
}
