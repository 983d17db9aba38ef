using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Drives an interactive radio prop. Setup binds the music list and audio set, creates a music
/// player if none exists, starts the current station when music is enabled and records the starting
/// transforms. Each Tick, unless music is disabled, runs the dial animation, follows the held touch
/// and pulses the speaker. A release over the radio advances to the next station. PlayAudioClip
/// then swaps the track, moves the beat-marker listener to the new marker data and retargets the
/// dial animation. OnStationSelect adds or removes that listener depending on whether the food
/// preparation station is selected.
/// </summary>
public class RadioGUI : ToolGUI
{

    [Header("Project References")]
    public MusicPlayer musicPlayerPrefab;

    private AudioHubRestaurant.Radio _audio;

    [Header("Scene References")]
    public GameObject radioGroupGameObject;
    public Animation animationRef;
    public Transform speakerTransform;
    public Transform channelTransform;

    public Transform wheelSideTransform;
    public Transform wheelFrontTransform;

    public ParticleSystem noteParticles;

    public AnimationClip idleAnimationClip;
    public AnimationClip touchInAnimationClip;
    public AnimationClip touchOutAnimationClip;
    public AnimationClip touchOverReleaseAnimationClip;

    [Header("Settings")]
    public Vector2 stationMinMax;
    /// <summary>
    /// Volume knob angle in degrees: x for a silent entry, y otherwise.
    /// </summary>
    public Vector2 volumeMinMax;

    /// <summary>
    /// Supplies frequencyDisplayCurve, which shapes the dial animation over time, and onBeatCurves,
    /// which shape the speaker pulse.
    /// </summary>
    private AnimationCurveHub.Radio _curves;


    // PRIVATE VARS

    private MusicList _musicList;

    /// <summary>
    /// The single touch being followed, or null. Further presses are ignored while it is set.
    /// </summary>
    private STTouch _touch;

    /// <summary>
    /// Play IDs of the last started effects, with -1 meaning none. Each is used to stop the
    /// previous instance before the same effect is played again.
    /// </summary>
    private int _radioTouchInID = -1;
    private int _radioTouchOutID = -1;
    private int _radioJumpID = -1;
    private int _radioNoisesID = -1;

    /// <summary>
    /// Marker data of the current track. OnMusicBeat is subscribed to its OnMarkerTrigger, and the
    /// reference is kept so that handler can be removed later.
    /// </summary>
    private AudioMarkerData _currentAudioMarkerData;

    /// <summary>
    /// Whether the touch ray hit the radio on the previous update. Only changes of this value
    /// trigger the in and out animations and sounds.
    /// </summary>
    private bool _touchOnCollider;

    private int _stationsCount;

    private int _currentStation;

    private Vector3 _initChannelLocalPos;

    /// <summary>
    /// _changingStationT counts from 0 to this duration. Each from/to pair holds the start in x and
    /// the target in y.
    /// </summary>
    private float _changingStationDuration;
    private float _changingStationT;
    private Vector2 _changingStationFromToPosX;
    private Vector2 _freqKnobFromToAngle;
    private float _freqKnobCurrentAngle;
    private Vector2 _volumeKnobFromToAngle;
    private float _volumeKnobCurrentAngle;

    // ANIMATION VARS

    [Header("Animation")]
    public float idleAnimationStartingTime = 0.5f;

    private Vector3 _initSpeakerScale;
    public Vector3 speakerOnBeatScale = Vector3.one * 1.1f;

    /// <summary>
    /// Counts up to _onBeatDuration and is reset to 0 by OnMusicBeat to restart the pulse.
    /// </summary>
    private float _onBeatT;
    private float _onBeatDuration;
    private int _currentOnBeatCurveIndex = -1;
    private AnimationCurve _currentOnBeatCurve;

    /// <summary>
    /// Time stamps used to throttle note particles.
    /// </summary>
    private float _timeLastEmitted;
    private float _timeChangedSong;


