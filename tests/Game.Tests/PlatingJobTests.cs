using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The presentation station's jobs: arranging food on the plate, switching and scrapping plates, stickers and the
// photo, reached by swiping on from the fridge, where the player has tapped the food into the tray.
public class PlatingJobTests
{
    static Game G { get { return RootBehaviour<Game>.Instance; } }

    static PlatingStation Station { get { return (PlatingStation)G.stationManager.GetStation(StationType.PlatePresentation); } }

    static Camera Main { get { return G.cameraManager.mainCamera; } }

    static Vector2 OnScreen(Camera camera, Vector3 world)
    {
        Vector3 p = camera.WorldToScreenPoint(world);
        return new Vector2(p.x, p.y);
    }

    /// <summary>From the Door the player takes the foods from the fridge into the tray, swipes above the boxes on to the
    /// counter and once more to the left to the presentation station, and opens the tray if it is closed.</summary>
    static void LoadAtPlating(params FoodType[] foods)
    {
        GameRunner.Load("Restaurant");
        GameRunner.Frames(30);
        GameRunner.TakeFromFridge(foods);
        Assert.Equal(foods.Length, G.foodManager.trayFoods.Count);
        GameRunner.Drag(new Vector2(1600, 1400), new Vector2(400, 1400), 6);
        GameRunner.Frames(90);
        GameRunner.Drag(new Vector2(1500, 900), new Vector2(500, 900), 6);
        GameRunner.Frames(90);
        Assert.Equal(StationType.PlatePresentation, G.stationManager.type);
        if (!G.trayManager.IsOpen())
        {
            Vector2 button = OnScreen(G.trayManager.trayCamera, G.trayManager.trayButton.transform.position);
            GameRunner.Tap(button.x, button.y);
        }
        GameRunner.Frames(60);
    }

    /// <summary>A finger held still for a few frames, then lifted (a tap the station hands on to the plating tool).</summary>
    static void Press(Vector2 at, int finger = 0)
    {
        Input.SimulateTouch(finger, TouchPhase.Began, at);
        GameRunner.Frames(4);
        Input.SimulateTouch(finger, TouchPhase.Ended, at);
        GameRunner.Frames(1);
    }

    // ---------------------------------------------------------------- arranging food

    [Fact]
    public void TrayFoodDraggedOntoThePlateLandsInTheCellUnderTheFingerAndOthersStackOnItUpToTheStackHeight()
    {
        LoadAtPlating(FoodType.TUNA, FoodType.TUNA, FoodType.TUNA, FoodType.SALMON, FoodType.SALMON);

        PlatingFood first = GameRunner.DragTrayFoodOntoPlate(18);
        // Dropped off the cell's centre, still over the first food (half width 0.15).
        PlatingFood second = GameRunner.DragTrayFoodOntoPlate(18, new Vector3(0.08f, 0f, 0.05f));

        FoodGrid grid = Station.mainFoodGrid;
        Assert.Equal(new[] { first, second }, grid.gridCells[18].platingFoodStack);
        Assert.Equal(1, grid.GridCellsWithFoodCount());
        Assert.Same(first, second.stackedOntoFood);
        Assert.Equal(1, second.stackIndex);
        // It rests on top of the first: one food height (0.3) higher.
        Assert.InRange(second.transform.position.y - first.transform.position.y, 0.25f, 0.35f);

        // Each one more on that cell rests on the one before, until the stack's top reaches PlatingTool.MaxStackHeight
        // (1.1; the plate stands at height 0): the fifth goes to a free cell.
        PlatingFood third = GameRunner.DragTrayFoodOntoPlate(18);
        PlatingFood fourth = GameRunner.DragTrayFoodOntoPlate(18);
        PlatingFood fifth = GameRunner.DragTrayFoodOntoPlate(18);
        Assert.Empty(G.foodManager.trayFoods);
        Assert.Equal(new[] { first, second, third, fourth }, grid.gridCells[18].platingFoodStack);
        Assert.Equal(3, fourth.stackIndex);
        Assert.InRange(fourth.transform.position.y - third.transform.position.y, 0.25f, 0.35f);
        Assert.NotSame(grid.gridCells[18], fifth.foodGridCell);
        Assert.Equal(new[] { fifth }, fifth.foodGridCell.platingFoodStack);
        Assert.Null(fifth.stackedOntoFood);
        Assert.Equal(2, grid.GridCellsWithFoodCount());
        Assert.Equal(5, Station.platingTool.GetPlatingFoodsCount());
    }

