/*
 * Evaluates a cubic Bezier curve in Bernstein form for 1, 2 or 3 dimensions, and wraps each set of
 * four control points in a serializable class so the points can be edited in the inspector and
 * evaluated by parameter t.
 */
using UnityEngine;

public static class CubicBezier
{
    /// <summary>
    /// Weights are (1-t)^3, 3(1-t)^2 t, 3(1-t) t^2 and t^3, which always sum to 1. At t = 0.5 they
    /// are 0.125, 0.375, 0.375 and 0.125. t = 0 returns p0 and t = 1 returns p3. t is not clamped,
    /// so values outside 0..1 extrapolate past the end points.
    /// </summary>
    public static float CubicBezierEvaluator1D(float p0, float p1, float p2, float p3, float t)
    {
        // 1 - t and its square are computed once and reused across the four terms.
        var oadd_t = (1f - t);
        var oadd_t2 = oadd_t * oadd_t;
        var t2 = t * t;

        return
            p0 * (oadd_t2 * oadd_t) +
            p1 * (3 * oadd_t2 * t) +
            p2 * (3 * oadd_t * t2) +
            p3 * (t2 * t);
    }

    /// <summary>
    /// Same weights as the 1D version, applied to both components at once.
    /// </summary>
    public static Vector2 CubicBezierEvaluator2D(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t)
    {
        var oadd_t = (1f - t);
        var oadd_t2 = oadd_t * oadd_t;
        var t2 = t * t;

        return
            p0 * (oadd_t2 * oadd_t) +
            p1 * (3 * oadd_t2 * t) +
            p2 * (3 * oadd_t * t2) +
            p3 * (t2 * t);
    }

    /// <summary>
    /// Same weights as the 1D version, applied to all three components.
    /// </summary>
    public static Vector3 CubicBezierEvaluator3D(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        var oadd_t = (1f - t);
        var oadd_t2 = oadd_t * oadd_t;
        var t2 = t * t;

        return
            p0 * (oadd_t2 * oadd_t) +
            p1 * (3 * oadd_t2 * t) +
            p2 * (3 * oadd_t * t2) +
            p3 * (t2 * t);
    }

    #region 1D

    [System.Serializable]
    public class CubicBezier1D
    {
        public float p0;
        public float p1;
        public float p2;
        public float p3;

        /// <summary>
        /// Packs the four control values into x, y, z and w in order p0..p3.
        /// </summary>
        public Vector4 p
        {
            get
            {
                return new Vector4(p0, p1, p2, p3);
            }
        }

        public float Evaluate(float t)
        {
            return CubicBezierEvaluator1D(p0, p1, p2, p3, t);
        }
    }

    #endregion

    #region 2D

    [System.Serializable]
    public class CubicBezier2D
    {
        public Vector2 p0;
        public Vector2 p1;
        public Vector2 p2;
        public Vector2 p3;

        public Vector2 Evaluate(float t)
        {
            return CubicBezierEvaluator2D(p0, p1, p2, p3, t);
        }

        /// <summary>
        /// Evaluates only the x components, giving the same value as Evaluate(t).x.
        /// </summary>
        public float EvaluateX(float t)
        {
            return CubicBezierEvaluator1D(p0.x, p1.x, p2.x, p3.x, t);
        }

        public float EvaluateY(float t)
        {
            return CubicBezierEvaluator1D(p0.y, p1.y, p2.y, p3.y, t);
        }
    }

    #endregion

    #region 3D

    [System.Serializable]
    public class CubicBezier3D
    {
        public Vector3 p0;
        public Vector3 p1;
        public Vector3 p2;
        public Vector3 p3;

        public Vector3 Evaluate(float t)
        {
            return CubicBezierEvaluator3D(p0, p1, p2, p3, t);
        }
    }

    #endregion

}
