// The restaurant's navigation: stepping between the main stations, zooming into a tool station and back, and the
// door's first-visit tutorial with its fridge reminders, driven by touches and keys as a player gives them.
using System;
using System.Reflection;
using UnityEngine;
using Xunit;

public class NavigationJobTests : IDisposable
{
    static Game G { get { return RootBehaviour<Game>.Instance; } }

    /// <summary>PlayerPrefs outlive a test: the tutorial count goes back to unset, as on a new install.</summary>
    public void Dispose()
    {
        PlayerPrefs.DeleteKey(Game.TUTORIAL_COUNT);
    }

    static Vector2 On(Camera camera, Vector3 world)
    {
        Vector3 s = camera.WorldToScreenPoint(world);
        return new Vector2(s.x, s.y);
    }

    static void Tap(Vector2 p)
    {
        GameRunner.Tap(p.x, p.y);
    }

    static void TapArrow(RoomArrowButton arrow)
    {
        Tap(On(G.cameraManager.guiCamera, arrow.transform.position));
    }

    /// <summary>Moves a held finger to the point in equal steps, one frame each.</summary>
    static void Move(int finger, Vector2 from, Vector2 to, int steps)
    {
        for (int i = 1; i <= steps; i++)
        {
            Input.SimulateTouch(finger, TouchPhase.Moved, Vector2.Lerp(from, to, (float)i / steps));
            GameRunner.Frames(1);
        }
    }

    static Vector2 TrayButton()
    {
        return On(G.trayManager.trayCamera, G.trayManager.trayButton.transform.position);
    }

    /// <summary>From the door: the tray button opens the tray (the door then shows the fridge), taps on the box in
    /// front take pieces into the tray, a swipe above the boxes goes on to the counter, where the tray is opened.</summary>
    static void TakePiecesToTheCounter(int pieces)
    {
        Tap(TrayButton());
        Assert.True(Reached(StationType.Fridge));
        GameRunner.Frames(30);
        Camera main = G.cameraManager.mainCamera;
        // The box in front: nearest the camera and the middle of the screen.
        FoodBox front = null;
        float best = float.MaxValue;
        foreach (FoodBox box in UnityEngine.Object.FindObjectsOfType<FoodBox>())
        {
            Vector3 p = main.WorldToScreenPoint(box.transform.position);
            float score = Mathf.Abs(p.x - 1024f) + p.z * 100f;
            if (score < best)
            {
                best = score;
                front = box;
            }
        }
        for (int i = 0; i < pieces; i++)
        {
            Tap(On(main, front.transform.position));
            GameRunner.Frames(30);
        }
        Assert.Equal(pieces, G.foodManager.trayFoods.Count);
        GameRunner.Drag(new Vector2(1600f, 1400f), new Vector2(400f, 1400f), 6);
        Assert.True(Reached(StationType.FoodPreparation));
        GameRunner.Frames(30);
        if (!G.trayManager.IsOpen())
        {
            Tap(TrayButton());
            GameRunner.Frames(40);
        }
    }

    /// <summary>Presses a tray food's plate and pulls the finger up out of the tray (the food comes into the scene),
    /// then on to the point, where the finger stays down.</summary>
    static void PullOutOfTray(TrayFood food, Vector2 to)
    {
        Vector2 from = GameRunner.PlateOnScreen(food.trayPlate);
        Vector2 above = new Vector2(from.x, from.y + 300f);
        Input.SimulateTouch(0, TouchPhase.Began, from);
        GameRunner.Frames(1);
        Move(0, from, above, 4);
        Move(0, above, to, 12);
    }

    static void Lift(Vector2 at)
    {
        Input.SimulateTouch(0, TouchPhase.Ended, at);
        GameRunner.Frames(1);
    }

    /// <summary>Runs frames until the station of the type is selected, no transition runs and it has started.</summary>
    static bool Reached(StationType type)
    {
        StationManager sm = G.stationManager;
        return GameRunner.Until(() => sm.type == type && !sm.IsTransitioning() && sm.station.stationStarted, 600);
    }

    /// <summary>The restaurant with the tutorial already seen three times, so nothing opens the tray on its own; the
    /// player waits for the fade-in to end.</summary>
    static void LoadRestaurantAfterTutorial()
    {
        PlayerPrefs.SetInt(Game.TUTORIAL_COUNT, 3);
        GameRunner.Load("Restaurant");
        Assert.True(Reached(StationType.Door));
        Assert.True(GameRunner.Until(() => !G.guiManager.fadeQuad.IsFading(), 300));
    }

