/*
 * Reads a curve's duration, its first and last key values and the first sampled time at which it
 * reaches a value, with an empty curve giving 0 for the first three. The wrapper classes group one
 * curve per axis and multiply chosen axes by a caller's sign. Their normalized evaluation clamps
 * input to 0..1 and scales it by the longest axis duration, cached on first use.
 * NormalizedVector3AnimationCurve instead passes its input through a time curve and samples the
 * axes at the result.
 */
using UnityEngine;

public static class AnimationCurveExtensions
{
    /// <summary>
    /// Unity keeps keys sorted by time, so the last key's time is the end: keys at 0.5 and 2 give
    /// 2, not 1.5.
    /// </summary>
    public static float Duration(this AnimationCurve curve)
    {
        if (curve.length > 0)
        {
            return curve[curve.length - 1].time;
        }

        return 0f;
    }

    public static float EndValue(this AnimationCurve curve)
    {
        if (curve.length > 0)
        {
            return curve.keys[curve.length - 1].value;
        }

        return 0f;
    }

    public static float StartValue(this AnimationCurve curve)
    {
        if (curve.length > 0)
        {
            return curve.keys[0].value;
        }

        return 0f;
    }

    /// <summary>
    /// Samples `steps` evenly spaced times from 0 up to, but not including, the duration. For a
    /// duration of 2 and 200 steps that is 0, 0.01 … 1.99. It returns the first sample whose value
    /// is strictly within tolerance.
    /// </summary>
    public static bool FindFirstTimeOfValue(this AnimationCurve curve, float value, out float time, float tolerance = 0.01f, int steps = 200)
    {
        var duration = curve.Duration();
        var f = duration / steps;

        for (int i = 0; i < steps; i++)
        {
            var t = i * f;
            var v = curve.Evaluate(t);

            if (Mathf.Abs(v - value) < tolerance)
            {
                time = t;
                return true;
            }
        }

        time = 0f;
        return false;
    }
}

[System.Serializable]
public class QuaternionAnimationCurve
{
    public AnimationCurve x;
    public bool alternateSignX;
    public AnimationCurve y;
    public bool alternateSignY;
    public AnimationCurve z;
    public bool alternateSignZ;

    /// <summary>
    /// Each axis with no keys contributes 0 degrees. The sign multiplies only the flagged axes, so
    /// sign -1 with only alternateSignY set negates the yaw angle alone.
    /// </summary>
    public Quaternion Evaluate(float t, float sign = 1f)
    {
        // Infinite t becomes twice the cached duration, keeping its sign. The duration is cached
        // here if GetDuration or EvaluateNormalized has not cached it yet.
        if (t == Mathf.Infinity || t == Mathf.NegativeInfinity)
        {
            t = Mathf.Sign(t) * GetDuration() * 2f;
        }

        var x_ = alternateSignX ? sign : 1f;
        var y_ = alternateSignY ? sign : 1f;
        var z_ = alternateSignZ ? sign : 1f;

        var x_ea = x.length > 0 ? x.Evaluate(t) : 0f;
        var y_ea = y.length > 0 ? y.Evaluate(t) : 0f;
        var z_ea = z.length > 0 ? z.Evaluate(t) : 0f;

        return Quaternion.Euler(x_ * x_ea, y_ * y_ea, z_ * z_ea);
    }

    /// <summary>
    /// A clamped t of 0.25 with a cached duration of 2 evaluates at 0.5. Curves edited after the
    /// first call keep the old duration.
    /// </summary>
    public Quaternion EvaluateNormalized(float t, float sign = 1f)
    {
        t = Mathf.Clamp01(t);
        if (_duration == -1f)
        {
            _duration = ComputeDuration();
        }

        return Evaluate(t * _duration, sign);
    }

    private float ComputeDuration()
    {
        return Mathf.Max(Mathf.Max(x.Duration(), y.Duration()), z.Duration());
    }

    public float GetDuration()
    {
        if (_duration != -1f)
        {
            return _duration;
        }

        _duration = ComputeDuration();

        return _duration;
    }

    /// <summary>
    /// -1 marks the duration as not yet computed.
    /// </summary>
    private float _duration = -1f;
}

