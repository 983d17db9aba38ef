// The restaurant builder's plating, serving and guests part: the PlatePresentation and Serving main stations (turntable,
// plate switching, stickers, conveyor belt, plate stack), the photo capture, the guests with their animators, chair, door
// and walking paths.
// Reads from the other parts: b.root, b.game, b.mainCamera, b.guiCamera, b.guiManager, b.curves,
// b.Effect/Loop. Stations sit 2 units apart at x = -2i (Door 0, Fridge -2, FoodPreparation -4): plating is at -6,
// serving at -8, each built under its StationView (RestaurantScene.cs) with its camera 5 units in front (view -z, world
// +z), looking along world -z. World-placed content (paths, spots, door, conveyor, photo cameras) uses world axes:
// behind the counters (the guests' side) is world -z, towards the cameras world +z, and world +x is screen left.
using System.Collections.Generic;
using System.Reflection;
using PlaygroundSplines;
using UnityEngine;
using UnityEngine.Audio;

public static partial class RestaurantScene
{
    static void BuildPlatingServingCharacters(RestaurantBuild b)
    {
        PlatingServingBuilder.Build(b);
    }
}

/// <summary>The part's helpers, in their own class so their names stay clear of the other parts.</summary>
static class PlatingServingBuilder
{
    static readonly Vector3 PlatingStationPosition = new Vector3(-6f, 0f, 0f);
    static readonly Vector3 ServingStationPosition = new Vector3(-8f, 0f, 0f);
    // Guests walk behind the counters: in through the door (screen left of the Door station), to the fridge, to the serving seat.
    static readonly Vector3 DoorOutside = new Vector3(1.5f, -1f, -7f);
    static readonly Vector3 DoorInside = new Vector3(1.5f, -1f, -4f);
    static readonly Vector3 FridgeSpot = new Vector3(-2f, -1f, -3f);
    static readonly Vector3 ServingSpot = new Vector3(-8f, -1f, -2.5f);
    // The counter top is at world y 0: the plating code's heights are world heights (PlatingTool.MinVertical 0 lifts plated
    // food, also on its ride to serving, up to y 0; FoodGrid's stack limit 0.5 and PlatingTool.MaxStackHeight 1.1).
    const float TableHeight = 0f;

    public static void Build(RestaurantBuild b)
    {
        // Dragging the top plate switches it only through this curve (drag amount to path progress); empty, a drag never switches.
        if (b.curves.plating.plateSwitchLiftDragCurve.length == 0)
        {
            b.curves.plating.plateSwitchLiftDragCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        }
        // Plated food moves to a new target (the new plate's grid, a free cell) along this curve; empty, it never leaves the old one.
        if (b.curves.plating.plateSwitchFoodGridLerpCurve.length == 0)
        {
            b.curves.plating.plateSwitchFoodGridLerpCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        }
        // A sticker grows in its box along this curve and a dragged copy keeps that size; empty, stickers have no size.
        if (b.curves.accessories.appearScaleCurve.length == 0)
        {
            b.curves.accessories.appearScaleCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        }
        // The served plate counts as delivered at 1 s before the end of this curve (ConveyorBelt.MiddleDelivery); empty or up
        // to 1 s long, the guest never gets the plate.
        if (b.curves.conveyorBelt.plateConveyorCurve.length == 0)
        {
            b.curves.conveyorBelt.plateConveyorCurve = AnimationCurve.Linear(0f, 0f, 2f, 1f);
        }
        // The turntable rides the belt by these curves (belt time over seconds); empty, it never leaves the plating end and the
        // plate is handed over at once, under a plate still switching in.
        AnimationCurveHub.ConveyorBelt belt = b.curves.conveyorBelt;
        if (belt.toServingStationCurve.length == 0 && belt.toPlatingStationCurve.length == 0 && belt.turntableDeliveredCurve.length == 0)
        {
            belt.toServingStationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            belt.toPlatingStationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            belt.turntableDeliveredCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        }

        // Food taken from the tray grows its graphics (which carry the plated food's stacking and sticker parent) from the
        // tray's size to its own along these curves; empty, they stay at a tenth and food stacks and stickers sink into it.
        foreach (NormalizedVector3AnimationCurve lerp in new[] { b.curves.food.lerpGraphicsToSceneFromTrayTRSCurve, b.curves.food.lerpGraphicsToSceneFromTrayWithTouchTRSCurve })
        {
            if (lerp.timeCurve.length == 0)
            {
                lerp.timeCurve = AnimationCurve.Linear(0f, 0f, 0.3f, 1f);
                lerp.x = AnimationCurve.Linear(0f, 0f, 1f, 1f);
                lerp.y = AnimationCurve.Linear(0f, 0f, 1f, 1f);
                lerp.z = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            }
        }

        BuildPlatingStation(b);
        BuildServingStation(b);
        BuildConveyorBelt(b);
        BuildPhotoCapture(b);
        BuildPaths(b);
        BuildCharacters(b);

        b.mainStations.Add(b.platingStation);
        b.mainStations.Add(b.servingStation);
    }

    // ---------------------------------------------------------------- plating station

    static void BuildPlatingStation(RestaurantBuild b)
    {
        int platingFoodLayer = LayerMask.NameToLayer("PlatingFood");
        GameObject stationGo = Placeholder.Child(b.root.transform, "PlatingStation", PlatingStationPosition);
        PlatingStation station = stationGo.AddComponent<PlatingStation>();
        RestaurantScene.MainStation(station, StationType.PlatePresentation);
        Transform view = RestaurantScene.StationView(station);
        // The camera looks down on the turntable from above the counter.
        station.cameraSetup.localPosition = new Vector3(0f, 2f, -4f);
        station.cameraSetup.localRotation = Quaternion.Euler(30f, 0f, 0f);
        // The physics plane faces the camera at the turntable's depth, as at every station (GetSpawnPosition takes its z as the
        // spawn depth); the plating draggers turn its normal a quarter about x, which makes the drag plane the horizontal y 0.
        station.physicsPlaneTransform.localPosition = new Vector3(0f, TableHeight, 0f);
        station.platingFoodMask = 1 << platingFoodLayer;
        station.draggedPlatingFoodMask = 1 << LayerMask.NameToLayer("DraggedPlatingFood");
        station.prePlatingMask = 1 << platingFoodLayer;
        station.lineGuiMaterial = Placeholder.Material("PlatingLine");
        station.foodDraggerPrefab = b.foodDraggerController.platingFoodDraggerPrefab;
        b.platingStation = station;

        ToolGUI toolGui = Placeholder.Child<ToolGUI>(view, "PlatingToolGUI");
        toolGui.tool = ToolType.Plating;
        station.selectedToolGUI = toolGui;
        b.platingTool = stationGo.AddComponent<PlatingTool>();
        b.platingTool.type = ToolType.Plating;
        // Its touch code takes a second finger (rotating the dragged food, stickers) and ends each finger on its own.
        b.platingTool.multiTouchTool = true;
        b.platingTool.interactionPlane = station.physicsPlaneTransform;

        // Turntable: the root moves along the conveyor belt, the tilt pivot and the plate spin under the finger.
        GameObject turntable = Placeholder.Child(view, "Turntable", new Vector3(0f, TableHeight, 0f));
        SpinningPlate spinning = turntable.AddComponent<SpinningPlate>();
        spinning.tiltTransform = Placeholder.Child(turntable.transform, "Tilt").transform;
        spinning.plateTransform = Placeholder.Child(spinning.tiltTransform, "Plate").transform;
        MeshRenderer disc = Placeholder.Renderer(Placeholder.Child(spinning.plateTransform, "TurntableGraphics", new Vector3(0f, -0.05f, 0f)));
        disc.transform.localScale = new Vector3(1.4f, 0.1f, 1.4f);
        BoxCollider plateCollider = spinning.plateTransform.gameObject.AddComponent<BoxCollider>();
        // The turntable's touch area covers the dish up to the stack height limit (PlatingTool.MaxStackHeight 1.1), so touches on
        // the plated dish that miss the food reach the plating tool (the plate turns, a sticker is taken).
        plateCollider.center = new Vector3(0f, 0.5f, 0f);
        plateCollider.size = new Vector3(1.4f, 1.2f, 1.4f);
        spinning.plateCollider = plateCollider;
        spinning.foodParent = Placeholder.Child(spinning.plateTransform, "FoodParent").transform;
        // A finger's turn (and a flick's spin) is scaled by this curve of the touch's viewport distance from the plate; empty, the
        // plate never turns.
        spinning.touchDistMultiplierCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        station.spinningPlate = spinning;
        b.turntable = turntable.transform;
        Animation tilt = turntable.AddComponent<Animation>();
        b.turntableTiltClip = Clip("turntable_tilt_plate", 0.5f);
        tilt.AddClip(b.turntableTiltClip, b.turntableTiltClip.name);
        tilt.playAutomatically = false;

        PlateHolderShadow holderShadow = Placeholder.Child<PlateHolderShadow>(view, "PlateHolderShadow", new Vector3(0f, TableHeight + 0.01f, 0f));
        Placeholder.Renderer(holderShadow.gameObject, Placeholder.QuadMesh()).transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        holderShadow.mainPlateTransform = spinning.plateTransform;

        // The grid the plated food lives in; it takes each selected plate's grid settings (5 x 1 x 5, as the placement order).
        FoodGrid mainGrid = Placeholder.Child<FoodGrid>(spinning.foodParent, "MainFoodGrid");
        PlateGridSettings(mainGrid);
        station.mainFoodGrid = mainGrid;

        station.plateSwitching = BuildPlateSwitching(b, view, spinning);
        station.accessoryManager = BuildAccessories(b, view, platingFoodLayer);
        station.rotationGui = BuildRotationGui(view);
        station.selectionGuiPrefab = SelectionGuiPrefab();
        station.prePlacementColliderPrefab = PrePlacementColliderPrefab(platingFoodLayer);
    }

