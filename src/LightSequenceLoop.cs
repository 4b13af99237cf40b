/*
 * Keeps a looping clock for a set of groups. tick advances the time by the scaled frame delta and
 * wraps it at duration, and resetTime restarts it at timeOffset. fillDataStreams passes the
 * current time to every group unless the loop is disabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LightSequenceLoop
{
    [HideInInspector]
    public List<int> groupIndizes = new List<int>();

    public bool enabled = true;

    public string name;

    public float duration = 1;

    public float timeOffset;
    
    public float timeScale = 1;
    
    [NonSerialized]
    public List<LightSequenceGroup> groups = new List<LightSequenceGroup>();

    public bool collapsed;
    
    public float time { get; private set; }
    
    private float deltaTime;
    private int frameCount;


    public void tick(float deltaTime)
    {
        var scaledDelta = deltaTime * timeScale;
        this.deltaTime = scaledDelta;
        // With duration 4, time 3.5 and a scaled delta of 1, time becomes 0.5. A negative
        // timeScale gives negative times, since C# % keeps the dividend's sign.
        time = (time+scaledDelta) % duration;
        ++frameCount;
    }

    public void resetTime()
    {
        // timeOffset is not wrapped here; the first tick wraps it into range.
        time = timeOffset;
        deltaTime = 0;
        frameCount = 0;
    }

    public void fillDataStreams(LightSequence.LightInstancingData[] instancingData, LightSequence.LightEffectGroupData[] effectGroupData)
    {
        if (!enabled)
            return;

        for (int i = 0; i < groups.Count; ++i)
        {
            groups[i].fillDataStreams(time, deltaTime, frameCount, instancingData, effectGroupData);
        }
    }
}
