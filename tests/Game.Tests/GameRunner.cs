// Test plumbing: a fresh engine with the game's scenes, then frames, taps, drags and keys fed as the start program does.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine is static: tests must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class GameRunner
{
    /// <summary>Resets the engine and the game's statics a new process starts with, registers the scenes, and
    /// loads the named scene (its Awakes have run; its Starts run on the next frame).</summary>
    public static void Load(string sceneName)
    {
        Host.Reset();
        // The game's random choices (guest order, tilts) are the same in every run.
        UnityEngine.Random.InitState(1);
        Screen.SetSize(2048, 1536, 264f);
        StartScreenLogic.IsComingFromRestaurant = false;
        FadeQuad.lastFadeColor = Color.white;
        // Init creates the persistent manager once per process; Host.Reset destroyed the last one.
        typeof(DeviceLockFilterManager).GetField("_isInit", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        SceneRegistry.RegisterAll();
        SceneManager.LoadScene(sceneName);
        Frames(1);
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n && !Host.quitRequested; i++)
        {
            Host.RunFrame();
        }
    }

    /// <summary>Runs frames until the condition holds (checked after each frame); false if it never did.</summary>
    public static bool Until(Func<bool> condition, int maxFrames)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            Host.RunFrame();
            if (condition())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>A finger down and up at a screen point (pixels, origin bottom-left): two frames.</summary>
    public static void Tap(float x, float y, int finger = 0)
    {
        Input.SimulateTouch(finger, TouchPhase.Began, new Vector2(x, y));
        Frames(1);
        Input.SimulateTouch(finger, TouchPhase.Ended, new Vector2(x, y));
        Frames(1);
    }

    /// <summary>Down at from, steps moves of equal length to to (one frame each), then up: steps + 2 frames.</summary>
    public static void Drag(Vector2 from, Vector2 to, int steps, int finger = 0)
    {
        Input.SimulateTouch(finger, TouchPhase.Began, from);
        Frames(1);
        for (int i = 1; i <= steps; i++)
        {
            Input.SimulateTouch(finger, TouchPhase.Moved, Vector2.Lerp(from, to, (float)i / steps));
            Frames(1);
        }
        Input.SimulateTouch(finger, TouchPhase.Ended, to);
        Frames(1);
    }

    /// <summary>A key pressed on one frame and released on the next.</summary>
    public static void Key(KeyCode key)
    {
        Input.SimulateKey(key, true);
        Frames(1);
        Input.SimulateKey(key, false);
        Frames(1);
    }

    /// <summary>A click on the shown uGUI control of that label, as the start's click line (a dropdown set to option): one frame.</summary>
    public static void Click(string label, int option = -1)
    {
        Assert.True(Program.Click(label, option), "No control " + label);
        Frames(1);
    }

    static Vector2 ScreenPoint(Camera camera, Vector3 world)
    {
        Vector3 p = camera.WorldToScreenPoint(world);
        return new Vector2(p.x, p.y);
    }

    /// <summary>The tray plate's screen point, as the tray camera of its layer shows it.</summary>
    public static Vector2 PlateOnScreen(TrayPlate plate)
    {
        return ScreenPoint(RootBehaviour<Game>.Instance.trayManager.GetTrayCamera(plate.gameObject.layer), plate.transform.position);
    }

    /// <summary>At the Door the player taps the tray button, which opens the fridge; for each type he swipes the drum up
    /// until that box's row is in front and taps the box, one piece into the tray. Ends at the fridge.</summary>
    public static void TakeFromFridge(params FoodType[] types)
    {
        Game g = RootBehaviour<Game>.Instance;
        Vector2 button = ScreenPoint(g.trayManager.trayCamera, g.trayManager.trayButton.transform.position);
        Tap(button.x, button.y);
        Assert.True(Until(() => g.stationManager.type == StationType.Fridge && !g.stationManager.IsTransitioning(), 240));
        Frames(30);
        foreach (FoodType type in types)
        {
            FoodBox box = GameObject.Find("FoodBox_" + type).GetComponent<FoodBox>();
            for (int i = 0; i < 6 && !box.isInteractable; i++)
            {
                Drag(new Vector2(1024, 700), new Vector2(1024, 1100), 8);
                Assert.True(Until(() => !g.fridge.IsScrolling(), 120));
            }
            Vector2 at = ScreenPoint(g.cameraManager.mainCamera, box.transform.position);
            Tap(at.x, at.y);
            Frames(10);
        }
    }

    /// <summary>Down, a move in steps, held still at the end, up.</summary>
    public static void DragAndHold(Vector2 from, Vector2 to, int steps = 20, int hold = 20)
    {
        Input.SimulateTouch(0, TouchPhase.Began, from);
        Frames(1);
        for (int i = 1; i <= steps; i++)
        {
            Input.SimulateTouch(0, TouchPhase.Moved, Vector2.Lerp(from, to, (float)i / steps));
            Frames(1);
        }
        for (int i = 0; i < hold; i++)
        {
            Input.SimulateTouch(0, TouchPhase.Moved, to);
            Frames(1);
        }
        Input.SimulateTouch(0, TouchPhase.Ended, to);
        Frames(1);
    }

    /// <summary>At the presentation station: drags the first tray food to the table point under a cell of the plate's grid
    /// (moved by an offset from the cell's centre, if given) and lets it settle.</summary>
    public static PlatingFood DragTrayFoodOntoPlate(int cell, Vector3 offset = default(Vector3))
    {
        Game g = RootBehaviour<Game>.Instance;
        PlatingStation station = (PlatingStation)g.stationManager.GetStation(StationType.PlatePresentation);
        TrayFood trayFood = g.foodManager.trayFoods[0];
        FoodGridCell target = station.mainFoodGrid.gridCells[cell];
        target.UpdatePositionData(true);
        Vector3 table = new Vector3(target.position.x, station.spinningPlate.plateTransform.position.y, target.position.z) + offset;
        DragAndHold(ScreenPoint(g.trayManager.GetTrayCamera(trayFood.gameObject.layer), trayFood.transform.position), ScreenPoint(g.cameraManager.mainCamera, table));
        Frames(60);
        return g.foodManager.platingFoods[g.foodManager.platingFoods.Count - 1];
    }

    /// <summary>From the Door or the fridge the player swipes left above the boxes, which steps on to the counter, and
    /// taps the sub-station's tool there (at the counter, only the tap), which opens it.</summary>
    public static void GoToSubStation(StationType subStation)
    {
        Game g = RootBehaviour<Game>.Instance;
        StationManager sm = g.stationManager;
        if (sm.type != StationType.FoodPreparation)
        {
            Drag(new Vector2(1600, 1400), new Vector2(400, 1400), 6);
            Assert.True(Until(() => sm.type == StationType.FoodPreparation && !sm.IsTransitioning(), 240));
            Frames(10);
        }
        ToolGUISelectStation tool = ((FoodPreparationStation)sm.station).StationTypeToSelectStationTool(subStation);
        Vector2 at = ScreenPoint(g.cameraManager.mainCamera, tool.touchCollider.bounds.center);
        Tap(at.x, at.y);
        Assert.True(Until(() => sm.type == subStation && !sm.IsTransitioning(), 240));
        Frames(10);
    }

    /// <summary>Presses the tray food's plate, drags it up out of the tray to the screen point and holds the finger there
    /// until the food, which follows the finger, shows there and is still; then lifts. Returns the food now in the scene.
    /// (At a station with gravity a held food rides up above the finger, so it never comes to rest under it.)</summary>
    public static Food DragOutOfTray(TrayFood trayFood, Vector2 to, int steps = 10)
    {
        Game g = RootBehaviour<Game>.Instance;
        FoodInstance instance = trayFood.foodInstance;
        Vector2 from = PlateOnScreen(trayFood.trayPlate);
        Input.SimulateTouch(0, TouchPhase.Began, from);
        Frames(1);
        for (int i = 1; i <= steps; i++)
        {
            Input.SimulateTouch(0, TouchPhase.Moved, Vector2.Lerp(from, to, (float)i / steps));
            Frames(1);
        }
        Until(() => instance.foodGameObject != null && instance.foodGameObject.foodRigidbody.velocity.magnitude < 0.05f
            && (to - ScreenPoint(g.cameraManager.mainCamera, instance.foodGameObject.transform.position)).magnitude < 5f, 120);
        Input.SimulateTouch(0, TouchPhase.Ended, to);
        Frames(1);
        return instance.foodGameObject;
    }
}
