/*
 * Runs the start screen as a state machine advanced in `Tick`. It waits 0.1 s, then fades in from
 * white or the restaurant colour while either the intro pan or a reversed restaurant pan plays. It
 * then shows the play button and starts the music. In Idle it keeps the button in time with the
 * music's tempo and shows the cross-promo after 1 s. A release on the button hides the GUI, pans
 * into the restaurant, fades out and asks `StartGame` to load the restaurant scene. The touch
 * delegate and `IdleTick` share the button's current touch, and only the Idle state accepts new
 * touches.
 */
using UnityEngine;

public class StartScreenLogic : MasterBehaviour
{
    /// <summary>
    /// Static flags, so their values are shared across every load of this scene.
    /// </summary>
    static bool _renderPlayButton = true;
    static bool _renderTitle = true;
    static bool _renderCrosspromo = true;
    static bool _renderChroma;


    [Header("Project References")]
    public MusicPlayer musicPlayerPrefab;

    [Header("Scene References")]
    public FadeQuad fadeQuad;
    public UiAnimationCurveButton playButton;
    public AudioMarkerData startScreenMusicAudioMarkerData;
    public StartScreenCameraPan startScreenCameraPan;
    public Transform sunTransform;

    [Header("Settings")]
    public float fadeOutDelay = 1.5f;
    public float logoAppearSoundStartTime = 0f;

    public TransitionsHub transitionsHub;

    public Camera _touchCamera;

    State _state;
    float _timeInState;
    float _timeOnStartScene;
    bool _logoAppearSoundHasPlayed;
    bool _startButtonHasAppeared;
    float _startButtonIdleTime;

    Vector3 _sunInitPosition;
    float _sunCameraDeltaY;

    /// <summary>
    /// Static and read by `StartLogo` as well. It picks the fade colour and the reversed pan, and
    /// `CheckCameraIntro` and `_LoadRestaurantScene` clear it.
    /// </summary>
    static public bool IsComingFromRestaurant = false;

    double _prevDspTime;

    private enum State
    {
        WaitingToFadeIn,
        FadingIn,
        Idle,
        HidingGUI,
        CameraPanning,
        FadingOut,
        LoadingScene,
    }

    private void Awake()
    {
        // Spawns a `MusicPlayer` only if none is registered yet.
        if (Application.isPlaying && SingleBehaviour<MusicPlayer>.Instance == null && musicPlayerPrefab != null)
            Instantiate(musicPlayerPrefab);

        _sunInitPosition = sunTransform.position;
        // The sun's height offset from the camera is stored so the sun can follow the camera
        // during the intro pan.
        _sunCameraDeltaY = _sunInitPosition.y - startScreenCameraPan.transform.position.y;
    }

    public override void Setup()
    {
        base.Setup();

        #region Refresh camera
        // Falls back to the touch system's main camera when no camera is assigned in the scene.
        if (!_touchCamera)
        {
            _touchCamera = SingleBehaviour<SimplyTouch>.Instance.MainCamera;
        }
        #endregion

        _state = State.WaitingToFadeIn;
        // The fade quad starts in the colour it will fade out from in the WaitingToFadeIn tick, so
        // the screen opens covered.
        fadeQuad.SetColor(IsComingFromRestaurant ? transitionsHub.toTitlefromRestaurantColor : Color.white);
        SingleBehaviour<MusicPlayer>.Instance.SetMasterVolume(StartGame.StartMusicVolume, 10);
        SingleBehaviour<MusicPlayer>.Instance.SetLowpassCutoff(1, true);
        SingleBehaviour<MusicPlayer>.Instance.SetHighpassCutoff(0, true);

        if (startScreenMusicAudioMarkerData != null)
        {
            SingleBehaviour<MusicPlayer>.Instance.SetAudioMarkerData(startScreenMusicAudioMarkerData);
            startScreenMusicAudioMarkerData.OnMarkerTrigger += OnAudioMarker;
        }

        AudioHub.start.musicList.PreloadNext();

        _timeOnStartScene = Time.time;

        // On a return from the restaurant the logo sound is treated as already played.
        if (IsComingFromRestaurant)
        {
            _logoAppearSoundHasPlayed = true;
        }
    }

    public override void Unsetup()
    {
        if (startScreenMusicAudioMarkerData != null)
        {
            startScreenMusicAudioMarkerData.OnMarkerTrigger -= OnAudioMarker;
        }
    }

