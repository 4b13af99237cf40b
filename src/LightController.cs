/*
 * Switches a group of child lights, volumetric beams and mesh materials on and off together,
 * either at once or with a timed fade. Awake records each light with its starting intensity, puts
 * everything in the off state and registers with ObjectEventManager; eventStart then applies
 * custom colors and takes on the park's current lights state. Every public switch goes through
 * setOn, which combines the requested state with the enabled, forced and broken flags, stores the
 * result in isOn and raises OnStatusChanged. The fade runs as a coroutine that lerps light
 * intensity and the _LightDimming shader value each frame and raises OnPropertiesChanged on every
 * step.
 */
using System.Collections;
using UnityEngine;
using VLB;

public class LightController : MonoBehaviour, IStartEvent, IEventedObject, ILightEffect
{
    [Tooltip("Should this have a fade animation when getting turned on/off?")]
    public bool animateOnTurnOnOff = true;

    public bool useCustomColors;

    [OnlyVisibleIf("useCustomColors", true)]
    public int customColorSlot;

    public delegate void OnStatusChangedHandler(bool isOn);

    public delegate void OnPropertiesChangedHandler();
    
    /// <summary>
    /// Pairs each light with the intensity it had in Awake, which both the instant switch and the
    /// fade use as the fully-on value.
    /// </summary>
    private struct LightInstance
    {
        public Light light;
        public float intensity;
    }

    private LightInstance[] lightInstances;
    private VolumetricLightBeam[] lightBeams;
    private MaterialPropertyBlock materialPropertyBlock;
    private bool isOn;
    /// <summary>
    /// The last requested state, or true while forced, kept so setEnabled and setIsBroken can
    /// re-evaluate without the caller repeating the request.
    /// </summary>
    private bool shouldBeOn;
    private bool isEnabled = true;
    private bool isEnabledForce;
    private bool isBroken;
    private static int lightDimmingID = Shader.PropertyToID("_LightDimming");

    /// <summary>
    /// Fade length in seconds when positive; -1, or any value of zero or less, selects the default
    /// 1.5 s on and 0.5 s off fades plus a random start delay.
    /// </summary>
    private float fixedDuration = -1;

    public event OnStatusChangedHandler OnStatusChanged;
    public event OnPropertiesChangedHandler OnPropertiesChanged;
    
    /// <summary>
    /// Handle of the running fade, kept so a new switch can stop it before starting another.
    /// </summary>
    private Coroutine animateIsOnCoroutine;

    private CustomColors customColors;

    private GameController gameController => GameController.Instance;
    private SerializedMonoBehaviour smb;
    private ChunkedMesh chunkedMesh;

    private void Awake()
    {
        this.smb = this.GetComponentInParent<SerializedMonoBehaviour>();
        Light[] lights = GetComponentsInChildren<Light>();
        this.lightInstances = new LightInstance[lights.Length];
        for (int i = 0; i < lights.Length; i++)
        {
            LightInstance instance = new LightInstance();
            instance.light = lights[i];
            instance.intensity = lights[i].intensity;
            // Lights, beams and the dimming value are set to off by hand here because the
            // setOn(false) call below changes nothing visible.
            instance.light.enabled = false;
            this.lightInstances[i] = instance;
        }

        this.lightBeams = GetComponentsInChildren<VolumetricLightBeam>();
        foreach (VolumetricLightBeam lightBeam in this.lightBeams) lightBeam.enabled = false;

        // One property block is reused for every renderer; GetPropertyBlock first copies that
        // renderer's existing values into it, so only _LightDimming is changed.
        this.materialPropertyBlock = new MaterialPropertyBlock();

        MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer meshRenderer in meshRenderers)
        {
            meshRenderer.GetPropertyBlock(this.materialPropertyBlock);
            // 1 is the unlit value of _LightDimming; setOn writes 0 when lit.
            this.materialPropertyBlock.SetFloat(lightDimmingID, 1f);
            meshRenderer.SetPropertyBlock(this.materialPropertyBlock);
        }

        chunkedMesh = GetComponentInParent<ChunkedMesh>();

        // isOn already defaults to false, so this returns early and only records shouldBeOn.
        this.setOn(false);

