// The fridge, food moved in a station, the tray and the trash, played through touches.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class FridgeTrayJobTests : System.IDisposable
{
    readonly ITestOutputHelper o;
    readonly List<string> _errors = new List<string>();

    public FridgeTrayJobTests(ITestOutputHelper o)
    {
        this.o = o;
        Application.logMessageReceived += OnLog;
    }

    void OnLog(string message, string stackTrace, LogType type)
    {
        if (type == LogType.Exception || type == LogType.Error)
        {
            _errors.Add(message + "\n" + stackTrace);
        }
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        foreach (string e in _errors) o.WriteLine(e);
    }

    static object Field(object obj, string name)
    {
        return obj.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(obj);
    }

    static FoodBox Box(string type)
    {
        return GameObject.Find("FoodBox_" + type).GetComponent<FoodBox>();
    }

    static int Count(FoodBox box)
    {
        return (int)Field(box, "_ingredientCount");
    }

    static void TapAt(Camera camera, Vector3 world)
    {
        Vector3 p = camera.WorldToScreenPoint(world);
        GameRunner.Tap(p.x, p.y);
    }

    /// <summary>The restaurant from its start; the player taps the tray button at the Door, which opens the fridge.</summary>
    static Game EnterFridge()
    {
        GameRunner.Load("Restaurant");
        GameRunner.Frames(30);
        Game g = RootBehaviour<Game>.Instance;
        TapAt(g.trayManager.trayCamera, g.trayManager.trayButton.transform.position);
        Assert.True(GameRunner.Until(() => g.stationManager.station.type == StationType.Fridge && !g.stationManager.IsTransitioning(), 240));
        GameRunner.Frames(30);
        return g;
    }

    // From the Door the tray button opens the fridge; a swipe turns the drum, taps take pieces, a drag from the
    // tray back onto the fridge returns one, a tap under the boxes turns the drum, and the emptied box refills once the
    // player has gone on to the counter.
    [Fact]
    public void FridgeGivesFoodTakesItBackAndRefillsEmptyBoxes()
    {
        Game g = EnterFridge();
        Fridge fridge = g.fridge;
        Camera main = g.cameraManager.mainCamera;
        FoodBox cucumber = Box("CUCUMBER"), avocado = Box("AVOCADO");
        Assert.False(cucumber.isInteractable);
        FoodLoader[] avocadoPieces = avocado.GetComponentsInChildren<FoodLoader>(true);
        Vector3[] places = System.Array.ConvertAll(avocadoPieces, p => p.transform.localPosition);

        // Swipe up over the drum: the next row (cucumber, avocado, carrot) comes round to the front.
        GameRunner.Drag(new Vector2(1024, 700), new Vector2(1024, 1100), 8);
        Assert.True(GameRunner.Until(() => !fridge.IsScrolling(), 120));
        Assert.Equal(1, (int)Field(fridge, "_selectedRow"));
        Assert.True(cucumber.isInteractable);

        for (int i = 0; i < 3; i++)
        {
            TapAt(main, cucumber.transform.position);
            GameRunner.Frames(10);
        }
        TapAt(main, avocado.transform.position);
        GameRunner.Frames(60);
        Assert.Equal(0, Count(cucumber));
        Assert.Equal(2, Count(avocado));
        Assert.Equal(4, g.foodManager.trayFoods.Count);
        foreach (TrayFood food in g.foodManager.trayFoods)
        {
            Assert.True(food.foodInstance.isFreshFromBox);
            Assert.Equal(TrayPlateType.Temporal, food.trayPlate.plateType);
        }

        // The avocado lies on top of the temporal plate; dragged up onto the fridge it flies back into its place in its box.
        TrayFood avocadoPiece = g.foodManager.trayFoods.Find(f => f.foodInstance.blueprint.Type == FoodType.AVOCADO);
        Vector3 from = GameRunner.PlateOnScreen(avocadoPiece.trayPlate);
        Vector3 to = main.WorldToScreenPoint(avocado.transform.position);
        GameRunner.Drag(from, to, 30);
        GameRunner.Frames(10);
        Assert.Equal(3, Count(avocado));
        Assert.Equal(3, g.foodManager.trayFoods.Count);
        Assert.True(avocadoPiece == null);
        GameRunner.Frames(20);
        for (int i = 0; i < avocadoPieces.Length; i++)
        {
            Assert.True(avocadoPieces[i].gameObject.activeSelf && (avocadoPieces[i].transform.localPosition - places[i]).magnitude < 0.01f);
        }

        // A tap under the boxes, above the open tray, turns the drum on by a row.
        TapAt(main, fridge.touchBottomArea.bounds.center);
        Assert.True(GameRunner.Until(() => !fridge.IsScrolling(), 120));
        Assert.Equal(2, (int)Field(fridge, "_selectedRow"));

        // An octopus from this row; three rows round, its row is the one of the six not live. Dragged up onto the
        // fridge, the piece turns the drum back and goes into its box.
        FoodBox octopus = Box("OCTOPUS");
        TapAt(main, octopus.transform.position);
        GameRunner.Frames(60);
        for (int i = 0; i < 3; i++)
        {
            GameRunner.Drag(new Vector2(1024, 700), new Vector2(1024, 1100), 8);
            Assert.True(GameRunner.Until(() => !fridge.IsScrolling(), 120));
        }
        Assert.Equal(5, (int)Field(fridge, "_selectedRow"));
        TrayFood octopusPiece = g.foodManager.trayFoods.Find(f => f.foodInstance.blueprint.Type == FoodType.OCTOPUS);
        from = GameRunner.PlateOnScreen(octopusPiece.trayPlate);
        GameRunner.Drag(from, new Vector2(1024, 1000), 30);
        Assert.True(GameRunner.Until(() => !fridge.IsScrolling(), 120));
        Assert.Equal(3, Count(octopus));
        Assert.Equal(3, g.foodManager.trayFoods.Count);
        Assert.True(octopusPiece == null);

        // A sideways swipe above the boxes passes the touch on: the counter comes in and the empty box refills.
        GameRunner.Drag(new Vector2(1600, 1400), new Vector2(400, 1400), 6);
        Assert.True(GameRunner.Until(() => g.stationManager.station.type == StationType.FoodPreparation, 120));
        Assert.True(GameRunner.Until(() => Count(cucumber) == 3, 240));
        Assert.Equal(3, Count(avocado));
    }

    // A piece flicked from its box has had no plate. Released over the tray it lands on the nearer of the topper and
    // condiment plates (here the condiment plate); released short of the tray, where the scene and the fridge refuse
    // it, on the topper plate.
    [Theory]
    [InlineData(150f, TrayPlateType.Condiment)]
    [InlineData(500f, TrayPlateType.Topper)]
    public void APieceFlickedFromItsBoxLandsOnATopperOrCondimentPlate(float releaseY, TrayPlateType plate)
    {
        Game g = EnterFridge();
        FoodBox tuna = Box("TUNA");
        Assert.True(tuna.isInteractable);
        Vector3 at = g.cameraManager.mainCamera.WorldToScreenPoint(tuna.transform.position);
        GameRunner.Drag(at, new Vector2(at.x, releaseY), 4);
        TrayFood piece = Assert.Single(g.foodManager.trayFoods);
        Assert.Equal(plate, piece.trayPlate.plateType);
    }

    /// <summary>From the fridge the player taps the named boxes, swipes on to the counter, taps the sub-station's button
    /// and opens the tray there if it is closed.</summary>
    static Game TakeFoodTo(StationType subStation, params FoodType[] boxes)
    {
        GameRunner.Load("Restaurant");
        GameRunner.Frames(30);
        Game g = RootBehaviour<Game>.Instance;
        GameRunner.TakeFromFridge(boxes);
        GameRunner.GoToSubStation(subStation);
        GameRunner.Frames(20);
        if (!g.trayManager.IsOpen())
        {
            TapAt(g.trayManager.trayCamera, g.trayManager.trayButton.transform.position);
            GameRunner.Frames(30);
        }
        return g;
    }

    // On the roll mat a drag moves the food with the target joint the dragger adds with its own settings; a tap
    // with the tray open throws it into the tray.
    [Fact]
    public void FoodIsDraggedOnTheMatAndTappedBackIntoTheTray()
    {
        Game g = TakeFoodTo(StationType.RollMat, FoodType.TUNA);
        Camera main = g.cameraManager.mainCamera;
        TrayFood tuna = g.foodManager.trayFoods[0];
        GameRunner.Drag(GameRunner.PlateOnScreen(tuna.trayPlate), new Vector2(1024, 900), 30);
        GameRunner.Frames(60);
        Food food = Assert.Single(g.foodManager.sceneFoods);

        Vector3 start = main.WorldToScreenPoint(food.transform.position);
        Vector3 end = start + new Vector3(400f, 0f, 0f);
        Input.SimulateTouch(0, TouchPhase.Began, start);
        GameRunner.Frames(1);
        for (int i = 1; i <= 60; i++)
        {
            Input.SimulateTouch(0, TouchPhase.Moved, Vector3.Lerp(start, end, i / 60f));
            GameRunner.Frames(1);
        }
        TargetJoint2D joint = food.GetComponent<TargetJoint2D>();
        Assert.NotNull(food.dragger);
        Assert.True(joint != null && joint.enabled && joint.maxForce == 500f);
        Assert.True(main.WorldToScreenPoint(food.transform.position).x > start.x + 300f);
        Input.SimulateTouch(0, TouchPhase.Ended, end);
        GameRunner.Frames(30);
        Assert.True(food.dragger == null);

        Vector3 at = main.WorldToScreenPoint(food.transform.position);
        GameRunner.Tap(at.x, at.y);
        GameRunner.Frames(30);
        Assert.Empty(g.foodManager.sceneFoods);
        TrayFood back = Assert.Single(g.foodManager.trayFoods);
        Assert.Equal(FoodType.TUNA, back.foodInstance.blueprint.Type);
        Assert.Equal(TrayPlateType.Temporal, back.trayPlate.plateType);
    }

    // Away from the Door and the fridge, swipes over the tray and its button open and close it, the switcher swaps
    // plates and condiments, and food pulled up out of the tray becomes food of the station in view.
    [Fact]
    public void TrayOpensClosesSwitchesAndLetsFoodOut()
    {
        Game g = TakeFoodTo(StationType.RollMat, FoodType.SALMON);
        TrayManager tm = g.trayManager;
        Assert.True(tm.IsOpen());
        GameRunner.Drag(new Vector2(1024, 200), new Vector2(1024, 20), 4);
        Assert.False(tm.IsOpen());
        GameRunner.Frames(30);
        GameRunner.Drag(new Vector2(1024, 20), new Vector2(1024, 250), 4);
        Assert.True(tm.IsOpen());
        GameRunner.Frames(30);
        TapAt(tm.trayCamera, tm.trayButton.transform.position);
        Assert.False(tm.IsOpen());
        GameRunner.Frames(30);
        TapAt(tm.trayCamera, tm.trayButton.transform.position);
        Assert.True(tm.IsOpen());
        GameRunner.Frames(30);

        TapAt(tm.trayCamera, tm.traySwitcherButton.transform.position);
        Assert.True(tm.condimentsTray.IsShowing());
        Assert.False(tm.platesTray.IsShowing());
        GameRunner.Frames(30);
        TapAt(tm.trayCamera, tm.traySwitcherButton.transform.position);
        Assert.True(tm.platesTray.IsShowing());
        GameRunner.Frames(30);

        TrayFood salmon = g.foodManager.trayFoods[0];
        GameRunner.Drag(GameRunner.PlateOnScreen(salmon.trayPlate), new Vector2(1024, 900), 30);
        GameRunner.Frames(60);
        Assert.Empty(g.foodManager.trayFoods);
        Food food = Assert.Single(g.foodManager.sceneFoods);
        Assert.Equal(FoodType.SALMON, food.foodInstance.blueprint.Type);
        Transform plane = g.stationManager.station.physicsPlaneTransform;
        Assert.True(Mathf.Abs(plane.InverseTransformPoint(food.transform.position).z) < 0.01f);
        Vector3 seen = g.cameraManager.mainCamera.WorldToViewportPoint(food.transform.position);
        Assert.InRange(seen.x, 0f, 1f);
        Assert.InRange(seen.y, 0f, 1f);
    }

    // A press on the trash can turns trash mode on; a tap on tray food then throws it away, and food dragged onto
    // the can goes too. Each is destroyed and fills the can.
    [Fact]
    public void TrashCanTakesTappedAndDroppedFood()
    {
        Game g = TakeFoodTo(StationType.RollMat, FoodType.TUNA, FoodType.SALMON, FoodType.SHRIMP);
        TrayManager tm = g.trayManager;
        TrayTrashCan can = tm.trayTrashCan;
        int foods = g.foodManager.GetFoodCount();
        Assert.Equal(3, g.foodManager.trayFoods.Count);

        TapAt(tm.trayCamera, can.transform.position);
        Assert.True(tm.IsTrashModeActive());
        TrayFood shrimp = g.foodManager.trayFoods[2];
        GameRunner.Tap(GameRunner.PlateOnScreen(shrimp.trayPlate).x, GameRunner.PlateOnScreen(shrimp.trayPlate).y);
        Assert.True(GameRunner.Until(() => shrimp == null, 180));
        Assert.Equal(foods - 1, g.foodManager.GetFoodCount());
        Assert.Equal(1, (int)Field(can, "_foodCount"));

        GameRunner.Frames(30);
        TrayFood salmon = g.foodManager.trayFoods[1];
        GameRunner.Drag(GameRunner.PlateOnScreen(salmon.trayPlate), tm.trayCamera.WorldToScreenPoint(can.transform.position), 30);
        Assert.False(tm.IsTrashModeActive());
        Assert.True(GameRunner.Until(() => salmon == null, 180));
        Assert.Equal(foods - 2, g.foodManager.GetFoodCount());
        Assert.Equal(2, (int)Field(can, "_foodCount"));
    }

    // The roll mat holds only so much food (RollingArea.ingredientsAreaLimit); a second piece tapped out
    // of the tray sends the older one back.
    [Fact]
    public void MatSendsItsOldestFoodBackToTheTrayPastItsLimit()
    {
        Game g = TakeFoodTo(StationType.RollMat, FoodType.SALMON, FoodType.SHRIMP);
        TrayPlate plate = g.foodManager.trayFoods[0].trayPlate;
        Vector3 at = GameRunner.PlateOnScreen(plate);
        GameRunner.Tap(at.x, at.y);
        GameRunner.Frames(30);
        Assert.Equal(FoodType.SHRIMP, Assert.Single(g.foodManager.sceneFoods).foodInstance.blueprint.Type);
        GameRunner.Tap(at.x, at.y);
        GameRunner.Frames(30);
        Assert.Equal(FoodType.SALMON, Assert.Single(g.foodManager.sceneFoods).foodInstance.blueprint.Type);
        Assert.Equal(FoodType.SHRIMP, Assert.Single(g.foodManager.trayFoods).foodInstance.blueprint.Type);
    }

    // A station's limit: the food in the pan may cover one unit (StationLimitsHub), eleven whole pieces; the twelfth
    // piece dragged out of the tray into it passes that and sends the oldest piece in the pan back to the temporal plate.
    [Fact]
    public void StationSendsItsOldestFoodBackToTheTrayPastItsLimit()
    {
        // The three pieces of each of four boxes.
        Game g = TakeFoodTo(StationType.HotPlate, new[] { FoodType.TUNA, FoodType.SALMON, FoodType.SHRIMP, FoodType.CUCUMBER }
            .SelectMany(type => Enumerable.Repeat(type, 3)).ToArray());
        Vector3 pan = g.cameraManager.mainCamera.WorldToScreenPoint(Object.FindObjectOfType<FryingPan>().transform.position);
        List<FoodInstance> dragged = new List<FoodInstance>();
        for (int i = 0; i < 12; i++)
        {
            TrayFood trayFood = g.foodManager.trayFoods[g.foodManager.trayFoods.Count - 1];
            dragged.Add(trayFood.foodInstance);
            GameRunner.DragOutOfTray(trayFood, pan);
            Assert.Equal(i < 11 ? i + 1 : 11, g.foodManager.sceneFoods.Count);
        }
        Assert.Equal(dragged.GetRange(1, 11), g.foodManager.sceneFoods.ConvertAll(f => f.foodInstance));
        TrayFood back = Assert.Single(g.foodManager.trayFoods);
        Assert.Same(dragged[0], back.foodInstance);
        Assert.Equal(TrayPlateType.Temporal, back.trayPlate.plateType);
    }

    // The tray's limit: past maxTrayFoodCount (100) tray foods the first one of the fullest temporal plate is scaled away.
    [Fact]
    public void TrayPastItsLimitScalesTheFirstFoodAway()
    {
        Game g = EnterFridge();
        FoodManager fm = g.foodManager;
        FoodBlueprint tuna = Box("TUNA").GetComponentInChildren<FoodLoader>().foodBlueprint;
        List<TrayFood> passed = new List<TrayFood>();
        for (int i = 0; i <= g.limitsHub.maxTrayFoodCount; i++)
        {
            passed.Add(fm.PassFoodToTray(fm.CreateFood(tuna, false), TrayPlateType.Temporal));
        }
        Assert.True(GameRunner.Until(() => passed[0] == null, 120));
        Assert.Equal(g.limitsHub.maxTrayFoodCount, fm.trayFoods.Count);
        Assert.True(passed[1] != null && passed[g.limitsHub.maxTrayFoodCount] != null);
    }


}