    [Fact]
    public void ASecondFingerTurnsTheLiftedFoodAndAFlickSpinsThePlate()
    {
        LoadAtPlating(FoodType.TUNA);
        PlatingFood food = GameRunner.DragTrayFoodOntoPlate(12);
        Quaternion before = food.transform.rotation;

        // Finger 0 lifts the food, finger 1 slides sideways over the upper screen.
        Vector2 onFood = OnScreen(Main, food.transform.position);
        Input.SimulateTouch(0, TouchPhase.Began, onFood);
        GameRunner.Frames(10);
        Input.SimulateTouch(1, TouchPhase.Began, new Vector2(1400, 1200));
        GameRunner.Frames(1);
        for (int i = 1; i <= 10; i++)
        {
            Input.SimulateTouch(1, TouchPhase.Moved, new Vector2(1400 + 30 * i, 1200));
            GameRunner.Frames(1);
        }
        Assert.True(food.IsRotating());
        Input.SimulateTouch(1, TouchPhase.Ended, new Vector2(1700, 1200));
        GameRunner.Frames(1);
        Input.SimulateTouch(0, TouchPhase.Ended, onFood);
        GameRunner.Frames(60);

        Assert.False(food.IsRotating());
        Assert.True(Quaternion.Angle(before, food.transform.rotation) > 10f);
        Assert.Contains(food, Station.platingTool.platingFoodsOnPlate);

        // A quick sideways swipe over the front of the plate leaves it turning after the finger is gone.
        Transform plate = Station.spinningPlate.plateTransform;
        GameRunner.Drag(OnScreen(Main, plate.position + new Vector3(0.5f, 0f, 0.55f)), OnScreen(Main, plate.position + new Vector3(-0.5f, 0f, 0.55f)), 4);
        Quaternion released = plate.localRotation;
        GameRunner.Frames(10);
        Assert.True(Quaternion.Angle(released, plate.localRotation) > 1f);
        Assert.Equal(StationType.PlatePresentation, G.stationManager.type);
    }

    // ---------------------------------------------------------------- plates

    [Fact]
    public void DraggingTheTopPlateSwitchesThePlateAndItsGridAndATapScrapsTheTopPlate()
    {
        LoadAtPlating(FoodType.TUNA);
        PlatingFood food = GameRunner.DragTrayFoodOntoPlate(18);
        PlateSwitching switching = Station.plateSwitching;
        FoodGrid porcelain = switching.GetCurrentFoodGrid();
        Assert.StartsWith("PorcelainPlate", porcelain.name);
        Vector2 stack = OnScreen(Main, switching.plateSwitchingCollider.bounds.center);

        GameRunner.Drag(stack, stack + new Vector2(300, -300), 10);
        Assert.True(switching.IsSwitchingPlate());
        GameRunner.Frames(90);

        FoodGrid wood = switching.GetCurrentFoodGrid();
        Assert.StartsWith("WoodPlate", wood.name);
        Assert.Same(wood.transform, Station.mainFoodGrid.gridTransform);
        Assert.False(porcelain.gameObject.activeSelf);
        // The food kept its cell and moved to that cell of the new plate's grid.
        FoodGridCell cell = Station.mainFoodGrid.gridCells[18];
        cell.UpdatePositionData(true);
        Assert.Same(cell, food.foodGridCell);
        Assert.True(Vector2.Distance(new Vector2(cell.position.x, cell.position.z), new Vector2(food.transform.position.x, food.transform.position.z)) < 0.02f);

        // A tap on the stack flicks its top plate away; the next one comes up and the plate on the turntable stays.
        FoodGrid top = switching.GetNextFoodGrid();
        Press(stack);
        GameRunner.Frames(60);
        Assert.False(top.gameObject.activeSelf);
        Assert.NotSame(top, switching.GetNextFoodGrid());
        Assert.Same(wood, switching.GetCurrentFoodGrid());
    }

    // ---------------------------------------------------------------- stickers

    static PlatingFoodAccessory ShownSticker(PlatingFoodAccessoryBox box)
    {
        return box.GetComponentsInChildren<PlatingFoodAccessory>(false).FirstOrDefault(a => a.IsIdlingInBox());
    }

