// Stand-in for the Caldavo audio engine: sound objects start instances that keep their volume,
// pitch, input parameter, seek position and whether they play; mixer groups keep their volume and
// named real-time parameters their values. No sound is played. The game's own SoundBank (src/Caldavo)
// derives from MBank here.
using System.Collections.Generic;
using Caldavo;
using Caldavo.Unsafe;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>A sound asset that can be started in 2D or at a transform.</summary>
public class MObject : ScriptableObject
{
    public MHandle Play2D(float pan = 0f, float parameter = -1f, float volume = 1f, float delay = 0f)
    {
        return start(null, volume, parameter);
    }

    public MHandle PlayFlat(Transform transform, float volume = 1f, float parameter = -1f)
    {
        return start(transform, volume, parameter);
    }

    MHandle start(Transform transform, float volume, float parameter)
    {
        MInstance instance = MManager.Pool.GetInstance();
        instance.Sound = this;
        instance.Transform = transform;
        instance.Volume = volume;
        instance.InputParameter = parameter;
        var handle = new MHandle(instance);
        handle.Play();
        return handle;
    }
}

/// <summary>The game's hold on one started instance; after Stop it holds none.</summary>
public class MHandle
{
    MInstance instance;

    public MHandle(MInstance instance)
    {
        this.instance = instance;
    }

    public bool HasInstance => instance != null && !instance.Stopped;

    /// <summary>Starts or resumes; a fade-in time and delay would only shape how it starts.</summary>
    public void Play(float fadeInTime = -1f, float delay = 0f)
    {
        if (HasInstance)
            instance.IsPlaying = true;
    }

    public void Pause()
    {
        if (HasInstance)
            instance.IsPlaying = false;
    }

    /// <summary>Stops at once; a fade time would only have faded the sound out.</summary>
    public void Stop(float fadeTime = -1f)
    {
        instance?.Stop();
        instance = null;
    }

    public void SetVolume(float volume)
    {
        if (instance != null) instance.Volume = volume;
    }

    public void SetPitch(float pitch)
    {
        if (instance != null) instance.Pitch = pitch;
    }

    public void SetInputParameter(float value)
    {
        if (instance != null) instance.InputParameter = value;
    }

    public void SetDisableGlobalSync(bool disable)
    {
        if (instance != null) instance.GlobalSyncDisabled = disable;
    }

    public void SeekTo(float time)
    {
        if (instance != null) instance.Position = time;
    }
}

namespace Caldavo
{
    public class MConfig : ScriptableObject
    {
    }

    public static class MSetup
    {
        public static MConfig Config { get; private set; }

        public static void Initialize(MConfig config, MBank[] banks = null)
        {
            Config = config;
        }
    }

    public class MBank : ScriptableObject
    {
    }

    public class MMixerGroup : ScriptableObject
    {
        public AudioMixerGroup group;

        /// <summary>Volume set at run time, 0 to 1.</summary>
        public float RuntimeVolume = 1f;

        public AudioMixerGroup GetGroup() => group;
    }

    /// <summary>One clip being played by an instance.</summary>
    public class MVoice
    {
        public AudioClip Clip;
        public float PlaybackPosition;

        public MVoice(AudioClip clip)
        {
            Clip = clip;
        }
    }

    /// <summary>Named real-time parameters that sounds could follow.</summary>
    public static class MRtpcManager
    {
        static readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public static void SetRtpc(string name, float value)
        {
            values[name] = value;
        }
    }

    public enum MPlayMode
    {
        SINGLE
    }

    public enum MSpatialMode
    {
        Stereo
    }

    public static class MAttenuation
    {
        public enum Rolloff
        {
            None
        }
    }

    public static class MUtil
    {
        public enum VoiceLimitBehaviour
        {
            STEAL_FRONTMOST
        }

        public enum VirtualizationBehaviour
        {
            CONTINUE_IN_VIRTUAL_VOICE
        }
    }

    public class MPlayableItem
    {
        public AudioClip Clip;
        public float Delay;
        public int Weight;

        public MPlayableItem(AudioClip clip, float delay, int weight)
        {
            Clip = clip;
            Delay = delay;
            Weight = weight;
        }
    }

    public class MAudioProp
    {
        public bool Looping;
        public AudioMixerGroup MixerGroup;
        /// <summary>In decibels.</summary>
        public float Volume;
        public float Pitch;
    }

    public class MSpatialProp
    {
        public MSpatialMode spatialMode;
        public MAttenuation.Rolloff RollOff;
        public float MinDistance;
        public float MaxDistance;
    }

    public class MAdvancedProp
    {
        public int MaxInstances;
        public int Priority;
        public float FadeInTime;
        public float FadeOutTime;
        public MUtil.VoiceLimitBehaviour VoiceLimitBehaviour;
        public MUtil.VirtualizationBehaviour VirtualizationBehaviour;
        public bool GlobalSync;
        public float MinimumVolume;
    }

    /// <summary>A sound asset with a known length in seconds.</summary>
    public abstract class MPlayable : MObject
    {
        public abstract float Length { get; }
    }

    /// <summary>A sound made from playable items; it lasts as long as its longest item.</summary>
    public class MSound : MPlayable
    {
        public MPlayMode Playmode;
        public MAudioProp AudioProp = new MAudioProp();
        public MSpatialProp SpatialProp = new MSpatialProp();
        public MAdvancedProp AdvancedProp = new MAdvancedProp();
        public MMixerGroup OutputGroup;
        public List<MPlayableItem> PItems = new List<MPlayableItem>();

        public override float Length
        {
            get
            {
                float length = 0f;
                foreach (MPlayableItem item in PItems)
                    if (item.Clip != null)
                        length = Mathf.Max(length, item.Delay + item.Clip.length);
                return length;
            }
        }
    }
}

namespace Caldavo.Unsafe
{
    /// <summary>A started sound and the state the game gave it.</summary>
    public class MInstance
    {
        public MObject Sound;
        public Transform Transform;
        public List<MVoice> Voices = new List<MVoice>();
        public float Volume = 1f;
        public float Pitch = 1f;
        public float InputParameter = -1f;
        public float Position;
        public bool GlobalSyncDisabled;
        public bool IsPlaying;
        public bool Stopped;

        public void Trigger(List<MVoice> voices)
        {
            Voices = voices;
        }

        internal void Stop()
        {
            IsPlaying = false;
            Stopped = true;
            MManager.Pool.Active.Remove(this);
        }
    }

    public class MInstancePool
    {
        public readonly List<MInstance> Active = new List<MInstance>();

        public MInstance GetInstance()
        {
            var instance = new MInstance();
            Active.Add(instance);
            return instance;
        }

        public void StopAll()
        {
            foreach (MInstance instance in Active.ToArray())
                instance.Stop();
        }
    }

    public static class MManager
    {
        public static readonly MInstancePool Pool = new MInstancePool();
    }
}

namespace Caldavo.Extended
{
    public static class AudioClipExtensions
    {
        /// <summary>A voice for the clip, starting at its beginning.</summary>
        public static MVoice Trigger(this AudioClip clip)
        {
            return clip == null ? null : new MVoice(clip);
        }
    }
}

namespace Caldavo.Check
{
    // The game's files name this namespace in a using directive and call nothing in it.
    internal static class NamespaceHolder
    {
    }
}
