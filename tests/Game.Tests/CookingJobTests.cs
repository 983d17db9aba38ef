using UnityEngine;
using Xunit;

// Cooking jobs (J11 slice, J16 fry, J17 condiments), each from a food taken out of the fridge as a player does.
public class CookingJobTests
{
    static Game G => RootBehaviour<Game>.Instance;

    static Vector2 Screen2(Camera camera, Vector3 world)
    {
        Vector3 s = camera.WorldToScreenPoint(world);
        return new Vector2(s.x, s.y);
    }

    /// <summary>From the door: opens the tray (the door then shows the fridge), drags a piece down out of the front
    /// row's middle box into the tray, steps right to the tool counter with the corner arrow and taps the sub-station's
    /// tool there. Then the piece leaves the tray at dropPoint (on the station's physics plane).
    /// The tray currently never puts the piece on a plate nor lets a finger take it out again (the fridge/tray job is
    /// being mended elsewhere), so the hand-off is made with the tray's own call, FoodManager.PassTrayFoodToScene,
    /// and the piece is laid where the finger would have let it go.</summary>
    Food BringFoodFromTheFridge(StationType subStation, Vector3 dropPoint)
    {
        StationManager sm = G.stationManager;
        GameRunner.Frames(60);
        Assert.Equal(StationType.Door, sm.type);
        Vector2 trayButton = Screen2(G.trayManager.trayCamera, G.trayManager.trayButton.transform.position);
        GameRunner.Tap(trayButton.x, trayButton.y);
        Assert.True(GameRunner.Until(() => sm.type == StationType.Fridge && !sm.IsTransitioning(), 300));
        GameRunner.Frames(30);

        Camera main = G.cameraManager.mainCamera;
        FoodBox box = null;
        float best = float.MaxValue;
        foreach (FoodBox b in Object.FindObjectsOfType<FoodBox>())
        {
            Vector3 s = main.WorldToScreenPoint(b.transform.position);
            float score = Mathf.Abs(s.x - 1024f) + s.z * 100f;
            if (b.gameObject.activeInHierarchy && score < best)
            {
                best = score;
                box = b;
            }
        }
        Vector2 boxPoint = Screen2(main, box.transform.position);
        GameRunner.Drag(boxPoint, new Vector2(boxPoint.x, 200f), 10);
        GameRunner.Frames(30);
        Assert.Single(G.foodManager.trayFoods);
        TrayFood trayFood = G.foodManager.trayFoods[0];

        Vector2 right = Screen2(G.cameraManager.guiCamera, G.guiManager.stationNavigationCornerButtons.rightButton.transform.position);
        GameRunner.Tap(right.x, right.y);
        Assert.True(GameRunner.Until(() => sm.type == StationType.FoodPreparation && !sm.IsTransitioning(), 300));
        GameRunner.Frames(10);
        foreach (ToolGUISelectStation select in Object.FindObjectsOfType<ToolGUISelectStation>())
        {
            if (select.stationType == subStation)
            {
                Vector2 p = Screen2(main, select.transform.position);
                GameRunner.Tap(p.x, p.y);
            }
        }
        Assert.True(GameRunner.Until(() => sm.type == subStation && !sm.IsTransitioning(), 300));
        GameRunner.Frames(10);

        Food food = G.foodManager.PassTrayFoodToScene(trayFood);
        Assert.NotNull(food);
        food.transform.position = dropPoint;
        food.foodRigidbody.velocity = Vector2.zero;
        GameRunner.Frames(1);
        return food;
    }

    [Fact]
    public void FryingAFoodInThePanBrownsItToBurntAndWarmsItAsTheKnobSetsTheHeat()
    {
        GameRunner.Load("Restaurant");
        FryingTool tool = (FryingTool)G.toolManager.ToolTypeToTool(ToolType.FryingTool);
        FryingPan pan = Object.FindObjectOfType<FryingPan>();
        Food food = BringFoodFromTheFridge(StationType.HotPlate, pan.transform.position);
        Camera main = G.cameraManager.mainCamera;
        ParticleSystem.EmissionModule steam = pan.particles.fryingPanSteamParticles.emission;

        // The fire starts off: the food browns slowly in the pan and the pan does not steam.
        GameRunner.Frames(30);
        Assert.Equal(0f, tool.fireProperty.value);
        Assert.Equal(0f, steam.rateOverTimeMultiplier);
        float friedCold = food.foodInstance.friedFactor;
        float warmCold = food.foodInstance.GetFoodAffectance(FoodEffect.Warm);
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
    }

