/*
 * Describes one timed lighting effect and writes its per-frame result into two shared arrays: a
 * per-group record of color, intensity and twinkle flag, and per-light instancing records. A group
 * picks the effect whose start-to-end window holds the current loop time and calls
 * fillDataStreams. getColor takes the color either from the effect's own field or from one of the
 * sequence's custom color slots. Each array entry is read into a local, changed and stored back at
 * the same index.
 */
using System;
using UnityEngine;

[Serializable]
public class LightSequenceEffect
{
    public enum ColorType
    {
        /// <summary>
        /// Fixed means the effect's own color is used; the other members' numeric values double as
        /// indices into the sequence's customColors array (see getColor).
        /// </summary>
        Fixed = 100,
        CustomColor0 = 0,
        CustomColor1 = 1,
        CustomColor2 = 2,
        CustomColor3 = 3,
    }

    public enum EffectType
    {
        OnOff = 0,
        Fade = 1,
        Twinkle = 2,
    }
    
    public float startTime;

    public float duration;

    public ColorType colorType = ColorType.Fixed;
    	
    public Color color = Color.white;
    
    public float intensity = 1F;
    
    public EffectType effectType;
    
    public int effectRepetitions;

    public AnimationCurve fadeCurve;
    
    /// <summary>
    /// Setting endTime keeps startTime and changes duration: startTime 2 and endTime 5 give
    /// duration 3.
    /// </summary>
    public float endTime {
        get { return startTime + duration; }
        set { duration = value - startTime; }
    }
    

    public LightSequenceEffect() { }
    
    /// <summary>
    /// Copies every setting. The fade curve is rebuilt from the source's keys as a new
    /// AnimationCurve, so editing one copy's curve leaves the other alone; a null curve stays null.
    /// </summary>
    public LightSequenceEffect(LightSequenceEffect effect) {
        this.startTime = effect.startTime;
        this.duration = effect.duration;
		
        this.colorType = effect.colorType;
        this.color = effect.color;
        this.intensity = effect.intensity;

        this.effectType = effect.effectType;
        this.effectRepetitions = effect.effectRepetitions;
        if (effect.fadeCurve != null) {
            this.fadeCurve = new AnimationCurve(effect.fadeCurve.keys);
        }
    }


    public void fillDataStreams(LightSequence lightSequence, LightSequenceGroup group, float time, float deltaTime, int frameCount, LightSequence.LightInstancingData[] instancingData, LightSequence.LightEffectGroupData[] effectGroupData)
    {
        var effectGroup = effectGroupData[group.index];

        effectGroup._Color = getColor(lightSequence);
        effectGroup._Intensity = intensity;
        // The twinkle flag is 1 only for Twinkle effects, so a group switching to another effect
        // type has it cleared.
        effectGroup.twinkle = effectType == EffectType.Twinkle ? 1 : 0;
        
        switch (effectType){
            case EffectType.OnOff:
                // OnOff keeps full alpha for the whole window; the group falls to alpha 0 only
                // once no effect covers the time.
                effectGroup._Color.w = 1;
                break;
            
            case EffectType.Fade:
                // normalized time over duration of phase; t={0,1}
                float singleFadeDuration = duration / (effectRepetitions+1);
                // The curve plays effectRepetitions+1 times over the window. With duration 4 and
                // effectRepetitions 1, each fade lasts 2, and at startTime+3 the value is (3 % 2)
                // / 2 = 0.5.
                float t = ((time - startTime) % singleFadeDuration) / singleFadeDuration;

                // Calculate alpha by evaluating selected AnimationCurve
                effectGroup._Color.w = fadeCurve.Evaluate(t);
                break;
            
            case EffectType.Twinkle:
                foreach (var light in group.lights){

                    float singleCycleDuration = duration / (effectRepetitions+1);
                    // Each light's phase is shifted by its randomValue times the cycle length, so
                    // the lights are out of step. The phase uses the loop time itself, not time
                    // since startTime. With cycle 2, randomValue 0.25 and time 1, the result is (1
                    // + 0.5) % 2 / 2 = 0.75.
                    float tTwinkle = ((time + light.randomValue * singleCycleDuration) % singleCycleDuration) / singleCycleDuration;

                    var lightData = instancingData[light.index];
                    lightData.twinkleIntensity = tTwinkle;
                    instancingData[light.index] = lightData;
                }
                break;
        }

        effectGroupData[group.index] = effectGroup;
    }

    public Color getColor(LightSequence lightSequence)
    {
        if (colorType != ColorType.Fixed)
        {
            var index = (int)colorType;
            // A null customColors array or an index past its end falls back to the effect's own
            // color.
            if (lightSequence.customColors != null && index < lightSequence.customColors.Length)
            {
                return lightSequence.customColors[index];
            }
        }

        return color;
    }
}
