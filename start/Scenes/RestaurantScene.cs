// The restaurant scene's builder: the Game root and everything it reaches. Each part lives in its own file.
// Convention (the game's touch code passes "camera z minus plane z" as a depth, so every restaurant camera looks along
// world -z): main station i sits at x = -2i, sub-stations in a row at y = -10. Station roots keep world axes
// (StationDragging moves the camera along the station's right, world +x, which is screen left); everything of a station
// is built under its StationView, turned half round about y, so in view space the camera pose is on local -z looking
// along local +z and local +x is screen right. In world space the cameras sit on +z looking along -z, screen right is
// world -x (the next station), "behind the counter" is world -z and "towards the camera" world +z; world-placed content
// follows this too.
using System.Collections.Generic;
using UnityEngine;

public static partial class RestaurantScene
{
    /// <summary>Half a turn about y: a station view's rotation, so its cameraSetup (on its local -z side) looks along world -z.</summary>
    internal static readonly Quaternion StationRotation = Quaternion.Euler(0f, 180f, 0f);

    /// <summary>The child of a station root that all of the station's objects are built under (made on first use),
    /// turned by StationRotation at the station's origin.</summary>
    internal static Transform StationView(Component station)
    {
        Transform view = station.transform.Find("View");
        if (view == null)
        {
            view = Placeholder.Child(station.transform, "View").transform;
            view.localRotation = StationRotation;
        }
        return view;
    }

    /// <summary>Common main-station settings: the station's view, arrows, a camera spot 5 units in front, a physics plane and
    /// the swipe collider. Returns the view.</summary>
    internal static Transform MainStation(Station station, StationType type)
    {
        Transform t = StationView(station);
        station.type = type;
        station.setupType = StationSetupType.MainStation;
        station.leftNavigationButton = StationNavigationButtonType.Arrow;
        station.rightNavigationButton = StationNavigationButtonType.Arrow;
        station.moveFoodBetweenStations = true;
        station.cameraSetup = Placeholder.Child(t, "CameraSetup", new Vector3(0f, 0f, -5f)).transform;
        station.physicsPlaneTransform = Placeholder.Child(t, "PhysicsPlane", new Vector3(0f, 0f, -1.5f)).transform;
        station.physicsPlaneTransform.localRotation = Quaternion.Euler(0f, 180f, 0f);   // facing the camera
        station.foodSpawnTransform = station.physicsPlaneTransform;
        BoxCollider touch = Placeholder.Child<BoxCollider>(t, "StationTouchCollider", new Vector3(0f, 0f, -1f));
        touch.size = new Vector3(8f, 6f, 0.1f);
        station.touchCollider = touch;
        return t;
    }

    public static void Build()
    {
        RestaurantBuild b = new RestaurantBuild();
        BuildCore(b);                         // RestaurantScene.Core.cs
        BuildStations(b);                     // RestaurantScene.Stations.cs
        BuildTrayAndFridge(b);                // RestaurantScene.TrayFridge.cs
        BuildPlatingServingCharacters(b);     // RestaurantScene.PlatingServing.cs
        FinishCore(b);                        // RestaurantScene.Core.cs: the station manager and groups, last wiring
        BuildDebugMenu(b);                    // RestaurantScene.Misc.cs
        BuildMiscProps(b);                    // RestaurantScene.Misc.cs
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