    static PlateSwitching BuildPlateSwitching(RestaurantBuild b, Transform station, SpinningPlate spinning)
    {
        GameObject go = Placeholder.Child(station, "PlateSwitching", new Vector3(1.6f, TableHeight, 0.3f));
        PlateSwitching switching = go.AddComponent<PlateSwitching>();
        switching.spinningPlate = spinning;
        // Three stands, index 0 on top of the stack.
        switching.plateStandTransforms = new Transform[3];
        for (int i = 0; i < 3; i++)
        {
            switching.plateStandTransforms[i] = Placeholder.Child(go.transform, "PlateStand" + i, new Vector3(0f, 0.1f - i * 0.05f, 0f)).transform;
        }
        BoxCollider stackCollider = Placeholder.Child<BoxCollider>(go.transform, "PlateStackCollider", new Vector3(0f, 0.05f, 0f));
        stackCollider.size = new Vector3(0.9f, 0.4f, 0.9f);
        switching.plateSwitchingCollider = stackCollider;

        // In: from the top of the stack up and over onto the turntable. Out: flicked off to the right of the stack.
        Vector3 top = switching.plateStandTransforms[0].position;
        Vector3 table = spinning.plateTransform.position;
        switching.plateInPath = Spline(go.transform, "PlateInPath", top, (top + table) * 0.5f + Vector3.up * 0.6f, table);
        switching.plateOutPath = Spline(go.transform, "PlateOutPath", top, top + go.transform.TransformVector(new Vector3(-0.6f, 0.6f, 0f)), top + go.transform.TransformVector(new Vector3(-1.5f, -0.5f, -0.5f)));
        switching.plateInPathDir = UpDirection(switching.plateInPath);
        switching.plateOutPathDir = UpDirection(switching.plateOutPath);

        // Six plates (three porcelain, three wood): the stack shows three and GetNextIndex needs spares.
        GameObject porcelain = PlatePrefab("PorcelainPlate");
        GameObject wood = PlatePrefab("WoodPlate");
        switching.presentationPlates = new PresentationPlate[6];
        for (int i = 0; i < 6; i++)
        {
            bool isWood = i % 2 == 1;
            switching.presentationPlates[i] = new PresentationPlate
            {
                prefab = isWood ? wood : porcelain,
                plateType = isWood ? PresentationPlate.PlateType.Wood : PresentationPlate.PlateType.Porcelain,
            };
        }
        return switching;
    }

    /// <summary>A presentation plate: the FoodGrid on the root, a flat cube mesh for graphics (PlateStack sums the plates' mesh
    /// heights against its stackMaxHeight).</summary>
    static GameObject PlatePrefab(string name)
    {
        GameObject plate = new GameObject(name);
        FoodGrid grid = plate.AddComponent<FoodGrid>();
        PlateGridSettings(grid);
        grid.turntableOffset = new Vector3(0f, 0.02f, 0f);
        grid.conveyorBeltOffset = new Vector3(0f, 0.02f, 0f);
        MeshRenderer graphics = Placeholder.Renderer(Placeholder.Child(plate.transform, "Graphics", new Vector3(0f, 0.025f, 0f)), Placeholder.CubeMesh(name, new Vector3(1.2f, 0.05f, 1.2f)));
        graphics.gameObject.layer = LayerMask.NameToLayer("DoNotShowOnPhoto");
        return Host.MakePrefab(plate);
    }

    static void PlateGridSettings(FoodGrid grid)
    {
        grid.gridX = 5;
        grid.gridY = 1;
        grid.gridZ = 5;
        grid.gridSize = new Vector3(1f, 0.2f, 1f);
        grid.gridOffset = new Vector3(0f, 0.1f, 0f);
        // Thrown-in food takes the cells in the placement order (its default 25 entries fit 5 x 5), reversed: centre first.
        grid.placementOrderType = FoodGrid.PlacementOrderType.PlacementArrayReverse;
    }

    static PlatingFoodAccessoryManager BuildAccessories(RestaurantBuild b, Transform station, int platingFoodLayer)
    {
        int accessoryLayer = LayerMask.NameToLayer("Accessory");
        GameObject go = Placeholder.Child(station, "Accessories");
        PlatingFoodAccessoryManager manager = go.AddComponent<PlatingFoodAccessoryManager>();
        manager.accessoryMask = 1 << accessoryLayer;
        manager.accessoryPlacementMask = (1 << platingFoodLayer) | (1 << accessoryLayer);
        manager.platingFoodMask = 1 << platingFoodLayer;

        // Two boxes left of the turntable, each with its own sticker list.
        manager.accessoryBoxes = new PlatingFoodAccessoryBox[2];
        for (int i = 0; i < 2; i++)
        {
            GameObject boxGo = Placeholder.Child(go.transform, "StickerBox" + i, new Vector3(-1.5f, TableHeight, 0.6f - i * 0.8f));
            PlatingFoodAccessoryBox box = boxGo.AddComponent<PlatingFoodAccessoryBox>();
            Placeholder.Renderer(Placeholder.Child(boxGo.transform, "BoxGraphics", new Vector3(0f, 0.1f, 0f))).transform.localScale = new Vector3(0.5f, 0.2f, 0.5f);
            box.stickerRootTransform = Placeholder.Child(boxGo.transform, "StickerRoot", new Vector3(0f, 0.25f, 0f)).transform;
            BoxCollider boxCollider = boxGo.AddComponent<BoxCollider>();
            boxCollider.center = new Vector3(0f, 0.15f, 0f);
            boxCollider.size = new Vector3(0.6f, 0.4f, 0.6f);
            box.colliderRef = boxCollider;
            box.touchPressClip = Clip("sticker_box_press", 0.1f);
            box.touchReleaseClip = Clip("sticker_box_release", 0.1f);
            box.lidOpenClip = Clip("sticker_box_lid_open", 0.5f);
            box.boxAnimationRef = ClipAnimation(boxGo, box.touchPressClip, box.touchReleaseClip);
            box.lidAnimationRef = ClipAnimation(Placeholder.Child(boxGo.transform, "Lid", new Vector3(0f, 0.2f, 0f)), box.lidOpenClip);

            PlatingFoodAccessoryList list = ScriptableObject.CreateInstance<PlatingFoodAccessoryList>();
            list.name = "StickerList" + i;
            list.accessoryPrefabs = new PlatingFoodAccessory[3];
            for (int k = 0; k < 3; k++)
            {
                list.accessoryPrefabs[k] = StickerPrefab("Sticker" + i + "_" + k, accessoryLayer);
            }
            list.randomStartingIndexes = new[] { 0, 1, 2 };
            box.accessoryList = list;
            manager.accessoryBoxes[i] = box;
        }
        return manager;
    }

