/*
 * Holds an object's custom color slots, applies them through the base class, and saves and loads
 * them. On start, slots not restored from a save may receive a random saturated color, chosen per
 * slot option. setColors and setColor apply at once, while setColorsAndFade cross-fades from the
 * previous colors in a coroutine; each raises OnColorsChanged. Saves store only RGB per slot.
 * Loading accepts RGB lists or palette indices, and shifts slots for certain prefabs in old saves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = System.Object;


[DisallowMultipleComponent]
public class CustomColors : CustomColorsAbstract
{
    public delegate void OnColorsChangedHandler();

    /// <summary>
    /// Slot colors; most updates keep each slot's existing alpha, and serialization never writes
    /// alpha.
    /// </summary>
    [SerializeField] private Color[] customColors;

    /// <summary>
    /// Options exist for the first four slots only, so slots past index 3 are never randomized.
    /// </summary>
    public enum InitializationOption { IGNORE, RANDOMIZE_SATURATED };
    public InitializationOption slot0Initialization = InitializationOption.IGNORE;
    public InitializationOption slot1Initialization = InitializationOption.IGNORE;
    public InitializationOption slot2Initialization = InitializationOption.IGNORE;
    public InitializationOption slot3Initialization = InitializationOption.IGNORE;

    public event OnColorsChangedHandler OnColorsChanged;
    /// <summary>
    /// The running cross-fade is stopped before a new one starts, so two fades never drive the
    /// renderers at once.
    /// </summary>
    Coroutine fadeCoroutine;

    public override void eventStart()
    {
        // Randomization is skipped once deserialize has run, so loaded colors stay as saved.
        if (!isDeserialized)
        {
            if (customColors != null)
            {
                if (customColors.Length > 0)
                    initializeColor( 0, slot0Initialization );
                if (customColors.Length > 1)
                    initializeColor( 1, slot1Initialization );
                if (customColors.Length > 2)
                    initializeColor( 2, slot2Initialization );
                if (customColors.Length > 3)
                    initializeColor( 3, slot3Initialization );
            }
        }
        
        // The base call applies the colors to renderers, so it must come after initialization.
        base.eventStart();
    }

    /// <summary>
    /// Replaces the slot's RGB with a random saturated color and restores its previous alpha;
    /// IGNORE leaves the slot untouched.
    /// </summary>
    private void initializeColor(int slot, InitializationOption initializationOption)
    {
        if (initializationOption == InitializationOption.RANDOMIZE_SATURATED)
        {
            float alpha = customColors[slot].a;
            customColors[slot] = Utility.RandomSaturatedColor();
            customColors[slot].a = alpha;
        }
    }

    public override Color[] getColors()
    {
        // Returns the live array rather than a copy; writes into it reach renderers only on the
        // next apply.
        return customColors;            
    }

    public void setColors( Color[] customColors, bool keepAlpha = false )
    {
        // With keepAlpha false, the incoming alphas are replaced by the slots' current alphas.
        setColorsArray( customColors, keepAlpha );
        
        apply();
        if (OnColorsChanged != null)
            OnColorsChanged.Invoke();
    }

    public void setColorsAndFade( Color[] customColors )
    {
        // The snapshot must be a clone, because setColorsArray overwrites the same array in place
        // when lengths match.
        Color[] oldColors = (Color[]) this.customColors?.Clone();
        setColorsArray(customColors);

        if (fadeCoroutine != null)
            StopCoroutine(fadeCoroutine);

        // The fade renders the colors itself, so apply is not called here; listeners are notified
        // at once, while renderers reach the final colors over about a quarter second.
        fadeCoroutine = StartCoroutine(crossFadeFromOldColors( oldColors ));
        if (OnColorsChanged != null)
            OnColorsChanged.Invoke();
    }

    /// <summary>
    /// Null input is ignored. When the length changes, the array is reallocated with default
    /// colors, whose alpha is 0. For example, going from 3 to 4 slots with keepAlpha false gives
    /// every slot alpha 0.
    /// </summary>
    private void setColorsArray( Color[] newColors, bool keepAlpha = false )
    {
        if (newColors != null)
        {
            if (this.customColors == null)
            {
                // With no previous array there are no alphas to keep, so the incoming alphas are
                // used.
                keepAlpha = true;
            }

            if (this.customColors == null || newColors.Length != this.customColors.Length)
            {
                this.customColors = new Color[newColors.Length];
            }

            for (int i = 0; i < newColors.Length; i++)
            {
                Color color = newColors[i];
                if (!keepAlpha)
                    color.a = this.customColors[i].a;
                this.customColors[i] = color;
            }
        }
    }

    /// <summary>
    /// Interpolates from the old colors to the current ones with Hermite easing, applying the
    /// blended colors each frame until t reaches 1.
    /// </summary>
    private IEnumerator crossFadeFromOldColors( Color[] oldColors )
    {
        var t = 0.0f;
        if (applyToTransform == null)
            applyToTransform = transform;

        var fadedColors = new Color[customColors.Length];
        while (t < 1)
        {
            // Unscaled time keeps the fade running while the game is paused. At 60 fps t gains
            // about 0.067 per frame, so it reaches 1 after roughly 15 frames.
            t = Mathf.Clamp01( t + Time.unscaledDeltaTime * 4 );

            for (int i = 0; i < fadedColors.Length; i++)
            {
                // Slots that had no old color show their final color immediately.
                if( i >= oldColors.Length )
                    fadedColors[i] = customColors[i];
                else
                    fadedColors[i] = Color.Lerp( oldColors[i], customColors[i], Mathfx.Hermite( 0,1,t ) );
            }
            
            // Applies the blended array directly, because apply would push the final colors. The
            // last iteration runs with t equal to 1 and leaves the final colors in place.
            CustomColorsUtility.recursiveApply(
                fadedColors,
                applyToTransform,
                forceApplyToAllMaterials,
                applyToParticleSystems,
                slotIndexOffset
            );
            yield return null;
        }
    }

    public void setColor(Color color, int colorIndex)
    {
        // An out-of-range index logs a warning and leaves every slot unchanged.
        if (colorIndex < 0 || colorIndex >= this.customColors.Length)
        {
            Debug.LogWarning("Tried to set custom color at index " + colorIndex + ", but object only has " + this.customColors.Length + " custom colors.");
            return;
        }

        // Only the RGB of the argument is used; the slot keeps its alpha.
        color.a = customColors[colorIndex].a;
        this.customColors[colorIndex] = color;
        apply();
        if( OnColorsChanged != null )
            OnColorsChanged.Invoke();
    }
    
    public override object doSerialize()
    {
        if( customColors == null )
            return null;

        // Each slot becomes an [r, g, b] float array.
        return customColors.Select( color => new float[3] { color.r,  color.g, color.b } ).ToArray();
    }

    /// <summary>
    /// Each value is either a list of three doubles (RGB) or a boxed long index into a palette.
    /// </summary>
    public override void doDeserialize(SerializationContext context, List<Object> values)
    {
        if (customColors == null || customColors.Length < values.Count)
        {
            // The array grows only when it is too short and is capped at four slots. For example,
            // six values with no array give four slots, all with alpha 0.
            customColors = new Color[Mathf.Min(4, values.Count)];
        }

        // special case for the window box planter, because the splitting of them
        // the custom color slot 0 needs to be shifted by 1, because the color at
        // slot 0 is moved to the wall
        int slotIndexOffsetSv45 = 0;
        if (context.header.savegameVersion < 46)
        {
            BuildableObject buildableObject = this.GetComponentInParent<BuildableObject>();
            if( buildableObject != null )
            {
                var prefab = buildableObject.getReferenceName();
                if( prefab == "FlowerVine01" ||
                    prefab == "PlanterFlowers01" ||
                    prefab == "PottedPlant01" ||
                    prefab == "Shrub05" ||
                    prefab == "WindowBox01" ||
                    prefab == "WindowBox02" ||
                    prefab == "WindowBox03" ||
                    prefab == "Shrub03" )
                {
                    slotIndexOffsetSv45 = 1;
                }
            }
        }
        
        var index = 0;
        foreach (var value in values)
        {
            if (value is List<System.Object>)
            {
                int slotIndex = index + slotIndexOffsetSv45;
                // With the offset at 1, a fourth RGB value maps to slot 4 of a four-slot array, so
                // loading ends there.
                if( slotIndex >= customColors.Length )
                {
                    return;
                }
                List<System.Object> colorValue = (List<System.Object>) value;
                // Values arrive as boxed doubles, so they are unboxed before narrowing; alpha is
                // read from the unshifted index.
                customColors[slotIndex] = new Color((float) (double) colorValue[0], (float) (double) colorValue[1], (float) (double) colorValue[2], customColors[index].a);
            }
            else
            {
                // Palette entries use the trees palette by default; this path ignores the slot
                // offset.
                BuildableObject buildableObject = this.GetComponentInParent<BuildableObject>();
                Palette palette = ScriptableSingleton<AssetManager>.Instance.treesPalette;
                HashSet<string> rockObjectsNotRocks = new HashSet<string>
                {
                    "FenceStoneHigh",
                    "FenceStoneLow",
                    "StoneArch",
                };
                // Rock objects and the listed stone prefabs take their colors from the rocks
                // palette instead.
                if (buildableObject is Rock || rockObjectsNotRocks.Contains( ScriptableSingleton<AssetManager>.Instance.resolvePrefabName( buildableObject.getPrefabType() ) ) )
                {
                    palette = ScriptableSingleton<AssetManager>.Instance.rocksPalette;
                }
                // The palette color replaces the whole slot, including alpha.
                customColors[index] = palette.colors[(long) value];
            }
            
            index += 1;
            // At most four values are read.
            if( index >= 4 )
            {
                return;
            }
        }
    }
}