    /// <summary>Drags the box's sticker so that it lands on the point: the sticker is held 0.22 above the finger (camera up).</summary>
    static void DragSticker(PlatingFoodAccessoryBox box, Vector3 onto)
    {
        Assert.True(GameRunner.Until(() => ShownSticker(box) != null, 120));
        GameRunner.DragAndHold(OnScreen(Main, box.colliderRef.bounds.center), OnScreen(Main, onto - Main.transform.up * 0.22f), 15, 10);
        GameRunner.Frames(30);
    }

    [Fact]
    public void ATapOnAStickerBoxCyclesItAndADraggedCopyStaysOnTheFoodOrStickerItIsDroppedOn()
    {
        LoadAtPlating(FoodType.TUNA);
        PlatingFood food = GameRunner.DragTrayFoodOntoPlate(12);
        PlatingFoodAccessoryBox box = Station.accessoryManager.accessoryBoxes[0];
        Assert.True(GameRunner.Until(() => ShownSticker(box) != null, 120));
        string shown = ShownSticker(box).name;

        Press(OnScreen(Main, box.colliderRef.bounds.center));
        Assert.True(GameRunner.Until(() => ShownSticker(box) != null, 120));
        Assert.NotEqual(shown, ShownSticker(box).name);

        // A copy dropped near the side of the food's top sticks to the food and moves with it.
        Vector3 top = food.transform.position + new Vector3(0f, 0.15f, 0f);
        DragSticker(box, top + new Vector3(0.12f, 0f, 0f));
        PlatingFoodAccessory onFood = Object.FindObjectsOfType<PlatingFoodAccessory>().Single(a => a.isInstance);
        Assert.Same(food, onFood.attachedToFood);
        Assert.True(onFood.transform.IsChildOf(food.transform));
        Assert.Equal(1, food.GetAccessoriesCount());

        // A tap on the part that hangs over the plate sends it off.
        Bounds bounds = onFood.colliderRef.bounds;
        Press(OnScreen(Main, bounds.center + new Vector3(bounds.extents.x * 0.8f, 0f, 0f)));
        GameRunner.Frames(60);
        Assert.True(onFood == null);
        Assert.Equal(0, food.GetAccessoriesCount());
        Assert.Equal(0, Station.accessoryManager.GetAccessoriesInSceneCount());

        // A copy dropped on a sticker hangs on that sticker and counts for its food.
        DragSticker(box, top);
        PlatingFoodAccessory lower = Object.FindObjectsOfType<PlatingFoodAccessory>().Single(a => a.isInstance);
        DragSticker(box, lower.colliderRef.bounds.center);
        PlatingFoodAccessory upper = Object.FindObjectsOfType<PlatingFoodAccessory>().Single(a => a.isInstance && a != lower);
        Assert.Same(lower, upper.attachedToAccessory);
        Assert.Same(food, upper.attachedToFood);
        Assert.True(upper.transform.IsChildOf(lower.transform));
        Assert.Equal(2, food.GetAccessoriesCount());
    }

    [Fact]
    public void ThePlateKeepsAtMostFiftyStickersAndAFoodTen()
    {
        LoadAtPlating(FoodType.TUNA, FoodType.TUNA, FoodType.TUNA, FoodType.SALMON, FoodType.SALMON, FoodType.SALMON);
        // Back row first, then the front row (towards the camera), so no stack stands in front of the food being decorated.
        int[] cells = { 0, 2, 4, 20, 22, 24 };
        PlatingFood[] foods = cells.Select(c => GameRunner.DragTrayFoodOntoPlate(c)).ToArray();
        PlatingFoodAccessoryBox box = Station.accessoryManager.accessoryBoxes[0];
        PlatingFoodAccessoryManager manager = Station.accessoryManager;

        // Ten on each of five foods (each dropped on the one before, on top of the food): fifty on the plate.
        for (int f = 0; f < 5; f++)
        {
            for (int i = 0; i < PlatingTool.MaxAccessoriesOnFood; i++)
            {
                DragSticker(box, foods[f].transform.position + new Vector3(0f, 0.15f, 0f));
            }
            Assert.Equal(PlatingTool.MaxAccessoriesOnFood, foods[f].GetAccessoriesCount());
        }
        Assert.Equal(PlatingTool.MaxAccessoriesOnPlate, manager.GetAccessoriesInSceneCount());

        // One more on the sixth food: the plate's oldest sticker goes, with the stickers stacked on it.
        DragSticker(box, foods[5].transform.position + new Vector3(0f, 0.15f, 0f));
        GameRunner.Frames(60);
        Assert.Equal(1, foods[5].GetAccessoriesCount());
        Assert.Equal(0, foods[0].GetAccessoriesCount());
        Assert.InRange(manager.GetAccessoriesInSceneCount(), 1, PlatingTool.MaxAccessoriesOnPlate);

        // An eleventh on a full food is laid on the food itself and the food's oldest sticker goes.
        PlatingFoodAccessory oldest = foods[4].GetBottomAccessory();
        DragSticker(box, foods[4].transform.position + new Vector3(0f, 0.15f, 0f));
        GameRunner.Frames(60);
        Assert.True(oldest == null);
        PlatingFoodAccessory eleventh = foods[4].GetBottomAccessory();
        Assert.NotNull(eleventh);
        Assert.Null(eleventh.attachedToAccessory);
        Assert.InRange(foods[4].GetAccessoriesCount(), 1, PlatingTool.MaxAccessoriesOnFood);
    }

