/*
 * Loads this manager's prefab from Resources once and keeps it across scene loads. Its Awake reads
 * each device filter's Passed flag and applies matching quality settings: anti-aliasing, frame
 * rate and vsync, the 2D physics step and solver settings, and optionally half screen resolution.
 * A filter that passes selects the cheaper setting.
 */
using UnityEngine;

public class DeviceLockFilterManager : SingleBehaviour<DeviceLockFilterManager>
{
    /// <summary>
    /// The flag is static, so repeated Init calls instantiate the prefab only once per run.
    /// </summary>
    private static bool _isInit;

    [Header("Antialiasing")]
    public DeviceLockFilter antialiasingFilter;
    [Header("Lock Framerate")]
    public DeviceLockFilter lockFramerate;
    [Header("Screen Resolution")]
    public DeviceLockFilterResolution screenResolutionCheck;
    [Header("Physics quality")]
    public DeviceLockFilter lowQualityPhysicsFilter;
    [Header("Physics quality")]
    public DeviceLockFilter lowQualityParticleFilter;
    [Header("Photo Capture")]
    public DeviceLockFilterAndroidGraphicsDevice disablePhotoDropShadowFilter;

    public static void Init()
    {
        if (!_isInit)
        {
            _isInit = true;
            var prefab = Resources.Load("DeviceLockFilterManager");
            // The settings are applied in the instantiated copy's Awake, so calling Init is what
            // applies them.
            var go = Instantiate(prefab);
            DontDestroyOnLoad(go);
        }
    }

    void Awake()
    {
        if (antialiasingFilter.Passed)
        {
            QualitySettings.antiAliasing = 0;
        }
        else
        {
            QualitySettings.antiAliasing = 4;
        }

        if (lockFramerate.Passed)
        {
            // vSyncCount must be 0 here, because Unity ignores targetFrameRate while vsync is on.
            Application.targetFrameRate    = 30;
            QualitySettings.vSyncCount     = 0;
		}else
        {
            QualitySettings.vSyncCount     = 1;
            Application.targetFrameRate    = 60;
        }

        if (lowQualityPhysicsFilter.Passed)
        {
            // This is a step of about 1/30 s, matching the 30 fps lock, with fewer solver
            // iterations and sleep settings that let bodies settle sooner.
            Time.fixedDeltaTime         = 0.033333333f;
            Physics2D.positionIterations= 1;
            Physics2D.velocityIterations= 4;
            Physics2D.linearSleepTolerance  = 0.1f;
            Physics2D.angularSleepTolerance = 4f;
            Physics2D.timeToSleep       = 0.2f;
        }else
        {
            Time.fixedDeltaTime         = 0.02f;
            Physics2D.positionIterations= 3;
            Physics2D.velocityIterations= 8;
            Physics2D.linearSleepTolerance  = 0.01f;
            Physics2D.angularSleepTolerance = 2f;
            Physics2D.timeToSleep       = 0.5f;
        }

        // Only this filter is null-checked. When it is missing or does not pass, the resolution is
        // left unchanged.
        if (screenResolutionCheck != null && screenResolutionCheck.Passed)
        {
            ScreenResolutionManager.SetResolution(0.5f);
        }
    }
 }
