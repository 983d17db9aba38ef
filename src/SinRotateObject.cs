/*
 * Rocks an object back and forth by setting its local rotation each frame to a sine of time,
 * scaled on each axis.
 */
using System;
using UnityEngine;

public class SinRotateObject : MonoBehaviour
{
    //ROTATION ROCK
    public bool randomStartTime;
    float sinTime;
    public float moveSpeed = 1;
    public float rotationMagnitude = 45;
    public Vector3 rotateInAxis = new Vector3(0, 1, 0);

    void Start()
    {
        if (randomStartTime)
        {
            // A random phase keeps several copies out of step.
            sinTime = UnityEngine.Random.Range(0f, 10f);
        }
    }

    void Update()
    {
        // Example: magnitude 45 and axis (0,1,0) swing ±45° about Y, one cycle every 2π/moveSpeed
        // seconds; any starting rotation is overwritten.
        sinTime += Time.deltaTime * moveSpeed;
        transform.localRotation = Quaternion.Euler(Mathf.Sin(sinTime) * (rotationMagnitude * rotateInAxis.x),
                                                   Mathf.Sin(sinTime) * (rotationMagnitude * rotateInAxis.y),
                                                   Mathf.Sin(sinTime) * (rotationMagnitude * rotateInAxis.z));
    }
}
