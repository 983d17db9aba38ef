using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Sound asset of the SimplyAudio package: the clips to pick from and how a source playing them
/// is configured (SimplyAudio.ConfigSource).
/// </summary>
public abstract class SABase : ScriptableObject
{
    public AudioClip[] Clips;
    public AudioMixerGroup mixerGroup;

    [Header("Volume")]
    public float BaseVolume = 1f;
    public bool RandomVolume;
    // Factor range applied to BaseVolume when RandomVolume is set.
    public Vector2 VolumeRange = new Vector2(0.9f, 1f);

    [Header("Pitch")]
    public bool RandomPitch;
    public Vector2 PitchRange = new Vector2(0.95f, 1.05f);
    public float PitchOffset;

    [Header("Source")]
    public int Priority = 128;
    public bool Is3dSound;
    public float SpatialBlend = 1f;
    public float Spread;
    public float Pan;
    // x is the minimum and y the maximum distance; beyond y from the listener nothing is played.
    public Vector2 Distance = new Vector2(1f, 500f);
    public AudioRolloffMode VolumeRooloffMode = AudioRolloffMode.Logarithmic;

    /// <summary>
    /// One of the clips at random; null when there are none.
    /// </summary>
    public AudioClip GetRandomClip()
    {
        if (Clips == null || Clips.Length == 0)
        {
            return null;
        }
        return Clips[UnityEngine.Random.Range(0, Clips.Length)];
    }

    /// <summary>
    /// The clip at index; null when the index is out of range.
    /// </summary>
    public AudioClip GetClipByIndex(int index)
    {
        if (Clips == null || index < 0 || index >= Clips.Length)
        {
            return null;
        }
        return Clips[index];
    }
}
