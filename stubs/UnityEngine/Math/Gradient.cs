// Stand-in for UnityEngine's Gradient, GradientColorKey, GradientAlphaKey and GradientMode.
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

    /// <summary>Colour and alpha keys over time 0..1; white and opaque by default.</summary>
    [Serializable]
    public class Gradient
    {
        GradientColorKey[] color = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] alpha = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode { get; set; } = GradientMode.Blend;

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])color.Clone();
            set { color = (GradientColorKey[])(value ?? new GradientColorKey[0]).Clone(); Array.Sort(color, (a, b) => a.time.CompareTo(b.time)); }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])alpha.Clone();
            set { alpha = (GradientAlphaKey[])(value ?? new GradientAlphaKey[0]).Clone(); Array.Sort(alpha, (a, b) => a.time.CompareTo(b.time)); }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            Color c = Sample(color.Length, i => color[i].time, i => (Vector4)color[i].color, time, Color.white);
            float a = Sample(alpha.Length, i => alpha[i].time, i => new Vector4(alpha[i].alpha, 0f, 0f, 0f), time, Vector4.one).x;
            return new Color(c.r, c.g, c.b, a);
        }

        // Value at time from keys sorted by time: held before the first and after the last key;
        // blended linearly between keys, or in Fixed mode the next key's value.
        Vector4 Sample(int n, Func<int, float> timeAt, Func<int, Vector4> valueAt, float time, Vector4 none)
        {
            if (n == 0) return none;
            time = Mathf.Clamp01(time);
            if (time <= timeAt(0)) return valueAt(0);
            for (int i = 1; i < n; i++)
            {
                if (time > timeAt(i)) continue;
                if (mode == GradientMode.Fixed) return valueAt(i);
                float t0 = timeAt(i - 1), t1 = timeAt(i);
                return Vector4.Lerp(valueAt(i - 1), valueAt(i), t1 > t0 ? (time - t0) / (t1 - t0) : 1f);
            }
            return valueAt(n - 1);
        }
    }
}
