// The start scene's builder: the StartGame root, the start screen logic and its camera, fade, play button, logo,
// audio and touch singletons, the outdoor props; and the project assets the code loads or instantiates.
using UnityEngine;
using UnityEngine.Audio;

public static class StartScene
{
    /// <summary>Where the camera rests after the intro pan (and after the return pan from the restaurant).</summary>
    public static readonly Vector3 CameraRestPosition = new Vector3(0f, 2f, -10f);

    static MusicPlayer s_MusicPlayerPrefab;
    static TransitionsHub s_TransitionsHub;

    /// <summary>Resources/DeviceLockFilterManager: the device filters, none of which match this device.</summary>
    public static void RegisterResources()
    {
        GameObject prefab = Host.MakePrefab(new GameObject("DeviceLockFilterManager"));
        DeviceLockFilterManager manager = prefab.AddComponent<DeviceLockFilterManager>();
        manager.antialiasingFilter = Filter<DeviceLockFilter>("AntialiasingFilter");
        manager.lockFramerate = Filter<DeviceLockFilter>("LockFramerateFilter");
        manager.lowQualityPhysicsFilter = Filter<DeviceLockFilter>("LowQualityPhysicsFilter");
        manager.lowQualityParticleFilter = Filter<DeviceLockFilter>("LowQualityParticleFilter");
        manager.disablePhotoDropShadowFilter = Filter<DeviceLockFilterAndroidGraphicsDevice>("DisablePhotoDropShadowFilter");
        // screenResolutionCheck stays unset (the code checks it): it would pass on any 2048-wide screen.
        Resources.Register("DeviceLockFilterManager", prefab);
    }

    static T Filter<T>(string name) where T : DeviceLockFilter
    {
        T filter = ScriptableObject.CreateInstance<T>();
        filter.name = name;
        return filter;
    }

    /// <summary>The persistent music player's prefab (a project asset), made on first use.</summary>
    public static MusicPlayer MusicPlayerPrefab()
    {
        if (s_MusicPlayerPrefab == null)
        {
            GameObject prefab = Host.MakePrefab(new GameObject("MusicPlayer"));
            s_MusicPlayerPrefab = prefab.AddComponent<MusicPlayer>();
            s_MusicPlayerPrefab.audioMixer = new AudioMixer { name = "MusicMixer" };
            s_MusicPlayerPrefab.mixerGroup = new AudioMixerGroup { name = "Music", audioMixer = s_MusicPlayerPrefab.audioMixer };
        }
        return s_MusicPlayerPrefab;
    }

    /// <summary>The transitions asset (a project asset) the start screen and the restaurant both read, made on first use.</summary>
    public static TransitionsHub Transitions()
    {
        if (s_TransitionsHub == null)
        {
            s_TransitionsHub = ScriptableObject.CreateInstance<TransitionsHub>();
            s_TransitionsHub.name = "TransitionsHub";
            s_TransitionsHub.toRestaurantFromTitleColor = Color.white;
            s_TransitionsHub.toTitlefromRestaurantColor = Color.white;
            s_TransitionsHub.defaultColor = Color.white;
        }
        return s_TransitionsHub;
    }

    public static void Build()
    {
        // Camera: pans down from the sky on entry; the fade quad draws over it.
        GameObject cameraObject = Placeholder.Child(null, "Main Camera", CameraRestPosition);
        cameraObject.tag = "MainCamera";
        Camera camera = cameraObject.AddComponent<Camera>();
        FadeQuad fadeQuad = cameraObject.AddComponent<FadeQuad>();
        fadeQuad.material = Placeholder.Material("FadeQuad");
        StartScreenCameraPan pan = cameraObject.AddComponent<StartScreenCameraPan>();
        pan.introPanStartPos = CameraRestPosition + new Vector3(0f, 8f, 0f);
        pan.introPanTargetPos = CameraRestPosition;
        // Shaped so the intro pan arrives at its target: with the empty curve the camera would stay in the sky.
        pan.introPanPosCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        pan.introPanDuration = 2f;
        pan.panStartPos = CameraRestPosition;
        pan.panTargetPos = new Vector3(0f, 1f, 6f);
        // The pan towards the door and the return from it (the curves read backwards); empty, the camera would not move.
        pan.panPosCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        pan.panRotCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        Transform sun = Placeholder.Child(null, "Sun", new Vector3(8f, 12f, 40f)).transform;
        Placeholder.Renderer(sun.gameObject, Placeholder.QuadMesh("Sun"));

        // Play button: the collider stays on the button, the graphics child is what the curves scale. Placed at
        // the view's centre line, a quarter of the view height up from its bottom edge: (1024, 384) on 2048x1536.
        float halfHeight = 10f * Mathf.Tan(30f * Mathf.Deg2Rad);
        GameObject buttonObject = Placeholder.Child(null, "PlayButton", CameraRestPosition + new Vector3(0f, -0.5f * halfHeight, 10f));
        BoxCollider buttonCollider = buttonObject.AddComponent<BoxCollider>();
        buttonCollider.size = new Vector3(3f, 1.5f, 0.2f);
        GameObject buttonGraphics = Placeholder.Child(buttonObject.transform, "Graphics");
        buttonGraphics.transform.localScale = new Vector3(3f, 1.5f, 1f);
        Placeholder.Renderer(buttonGraphics, Placeholder.QuadMesh("PlayButton"));
        UiAnimationCurveButton playButton = buttonObject.AddComponent<UiAnimationCurveButton>();
        playButton.hideOnStart = true;
        playButton.buttonTransform = buttonGraphics.transform;
        playButton.appearSound = Placeholder.Effect("PlayButtonAppear");
        playButton.pressSound = Placeholder.Effect("PlayButtonPress");

        BuildLogo();
        BuildProps();

        // Root and the scene's managers.
        GameObject root = new GameObject("StartGame");
        StartGame startGame = root.AddComponent<StartGame>();

        AudioHubStartScene audioHub = Placeholder.Child<AudioHubStartScene>(root.transform, "StartAudioHub");
        audioHub.musicList.music = new[] { new MusicItem { clip = Placeholder.Clip("StartMusic", 4f) } };
        audioHub.outdoorAmbience = Placeholder.Loop("OutdoorAmbience", 4f);
        audioHub.logoAppear = Placeholder.Effect("LogoAppear", 1f);
        startGame.startAudioHub = audioHub;

        StartScreenLogic logic = Placeholder.Child<StartScreenLogic>(root.transform, "StartScreenLogic");
        logic.musicPlayerPrefab = MusicPlayerPrefab();
        logic.fadeQuad = fadeQuad;
        logic.playButton = playButton;
        logic.startScreenCameraPan = pan;
        logic.sunTransform = sun;
        logic.transitionsHub = Transitions();
        startGame.startScreenLogic = logic;

        SimplyTouch touch = Placeholder.Child<SimplyTouch>(root.transform, "SimplyTouch");
        touch.MainCamera = camera;
        SimplyAudio audio = Placeholder.Child<SimplyAudio>(root.transform, "SimplyAudio");
        audio.mainCamera = camera;
        StartScreenAudioController audioController = Placeholder.Child<StartScreenAudioController>(root.transform, "StartScreenAudioController");
        audioController.audioMixer = new AudioMixer { name = "AmbienceMixer" };
        audioController.outdoorAmbienceStartingTimes = new[] { 0f, 1f, 2f };
    }