[System.Serializable]
public class Vector3AnimationCurve
{
    [Header("Move sideways")]
    public AnimationCurve x;
    public bool alternateSignX;
    [Header("Move vertically")]
    public AnimationCurve y;
    public bool alternateSignY;
    [Header("Move forward")]
    public AnimationCurve z;
    public bool alternateSignZ;

    /// <summary>
    /// Curves with no keys are evaluated directly here, and infinite t is not remapped.
    /// </summary>
    public Vector3 Evaluate(float t, float sign = 1f)
    {
        var x_ = alternateSignX ? sign : 1f;
        var y_ = alternateSignY ? sign : 1f;
        var z_ = alternateSignZ ? sign : 1f;

        return new Vector3(x_ * x.Evaluate(t), y_ * y.Evaluate(t), z_ * z.Evaluate(t));
    }

    public Vector3 EvaluateNormalized(float t, float sign = 1f)
    {
        t = Mathf.Clamp01(t);

        if (_duration == -1f)
        {
            _duration = ComputeDuration();
        }

        return Evaluate(t * _duration, sign);
    }

    private float ComputeDuration()
    {
        return Mathf.Max(Mathf.Max(x.Duration(), y.Duration()), z.Duration());
    }

    /// <summary>
    /// Recomputes on every call and neither reads nor fills the cache used by EvaluateNormalized.
    /// </summary>
    public float Duration()
    {
        return ComputeDuration();
    }

    private float _duration = -1f;
}


[System.Serializable]
public class Vector2AnimationCurve
{
    [Header("Move sideways")]
    public AnimationCurve x;
    public bool alternateSignX;
    [Header("Move vertically")]
    public AnimationCurve y;
    public bool alternateSignY;

    public Vector2 Evaluate(float t, float sign = 1f)
    {
        var x_ = alternateSignX ? sign : 1f;
        var y_ = alternateSignY ? sign : 1f;

        return new Vector2(x_ * x.Evaluate(t), y_ * y.Evaluate(t));
    }

    /// <summary>
    /// Copies x into z, so (2, 5) becomes (2, 5, 2).
    /// </summary>
    public Vector3 EvaluateXYX(float t, float sign = 1f)
    {
        var v2 = (Vector2)Evaluate(t, sign);

        var v3 = (Vector3)v2;
        v3.z = v3.x;

        return v3;
    }

    /// <summary>
    /// Moves y into z and x into y, so (2, 5) becomes (2, 2, 5).
    /// </summary>
    public Vector3 EvaluateXXY(float t, float sign = 1f)
    {
        var v2 = (Vector2)Evaluate(t, sign);

        var v3 = (Vector3)v2;
        v3.z = v3.y;
        v3.y = v3.x;

        return v3;
    }

    public Vector2 EvaluateNormalized(float t, float sign = 1f)
    {
        t = Mathf.Clamp01(t);

        if (_duration == -1f)
        {
            _duration = ComputeDuration();
        }

        return Evaluate(t * _duration, sign);
    }

    private float ComputeDuration()
    {
        return Mathf.Max(x.Duration(), y.Duration());
    }

    public float Duration()
    {
        return ComputeDuration();
    }

    private float _duration = -1f;
}

/// <summary>
/// Note: the input t is first passed through the time curve, and the result is then used to evaluate x, y and z,
/// so the speed of the animation is decoupled from the values it interpolates.
/// </summary>
[System.Serializable]
public class NormalizedVector3AnimationCurve
{
    [Header("Animation speed")]
    public AnimationCurve timeCurve;
    [Header("XYZ")]
    public AnimationCurve x;
    public AnimationCurve y;
    public AnimationCurve z;

    [System.NonSerialized]
    private float _duration = -1f;

    /// <summary>
    /// If the time curve maps 0.5 to 0.8, all three axes are sampled at 0.8.
    /// </summary>
    public Vector3 Evaluate(float t)
    {
        t = timeCurve.Evaluate(t);
        return new Vector3(x.Evaluate(t), y.Evaluate(t), z.Evaluate(t));
    }

    /// <summary>
    /// Caches the time curve's duration only; the x, y and z durations play no part.
    /// </summary>
    private float ComputeDuration()
    {
        if (_duration == -1f)
        {
            _duration = timeCurve.Duration();
        }

        return _duration;
    }

    public float Duration()
    {
        return ComputeDuration();
    }
}
