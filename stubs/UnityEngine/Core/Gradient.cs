// Stand-in for UnityEngine.Gradient (blend mode Blend or Fixed).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1
    }

    [Serializable]
    public class Gradient
    {
        [SerializeField] private GradientColorKey[] m_ColorKeys =
            { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] private GradientAlphaKey[] m_AlphaKeys =
            { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        [SerializeField] private GradientMode m_Mode;

        /// <summary>
        /// Unity's colorKeys and alphaKeys getters return copies, so changing the returned array
        /// leaves the gradient as it was. In this stub both getters return the stored array itself,
        /// so writing into it changes the gradient directly.
        /// </summary>
        public GradientColorKey[] colorKeys { get => m_ColorKeys; set => m_ColorKeys = Sorted(value, k => k.time); }
        public GradientAlphaKey[] alphaKeys { get => m_AlphaKeys; set => m_AlphaKeys = Sorted(value, k => k.time); }
        public GradientMode mode { get => m_Mode; set => m_Mode = value; }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            Color c = EvaluateKeys(m_ColorKeys, time, k => k.time, k => (Vector4)k.color);
            c.a = EvaluateKeys(m_AlphaKeys, time, k => k.time, k => new Vector4(k.alpha, 0f, 0f, 0f)).x;
            return c;
        }

        private Vector4 EvaluateKeys<T>(T[] keys, float time, Func<T, float> timeOf, Func<T, Vector4> valueOf)
        {
            if (keys == null || keys.Length == 0) return Vector4.one;
            if (time <= timeOf(keys[0])) return valueOf(keys[0]);
            for (int i = 1; i < keys.Length; i++)
            {
                float t1 = timeOf(keys[i]);
                if (time > t1) continue;
                if (m_Mode == GradientMode.Fixed) return valueOf(keys[i]);
                float t0 = timeOf(keys[i - 1]);
                float f = t1 > t0 ? (time - t0) / (t1 - t0) : 1f;
                return Vector4.Lerp(valueOf(keys[i - 1]), valueOf(keys[i]), f);
            }
            return valueOf(keys[keys.Length - 1]);
        }

        private static T[] Sorted<T>(T[] keys, Func<T, float> timeOf)
        {
            var copy = (T[])(keys ?? new T[0]).Clone();
            Array.Sort(copy, (a, b) => timeOf(a).CompareTo(timeOf(b)));
            return copy;
        }
    }
}
