// Stand-in for Unity's AnimationCurve and Keyframe: Hermite evaluation with in/out tangents and wrap modes.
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

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
            inTangent = 0f;
            outTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    /// <summary>
    /// Unlike Unity's AnimationCurve, this stub has no AddKey, MoveKey, RemoveKey or
    /// SmoothTangents. Its keys change only through the keys setter or a constructor, both of which
    /// re-sort them by time.
    /// </summary>
    [Serializable]
    public class AnimationCurve
    {
        List<Keyframe> m_Keys = new List<Keyframe>();

        public WrapMode preWrapMode = WrapMode.ClampForever;
        public WrapMode postWrapMode = WrapMode.ClampForever;

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get { return m_Keys.ToArray(); }
            set
            {
                m_Keys = value == null ? new List<Keyframe>() : new List<Keyframe>(value);
                SortKeys();
            }
        }

        public int length { get { return m_Keys.Count; } }

        public Keyframe this[int index] { get { return m_Keys[index]; } }

        void SortKeys()
        {
            // Stable sort by time.
            var sorted = new List<Keyframe>(m_Keys.Count);
            foreach (Keyframe k in m_Keys)
            {
                int i = sorted.Count;
                while (i > 0 && sorted[i - 1].time > k.time)
                    i--;
                sorted.Insert(i, k);
            }
            m_Keys = sorted;
        }

        public float Evaluate(float time)
        {
            int n = m_Keys.Count;
            if (n == 0)
                return 0f;
            if (n == 1)
                return m_Keys[0].value;
            float start = m_Keys[0].time;
            float end = m_Keys[n - 1].time;
            float duration = end - start;
            if (time < start)
            {
                if (duration <= 0f)
                    return m_Keys[0].value;
                time = Wrap(preWrapMode, time, start, duration);
                if (time <= start)
                    return m_Keys[0].value;
            }
            else if (time > end)
            {
                if (duration <= 0f)
                    return m_Keys[n - 1].value;
                time = Wrap(postWrapMode, time, start, duration);
                if (time >= end)
                    return m_Keys[n - 1].value;
            }
            int lo = 0;
            int hi = n - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (m_Keys[mid].time <= time)
                    lo = mid;
                else
                    hi = mid;
            }
            return Hermite(m_Keys[lo], m_Keys[hi], time);
        }

        static float Wrap(WrapMode mode, float time, float start, float duration)
        {
            if (mode == WrapMode.Loop)
                return start + Mathf.Repeat(time - start, duration);
            if (mode == WrapMode.PingPong)
                return start + Mathf.PingPong(time - start, duration);
            return time;
        }

        // An infinite tangent makes the segment stepped (holds the left key's value).
        static float Hermite(Keyframe k0, Keyframe k1, float time)
        {
            float dt = k1.time - k0.time;
            if (dt <= 0f || float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
                return k0.value;
            float t = (time - k0.time) / dt;
            float m0 = k0.outTangent * dt;
            float m1 = k1.inTangent * dt;
            float t2 = t * t;
            float t3 = t2 * t;
            float a = 2f * t3 - 3f * t2 + 1f;
            float b = t3 - 2f * t2 + t;
            float c = t3 - t2;
            float d = -2f * t3 + 3f * t2;
            return a * k0.value + b * m0 + c * m1 + d * k1.value;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            // For a zero-length range, this stub returns one default key at time 0 with value 0.
            // Unity instead returns one key at timeStart with valueStart, so a later Evaluate
            // gives 0 here where Unity gives valueStart.
            if (timeStart == timeEnd)
                return new AnimationCurve(new Keyframe());
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            // As in Linear, a zero-length range gives a single key at time 0 with value 0, not
            // Unity's single key at timeStart with valueStart.
            if (timeStart == timeEnd)
                return new AnimationCurve(new Keyframe());
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
        {
            return Linear(timeStart, value, timeEnd, value);
        }
    }
}
