using System;
using UnityEngine;

/// <summary>
/// Asset with the marker positions of one piece of music, in samples. Fed the playback position
/// every frame, it raises OnMarkerTrigger once for each marker played past since the last update,
/// including across the jump back when the music loops.
/// </summary>
public class AudioMarkerData : ScriptableObject
{
    public float bpm = 120f;
    // Sample positions, ascending.
    public int[] markers;

    public event Action OnMarkerTrigger;

    [NonSerialized]
    private int _lastTimeSamples = -1;

    /// <summary>
    /// Forgets the last position, so the next update counts from the start of the music.
    /// </summary>
    public void ResetTriggers()
    {
        _lastTimeSamples = -1;
    }

    public void AudioMarkerUpdate(int timeSamples)
    {
        if (markers == null)
        {
            _lastTimeSamples = timeSamples;
            return;
        }
        if (timeSamples < _lastTimeSamples)
        {
            // Looped: the rest of the previous pass, then this pass from its start.
            Trigger(_lastTimeSamples, int.MaxValue);
            _lastTimeSamples = -1;
        }
        Trigger(_lastTimeSamples, timeSamples);
        _lastTimeSamples = timeSamples;
    }

    // Fires for markers after from, up to and including to.
    private void Trigger(int from, int to)
    {
        for (int i = 0; i < markers.Length; i++)
        {
            if (markers[i] > from && markers[i] <= to && OnMarkerTrigger != null)
            {
                OnMarkerTrigger();
            }
        }
    }
}
