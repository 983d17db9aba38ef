/*
 * Plays music through a single player kept across scene loads, holding a list of MusicLoop entries
 * that each pair a clip with an AudioSource. SetMusicTrack reuses a free entry and source or
 * creates new ones. Unless it plays at once, it starts loading the clip, and Update waits until
 * every assigned clip is loaded before starting them together. After that, Update moves each
 * source's volume and pan toward its entry's targets, advances fade-outs and frees finished
 * entries, and reports playback position to marker data. It also eases the lowpass, highpass and
 * reverb mixer parameters toward normalized targets.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class MusicPlayer : SingleBehaviour<MusicPlayer>
{
    public AudioMixer audioMixer;
    public AudioMixerGroup mixerGroup;

    /// <summary>
    /// Entries whose clip is null are free and are reused by GetUnusedOrNewMusicLoop.
    /// </summary>
    private List<MusicLoop>       _currentMusicLoops;
    private AudioMarkerData       _audioMarkerData;

    /// <summary>
    /// Static, so the setting is shared by all instances and survives scene loads.
    /// </summary>
    private static bool _isMusicEnabled = true;

    [Header("Settings")]
    public bool useLowpassFreq;
    public bool useHighpassFreq;
    public bool useReverb;
    
    private const string _lowpassFreqName  = "lowpassfreq";
    private const string _highpassFreqName = "highpassfreq";
    private const string _reverbName       = "reverb";
    
    /// <summary>
    /// Normalized cutoffs from 0 to 1 are multiplied by this; 0.5 gives 11000 on the mixer.
    /// </summary>
    private const float _lowpassFreqMax = 22000f;
    private const float _highpassFreqMax = 22000f;
    /// <summary>
    /// Normalized reverb is lerped between these limits: 0 gives -10000, 1 gives 2000 and 0.5 gives
    /// -4000.
    /// </summary>
    private const float _reverbMin = -10000f;
    private const float _reverbMax = 2000f;
    
    /// <summary>
    /// Lowpass starts fully open at 1, while highpass starts at 0.
    /// </summary>
    private float       _lowpassFreqTarget      = 1f;
    private float       _lowpassFreqCurrent     = 1f;
    private float       _highpassFreqTarget;
    private float       _highpassFreqCurrent;
    private float       _reverbTarget;
    private float       _reverbCurrent;

    /// <summary>
    /// False while clips assigned without playImmediately are still loading; Update returns early
    /// until this is true.
    /// </summary>
    private bool        _isReadyToPlayTracksInSync;

    /// <summary>
    /// Used as the music level in place of zero when music is disabled.
    /// </summary>
    private const float _volumeMin = 0.001f;

    private float       _volumeSmoothSpeed     = 10f;

    private float       _currentMusicLevelMultiplier = 1f;

    private float _masterVolume = 1f;

    void Start()
    {
        DontDestroyOnLoad(this);
        // Applies the music-enabled setting once at startup through the same path as resuming.
        OnApplicationPause(false);
    }

    public void OnApplicationPause(bool paused)
    {
        if (!paused)
        {
            // In the scene with build index 2, any playing song is stopped instead of being
            // rescaled.
            if (SceneManager.GetActiveScene().buildIndex != 2)
            {
                // turn off music if it should be
                _currentMusicLevelMultiplier = _isMusicEnabled ? 1f : _volumeMin;

                if (!_isMusicEnabled && _currentMusicLoops != null)
                {
                    for (int i = 0; i < _currentMusicLoops.Count; i++)
                    {
                        MusicLoop musicLoop = _currentMusicLoops[i];
                        // Sources are dropped straight to the minimum level; Update keeps
                        // multiplying by this level each frame afterwards.
                        musicLoop.source.volume = _currentMusicLevelMultiplier;
                    }
                }
            }
            else
            {
                if (IsPlaying())
                {
                    StopCurrentSong();
                }
            }
        }
    }

    public static bool IsMusicEnabled()
    {
        return _isMusicEnabled;
    }

    protected void OnEnable()
    {
        base.OnEnable();
        SceneManager.sceneLoaded += OnSceneLoaded;
	}

    protected void OnDisable()
    {
        base.OnDisable();
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        
	}

    void DebugSetMusicVolume(float value)
    {
	    _currentMusicLevelMultiplier = value;
    }

    public void Update()
    {
        if (_currentMusicLoops != null)
        {
            if (!_isReadyToPlayTracksInSync)
            {
                if (IsAllTracksLoaded())
                {
                    _isReadyToPlayTracksInSync = true;

                    // All loaded sources are started in the same frame, and then each is moved to
                    // its clipTime so that layered tracks stay aligned.
                    for (int i = 0; i < _currentMusicLoops.Count; i++)
                    {
                        MusicLoop musicLoop = _currentMusicLoops[i];
                        if (musicLoop.source.clip != null)
                        {
                            musicLoop.source.Play();
                            musicLoop.source.time = musicLoop.clipTime;
                        }
                    }
                }
                else
                {
                    return;
                }
            }

            // Marker updates need marker data. A fading loop switches them off for itself and for
            // every later loop in this frame.
            bool updateMarkerData = _audioMarkerData != null;

            for (int i = 0; i < _currentMusicLoops.Count; i++)
            {
                MusicLoop musicLoop = _currentMusicLoops[i];
                if (musicLoop.clip != null)
                {
                    float fadeOutMultiplier = 1f;
                    if (musicLoop.fadeOutT >= 0)
                    {
                        updateMarkerData = false;

                        // fadeOutT rises from 0 to 1 over fadeOutTime seconds; with fadeOutTime 2
                        // at 60 frames per second it gains about 0.0083 each frame.
                        musicLoop.fadeOutT += Time.deltaTime / musicLoop.fadeOutTime;
                        fadeOutMultiplier = 1f - musicLoop.fadeOutT;

                        // When the fade is done, the source is stopped, the audio is unloaded and
                        // both clip references are cleared, which frees the entry for reuse;
                        // continue skips the volume update.
                        if (musicLoop.fadeOutT > 1f)
                        {
                            musicLoop.source.Stop();
                            musicLoop.fadeOutT = -1;
                            musicLoop.clip.UnloadAudioData();
                            musicLoop.clip = null;
                            musicLoop.source.clip = null;
                            continue;
                        }
                    }
                    // Volume moves toward the target by at most _volumeSmoothSpeed × deltaTime and
                    // is then scaled by the fade and the music level. The scaled value becomes the
                    // starting point for the next frame.
                    musicLoop.source.volume = Mathf.MoveTowards(musicLoop.source.volume, musicLoop.volume, _volumeSmoothSpeed * Time.deltaTime) * fadeOutMultiplier * _currentMusicLevelMultiplier;
                    musicLoop.source.panStereo = Mathf.MoveTowards(musicLoop.source.panStereo, musicLoop.pan, 10f * Time.deltaTime);

                    if (updateMarkerData && musicLoop.source.isPlaying)
                    {
                        _audioMarkerData.AudioMarkerUpdate(musicLoop.source.timeSamples);
                    }
                }
            }

            if (useLowpassFreq)
            {
                _lowpassFreqCurrent = Mathf.MoveTowards(_lowpassFreqCurrent, _lowpassFreqTarget, 10f * Time.deltaTime);
                audioMixer.SetFloat(_lowpassFreqName, _lowpassFreqCurrent * _lowpassFreqMax);
            }

            if (useHighpassFreq)
            {
                _highpassFreqCurrent = Mathf.MoveTowards(_highpassFreqCurrent, _highpassFreqTarget, 10f * Time.deltaTime);
                audioMixer.SetFloat(_highpassFreqName, _highpassFreqCurrent * _highpassFreqMax);
            }

            // The mixer's reverb is written only while the current value still differs from the
            // target.
            if (useReverb && !Mathf.Approximately(_reverbCurrent, _reverbTarget))
            {
                _reverbCurrent = Mathf.MoveTowards(_reverbCurrent, _reverbTarget, 10f * Time.deltaTime);
                audioMixer.SetFloat(_reverbName, Mathf.Lerp(_reverbMin, _reverbMax, _reverbCurrent));
            }
        }
    }

    public void SetAudioMarkerData(AudioMarkerData markerData)
    {
        _audioMarkerData = markerData;
        if (_audioMarkerData != null)
        {
            _audioMarkerData.ResetTriggers();
        }
    }

    public bool IsAllTracksLoaded()
    {
        for (int i = 0; i < _currentMusicLoops.Count; i++)
        {
            MusicLoop musicLoop = _currentMusicLoops[i];
            if (musicLoop.source.clip != null)
            {
                AudioDataLoadState loadState = musicLoop.source.clip.loadState;
                if( loadState != AudioDataLoadState.Loaded)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// A clip already held by an entry returns that entry, and is started only if playImmediately
    /// is set and it isn't playing. Otherwise a free or new entry is filled.
    /// </summary>
    public MusicLoop SetMusicTrack(AudioClip clip, bool playImmediately = false)
    {
        MusicLoop foundMusicLoop = GetMusicLoopWithAudioClip(clip);
        if (foundMusicLoop != null)
        {
            if (playImmediately && !foundMusicLoop.source.isPlaying)
            {
                foundMusicLoop.source.Play();
            }
            return foundMusicLoop;
        }


        MusicLoop musicLoop = GetUnusedOrNewMusicLoop();

        AudioSource audioSource = GetFreeAudioSource();

        // When no entry has a source with a null clip, a new AudioSource is added to this object.
        if (audioSource == null)
        {
            audioSource = this.gameObject.AddComponent<AudioSource>();
        }

        audioSource.playOnAwake = false;
        audioSource.spatialBlend = 0;
        audioSource.loop = true;
        audioSource.outputAudioMixerGroup = mixerGroup;
        audioSource.clip = clip;
        // Volume starts at 0, and Update raises it toward musicLoop.volume.
        audioSource.volume = 0;

        musicLoop.source = audioSource;
        musicLoop.clip = clip;
        musicLoop.volume = _masterVolume;
        musicLoop.pan = 0;
        musicLoop.clipTime = 0;
        musicLoop.fadeOutT = -1f;

        // Each newly assigned track resets reverb to its minimum.
        _reverbCurrent = 0;
        _reverbTarget = 0;
        if (useReverb)
        {
            audioMixer.SetFloat(_reverbName, _reverbMin);
        }
        
        // Playing at once marks the set as in sync so Update doesn't wait. Otherwise loading
        // starts and Update holds every track until all are loaded.
        if (playImmediately)
        {
            audioSource.Play();
            _isReadyToPlayTracksInSync = true;
        }
        else
        {
            clip.LoadAudioData();
            _isReadyToPlayTracksInSync = false;
        }

        if (_currentMusicLoops == null)
        {
            _currentMusicLoops = new List<MusicLoop>();
        }

        // A reused entry is already in the list, so it isn't added again.
        if (!_currentMusicLoops.Contains(musicLoop))
        {
            _currentMusicLoops.Add(musicLoop);
        }

        return musicLoop;
    }

    public void SetClipVolumeImmediately(float volume)
    {
        if (_currentMusicLoops == null)
        {
            return;
        }

        for (int i = 0; i < _currentMusicLoops.Count; i++)
        {
            MusicLoop musicLoop = _currentMusicLoops[i];

            if (musicLoop.clip != null)
            {
                musicLoop.source.volume = volume;
                musicLoop.volume = volume;
            }
        }
    }

    public MusicLoop GetMusicLoopWithAudioClip(AudioClip clip)
    {
        if (_currentMusicLoops == null || _currentMusicLoops.Count == 0)
        {
            return null;
        }

        for (int i = 0; i < _currentMusicLoops.Count; i++)
        {
            MusicLoop musicLoop = _currentMusicLoops[i];
            if (musicLoop.clip == clip)
            {
                return musicLoop;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the time of the first playing source, or 0 when none is playing.
    /// </summary>
    public float GetMusicTime()
    {
        for (int i = 0; i < _currentMusicLoops.Count; i++)
        {
            MusicLoop musicLoop = _currentMusicLoops[i];
            if (musicLoop.source.isPlaying)
            {
               return musicLoop.source.time;
            }
        }
        return 0f;
    }

    MusicLoop GetUnusedOrNewMusicLoop()
    {
        if (_currentMusicLoops == null || _currentMusicLoops.Count == 0)
        {
            return new MusicLoop();
        }

        for (int i = 0; i < _currentMusicLoops.Count; i++)
        {
            MusicLoop musicLoop = _currentMusicLoops[i];
            if (musicLoop.clip == null)
            {
                return musicLoop;
            }
        }

        return new MusicLoop();
    }

    AudioSource GetFreeAudioSource()
    {
        if (_currentMusicLoops == null || _currentMusicLoops.Count == 0)
        {
            return null;
        }

        for (int i = 0; i < _currentMusicLoops.Count; i++)
        {
            MusicLoop musicLoop = _currentMusicLoops[i];
            if (musicLoop.source.clip == null)
            {
                return musicLoop.source;
            }
        }

        return null;
    }

    /// <summary>
    /// Only playing loops start fading; the fade itself runs in Update.
    /// </summary>
    public void FadeOutAndStopCurrentSong(float fadeOutTime)
    {
        if (_currentMusicLoops == null)
        {
            return;
        }

        for (int i = 0; i < _currentMusicLoops.Count; i++)
        {
            MusicLoop musicLoop = _currentMusicLoops[i];

            if( musicLoop.source.isPlaying)
            {
                musicLoop.FadeOut(fadeOutTime);
            }
        }
    }

    /// <summary>
    /// Unlike a fade, this stops playing loops at once and frees their entries; loops that aren't
    /// playing are left as they are.
    /// </summary>
    public void StopCurrentSong(bool unloadAudioData = true)
    {
        if (_currentMusicLoops == null)
        {
            return;
        }

        for (int i = 0; i < _currentMusicLoops.Count; i++)
        {
            MusicLoop musicLoop = _currentMusicLoops[i];
            
            if (musicLoop.source.isPlaying)
            {
                musicLoop.source.Stop();
                musicLoop.clip = null;

                if (unloadAudioData && musicLoop.source.clip != null)
                {
                    musicLoop.source.clip.UnloadAudioData();
                }

                musicLoop.source.clip = null;
            }
        }
    }

    public bool IsPlaying()
    {
        if (_currentMusicLoops == null || _currentMusicLoops.Count == 0)
        {
            return false;
        }

        for (int i = 0; i < _currentMusicLoops.Count; i++)
        {
            if (_currentMusicLoops[i].source.isPlaying)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The volume is stored for tracks assigned later and set as the target of current entries. The
    /// smoothing speed changes only when entries exist.
    /// </summary>
    public void SetMasterVolume(float volume, float smoothSpeed = 10f)
    {
        _masterVolume = volume;

        if (_currentMusicLoops == null || _currentMusicLoops.Count == 0)
        {
            return;
        }

        for (int i = 0; i < _currentMusicLoops.Count; i++)
        {
            _currentMusicLoops[i].volume = volume;
        }

        _volumeSmoothSpeed = smoothSpeed;
    }

    public void SetMasterPan(float pan)
    {
        if (_currentMusicLoops == null || _currentMusicLoops.Count == 0)
        {
            return;
        }

        for (int i = 0; i < _currentMusicLoops.Count; i++)
        {
            _currentMusicLoops[i].pan = pan;
        }
    }

    /// <summary>
    /// Without setImmediate, Update eases toward the target at 10 normalized units per second, so a
    /// full 0-to-1 sweep takes 0.1 seconds.
    /// </summary>
    public void SetLowpassCutoff(float normalizedFreq, bool setImmediate = false)
    {
        _lowpassFreqTarget = normalizedFreq;
        if (useLowpassFreq && setImmediate)
        {
            _lowpassFreqCurrent = normalizedFreq;
            audioMixer.SetFloat(_lowpassFreqName, normalizedFreq * _lowpassFreqMax);
        }
    }

    public void SetHighpassCutoff(float normalizedFreq, bool setImmediate = false)
    {
        _highpassFreqTarget = normalizedFreq;
        if (useHighpassFreq && setImmediate)
        {
            _highpassFreqCurrent = normalizedFreq;
            audioMixer.SetFloat(_highpassFreqName, normalizedFreq * _highpassFreqMax);
        }
    }
    
    public void SetReverb(float normalizedReverb, bool setImmediate)
    {
        _reverbTarget = normalizedReverb;
        if (useReverb && setImmediate)
        {
            _reverbCurrent = normalizedReverb;
            audioMixer.SetFloat(_reverbName, Mathf.Lerp(_reverbMin, _reverbMax, _reverbCurrent));
        }
    }
    
    public float GetCurrentLowpassCutoff()
    {
        return _lowpassFreqCurrent;
    }

    public float GetCurrentHighpassCutoff()
    {
        return _highpassFreqCurrent;
    }

    void OnAudioMarker()
    {
    }
}


public class MusicLoop
{
    public AudioClip  clip;
    public AudioSource source;
    public float       pan;
    public float       clipTime;

    public float       volume = 1f;

    public float       fadeOutTime = 1f;
    /// <summary>
    /// -1 means not fading; 0 to 1 is fade progress.
    /// </summary>
    public float       fadeOutT = -1f;

    public void FadeOut(float fadeOutTime = 1f)
    {
        // A fade already running is not restarted, and its duration is not changed.
        if (fadeOutT >= 0f)
        {
            return;
        }
        this.fadeOutTime = fadeOutTime;
        fadeOutT = 0f;
    }
}