    // A swipe to the left on the door's view steps right past the fridge to the counter; the corner arrows step
    // one station either way; the back key at a main station other than the door steps left.
    [Fact]
    public void SwipesArrowsAndTheBackKeyStepBetweenTheMainStations()
    {
        LoadRestaurantAfterTutorial();
        StationManager sm = G.stationManager;
        StationNavigationCornerButtons arrows = G.guiManager.stationNavigationCornerButtons;

        GameRunner.Drag(new Vector2(1536f, 768f), new Vector2(512f, 768f), 6);
        Assert.True(Reached(StationType.FoodPreparation));
        Assert.Equal(StationType.Door, sm.prevStation.type);
        Assert.False(sm.prevStation.stationStarted);

        GameRunner.Frames(10);
        TapArrow(arrows.rightButton);
        Assert.True(Reached(StationType.PlatePresentation));
        GameRunner.Frames(10);
        TapArrow(arrows.leftButton);
        Assert.True(Reached(StationType.FoodPreparation));
        GameRunner.Frames(10);
        TapArrow(arrows.leftButton);
        Assert.True(Reached(StationType.Fridge));
        GameRunner.Key(KeyCode.Escape);
        Assert.True(Reached(StationType.Door));
        // The camera has slid onto the door's view.
        Assert.True(Vector3.Distance(G.cameraManager.mainCamera.transform.position, sm.station.GetTargetTransform().position) < 0.2f);

        // A food pulled out of the tray and held at the right screen edge (a second finger has closed the tray) takes
        // the player on to the plating station, the food going along.
        TakePiecesToTheCounter(1);
        TrayFood piece = G.foodManager.trayFoods[0];
        FoodInstance food = piece.foodInstance;
        Vector2 held = new Vector2(1024f, 900f), edge = new Vector2(2020f, 900f);
        PullOutOfTray(piece, held);
        GameRunner.Tap(TrayButton().x, TrayButton().y, 1);
        Assert.False(G.trayManager.IsOpen());
        Move(0, held, edge, 8);
        Assert.True(GameRunner.Until(() => sm.type == StationType.PlatePresentation, 60));
        Assert.Equal(StationType.FoodPreparation, sm.prevStation.type);
        Move(0, edge, held, 8);
        Lift(held);
        Assert.True(Reached(StationType.PlatePresentation));
        Assert.Equal(new[] { food.foodGameObject }, G.foodManager.sceneFoods.ToArray());

        // The back key at a main station other than the door steps one station left.
        GameRunner.Key(KeyCode.Escape);
        Assert.True(Reached(StationType.FoodPreparation));
    }

    // Food lying untouched at the counter (here tapped out of the tray; food the player has touched since the last
    // zoom stays, by the game's rule) is parked on a temporal tray plate when the player steps to the next station,
    // and comes back where it was parked when he returns. (With no contact physics the food keeps falling meanwhile.)
    [Fact]
    public void FoodLeftAtAStationIsParkedOnTheTrayAndComesBackOnReturn()
    {
        LoadRestaurantAfterTutorial();
        StationNavigationCornerButtons arrows = G.guiManager.stationNavigationCornerButtons;
        TakePiecesToTheCounter(1);
        FoodInstance food = G.foodManager.trayFoods[0].foodInstance;
        Tap(GameRunner.PlateOnScreen(food.trayFood.trayPlate));
        GameRunner.Frames(60);
        Assert.Equal(new[] { food.foodGameObject }, G.foodManager.sceneFoods.ToArray());
        float x = food.transform.position.x;

        TapArrow(arrows.rightButton);
        Assert.True(Reached(StationType.PlatePresentation));
        Assert.Empty(G.foodManager.sceneFoods);
        Assert.Equal(StationType.FoodPreparation, food.trayFood.originalStation);
        Assert.Equal(TrayPlateType.Temporal, food.trayFood.trayPlate.plateType);
        Vector3 parked = food.trayFood.originalStationPosition;
        Assert.Equal(x, parked.x, 3);

        GameRunner.Frames(10);
        TapArrow(arrows.leftButton);
        Assert.True(GameRunner.Until(() => G.stationManager.type == StationType.FoodPreparation, 60));
        Assert.Equal(new[] { food.foodGameObject }, G.foodManager.sceneFoods.ToArray());
        Assert.True(Vector3.Distance(parked, food.transform.position) < 0.01f);
    }