    /// <summary>
    /// Runs only in play mode. Setup ends by calling SetFromToFrequencyPositions, after the station
    /// count and starting transforms are stored.
    /// </summary>
    public override void Setup()
    {
        base.Setup();

        if (Application.isPlaying)
        {
            _curves = Game.Instance.animationCurveHub.radio;

            _musicList = AudioHub.restaurant.musicList;
            _audio = AudioHub.restaurant.radio;

            // A player is created only when none exists. The rest of this class reaches it through
            // MusicPlayer.Instance.
            if (MusicPlayer.Instance == null && musicPlayerPrefab != null)
            {
                Instantiate(musicPlayerPrefab);
            }

            if (Game.IsMusicEnabled())
            {
                MusicPlayer.Instance.SetMasterVolume(Game.RestaurantMusicVolume, 10f);

                PlayCurrentRadioStation();

                radioGroupGameObject.SetActive(true);
            }
            else
            {
                radioGroupGameObject.SetActive(false);
            }

            animationRef.Play(idleAnimationClip.name);
            // Setting normalizedTime after Play offsets where the idle loop starts.
            animationRef[idleAnimationClip.name].normalizedTime = idleAnimationStartingTime;

            _stationsCount = _musicList.GetListCount();
            _currentStation = _musicList.GetCurrentIndex();

            // The length of the frequency curve becomes the length of the station-change
            // animation.
            _changingStationDuration = _curves.frequencyDisplayCurve.Duration();

            _initChannelLocalPos = channelTransform.localPosition;

            _initSpeakerScale = speakerTransform.localScale;
            // The index starts at -1, so this first call selects curve 0.
            SetCurrentBeatCurve();

            SetFromToFrequencyPositions();

            Game.Instance.stationManager.onStationSelect += OnStationSelect;
        }
    }