    // The title logo: its animator plays the intro, or skips it when coming back from the restaurant.
    static void BuildLogo()
    {
        GameObject logo = Placeholder.Child(null, "StartLogo", CameraRestPosition + new Vector3(0f, 2.5f, 10f));
        logo.transform.localScale = new Vector3(6f, 2f, 1f);
        Placeholder.Renderer(logo, Placeholder.QuadMesh("StartLogo"));

        RuntimeAnimatorController controller = new RuntimeAnimatorController { name = "StartLogo" };
        controller.parameters.Add(new AnimatorControllerParameter { name = "SkipIntro", type = AnimatorControllerParameterType.Bool });
        controller.parameters.Add(new AnimatorControllerParameter { name = "SkipIntroTrigger", type = AnimatorControllerParameterType.Trigger });
        RuntimeAnimatorController.Layer layer = new RuntimeAnimatorController.Layer { defaultState = "LogoIntro" };
        layer.states.Add(new RuntimeAnimatorController.State { name = "LogoIntro", length = 2f });
        layer.states.Add(new RuntimeAnimatorController.State { name = "LogoIdle", length = 2f, loop = true });
        layer.transitions.Add(new RuntimeAnimatorController.Transition { from = "LogoIntro", to = "LogoIdle",
            conditions = { new RuntimeAnimatorController.Condition { parameter = "SkipIntro" } } });
        layer.transitions.Add(new RuntimeAnimatorController.Transition { from = "LogoIntro", to = "LogoIdle", hasExitTime = true });
        controller.layers.Add(layer);

        Animator animator = logo.AddComponent<Animator>();
        animator.runtimeAnimatorController = controller;
        logo.AddComponent<StartLogo>().animator = animator;
    }

    // The outdoor view behind the title: the restaurant, its swinging sign and lantern, drifting clouds, a wind streak.
    static void BuildProps()
    {
        GameObject restaurant = Placeholder.Child(null, "Restaurant", new Vector3(0f, 0f, 15f));
        restaurant.transform.localScale = new Vector3(8f, 5f, 6f);
        Placeholder.Renderer(restaurant);

        GameObject sign = Placeholder.Child(null, "Sign", new Vector3(0f, 3f, 11.5f));
        sign.transform.localScale = new Vector3(3f, 1f, 0.2f);
        Placeholder.Renderer(sign);
        SinRotateObject signRock = sign.AddComponent<SinRotateObject>();
        signRock.rotationMagnitude = 5f;
        signRock.rotateInAxis = new Vector3(0f, 0f, 1f);

        GameObject lantern = Placeholder.Child(null, "Lantern", new Vector3(3f, 2f, 11.5f));
        lantern.transform.localScale = new Vector3(0.5f, 0.8f, 0.5f);
        Placeholder.Renderer(lantern);
        SinRotateObjectInAxis lanternRock = lantern.AddComponent<SinRotateObjectInAxis>();
        lanternRock.randomStartTime = true;
        lanternRock.axisMagintude = new Vector3(3f, 0f, 3f);

        GameObject clouds = Placeholder.Child(null, "Clouds", new Vector3(0f, 12f, 60f));
        clouds.transform.localScale = new Vector3(120f, 30f, 1f);
        ScrollTexture scroll = clouds.AddComponent<ScrollTexture>();
        scroll.rend = Placeholder.Renderer(clouds, Placeholder.QuadMesh("Clouds"));
        scroll.scrollSpeed = new Vector2(0.01f, 0f);

        GameObject wind = Placeholder.Child(null, "WindTrail");
        WindTrail windTrail = wind.AddComponent<WindTrail>();
        windTrail.trail = wind.AddComponent<TrailRenderer>();
        windTrail.startPos = new Vector3(-20f, 6f, 12f);
        windTrail.spred = new Vector2(3f, 2f);
        windTrail.windDuration = new Vector2(3f, 5f);
        windTrail.windRepeatWaitTime = new Vector2(2f, 6f);
        windTrail.loopInterval = new Vector2(4f, 8f);
    }
}