    public void OnApplicationPause(bool paused)
    {
        // On resume, music restarts only in Idle when it is enabled and silent. If music has been
        // disabled, any playing song is stopped.
        if (!paused)
        {
            if (SingleBehaviour<MusicPlayer>.Instance != null)
            {
                if (Game.IsMusicEnabled())
                {
                    if (_state == State.Idle && !SingleBehaviour<MusicPlayer>.Instance.IsPlaying())
                    {
                        SingleBehaviour<MusicPlayer>.Instance.SetMusicTrack(AudioHub.start.musicList.GetNext().clip);
                        SingleBehaviour<MusicPlayer>.Instance.SetClipVolumeImmediately(StartGame.StartMusicVolume);
                        SingleBehaviour<MusicPlayer>.Instance.SetMasterVolume(StartGame.StartMusicVolume, 10);
                    }
                }
                else
                {
                    if (SingleBehaviour<MusicPlayer>.Instance.IsPlaying())
                    {
                        SingleBehaviour<MusicPlayer>.Instance.StopCurrentSong();
                    }
                }
            }
        }
    }

    private void SetDebugRenderGui()
    {
    }

    private void SetPlayButtonVisibility()
    {
        playButton.ccRenderer.enabled = _renderPlayButton;
    }
    
    private void SetTitleVisibility()
    {
    }
    
    private void SetCrosspromoVisibility()
    {
        if (_renderCrosspromo)
        {
            ShowCrossPromo();
        }
        else
        {
            HideCrossPromo();
        }
    }

    protected void EnableRecoding()
    {
    }

    void OnAudioMarker()
    {
    }

    public override void Tick()
    {
        base.Tick();

        // Each threshold fires once because the check needs the previous time to be below it and
        // the new time at or above it.
        const float time1 = 0.1f;
        const float time2 = 1.0f;

        var prev = _timeInState;
        _timeInState += Time.deltaTime;

        #region Play logo sound
        // The logo sound fires once, after `logoAppearSoundStartTime` seconds on the scene. It is
        // marked played even when music is disabled and nothing plays.
        if (!_logoAppearSoundHasPlayed && Time.time - _timeOnStartScene > logoAppearSoundStartTime)
        {
            // play
            if (MusicPlayer.IsMusicEnabled())
			{
                 AudioManager.PlayEffect(AudioHub.start.logoAppear);
			}

            _logoAppearSoundHasPlayed = true;
        }
        #endregion

        switch (_state)
        {
            case State.WaitingToFadeIn:
                // Fires on the tick that crosses 0.1 s. It starts the camera pan and the fade
                // together.
                if (prev < time1 && _timeInState >= time1)
                {
                    CheckCameraIntro();

                    fadeQuad.FadeOutColor(IsComingFromRestaurant ? transitionsHub.toTitlefromRestaurantColor : Color.white, true);

                    _state = State.FadingIn;
                }
                break;
            case State.FadingIn:
                if (startScreenCameraPan.IsIntroPanning())
                {
                    sunTransform.position = new Vector3(_sunInitPosition.x,
                    startScreenCameraPan.transform.position.y + _sunCameraDeltaY, _sunInitPosition.z);
                }

                // The GUI appears only once both the fade and the camera pan have finished.
                if (!fadeQuad.IsFading() && startScreenCameraPan.IsDonePanning())
                {
                    ShowGUI();

                    if (Game.IsMusicEnabled() && !SingleBehaviour<MusicPlayer>.Instance.IsPlaying())
                    {
                        SingleBehaviour<MusicPlayer>.Instance.SetMusicTrack(AudioHub.start.musicList.GetNext().clip);
                        SingleBehaviour<MusicPlayer>.Instance.SetClipVolumeImmediately(StartGame.StartMusicVolume);
                        SingleBehaviour<MusicPlayer>.Instance.SetMasterVolume(StartGame.StartMusicVolume, 10);
                    }


                    _startButtonHasAppeared = true;
                    SwitchToState(State.Idle);
                }
                break;
            case State.Idle:
                IdleTick();
                // The cross-promo appears 1 s after entering Idle.
                if (prev < time2 && _timeInState >= time2)
                {
                    ShowCrossPromo();
                }
                break;
            case State.HidingGUI:
                // `IdleTick` enters this state with the time at 0, so the next `Tick`'s positive
                // delta moves it on. The state lasts one frame.
                if (_timeInState > 0)
                {
                    SwitchToState(State.CameraPanning);
                    startScreenCameraPan.TriggerRestaurantCameraMovement();
                }
                break;
            case State.CameraPanning:
                // The fade to the restaurant colour begins `fadeOutDelay` seconds into the pan.
                // With 1.5 s and a 4 s pan, it overlaps the last 2.5 s.
                if (_timeInState > fadeOutDelay)
                {
                    fadeQuad.FadeInColor(transitionsHub.toRestaurantFromTitleColor);
                    SwitchToState(State.FadingOut);
                }
                break;
            case State.FadingOut:
                if (!fadeQuad.IsFading())
                {
                    // LoadingScene has no case, so the screen stays there while the scene loads.
                    _LoadRestaurantScene();
                    SwitchToState(State.LoadingScene);
                }
                break;
        }
    }

