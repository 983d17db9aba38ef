using System;

using UnityEngine;

/// <summary>
/// Cone roll settings (inspector) and runtime roll state (NonSerialized, not kept across reloads).
/// The cone radius at a distance d from the cone centre is initRadius + d * radiusGrowth.
/// </summary>
[Serializable]
public class ConeRollShapeData
{
    public float initRadius = 0.1f;
    public float radiusGrowth = 0.5f;
    public float centerDistanceFromCorners = 0.05f;
    public float coneAngleSpeed = 1f;

    [NonSerialized] public RollingDirection rollingDirection;

    [NonSerialized] public Plane startLocalPlane;
    [NonSerialized] public Plane rollingLocalPlane;

    [NonSerialized] public Vector3 coneCenterLocalPos;
    [NonSerialized] public Vector3 coneCenterWorldPos;

    [NonSerialized] public Vector3 rollingLocalDirection;
    [NonSerialized] public Vector3 rollingLocalAxis;
    [NonSerialized] public Vector3 startRollingLocalAxis;
    [NonSerialized] public Vector3 rollingLocalUp;

    [NonSerialized] public Vector3 rollingLocalPos;
    [NonSerialized] public Vector3 rollingLocalMaxPos;
    [NonSerialized] public Vector3 behindRollingPlane;
    [NonSerialized] public Vector3 centerLocalPos;
}