    // ---------------------------------------------------------------- the photo

    static string Album { get { return Path.Combine(Application.persistentDataPath, "Album", "Telvelix Kitchen Sushi"); } }

    static int PhotosInAlbum()
    {
        return Directory.Exists(Album) ? Directory.GetFiles(Album, "*.png").Length : 0;
    }

    static void TapPhotoButton()
    {
        Vector2 button = OnScreen(G.cameraManager.guiCamera, G.guiManager.photoButton.transform.position);
        GameRunner.Tap(button.x, button.y);
    }

    [Fact]
    public void ThePhotoButtonSlowsTimeAndCapturesTheDishWithTheWatermarkIntoTheAlbumAndATapPutsItAway()
    {
        LoadAtPlating(FoodType.TUNA);
        PlayerPrefs.DeleteKey("save_snapshots_enabled");
        GameRunner.DragTrayFoodOntoPlate(12);
        PhotoCaptureController photo = G.photoCaptureController;
        int saved = PhotosInAlbum();

        TapPhotoButton();
        Assert.True(photo.IsTakingPhoto);
        Assert.True(GameRunner.Until(() => Time.timeScale == 0f, 300));

        Texture2D shot = photo.Screenshot;
        Assert.Equal(1024, shot.width);
        Assert.Equal(1024, shot.height);
        // The white watermark sits 42 px from the right and 6 px from the bottom; the rest is the plating camera's picture.
        Assert.Equal(Color.white, shot.GetPixel(1024 - 64 - 42 + 10, 6 + 8));
        Camera dish = photo.GetComponentsInChildren<DynamicPhotoCamera>()[0].GetCamera();
        Color32 background = dish.backgroundColor, middle = shot.GetPixel(512, 512);
        Assert.Equal(new[] { background.r, background.g, background.b }, new[] { middle.r, middle.g, middle.b });
        Assert.Equal(saved + 1, PhotosInAlbum());
        Assert.Equal(shot.EncodeToPNG(), File.ReadAllBytes(Directory.GetFiles(Album, "*.png").OrderBy(File.GetLastWriteTimeUtc).Last()));

        GameRunner.Tap(1000, 700);
        Assert.True(GameRunner.Until(() => !photo.IsPresentingPhoto && Time.timeScale == 1f, 300));
        Assert.False(photo.IsTakingPhoto);
    }

    [Fact]
    public void WithSavingSwitchedOffThePhotoIsNotSavedAndTheBackKeyPutsItAway()
    {
        try
        {
            LoadAtPlating();
            PlayerPrefs.SetInt("save_snapshots_enabled", 0);
            PhotoCaptureController photo = G.photoCaptureController;
            int saved = PhotosInAlbum();

            TapPhotoButton();
            Assert.True(GameRunner.Until(() => Time.timeScale == 0f, 300));
            Assert.Equal(saved, PhotosInAlbum());

            GameRunner.Key(KeyCode.Escape);
            Assert.True(GameRunner.Until(() => !photo.IsPresentingPhoto && Time.timeScale == 1f, 300));
        }
        finally
        {
            PlayerPrefs.DeleteKey("save_snapshots_enabled");
        }
    }
}