    /// <summary>
    /// Runs only on resume. It brings playback in line with the music setting: it restarts the
    /// station if music is enabled but silent, and stops the song if music is disabled.
    /// </summary>
    public void OnApplicationPause(bool paused)
    {
        if (!paused && MusicPlayer.Instance != null)
        {
            if (Game.IsMusicEnabled())
            {
                if (!MusicPlayer.Instance.IsPlaying())
                {
                    MusicPlayer.Instance.SetMasterVolume(Game.RestaurantMusicVolume, 10f);
                    PlayCurrentRadioStation();
                }

                radioGroupGameObject.SetActive(true);
            }
            else
            {
                if (MusicPlayer.Instance.IsPlaying())
                {
                    MusicPlayer.Instance.StopCurrentSong();
                }

                radioGroupGameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Cycles round-robin through onBeatCurves; with three curves the index goes 0, 1, 2, 0. The
    /// new curve's duration is cached.
    /// </summary>
    private void SetCurrentBeatCurve()
    {
        _currentOnBeatCurveIndex = (_currentOnBeatCurveIndex + 1) % _curves.onBeatCurves.Length;

        _currentOnBeatCurve = _curves.onBeatCurves[_currentOnBeatCurveIndex];
        _onBeatDuration = _currentOnBeatCurve.Duration();
    }

    public override void Unsetup()
    {
        base.Unsetup();

        if(_currentAudioMarkerData != null)
            _currentAudioMarkerData.OnMarkerTrigger -= OnMusicBeat;
    }

    /// <summary>
    /// With music disabled, nothing below runs, so the dial and the pulse freeze.
    /// </summary>
    public override void Tick()
    {
        base.Tick();

        if (!Game.IsMusicEnabled())
        {
            return;
        }

        ChangeRadioStationTick();
        TouchTick();
        OnBeatTick();
    }

    #region INPUT

    public override void PressOnToolGUI(STTouch touch = null)
    {
        if (!Game.IsMusicEnabled())
        {
            return;
        }

        base.PressOnToolGUI(touch);

        OnTouchStart(touch);
    }

    #endregion

    /// <summary>
    /// C# events accept duplicate handlers, so removing before adding keeps OnMusicBeat subscribed
    /// once. Any held touch is cancelled with the touch-out animation.
    /// </summary>
    private void OnStationSelect()
    {
        if (Game.Instance.stationManager.station.type == StationType.FoodPreparation)
        {
            if (_currentAudioMarkerData != null)
            {
                // Remove listener if exist
                _currentAudioMarkerData.OnMarkerTrigger -= OnMusicBeat;
                // Add listener
                _currentAudioMarkerData.OnMarkerTrigger += OnMusicBeat;
            }
        }
        else
        {
            if (_currentAudioMarkerData != null)
            {
                // If the player is not on the foods station
                _currentAudioMarkerData.OnMarkerTrigger -= OnMusicBeat;
            }
        }

        if(_touch != null)
        {
            PlayInteractionAnimation(touchOutAnimationClip, true);
            _touchOnCollider = false;
            _touch = null;
        }
    }

    /// <summary>
    /// Advances and clamps the timer so the last frame lands exactly on the curve's end. The curve
    /// value is then applied with unclamped lerps, so a curve that overshoots 1 moves the dial past
    /// its target. The method stops once the timer reaches the duration, until
    /// SetFromToFrequencyPositions zeroes it.
    /// </summary>
    private void ChangeRadioStationTick()
    {
        if (_changingStationT < _changingStationDuration)
        {
            _changingStationT += Time.deltaTime;

            if (_changingStationT > _changingStationDuration)
            {
                _changingStationT = _changingStationDuration;
            }

            float t = _curves.frequencyDisplayCurve.Evaluate(_changingStationT);

            var xPos = Mathf.LerpUnclamped(_changingStationFromToPosX.x, _changingStationFromToPosX.y, t);

            channelTransform.localPosition = new Vector3(xPos, _initChannelLocalPos.y, _initChannelLocalPos.z);

            _freqKnobCurrentAngle = Mathf.LerpUnclamped(_freqKnobFromToAngle.x, _freqKnobFromToAngle.y, t);
            // The frequency knob turns about local x; the volume knob below turns about local z.
            wheelSideTransform.localRotation = Quaternion.AngleAxis(_freqKnobCurrentAngle, Vector3.right);

            _volumeKnobCurrentAngle = Mathf.LerpUnclamped(_volumeKnobFromToAngle.x, _volumeKnobFromToAngle.y, t);
            wheelFrontTransform.localRotation = Quaternion.AngleAxis(_volumeKnobCurrentAngle, Vector3.forward);
        }
    }

    /// <summary>
    /// When the time passes the duration, the next curve is chosen and the time is clamped to that
    /// curve's duration. This holds the pulse at the curve end until OnMusicBeat resets it.
    /// Example: at 0.32 s on a 0.3 s curve, the next curve of 0.4 s is chosen and _onBeatT becomes
    /// 0.4.
    /// </summary>
    private void OnBeatTick()
    {
        if (_onBeatT < _onBeatDuration)
        {
            _onBeatT += Time.deltaTime;

            if (_onBeatT > _onBeatDuration)
            {
                SetCurrentBeatCurve();

                _onBeatT = _onBeatDuration;
            }

            speakerTransform.localScale = Vector3.LerpUnclamped(_initSpeakerScale, speakerOnBeatScale, _currentOnBeatCurve.Evaluate(_onBeatT));
        }
    }

    /// <summary>
    /// A released touch ends the interaction; any other state refreshes the hover check.
    /// </summary>
    private void TouchTick()
    {
        if(_touch != null)
        {
            if(_touch.State == STTouchState.Release)
            {
                OnTouchEnd(_touch);
                _touch = null;
            }
            else
            {
                OnTouchUpdate(_touch);
            }
        }
    }

    #region TOUCH

    /// <summary>
    /// The first touch wins; later touches are ignored until _touch is cleared.
    /// </summary>
    private void OnTouchStart(STTouch touch)
    {
        if (_touch != null)
            return;

        _touch = touch;
    }

    /// <summary>
    /// Sound and animation fire only on the frames where the hover state changes.
    /// </summary>
    private void OnTouchUpdate(STTouch touch)
    {
        if (touch != _touch)
            return;

        if (IsInterestedInTouchRay(touch.ToRay()))
        {
            if (!_touchOnCollider)
            {
                PlayInteractionAnimation(touchInAnimationClip, false);

                if(_radioTouchInID > -1)
                {
                    SimplyAudio.Instance.StopEffectByPlayId(_radioTouchInID);
                }

                _radioTouchInID = AudioManager.PlayEffect(_audio.radioTouchIn, touch).PlayID;
            }

            _touchOnCollider = true;
        }
        else
        {
            if (_touchOnCollider)
            {
                PlayInteractionAnimation(touchOutAnimationClip, true);

                if (_radioTouchOutID > -1)
                {
                    SimplyAudio.Instance.StopEffectByPlayId(_radioTouchOutID);
                }

                _radioTouchOutID = AudioManager.PlayEffect(_audio.radioTouchOut, touch).PlayID;
            }

            _touchOnCollider = false;
        }
    }

    /// <summary>
    /// Only a release over the radio advances the station. Releasing elsewhere just drops the
    /// touch.
    /// </summary>
    private void OnTouchEnd(STTouch touch, bool canChangeSong = true)
    {
        if (_touch != touch)
            return;

        if (IsInterestedInTouchRay(touch.ToRay()))
        {
            PlayInteractionAnimation(touchOverReleaseAnimationClip, true);

            if (_radioJumpID > -1)
            {
                SimplyAudio.Instance.StopEffectByPlayId(_radioJumpID);
            }

            // The jump sound is placed at the radio's own position rather than the touch's.
            _radioJumpID = AudioManager.PlayEffect(_audio.radioJump, trans.position).PlayID;

            PlayNextRadioStation();
        }

        _touchOnCollider = false;
        _touch = null;
    }

    #endregion

    public void PlayCurrentRadioStation()
    {
        MusicItem _currentItem = _musicList.GetCurrent();

        PlayAudioClip(_currentItem);
    }

    /// <summary>
    /// Does nothing until all tracks are loaded, so a tap before that does not change the station.
    /// </summary>
    public void PlayNextRadioStation()
    {
        if(MusicPlayer.Instance.IsAllTracksLoaded())
        {
            MusicItem _nextItem = _musicList.GetNext();

            if (_radioNoisesID > -1)
            {
                SimplyAudio.Instance.StopEffectByPlayId(_radioNoisesID);
            }

            _radioNoisesID = AudioManager.PlayEffect(_audio.radioNoises).PlayID;

            PlayAudioClip(_nextItem);
        }
    }

    /// <summary>
    /// A clip fades the old song out over 1 second and starts the new one at a random point. For a
    /// 180 s clip, playback starts somewhere between 0 and 170 s. A null clip is a silent station:
    /// the on/off effect plays only if something was playing, then the song stops.
    /// </summary>
    private void PlayAudioClip(MusicItem musicItem)
    {
        if(musicItem.clip != null)
        {
            MusicPlayer.Instance.FadeOutAndStopCurrentSong(1f);

            MusicLoop _item = MusicPlayer.Instance.SetMusicTrack(musicItem.clip);
            _item.clipTime = Random.Range(0, _item.clip.length - 10f);
        }
        else
        {
            if(MusicPlayer.Instance.IsPlaying())
                AudioManager.PlayEffect(_audio.radioOnOff);

            MusicPlayer.Instance.StopCurrentSong();
        }

        // The listener moves from the old marker data to the new one, so beats from the previous
        // track stop reaching OnMusicBeat.
        if (_currentAudioMarkerData != null)
        {
            // Remove listener
            _currentAudioMarkerData.OnMarkerTrigger -= OnMusicBeat;
        }

        MusicPlayer.Instance.SetAudioMarkerData(musicItem.markerData);

        _currentAudioMarkerData = musicItem.markerData;

        if (_currentAudioMarkerData != null)
        {
            // Add listener
            _currentAudioMarkerData.OnMarkerTrigger += OnMusicBeat;
        }

        _timeChangedSong = Time.time;

        SetFromToFrequencyPositions();
    }

    /// <summary>
    /// Emits at most one note per 0.5 s, and none within 0.5 s of a song change. The speaker pulse
    /// restarts on every beat regardless.
    /// </summary>
    private void OnMusicBeat()
    {
        if (Time.time > _timeLastEmitted + 0.5f && Time.time > _timeChangedSong + 0.5f)
        {
            noteParticles.Emit(1);
            _timeLastEmitted = Time.time;
        }

        _onBeatT = 0;
    }

    /// <summary>
    /// The target x is lerped by index/(count-1); with 5 stations, index 2 gives 0.5, the midpoint.
    /// yPos01 maps that back to 0..1 for the knob, so the last station is one full negative turn.
    /// Start values are read from the current pose, so a change during an animation continues
    /// smoothly.
    /// </summary>
    private void SetFromToFrequencyPositions()
    {
        _currentStation = _musicList.GetCurrentIndex();

        _changingStationFromToPosX.x = channelTransform.localPosition.x;
        _changingStationFromToPosX.y = Mathf.Lerp(stationMinMax.x, stationMinMax.y, (_currentStation * 1.0f) / (_stationsCount - 1));

        float yPos01 = (_changingStationFromToPosX.y - stationMinMax.x) / (stationMinMax.y - stationMinMax.x);

        _freqKnobFromToAngle.x = _freqKnobCurrentAngle;
        _freqKnobFromToAngle.y = -yPos01 * 360f;

        float volumeDegree = _musicList.IsCurrentIndexSilent() ? volumeMinMax.x : volumeMinMax.y;
        _volumeKnobFromToAngle.x = _volumeKnobCurrentAngle;
        _volumeKnobFromToAngle.y = volumeDegree;

        // Zeroing the timer restarts ChangeRadioStationTick.
        _changingStationT = 0;
    }

    /// <summary>
    /// Plays the clip directly if nothing is playing, otherwise crossfades over 0.15 s. With
    /// queueIdle, the idle clip fades in over 0.2 s after the other clips complete.
    /// </summary>
    private void PlayInteractionAnimation(AnimationClip clip, bool queueIdle)
    {
        if (!animationRef.isPlaying)
        {
            animationRef.Play(clip.name);
        }
        else
        {
            animationRef.CrossFade(clip.name, 0.15f, PlayMode.StopSameLayer);
        }
        if (queueIdle)
        {
            animationRef.CrossFadeQueued(idleAnimationClip.name, 0.2f, QueueMode.CompleteOthers, PlayMode.StopSameLayer);
        }
    }
}
