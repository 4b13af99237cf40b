/*
 * Holds a set of lights and a list of timed effects, and each frame chooses which effect drives
 * them. initialize records the group's slot and owners, points every light at this group and seeds
 * the group's record from the effect that ends latest. fillDataStreams is called with the loop
 * time. It keeps the previous frame's effect while the time is still inside that effect's window,
 * otherwise searches the list, then hands off to the chosen effect. Lights are pointed at this
 * group again whenever a different effect takes over.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LightSequenceGroup
{
    [HideInInspector]
    public List<int> lightIndizes = new List<int>();

    public List<LightSequenceEffect> effects = new List<LightSequenceEffect>();

    [NonSerialized]
    public List<LightSequenceLight> lights = new List<LightSequenceLight>();

    /// <summary>
    /// Cached so the list is searched only when the time leaves this effect's window.
    /// </summary>
    private LightSequenceEffect activeEffect;

    public int index { get; private set; }

    public LightSequence lightSequence { get; private set; }

    public LightSequenceLoop lightSequenceLoop { get; private set; }


    public void initialize(int index, LightSequence lightSequence, LightSequenceLoop lightSequenceLoop, LightSequence.LightInstancingData[] instancingData, LightSequence.LightEffectGroupData[] effectGroupData)
    {
        this.index = index;
        this.lightSequenceLoop = lightSequenceLoop;
        this.lightSequence = lightSequence;

        // Set color based on latest effect, as to act as a fallback in case the light wont be updated due to falling outside the runtime's culling volume
        LightSequenceEffect latestEffect = null;

        for (int i = 0; i < effects.Count; ++i){
            var effect = effects[i];
            // The strict comparison keeps the earlier effect when two end at the same time.
            if (latestEffect == null || effect.endTime > latestEffect.endTime)
            {
                latestEffect = effect;
            }
        }

        // With no effects, the lights are not pointed at this group and the group's record is left
        // as it was.
        if (latestEffect != null)
        {
            for (int i = 0; i < lights.Count; ++i)
            {
                lights[i].updateActiveGroup(this, instancingData);
            }

            var effectGroup = effectGroupData[index];
            effectGroup._Color = latestEffect.getColor(lightSequence);
            effectGroup._Intensity = latestEffect.intensity;
            effectGroup.twinkle = latestEffect.effectType == LightSequenceEffect.EffectType.Twinkle ? 1 : 0;
            effectGroupData[index] = effectGroup;
        }
    }

    public void fillDataStreams(float time, float deltaTime, int frameCount, LightSequence.LightInstancingData[] instancingData, LightSequence.LightEffectGroupData[] effectGroupData)
    {
        // Remembered so that a change of effect can be detected after the search.
        var currentEffect = activeEffect;
        
        // check wether we are running the same effect as in the last frame
        if (activeEffect == null || !(time >= activeEffect.startTime) || !(time < activeEffect.endTime))
        {
            // if not -> find new effect
            activeEffect = null;
            
            for (int i = 0; i < effects.Count; ++i)
            {
                var effect = effects[i];

                // The first match in list order wins when windows overlap. The end is exclusive,
                // so an effect ending at 5 hands over cleanly to one starting at 5.
                if (time >= effect.startTime && time < effect.endTime)
                {
                    activeEffect = effect;
                    break;
                }
            }   
        }

        if (activeEffect != null)
            activeEffect.fillDataStreams(lightSequence, this, time, deltaTime, frameCount, instancingData, effectGroupData);
        else
        {
            var effectGroup = effectGroupData[index];
            // With no effect active, only alpha is zeroed; color, intensity and twinkle keep their
            // last values.
            effectGroup._Color.w = 0;
            effectGroupData[index] = effectGroup;
        }

        // Lights take this group's index only when a new, non-null effect starts. If lights are
        // shared, each one's groupIndex names whichever group last switched effects.
        if (currentEffect != activeEffect && activeEffect != null)
        {
            for (int i = 0; i < lights.Count; ++i)
            {
                lights[i].updateActiveGroup(this, instancingData);
            }
        }
    }
}
