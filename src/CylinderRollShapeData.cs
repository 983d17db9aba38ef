/*
 * Holds root-local working state for a cylinder roll; NonSerialized keeps these planes, points and
 * directions out of Unity serialization.
 */
using System;

using UnityEngine;

public class CylinderRollShapeData
{
    [NonSerialized] public float rollingLocalCircumference;

    [NonSerialized] public Plane origStartLocalPlane;
    [NonSerialized] public Plane startLocalPlane;
    [NonSerialized] public Plane rollingLocalPlane;

    [NonSerialized] public Vector3 startRollLocalPos;

    [NonSerialized] public Vector3 rollingLocalDirection;
    [NonSerialized] public Vector3 rollingLocalTargetDirection;
    [NonSerialized] public Vector3 rollingLocalAxis;

    [NonSerialized] public Vector3 rollingLocalPos;
    [NonSerialized] public Vector3 behindRollingPlane;
    [NonSerialized] public Vector3 startRollPoint;
    [NonSerialized] public Vector3 centerLocalPos;

    /// <summary>
    /// A circumference of 2π gives a radius of 1, and a circumference of 1 gives about 0.159.
    /// </summary>
    public float rollingLocalRadius => rollingLocalCircumference / (Mathf.PI * 2);

}
