// The intro, music and radio, vegan mode, the music setting, the debug menu, and device settings and memory, played
// through the start's scene builders.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SettingsJobTests
{
    const string MusicSetting = "music_enabled";
    const string VeganSetting = "vegan_food_enabled";

    // The clip follows the screen size, the SDK stand-in is asked to play it, then the start scene loads.
    [Theory]
    [InlineData(2048, 1536, "Intro_HD.mp4")]
    [InlineData(1280, 720, "Intro_High.mp4")]
    [InlineData(1024, 768, "Intro_Med.mp4")]
    [InlineData(800, 480, "Intro_Low.mp4")]
    public void IntroPlaysTheClipForTheScreenSizeThenLoadsTheStartScene(int width, int height, string clip)
    {
        List<string> logs = new List<string>();
        Application.LogCallback listener = (text, stack, type) => logs.Add(text);
        Application.logMessageReceived += listener;
        try
        {
            GameRunner.Load("Intro");
            Screen.SetSize(width, height, 264f);
            Assert.True(GameRunner.Until(() => SceneManager.GetActiveScene().name == "Start", 60));
        }
        finally
        {
            Application.logMessageReceived -= listener;
        }
        Assert.Contains("Intro movie (not played): " + clip, logs);
    }

    // The start screen plays its list; in the restaurant the radio plays station 0, and a tap on it at the
    // FoodPreparation counter moves to station 1: the player plays its clip, the dial follows, beats emit notes.
    [Fact]
    public void StartMusicThenATapOnTheRadioMovesToTheNextStation()
    {
        PlayerPrefs.DeleteKey(MusicSetting);
        GameRunner.Load("Start");
        StartScreenLogic logic = RootBehaviour<StartGame>.Instance.startScreenLogic;
        Assert.True(GameRunner.Until(() => logic.playButton.IsEnabled(), 200));
        GameRunner.Frames(2);
        Assert.Equal(0, AudioHub.start.musicList.GetCurrentIndex());
        Assert.True(PlaysClip(AudioHub.start.musicList.music[0].clip));

        GameRunner.Tap(1024, 384);
        Assert.True(GameRunner.Until(() => SceneManager.GetActiveScene().buildIndex == 3, 600));
        GameRunner.Frames(5);
        Game game = RootBehaviour<Game>.Instance;
        MusicList radioList = AudioHub.restaurant.musicList;
        RadioGUI radio = Object.FindObjectOfType<RadioGUI>();
        int beats = 0;
        foreach (MusicItem item in radioList.music)
        {
            item.markerData.OnMarkerTrigger += () => beats++;
        }
        Assert.Equal(0, radioList.GetCurrentIndex());
        Assert.True(PlaysClip(radioList.music[0].clip));

        GoToFoodPreparation(game);
        Vector3 radioOnScreen = game.cameraManager.mainCamera.WorldToScreenPoint(radio.touchCollider.transform.position);
        GameRunner.Tap(radioOnScreen.x, radioOnScreen.y);
        GameRunner.Frames(90);

        Assert.Equal(1, radioList.GetCurrentIndex());
        Assert.True(PlaysClip(radioList.music[1].clip));
        Assert.False(PlaysClip(radioList.music[0].clip));
        // Station 1 of 3 sits in the middle of the dial.
        Assert.Equal(Mathf.Lerp(radio.stationMinMax.x, radio.stationMinMax.y, 0.5f), radio.channelTransform.localPosition.x, 3);
        // Notes come on the beats (at most one each half second), none between them.
        Assert.InRange(radio.noteParticles.particleCount, 1, beats);
    }

    // With music_enabled 0 the start screen stays silent, and the restaurant's radio is hidden and ignores taps.
    [Fact]
    public void MusicDisabledKeepsTheGameSilentAndHidesTheRadio()
    {
        PlayerPrefs.SetInt(MusicSetting, 0);
        try
        {
            GameRunner.Load("Start");
            StartScreenLogic logic = RootBehaviour<StartGame>.Instance.startScreenLogic;
            Assert.True(GameRunner.Until(() => logic.playButton.IsEnabled(), 200));
            GameRunner.Frames(2);
            Assert.False(MusicPlayer.Instance.IsPlaying());

            GameRunner.Tap(1024, 384);
            Assert.True(GameRunner.Until(() => SceneManager.GetActiveScene().buildIndex == 3, 600));
            GameRunner.Frames(5);
            RadioGUI radio = Object.FindObjectOfType<RadioGUI>();
            Assert.False(radio.radioGroupGameObject.activeSelf);
            Assert.False(MusicPlayer.Instance.IsPlaying());
            Assert.Equal(-1, AudioHub.restaurant.musicList.GetCurrentIndex());
            GameRunner.Frames(60);
            Assert.Equal(0, radio.noteParticles.particleCount);
        }
        finally
        {
            PlayerPrefs.DeleteKey(MusicSetting);
        }
    }

    // The fridge's filter keeps one content set by the setting and destroys the other; the foods the fridge
    // offers are the kept set's, and its sign's mesh is swapped for the vegan one.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void VeganSettingChoosesTheFridgeContents(bool vegan)
    {
        PlayerPrefs.SetInt(VeganSetting, vegan ? 1 : 0);
        try
        {
            GameRunner.Load("Restaurant");
            GameRunner.Frames(2);
            Fridge fridge = RootBehaviour<Game>.Instance.fridge;
            Assert.Equal(vegan ? "Vegan" : "NonVegan", fridge.fridgeTypeFilter.selectedTransform.name);
            Assert.Null(fridge.fridgeTypeFilter.transform.Find(vegan ? "NonVegan" : "Vegan"));

            HashSet<FoodType> offered = new HashSet<FoodType>();
            foreach (FoodLoader loader in fridge.GetComponentsInChildren<FoodLoader>(true))
            {
                offered.Add(loader.foodBlueprint.Type);
            }
            Assert.Equal(vegan, offered.Contains(FoodType.LEAF_SHEET));
            Assert.Equal(!vegan, offered.Contains(FoodType.TUNA));
            Assert.Contains(FoodType.CUCUMBER, offered);
            // The fridge's sign shows the vegan mesh only in vegan mode.
            VeganModeMeshFilter sign = fridge.GetComponentInChildren<VeganModeMeshFilter>();
            Assert.Equal(vegan ? "LeafSign" : "FishSign", sign.targetMeshFilter.sharedMesh.name);
        }
        finally
        {
            PlayerPrefs.DeleteKey(VeganSetting);
        }
    }

    // A five-finger hold shows the HUD; its buttons toggle the FPS counter (with FoodManager's counts drawn) and
    // the logger, the marketing panel's toggle renders the guests alone on green, and its Food Anim hides the HUD and
    // plays the chosen food reaction on the seated guest; Q and A held together show it again.
    [Fact]
    public void FiveFingerHoldShowsTheDebugHudWhoseButtonsToggleWhatTheyName()
    {
        GameRunner.Load("Restaurant");
        GameRunner.Frames(5);
        DebugManager debug = DebugManager.Instance;
        Assert.False(debug.HUD.activeSelf);

        for (int finger = 0; finger < 5; finger++)
        {
            Input.SimulateTouch(finger, TouchPhase.Began, new Vector2(600 + finger * 200, 1000));
        }
        GameRunner.Frames(10);
        for (int finger = 0; finger < 5; finger++)
        {
            Input.SimulateTouch(finger, TouchPhase.Ended, new Vector2(600 + finger * 200, 1000));
        }
        GameRunner.Frames(2);
        Assert.True(DebugManager.isHudActive);
        Assert.True(debug.HUD.activeSelf);

        GameRunner.Click("Toggle FPS Counter");
        Assert.True(debug.FPSCounter.activeSelf);
        FoodManager foods = RootBehaviour<Game>.Instance.foodManager;
        Assert.Contains(" Food Instances #" + foods.GetFoodCount(), GUI.labelsDrawn);
        Assert.Contains(" Scene foods     #" + foods.sceneFoods.Count, GUI.labelsDrawn);
        GameRunner.Click("Toggle Logger");
        Assert.True(debug.Logger.activeSelf);
        GameRunner.Click("Toggle FPS Counter");
        Assert.False(debug.FPSCounter.activeSelf);
        Assert.Empty(GUI.labelsDrawn);

        Camera main = Camera.main;
        int mask = main.cullingMask;
        Character guest = RootBehaviour<Game>.Instance.characterManager.characters[0];
        GameRunner.Click("Toggle Chroma");
        Assert.Equal(1 << 31, main.cullingMask);
        Assert.Equal(Color.green, main.backgroundColor);
        Assert.Equal(31, guest.gameObject.layer);
        GameRunner.Click("Toggle Chroma");
        Assert.Equal(mask, main.cullingMask);
        Assert.Equal(LayerMask.NameToLayer("Default"), guest.gameObject.layer);
        Character seated = RootBehaviour<Game>.Instance.characterManager.GetActiveCharacter();
        Assert.True(GameRunner.Until(() => seated.IsAtServing(), 1500));
        GameRunner.Click("Food reaction", 3);
        GameRunner.Click("Food Anim");
        GameRunner.Frames(10);
        Assert.False(debug.HUD.activeSelf);
        Assert.Equal(3, seated.characterAnimator.animator.GetInteger("normalReactionSelection"));

        Input.SimulateKey(KeyCode.Q, true);
        Input.SimulateKey(KeyCode.A, true);
        GameRunner.Frames(1);
        Input.SimulateKey(KeyCode.Q, false);
        Input.SimulateKey(KeyCode.A, false);
        GameRunner.Frames(1);
        Assert.True(DebugManager.isHudActive);
        Assert.True(debug.HUD.activeSelf);
    }

    // The device filters apply once, from the resource, when the start screen sets up: the low-quality physics
    // filter, set to this device's model, passes, the others do not, so the higher settings win over what the intro had
    // set; the restaurant does not apply them again, and its new scene food has discrete collisions.
    [Fact]
    public void DeviceFiltersApplyOnceFromTheirResource()
    {
        GameRunner.Load("Intro");
        GameObject resource = (GameObject)Resources.Load("DeviceLockFilterManager");
        resource.GetComponent<DeviceLockFilterManager>().lowQualityPhysicsFilter.deviceModels = new[] { SystemInfo.deviceModel };
        Assert.True(GameRunner.Until(() => SceneManager.GetActiveScene().name == "Start", 60));
        GameRunner.Frames(2);
        Assert.Single(Object.FindObjectsOfType<DeviceLockFilterManager>());
        Assert.Equal(4, QualitySettings.antiAliasing);
        Assert.Equal(60, Application.targetFrameRate);
        Assert.Equal(4, Physics2D.velocityIterations);

        QualitySettings.antiAliasing = 2;
        SceneManager.LoadScene("Restaurant");
        GameRunner.Frames(3);
        Assert.NotNull(RootBehaviour<Game>.Instance);
        Assert.Single(Object.FindObjectsOfType<DeviceLockFilterManager>());
        Assert.Equal(2, QualitySettings.antiAliasing);
        GameRunner.TakeFromFridge(FoodType.TUNA);
        GameRunner.GoToSubStation(StationType.RollMat);
        Food food = GameRunner.DragOutOfTray(RootBehaviour<Game>.Instance.foodManager.trayFoods[0], new Vector2(1024, 900));
        Assert.Equal(CollisionDetectionMode2D.Discrete, food.foodRigidbody.collisionDetectionMode);
    }

    // A proxy texture loads the highest resolution whose filter passes on this device (an iPad4,1).
    [Theory]
    [InlineData("iPad4", "iPad", "high")]
    [InlineData("iPad5", "iPad4", "medium")]
    [InlineData("iPad5", "iPhone", "default")]
    public void ProxyTexturePicksTheResolutionItsFiltersPass(string highModel, string mediumModel, string expected)
    {
        ProxyTexture proxy = ScriptableObject.CreateInstance<ProxyTexture>();
        proxy.highResFilter = ScriptableObject.CreateInstance<DeviceLockFilter>();
        proxy.highResFilter.deviceModels = new[] { highModel };
        proxy.mediumResFilter = ScriptableObject.CreateInstance<DeviceLockFilter>();
        proxy.mediumResFilter.deviceModels = new[] { mediumModel };
        proxy.highResTexture = "proxy_high";
        proxy.mediumResTexture = "proxy_medium";
        proxy.defaultResTexture = "proxy_default";
        foreach (string res in new[] { "high", "medium", "default" })
        {
            Resources.Register("proxy_" + res, new Texture2D(2, 2) { name = "proxy_" + res });
        }
        Assert.Equal("proxy_" + expected, proxy.GetTexture().name);
    }

    // The low-memory event releases FoodManager's hull-rendering texture.
    [Fact]
    public void LowMemoryReleasesTheFoodManagersMemory()
    {
        GameRunner.Load("Restaurant");
        GameRunner.Frames(2);
        FoodManager foods = RootBehaviour<Game>.Instance.foodManager;
        FieldInfo texture = typeof(FoodManager).GetField("collidersTexture2D", BindingFlags.NonPublic | BindingFlags.Instance);
        // The hull of a mesh is found by rendering it into this texture, as the roll and shaper tools do.
        foods.GenerateColliderHullPaths(Placeholder.CubeMesh(), Vector3.one, Quaternion.identity, 0.01f, false, false);
        Texture2D rendered = (Texture2D)texture.GetValue(foods);
        Assert.True(rendered != null);

        Application.RaiseLowMemory();
        GameRunner.Frames(1);
        Assert.Null(texture.GetValue(foods));
        Assert.True(rendered == null);
    }

    static bool PlaysClip(AudioClip clip)
    {
        MusicLoop loop = MusicPlayer.Instance.GetMusicLoopWithAudioClip(clip);
        return loop != null && loop.source.isPlaying && loop.fadeOutT < 0f;
    }

    // The right corner arrow steps from the Door to the FoodPreparation counter.
    static void GoToFoodPreparation(Game game)
    {
        RoomArrowButton arrow = game.guiManager.stationNavigationCornerButtons.rightButton;
        Vector3 onScreen = game.cameraManager.guiCamera.WorldToScreenPoint(arrow.transform.position);
        GameRunner.Tap(onScreen.x, onScreen.y);
        Assert.True(GameRunner.Until(() => game.stationManager.station.type == StationType.FoodPreparation, 120));
        GameRunner.Frames(90);
    }
}
