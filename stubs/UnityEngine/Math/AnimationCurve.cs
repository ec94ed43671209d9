// Stand-in for UnityEngine's AnimationCurve and Keyframe (cubic Hermite between keys, ends held).
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Has no inWeight, outWeight or weightedMode, unlike Unity's Keyframe, so every segment here
    /// is evaluated as an unweighted cubic Hermite.
    /// </summary>
    [Serializable, DataContract]
    public struct Keyframe
    {
        [DataMember] public float time;
        [DataMember] public float value;
        [DataMember] public float inTangent;
        [DataMember] public float outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        readonly List<Keyframe> list = new List<Keyframe>();

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        /// <summary>A copy of the keys, sorted by time; setting replaces them.</summary>
        public Keyframe[] keys
        {
            get => list.ToArray();
            set
            {
                list.Clear();
                if (value != null) list.AddRange(value);
                list.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length => list.Count;
        public Keyframe this[int index] => list[index];

        /// <summary>Adds a key with smooth tangents; -1 when a key already has that time.</summary>
        public int AddKey(float time, float value)
        {
            int i = AddKey(new Keyframe(time, value));
            if (i >= 0) SmoothTangents(i, 0f);
            return i;
        }

        public int AddKey(Keyframe key)
        {
            int i = 0;
            while (i < list.Count && list[i].time < key.time) i++;
            if (i < list.Count && list[i].time == key.time) return -1;
            list.Insert(i, key);
            return i;
        }

        public int MoveKey(int index, Keyframe key)
        {
            list.RemoveAt(index);
            int i = AddKey(key);
            return i >= 0 ? i : index;
        }

        public void RemoveKey(int index) { list.RemoveAt(index); }

        public void ClearKeys() { list.Clear(); }

        /// <summary>Sets both tangents of a key from the slopes to its neighbours. Weight 0 averages the
        /// two slopes; +1 uses only the slope from the previous key, -1 only the slope to the next.</summary>
        public void SmoothTangents(int index, float weight)
        {
            if (index < 0 || index >= list.Count) return;
            Keyframe k = list[index];
            float slope;
            if (list.Count < 2) slope = 0f;
            else if (index == 0) slope = Slope(list[0], list[1]);
            else if (index == list.Count - 1) slope = Slope(list[index - 1], k);
            else
            {
                float w = Mathf.Clamp(weight, -1f, 1f);
                slope = 0.5f * ((1f + w) * Slope(list[index - 1], k) + (1f - w) * Slope(k, list[index + 1]));
            }
            k.inTangent = slope;
            k.outTangent = slope;
            list[index] = k;
        }

        static float Slope(Keyframe a, Keyframe b) => b.time != a.time ? (b.value - a.value) / (b.time - a.time) : 0f;

        /// <summary>The curve's value at time; the first/last key's value outside the keys' range.</summary>
        public float Evaluate(float time)
        {
            int n = list.Count;
            if (n == 0) return 0f;
            // Both ends are always held here, because this stub has no preWrapMode or
            // postWrapMode. In Unity, those settings can make the curve loop or ping-pong outside
            // the keys instead.
            if (time <= list[0].time || n == 1) return list[0].value;
            if (time >= list[n - 1].time) return list[n - 1].value;
            int lo = 0, hi = n - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (list[mid].time <= time) lo = mid; else hi = mid;
            }
            Keyframe k0 = list[lo], k1 = list[hi];
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float dt = k1.time - k0.time;
            float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * k0.outTangent * dt
                + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * k1.inTangent * dt;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float t = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, t), new Keyframe(timeEnd, valueEnd, t, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) =>
            new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));
    }
}
