using System;
using UnityEngine;

/// <summary>
/// A position, rotation and scale snapshot. Whether it is local or world depends on who fills it.
/// </summary>
[Serializable]
public class TransformState
{
    public Vector3 position;
    public Quaternion rotation = Quaternion.identity;
    public Vector3 localScale = Vector3.one;

    public TransformState()
    {
    }

    public TransformState(Vector3 position, Quaternion rotation)
    {
        this.position = position;
        this.rotation = rotation;
    }

    /// <summary>
    /// Captures the world position and rotation, and the local scale.
    /// </summary>
    public TransformState(Transform transform)
    {
        SetPositionAndRotation(transform);
        localScale = transform.localScale;
    }

    public void SetPositionAndRotation(Transform transform)
    {
        position = transform.position;
        rotation = transform.rotation;
    }

    public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
    {
        this.position = position;
        this.rotation = rotation;
    }

    /// <summary>
    /// Treats the state as an unscaled frame and expresses a world point in it.
    /// </summary>
    public Vector3 InverseTransformPoint(Vector3 worldPoint)
    {
        return Quaternion.Inverse(rotation) * (worldPoint - position);
    }
}
