// Stand-in for the engine's Gradient: colour and alpha keys over 0..1, evaluated by blending (or stepping) between them.
using System;

namespace UnityEngine
{
    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        [SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode;

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_ColorKeys.Clone();
            set
            {
                // This stub keeps any number of keys, whereas Unity's Gradient holds at most eight
                // colour keys and eight alpha keys.
                m_ColorKeys = (GradientColorKey[])value.Clone();
                Array.Sort(m_ColorKeys, (p, q) => p.time.CompareTo(q.time));
            }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_AlphaKeys.Clone();
            set
            {
                m_AlphaKeys = (GradientAlphaKey[])value.Clone();
                Array.Sort(m_AlphaKeys, (p, q) => p.time.CompareTo(q.time));
            }
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            int n = m_ColorKeys.Length;
            if (n > 0)
            {
                int i = Segment(n, k => m_ColorKeys[k].time, time, out float t);
                c = i < 0 ? m_ColorKeys[0].color : (i >= n - 1 ? m_ColorKeys[n - 1].color : Color.LerpUnclamped(m_ColorKeys[i].color, m_ColorKeys[i + 1].color, t));
            }
            n = m_AlphaKeys.Length;
            c.a = 1f;
            if (n > 0)
            {
                int i = Segment(n, k => m_AlphaKeys[k].time, time, out float t);
                c.a = i < 0 ? m_AlphaKeys[0].alpha : (i >= n - 1 ? m_AlphaKeys[n - 1].alpha : Mathf.LerpUnclamped(m_AlphaKeys[i].alpha, m_AlphaKeys[i + 1].alpha, t));
            }
            return c;
        }

        // index of the key that starts the segment holding time (-1 before the first, n-1 after the last) and the blend in it
        int Segment(int n, Func<int, float> timeOf, float time, out float t)
        {
            t = 0f;
            if (time <= timeOf(0)) return -1;
            for (int i = 0; i < n - 1; i++)
            {
                float t1 = timeOf(i + 1);
                if (time < t1 || (mode == GradientMode.Fixed && time == t1))
                {
                    if (mode == GradientMode.Fixed) { t = 1f; return i; }
                    float t0 = timeOf(i);
                    t = t1 > t0 ? (time - t0) / (t1 - t0) : 1f;
                    return i;
                }
            }
            return n - 1;
        }
    }
}
