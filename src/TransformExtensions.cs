using UnityEngine;

/// <summary>
/// Conversions between the local spaces of two transforms, and hierarchy helpers.
/// ConvertXTo(to, x, from) takes x from the space of from into the space of to;
/// ConvertDirectionFrom(from, x, to) does the same with the transforms swapped.
/// </summary>
public static class TransformExtensions
{
    public static Vector3 ConvertPointTo(this Transform to, Vector3 point, Transform from)
    {
        return to.InverseTransformPoint(from.TransformPoint(point));
    }

    /// <summary>
    /// Scale is applied, so the length changes with the two spaces' scales.
    /// </summary>
    public static Vector3 ConvertVectorTo(this Transform to, Vector3 vector, Transform from)
    {
        return to.InverseTransformVector(from.TransformVector(vector));
    }

    /// <summary>
    /// Rotation only; the length is kept.
    /// </summary>
    public static Vector3 ConvertDirectionTo(this Transform to, Vector3 direction, Transform from)
    {
        return to.InverseTransformDirection(from.TransformDirection(direction));
    }

    public static Vector3 ConvertDirectionFrom(this Transform from, Vector3 direction, Transform to)
    {
        return to.InverseTransformDirection(from.TransformDirection(direction));
    }

    /// <summary>
    /// Depth-first search of the whole hierarchy below transform (not transform itself) for a
    /// child with this name; null when there is none.
    /// </summary>
    public static Transform FindRecursively(this Transform transform, string name)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (child.name == name)
            {
                return child;
            }
            Transform found = child.FindRecursively(name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// Makes transform a child of parent and puts it on the parent's pivot, unrotated and at
    /// unit scale.
    /// </summary>
    public static void ParentAndReset(this Transform transform, Transform parent)
    {
        transform.SetParent(parent, false);
        transform.ResetToPivot();
    }

    /// <summary>
    /// Puts transform on its parent's pivot: zero local position, no local rotation, unit scale.
    /// </summary>
    public static void ResetToPivot(this Transform transform)
    {
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;
    }
}
