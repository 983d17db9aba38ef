using UnityEngine;
using Xunit;

// Cooking jobs (slicing, frying, condiments), each from a food taken out of the fridge as a player does.
public class CookingJobTests
{
    static Game G => RootBehaviour<Game>.Instance;

    static Vector2 Screen2(Camera camera, Vector3 world)
    {
        Vector3 s = camera.WorldToScreenPoint(world);
        return new Vector2(s.x, s.y);
    }

    /// <summary>From the door: a piece of salmon tapped out of the fridge into the tray (which stays open), a swipe on
    /// to the counter and a tap on the sub-station's tool. Returns the piece waiting in the tray there.</summary>
    TrayFood BringFoodFromTheFridge(StationType subStation)
    {
        GameRunner.Frames(60);
        GameRunner.TakeFromFridge(FoodType.SALMON);
        TrayFood trayFood = Assert.Single(G.foodManager.trayFoods);
        GameRunner.GoToSubStation(subStation);
        return trayFood;
    }

    /// <summary>The restaurant loaded and a food brought from the fridge and dragged out of the tray into the pan.</summary>
    Food FoodInThePan(out FryingPan pan)
    {
        GameRunner.Load("Restaurant");
        pan = Object.FindObjectOfType<FryingPan>();
        TrayFood trayFood = BringFoodFromTheFridge(StationType.HotPlate);
        Food food = GameRunner.DragOutOfTray(trayFood, Screen2(G.cameraManager.mainCamera, pan.transform.position));
        Assert.Same(food, Assert.Single(G.foodManager.sceneFoods));
        return food;
    }

    [Fact]
    public void FryingAFoodInThePanBrownsItToBurntAndWarmsItAsTheKnobSetsTheHeatAndAwayFromThePanItCools()
    {
        Food food = FoodInThePan(out FryingPan pan);
        FryingTool tool = (FryingTool)G.toolManager.ToolTypeToTool(ToolType.FryingTool);
        Camera main = G.cameraManager.mainCamera;
        ParticleSystem.EmissionModule steam = pan.particles.fryingPanSteamParticles.emission;

        // The fire starts off: the food browns slowly in the pan and the pan does not steam.
        float warmStart = food.foodInstance.GetFoodAffectance(FoodEffect.Warm);
        GameRunner.Frames(30);
        Assert.Equal(0f, tool.fireProperty.value);
        Assert.Equal(0f, steam.rateOverTimeMultiplier);
        float friedCold = food.foodInstance.friedFactor;
        float warmCold = food.foodInstance.GetFoodAffectance(FoodEffect.Warm) - warmStart;
        Assert.True(friedCold > 0f);
        Assert.True(warmCold > 0f);

        // A tap on the knob turns it up one step; the pan steams and the food warms faster.
        Vector2 knob = Screen2(main, tool.fireKnob.transform.position);
        GameRunner.Tap(knob.x, knob.y);
        GameRunner.Frames(5);
        Assert.Equal(0.25f, tool.fireProperty.value, 3);
        Assert.Equal(0.25f, tool.fireKnob.GetFryingLevel(), 3);
        float warmBefore = food.foodInstance.GetFoodAffectance(FoodEffect.Warm);
        GameRunner.Frames(30);
        Assert.True(steam.rateOverTimeMultiplier > 0f);
        Assert.True(food.foodInstance.GetFoodAffectance(FoodEffect.Warm) - warmBefore > warmCold);

        // Left in the pan it browns on to burnt (fried factor capped at 1).
        Assert.True(GameRunner.Until(() => CharacterTastePreferenceUtils.IsBurned(food.foodInstance), 400));
        GameRunner.Frames(60);
        Assert.Equal(1f, food.foodInstance.friedFactor);

        // Dragged off the pan and left there, it goes to the tray.
        FoodInstance instance = food.foodInstance;
        Vector3 centre = pan.transform.position;
        Vector2 from = Screen2(main, food.transform.position);
        Vector2 to = Screen2(main, centre + new Vector3(0.9f, 0f, 0f));
        GameRunner.Drag(from, to, 15);
        Assert.True(GameRunner.Until(() => G.foodManager.sceneFoods.Count == 0, 120));
        Assert.Single(G.foodManager.trayFoods);
        Assert.Same(instance, G.foodManager.trayFoods[0].foodInstance);

        // Back at the counter and tapped out of the tray, away from the pan, it cools.
        GameRunner.Key(KeyCode.Escape);
        Assert.True(GameRunner.Until(() => G.stationManager.type == StationType.FoodPreparation && !G.stationManager.IsTransitioning(), 300));
        float warm = instance.GetFoodAffectance(FoodEffect.Warm);
        TapOutOfTray(G.foodManager.trayFoods[0]);
        GameRunner.Frames(60);
        Assert.True(instance.GetFoodAffectance(FoodEffect.Warm) < warm - 0.5f, "warm " + instance.GetFoodAffectance(FoodEffect.Warm) + " of " + warm);
    }

