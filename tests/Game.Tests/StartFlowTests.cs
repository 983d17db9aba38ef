using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Xunit;

public class StartFlowTests
{
    // The play button rests at (1024, 384) on the 2048x1536 screen once the intro pan and fade are done.
    [Fact]
    public void TappingPlayGoesThroughTheLoaderToTheRestaurant()
    {
        GameRunner.Load("Start");
        List<string> loaded = new List<string>();
        SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name);
        StartScreenLogic logic = RootBehaviour<StartGame>.Instance.startScreenLogic;

        Assert.True(GameRunner.Until(() => logic.playButton.IsEnabled(), 200));
        GameRunner.Tap(1024, 384);
        GameRunner.Until(() => SceneManager.GetActiveScene().buildIndex == 3, 600);

        Assert.Equal(new[] { "Loader", "Restaurant" }, loaded);
        Assert.Equal("Restaurant", SceneManager.GetActiveScene().name);
        Assert.True(RootBehaviour<Game>.Instance != null);
    }

    [Fact]
    public void LeavingTheRestaurantGoesThroughTheLoaderBackToTheStartScreen()
    {
        GameRunner.Load("Restaurant");
        GameRunner.Frames(2);
        List<string> loaded = new List<string>();
        SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name);

        RootBehaviour<Game>.Instance.LoadStartScene();
        Assert.True(GameRunner.Until(() => SceneManager.GetActiveScene().buildIndex == 1, 600));
        StartScreenLogic logic = RootBehaviour<StartGame>.Instance.startScreenLogic;
        Assert.True(GameRunner.Until(() => logic.playButton.IsEnabled(), 200));

        Assert.Equal(new[] { "Loader", "Start" }, loaded);
        Assert.False(StartScreenLogic.IsComingFromRestaurant);
    }
}