    /// <summary>A sticker: a small quad whose collider sits on the graphic (its layer is switched to Accessory when placed). Hits on
    /// it are read on the root (hit.transform: a kinematic body there), whose layer the placement compares with Accessory.</summary>
    static PlatingFoodAccessory StickerPrefab(string name, int accessoryLayer)
    {
        GameObject sticker = new GameObject(name);
        sticker.layer = accessoryLayer;
        PlatingFoodAccessory accessory = sticker.AddComponent<PlatingFoodAccessory>();
        Rigidbody body = sticker.AddComponent<Rigidbody>();
        body.isKinematic = true;
        body.useGravity = false;
        GameObject graphic = Placeholder.Child(sticker.transform, "Graphic");
        Placeholder.Renderer(graphic, Placeholder.QuadMesh());
        graphic.transform.localScale = new Vector3(0.2f, 0.2f, 1f);
        graphic.layer = accessoryLayer;
        BoxCollider collider = graphic.AddComponent<BoxCollider>();
        collider.size = new Vector3(1f, 1f, 0.1f);
        accessory.graphicTransform = graphic.transform;
        accessory.colliderRef = collider;
        Host.MakePrefab(sticker);
        return accessory;
    }

    static RotationGUI BuildRotationGui(Transform station)
    {
        GameObject go = Placeholder.Child(station, "RotationGUI", new Vector3(0f, TableHeight + 0.3f, 0f));
        RotationGUI gui = go.AddComponent<RotationGUI>();
        gui.backMesh = Ring(go.transform, "BackMesh", CircularMesh.CircularMeshType.Disc);
        gui.touchPositionDiscMesh = Ring(go.transform, "TouchPositionDisc", CircularMesh.CircularMeshType.Disc);
        gui.rotationButtonMesh = Ring(go.transform, "RotationButton", CircularMesh.CircularMeshType.Ring);
        gui.rotationButtonArrowRenderer = Placeholder.Renderer(Placeholder.Child(gui.rotationButtonMesh.transform, "Arrow"), Placeholder.QuadMesh());
        return gui;
    }

    static SelectionGUI SelectionGuiPrefab()
    {
        GameObject go = new GameObject("SelectionGUI");
        SelectionGUI gui = go.AddComponent<SelectionGUI>();
        gui.circularMesh = Ring(go.transform, "Ring", CircularMesh.CircularMeshType.Ring);
        Host.MakePrefab(go);
        return gui;
    }

    static PrePlacementCollider PrePlacementColliderPrefab(int platingFoodLayer)
    {
        GameObject go = new GameObject("PrePlacementCollider");
        go.layer = platingFoodLayer;
        PrePlacementCollider pre = go.AddComponent<PrePlacementCollider>();
        pre.placementCollider = go.AddComponent<MeshCollider>();
        Host.MakePrefab(go);
        return pre;
    }

    /// <summary>A CircularMesh on its own object, its renderer and material set (RotationGUI reads them in Awake).</summary>
    static CircularMesh Ring(Transform parent, string name, CircularMesh.CircularMeshType type)
    {
        GameObject go = Placeholder.Child(parent, name);
        go.AddComponent<MeshFilter>();
        CircularMesh ring = go.AddComponent<CircularMesh>();
        ring.ccMeshRenderer = go.AddComponent<MeshRenderer>();
        ring.material = Placeholder.Material(name);
        ring.ccMeshRenderer.sharedMaterial = ring.material;
        ring.circleType = type;
        return ring;
    }

    // ---------------------------------------------------------------- serving station

    static void BuildServingStation(RestaurantBuild b)
    {
        GameObject stationGo = Placeholder.Child(b.root.transform, "ServingStation", ServingStationPosition);
        ServingStation station = stationGo.AddComponent<ServingStation>();
        RestaurantScene.MainStation(station, StationType.Serving);
        Transform view = RestaurantScene.StationView(station);
        station.rightNavigationButton = StationNavigationButtonType.None;
        station.showTrayButton = false;
        station.physicsPlaneTransform.localPosition = new Vector3(0f, TableHeight, 0f);
        b.servingStation = station;

        // The station's own tool GUI comes first so entering selects the serving tool; the poke area over the guest is not remembered.
        ToolGUI toolGui = Placeholder.Child<ToolGUI>(view, "ServingToolGUI");
        toolGui.tool = ToolType.Serve;
        station.selectedToolGUI = toolGui;
        b.servingTool = stationGo.AddComponent<ServingTool>();
        b.servingTool.type = ToolType.Serve;
        b.servingTool.interactionPlane = station.physicsPlaneTransform;
        b.pokeTool = Placeholder.Child<CharacterPokeTool>(view, "CharacterPokeTool");
        b.pokeTool.tool = ToolType.Serve;
        b.pokeTool.canBeRememberedAsSelectedToolGUI = false;
        BoxCollider pokeArea = b.pokeTool.gameObject.AddComponent<BoxCollider>();
        pokeArea.center = b.pokeTool.transform.InverseTransformPoint(ServingSpot + new Vector3(0f, 1f, 0f));
        pokeArea.size = new Vector3(1.5f, 2f, 1f);
        b.pokeTool.touchCollider = pokeArea;

        GameObject stackGo = Placeholder.Child(view, "PlateStack", new Vector3(1f, TableHeight, 1.5f));
        PlateStack stack = stackGo.AddComponent<PlateStack>();
        stack.stackEndPos = Placeholder.Child(stackGo.transform, "StackEndPos", new Vector3(3f, 0f, 0f)).transform;
        stack.stackTrayTransform = Placeholder.Child(stackGo.transform, "StackTray").transform;
        Placeholder.Renderer(Placeholder.Child(stack.stackTrayTransform, "TrayGraphics", new Vector3(0f, -0.02f, 0f))).transform.localScale = new Vector3(1.3f, 0.04f, 1.3f);
        stack.stackTrayShadowTransform = Placeholder.Child(stackGo.transform, "StackTrayShadow", new Vector3(0f, -0.05f, 0f)).transform;
        Placeholder.Renderer(stack.stackTrayShadowTransform.gameObject, Placeholder.QuadMesh()).transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        station.plateStack = stack;

        GameObject holderGo = Placeholder.Child(view, "ChopStickHolder", new Vector3(-0.8f, TableHeight, 1.5f));
        Placeholder.Renderer(holderGo).transform.localScale = new Vector3(0.1f, 0.2f, 0.1f);
        Animation rattle = ClipAnimation(holderGo, Clip("chopstick_holder_rattle", 0.4f));
        rattle.clip = rattle.GetClip("chopstick_holder_rattle");
        station.chopStickHolder = holderGo.AddComponent<ChopStickHolder>();
    }

    // ---------------------------------------------------------------- conveyor belt and meal

