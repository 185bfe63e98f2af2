// Stand-in for the Unity engine: Gradient and its colour and alpha keys.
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

    // Colour keys and alpha keys are blended linearly and separately, clamped at the end keys.
    [Serializable]
    public class Gradient
    {
        [SerializeField] private GradientColorKey[] _colorKeys;
        [SerializeField] private GradientAlphaKey[] _alphaKeys;

        public Gradient()
        {
            _colorKeys = new[] { new GradientColorKey(Color.white, 0.0f), new GradientColorKey(Color.white, 1.0f) };
            _alphaKeys = new[] { new GradientAlphaKey(1.0f, 0.0f), new GradientAlphaKey(1.0f, 1.0f) };
        }

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])_colorKeys.Clone();
            set => _colorKeys = Sorted(value, k => k.time);
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])_alphaKeys.Clone();
            set => _alphaKeys = Sorted(value, k => k.time);
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        /// <summary>
        /// This always blends linearly between keys, whereas Unity's Gradient also has a mode
        /// setting (for example fixed steps) that this stub lacks.
        /// </summary>
        public Color Evaluate(float time)
        {
            Color c = Blend(_colorKeys, k => k.time, k => k.color, Color.Lerp, time, Color.white);
            c.a = Blend(_alphaKeys, k => k.time, k => k.alpha, Mathf.Lerp, time, 1.0f);
            return c;
        }

        private static TValue Blend<TKey, TValue>(TKey[] keys, Func<TKey, float> timeOf, Func<TKey, TValue> valueOf,
            Func<TValue, TValue, float, TValue> lerp, float time, TValue fallback)
        {
            if (keys == null || keys.Length == 0)
            {
                return fallback;
            }
            if (time <= timeOf(keys[0]))
            {
                return valueOf(keys[0]);
            }
            for (int i = 1; i < keys.Length; i++)
            {
                float t1 = timeOf(keys[i]);
                if (time <= t1)
                {
                    float t0 = timeOf(keys[i - 1]);
                    float f = t1 > t0 ? (time - t0) / (t1 - t0) : 1.0f;
                    return lerp(valueOf(keys[i - 1]), valueOf(keys[i]), f);
                }
            }
            return valueOf(keys[keys.Length - 1]);
        }

        private static TKey[] Sorted<TKey>(TKey[] keys, Func<TKey, float> timeOf)
        {
            TKey[] copy = keys == null ? Array.Empty<TKey>() : (TKey[])keys.Clone();
            float[] times = Array.ConvertAll(copy, k => timeOf(k));
            Array.Sort(times, copy);
            return copy;
        }
    }
}
