/*
 * Asset holding a food's consistency, collision effect, density, softness and audio levels; the
 * ranges are enforced only by the inspector sliders.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[CreateAssetMenu]
public class FoodBehaviourSettings : ScriptableObject
{
    [Space(10f)]
    public FoodConsistency foodConsistency;
    public SAEffect collisionEffect;

    [Space(10f)]
    [Range(0f, 1f)]
    public float density = 0.5f; // Potential

    [Range(0f, 1f)]
    public float softness = 0.5f; // Kinetic

    [Header("Audio Settings")]
    [Space(10f)]
    [Range(0f, 1f)]
    public float volume = 1f;
    [Range(-10f, 10f)]
    public float pitch = 1f;
}
