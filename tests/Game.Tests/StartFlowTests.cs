using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Xunit;

public class StartFlowTests
{
    // The play button rests at (1024, 384) on the 2048x1536 screen once the intro pan and fade are done. Its tap pans
    // the camera towards the restaurant while the screen fades to the colour the restaurant then fades in from.
    [Fact]
    public void TappingPlayGoesThroughTheLoaderToTheRestaurant()
    {
        GameRunner.Load("Start");
        List<string> loaded = new List<string>();
        SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name);
        StartScreenLogic logic = RootBehaviour<StartGame>.Instance.startScreenLogic;
        UnityEngine.Transform camera = logic.startScreenCameraPan.transform;

        Assert.True(GameRunner.Until(() => logic.playButton.IsEnabled(), 200));
        GameRunner.Tap(1024, 384);
        Assert.True(GameRunner.Until(() => (camera.localPosition - StartScene.CameraRestPosition).magnitude > 1f, 120));
        GameRunner.Until(() => SceneManager.GetActiveScene().buildIndex == 3, 600);

        Assert.Equal(new[] { "Loader", "Restaurant" }, loaded);
        Assert.Equal("Restaurant", SceneManager.GetActiveScene().name);
        Assert.True(RootBehaviour<Game>.Instance != null);
        FadeQuad fade = RootBehaviour<Game>.Instance.guiManager.fadeQuad;
        GameRunner.Frames(1);
        Assert.True(fade.IsFading());
        Assert.Equal(FadeQuad.lastFadeColor, fade.GetCurrentColor());
    }

    // The back key on the start screen quits the game, but not once play was tapped and the screen fades out.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TheBackKeyQuitsFromTheStartScreenButNotDuringTheFadeOut(bool afterPlay)
    {
        GameRunner.Load("Start");
        StartScreenLogic logic = RootBehaviour<StartGame>.Instance.startScreenLogic;
        Assert.True(GameRunner.Until(() => logic.playButton.IsEnabled(), 200));
        if (afterPlay)
        {
            GameRunner.Tap(1024, 384);
            Assert.True(GameRunner.Until(() => logic.fadeQuad.IsFading(), 200));
        }

        GameRunner.Key(UnityEngine.KeyCode.Escape);
        Assert.Equal(!afterPlay, UnityEngine.Host.quitRequested);
    }

    // At the door (tutorial done) the home button shows after 1 s; its tap or the back key leaves the restaurant.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TheHomeButtonOrTheBackKeyAtTheDoorLeavesForTheStartScreen(bool backKey)
    {
        UnityEngine.PlayerPrefs.SetInt(Game.TUTORIAL_COUNT, 3);
        try
        {
            LeaveFromTheDoor(backKey);
        }
        finally
        {
            UnityEngine.PlayerPrefs.DeleteKey(Game.TUTORIAL_COUNT);
        }
    }

    static void LeaveFromTheDoor(bool backKey)
    {
        GameRunner.Load("Restaurant");
        List<string> loaded = new List<string>();
        SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name);
        Game game = RootBehaviour<Game>.Instance;
        UiAnimationCurveButton home = game.guiManager.exitToStartButton;
        Assert.True(GameRunner.Until(() => home.IsEnabled() && !game.guiManager.fadeQuad.IsFading(), 300));

        if (backKey)
        {
            GameRunner.Key(UnityEngine.KeyCode.Escape);
        }
        else
        {
            UnityEngine.Vector3 p = game.cameraManager.guiCamera.WorldToScreenPoint(home.transform.position);
            GameRunner.Tap(p.x, p.y);
        }
        Assert.True(game.stationManager.IsExitingRestaurant());
        Assert.True(GameRunner.Until(() => SceneManager.GetActiveScene().buildIndex == 1, 600));
        Assert.Equal(new[] { "Loader", "Start" }, loaded);
        StartScreenLogic logic = RootBehaviour<StartGame>.Instance.startScreenLogic;
        // The camera comes back from half way to the restaurant to its rest.
        UnityEngine.Transform camera = logic.startScreenCameraPan.transform;
        Assert.True(GameRunner.Until(() => (camera.localPosition - StartScene.CameraRestPosition).magnitude > 1f, 30));
        Assert.True(GameRunner.Until(() => logic.playButton.IsEnabled(), 200));
        Assert.Equal(StartScene.CameraRestPosition, camera.localPosition);
    }
}