        ObjectEventManager.add(this);
    }

    public void eventStart()
    {
        if (this.useCustomColors)
        {
            this.customColors = GetComponentInParent<CustomColors>();
            // With no CustomColors above this object the field stays null and
            // onCustomColorsChanged below does nothing.
            if (this.customColors != null) this.customColors.OnColorsChanged += this.onCustomColorsChanged;

            // Applies the current colors once, since the subscription only fires on later changes.
            this.onCustomColorsChanged();
        }

        if (gameController != null)
        {
            this.gameController.park.addLightController(this);

            // Takes on the park's current lights state; without a game controller the object stays
            // off as Awake left it.
            this.setOn(this.gameController.park.lightsAreOn);
        }
    }

    public void enableFixedDuration(float duration)
    {
        this.fixedDuration = duration;
    }

    public void disableFixedDuration()
    {
        this.fixedDuration = -1;
    }

    private void OnDestroy()
    {
        // With no game controller, or while quitting, all unsubscribing and unregistering is
        // skipped.
        if (gameController == null || gameController.isQuittingGame) return;
        
        if (this.customColors != null) this.customColors.OnColorsChanged -= this.onCustomColorsChanged;

        this.gameController.park.removeLightController(this);

        ObjectEventManager.remove(this);
    }

    public void setForceEnabled(bool value)
    {
        this.isEnabledForce = value;
        // The flag is also passed as the requested state, so setting it lights the object even
        // when disabled, and clearing it requests off rather than restoring an earlier request.
        this.setOn(this.isEnabledForce);
    }

    public void setEnabled(bool value)
    {
        this.isEnabled = value;
        // Re-evaluates with the remembered request, so re-enabling restores whatever was last
        // asked for.
        this.setOn(this.shouldBeOn);
    }

    public void setIsBroken(bool value)
    {
        this.isBroken = value;
        this.setOn(this.shouldBeOn);
    }

    private void onCustomColorsChanged()
    {
        if (this.customColors != null)
        {
            foreach (var lightInstance in lightInstances)
            {
                var colors = customColors.getColors();
                // A slot past the end of the color array leaves the light's color unchanged; the
                // foreach copy of the struct still works because light is a reference.
                if (this.customColorSlot < colors.Length) lightInstance.light.color = colors[this.customColorSlot];
            }
        }
    }

    private bool isVisible(MeshRenderer meshRenderer)
    {
        // Without a ChunkedMesh parent the renderer's own visibility decides; with one, the passed
        // renderer is ignored and any visible instanced chunk counts.
        if (chunkedMesh == null)
        {
            return meshRenderer.isVisible;
        }

        foreach (var instancedChunkHandle in chunkedMesh.instancedChunkHandles)
        {
            if (instancedChunkHandle.instancedChunkData.instancedChunk.isVisible) return true;
        }

        return false;
    }

    public void setOn(bool value)
    {
        this.shouldBeOn = value || this.isEnabledForce;

        // && binds tighter than ||, so this is (requested and enabled) or forced, vetoed by
        // broken. For example, requested true, disabled and not forced gives off while shouldBeOn
        // stays true, so a later setEnabled(true) turns it on.
        bool isOn = (value && this.isEnabled || this.isEnabledForce) && !this.isBroken;

        // An unchanged result returns before any renderer is touched or OnStatusChanged is raised.
        if (this.isOn == isOn) return;

        this.isOn = isOn;

        MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();
        // With no child mesh renderers nothing visible changes, but isOn is still updated and the
        // event still fires.
        if (meshRenderers != null && meshRenderers.Length > 0)
        {
            // Broken objects, objects whose first renderer or chunk is off screen, and objects
            // with animation turned off switch instantly; only the first renderer is checked.
            if (this.isBroken || !this.isVisible(meshRenderers[0]) || !this.animateOnTurnOnOff)
            {
                foreach (LightInstance lightInstance in this.lightInstances)
                {
                    if (lightInstance.light != null)
                    {
                        lightInstance.light.enabled = this.isOn;
                        // Restores the Awake intensity, since the fade writes light.intensity
                        // directly.
                        lightInstance.light.intensity = lightInstance.intensity;
                    }
                }

                foreach (var meshRenderer in meshRenderers)
                {
                    if (meshRenderer != null)
                    {
                        meshRenderer.GetPropertyBlock(this.materialPropertyBlock);
                        this.materialPropertyBlock.SetFloat(lightDimmingID, this.isOn ? 0f : 1f);
                        meshRenderer.SetPropertyBlock(this.materialPropertyBlock);
                    }
                }

                foreach (var lightBeam in lightBeams)
                {
                    if (lightBeam != null)
                    {
                        // Beams stay off on preview objects even when lit.
                        lightBeam.enabled = this.isOn && (this.smb == null || !this.smb.isPreview);
                    }
                }
            }
            else
            {
                // Stops any running fade so two coroutines never write intensity and dimming at
                // the same time.
                if (this.animateIsOnCoroutine != null) this.StopCoroutine(this.animateIsOnCoroutine);
                this.animateIsOnCoroutine = this.StartCoroutine(this.animateIsOn(this.isOn, meshRenderers));
            }
        }

        this.OnStatusChanged?.Invoke(this.isOn);
    }

    private IEnumerator animateIsOn(bool value, MeshRenderer[] meshRenderers)
    {
        if (this.fixedDuration <= 0f)
        {
            // Random.Range with int arguments returns 0 to 19, so the delay is 0 to 1.9 s in 0.1 s
            // steps; a roll of 7 waits 0.7 s, so lights switched in the same frame start at
            // different times.
            yield return new WaitForSeconds((Random.Range(0, 20) * 100) / 1000f);
        }

        // Lights and beams are enabled before a fade-in so the rising intensity shows; after a
        // fade-out they are disabled only once intensity has reached zero.
        if (value)
        {
            for (int i = 0; i < this.lightInstances.Length; i++)
            {
                this.lightInstances[i].light.enabled = true;
            }

            for (int i = 0; i < this.lightBeams.Length; i++)
            {
                this.lightBeams[i].enabled = this.smb == null || !this.smb.isPreview;
            }
        }

        float t = 0;
        float duration = 1.5f;
        if (!value) duration = 0.5f;
        if (this.fixedDuration > 0) duration = this.fixedDuration;
        while (t < 1)
        {
            // Clamp01 makes the last step land exactly on 1, so the final frame writes the exact
            // end values; with a 0.5 s duration and 0.02 s frames t grows by 0.04 and finishes in
            // 25 frames.
            t = Mathf.Clamp01(t + Time.deltaTime / duration);

            for (int i = 0; i < this.lightInstances.Length; i++)
            {
                LightInstance instance = this.lightInstances[i];
                float intensityStart = 0;
                float intensityEnd = instance.intensity;
                if (!value)
                {
                    intensityStart = instance.intensity;
                    intensityEnd = 0;
                }

                // Current intensity is not read back: each step is computed from 0 and the Awake
                // value, so a fade that replaces an interrupted one starts from the full start
                // value.
                instance.light.intensity = Mathf.Lerp(intensityStart, intensityEnd, t);
            }

            float dimmingStart = 1;
            float dimmingEnd = 0;
            if (!value)
            {
                dimmingStart = 0;
                dimmingEnd = 1;
            }

            // Dimming goes from 1 to 0 when turning on and from 0 to 1 when turning off, the
            // reverse of the intensity lerp.
            float lightDimming = Mathf.Lerp(dimmingStart, dimmingEnd, t);
            foreach (MeshRenderer meshRenderer in meshRenderers)
            {
                if (meshRenderer == null) continue;
                meshRenderer.GetPropertyBlock(this.materialPropertyBlock);
                this.materialPropertyBlock.SetFloat(lightDimmingID, lightDimming);
                meshRenderer.SetPropertyBlock(this.materialPropertyBlock);
            }
            
            this.OnPropertiesChanged?.Invoke();
            
            yield return null;
        }

        if (!value)
        {
            for (int i = 0; i < this.lightInstances.Length; i++)
            {
                this.lightInstances[i].light.enabled = false;
            }

            for (int i = 0; i < this.lightBeams.Length; i++)
            {
                this.lightBeams[i].enabled = false;
            }
        }
        
    }
}
