// Registers the game's scenes in the build order the code's indices need, and the resources it loads.
using UnityEngine;

public static class SceneRegistry
{
    /// <summary>Intro (0) loads "Start" by name; Start (1), Loader (2) and Restaurant (3) move by build index +-1.</summary>
    public static void RegisterAll()
    {
        Host.RegisterScene("Intro", IntroScene.Build);
        Host.RegisterScene("Start", StartScene.Build);
        Host.RegisterScene("Loader", LoaderScene.Build);
        Host.RegisterScene("Restaurant", RestaurantScene.Build);
        StartScene.RegisterResources();
    }
}
