/*
 * Root object that holds the scene's managers, audio controllers and hubs and drives per-frame
 * timing. Each Tick copies Unity's time values into static fields that other code reads, advances
 * any slow-motion effect along its curve through Time.timeScale, and routes the Escape key to the
 * current station. Setup registers a low-memory handler, and Unsetup removes it in play mode.
 * Static helpers read and write player settings in PlayerPrefs.
 */
using System.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Game : RootBehaviour<Game>
{
    public static float time;
    public static float unscaledTime;
    public static float deltaTime;
    public static float unscaledDeltaTime;
    public static float clampedDeltaTime;
    public static float smoothDeltaTime;
    public static float clampedSmoothDeltaTime;

    public enum DebugPrintType
    {
        Log,
        Warning,
        Error
    }

    [HeaderAttribute("Managers")]
    public CameraManager cameraManager;
    public StationManager stationManager;
    public ToolManager toolManager;
    public AspectManager aspectManager;
    public FoodManager foodManager;
    public GUIManager guiManager;
    public ParticleEffectsManager particleEffectsManager;
    public CharacterManager characterManager;
    public Fridge fridge;
    public TrayManager trayManager;
    public FoodDraggerController foodDraggerController;
    public PathManager pathManager;
    public MagicBackgroundWall magicBackgroundWall;
    public PhotoCaptureController photoCaptureController;

    [HeaderAttribute("Audio Controllers")]
    public RestaurantAudioController restaurantAudioController;
    public FoodAudioController foodAudioController;

    [HeaderAttribute("Hubs")]
    public AnimationCurveHub animationCurveHub;
    public AudioHub restaurantAudioHub;
    public AudioHub foodAudioHub;
    public StationLimitsHub limitsHub;
    public TransitionsHub transitionsHub;

    [HeaderAttribute("Configuration")]
    public SceneStartEditorConfigurationLoader sceneStartEditorConfigurationLoader;

    private AnimationCurve _slowTimeAnimationCurve;
    private float _slowTimeAnimationSpeed = 1;
    /// <summary>
    /// Curve time of the running slow-motion effect; a negative value means no effect is running.
    /// </summary>
    private float _slowTimeAnimationTime = -1;
    private float _slowTimeAnimationDuration = 1;

    public static string VEGAN_MODE_SETTING = "vegan_food_enabled";
    public static string TUTORIAL_COUNT = "tutorial_count";
    public static float RestaurantMusicVolume = 0.3f;

    public override void Setup()
    {
        base.Setup();

        // LoadStartScene does nothing while this flag is set, so clearing it here lets the start
        // scene be loaded again.
        StartScreenLogic.IsComingFromRestaurant = false;

        if (Application.isPlaying)
        {
            LogHandler.Init();
            DeviceLockFilterManager.Init();

            AudioHub.SetRefs();
        }

        stationManager.SetStationSetup();

        Application.lowMemory += OnLowMemory;
    }

    private void OnLowMemory()
    {
        Instance.foodManager.ReleaseMemory();
        System.GC.Collect();
        Resources.UnloadUnusedAssets();
    }

    public override void Unsetup()
    {
        base.Unsetup();
        if (Application.isPlaying)
        {
            AudioHub.UnsetRefs();
            Application.lowMemory -= OnLowMemory;
        }
    }

    public void SlowTime(float duration, AnimationCurve curve = null)
    {
        // A request made while an effect is already running is ignored rather than restarting it.
        if(_slowTimeAnimationTime < 0)
        {
            _slowTimeAnimationTime = 0;
            if(curve == null)
            {
                _slowTimeAnimationCurve = Instance.animationCurveHub.general.slowTimeCurve;
            }
            else
            {
                _slowTimeAnimationCurve = curve;
            }
            _slowTimeAnimationDuration = _slowTimeAnimationCurve.Duration();
            // Speed maps the curve onto the requested real-time duration: a 2-second curve asked
            // to last 0.5 s runs at speed 4.
            _slowTimeAnimationSpeed = _slowTimeAnimationDuration / duration;
        }
    }

    public override void Tick()
    {
        base.Tick();

        time = Time.time;
        deltaTime = Time.deltaTime;
        // Caps the step at about 0.0667 s, so a 0.2 s hitch counts as 0.0667; the smoothed value
        // below is capped at about 0.0333 s.
        clampedDeltaTime = Mathf.Min(0.066666667f, deltaTime);
        smoothDeltaTime = Time.smoothDeltaTime;
        clampedSmoothDeltaTime = Mathf.Min(0.033333335f, smoothDeltaTime);
        unscaledTime = Time.unscaledTime;
        unscaledDeltaTime = Time.unscaledDeltaTime;
        if (_slowTimeAnimationTime >= 0)
        {
            // Advances on unscaled time so that the slowdown it applies does not also slow its own
            // progress.
            _slowTimeAnimationTime += Time.unscaledDeltaTime * _slowTimeAnimationSpeed;
            Time.timeScale = _slowTimeAnimationCurve.Evaluate(_slowTimeAnimationTime);
            // Once past the curve's end, the time scale snaps back to 1 and the effect is marked
            // idle.
            if(_slowTimeAnimationTime > _slowTimeAnimationDuration)
            {
                Time.timeScale = 1;
                _slowTimeAnimationTime = -1;
            }
        }

        // Escape is ignored during station transitions and while leaving the restaurant; otherwise
        // an open photo is dismissed first, a sub-station goes back, the door station goes home
        // and any other station presses the left button.
        if(Input.GetKeyDown(KeyCode.Escape) && !stationManager.IsTransitioning() && !stationManager.IsExitingRestaurant())
        {
            Station myStation = stationManager.station;
            if (myStation != null)
            {
                if (photoCaptureController.IsTakingPhoto)
                {
                    photoCaptureController.DismissPhoto();
                }
                else
                {
                    if (myStation.setupType == StationSetupType.SubStation)
                    {
                        guiManager.PressBackButton();
                    }
                    else if (stationManager.type == StationType.Door)
                    {
                        guiManager.PressHomeButton();
                    }
                    else
                    {
                        stationManager.PressLeftButton();
                    }
                }
                
            }
        }
    }


    public void LoadStartScene()
    {
        if (!StartScreenLogic.IsComingFromRestaurant)
        {
            StartScreenLogic.IsComingFromRestaurant = true;
            // Loads the scene one build index before the active one, replacing the current scene.
            SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().buildIndex - 1, LoadSceneMode.Single);
        }
    }

    public static bool IsMusicEnabled()
    {
        // Music is on unless the stored value is 0, so a missing key counts as enabled, while
        // vegan mode below defaults to off.
        return PlayerPrefs.GetInt("music_enabled", 1) != 0;
    }

    public static bool IsVeganModeEnabled()
    {
        return PlayerPrefs.GetInt(VEGAN_MODE_SETTING, 0) != 0;
    }

    public static int GetTutorialCount()
    {
        return PlayerPrefs.GetInt(TUTORIAL_COUNT, 0);
    }

    public static void IncreaseTutorialCount()
    {
        // A missing key reads as 0, so the first call stores 1.
        PlayerPrefs.SetInt(TUTORIAL_COUNT, GetTutorialCount()+1);
    }

    public static void ResetTutorial()
    {
        // With the key deleted, GetTutorialCount returns 0 again.
        PlayerPrefs.DeleteKey(TUTORIAL_COUNT);
    }
    /// <summary>
    /// Because of the Conditional attribute, calls to this method, including the evaluation of
    /// their arguments, are dropped unless GAME_DEBUG is defined where they are made.
    /// </summary>
    [Conditional("GAME_DEBUG")]
    public static void DebugPrint(string debugMessage, DebugPrintType type = DebugPrintType.Log)
    {
    }
}
