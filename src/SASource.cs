using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pooled player of the SimplyAudio package, wrapping an AudioSource on its own object. It fades
/// out on request, follows a tracked transform with its pan, and hands a loop back to the pool
/// once a frame passes without PlayLoop refreshing it.
/// </summary>
public class SASource : MonoBehaviour
{
    // Fade used to bring a loop to its level (base volume times multiplier), in volume per second.
    private const float LOOP_FADE_SPEED = 4f;

    // Where each loop with ContinueFromLastPosition stopped, per clip.
    private static readonly Dictionary<SALoop, KeyValuePair<AudioClip, float>> _loopPositions = new Dictionary<SALoop, KeyValuePair<AudioClip, float>>();

    public AudioSource Source;
    public int PlayID;
    public bool KeepPlaying;
    public bool DontOverride;

    public bool PlayingLoop;
    public SALoop CurrentLoop;
    public bool ContinueFromLastPosition;
    public float VolumeMultiplier = 1f;
    public float LoopBaseVolume;
    public float FirstLoopTime;
    public float LastLoopTime;

    public Transform panTrackingTransform;

    private float _playStartTime;
    private float _fadeDuration;
    private float _fadeTime;
    private float _fadeStartVolume;
    private float _previousFrameTime;

    /// <summary>
    /// Called by SimplyAudio on creation and before each reuse; makes sure the AudioSource exists.
    /// </summary>
    public void Start()
    {
        if (Source == null)
        {
            Source = GetComponent<AudioSource>();
            if (Source == null)
            {
                Source = gameObject.AddComponent<AudioSource>();
            }
            Source.playOnAwake = false;
        }
    }

    /// <summary>
    /// Plays the configured clip from the start, or a loop from where it last stopped when it asks
    /// for that. Any fade and pan tracking of the previous sound end here.
    /// </summary>
    public void Play()
    {
        PlayDelayed(0f);
    }

    public void PlayDelayed(float delay)
    {
        _fadeDuration = 0f;
        panTrackingTransform = null;
        _playStartTime = Time.time + delay;
        if (delay > 0f)
        {
            Source.PlayDelayed(delay);
        }
        else
        {
            Source.Play();
        }
        // Seeking after the start, since starting a source that is still playing rewinds it.
        if (PlayingLoop && ContinueFromLastPosition && CurrentLoop != null)
        {
            KeyValuePair<AudioClip, float> position;
            if (_loopPositions.TryGetValue(CurrentLoop, out position) && position.Key == Source.clip && position.Key != null)
            {
                Source.time = position.Value;
            }
        }
    }

    public void Stop()
    {
        _fadeDuration = 0f;
        _playStartTime = 0f;
        panTrackingTransform = null;
        Source.Stop();
    }

    /// <summary>
    /// Lowers the volume linearly to zero over duration seconds, then stops.
    /// </summary>
    public void FadeOut(float duration)
    {
        if (duration <= 0f)
        {
            Stop();
            return;
        }
        _fadeDuration = duration;
        _fadeTime = 0f;
        _fadeStartVolume = Source.volume;
    }

    /// <summary>
    /// True once the sound has ended or was stopped, and no delayed start is pending.
    /// </summary>
    public bool IsDone()
    {
        return Source == null || (!Source.isPlaying && Time.time >= _playStartTime);
    }

    private void Update()
    {
        if (Source == null)
        {
            return;
        }

        if (PlayingLoop)
        {
            // PlayLoop refreshes LastLoopTime every frame it wants the loop; missing a whole frame
            // ends it.
            if (LastLoopTime < _previousFrameTime && SimplyAudio.Instance != null)
            {
                if (ContinueFromLastPosition && CurrentLoop != null && Source.clip != null)
                {
                    _loopPositions[CurrentLoop] = new KeyValuePair<AudioClip, float>(Source.clip, Source.time);
                }
                _fadeDuration = 0f;
                SimplyAudio.Instance.ReturnLoopSource(this);
            }
            else if (_fadeDuration <= 0f)
            {
                Source.volume = Mathf.MoveTowards(Source.volume, LoopBaseVolume * VolumeMultiplier, LOOP_FADE_SPEED * Time.deltaTime);
            }
        }
        _previousFrameTime = Time.time;

        if (_fadeDuration > 0f)
        {
            _fadeTime += Time.deltaTime;
            if (_fadeTime >= _fadeDuration)
            {
                Stop();
            }
            else
            {
                Source.volume = _fadeStartVolume * (1f - _fadeTime / _fadeDuration);
            }
        }

        if (panTrackingTransform != null && Source.isPlaying)
        {
            Camera camera = SimplyAudio.Instance != null ? SimplyAudio.Instance.mainCamera : null;
            if (camera != null)
            {
                Source.panStereo = SimplyAudio.GetPan(panTrackingTransform.position, camera);
            }
        }
    }
}
