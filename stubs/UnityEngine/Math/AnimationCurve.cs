// Stand-in for the engine's AnimationCurve and Keyframe: keys with tangents, evaluated by cubic Hermite interpolation, clamped outside the keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;
        internal bool autoTangents;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
            autoTangents = false;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get => m_Keys.ToArray();
            set
            {
                m_Keys = new List<Keyframe>(value ?? new Keyframe[0]);
                m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        int AddKey(Keyframe key)
        {
            for (int i = 0; i < m_Keys.Count; i++)
            {
                if (m_Keys[i].time == key.time) return -1;
            }
            int at = 0;
            while (at < m_Keys.Count && m_Keys[at].time < key.time) at++;
            m_Keys.Insert(at, key);
            SmoothAutoTangents();
            return at;
        }

        // a key added by time and value gets smooth tangents from its neighbours
        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value) { autoTangents = true });

        void SmoothAutoTangents()
        {
            for (int i = 0; i < m_Keys.Count; i++)
            {
                Keyframe k = m_Keys[i];
                if (!k.autoTangents) continue;
                Keyframe prev = m_Keys[i > 0 ? i - 1 : i], next = m_Keys[i < m_Keys.Count - 1 ? i + 1 : i];
                float dt = next.time - prev.time;
                k.inTangent = k.outTangent = dt > 0f ? (next.value - prev.value) / dt : 0f;
                m_Keys[i] = k;
            }
        }

        public float Evaluate(float time)
        {
            int n = m_Keys.Count;
            if (n == 0) return 0f;
            // Any time before the first key or after the last gives that end key's value, since
            // this stub has no wrap modes. Unity's curve applies its preWrapMode and postWrapMode
            // here, which clamp only by default.
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            if (time >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
            int i = 0;
            while (time >= m_Keys[i + 1].time) i++;
            Keyframe a = m_Keys[i], b = m_Keys[i + 1];
            float dt = b.time - a.time;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float t = (time - a.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            float h00 = 2f * t3 - 3f * t2 + 1f, h10 = t3 - 2f * t2 + t, h01 = -2f * t3 + 3f * t2, h11 = t3 - t2;
            return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
        }
    }
}
