using UnityEngine;

/// <summary>
/// One-shot sound asset of the SimplyAudio package.
/// </summary>
public class SAEffect : SABase
{
    // Seconds between the request and the start of playback.
    public float Delay;
    // A source still playing this effect is not taken for another sound while others are free.
    public bool DontOverride;

    /// <summary>
    /// The effect's own level, before any random variation.
    /// </summary>
    public float GetVolume()
    {
        return BaseVolume;
    }
}
