using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Roll mat (sheets, rice, rolling) and shaping machine (rice hose) jobs, played through touches.
public class RollShapeJobTests
{
    static Game Game { get { return RootBehaviour<Game>.Instance; } }

    static Vector2 Screen(Vector3 world)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(world);
        return new Vector2(p.x, p.y);
    }

    /// <summary>From the restaurant's start: a swipe from the Door on to the tool counter, then a tap on the
    /// sub-station's tool there.</summary>
    static void GoTo(StationType subStation)
    {
        GameRunner.Load("Restaurant");
        StationManager stations = Game.stationManager;
        Assert.True(GameRunner.Until(() => stations.station != null && !stations.IsTransitioning(), 600));
        Assert.True(GameRunner.Until(() => !Game.guiManager.fadeQuad.IsFading(), 300));
        GameRunner.GoToSubStation(subStation);
    }

    /// <summary>From the restaurant's start: pieces tapped out of the fridge boxes into the tray (which stays open), then
    /// on to the sub-station.</summary>
    static void TakeFoodTo(StationType subStation, params FoodType[] types)
    {
        GameRunner.Load("Restaurant");
        GameRunner.Frames(30);
        GameRunner.TakeFromFridge(types);
        GameRunner.GoToSubStation(subStation);
        Assert.True(Game.trayManager.IsOpen());
    }

    static List<RollLayerObject> Layers(RollingArea area)
    {
        // Read from the objects: RollingArea.GetRollLayers() clears the "layers changed" flag the roll tool reads.
        return new List<RollLayerObject>(area.rollRoot.GetComponentsInChildren<RollLayerObject>());
    }

    static List<string> CollectExceptions()
    {
        List<string> exceptions = new List<string>();
        Application.logMessageReceived += (message, stackTrace, type) =>
        {
            if (type == LogType.Exception) exceptions.Add(message + " " + stackTrace);
        };
        return exceptions;
    }

    static RollingArea PullSheetAndAddRice()
    {
        RollingArea area = ((RollingTool)Game.toolManager.ToolTypeToTool(ToolType.RollTool)).rollingArea;
        GameRunner.Drag(Screen(area.sheetDispenser.transform.position), Screen(area.transform.position), 20);
        GameRunner.Until(() => Layers(area).Count == 1, 120);
        Vector2 rice = Screen(area.riceButton.transform.position);
        GameRunner.Tap(rice.x, rice.y);
        GameRunner.Until(() => Layers(area).Count == 2, 300);
        return area;
    }

    /// <summary>The finished roll hops to the mat's end pose: its turn, and its place on the mat (it stands off the mat
    /// by the roll's own offset).</summary>
    static void AssertHopsToTheEndPose(RollingArea area, Food roll)
    {
        GameRunner.Frames(40);
        Assert.True(Quaternion.Angle(roll.transform.rotation, area.rollEndRotation.rotation) < 1f);
        Vector3 off = area.transform.InverseTransformPoint(roll.transform.position) - area.transform.InverseTransformPoint(area.rollEndRotation.position);
        Assert.True(new Vector2(off.x, off.y).magnitude < 0.01f, "off the end pose by " + off);
    }

    [Fact]
    public void PullingASheetTappingTheDispenserAndPressingRiceStackLayersOnTheMat()
    {
        GoTo(StationType.RollMat);
        RollingArea area = ((RollingTool)Game.toolManager.ToolTypeToTool(ToolType.RollTool)).rollingArea;
        RollingToolSheetDispenser dispenser = area.sheetDispenser;
        Vector2 dispenserPoint = Screen(dispenser.transform.position);

        // Pull the top sheet onto the mat.
        GameRunner.Drag(dispenserPoint, Screen(area.transform.position), 20);
        Assert.True(GameRunner.Until(() => Layers(area).Count == 1, 120));
        Assert.Equal(FoodType.NORI_SHEET, Layers(area)[0].rollLayerBlueprint.foodBlueprint.Type);

        // A tap on the dispenser switches the stack to the next sheet type.
        GameRunner.Tap(dispenserPoint.x, dispenserPoint.y);
        Assert.True(GameRunner.Until(() => dispenser.topSheet.GetCurrentFoodType() == FoodType.LEAF_SHEET, 120));

        // The rice button: the hose drops rice, the splash plays, then the rice layer lies on the sheet.
        Vector2 rice = Screen(area.riceButton.transform.position);
        GameRunner.Tap(rice.x, rice.y);
        Assert.True(GameRunner.Until(() => Layers(area).Count == 2, 300));
        Assert.Equal(FoodType.RICE, Layers(area)[1].rollLayerBlueprint.foodBlueprint.Type);
        Assert.Equal(0.015f, area.GetCurrentHeight(), 4);

        // More rice goes onto the rice layer up to the mat's height (maxHeight 0.05); past it the oldest layer, the
        // sheet at the bottom, is dropped.
        for (int i = 1; i <= 3; i++)
        {
            GameRunner.Tap(rice.x, rice.y);
            Assert.True(GameRunner.Until(() => !area.riceButton.IsUsing(), 300));
            Assert.Equal(0.015f + 0.01f * i, area.GetCurrentHeight(), 4);
        }
        Assert.Equal(2, Layers(area).Count);
        GameRunner.Tap(rice.x, rice.y);
        Assert.True(GameRunner.Until(() => !area.riceButton.IsUsing() && Layers(area).Count == 1, 300));
        RollLayerObject riceLayer = Layers(area)[0];
        Assert.Equal(FoodType.RICE, riceLayer.rollLayerBlueprint.foodBlueprint.Type);
        Assert.Equal(5, riceLayer.numberOfLayers);
        Assert.Equal(area.maxHeight, area.GetCurrentHeight(), 4);
    }

    [Fact]
    public void DraggingAcrossTheMatRollsTheSheetAndItsFoodIntoOneCylinderRoll()
    {
        List<string> exceptions = CollectExceptions();
        TakeFoodTo(StationType.RollMat, FoodType.CUCUMBER);
        RollingArea area = PullSheetAndAddRice();

        // The cucumber is dragged out of the tray onto the middle of the mat.
        TrayFood piece = Assert.Single(Game.foodManager.trayFoods);
        Food cucumber = GameRunner.DragOutOfTray(piece, Screen(area.rollRoot.position + area.rollRoot.up * 0.05f));
        Assert.Equal(FoodType.CUCUMBER, Assert.Single(Game.foodManager.sceneFoods).foodInstance.blueprint.Type);
        GameRunner.Frames(10);

        // With the cucumber in the middle of the mat a tap on the rice button pours more rice; the cucumber stays.
        Vector2 rice = Screen(area.riceButton.transform.position);
        GameRunner.Tap(rice.x, rice.y);
        Assert.True(GameRunner.Until(() => !area.riceButton.IsUsing(), 300));
        Assert.Equal(0.025f, area.GetCurrentHeight(), 4);
        Assert.Same(cucumber, Assert.Single(Game.foodManager.sceneFoods));

        // From the near edge of the mat, away from its corners, across it.
        Vector2 from = Screen(area.transform.TransformPoint(new Vector3(0f, -0.55f, 0f)));
        Vector2 to = Screen(area.transform.TransformPoint(new Vector3(0f, 0.6f, 0f)));
        GameRunner.Drag(from, to, 30);
        Assert.True(GameRunner.Until(() => Game.foodManager.sceneFoods.Exists(f => f.foodInstance.isRoll), 120));

        Food roll = Game.foodManager.sceneFoods.Find(f => f.foodInstance.isRoll);
        Assert.Equal(RollingTool.RollShape.Cylinder, roll.foodInstance.rollShape);
        AssertHopsToTheEndPose(area, roll);
        Assert.Equal(FoodType.NORI_SHEET, roll.foodInstance.blueprint.Type);
        // The rice layer, the cucumber filling and the inner base layer a cylinder with fillings gets.
        Assert.Equal(3, roll.foodInstance.foodAttachments.Count);
        Assert.Contains(roll.foodInstance.foodAttachments, a => a.connectedPoint.ownerInstance.blueprint.Type == FoodType.CUCUMBER);
        Assert.True(cucumber == null);
        Assert.False(area.HaveLayers());
        Assert.Single(Game.foodManager.sceneFoods);
        Assert.Empty(exceptions);
    }

    // A roll fried and cut: a cone roll, the largest food the mat makes, goes back to the counter with the player
    // (parked on the temporal plate). At the hot plate it lies alone in the pan for ten seconds, dropped a little below the pan's
    // middle (the pan is wide enough) and, on a second visit, a little above it (it does not spin its way out). Then it
    // is dragged out of the tray onto the cutting board, where it lies alone too, and a knife swipe through it cuts it
    // into two roll pieces, each with its tuna filling.
    [Fact]
    public void ARollLiesInThePanAndOnTheCuttingBoardIsCutIntoRollPiecesThatKeepTheirFilling()
    {
        List<string> exceptions = CollectExceptions();
        TakeFoodTo(StationType.RollMat, FoodType.TUNA);
        RollingArea area = PullSheetAndAddRice();
        GameRunner.DragOutOfTray(Assert.Single(Game.foodManager.trayFoods), Screen(area.rollRoot.position + area.rollRoot.up * 0.05f));
        Assert.True(GameRunner.Until(() => !area.riceButton.IsUsing(), 300));
        GameRunner.DragAndHold(Screen(area.transform.TransformPoint(new Vector3(-0.6f, -0.5f, 0f))), Screen(area.transform.TransformPoint(new Vector3(0.6f, 0.6f, 0f))), 30, 30);
        Assert.True(GameRunner.Until(() => Game.foodManager.sceneFoods.Exists(f => f.foodInstance.isRoll), 120));
        GameRunner.Frames(40);

        float[] aboveThePansMiddle = { -0.1f, 0.1f };
        for (int i = 0; i < 3; i++)
        {
            GameRunner.Key(KeyCode.Escape);
            Assert.True(GameRunner.Until(() => Game.stationManager.type == StationType.FoodPreparation && !Game.stationManager.IsTransitioning(), 300));
            TrayFood parked = Assert.Single(Game.foodManager.trayFoods);
            FoodInstance roll = parked.foodInstance;
            Assert.True(roll.isRoll);
            GameRunner.GoToSubStation(i < 2 ? StationType.HotPlate : StationType.Cutting);
            GameRunner.DragAndHold(GameRunner.PlateOnScreen(parked.trayPlate), i < 2 ? Screen(UnityEngine.Object.FindObjectOfType<FryingPan>().transform.position + new Vector3(0f, aboveThePansMiddle[i], 0f)) : new Vector2(1024, 900), 10, 60);
            Food placed = roll.foodGameObject;
            GameRunner.Frames(i < 2 ? 600 : 0);
            Assert.Same(placed, Assert.Single(Game.foodManager.sceneFoods));
        }
        Vector3 at = Game.foodManager.sceneFoods[0].transform.position;
        GameRunner.Drag(Screen(at + new Vector3(0f, 0.4f, 0f)), Screen(at - new Vector3(0f, 0.4f, 0f)), 4);
        Assert.Equal(2, Game.foodManager.sceneFoods.Count);
        foreach (Food piece in Game.foodManager.sceneFoods)
        {
            Assert.True(piece.foodInstance.isRoll);
            Assert.False(piece.foodInstance.isWhole);
            Assert.Equal(Game.foodManager.sceneFoods[0].foodInstance.cutPiecesGroupID, piece.foodInstance.cutPiecesGroupID);
            Assert.Contains(piece.foodInstance.foodAttachments, a => a.connectedPoint.ownerInstance.blueprint.Type == FoodType.TUNA);
        }
        Assert.Empty(exceptions);
    }

    [Fact]
    public void DraggingFromACornerOfTheMatRollsAConeWithAnOutlineAndAnArea()
    {
        GoTo(StationType.RollMat);
        RollingArea area = PullSheetAndAddRice();
        Assert.True(GameRunner.Until(() => !area.riceButton.IsUsing(), 300));
        Vector2 from = Screen(area.transform.TransformPoint(new Vector3(-0.6f, -0.5f, 0f)));

        // A cone roll from near the mat's near left corner starts unrolled: a short drag rolls back.
        GameRunner.Drag(from, Screen(area.transform.TransformPoint(new Vector3(-0.45f, -0.45f, 0f))), 10);
        GameRunner.Frames(120);
        Assert.Equal(2, Layers(area).Count);
        Assert.Empty(Game.foodManager.sceneFoods);

        // Across the mat, held at the far corner while the roll catches up with the finger.
        GameRunner.DragAndHold(from, Screen(area.transform.TransformPoint(new Vector3(0.6f, 0.6f, 0f))), 30, 30);
        Assert.True(GameRunner.Until(() => Game.foodManager.sceneFoods.Exists(f => f.foodInstance.isRoll), 120));

        Food roll = Game.foodManager.sceneFoods.Find(f => f.foodInstance.isRoll);
        Assert.Equal(RollingTool.RollShape.Cone, roll.foodInstance.rollShape);
        AssertHopsToTheEndPose(area, roll);
        // The sheet is wrapped into a body that stands off the mat, not left flat.
        Assert.True(roll.foodInstance.displayMesh.bounds.size.z > 0.3f, "depth " + roll.foodInstance.displayMesh.bounds.size.z);
        Assert.True(Assert.Single(roll.foodInstance.hullPaths).Length >= 3);
        Assert.True(roll.polygonArea > 0.1f, "area " + roll.polygonArea);
        Assert.False(area.HaveLayers());
    }

    [Fact]
    public void AShortRollBackDragLeavesTheLayersAndMakesNoRoll()
    {
        GoTo(StationType.RollMat);
        RollingArea area = PullSheetAndAddRice();

        Vector2 from = Screen(area.transform.TransformPoint(new Vector3(0f, -0.55f, 0f)));
        Vector2 to = Screen(area.transform.TransformPoint(new Vector3(0f, -0.3f, 0f)));
        GameRunner.Drag(from, to, 10);
        GameRunner.Frames(120);

        Assert.Equal(2, Layers(area).Count);
        Assert.Empty(Game.foodManager.sceneFoods);
    }

    [Fact]
    public void TheShapingPanelsRiceButtonSpawnsRiceThroughTheHose()
    {
        GoTo(StationType.FoodShaping);
        ShaperTool tool = (ShaperTool)Game.toolManager.ToolTypeToTool(ToolType.ShaperTool);
        ShapePanelControlButton rice = (ShapePanelControlButton)Array.Find(tool.controlPanel.panelControls,
            c => c is ShapePanelControlButton button && button.shapeProperty == ShapeProperty.SpawnRice);
        Assert.Empty(Game.foodManager.sceneFoods);

        Vector2 p = Screen(rice.transform.position);
        GameRunner.Drag(p, p, 60);
        Assert.True(GameRunner.Until(() => Game.foodManager.sceneFoods.Count > 0, 120));

        Food food = Game.foodManager.sceneFoods[0];
        Assert.Equal(FoodType.RICE, food.foodInstance.blueprint.Type);
        // The rice mesh's vertex colours are all cleared.
        Assert.Equal(food.foodInstance.displayMesh.vertexCount, food.foodInstance.displayMesh.colors32.Length);
        Assert.All(food.foodInstance.displayMesh.colors32, c => Assert.Equal(new Color32(0, 0, 0, 0), c));
    }


    /// <summary>A held finger moves so that the food it drags shows over a screen point, as a player steers what
    /// he sees (a dragged food rises above the finger as the touch goes on).</summary>
    static Vector2 Steer(Vector2 finger, Food held, Vector2 target)
    {
        finger += (target - Screen(held.transform.position)) * 0.1f;
        Input.SimulateTouch(0, TouchPhase.Moved, finger);
        return finger;
    }

    [Fact]
    public void AClockwiseOutlineIsReversedWithItsUVsAndTheCallersArraysStayAsGiven()
    {
        // A clockwise unit square with each point's uv equal to its place: the shape turns it counter-clockwise.
        Vector2[] points = { new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f) };
        Vector3[] uvs = Array.ConvertAll(points, p => new Vector3(p.x, p.y, 0f));
        ShapeCreator creator = new GameObject("ShapeCreator").AddComponent<ShapeCreator>();
        Shape shape = creator.CreateShape(points, uvs, false);

        Assert.Equal(new Vector2(1f, 0f), shape.points[0]);
        for (int i = 0; i < shape.points.Length; i++)
        {
            Assert.Equal(shape.points[i], (Vector2)shape.uvs[i]);
        }
        Assert.Equal(new Vector2(0f, 1f), points[1]);
        Assert.Equal(new Vector3(0f, 1f, 0f), uvs[1]);
    }

    [Fact]
    public void AFoodHeldOverTheSuctionBoxIsExtrudedByTheLeverInTheSelectedShapeAndComesOutShorter()
    {
        List<string> exceptions = CollectExceptions();
        // From the Door the tray button opens the fridge; a tap on the tuna box, a swipe to the counter, its
        // shaping tool, and the tray opened there.
        TakeFoodTo(StationType.FoodShaping, FoodType.TUNA);
        ShaperTool tool = (ShaperTool)Game.toolManager.ToolTypeToTool(ToolType.ShaperTool);
        ShapeMachine machine = tool.shapeMachine;

        // A tap on the upper half of the shape drum turns it to the next shape.
        ShapePanelShapeSelector selector = (ShapePanelShapeSelector)Array.Find(tool.controlPanel.panelControls, c => c is ShapePanelShapeSelector);
        Vector2 upper = Screen(selector.transform.position) + new Vector2(0f, 40f);
        GameRunner.Tap(upper.x, upper.y);
        GameRunner.Frames(30);
        Assert.Equal(FoodExtrusionFoodShapeType.Square, tool.GetSelectedShape().shapeType);

        // One finger pulls the tuna out of the tray and holds it over the suction box.
        TrayFood tuna = Assert.Single(Game.foodManager.trayFoods);
        Vector2 from = GameRunner.PlateOnScreen(tuna.trayPlate);
        Vector2 suctionBox = Screen(machine.suctionCollider.bounds.center);
        Input.SimulateTouch(0, TouchPhase.Began, from);
        GameRunner.Frames(1);
        for (int i = 1; i <= 30; i++)
        {
            Input.SimulateTouch(0, TouchPhase.Moved, Vector2.Lerp(from, suctionBox, i / 30f));
            GameRunner.Frames(1);
        }
        Food source = Assert.Single(Game.foodManager.sceneFoods);
        Bounds sourceBounds = source.foodInstance.displayMesh.bounds;
        Vector2 finger = suctionBox;
        for (int i = 0; i < 90; i++)
        {
            finger = Steer(finger, source, suctionBox);
            GameRunner.Frames(1);
        }

        // A second finger pulls the extrude lever to the right: the machine takes the food from the finger and
        // extrudes part of it.
        ShapePanelControlLever lever = (ShapePanelControlLever)Array.Find(tool.controlPanel.panelControls,
            c => c is ShapePanelControlLever l && l.shapeProperty == ShapeProperty.ExtrudeShape);
        Vector2 leverPoint = Screen(lever.transform.position);
        Input.SimulateTouch(1, TouchPhase.Began, leverPoint);
        GameRunner.Frames(1);
        float fullLength = -1f;
        for (int i = 1; i <= 25; i++)
        {
            Input.SimulateTouch(1, TouchPhase.Moved, leverPoint + new Vector2(i * 10f, 0f));
            if (!machine.HasFood(source.foodInstance))
            {
                finger = Steer(finger, source, suctionBox);
            }
            GameRunner.Frames(1);
            if (fullLength < 0f && machine.HasFood(source.foodInstance))
            {
                fullLength = machine.GetFoodMaxLength();
            }
        }
        Assert.True(machine.HasFood(source.foodInstance));
        Assert.False(source.HasDragger());

        // Letting go of the lever cuts the extruded part off: a new food of the selected shape; the rest of the
        // tuna stays in the machine.
        Input.SimulateTouch(0, TouchPhase.Ended, finger);
        Input.SimulateTouch(1, TouchPhase.Ended, leverPoint + new Vector2(250f, 0f));
        GameRunner.Frames(2);
        Food shaped = Assert.Single(Game.foodManager.sceneFoods, f => f != source);
        Assert.Equal(FoodExtrusionFoodShapeType.Square, shaped.foodInstance.shapeType);
        Assert.Equal(FoodType.TUNA, shaped.foodInstance.blueprint.Type);
        Assert.True(machine.HasFood(source.foodInstance));
        Assert.InRange(machine.GetFoodMaxLength(), 0.01f, fullLength - 0.05f);

        // Dragging the rest out of the machine: it is cut at the hole and comes out shorter.
        GameRunner.Frames(30);
        Vector2 held = Screen(source.transform.position);
        GameRunner.Drag(held, held + new Vector2(400f, 0f), 20);
        GameRunner.Frames(5);
        Assert.False(machine.HasFood(source.foodInstance));
        Bounds rest = source.foodInstance.displayMesh.bounds;
        Assert.True(rest.size.x * rest.size.y * rest.size.z < sourceBounds.size.x * sourceBounds.size.y * sourceBounds.size.z * 0.9f);
        Assert.Equal(2, Game.foodManager.sceneFoods.Count);
        Assert.Empty(exceptions);
    }
}
