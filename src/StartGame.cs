/*
 * Root behaviour of the start scene. In play mode, `Setup` initialises device lock filtering,
 * logging and audio references. Each tick it publishes frame timing to static fields and quits on
 * Escape unless the play transition, parental lock or a modal is active. `LoadRestaurantScene`
 * loads the next scene only once.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class StartGame : RootBehaviour<StartGame>
{
    public static float StartMusicVolume = 0.8f;

    public AudioHubStartScene startAudioHub;
    public StartScreenLogic startScreenLogic;
    public AspectManager aspectManager;

    public static float time;
    public static float deltaTime;
    public static float clampedDeltaTime;

    bool _hasLoadedRestaurant = false;

    public override void Setup()
    {
        base.Setup();

        if (Application.isPlaying)
        {
            Input.gyro.enabled = false;
            
            DeviceLockFilterManager.Init();
            LogHandler.Init();
            AudioHub.SetRefs();
        }
    }

    public override void Tick()
    { 
        base.Tick();

        time = Time.time;
        deltaTime = Time.deltaTime;
        // Caps the step at 1/15 s, so a 0.1 s frame reports about 0.067 s.
        clampedDeltaTime = Mathf.Min(1 / 15f, deltaTime);
		
		if( Input.GetKeyDown(KeyCode.Escape) && !startScreenLogic.IsGoingToRestaurant() && !MelreDor.Facade.IsParentalLockVisible() && !MelreDor.Facade.IsModalOpen() )
		{

			Application.Quit();
		}
    }

    public void LoadRestaurantScene()
    {
        if (!_hasLoadedRestaurant)
        {
            _hasLoadedRestaurant = true;
            // Loads the scene that follows this one in the build order. The flag above prevents
            // repeated calls from starting a second load.
            SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().buildIndex + 1);
        }
    }
}