    /// <summary>A tap on the tray food's plate: the food comes into the station above its spawn point.</summary>
    static void TapOutOfTray(TrayFood trayFood)
    {
        Vector2 plate = GameRunner.PlateOnScreen(trayFood.trayPlate);
        GameRunner.Tap(plate.x, plate.y);
    }

    /// <summary>The restaurant loaded and a food brought from the fridge and tapped out of the tray: it comes in just above
    /// the cutting board's middle. (A drag cannot set it down here: at a station with gravity a held food rises within a
    /// second to 2 units above the finger, FoodManager.grabbingVerticalOffset, more than this view's height.) There is no contact solver to stop it on the board, so it starts to
    /// fall at once: the tests act on it right away or, once it has fallen, tap it back into the tray and out again.</summary>
    Food FoodOnTheCuttingBoard()
    {
        GameRunner.Load("Restaurant");
        TapOutOfTray(BringFoodFromTheFridge(StationType.Cutting));
        return Assert.Single(G.foodManager.sceneFoods);
    }

    /// <summary>A fast downward swipe of one finger from 0.4 above to 0.4 below the point (world), in four frames.</summary>
    static void SwipeDown(Camera camera, Vector3 point)
    {
        GameRunner.Drag(Screen2(camera, point + new Vector3(0f, 0.4f, 0f)), Screen2(camera, point - new Vector3(0f, 0.4f, 0f)), 4);
    }

    [Fact]
    public void SwipingTheKnifeAcrossAFoodCutsItIntoTwoPiecesOnEitherSideOfTheCut()
    {
        Food food = FoodOnTheCuttingBoard();
        Camera main = G.cameraManager.mainCamera;
        int vertexCount = food.foodInstance.displayMesh.vertexCount;

        // A swipe that passes beside the food (its half width is 0.15) cuts nothing.
        SwipeDown(main, food.transform.position + new Vector3(0.4f, 0f, 0f));
        Assert.Single(G.foodManager.sceneFoods);
        Assert.Equal(vertexCount, food.foodInstance.displayMesh.vertexCount);
        Assert.True(food.foodInstance.isWhole);

        // It has fallen meanwhile: a tap on it (the tray is open) puts it back into the tray, and a tap on its plate
        // brings it in again. A swipe through it, a little right of its middle, cuts it in two along the swipe.
        Vector2 fallen = Screen2(main, food.transform.position);
        GameRunner.Tap(fallen.x, fallen.y);
        TapOutOfTray(Assert.Single(G.foodManager.trayFoods));
        food = Assert.Single(G.foodManager.sceneFoods);
        float cutX = food.transform.position.x + 0.02f;
        SwipeDown(main, new Vector3(cutX, food.transform.position.y, food.transform.position.z));
        Assert.Equal(2, G.foodManager.sceneFoods.Count);
        FoodInstance a = G.foodManager.sceneFoods[0].foodInstance, b = G.foodManager.sceneFoods[1].foodInstance;
        Assert.Equal(a.cutPiecesGroupID, b.cutPiecesGroupID);
        Assert.False(a.isWhole);
        Assert.False(b.isWhole);
        float[] sides = new float[2];
        int k = 0;
        foreach (FoodInstance piece in new[] { a, b })
        {
            Transform t = piece.foodGameObject.transform;
            Assert.Single(piece.hullPaths);
            float min = float.MaxValue, max = float.MinValue;
            foreach (Vector2 p in piece.hullPaths[0])
            {
                float x = t.TransformPoint(p).x - cutX;
                min = Mathf.Min(min, x);
                max = Mathf.Max(max, x);
            }
            // Each outline lies on one side of the cut line and touches it.
            Assert.True(min > -0.01f || max < 0.01f, "outline crosses the cut: " + min + ".." + max);
            Assert.True(Mathf.Min(Mathf.Abs(min), Mathf.Abs(max)) < 0.01f);
            sides[k++] = min + max;
            Vector3 meshMin = t.TransformPoint(piece.displayMesh.bounds.min), meshMax = t.TransformPoint(piece.displayMesh.bounds.max);
            Assert.True(Mathf.Sign(meshMin.x - cutX + meshMax.x - cutX) == Mathf.Sign(min + max));
            Assert.True(piece.displayMesh.vertexCount >= 3);
        }
        Assert.True(sides[0] * sides[1] < 0f, "both pieces on the same side");
    }