    /// <summary>The restaurant loaded and a food brought from the fridge onto the cutting board.</summary>
    Food FoodOnTheCuttingBoard(out Station cutting)
    {
        GameRunner.Load("Restaurant");
        cutting = null;
        foreach (Station s in Object.FindObjectsOfType<Station>())
        {
            if (s.type == StationType.Cutting)
            {
                cutting = s;
            }
        }
        return BringFoodFromTheFridge(StationType.Cutting, cutting.physicsPlaneTransform.position);
    }

    /// <summary>A fast downward swipe of one finger from 0.4 above to 0.4 below the point (world), in four frames.</summary>
    static void SwipeDown(Camera camera, Vector3 point)
    {
        GameRunner.Drag(Screen2(camera, point + new Vector3(0f, 0.4f, 0f)), Screen2(camera, point - new Vector3(0f, 0.4f, 0f)), 4);
    }

    [Fact]
    public void SwipingTheKnifeAcrossAFoodCutsItIntoTwoPiecesOnEitherSideOfTheCut()
    {
        Food food = FoodOnTheCuttingBoard(out Station cutting);
        Camera main = G.cameraManager.mainCamera;
        int vertexCount = food.foodInstance.displayMesh.vertexCount;

        // A swipe that passes beside the food (its half width is 0.15) cuts nothing.
        SwipeDown(main, food.transform.position + new Vector3(0.4f, 0f, 0f));
        Assert.Single(G.foodManager.sceneFoods);
        Assert.Equal(vertexCount, food.foodInstance.displayMesh.vertexCount);
        Assert.True(food.foodInstance.isWhole);

        // A swipe through it, a little right of its middle, cuts it in two along the swipe.
        food.transform.position = cutting.physicsPlaneTransform.position;   // the board would have held it there
        food.foodRigidbody.velocity = Vector2.zero;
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

    [Fact]
    public void ShakingSaltOverAFoodInThePanSaltsItAndSplatsItsColour()
    {
        GameRunner.Load("Restaurant");
        FryingPan pan = Object.FindObjectOfType<FryingPan>();
        FoodInstance food = BringFoodFromTheFridge(StationType.HotPlate, pan.transform.position).foodInstance;
        TrayManager tray = G.trayManager;

        // The tray is still open: its switcher shows the condiments instead of the plates.
        Assert.True(tray.IsOpen());
        Vector2 switcher = Screen2(tray.trayCamera, tray.traySwitcherButton.transform.position);
        GameRunner.Tap(switcher.x, switcher.y);
        GameRunner.Frames(30);
        Assert.True(tray.condimentsTray.IsShowing());

        Condiment salt = null;
        foreach (Condiment c in Object.FindObjectsOfType<Condiment>())
        {
            if (c.type == Condiment.CondimentType.Salt)
            {
                salt = c;
            }
        }
        float saltBefore = food.GetFoodAffectance(FoodEffect.Salt);
        Assert.Empty(food.displayMesh.colors32);

        // The salt is lifted out of the tray to over the food, held there, then shaken with a jerk down and up.
        Vector2 from = Screen2(tray.condimentsTray.camera, salt.touchCollider.transform.position);
        Vector2 over = Screen2(G.cameraManager.mainCamera, food.transform.position);
        Input.SimulateTouch(0, TouchPhase.Began, from);
        GameRunner.Frames(1);
        for (int i = 1; i <= 20; i++)
        {
            Input.SimulateTouch(0, TouchPhase.Moved, Vector2.Lerp(from, over, i / 20f));
            GameRunner.Frames(1);
        }
        GameRunner.Frames(30);
        Assert.Equal(saltBefore, food.GetFoodAffectance(FoodEffect.Salt));
        foreach (Vector2 p in new[] { over - new Vector2(0f, 40f), over - new Vector2(0f, 80f), over })
        {
            Input.SimulateTouch(0, TouchPhase.Moved, p);
            GameRunner.Frames(1);
        }
        GameRunner.Frames(30);
        Input.SimulateTouch(0, TouchPhase.Ended, over);
        GameRunner.Frames(1);

        // The salt that fell on the food salted it and gave its mesh the splat's colour layer. (The splat tints only
        // vertices within a few hundredths of the hit; the placeholder cube has none there, so no tint shows.)
        Assert.True(food.GetFoodAffectance(FoodEffect.Salt) > saltBefore);
        Assert.Equal(food.displayMesh.vertexCount, food.displayMesh.colors32.Length);
    }

    // J11/J10: a cut piece whose area (its collider's, read from its body's auto mass) is below
    // StationLimitsHub.minFoodArea is thrown away by SlicingTool.CheckMinArea; the larger piece stays.
    [Fact]
    public void SwipingTheKnifeNearAFoodsEdgeThrowsTheThinSliverAway()
    {
        Food food = FoodOnTheCuttingBoard(out Station cutting);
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
}
