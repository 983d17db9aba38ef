/*
 * Turns three clock hands to match the system's local time. The second and minute hands animate:
 * when the value changes, the hand's current rotation becomes the start and the new angle becomes
 * the end, and the hand is slerped between them by a curve evaluated on the seconds elapsed since
 * that change. The hour hand is set directly every frame from the fractional hour. axisRotation
 * scales the angle on each axis, which chooses the axis the hands turn about.
 */
using UnityEngine;
using System;

public class Clock : MonoBehaviour {

    /// <summary>
    /// 30 degrees per hour covers 12 hours in 360 degrees; 6 degrees per unit covers 60 minutes or
    /// seconds.
    /// </summary>
    const float hoursToDegrees = 30f;
    const float minutesToDegrees = 6f;
    const float secondsToDegrees = 6f;

    public AnimationCurve secondsCurve;
    public AnimationCurve minutesCurve;

    public Vector3 axisRotation;

    private float _secondsAnimationTime;
    private Quaternion _secondsStartRotation;
    private Quaternion _secondsEndRotation;

    private float _minutesAnimationTime;
    private Quaternion _minutesStartRotation;
    private Quaternion _minutesEndRotation;

    public Transform hoursTrans, minutesTrans, secondsTrans;

    /// <summary>
    /// -1 never equals a real value from 0 to 59, so the first Update always sets up an animation.
    /// </summary>
    int _secondsAmount = -1;
    int _minutesAmount = -1;

    public void Update()
    {
        DateTime now = System.DateTime.Now;
        int seconds = now.Second;

        if (seconds != _secondsAmount)
        {
            _secondsAnimationTime = Time.time;
            _secondsStartRotation = secondsTrans.localRotation;
            // The angle is negated; for example second 15 gives -90 degrees.
            float endRotationZ = (-1* (int)seconds) * secondsToDegrees;
            _secondsEndRotation = Quaternion.Euler(endRotationZ * axisRotation.x, endRotationZ * axisRotation.y, endRotationZ * axisRotation.z); ;

            _secondsAmount = seconds;
        }

        // Seconds since the last change are fed to the curve, and SlerpUnclamped lets curve values
        // above 1 overshoot the target.
        float easedTime = Time.time - _secondsAnimationTime;


        secondsTrans.localRotation = Quaternion.SlerpUnclamped(_secondsStartRotation, _secondsEndRotation, secondsCurve.Evaluate(easedTime));

        int minutes = now.Minute;

        if( minutes != _minutesAmount)
        {
            _minutesAnimationTime = Time.time;
            _minutesStartRotation = minutesTrans.localRotation;
            float endRotationZ = (-1* (int)minutes) * minutesToDegrees;
            _minutesEndRotation = Quaternion.Euler(endRotationZ * axisRotation.x, endRotationZ * axisRotation.y, endRotationZ * axisRotation.z); ;

            _minutesAmount = minutes;
        }

        easedTime = Time.time - _minutesAnimationTime;

        minutesTrans.localRotation = Quaternion.SlerpUnclamped(_minutesStartRotation, _minutesEndRotation, minutesCurve.Evaluate(easedTime));

        TimeSpan hours = DateTime.Now.TimeOfDay;
        // TotalHours keeps the fraction, so at 14:30 the angle is -(14.5 × 30) = -435 degrees, the
        // same as -75. The hour hand therefore moves continuously rather than in steps.
        float endRotationZ2 =( - (float)hours.TotalHours * hoursToDegrees);

        hoursTrans.localRotation = Quaternion.Euler(endRotationZ2 * axisRotation.x, endRotationZ2 * axisRotation.y, endRotationZ2 * axisRotation.z);
    }

}
