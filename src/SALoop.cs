using UnityEngine;

/// <summary>
/// Looping sound asset of the SimplyAudio package. It plays for as long as PlayLoop is called for
/// it every frame.
/// </summary>
public class SALoop : SABase
{
    // A restarted loop resumes where it last stopped instead of at the clip's start.
    public bool ContinueFromLastPosition;
}
