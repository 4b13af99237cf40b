/*
 * Serializable data holders with public fields and no behaviour, for light sequences (lights,
 * groups, effects, loops) and for waypoints. The light sequence types reuse the global
 * LightSequenceEffect enums.
 */
using System;
using System.Collections.Generic;

namespace Parkitect.Mods.AssetPacks;

[Serializable]
public class LightSequenceEffect
{
    public float startTime;
    public float duration;
    public global::LightSequenceEffect.ColorType colorType;
    public float intensity;
    public global::LightSequenceEffect.EffectType effectType;
    public int effectRepetitions;
}

[Serializable]
public class LightSequenceGroup
{
    public List<int> lightIndizes;
    public List<LightSequenceEffect> effects;
}

[Serializable]
public class LightSequenceLight
{
    public string parent;
    public float[] transform;
    public float[] normal;
}

[Serializable]
public class LightSequenceLoop
{
    public List<int> groupIndizes;
    public string name;
    public bool enabled;
    public float duration;
    public float timeScale;
    public float timeOffset;
}

[Serializable]
public class Waypoint
{
    public float[] Position;
    public bool IsOuter;
    public bool IsRabbitHoleGoal;
    /// <summary>
    /// Starts as an empty list, so connections can be added to a new Waypoint without a null check.
    /// </summary>
    public List<int> ConnectedTo = new List<int>();
}
