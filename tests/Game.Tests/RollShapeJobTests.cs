using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Roll mat (sheets, rice, rolling) and shaping machine (rice hose) jobs, played through touches.
public class RollShapeJobTests
{
    static Game Game { get { return RootBehaviour<Game>.Instance; } }

    static bool CameraAt(Station station)
    {
        return Vector3.Distance(Camera.main.transform.position, station.cameraSetup.position) < 0.001f;
    }

    static Vector2 Screen(Vector3 world)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(world);
        return new Vector2(p.x, p.y);
    }

    /// <summary>From the restaurant's start: to the tool counter (the station the swipe selects), then a tap on the
    /// sub-station's icon there.</summary>
    static void GoTo(StationType subStation)
    {
        GameRunner.Load("Restaurant");
        StationManager stations = Game.stationManager;
        Assert.True(GameRunner.Until(() => stations.station != null && !stations.IsTransitioning(), 600));
        stations.Select(StationType.FoodPreparation);
        Assert.True(GameRunner.Until(() => CameraAt(stations.station), 600));
        ToolGUISelectStation icon = Array.Find(UnityEngine.Object.FindObjectsOfType<ToolGUISelectStation>(), x => x.stationType == subStation);
        Vector2 p = Screen(icon.transform.position);
        GameRunner.Tap(p.x, p.y);
        Assert.True(GameRunner.Until(() => stations.station.type == subStation && CameraAt(stations.station), 600));
        GameRunner.Frames(10);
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
    }

    [Fact]
    public void DraggingAcrossTheMatRollsTheSheetAndItsFoodIntoOneCylinderRoll()
    {
        List<string> exceptions = CollectExceptions();
        GoTo(StationType.RollMat);
        RollingArea area = PullSheetAndAddRice();

        // Set-up: a cucumber made as the fridge's box makes one, laid on the middle of the mat.
        FoodBlueprint cucumberBlueprint = Array.Find(UnityEngine.Object.FindObjectsOfType<FoodLoader>(true), l => l.foodBlueprint.Type == FoodType.CUCUMBER).foodBlueprint;
        Food cucumber = Game.foodManager.CreateFood(cucumberBlueprint, true);
        cucumber.transform.position = area.rollRoot.position + area.rollRoot.up * 0.05f;
        GameRunner.Frames(10);

        // From the near edge of the mat, away from its corners, across it.
        Vector2 from = Screen(area.transform.TransformPoint(new Vector3(0f, -0.55f, 0f)));
        Vector2 to = Screen(area.transform.TransformPoint(new Vector3(0f, 0.6f, 0f)));
        GameRunner.Drag(from, to, 30);
        Assert.True(GameRunner.Until(() => Game.foodManager.sceneFoods.Exists(f => f.foodInstance.isRoll), 120));

        Food roll = Game.foodManager.sceneFoods.Find(f => f.foodInstance.isRoll);
        Assert.Equal(RollingTool.RollShape.Cylinder, roll.foodInstance.rollShape);
        Assert.Equal(FoodType.NORI_SHEET, roll.foodInstance.blueprint.Type);
        // The rice layer, the cucumber filling and the inner base layer a cylinder with fillings gets.
        Assert.Equal(3, roll.foodInstance.foodAttachments.Count);
        Assert.Contains(roll.foodInstance.foodAttachments, a => a.connectedPoint.ownerInstance.blueprint.Type == FoodType.CUCUMBER);
        Assert.True(cucumber == null);
        Assert.False(area.HaveLayers());
        Assert.Single(Game.foodManager.sceneFoods);
        Assert.Empty(exceptions);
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
        Assert.All(food.foodInstance.displayMesh.colors32, c => Assert.Equal(new Color32(0, 0, 0, 0), c));
    }
}