    static void BuildConveyorBelt(RestaurantBuild b)
    {
        GameObject go = Placeholder.Child(b.root.transform, "ConveyorBelt");
        ConveyorBelt belt = go.AddComponent<ConveyorBelt>();
        belt.turntableTransform = b.turntable;
        belt.turntableAnimation = b.turntable.GetComponent<Animation>();
        belt.turntableTiltPlateClip = b.turntableTiltClip;
        // Time 0 is the serving end, 1 the plating end (where the turntable starts); the serving end is 0.5 behind the counter.
        Vector3 servingEnd = RestaurantScene.StationView(b.servingStation).TransformPoint(new Vector3(0f, TableHeight, 0.5f));
        belt.turntableSpline = Spline(go.transform, "TurntableSpline", servingEnd, (servingEnd + b.turntable.position) * 0.5f, b.turntable.position);
        // The delivered plate slides off the turntable towards the guest, further behind the counter (the view's forward).
        Vector3 towardsGuest = RestaurantScene.StationView(b.servingStation).forward;
        belt.plateSpline = Spline(go.transform, "PlateSpline", servingEnd, servingEnd + towardsGuest * 0.5f, servingEnd + towardsGuest);
        belt.conveyorBeltMaterial = Placeholder.Material("ConveyorBelt");
        belt.conveyorBeltMaterial.SetVector("_TilingAndOffset", new Vector4(1f, 1f, 0f, 0f));
        MeshRenderer beltRenderer = Placeholder.Renderer(Placeholder.Child(go.transform, "BeltGraphics", (servingEnd + b.turntable.position) * 0.5f + new Vector3(0f, -0.1f, 0f)));
        beltRenderer.sharedMaterial = belt.conveyorBeltMaterial;
        beltRenderer.transform.localScale = new Vector3(2.5f, 0.1f, 1f);

        Meal meal = Placeholder.Child<Meal>(go.transform, "Meal");
        meal.conveyorBelt = belt;
        belt.meal = meal;
        b.platingStation.meal = meal;
        b.servingStation.conveyorBelt = belt;
    }

    // ---------------------------------------------------------------- photo

    static void BuildPhotoCapture(RestaurantBuild b)
    {
        GameObject go = Placeholder.Child(b.root.transform, "PhotoCaptureController");
        PhotoCaptureController photo = go.AddComponent<PhotoCaptureController>();
        photo.cameraFlashSound = b.Effect("cameraFlash");
        photo.polaroidBigAppearSound = b.Effect("polaroidBigAppear");
        photo.polaroidBigRemoveSound = b.Effect("polaroidBigRemove");
        b.photoCaptureController = photo;
        b.game.photoCaptureController = photo;

        // The plating camera looks down at the turntable; its backdrop quad follows it.
        Vector3 plating = b.turntable.position;
        DynamicPhotoCamera platingCamera = Placeholder.Child<DynamicPhotoCamera>(go.transform, "PlatingCaptureCamera", plating + RestaurantScene.StationView(b.platingStation).TransformVector(new Vector3(0f, 1.5f, -1.5f)));
        platingCamera.transform.rotation = Quaternion.LookRotation(plating - platingCamera.transform.position);
        SetSerialized(platingCamera, "_camera", CaptureCamera(platingCamera.gameObject));
        platingCamera.plateTransform = b.platingStation.spinningPlate.plateTransform;
        platingCamera.lookAtBoundsCenter = true;
        platingCamera.moveBackOnOutsideFraming = true;
        Camera background = CaptureCamera(Placeholder.Child(platingCamera.transform, "BackgroundCamera"));
        Camera dropShadow = CaptureCamera(Placeholder.Child(platingCamera.transform, "DropShadowCamera"));

        // The serving capture camera looks at the guest from the station's camera side, as the station's own view.
        PhotoCamera servingCamera = Placeholder.Child<PhotoCamera>(go.transform, "ServingCaptureCamera", RestaurantScene.StationView(b.servingStation).TransformPoint(new Vector3(0f, 0f, -3f)));
        servingCamera.transform.rotation = RestaurantScene.StationView(b.servingStation).rotation;
        SetSerialized(servingCamera, "_camera", CaptureCamera(servingCamera.gameObject));

        BackdropImage backdrop = Placeholder.Child<BackdropImage>(go.transform, "BackdropImage");
        Placeholder.Renderer(backdrop.gameObject, Placeholder.QuadMesh());
        backdrop.transform.localScale = new Vector3(4f, 4f, 1f);
        backdrop.backdropMaterial = Placeholder.Material("Backdrop");
        backdrop.backdropTextures = new[] { Texture("Backdrop0", 4, 4), Texture("Backdrop1", 4, 4), Texture("Backdrop2", 4, 4) };
        backdrop.followTransform = platingCamera.transform;

        SetSerialized(photo, "_backdropImage", backdrop);
        SetSerialized(photo, "_platingCaptureCamera", platingCamera);
        SetSerialized(photo, "_platingCaptureBackgroundCamera", background);
        SetSerialized(photo, "_platingCaptureDropShadowCamera", dropShadow);
        SetSerialized(photo, "_servingCaptureCamera", servingCamera);
        SetSerialized(photo, "_dropShadowPostProcessShader", Shader.Find("Hidden/PhotoDropShadow"));
        SetSerialized(photo, "_dropShadowBlitMaterial", Placeholder.Material("PhotoDropShadowBlit"));
        SetSerialized(photo, "_previewCamera", CaptureCamera(Placeholder.Child(go.transform, "PreviewCamera")));
        SetSerialized(photo, "_photoMaterial", Placeholder.Material("Photo"));
        // The watermark is a plain opaque white strip (a fresh texture is transparent, which would draw nothing).
        Texture2D watermark = Texture("Watermark", 64, 16);
        Color32[] white = new Color32[64 * 16];
        for (int i = 0; i < white.Length; i++)
        {
            white[i] = new Color32(255, 255, 255, 255);
        }
        watermark.SetPixels32(white);
        watermark.Apply();
        SetSerialized(photo, "_watermarkTexture", watermark);
        SetSerialized(photo, "_audioMixer", new AudioMixer { name = "PhotoMixer" });
        SetSerialized(photo, "_animator", PhotoAnimator(go));

        // The photo button lives in the GUI, bottom right of the GUI camera's view; shown only at plating and serving.
        GameObject buttonGo = Placeholder.Child(b.guiCamera.transform, "PhotoButton", new Vector3(2.2f, -1.2f, 5f));
        BoxCollider buttonCollider = buttonGo.AddComponent<BoxCollider>();
        buttonCollider.size = new Vector3(0.8f, 0.8f, 0.2f);
        GameObject graphics = Placeholder.Child(buttonGo.transform, "Graphics");
        Placeholder.Renderer(graphics, Placeholder.QuadMesh()).transform.localScale = new Vector3(0.7f, 0.7f, 1f);
        PhotoButton button = buttonGo.AddComponent<PhotoButton>();
        button.ccCollider = buttonCollider;
        button.buttonTransform = graphics.transform;
        button.hideOnStart = true;
        button.pressSound = b.Effect("photoButtonPress");
        b.photoButton = button;
        b.guiManager.photoButton = button;
    }

    static Camera CaptureCamera(GameObject go)
    {
        Camera camera = go.AddComponent<Camera>();
        camera.enabled = false;
        return camera;
    }

    /// <summary>Capture (the events of one shot, then held while the photo is shown) and PutAway back to Idle.</summary>
    static Animator PhotoAnimator(GameObject go)
    {
        RuntimeAnimatorController c = new RuntimeAnimatorController { name = "PhotoCapture" };
        RuntimeAnimatorController.Layer layer = new RuntimeAnimatorController.Layer { defaultState = "Idle" };
        layer.states.Add(new RuntimeAnimatorController.State { name = "Idle", length = 1f, loop = true });
        // Time scale eases to 0 after DarkOverlayStart and the animator runs on scaled time, so the put-away is armed right after.
        layer.states.Add(State("Capture", 1f, "CaptureDropShadow", 0.05f, "CapturePhoto", 0.1f, "DarkOverlayStart", 0.3f, "SetReadyForPutAwayPhoto", 0.35f));
        layer.states.Add(State("PutAway", 0.5f, "AllowTouchesAgain", 0.4f));
        layer.transitions.Add(new RuntimeAnimatorController.Transition { from = "PutAway", to = "Idle", hasExitTime = true });
        c.layers.Add(layer);
        Animator animator = go.AddComponent<Animator>();
        animator.runtimeAnimatorController = c;
        return animator;
    }

