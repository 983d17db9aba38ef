using UnityEngine;

public static class RollingUtils
{
    /// <summary>
    /// Share of the shorter mat side, measured from a corner, that counts as that corner's area.
    /// </summary>
    private const float CORNER_AREA = 0.25f;

    /// <summary>
    /// The four corners of the area's roll bounds on the mat surface (local y = 0), in rollRoot
    /// space and in cyclic order, so neighbouring indices share an edge. The order runs clockwise
    /// seen from above the surface (+z towards +x), as ConeRollShape.FindCenterCorner reads it: a
    /// cone around the lower neighbour of the grabbed corner rolls clockwise.
    /// </summary>
    public static Vector3[] GetRollerCorners(RollingArea area, Transform rollRoot)
    {
        Bounds bounds = area.GetRollBounds();
        Vector3 min = bounds.min;
        Vector3 max = bounds.max;

        float minX = float.MaxValue, maxX = float.MinValue, minZ = float.MaxValue, maxZ = float.MinValue;
        for (int i = 0; i < 8; i++)
        {
            Vector3 worldCorner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
            Vector3 local = rollRoot.InverseTransformPoint(worldCorner);
            minX = Mathf.Min(minX, local.x);
            maxX = Mathf.Max(maxX, local.x);
            minZ = Mathf.Min(minZ, local.z);
            maxZ = Mathf.Max(maxZ, local.z);
        }

        return new Vector3[]
        {
            new Vector3(minX, 0f, minZ),
            new Vector3(minX, 0f, maxZ),
            new Vector3(maxX, 0f, maxZ),
            new Vector3(maxX, 0f, minZ)
        };
    }

    /// <summary>
    /// True when the point, projected on the mat surface, lies within CORNER_AREA of the shorter
    /// side from one of the corners.
    /// </summary>
    public static bool IsCorner(Vector3 localPoint, Vector3[] corners)
    {
        float shortestSide = float.MaxValue;
        for (int i = 0; i < corners.Length; i++)
        {
            shortestSide = Mathf.Min(shortestSide, Vector3.Distance(corners[i], corners[(i + 1) % corners.Length]));
        }

        float cornerRadius = shortestSide * CORNER_AREA;
        Vector3 point = new Vector3(localPoint.x, 0f, localPoint.z);
        for (int i = 0; i < corners.Length; i++)
        {
            Vector3 corner = corners[i];
            if (Vector3.Distance(point, new Vector3(corner.x, 0f, corner.z)) <= cornerRadius)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A world plane expressed in the space of a transform, as (normal, distance) the way shaders
    /// use it: dot(normal, p) + distance is the signed distance of a point p in that space. The
    /// normal goes through the transposed matrix so that scaled spaces keep it perpendicular.
    /// </summary>
    public static Vector4 ConstructLocalPlane(Vector3 worldNormal, Vector3 worldPoint, Transform space)
    {
        Vector3 normal = space.localToWorldMatrix.transpose.MultiplyVector(worldNormal).normalized;
        Vector3 point = space.InverseTransformPoint(worldPoint);
        return new Vector4(normal.x, normal.y, normal.z, -Vector3.Dot(normal, point));
    }
}
