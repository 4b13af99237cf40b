// Stand-in for the post-processing stack: a volume with a profile of effect settings that keep the
// values they are given; nothing is rendered.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Rendering.PostProcessing
{
    public class ParameterOverride<T>
    {
        public bool overrideState;
        public T value;

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }

    public class BoolParameter : ParameterOverride<bool>
    {
    }

    public class FloatParameter : ParameterOverride<float>
    {
    }

    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
        public BoolParameter enabled = new BoolParameter();
    }

    public class Bloom : PostProcessEffectSettings
    {
    }

    public class ScreenSpaceReflections : PostProcessEffectSettings
    {
    }

    public class AmbientOcclusion : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter();
    }

    public class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = settings.Find(s => s is T) as T;
            return outSetting != null;
        }
    }

    public class PostProcessVolume : MonoBehaviour
    {
        public float weight = 1f;

        PostProcessProfile instance;

        /// <summary>This volume's own profile, made on first use.</summary>
        public PostProcessProfile profile
        {
            // Starts empty here, since this stub has no shared profile for the volume to copy from
            // as the library's volume does, so TryGetSettings finds nothing until settings are
            // added.
            get
            {
                if (instance == null)
                    instance = ScriptableObject.CreateInstance<PostProcessProfile>();
                return instance;
            }
        }
    }

    public class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing
        {
            None,
            FastApproximateAntialiasing,
            TemporalAntialiasing
        }

        public Antialiasing antialiasingMode;
    }
}