    // ---------------------------------------------------------------- paths, door, chair

    static void BuildPaths(RestaurantBuild b)
    {
        GameObject go = Placeholder.Child(b.root.transform, "PathManager");
        PathManager paths = go.AddComponent<PathManager>();
        paths.enterPath = NewPath(go.transform, "EnterPath", DoorOutside, DoorInside, FridgeSpot);
        paths.walkingToServingPath = NewPath(go.transform, "WalkingToServingPath", FridgeSpot, (FridgeSpot + ServingSpot) * 0.5f + new Vector3(0f, 0f, -0.5f), ServingSpot);
        paths.exitPath = NewPath(go.transform, "ExitPath", ServingSpot, (ServingSpot + DoorInside) * 0.5f + new Vector3(0f, 0f, -0.5f), DoorInside);
        paths.exitedPath = NewPath(go.transform, "ExitedPath", DoorInside, (DoorInside + DoorOutside) * 0.5f, DoorOutside);
        // Waiting and seated, the guest faces the cameras (+z); leaving, it faces the door outside (-z).
        paths.fridgePosition = NewPosition(go.transform, "FridgePosition", FridgeSpot, Quaternion.identity);
        paths.servingPosition = NewPosition(go.transform, "ServingPosition", ServingSpot, Quaternion.identity);
        paths.exitPosition = NewPosition(go.transform, "ExitPosition", DoorInside, Quaternion.Euler(0f, 180f, 0f));
        // The back wall's joint the positions may keep their offset to; the wall itself is not part of this builder.
        paths.magicWallJoint = Placeholder.Child(go.transform, "MagicWallJoint", new Vector3(0f, 0f, -5f)).transform;
        b.pathManager = paths;
        b.game.pathManager = paths;

        GameObject doorGo = Placeholder.Child(b.root.transform, "BackgroundDoor", DoorInside + new Vector3(-0.6f, 0f, -0.5f));
        BackgroundDoor door = doorGo.AddComponent<BackgroundDoor>();
        door.door = Placeholder.Child(doorGo.transform, "DoorHinge").transform;
        Placeholder.Renderer(Placeholder.Child(door.door, "DoorGraphics", new Vector3(0.6f, 1f, 0f))).transform.localScale = new Vector3(1.2f, 2f, 0.1f);
        door.openDuration = 0.5f;
        door.closeDuration = 0.5f;
        // Opening turns the leaf inwards, towards the cameras (+z).
        door.openAngle = -90f;
        b.backgroundDoor = door;
    }

    /// <summary>One path per character: the same route for A, B and C, each a spline through its own node transforms.</summary>
    static CharacterPath NewPath(Transform parent, string name, params Vector3[] points)
    {
        GameObject go = Placeholder.Child(parent, name);
        CharacterPath path = go.AddComponent<CharacterPath>();
        path.splinePath_characterA = Spline(go.transform, "Character_A", points);
        path.splinePath_characterB = Spline(go.transform, "Character_B", points);
        path.splinePath_characterC = Spline(go.transform, "Character_C", points);
        return path;
    }

    static CharacterPosition NewPosition(Transform parent, string name, Vector3 position, Quaternion rotation)
    {
        CharacterPosition spot = Placeholder.Child<CharacterPosition>(parent, name, position);
        spot.position_characterA = Placeholder.Child(spot.transform, "Character_A").transform;
        spot.position_characterB = Placeholder.Child(spot.transform, "Character_B").transform;
        spot.position_characterC = Placeholder.Child(spot.transform, "Character_C").transform;
        spot.position_characterA.rotation = spot.position_characterB.rotation = spot.position_characterC.rotation = rotation;
        return spot;
    }

    static readonly string[] ChairJoints = { "chairBase_JNT", "chairSeat_JNT", "chairTop_CTR" };

    /// <summary>The shown chair and one animated chair per character, each with the joints the chair syncs by name.</summary>
    static ServingChair BuildServingChair(RestaurantBuild b)
    {
        Transform view = RestaurantScene.StationView(b.servingStation);
        GameObject go = Placeholder.Child(view, "ServingChair", view.InverseTransformPoint(ServingSpot));
        ServingChair chair = go.AddComponent<ServingChair>();
        chair.renderedChair = ChairJointsUnder(go.transform, "RenderedChair");
        Placeholder.Renderer(Placeholder.Child(chair.renderedChair.FindRecursively("chairSeat_JNT"), "SeatGraphics")).transform.localScale = new Vector3(0.6f, 0.1f, 0.6f);
        RuntimeAnimatorController controller = ChairController();
        chair.chairCharachter_a = ChairAnimator(go.transform, "Chair_Character_A", controller);
        chair.chairCharachter_b = ChairAnimator(go.transform, "Chair_Character_B", controller);
        chair.chairCharachter_c = ChairAnimator(go.transform, "Chair_Character_C", controller);
        return chair;
    }

    static Transform ChairJointsUnder(Transform parent, string name)
    {
        Transform root = Placeholder.Child(parent, name).transform;
        Transform joint = Placeholder.Child(root, ChairJoints[0]).transform;
        joint = Placeholder.Child(joint, ChairJoints[1], new Vector3(0f, 0.5f, 0f)).transform;
        Placeholder.Child(joint, ChairJoints[2], new Vector3(0f, 0.5f, 0.3f));
        return root;
    }

    static Animator ChairAnimator(Transform parent, string name, RuntimeAnimatorController controller)
    {
        Animator animator = ChairJointsUnder(parent, name).gameObject.AddComponent<Animator>();
        animator.runtimeAnimatorController = controller;
        return animator;
    }

    // ---------------------------------------------------------------- guests

    static void BuildCharacters(RestaurantBuild b)
    {
        GameObject go = Placeholder.Child(b.root.transform, "CharacterManager");
        CharacterManager manager = go.AddComponent<CharacterManager>();
        manager.backgroundDoor = b.backgroundDoor;
        manager.servingChair = BuildServingChair(b);
        manager.characters = new[]
        {
            BuildCharacter(b, go.transform, Character.CharacterID.Character_A,
                new[] { FoodType.SALMON, FoodType.TUNA }, new[] { FoodType.RICE, FoodType.CUCUMBER, FoodType.AVOCADO }, new[] { FoodType.RED_CHILI, FoodType.MUSHROOM }, new[] { FoodType.TOMATO }),
            BuildCharacter(b, go.transform, Character.CharacterID.Character_B,
                new[] { FoodType.STRAWBERRY, FoodType.WATERMELON }, new[] { FoodType.RICE, FoodType.TOFU, FoodType.CARROT }, new[] { FoodType.OCTOPUS, FoodType.SQUID }, new[] { FoodType.SPRING_ONION }),
            BuildCharacter(b, go.transform, Character.CharacterID.Character_C,
                new[] { FoodType.RED_CHILI, FoodType.BEEF }, new[] { FoodType.SHRIMP, FoodType.RICE, FoodType.SALAMI }, new[] { FoodType.PLUM, FoodType.GINGER }, new[] { FoodType.TOFU }),
        };
        b.characterManager = manager;
        b.game.characterManager = manager;
    }

