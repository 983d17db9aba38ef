// The restaurant scene's builder: the Game root and everything it reaches. Each part lives in its own file.
using System.Collections.Generic;
using UnityEngine;

public static partial class RestaurantScene
{
    public static void Build()
    {
        RestaurantBuild b = new RestaurantBuild();
        BuildCore(b);                         // RestaurantScene.Core.cs
        BuildStations(b);                     // RestaurantScene.Stations.cs
        BuildTrayAndFridge(b);                // RestaurantScene.TrayFridge.cs
        BuildPlatingServingCharacters(b);     // RestaurantScene.PlatingServing.cs
        FinishCore(b);                        // RestaurantScene.Core.cs: the station manager and groups, last wiring
    }
}

/// <summary>What the parts of the restaurant builder hand each other. Each part declares the fields it fills
/// in its own file (partial), and says there which fields of the others it reads.</summary>
public partial class RestaurantBuild
{
    /// <summary>Stations of group 0 (main, reached by swipes) and group 1 (sub-stations, zoomed in), added by every part.</summary>
    public readonly List<Station> mainStations = new List<Station>();
    public readonly List<Station> subStations = new List<Station>();
}