    /// <summary>The open tray's switcher shows the condiments; the condiment of that type.</summary>
    Condiment ShowCondiment(Condiment.CondimentType type)
    {
        TrayManager tray = G.trayManager;
        Assert.True(tray.IsOpen());
        Vector2 switcher = Screen2(tray.trayCamera, tray.traySwitcherButton.transform.position);
        GameRunner.Tap(switcher.x, switcher.y);
        GameRunner.Frames(30);
        Assert.True(tray.condimentsTray.IsShowing());
        foreach (Condiment c in Object.FindObjectsOfType<Condiment>())
        {
            if (c.type == type)
            {
                return c;
            }
        }
        return null;
    }

    /// <summary>A finger down on from, moved to over in 20 frames and held there half a second.</summary>
    static void LiftAndHold(Vector2 from, Vector2 over)
    {
        Input.SimulateTouch(0, TouchPhase.Began, from);
        GameRunner.Frames(1);
        for (int i = 1; i <= 20; i++)
        {
            Input.SimulateTouch(0, TouchPhase.Moved, Vector2.Lerp(from, over, i / 20f));
            GameRunner.Frames(1);
        }
        GameRunner.Frames(30);
    }

    /// <summary>The held finger jerks down and back up (the condiment's shake), then waits half a second.</summary>
    static void Shake(Vector2 over)
    {
        foreach (Vector2 p in new[] { over - new Vector2(0f, 40f), over - new Vector2(0f, 80f), over })
        {
            Input.SimulateTouch(0, TouchPhase.Moved, p);
            GameRunner.Frames(1);
        }
        GameRunner.Frames(30);
    }

    [Fact]
    public void ShakingSaltOverAFoodInThePanSaltsItAndSplatsItsColour()
    {
        FoodInstance food = FoodInThePan(out FryingPan pan).foodInstance;
        TrayManager tray = G.trayManager;
        Condiment salt = ShowCondiment(Condiment.CondimentType.Salt);
        float saltBefore = food.GetFoodAffectance(FoodEffect.Salt);
        Assert.Empty(food.displayMesh.colors32);

        // The salt is lifted out of the tray to over the food, held there, then shaken with a jerk down and up.
        Vector2 from = Screen2(tray.condimentsTray.camera, salt.touchCollider.transform.position);
        Vector2 over = Screen2(G.cameraManager.mainCamera, food.transform.position);
        LiftAndHold(from, over);
        Assert.Equal(saltBefore, food.GetFoodAffectance(FoodEffect.Salt));
        Shake(over);
        Input.SimulateTouch(0, TouchPhase.Ended, over);
        GameRunner.Frames(1);

        // The salt that fell on the food salted it and gave its mesh the splat's colour layer. (The splat tints only
        // vertices within a few hundredths of the hit; the placeholder cube has none there, so no tint shows.)
        Assert.True(food.GetFoodAffectance(FoodEffect.Salt) > saltBefore);
        Assert.Equal(food.displayMesh.vertexCount, food.displayMesh.colors32.Length);
    }