    /// <summary>
    /// A guest: the Character root (moved along the paths) with its six sub-components, and a Model child holding the
    /// Animator and both animation-event receivers, the pivots the animator code reads and a box body.
    /// </summary>
    static Character BuildCharacter(RestaurantBuild b, Transform parent, Character.CharacterID id, FoodType[] loves, FoodType[] likes, FoodType[] dislikes, FoodType[] wontEat)
    {
        bool hasPhone = id == Character.CharacterID.Character_C;
        GameObject go = Placeholder.Child(parent, id.ToString(), DoorOutside);
        Character character = go.AddComponent<Character>();
        character.characterID = id;

        GameObject model = Placeholder.Child(go.transform, "Model");
        Animator animator = model.AddComponent<Animator>();
        animator.runtimeAnimatorController = CharacterController(id.ToString(), hasPhone);
        model.AddComponent<CharacterAnimationEvents>();
        model.AddComponent<CharacterAudioAnimationEvents>();
        Placeholder.Renderer(Placeholder.Child(model.transform, "Body", new Vector3(0f, 0.8f, 0f))).transform.localScale = new Vector3(0.6f, 1.6f, 0.4f);
        Transform head = Placeholder.Child(model.transform, "Head", new Vector3(0f, 1.8f, 0f)).transform;
        Placeholder.Renderer(head.gameObject).transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
        Transform hand = Placeholder.Child(model.transform, "Hand", new Vector3(0.3f, 1f, 0.3f)).transform;
        Renderer chopsticks = Placeholder.Renderer(Placeholder.Child(hand, "Chopsticks"));
        chopsticks.transform.localScale = new Vector3(0.02f, 0.02f, 0.3f);

        character.characterAnimator = new CharacterAnimator
        {
            animator = animator,
            earSmokePivots = new List<Transform> { Placeholder.Child(head, "EarSmokeL", new Vector3(-0.25f, 0f, 0f)).transform, Placeholder.Child(head, "EarSmokeR", new Vector3(0.25f, 0f, 0f)).transform },
            sweatPivots = new List<Transform> { Placeholder.Child(head, "Sweat", new Vector3(0f, 0.2f, 0f)).transform },
            characterPivot = Placeholder.Child(model.transform, "CharacterPivot", new Vector3(0f, 1f, 0f)).transform,
            mouthPivot = Placeholder.Child(head, "MouthPivot", new Vector3(0f, -0.1f, 0.2f)).transform,
            foodPivot = Placeholder.Child(hand, "FoodPivot").transform,
            platePivot = Placeholder.Child(model.transform, "PlatePivot", new Vector3(0f, 0.8f, 0.5f)).transform,
            phoneFlashPivot = hasPhone ? Placeholder.Child(hand, "PhoneFlashPivot").transform : null,
        };
        character.characterRenderer = new CharacterRenderer
        {
            chopsticksRenderer = new[] { chopsticks },
            cullingRenderers = new CharacterRenderer.CullingRenderer[0],
            breastpocketChopsticksRenderers = new Renderer[0],
        };
        character.characterAudio = new CharacterAudio { audioPack = AudioPack(b, id.ToString()) };
        character.characterBehavior = new CharacterBehavior();
        character.characterLocoMotion = new CharacterLocoMotion();
        character.characterTasteReactions = new CharacterTasteReactions { characterTastePreference = TastePreference(id.ToString(), loves, likes, dislikes, wontEat) };
        return character;
    }

    static CharacterAudioPack AudioPack(RestaurantBuild b, string characterName)
    {
        CharacterAudioPack pack = ScriptableObject.CreateInstance<CharacterAudioPack>();
        pack.name = characterName + "_AudioPack";
        pack.locomotion = pack.locomotion ?? new CharacterAudioPack.Locomotion();
        pack.idle = pack.idle ?? new CharacterAudioPack.Idle();
        pack.entrance = pack.entrance ?? new CharacterAudioPack.Entrance();
        pack.plateServing = pack.plateServing ?? new CharacterAudioPack.PlateServing();
        pack.tasting = pack.tasting ?? new CharacterAudioPack.Tasting();
        pack.exiting = pack.exiting ?? new CharacterAudioPack.Exiting();
        pack.handImpacts = pack.handImpacts ?? new CharacterAudioPack.HandImpacts();
        foreach (object group in new object[] { pack.locomotion, pack.idle, pack.entrance, pack.plateServing, pack.tasting, pack.exiting, pack.handImpacts })
        {
            b.FillSounds(group, characterName + "_");
        }
        return pack;
    }

    /// <summary>
    /// Sample taste data: a few loved, liked and disliked foods, a fridge food and TRASH it won't eat (others count as
    /// neutral), and one limit row per FoodEffect in enum order, each at the declared maximum amount.
    /// </summary>
    static CharacterTastePreference TastePreference(string characterName, FoodType[] loves, FoodType[] likes, FoodType[] dislikes, FoodType[] wontEat)
    {
        CharacterTastePreference taste = ScriptableObject.CreateInstance<CharacterTastePreference>();
        taste.name = characterName + "_TastePreference";
        taste.foodPreferences = new List<FoodPreferenceRow>();
        AddPreferences(taste, loves, FoodPreferenceValue.Love);
        AddPreferences(taste, likes, FoodPreferenceValue.Like);
        AddPreferences(taste, dislikes, FoodPreferenceValue.DontLike);
        AddPreferences(taste, wontEat, FoodPreferenceValue.WontEat);
        AddPreferences(taste, new[] { FoodType.TRASH }, FoodPreferenceValue.WontEat);
        taste.foodAffectanceLimits = new List<FoodAffectance>();
        foreach (FoodEffect effect in System.Enum.GetValues(typeof(FoodEffect)))
        {
            taste.foodAffectanceLimits.Add(new FoodAffectance { foodEffect = effect, amount = FoodAffectance.FOOD_AFFECTANCE_MAX });
        }
        return taste;
    }

    static void AddPreferences(CharacterTastePreference taste, FoodType[] types, FoodPreferenceValue value)
    {
        foreach (FoodType type in types)
        {
            taste.foodPreferences.Add(new FoodPreferenceRow { foodType = type, preferenceValue = value });
        }
    }

    // ---------------------------------------------------------------- the guests' animator controller

    static readonly string[] CharacterTriggers =
    {
        "resetToIdleTrigger", "forceWalkTrigger", "idleBreakTrigger", "idlePokeTrigger", "pickUpFoodPieceSkippTrigger",
        "pokeWhileChewingTrigger", "reactToEmptyPlate", "plateEnterTrigger", "plateEnterCancelTrigger", "chewingFinnishedTrigger",
        "enterGreetStopTrigger", "sitDownTrigger", "greetStopTrigger", "idleToWalkTrigger", "standUpTrigger", "exitTrigger",
        "marketingFoodAnimation", "marketingPlateAnimation",
    };
    static readonly string[] CharacterBools = { "isPlateAtStation", "isFoodOnPlate", "isWalking", "isSkippingReaction", "isSkippingPuttingAwayPlate", "isLeaving" };
    static readonly string[] CharacterInts =
    {
        "plateReactionSelection", "normalReactionSelection", "normalReactionSelectionVariation", "physicalReactionSelection",
        "superReactionSelection", "IdleBreakSelection",
    };

    /// <summary>Every parameter CharacterAnimator writes; it writes them to the guest's and the chair's animator alike.</summary>
    static void CharacterParameters(RuntimeAnimatorController c)
    {
        foreach (string name in CharacterTriggers)
        {
            c.parameters.Add(new AnimatorControllerParameter { name = name, type = AnimatorControllerParameterType.Trigger });
        }
        foreach (string name in CharacterBools)
        {
            c.parameters.Add(new AnimatorControllerParameter { name = name, type = AnimatorControllerParameterType.Bool });
        }
        foreach (string name in CharacterInts)
        {
            c.parameters.Add(new AnimatorControllerParameter { name = name, type = AnimatorControllerParameterType.Int, defaultInt = -1 });
        }
        c.parameters.Add(new AnimatorControllerParameter { name = "plateHeightBlend", type = AnimatorControllerParameterType.Float });
        c.parameters.Add(new AnimatorControllerParameter { name = "chewingSpeedMultiplier", type = AnimatorControllerParameterType.Float, defaultFloat = 1f });
    }

    static RuntimeAnimatorController ChairController()
    {
        RuntimeAnimatorController c = new RuntimeAnimatorController { name = "ServingChair" };
        CharacterParameters(c);
        RuntimeAnimatorController.Layer layer = new RuntimeAnimatorController.Layer { defaultState = "chair_idle" };
        layer.states.Add(new RuntimeAnimatorController.State { name = "chair_idle", length = 1f, loop = true });
        c.layers.Add(layer);
        return c;
    }