    void CheckCameraIntro()
    {
        if (IsComingFromRestaurant)
        {
            // Plays the restaurant pan backward after a 0.2 s delay and clears the flag, so a
            // later setup plays the normal intro.
            startScreenCameraPan.TriggerRestaurantCameraMovement(true, 0.2f);
            IsComingFromRestaurant = false;
        }
        else
        {
            startScreenCameraPan.TriggerIntroCameraMovement();
        }
    }

    void IdleTick()
    {
        // The audio clock is used so the button animation follows the music rather than the frame
        // time.
        var dspTime = AudioSettings.dspTime;
        var dspTimeDelta = dspTime - _prevDspTime;
        _prevDspTime = dspTime;

        if (_startButtonHasAppeared && startScreenMusicAudioMarkerData != null)
            playButton.SetNormalizedIdleTimeDelta(((float) dspTimeDelta) / (startScreenMusicAudioMarkerData.bpm / 120f));

        if (playButton.touch != null)
        {
            var interestedInTouch = playButton.InterestedInTouch(playButton.touch, false, _touchCamera);

            if (playButton.touch.State == STTouchState.Release)
            {
                // A release over the button starts the transition unless the parental lock or a
                // modal is showing. It also stops touch input and fades out the song.
                if (interestedInTouch && !MelreDor.Facade.IsParentalLockVisible() && !MelreDor.Facade.IsModalOpen() )
                {
                    playButton.Release();

                    SwitchToState(State.HidingGUI);
                    _startButtonHasAppeared = false;

                    HideCrossPromo();

                    SingleBehaviour<SimplyTouch>.Instance.Deactivate();

                    SingleBehaviour<MusicPlayer>.Instance.FadeOutAndStopCurrentSong(1);
                }
                else
                {
                    playButton.ReleaseOutside();
                }

                // Frees the touch whether or not the press was accepted, so `OnTouch` can claim a
                // new one.
                playButton.ReleaseTouch();
            }
            else
            {
                // While the touch is held, the button updates its look depending on whether the
                // finger is still over it.
                playButton.UpdateOnButton(interestedInTouch);
            }
        }
    }

    void SwitchToState(State state)
    {
        _state = state;
        _timeInState = 0;
    }

    void _LoadRestaurantScene()
    {
        IsComingFromRestaurant = false;
        RootBehaviour<StartGame>.Instance.LoadRestaurantScene();
    }

    void ShowGUI()
    {
        playButton.Appear();
        ParentalLock.visible = false;

        SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, STTouchPriority.MAX);
    }

    void ShowCrossPromo()
    {
        if (_renderCrosspromo)
        {
            MelreDor.Facade.ShowGUI();
        }
    }

    void HideCrossPromo()
    {
        MelreDor.Facade.HideGUI();
    }

    private void OnTouch(System.Collections.Generic.List<STTouch> touches)
    {
        // Only one touch drives the button. The first touch that qualifies is marked Used and
        // handed to the button, and the rest are ignored.
        if (playButton.touch == null)
        {
            for (int i = 0; i < touches.Count; ++i)
            {
                STTouch touch = touches[i];
                if (ShouldReceiveTouch(touch))
                {
                    touch.Used = true;
                    ReceiveTouch(touch);
                    break;
                }
            }
        }
    }

    public bool ShouldReceiveTouch(STTouch touch)
    {
        if (MelreDor.Facade.IsParentalLockVisible() || MelreDor.Facade.IsModalOpen())
        {
            return false;
        }

        // New presses are accepted only in Idle, with no parental lock or modal showing.
        return _state == State.Idle && playButton.InterestedInTouch(touch, true, _touchCamera);
    }

    public void ReceiveTouch(STTouch touch)
    {
        playButton.TakeTouch(touch);
        playButton.Press();
    }

    public bool IsGoingToRestaurant()
    {
        // True in HidingGUI, FadingOut and LoadingScene. `StartGame` checks this before quitting
        // on Escape.
        return _state == State.FadingOut || _state == State.HidingGUI || _state == State.LoadingScene;
    }
}