    // A cut piece whose area (its collider's, read from its body's auto mass) is below
    // StationLimitsHub.minFoodArea is thrown away by SlicingTool.CheckMinArea; the larger piece stays.
    [Fact]
    public void SwipingTheKnifeNearAFoodsEdgeThrowsTheThinSliverAway()
    {
        Food food = FoodOnTheCuttingBoard();
        float minArea = G.limitsHub.minFoodArea;
        Assert.Equal(0.3f * 0.3f, food.polygonArea, 3);   // the whole food's area: its square collider's
        int instances = G.foodManager.GetFoodCount();
        int cuts = Tracking.ingredientsCuts;

        // The swipe passes 0.06 inside the food's right edge (half width 0.15). It starts near the food, so the food
        // is grabbed and follows the finger a little before the knife gets the swipe: the sliver is thinner still.
        Vector3 centre = food.transform.position;
        SwipeDown(G.cameraManager.mainCamera, centre + new Vector3(0.09f, 0f, 0f));
        GameRunner.Frames(2);

        Assert.Equal(cuts + 1, Tracking.ingredientsCuts);
        Food piece = Assert.Single(G.foodManager.sceneFoods);
        Assert.False(piece.foodInstance.isWhole);
        Assert.Single(piece.foodInstance.hullPaths);
        Assert.True(piece.polygonArea >= minArea);
        Assert.True(piece.polygonArea > 0.8f * 0.3f * 0.3f && piece.polygonArea < 0.3f * 0.3f, "area " + piece.polygonArea);
        // The sliver was made and then destroyed: as many food instances as before the cut.
        Assert.Equal(instances, G.foodManager.GetFoodCount());
    }

    [Fact]
    public void ShakingSoySauceOverTheFryingPanOilsThePan()
    {
        Food food = FoodInThePan(out FryingPan pan);
        TrayManager tray = G.trayManager;
        Condiment soy = ShowCondiment(Condiment.CondimentType.SoySauce);

        // The pan's first film of oil has gone at once: the oil mesh (scaled by the amount) is hidden.
        Transform oil = pan.oil.fryingPanOilRenderer.transform;
        float oilSizeBefore = oil.localScale.x;
        Color oilColorBefore = pan.oil.oilColor;
        Assert.False(oil.gameObject.activeSelf);
        Assert.True(oilSizeBefore < 0.05f);

        // The bottle is lifted out of the tray to over the pan beside the food, held there, then shaken down and up.
        Vector2 from = Screen2(tray.condimentsTray.camera, soy.touchCollider.transform.position);
        Vector3 beside = pan.fryingPanGraphics.position + (food.transform.position.x > pan.fryingPanGraphics.position.x ? -1f : 1f) * new Vector3(0.35f, 0f, 0f);
        Vector2 over = Screen2(G.cameraManager.mainCamera, beside);
        LiftAndHold(from, over);
        Assert.Equal(oilSizeBefore, oil.localScale.x, 4);
        Shake(over);
        Input.SimulateTouch(0, TouchPhase.Ended, over);
        GameRunner.Frames(1);

        // The drops that fell into the pan added to its oil, which shows again, grew and took on some of the sauce's colour.
        Assert.True(oil.gameObject.activeSelf);
        Assert.True(oil.localScale.x > oilSizeBefore + 0.1f, "oil size " + oil.localScale.x);
        Color sauce = soy.particles.color;
        Assert.True(Mathf.Abs(pan.oil.oilColor.b - sauce.b) < Mathf.Abs(oilColorBefore.b - sauce.b));
    }
}