    /// <summary>
    /// The guest's controller: the states CharacterAnimator queries by name plus stand_up, greet_stop_to_idle, the plate and
    /// food reactions and swallow, which carry the remaining events. Walk: Idle -> walk_loop (isWalking) or idle_to_walk;
    /// walk_loop -> enter_greet_stop_to_idle / walk_sit_down / exit_restaurant_a by trigger. Eating: plate reaction ->
    /// pick_up_food -> chewing_loop -> food reaction -> back to chewing_loop (waits for a poke) while food is left, else
    /// put_plate_pile (its behaviour grabs and drops the plate), as is chewing_loop when the guest is sent away.
    /// </summary>
    static RuntimeAnimatorController CharacterController(string characterName, bool hasPhone)
    {
        RuntimeAnimatorController c = new RuntimeAnimatorController { name = characterName };
        CharacterParameters(c);
        RuntimeAnimatorController.Layer l = new RuntimeAnimatorController.Layer { defaultState = "Idle_default_loop" };
        c.layers.Add(l);

        l.states.Add(new RuntimeAnimatorController.State { name = "Idle_default_loop", length = 2f, loop = true });
        l.states.Add(Looping(State("walk_loop", 1f, "WalkStart", 0f)));
        l.states.Add(State("enter_greet_stop_to_idle", 2f, "WalkStop", 0f, "CharacterEnter", 0.3f, "EnterGreetingStopDone", 2f));
        l.states.Add(State("greet_stop_to_idle", 1.5f, "WalkStop", 0f, "GreetingStopDone", 1.5f));
        l.states.Add(State("idle_to_walk", 0.5f, "WalkStart", 0.4f, "IdleToWalkDone", 0.5f));
        l.states.Add(State("walk_sit_down", 1.5f, "WalkStop", 0f, "CharacterSitDown", 0.2f, "CharacterSitDownFX", 1f, "SitDownDone", 1.5f));
        RuntimeAnimatorController.State idleBreak = State("idle_break", 3f, "IdleBreaker", 0.5f, "HandOnTable", 1f, "IdleBreakerSecondary", 1.5f, "FingerOnTable", 2f);
        if (hasPhone)
        {
            // Only the guest with a phone flash pivot gets a flash particle system (CharacterAnimator.LateSetup).
            idleBreak.events.Add(new AnimationEvent { time = 2.2f, functionName = "CameraFlash", intParameter = (int)CharacterCFlashDirection.forward });
            idleBreak.events.Add(new AnimationEvent { time = 2.2f, functionName = "CameraSound" });
        }
        l.states.Add(idleBreak);
        l.states.Add(State("Idle_poke_a", 1f, "HandClapSmall", 0.3f));
        l.states.Add(State("react_plate_enter", 1f, "PlateEnter", 0.1f));
        l.states.Add(State("react_plate_empty", 1.5f, "PlateEmpty", 0.2f, "MuffledHandClap", 1f));
        l.states.Add(State("react_plate_unsure", 1.5f, "PlateUnsure", 0.2f));
        l.states.Add(State("react_plate_indifferent", 1.5f, "PlateIndiffrent", 0.2f));
        l.states.Add(State("react_plate_happy", 1.5f, "PlateHappy", 0.2f));
        RuntimeAnimatorController.State pickUp = State("pick_up_food", 1.5f, "PickingUpChopsticksFromPocket", 0.1f, "PickUpFoodStarted", 0.3f, "RattleChopstickHolder", 0.4f, "PickUpFoodFromPlate", 0.8f);
        // The bite goes into the mouth: the food pivot (the picked-up food's scale) shrinks to nothing, which is when
        // CharacterAnimator.LateTick counts the bite eaten; the next state brings the pivot back to its default scale.
        foreach (string axis in new[] { "x", "y", "z" })
        {
            pickUp.curves.Add(new RuntimeAnimatorController.CurveBinding { path = "Hand/FoodPivot", propertyName = "m_LocalScale." + axis,
                curve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1.2f, 1f), new Keyframe(1.4f, 0f)) });
        }
        l.states.Add(pickUp);
        RuntimeAnimatorController.State chewing = Looping(State("chewing_loop", 1f, "Chewing", 0.5f));
        chewing.speedParameter = "chewingSpeedMultiplier";
        l.states.Add(chewing);
        l.states.Add(State("react_food_hate", 2f, "Swollow", 0.1f, "FoodHate", 0.3f));
        l.states.Add(State("react_food_dislike", 2f, "Swollow", 0.1f, "FoodDislike", 0.3f, "FoodDislikeSecondary", 1f));
        l.states.Add(State("react_food_like", 2f, "Swollow", 0.1f, "FoodLike", 0.3f, "FoodLikeSecondary", 1f));
        l.states.Add(State("react_food_love", 2f, "Swollow", 0.1f, "FoodLove", 0.3f));
        l.states.Add(State("react_food_spicy", 2f, "Swollow", 0.1f, "FoodSpicy", 0.3f, "PhysicalReactionSmokeStart", 0.5f, "PhysicalReactionSweatStart", 0.6f));
        l.states.Add(State("react_food_sunset", 2f, "Swollow", 0.1f, "FoodLove", 0.3f));
        l.states.Add(State("swallow", 0.5f, "Swollow", 0.2f));
        RuntimeAnimatorController.State putPlate = State("put_plate_pile", 1.5f, "PutChopsticksDown", 0.6f, "PutingDownChopstickInPocket", 0.8f, "PutChopstickDownDone", 1f);
        putPlate.behaviours.Add(ScriptableObject.CreateInstance<CharacterPutPlateOnPile>());
        l.states.Add(putPlate);
        l.states.Add(State("stand_up", 1f, "CharacterLeaving", 0.1f, "StandUpDone", 1f));
        l.states.Add(State("exit_restaurant_a", 2.5f, "WalkStop", 0f, "OpenDoor", 0.3f, "CharacterExit", 0.5f, "ExitDone", 1.2f, "CloseDoor", 2.3f));

        Go(l, "Any", "Idle_default_loop", If("resetToIdleTrigger"));
        Go(l, "Any", "walk_loop", If("forceWalkTrigger"));
        Go(l, "Any", "stand_up", If("standUpTrigger"));

        // Idle: the idle-to-walk trigger comes with isWalking, so it is tested first.
        Go(l, "Idle_default_loop", "idle_to_walk", If("idleToWalkTrigger"));
        Go(l, "Idle_default_loop", "walk_loop", If("isWalking"));
        Go(l, "Idle_default_loop", "idle_break", If("idleBreakTrigger"));
        Go(l, "Idle_default_loop", "Idle_poke_a", If("idlePokeTrigger"));
        Go(l, "Idle_default_loop", "react_plate_enter", If("plateEnterTrigger"));
        PlateArrived(l, "Idle_default_loop");
        Go(l, "react_plate_enter", "react_plate_empty", If("reactToEmptyPlate"));
        Go(l, "react_plate_enter", "Idle_default_loop", If("plateEnterCancelTrigger"));
        PlateArrived(l, "react_plate_enter");
        foreach (string s in new[] { "idle_to_walk", "greet_stop_to_idle", "enter_greet_stop_to_idle", "walk_sit_down", "idle_break", "Idle_poke_a",
            "react_plate_empty", "put_plate_pile", "stand_up", "exit_restaurant_a" })
        {
            Go(l, s, s == "idle_to_walk" || s == "stand_up" || s == "exit_restaurant_a" ? "walk_loop" : "Idle_default_loop", Exit());
        }
        foreach (string s in new[] { "react_plate_unsure", "react_plate_indifferent", "react_plate_happy" })
        {
            Go(l, s, "pick_up_food", Exit());
        }

        Go(l, "walk_loop", "enter_greet_stop_to_idle", If("enterGreetStopTrigger"));
        Go(l, "walk_loop", "greet_stop_to_idle", If("greetStopTrigger"));
        Go(l, "walk_loop", "walk_sit_down", If("sitDownTrigger"));
        Go(l, "walk_loop", "exit_restaurant_a", If("exitTrigger"));
        Go(l, "walk_loop", "Idle_default_loop", IfNot("isWalking"));

        Go(l, "pick_up_food", "chewing_loop", Exit());
        // Sent away while eating (isLeaving), the guest puts its plate, with the food left on it, on the stack (PlatePickUpDrop),
        // which starts the leave.
        Go(l, "chewing_loop", "put_plate_pile", If("isLeaving"));
        Go(l, "chewing_loop", "Idle_default_loop", If("chewingFinnishedTrigger"), If("isSkippingReaction"));
        Go(l, "chewing_loop", "react_food_spicy", If("chewingFinnishedTrigger"), IsEqual("physicalReactionSelection", (int)CharacterFoodPhysicallReaction.Spicy));
        Go(l, "chewing_loop", "react_food_sunset", If("chewingFinnishedTrigger"), IsEqual("superReactionSelection", (int)CharacterFoodSuperReaction.Sunset));
        Go(l, "chewing_loop", "react_food_hate", If("chewingFinnishedTrigger"), IsEqual("normalReactionSelection", (int)CharacterFoodNormalReaction.Hate));
        Go(l, "chewing_loop", "react_food_dislike", If("chewingFinnishedTrigger"), IsEqual("normalReactionSelection", (int)CharacterFoodNormalReaction.Dislike));
        Go(l, "chewing_loop", "react_food_like", If("chewingFinnishedTrigger"), IsEqual("normalReactionSelection", (int)CharacterFoodNormalReaction.Like));
        Go(l, "chewing_loop", "react_food_love", If("chewingFinnishedTrigger"), IsEqual("normalReactionSelection", (int)CharacterFoodNormalReaction.Love));
        Go(l, "chewing_loop", "swallow", If("chewingFinnishedTrigger"));
        Go(l, "chewing_loop", "pick_up_food", If("pokeWhileChewingTrigger"), If("isFoodOnPlate"));
        Go(l, "chewing_loop", "pick_up_food", If("pickUpFoodPieceSkippTrigger"), If("isFoodOnPlate"));
        Go(l, "chewing_loop", "Idle_default_loop", If("pokeWhileChewingTrigger"), If("isSkippingPuttingAwayPlate"));
        Go(l, "chewing_loop", "put_plate_pile", If("pokeWhileChewingTrigger"));
        foreach (string s in new[] { "react_food_hate", "react_food_dislike", "react_food_like", "react_food_love", "react_food_spicy", "react_food_sunset", "swallow" })
        {
            Go(l, s, "chewing_loop", Exit(), If("isFoodOnPlate"));
            Go(l, s, "Idle_default_loop", Exit(), If("isSkippingPuttingAwayPlate"));
            Go(l, s, "put_plate_pile", Exit());
        }
        return c;
    }

    /// <summary>The served plate: a reaction by plateReactionSelection, or straight to picking up food when there is none.</summary>
    static void PlateArrived(RuntimeAnimatorController.Layer l, string from)
    {
        var atStation = If("isPlateAtStation");
        var withFood = If("isFoodOnPlate");
        Go(l, from, "react_plate_unsure", atStation, withFood, IsEqual("plateReactionSelection", (int)CharacterPlateReaction.Unsure));
        Go(l, from, "react_plate_indifferent", atStation, withFood, IsEqual("plateReactionSelection", (int)CharacterPlateReaction.Indiffrent));
        Go(l, from, "react_plate_happy", atStation, withFood, IsEqual("plateReactionSelection", (int)CharacterPlateReaction.Happy));
        Go(l, from, "pick_up_food", atStation, withFood);
    }

    // ---------------------------------------------------------------- small helpers

    static RuntimeAnimatorController.State State(string name, float length, params object[] events)
    {
        RuntimeAnimatorController.State state = new RuntimeAnimatorController.State { name = name, length = length };
        for (int i = 0; i < events.Length; i += 2)
        {
            state.events.Add(new AnimationEvent { functionName = (string)events[i], time = (float)events[i + 1] });
        }
        return state;
    }

    static RuntimeAnimatorController.State Looping(RuntimeAnimatorController.State state)
    {
        state.loop = true;
        return state;
    }

    // A pseudo-condition marking a transition taken at the end of the source state.
    static readonly RuntimeAnimatorController.Condition ExitMark = new RuntimeAnimatorController.Condition();

    static RuntimeAnimatorController.Condition Exit()
    {
        return ExitMark;
    }

    static RuntimeAnimatorController.Condition If(string parameter)
    {
        return new RuntimeAnimatorController.Condition { parameter = parameter };
    }

    static RuntimeAnimatorController.Condition IfNot(string parameter)
    {
        return new RuntimeAnimatorController.Condition { parameter = parameter, mode = RuntimeAnimatorController.ConditionMode.IfNot };
    }

    static RuntimeAnimatorController.Condition IsEqual(string parameter, int value)
    {
        return new RuntimeAnimatorController.Condition { parameter = parameter, mode = RuntimeAnimatorController.ConditionMode.Equals, threshold = value };
    }

    static void Go(RuntimeAnimatorController.Layer layer, string from, string to, params RuntimeAnimatorController.Condition[] conditions)
    {
        RuntimeAnimatorController.Transition t = new RuntimeAnimatorController.Transition { from = from, to = to };
        foreach (RuntimeAnimatorController.Condition condition in conditions)
        {
            if (condition == ExitMark)
            {
                t.hasExitTime = true;
            }
            else
            {
                t.conditions.Add(condition);
            }
        }
        layer.transitions.Add(t);
    }

    /// <summary>A spline through new child node transforms at the given world points.</summary>
    static PlaygroundSpline Spline(Transform parent, string name, params Vector3[] points)
    {
        PlaygroundSpline spline = Placeholder.Child<PlaygroundSpline>(parent, name);
        for (int i = 0; i < points.Length; i++)
        {
            GameObject node = Placeholder.Child(spline.transform, "Node" + i);
            node.transform.position = points[i];
            spline.nodes.Add(node.transform);
        }
        return spline;
    }

    /// <summary>Plates travel flat: one direction key, world up.</summary>
    static SplineExtensionDirectionVector UpDirection(PlaygroundSpline spline)
    {
        SplineExtensionDirectionVector dir = spline.gameObject.AddComponent<SplineExtensionDirectionVector>();
        dir.directionVectors.Add(new DirectionVector(0f, Vector3.up));
        return dir;
    }

    static AnimationClip Clip(string name, float length)
    {
        return new AnimationClip { name = name, length = length };
    }

    static Animation ClipAnimation(GameObject go, params AnimationClip[] clips)
    {
        Animation animation = go.AddComponent<Animation>();
        animation.playAutomatically = false;
        foreach (AnimationClip clip in clips)
        {
            animation.AddClip(clip, clip.name);
        }
        return animation;
    }

    static Texture2D Texture(string name, int width, int height)
    {
        return new Texture2D(width, height) { name = name };
    }

    /// <summary>Sets a private or protected [SerializeField] field, as the scene file would.</summary>
    static void SetSerialized(object target, string field, object value)
    {
        for (System.Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo info = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (info != null)
            {
                info.SetValue(target, value);
                return;
            }
        }
        throw new System.MissingFieldException(target.GetType().Name, field);
    }

}

public partial class RestaurantBuild
{
    public PlatingStation platingStation;
    public ServingStation servingStation;
    public PlatingTool platingTool;
    public ServingTool servingTool;
    public CharacterPokeTool pokeTool;
    public Transform turntable;
    public AnimationClip turntableTiltClip;
    public PhotoButton photoButton;
    public PhotoCaptureController photoCaptureController;
    public PathManager pathManager;
    public BackgroundDoor backgroundDoor;
    public CharacterManager characterManager;
}
