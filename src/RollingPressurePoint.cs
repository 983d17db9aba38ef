using UnityEngine;

/// <summary>
/// One finger pressing on the roll. touch is null once the finger is lifted and the pressure fades.
/// </summary>
public class RollingPressurePoint
{
    public STTouch touch;
    public float startTime;
    public float endTime;
    public bool tapped;
    public bool startDone;
    public bool skippEnding;

    public float pressure;
    public float pullMod;
    public float timeMod;

    public Vector3 localPressurePoint;
    public Vector3 closestPointOnRollPlane;
    public Vector3 projectedPos;
}