    // Food dropped on a tool of the counter fades and zooms into its station with that food, while the food left
    // lying on the counter is parked on the tray; the back button returns, the tool's food going onto the tray and the
    // parked food coming back. A tap on a tool opens its station too.
    [Fact]
    public void FoodDroppedOnAToolOrATapOpensItsStationAndBackReturns()
    {
        LoadRestaurantAfterTutorial();
        StationManager sm = G.stationManager;
        Camera main = G.cameraManager.mainCamera;
        TakePiecesToTheCounter(2);
        FoodInstance left = G.foodManager.trayFoods[1].foodInstance, taken = G.foodManager.trayFoods[0].foodInstance;
        FoodPreparationStation counter = (FoodPreparationStation)sm.station;

        Vector2 onCounter = new Vector2(1024f, 900f);
        PullOutOfTray(left.trayFood, onCounter);
        Lift(onCounter);
        GameRunner.Frames(60);
        Vector2 rollMat = On(main, counter.StationTypeToSelectStationTool(StationType.RollMat).touchCollider.bounds.center);
        PullOutOfTray(taken.trayFood, rollMat);
        Lift(rollMat);
        GameRunner.Frames(1);
        Assert.True(sm.IsTransitioning());
        Assert.True(G.guiManager.fadeQuad.IsFading());
        Assert.True(Reached(StationType.RollMat));
        Assert.Equal(StationSetupType.SubStation, sm.station.setupType);
        Assert.False(counter.gameObject.activeSelf);
        Assert.Equal(new[] { taken.foodGameObject }, G.foodManager.sceneFoods.ToArray());
        Assert.Equal(StationType.FoodPreparation, left.trayFood.originalStation);

        UiAnimationCurveButton back = G.guiManager.backButton;
        Assert.True(GameRunner.Until(() => back.IsEnabled(), 120));
        Tap(On(G.cameraManager.guiCamera, back.transform.position));
        Assert.True(Reached(StationType.FoodPreparation));
        Assert.Equal(new[] { left.foodGameObject }, G.foodManager.sceneFoods.ToArray());
        Assert.True(G.trayManager.IsOpen());
        Assert.Equal(TrayPlateType.Temporal, taken.trayFood.trayPlate.plateType);
        // The tray scrolls to its left end, where that plate shows.
        GameRunner.Frames(60);
        Assert.InRange(GameRunner.PlateOnScreen(taken.trayFood.trayPlate).x, 0f, Screen.width);

        Tap(On(main, counter.StationTypeToSelectStationTool(StationType.Cutting).touchCollider.bounds.center));
        Assert.True(Reached(StationType.Cutting));
        GameRunner.Key(KeyCode.Escape);
        Assert.True(Reached(StationType.FoodPreparation));
        Assert.Equal(StationType.Cutting, sm.prevStation.type);
    }

    // On a first visit the home button shows after 10 s and the tray opens after 20 s, which takes the player to
    // the fridge and counts one tutorial run; back at the door, the fridge reminder comes after 15 s.
    [Fact]
    public void FirstVisitShowsHomeThenOpensTheFridgeAndLaterVisitsRemindOfIt()
    {
        PlayerPrefs.DeleteKey(Game.TUTORIAL_COUNT);
        GameRunner.Load("Restaurant");
        StationManager sm = G.stationManager;
        Assert.True(Reached(StationType.Door));
        float start = Time.time;

        Assert.True(GameRunner.Until(() => G.guiManager.exitToStartButton.IsEnabled(), 60 * 12));
        Assert.InRange(Time.time - start, 10f, 10.5f);
        Assert.False(G.trayManager.IsOpen());

        Assert.True(GameRunner.Until(() => G.trayManager.IsOpen(), 60 * 12));
        Assert.InRange(Time.time - start, 20f, 20.5f);
        Assert.True(Reached(StationType.Fridge));
        Assert.Equal(1, PlayerPrefs.GetInt(Game.TUTORIAL_COUNT, 0));

        // Closing the tray at the fridge brings the player back to the door.
        Tap(On(G.trayManager.trayCamera, G.trayManager.trayButton.transform.position));
        Assert.True(Reached(StationType.Door));
        FieldInfo reminders = typeof(DoorStation).GetField("_foodReminderCount", BindingFlags.NonPublic | BindingFlags.Instance);
        DoorStation door = (DoorStation)sm.station;
        GameRunner.Frames(60 * 14);
        Assert.Equal(0, (int)reminders.GetValue(door));
        GameRunner.Frames(60 * 2);
        Assert.Equal(1, (int)reminders.GetValue(door));
        Assert.Equal(1, PlayerPrefs.GetInt(Game.TUTORIAL_COUNT, 0));
    }
}
