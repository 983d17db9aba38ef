/*
 * Wobbles an object around its starting local rotation; each axis follows its own sine with its
 * own speed and amplitude in degrees.
 */
using System;
using UnityEngine;

public class SinRotateObjectInAxis : MonoBehaviour
{
    //ROTATION ROCK
    public bool randomStartTime;
    Quaternion initRot;
    Vector3 axisSinTime;
    public float speedMultiplyer = 1;
    public Vector3 axisSpeed = new Vector3(1, 1, 1);
    public Vector3 axisMagintude = new Vector3(1, 1, 1);

    void Start()
    {
        // Stored so the wobble is applied on top of the starting pose instead of replacing it.
        initRot = transform.localRotation;

        if (randomStartTime)
        {
            // A random phase per axis, from 0 to 10 radians.
            axisSinTime = new Vector3(UnityEngine.Random.Range(0f, 10f), UnityEngine.Random.Range(0f, 10f), UnityEngine.Random.Range(0f, 10f));
        }
    }

    void Update()
    {
        axisSinTime += new Vector3(Time.deltaTime * (axisSpeed.x * speedMultiplyer),
                                   Time.deltaTime * (axisSpeed.y * speedMultiplyer),
                                   Time.deltaTime * (axisSpeed.z * speedMultiplyer));

        // The default amplitudes of 1 give a wobble of ±1° on each axis.
        transform.localRotation = initRot * Quaternion.Euler(Mathf.Sin(axisSinTime.x) * (axisMagintude.x),
                                                             Mathf.Sin(axisSinTime.y) * (axisMagintude.y),
                                                             Mathf.Sin(axisSinTime.z) * (axisMagintude.z));
    }
}
