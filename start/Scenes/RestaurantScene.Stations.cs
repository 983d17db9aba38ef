// The restaurant builder's stations part: the Door and FoodPreparation main stations, and the Cutting, RollMat,
// FoodShaping and HotPlate sub-stations with their tools.
// Layout: main station i sits at x = -2i (Door 0, FoodPreparation 2); sub-stations sit in a row at y = -10.
// Everything of a station is built under its StationView (RestaurantScene.cs) and placed in the view's space: the
// camera pose (cameraSetup) is 1.5 in front of the view plane on local -z, looking along local +z (world -z), local +x
// is screen right (world -x); the physics plane is the view plane (forward local +z, up +y). "Up" from a table towards
// the camera is local -z. The open tray covers the lowest quarter of the screen, so controls sit above it.
// Reads from the core part: root, mainCamera, toolManager, curves, Blueprint(), Effect(), Loop().
using PlaygroundSplines;
using Collider2DOptimization;
using UnityEngine;

public static partial class RestaurantScene
{
    const float CameraDistance = 1.5f;

    static void BuildStations(RestaurantBuild b)
    {
        b.doorStation = BuildDoorStation(b);
        b.mainStations.Add(b.doorStation);
        b.foodPreparationStation = BuildFoodPreparationStation(b);
        b.mainStations.Add(b.foodPreparationStation);

        b.cuttingStation = BuildCuttingStation(b);
        b.subStations.Add(b.cuttingStation);
        b.rollMatStation = BuildRollMatStation(b);
        b.subStations.Add(b.rollMatStation);
        b.foodShapingStation = BuildFoodShapingStation(b);
        b.subStations.Add(b.foodShapingStation);
        b.hotPlateStation = BuildHotPlateStation(b);
        b.subStations.Add(b.hotPlateStation);
    }

    // ---- shared pieces ----

    /// <summary>A station object at a world position with its view (StationView), camera pose and physics plane.</summary>
    static T NewStation<T>(RestaurantBuild b, string name, StationType type, StationSetupType setup, Vector3 position, float cameraDistance = CameraDistance) where T : Station
    {
        T station = Placeholder.Child<T>(b.root.transform, name, position);
        station.type = type;
        station.setupType = setup;
        Transform t = StationView(station);
        station.cameraSetup = Placeholder.Child(t, "CameraSetup", new Vector3(0f, 0f, -cameraDistance)).transform;
        // The physics plane faces the camera: food is lifted and layers rise along its forward.
        station.physicsPlaneTransform = Placeholder.Child(t, "PhysicsPlane").transform;
        station.physicsPlaneTransform.localRotation = Quaternion.Euler(0f, 180f, 0f);
        station.foodSpawnTransform = Placeholder.Child(t, "FoodSpawn", new Vector3(0f, 0.3f, 0f)).transform;
        station.foodSpawnTransform.localRotation = station.physicsPlaneTransform.localRotation;
        station.touchCollider = Box(t, "StationTouch", Vector3.zero, new Vector3(2f, 1.6f, 0.01f));
        station.stationIntroSound = b.Effect(name + "Intro");
        return station;
    }

    static Transform Node(Transform parent, string name, Vector3 localPosition = default(Vector3))
    {
        return Placeholder.Child(parent, name, localPosition).transform;
    }

    static BoxCollider Box(Transform parent, string name, Vector3 localPosition, Vector3 size)
    {
        BoxCollider box = Placeholder.Child<BoxCollider>(parent, name, localPosition);
        box.size = size;
        return box;
    }

    /// <summary>A visible placeholder cube scaled to size.</summary>
    static MeshRenderer Visual(Transform parent, string name, Vector3 localPosition, Vector3 scale)
    {
        GameObject go = Placeholder.Child(parent, name, localPosition);
        go.transform.localScale = scale;
        return Placeholder.Renderer(go);
    }

    static ParticleSystem ParticlesPrefab(string name)
    {
        GameObject go = new GameObject(name);
        ParticleSystem ps = go.AddComponent<ParticleSystem>();
        go.AddComponent<ParticleSystemRenderer>().sharedMaterial = Placeholder.Material(name);
        Host.MakePrefab(go);
        return ps;
    }

    static ParticleSystem Particles(Transform parent, string name)
    {
        ParticleSystem ps = Placeholder.Child<ParticleSystem>(parent, name);
        ps.gameObject.AddComponent<ParticleSystemRenderer>().sharedMaterial = Placeholder.Material(name);
        return ps;
    }

    static TrailRenderer TrailPrefab(string name)
    {
        GameObject go = new GameObject(name);
        TrailRenderer trail = go.AddComponent<TrailRenderer>();
        trail.sharedMaterial = Placeholder.Material(name);
        Host.MakePrefab(go);
        return trail;
    }

    static Animation AnimationWith(GameObject go, params string[] clipNames)
    {
        Animation animation = go.AddComponent<Animation>();
        foreach (string clipName in clipNames)
        {
            AnimationClip clip = new AnimationClip { name = clipName, length = 0.3f };
            animation.AddClip(clip, clipName);
        }
        return animation;
    }

    /// <summary>A spline whose nodes are new child transforms at the given local points.</summary>
    static PlaygroundSpline NodeSpline(Transform parent, string name, Vector3 localPosition, params Vector3[] points)
    {
        PlaygroundSpline spline = Placeholder.Child<PlaygroundSpline>(parent, name, localPosition);
        for (int i = 0; i < points.Length; i++)
        {
            spline.nodes.Add(Node(spline.transform, "Node" + i, points[i]));
        }
        return spline;
    }

    static SkinnedMeshRenderer Skinned(Transform parent, string name, Vector3 localPosition = default(Vector3))
    {
        SkinnedMeshRenderer renderer = Placeholder.Child<SkinnedMeshRenderer>(parent, name, localPosition);
        renderer.sharedMaterial = Placeholder.Material(name);
        return renderer;
    }

    /// <summary>A flat grid in the XZ plane facing +Y, centred on the origin: the sheet layers the roll tool bends.</summary>
    static Mesh SheetMesh(string name, float width, float depth, int columns, int rows)
    {
        var vertices = new Vector3[(columns + 1) * (rows + 1)];
        var normals = new Vector3[vertices.Length];
        var uvs = new Vector2[vertices.Length];
        var triangles = new int[columns * rows * 6];
        for (int z = 0, v = 0; z <= rows; z++)
        {
            for (int x = 0; x <= columns; x++, v++)
            {
                float u = (float)x / columns, w = (float)z / rows;
                vertices[v] = new Vector3((u - 0.5f) * width, 0f, (w - 0.5f) * depth);
                normals[v] = Vector3.up;
                uvs[v] = new Vector2(u, w);
            }
        }
        for (int z = 0, t = 0; z < rows; z++)
        {
            for (int x = 0; x < columns; x++, t += 6)
            {
                int i = z * (columns + 1) + x;
                triangles[t] = i; triangles[t + 1] = i + columns + 1; triangles[t + 2] = i + 1;
                triangles[t + 3] = i + 1; triangles[t + 4] = i + columns + 1; triangles[t + 5] = i + columns + 2;
            }
        }
        return Placeholder.BuildMesh(name, vertices, normals, uvs, triangles);
    }

    /// <summary>A flat polygon in the XY plane facing -Z (a fan around its centre), uvs spanning its bounds.</summary>
    static Mesh PolygonMesh(string name, Vector2[] outline)
    {
        var vertices = new Vector3[outline.Length + 1];
        var normals = new Vector3[vertices.Length];
        var uvs = new Vector2[vertices.Length];
        var triangles = new int[outline.Length * 3];
        for (int i = 0; i < outline.Length; i++)
        {
            vertices[i + 1] = outline[i];
            uvs[i + 1] = outline[i] + new Vector2(0.5f, 0.5f);
            triangles[i * 3] = 0;
            triangles[i * 3 + 1] = i + 1;
            triangles[i * 3 + 2] = (i + 1) % outline.Length + 1;
        }
        uvs[0] = new Vector2(0.5f, 0.5f);
        for (int i = 0; i < normals.Length; i++)
        {
            normals[i] = Vector3.back;
        }
        return Placeholder.BuildMesh(name, vertices, normals, uvs, triangles);
    }

    /// <summary>A regular polygon outline of the given radius, counter-clockwise.</summary>
    static Vector2[] RegularOutline(int sides, float radius, float startAngle = 0f)
    {
        var points = new Vector2[sides];
        for (int i = 0; i < sides; i++)
        {
            float a = startAngle + i * Mathf.PI * 2f / sides;
            points[i] = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * radius;
        }
        return points;
    }

    static ShapePropertyInfo Property(ShapeProperty property, AnimationCurve mapping)
    {
        return new ShapePropertyInfo { shapeProperty = property, valueMappingCurve = mapping };
    }

    // ---- Door ----

    static DoorStation BuildDoorStation(RestaurantBuild b)
    {
        DoorStation door = NewStation<DoorStation>(b, "DoorStation", StationType.Door, StationSetupType.MainStation, new Vector3(0f, 0f, 0f));
        door.gravity = new Vector3(0f, -9.81f, 0f);
        door.rightNavigationButton = StationNavigationButtonType.Arrow;
        door.moveFoodBetweenStations = true;
        Visual(StationView(door), "Door", new Vector3(0f, 0.2f, 0.3f), new Vector3(0.8f, 1.4f, 0.05f));
        return door;
    }

    // ---- Food preparation (the tool counter) ----

    static FoodPreparationStation BuildFoodPreparationStation(RestaurantBuild b)
    {
        FoodPreparationStation prep = NewStation<FoodPreparationStation>(b, "FoodPreparationStation", StationType.FoodPreparation, StationSetupType.MainStation, new Vector3(-4f, 0f, 0f));
        Transform t = StationView(prep);
        prep.toolMaterial = Placeholder.Material("ToolMaterial");
        prep.fridgeWheelMaterial = Placeholder.Material("FridgeWheelMaterial");
        prep.gravity = new Vector3(0f, -9.81f, 0f);
        prep.leftNavigationButton = StationNavigationButtonType.Arrow;
        prep.rightNavigationButton = StationNavigationButtonType.Arrow;
        prep.moveFoodBetweenStations = true;

        // The tool manager's fallback tool (ToolType.None): selected when no tool applies, e.g. by the select-station buttons.
        ToolEmpty none = Placeholder.Child<ToolEmpty>(t, "ToolNone");
        none.type = ToolType.None;

        StationType[] targets = { StationType.Cutting, StationType.RollMat, StationType.FoodShaping, StationType.HotPlate };
        for (int i = 0; i < targets.Length; i++)
        {
            Vector3 position = new Vector3(-0.66f + i * 0.44f, -0.1f, -0.1f);
            ToolGUISelectStation select = Placeholder.Child<ToolGUISelectStation>(t, "Select" + targets[i], position);
            Transform s = select.transform;
            select.tool = ToolType.None;
            select.stationType = targets[i];
            select.touchCollider = Box(s, "TouchCollider", Vector3.zero, new Vector3(0.36f, 0.4f, 0.1f));
            select.zoomTargetPivot = Node(s, "ZoomTarget", new Vector3(0f, 0f, -0.3f));
            select.foodSpawnTransform = Node(s, "FoodSpawn", new Vector3(0f, 0.3f, 0f));
            Visual(s, "Graphics", Vector3.zero, new Vector3(0.3f, 0.3f, 0.1f));
            select.localMeshAnimation = AnimationWith(Placeholder.Child(s, "LocalMeshAnimation"), "activate", "close");
            select.selectionEffect = b.Effect("SelectStation" + targets[i]);
            select.closingEffect = b.Effect("CloseStation" + targets[i]);
            select.timedEffectLoop = b.Loop("SelectStationLoop");
        }

        // The fridge wheel at the back of the counter: a tap or a vertical swipe on it goes to the fridge.
        SelectStationToolGUI wheel = Placeholder.Child<SelectStationToolGUI>(t, "FridgeWheel", new Vector3(0f, 0.45f, -0.1f));
        wheel.tool = ToolType.None;
        wheel.selectedStation = StationType.Fridge;
        wheel.activationMotions = (1 << (int)Motion.Tap) | (1 << (int)Motion.SwipeUp) | (1 << (int)Motion.SwipeDown);
        wheel.touchCollider = Box(wheel.transform, "TouchCollider", Vector3.zero, new Vector3(0.6f, 0.25f, 0.1f));
        MeshRenderer wheelRenderer = Visual(wheel.transform, "Graphics", Vector3.zero, new Vector3(0.6f, 0.2f, 0.1f));
        wheelRenderer.sharedMaterial = prep.fridgeWheelMaterial;
        BuildRadio(b, t);                     // RestaurantScene.Misc.cs
        return prep;
    }

    // ---- Cutting ----

    static Station BuildCuttingStation(RestaurantBuild b)
    {
        Station cutting = NewStation<Station>(b, "CuttingStation", StationType.Cutting, StationSetupType.SubStation, new Vector3(0f, -10f, 0f));
        Transform t = StationView(cutting);
        cutting.gravity = new Vector3(0f, -9.81f, 0f);
        cutting.createPhysicalFoodLimit = true;
        Visual(t, "Board", new Vector3(0f, -0.55f, 0.05f), new Vector3(1.8f, 0.1f, 0.3f));

        ToolGUI board = Placeholder.Child<ToolGUI>(t, "BoardToolGUI");
        board.tool = ToolType.Slicer;
        board.touchCollider = Box(board.transform, "TouchCollider", new Vector3(0f, -0.1f, 0f), new Vector3(1.9f, 1.2f, 0.05f));

        SlicingTool knife = Placeholder.Child<SlicingTool>(t, "SlicingTool");
        knife.type = ToolType.Slicer;
        knife.interactionPlane = cutting.physicsPlaneTransform;
        knife.toolTrailPrefab = TrailPrefab("KnifeTrail");
        knife.sliceActionParticlesPrefab = ParticlesPrefab("SliceActionParticles");
        SlicingToolAudioController audio = knife.gameObject.AddComponent<SlicingToolAudioController>();
        audio.knifeSwooshEffect = b.Effect("KnifeSwoosh");
        audio.cuttingBoardHitEffect = b.Effect("CuttingBoardHit");
        knife.audioController = audio;
        b.slicingTool = knife;
        // A faster cut pushes the two pieces apart harder; empty, every cut would have strength 0.
        b.curves.tools.cuttingSpeedToStrengthCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        return cutting;
    }

    // ---- Roll mat ----

    static RollLayerBlueprint LayerBlueprint(RestaurantBuild b, FoodType type, Mesh mesh, float height)
    {
        RollLayerBlueprint layer = ScriptableObject.CreateInstance<RollLayerBlueprint>();
        layer.name = type.ToString().ToLowerInvariant() + "_layer";
        layer.foodBlueprint = b.Blueprint(type);
        layer.mesh = mesh;
        layer.material = Placeholder.Material(layer.name);
        layer.layerHeight = height;
        return layer;
    }

    /// <summary>The sheet's animator: pull out (blend), add to the work area, switch the stack, corner prompt.</summary>
    static RuntimeAnimatorController SheetController()
    {
        var c = new RuntimeAnimatorController { name = "DispenserSheet" };
        c.parameters.Add(new AnimatorControllerParameter { name = "isPullingOut", type = AnimatorControllerParameterType.Bool });
        c.parameters.Add(new AnimatorControllerParameter { name = "addToWorkAreaTrigger", type = AnimatorControllerParameterType.Trigger });
        c.parameters.Add(new AnimatorControllerParameter { name = "switchSheetTrigger", type = AnimatorControllerParameterType.Trigger });
        c.parameters.Add(new AnimatorControllerParameter { name = "cornerPromtTrigger", type = AnimatorControllerParameterType.Trigger });
        c.parameters.Add(new AnimatorControllerParameter { name = "pullOutBlend", type = AnimatorControllerParameterType.Float });
        c.parameters.Add(new AnimatorControllerParameter { name = "pullOutSpeed", type = AnimatorControllerParameterType.Float });
        var layer = new RuntimeAnimatorController.Layer { name = "Base Layer", defaultState = "idle" };
        layer.states.Add(new RuntimeAnimatorController.State { name = "idle", length = 1f, loop = true });
        layer.states.Add(new RuntimeAnimatorController.State { name = "pull_out", length = 1f, loop = true });
        layer.states.Add(new RuntimeAnimatorController.State { name = "pull_out_to_work_area_blend", length = 0.6f,
            events = { new AnimationEvent { time = 0.3f, functionName = "StartWave" },
                       new AnimationEvent { time = 0.55f, functionName = "AddToWorkSpaceComplete" } } });
        layer.states.Add(new RuntimeAnimatorController.State { name = "switch_sheet", length = 0.5f,
            events = { new AnimationEvent { time = 0.45f, functionName = "SwitchStackComplete" } } });
        layer.states.Add(new RuntimeAnimatorController.State { name = "corner_promt", length = 0.5f });
        layer.transitions.Add(new RuntimeAnimatorController.Transition { from = "Any", to = "pull_out_to_work_area_blend", canTransitionToSelf = false,
            conditions = { new RuntimeAnimatorController.Condition { parameter = "addToWorkAreaTrigger" } } });
        layer.transitions.Add(new RuntimeAnimatorController.Transition { from = "idle", to = "switch_sheet",
            conditions = { new RuntimeAnimatorController.Condition { parameter = "switchSheetTrigger" } } });
        layer.transitions.Add(new RuntimeAnimatorController.Transition { from = "idle", to = "corner_promt",
            conditions = { new RuntimeAnimatorController.Condition { parameter = "cornerPromtTrigger" } } });
        layer.transitions.Add(new RuntimeAnimatorController.Transition { from = "idle", to = "pull_out",
            conditions = { new RuntimeAnimatorController.Condition { parameter = "isPullingOut" } } });
        layer.transitions.Add(new RuntimeAnimatorController.Transition { from = "pull_out", to = "idle",
            conditions = { new RuntimeAnimatorController.Condition { parameter = "isPullingOut", mode = RuntimeAnimatorController.ConditionMode.IfNot } } });
        layer.transitions.Add(new RuntimeAnimatorController.Transition { from = "pull_out_to_work_area_blend", to = "idle", hasExitTime = true, exitTime = 1f });
        layer.transitions.Add(new RuntimeAnimatorController.Transition { from = "switch_sheet", to = "idle", hasExitTime = true, exitTime = 1f });
        layer.transitions.Add(new RuntimeAnimatorController.Transition { from = "corner_promt", to = "idle", hasExitTime = true, exitTime = 1f });
        c.layers.Add(layer);
        return c;
    }

    static RollingToolSheetDispenserTopSheet DispenserSheet(Transform parent, string name, Vector3 localPosition, RuntimeAnimatorController controller, bool sendEvents)
    {
        RollingToolSheetDispenserTopSheet sheet = Placeholder.Child<RollingToolSheetDispenserTopSheet>(parent, name, localPosition);
        Transform s = sheet.transform;
        sheet.sendEvents = sendEvents;
        sheet.animator = sheet.gameObject.AddComponent<Animator>();
        sheet.animator.runtimeAnimatorController = controller;
        sheet.sheetTransform = Node(s, "Sheet");
        sheet.noriSheet = Visual(sheet.sheetTransform, "Nori", Vector3.zero, new Vector3(0.3f, 0.005f, 0.3f)).gameObject;
        sheet.leafSheet = Visual(sheet.sheetTransform, "Leaf", Vector3.zero, new Vector3(0.3f, 0.005f, 0.3f)).gameObject;
        sheet.breadSheet = Visual(sheet.sheetTransform, "Bread", Vector3.zero, new Vector3(0.3f, 0.005f, 0.3f)).gameObject;
        sheet.tofuSheet = Visual(sheet.sheetTransform, "Tofu", Vector3.zero, new Vector3(0.3f, 0.005f, 0.3f)).gameObject;
        return sheet;
    }

    static RollingToolRattleObject Rattle(Transform pivot, Transform shadow)
    {
        return new RollingToolRattleObject { rattlePivot = pivot, rattleShadowPivot = shadow };
    }

    static Station BuildRollMatStation(RestaurantBuild b)
    {
        RollingStation station = NewStation<RollingStation>(b, "RollMatStation", StationType.RollMat, StationSetupType.SubStation, new Vector3(-3f, -10f, 0f), 2.2f);
        Transform t = StationView(station);
        station.gravity = Vector3.zero;
        station.linearDrag = 5f;
        station.angularDrag = 5f;
        station.tableRenderers = new Renderer[] { Visual(t, "Table", new Vector3(0f, 0f, 0.05f), new Vector3(3f, 2.2f, 0.05f)) };
        // Layers raise the physics plane along its forward (RollingStation.UpdatePhysicsPlaneHeight): towards the camera.
        // The spawn pivot turns with it, as FoodManager.GetSpawnPosition maps x from the plane's space into the pivot's.
        station.physicsPlaneTransform.localRotation = Quaternion.Euler(0f, 180f, 0f);
        station.foodSpawnTransform.localRotation = station.physicsPlaneTransform.localRotation;

        // Roll tool curves the jobs can't run without (empty ones have length 0 and value 0): a sheet commits after a
        // pull of half a unit; the rice hose's down, loop and up phases need lengths to drop rice (flat: it does not
        // move); the rice splash needs a length to end; the roll follows the finger one to one at any completion.
        AnimationCurveHub.RollTool rollCurves = b.curves.rollTool;
        rollCurves.distanceToPullCurve = AnimationCurve.Linear(0f, 0f, 0.5f, 1f);
        rollCurves.ricePooperGoDownCurve = AnimationCurve.Linear(0f, 0f, 0.25f, 0f);
        rollCurves.ricePooperDownLoopCurve = AnimationCurve.Linear(0f, 0f, 0.5f, 0f);
        rollCurves.ricePooperGoUpCurve = AnimationCurve.Linear(0f, 0f, 0.25f, 0f);
        rollCurves.riceSplashAnimationCurve = AnimationCurve.Linear(0f, 0f, 0.5f, 1f);
        rollCurves.rollingProgressCurve = AnimationCurve.Linear(0f, 0f, 3f, 3f);
        rollCurves.rollingProgressionCompletionCurve = AnimationCurve.Constant(0f, 1f, 1f);
        // The finished roll hops to the mat's end pose in 0.4 s with a small jump off the mat (the rotation offset curve
        // is left empty: no extra turn); a cone roll turns about the cone as it completes.
        rollCurves.rollFinniehedMovePositionCurve = AnimationCurve.EaseInOut(0f, 0f, 0.4f, 1f);
        rollCurves.rollFinniehedMoveRotationCurve = AnimationCurve.EaseInOut(0f, 0f, 0.4f, 1f);
        rollCurves.rollFinniehedMoveJumpCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.2f, 0.1f), new Keyframe(0.4f, 0f));
        rollCurves.rollingMovementConeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        // A roll completes after travelling 1 unit (CylinderRollShape), so the sheet is a little deeper than that.
        Mesh sheetMesh = SheetMesh("RollSheet", 1.3f, 1.2f, 13, 12);
        RollLayerBlueprint nori = LayerBlueprint(b, FoodType.NORI_SHEET, sheetMesh, 0.005f);
        RollLayerBlueprint leaf = LayerBlueprint(b, FoodType.LEAF_SHEET, sheetMesh, 0.005f);
        RollLayerBlueprint bread = LayerBlueprint(b, FoodType.BREAD_SHEET, sheetMesh, 0.005f);
        RollLayerBlueprint tofu = LayerBlueprint(b, FoodType.TOFU_SHEETS, sheetMesh, 0.005f);
        RollLayerBlueprint rice = LayerBlueprint(b, FoodType.RICE, sheetMesh, 0.01f);
        b.rollLayerBlueprints = new RollLayerBlueprint[] { nori, leaf, bread, tofu, rice };

        // The mat: its surface up (rollRoot.up) points at the camera, local -z; layers stack along it.
        // The open tray covers the lowest quarter of the screen, so the mat sits above it.
        RollingArea area = Placeholder.Child<RollingArea>(t, "RollingArea", new Vector3(0.1f, 0.15f, 0f));
        Transform a = area.transform;
        area.tool = ToolType.RollTool;
        area.ingredientsAreaLimit = 0.15f;   // scaled to the placeholder food's area, see StationLimitsHub in BuildHubs
        area.touchCollider = Box(a, "TouchCollider", Vector3.zero, new Vector3(1.4f, 1.3f, 0.05f));
        area.rollBounds = Box(a, "RollBounds", Vector3.zero, new Vector3(1.3f, 1.2f, 0.02f));
        area.rollAreaPivot = Node(a, "RollAreaPivot");
        area.rollRoot = Node(area.rollAreaPivot, "RollRoot");
        area.rollRoot.localRotation = Quaternion.Euler(-90f, 0f, 0f);
        // The finished roll hops here, on the mat's far side: inside the roll bounds, or the mat sends it to the tray.
        area.rollEndRotation = Node(a, "RollEndRotation", new Vector3(0f, 0.45f, -0.05f));
        area.rollEndRotation.localRotation = Quaternion.Euler(-90f, 0f, 0f);
        area.rollHidingFoodQuad = Visual(a, "RollHidingFoodQuad", Vector3.zero, Vector3.one).transform;
        area.rollHidingFoodQuad.GetComponent<MeshFilter>().sharedMesh = Placeholder.QuadMesh("RollHidingFoodQuad");
        area.rollHidingFoodQuad.gameObject.SetActive(false);
        Transform hidingRollPivot = Node(a, "RollHidingFoodRollPivot");
        MeshRenderer hidingRoll = Visual(hidingRollPivot, "RollHidingFoodRoll", Vector3.zero, Vector3.one);
        area.rollHidingFoodRoll = hidingRoll.GetComponent<MeshFilter>();
        area.rollHidingFoodRollRenderer = hidingRoll;
        area.rollRenderer = Visual(a, "Mat", new Vector3(0f, 0f, 0.01f), new Vector3(1.3f, 1.2f, 0.01f));
        area.waveStartPos = Node(a, "WaveStart", new Vector3(-0.65f, 0f, 0f));
        area.waveEndPos = Node(a, "WaveEnd", new Vector3(0.65f, 0f, 0f));

        GameObject layerPrefab = new GameObject("RollLayer");
        RollLayerObject layerObject = layerPrefab.AddComponent<RollLayerObject>();
        GameObject layerMesh = Placeholder.Child(layerPrefab.transform, "LayerMesh");
        layerObject.layerFilter = layerMesh.AddComponent<MeshFilter>();
        layerObject.layerRenderer = layerMesh.AddComponent<MeshRenderer>();
        layerObject.layerRenderer.sharedMaterial = Placeholder.Material("RollLayer");
        Host.MakePrefab(layerPrefab);
        area.rollLayerPrefab = layerObject;

        // The sheet dispenser, on the left of the mat (local -x): pulling a sheet goes along world -x (screen right) onto the mat.
        RollingToolSheetDispenser dispenser = Placeholder.Child<RollingToolSheetDispenser>(t, "SheetDispenser", new Vector3(-1.05f, -0.1f, 0f));
        Transform d = dispenser.transform;
        dispenser.tool = ToolType.RollTool;
        dispenser.rollLayerBlueprints = new RollLayerBlueprint[] { nori, leaf, bread, tofu };
        dispenser.touchCollider = Box(d, "TouchCollider", Vector3.zero, new Vector3(0.35f, 0.05f, 0.35f));
        dispenser.touchCollider.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
        RuntimeAnimatorController sheetController = SheetController();
        dispenser.topSheet = DispenserSheet(d, "TopSheet", new Vector3(0f, 0f, -0.02f), sheetController, true);
        dispenser.bottomSheets = new RollingToolSheetDispenserTopSheet[]
        {
            DispenserSheet(d, "BottomSheet0", new Vector3(0f, 0f, -0.01f), sheetController, false),
            DispenserSheet(d, "BottomSheet1", new Vector3(0f, 0f, 0f), sheetController, false)
        };
        dispenser.bottomSheetExtra = DispenserSheet(d, "BottomSheetExtra", new Vector3(0f, 0f, 0.01f), sheetController, false);
        dispenser.stacks = new RollingToolSheetDispenserStack[3];
        for (int i = 0; i < dispenser.stacks.Length; i++)
        {
            RollingToolSheetDispenserStack stack = Placeholder.Child<RollingToolSheetDispenserStack>(d, "Stack" + i, new Vector3(0f, 0.3f + i * 0.12f, 0f));
            MeshRenderer stackRenderer = Visual(stack.transform, "StackSheet", Vector3.zero, new Vector3(0.3f, 0.3f, 0.3f));
            stack.filters = new MeshFilter[] { stackRenderer.GetComponent<MeshFilter>() };
            stack.renders = new MeshRenderer[] { stackRenderer };
            dispenser.stacks[i] = stack;
        }
        dispenser.shadowPivot = Node(d, "Shadow", new Vector3(0f, 0f, 0.03f));

        // The rice hose above the rice button, driven by the button rather than the shaping machine.
        ShapeMachineHose riceHose = BuildHose(t, "RiceHose", new Vector3(1.05f, 0.55f, -0.05f), false);
        riceHose.foodToSpawnBlueprint = rice;

        RollingToolRiceSplash splash = Placeholder.Child<RollingToolRiceSplash>(a, "RiceSplash");
        splash.topPivot = Node(splash.transform, "TopPivot");
        splash.blender = Skinned(splash.topPivot, "RiceBlend");

        RollingToolRiceButton riceButton = Placeholder.Child<RollingToolRiceButton>(t, "RiceButton", new Vector3(1.05f, 0.15f, -0.05f));
        Transform r = riceButton.transform;
        riceButton.isRollToolRiceButton = true;
        riceButton.touchCollider = Box(r, "TouchCollider", Vector3.zero, new Vector3(0.25f, 0.25f, 0.1f));
        riceButton.hose = riceHose;
        riceButton.riceSplash = splash;
        riceButton.riceBlueprint = rice;
        riceButton.animationPivot = Node(r, "AnimationPivot");
        riceButton.buttonBoxRotationPivot = Node(r, "BoxRotationPivot");
        Visual(riceButton.buttonBoxRotationPivot, "Box", Vector3.zero, new Vector3(0.2f, 0.2f, 0.1f));
        riceButton.buttonBoxShadowRotationPivot = Node(r, "BoxShadowPivot", new Vector3(0f, 0f, 0.05f));
        riceButton.buttonTiltRattle = Rattle(riceButton.buttonBoxRotationPivot, riceButton.buttonBoxShadowRotationPivot);
        riceButton.buttonFallRattle = Rattle(riceButton.buttonBoxRotationPivot, riceButton.buttonBoxShadowRotationPivot);
        riceButton.buttonHintRattle = Rattle(riceButton.animationPivot, null);

        area.riceButton = riceButton;
        area.sheetDispenser = dispenser;

        RollingTool tool = Placeholder.Child<RollingTool>(t, "RollingTool");
        tool.type = ToolType.RollTool;
        tool.interactionPlane = station.physicsPlaneTransform;
        tool.rollingArea = area;
        tool.doIdleHints = true;
        tool.doStartHint = true;
        tool.audioController = tool.gameObject.AddComponent<RollingAudioController>();
        b.rollingTool = tool;
        return station;
    }

    /// <summary>
    /// The rice hose: a hose end on a spring chain (when it interacts with the shaping machine), a fixed part
    /// along a spline, legs, arms and a body. Each chain element and copy has a middle (child 0) and an end (child 1).
    /// </summary>
    static ShapeMachineHose BuildHose(Transform parent, string name, Vector3 localPosition, bool interactWithShapeMachine)
    {
        ShapeMachineHose hose = Placeholder.Child<ShapeMachineHose>(parent, name, localPosition);
        Transform h = hose.transform;
        hose.interactWithShapeMachine = interactWithShapeMachine;
        hose.bodyPivot = Node(h, "BodyPivot");
        Visual(hose.bodyPivot, "Body", Vector3.zero, new Vector3(0.15f, 0.15f, 0.15f));
        hose.legs = new ShapeMachineHose.Leg[]
        {
            new ShapeMachineHose.Leg { transform = Node(hose.bodyPivot, "LegL", new Vector3(0.05f, -0.08f, 0f)), sign = 1f },
            new ShapeMachineHose.Leg { transform = Node(hose.bodyPivot, "LegR", new Vector3(-0.05f, -0.08f, 0f)), sign = -1f }
        };
        hose.arms = new ShapeMachineHose.Leg[]
        {
            new ShapeMachineHose.Leg { transform = Node(hose.bodyPivot, "ArmL", new Vector3(0.08f, 0f, 0f)), sign = 1f },
            new ShapeMachineHose.Leg { transform = Node(hose.bodyPivot, "ArmR", new Vector3(-0.08f, 0f, 0f)), sign = -1f }
        };

        // The hose end: a 2D body that a target joint drags with the touch.
        GameObject endObject = Placeholder.Child(h, "HoseEnd", new Vector3(0f, -0.1f, 0f));
        ShapeMachineHose.HoseEnd end = hose.hoseEnd;
        end.rigidbody = endObject.AddComponent<Rigidbody2D>();
        endObject.AddComponent<CircleCollider2D>().radius = 0.05f;
        end.targetJoint = endObject.AddComponent<TargetJoint2D>();
        end.targetJoint.enabled = false;
        end.chainPivot = Node(endObject.transform, "ChainPivot");
        end.holePivot = Node(endObject.transform, "HolePivot", new Vector3(0f, -0.05f, 0f));
        end.foodPivot = Node(end.holePivot, "FoodPivot");
        Visual(endObject.transform, "Graphics", Vector3.zero, new Vector3(0.1f, 0.1f, 0.1f));

        ShapeMachineHose.Hose body = hose.hose;
        body.chainPhysicsPivot = Node(h, "ChainPhysics");
        Rigidbody2D previous = null;
        for (int i = 0; i < 3; i++)
        {
            GameObject element = Placeholder.Child(body.chainPhysicsPivot, "Chain" + i, new Vector3(0f, 0.3f - i * 0.1f, 0f));
            Rigidbody2D rb = element.AddComponent<Rigidbody2D>();
            SpringJoint2D spring = element.AddComponent<SpringJoint2D>();
            spring.connectedBody = previous;
            spring.distance = 0.1f;
            spring.frequency = 5f;
            spring.dampingRatio = 0.7f;
            if (previous == null)
            {
                spring.autoConfigureConnectedAnchor = false;
                spring.connectedAnchor = (Vector2)h.TransformPoint(new Vector3(0f, 0.4f, 0f));
            }
            Visual(element.transform, "Middle", Vector3.zero, new Vector3(0.04f, 0.1f, 0.04f));
            Node(element.transform, "End");
            previous = rb;
        }
        if (interactWithShapeMachine)
        {
            SpringJoint2D endSpring = endObject.AddComponent<SpringJoint2D>();
            endSpring.connectedBody = previous;
            endSpring.autoConfigureDistance = false;
            endSpring.distance = 0.1f;
            endSpring.frequency = 5f;
            endSpring.dampingRatio = 0.7f;
        }
        else
        {
            end.rigidbody.bodyType = RigidbodyType2D.Kinematic;
        }

        Transform fixedPart = Node(h, "FixedHose");
        body.fakePhysicsPath = NodeSpline(fixedPart, "Path", Vector3.zero, new Vector3(0f, 0.8f, 0.1f), new Vector3(0f, 0.6f, 0.05f), new Vector3(0f, 0.4f, 0f));
        body.fakePhysicsPivot = HoseSegments(fixedPart, 0.07f);
        return hose;
    }

    /// <summary>The pivot of a hose's segments, holding the one segment the hose copies along its path: a middle
    /// (child 0, length along y) and an end (child 1).</summary>
    static Transform HoseSegments(Transform parent, float segmentLength)
    {
        Transform pivot = Node(parent, "Segments");
        Transform segment = Node(pivot, "Segment");
        Visual(segment, "Middle", Vector3.zero, new Vector3(0.04f, segmentLength, 0.04f));
        Node(segment, "End");
        return pivot;
    }

    // ---- Food shaping ----

    static FoodExtrusionShapeInfo ShapeInfo(FoodExtrusionFoodShapeType type, Vector2[] outline)
    {
        FoodExtrusionShapeInfo info = ScriptableObject.CreateInstance<FoodExtrusionShapeInfo>();
        info.name = type + "_shape";
        info.shapeType = type;
        info.extusionShapeVerts = outline;
        info.extrusionMesh = PolygonMesh(type + "_extrusion", outline);
        info.fullMesh = Placeholder.CubeMesh(type + "_full");
        var inside = new FoodExtrusionShapeInfo.MeshArray
        {
            meshes = new Mesh[] { info.extrusionMesh },
            convertedVerts = new FoodExtrusionShapeInfo.VertsArray[] { new FoodExtrusionShapeInfo.VertsArray { vertices = outline } }
        };
        info.insideMakiMeshes = new FoodExtrusionShapeInfo.MeshArray[] { inside };
        return info;
    }

    static ShapePanelControlLever Lever<T>(Transform parent, string name, Vector3 localPosition, ShapeProperty property) where T : ShapePanelControlLever
    {
        T lever = Placeholder.Child<T>(parent, name, localPosition);
        Transform l = lever.transform;
        lever.shapeProperty = property;
        // The touch plane's normal is the collider's up: facing the camera.
        lever.touchCollider = Box(l, "TouchCollider", Vector3.zero, new Vector3(0.15f, 0.05f, 0.5f));
        lever.touchCollider.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
        lever.leverPivot = Node(l, "LeverPivot");
        Visual(lever.leverPivot, "Handle", Vector3.zero, new Vector3(0.08f, 0.08f, 0.08f));
        return lever;
    }

    static ShapePanelControlButton PanelButton(Transform parent, string name, Vector3 localPosition, ShapeProperty property)
    {
        ShapePanelControlButton button = Placeholder.Child<ShapePanelControlButton>(parent, name, localPosition);
        button.shapeProperty = property;
        button.touchCollider = Box(button.transform, "TouchCollider", Vector3.zero, new Vector3(0.15f, 0.15f, 0.1f));
        button.animationPivot = Node(button.transform, "AnimationPivot");
        Visual(button.animationPivot, "Button", Vector3.zero, new Vector3(0.12f, 0.12f, 0.05f));
        return button;
    }

    static ShapeMesh BuildShapeMesh(Transform parent, string name, Vector3 localPosition)
    {
        ShapeMesh shapeMesh = Placeholder.Child<ShapeMesh>(parent, name, localPosition);
        Transform m = shapeMesh.transform;
        shapeMesh.meshRenderer = Skinned(m, "Renderer");
        // The girth factor along the extruded length: an empty curve (0) would collapse every face to a point.
        shapeMesh.girthCurve = AnimationCurve.Constant(0f, 1f, 1f);
        Transform bones = Node(m, "Faces");
        shapeMesh.faces = new Transform[20];
        for (int i = 0; i < shapeMesh.faces.Length; i++)
        {
            shapeMesh.faces[i] = Node(bones, "Face" + i);
        }
        shapeMesh.spline = NodeSpline(m, "Spline", Vector3.zero, new Vector3(0f, 0f, 0f), new Vector3(0f, -0.25f, 0f), new Vector3(0f, -0.5f, 0f), new Vector3(0f, -0.75f, 0f));
        shapeMesh.bakedMeshSpline = NodeSpline(m, "BakedSpline", Vector3.zero, new Vector3(0f, 0f, 0f), new Vector3(0f, -0.25f, 0f), new Vector3(0f, -0.5f, 0f), new Vector3(0f, -0.75f, 0f));
        return shapeMesh;
    }

    /// <summary>An eye of the extruder: one child per eye state from Idle on, shown one at a time.</summary>
    static Transform Pupil(Transform parent, string name, Vector3 localPosition)
    {
        Transform pupil = Node(parent, name, localPosition);
        for (var state = ShapeMachineExtruder.ShapeMachineState.Idle; state <= ShapeMachineExtruder.ShapeMachineState.Wink; state++)
        {
            GameObject look = Visual(pupil, state.ToString(), Vector3.zero, new Vector3(0.05f, 0.05f, 0.01f)).gameObject;
            look.SetActive(false);
        }
        return pupil;
    }

    static Station BuildFoodShapingStation(RestaurantBuild b)
    {
        ShapingStation station = NewStation<ShapingStation>(b, "FoodShapingStation", StationType.FoodShaping, StationSetupType.SubStation, new Vector3(-6f, -10f, 0f));
        Transform t = StationView(station);
        // The game's distances here are units (a dragged food rides 2 above the finger, FoodManager.grabbingVerticalOffset;
        // the suction draws a food 1 unit through the hole), so this view is built 4 times larger, camera pose included:
        // the screen layout stays the same.
        t.localScale = Vector3.one * 4f;
        station.gravity = new Vector3(0f, -9.81f, 0f);

        ToolGUI gui = Placeholder.Child<ToolGUI>(t, "ShaperToolGUI");
        gui.tool = ToolType.ShaperTool;

        ShaperTool tool = Placeholder.Child<ShaperTool>(t, "ShaperTool");
        tool.type = ToolType.ShaperTool;
        tool.interactionPlane = station.physicsPlaneTransform;
        tool.shapeTransform = Node(tool.transform, "ShapeTransform");
        b.shaperTool = tool;

        // Shapes: plain polygons for the shape types the selector cycles through.
        FoodExtrusionShapeInfoHub shapes = ScriptableObject.CreateInstance<FoodExtrusionShapeInfoHub>();
        shapes.name = "ShapeInfoHub";
        shapes.blueprints = new FoodExtrusionShapeInfo[]
        {
            ShapeInfo(FoodExtrusionFoodShapeType.Round, RegularOutline(12, 0.5f)),
            ShapeInfo(FoodExtrusionFoodShapeType.Square, RegularOutline(4, 0.5f, Mathf.PI * 0.25f)),
            ShapeInfo(FoodExtrusionFoodShapeType.Triangle, RegularOutline(3, 0.5f, Mathf.PI * 0.5f))
        };
        FoodExtrusionShapeInfoHub insideShapes = ScriptableObject.CreateInstance<FoodExtrusionShapeInfoHub>();
        insideShapes.name = "InsideShapesInfoHub";
        insideShapes.blueprints = new FoodExtrusionShapeInfo[] { ShapeInfo(FoodExtrusionFoodShapeType.Round, RegularOutline(12, 0.5f)) };
        tool.shapeInfoHub = shapes;
        tool.insideShapesInfoHub = insideShapes;

        // Plainest mappings: the default value 0.5 gives ShapeMesh's defaults (girth 1, twist 0).
        tool.shapeProperties = new ShapePropertyInfo[]
        {
            Property(ShapeProperty.Girth, AnimationCurve.Linear(0f, 0.5f, 1f, 1.5f)),
            Property(ShapeProperty.Twist, AnimationCurve.Linear(0f, -1f, 1f, 1f)),
            Property(ShapeProperty.ExtrusionSpeed, AnimationCurve.Linear(0f, 0f, 1f, 1f)),
            Property(ShapeProperty.ShapingMode, AnimationCurve.Linear(0f, 0f, 1f, 1f))
        };

        ShapeCreator creator = Placeholder.Child<ShapeCreator>(t, "ShapeCreator");
        creator.shapeCreator = creator.gameObject.AddComponent<PolygonCollider2D>();
        creator.shapeCreator.points = RegularOutline(12, 0.5f);
        creator.shapeCreator.enabled = false;
        creator.optimization = creator.gameObject.AddComponent<PolygonColliderOptimizer>();
        tool.shapeCreator = creator;

        // The machine: a suction box on the left (local -x) takes food; the extruder's mouth is above the middle of the table.
        ShapeMachine machine = Placeholder.Child<ShapeMachine>(t, "ShapeMachine", new Vector3(-0.6f, 0.1f, 0f));
        Transform mt = machine.transform;
        machine.bodyPivot = Node(mt, "BodyPivot");
        Visual(machine.bodyPivot, "Body", Vector3.zero, new Vector3(0.4f, 0.5f, 0.2f));
        machine.collider = machine.bodyPivot.gameObject.AddComponent<BoxCollider2D>();
        ((BoxCollider2D)machine.collider).size = new Vector2(0.4f, 0.5f);
        machine.touchCollider = Box(mt, "TouchCollider", Vector3.zero, new Vector3(0.4f, 0.5f, 0.2f));
        machine.suctionCollider = Box(mt, "Suction", new Vector3(0f, 0.35f, 0f), new Vector3(0.4f, 0.3f, 0.2f));
        machine.suctionHole = Node(machine.bodyPivot, "SuctionHole", new Vector3(0f, 0.25f, 0f));
        machine.suctionPivot = Node(machine.suctionHole, "SuctionPivot");
        machine.particlesPivot = Node(mt, "ParticlesPivot", new Vector3(0f, 0.3f, 0f));
        machine.spawnFoodPivot = Node(mt, "SpawnFood", new Vector3(0.3f, -0.2f, 0f));
        machine.spawnFullFoodPivot = Node(mt, "SpawnFullFood", new Vector3(0.3f, -0.1f, 0f));
        machine.vibrationPivot = machine.bodyPivot;
        tool.shapeMachine = machine;
        // The suction pulls a taken food from where it was onto its path through the hole over the 0.1 intro; an empty
        // curve would leave it above the hole, where the cut that shortens it on release misses it.
        b.curves.shapeMachine.suctionFoodVerticalDisplacementCurve = AnimationCurve.Linear(0f, 0f, 0.1f, 1f);

        ShapeMachineExtruder extruder = Placeholder.Child<ShapeMachineExtruder>(t, "ShapeMachineExtruder", new Vector3(0f, 0.35f, 0f));
        Transform et = extruder.transform;
        extruder.touchCollider = Box(et, "TouchCollider", Vector3.zero, new Vector3(0.4f, 0.3f, 0.1f));
        Transform bodyGroup = Node(et, "BodyGroup");
        // Body is not [Serializable], so the serializer never creates it; it is made here with its references.
        extruder.body = new ShapeMachineExtruder.Body { vibrationPivot = Node(bodyGroup, "Vibration"), bodyGroup = bodyGroup };
        Transform translation = Node(extruder.body.vibrationPivot, "Translation");
        Transform rotation = Node(translation, "Rotation");
        Transform scale = Node(rotation, "Scale");
        ShapeMachineExtruder.Mouth mouth = extruder.mouth;
        mouth.translationGroup = translation;
        mouth.rotationGroup = rotation;
        mouth.scaleGroup = scale;
        mouth.shapeGroup = Node(scale, "ShapeGroup");
        // One nozzle shape per FoodExtrusionFoodShapeType, in enum order: the mouth picks its child by the shape type.
        foreach (FoodExtrusionFoodShapeType shapeType in System.Enum.GetValues(typeof(FoodExtrusionFoodShapeType)))
        {
            FoodExtrusionShapeInfo info = System.Array.Find(shapes.blueprints, x => x.shapeType == shapeType) ?? shapes.blueprints[0];
            MeshFilter nozzleShape = Placeholder.Child<MeshFilter>(mouth.shapeGroup, shapeType.ToString());
            nozzleShape.sharedMesh = info.extrusionMesh;
        }
        mouth.nozzleTransform = Node(scale, "Nozzle");
        mouth.screwTransform = Node(scale, "Screw");
        mouth.shapeNozzleTransform = Node(scale, "ShapeNozzle");
        mouth.extrusionPivot = Node(scale, "ExtrusionPivot", new Vector3(0f, -0.15f, 0f));
        mouth.extrusionPivot.localRotation = Quaternion.Euler(-90f, 0f, 0f);
        Placeholder.Child<MeshFilter>(mouth.shapeNozzleTransform, "NozzleShape").sharedMesh = shapes.blueprints[0].extrusionMesh;
        ShapeMachineExtruder.Lights lights = extruder.lights;
        lights.lightsGroup = Node(et, "Lights");
        Visual(lights.lightsGroup, "Light", new Vector3(0f, 0.1f, -0.05f), new Vector3(0.3f, 0.03f, 0.01f));
        lights.sleepingTexture = new Texture2D(2, 2);
        lights.sleepingUVRemapTexture = new Texture2D(2, 2);
        lights.wakeUpTexture = new Texture2D(2, 2);
        lights.wakeUpUVRemapTexture = new Texture2D(2, 2);
        extruder.eyes.eyes = new ShapeMachineExtruder.Eyes.Eye[]
        {
            new ShapeMachineExtruder.Eyes.Eye { eyePupil = Pupil(et, "PupilL", new Vector3(-0.08f, 0.05f, -0.05f)), sign = 1f },
            new ShapeMachineExtruder.Eyes.Eye { eyePupil = Pupil(et, "PupilR", new Vector3(0.08f, 0.05f, -0.05f)), sign = -1f }
        };
        extruder.eyes.pointsOfInterest = new ShapeMachineExtruder.PointOfInterest[]
        {
            new ShapeMachineExtruder.PointOfInterest { pointOfInterestType = ShapeMachineExtruder.PointOfInterestType.PressButton,
                promptIntervals = new float[] { 5f, 10f }, promptDurations = new float[] { 1f, 1f } },
            new ShapeMachineExtruder.PointOfInterest { pointOfInterestType = ShapeMachineExtruder.PointOfInterestType.InteractSettings,
                promptIntervals = new float[] { 8f }, promptDurations = new float[] { 1f } }
        };
        extruder.buttons.buttons = new ShapeMachineExtruder.Button[2];
        for (int i = 0; i < 2; i++)
        {
            Vector3 p = new Vector3(-0.12f + i * 0.24f, -0.1f, -0.06f);
            extruder.buttons.buttons[i] = new ShapeMachineExtruder.Button
            {
                onRenderer = Visual(et, "ButtonOn" + i, p, new Vector3(0.08f, 0.08f, 0.02f)),
                offRenderer = Visual(et, "ButtonOff" + i, p, new Vector3(0.08f, 0.08f, 0.02f)),
                touchCollider = Box(et, "ButtonTouch" + i, p, new Vector3(0.1f, 0.1f, 0.05f))
            };
        }
        extruder.sounds.playSounds = true;
        tool.shapeMachineExtruder = extruder;
        machine.gameObject.AddComponent<ShapeMachineCollisionDetector>().shapeMachine = extruder;

        tool.shapeMesh = BuildShapeMesh(t, "ShapeMesh", new Vector3(0f, 0.2f, 0f));
        tool.rollingShapeMesh = BuildShapeMesh(t, "RollingShapeMesh", new Vector3(0f, 0f, 0.5f));

        // The control panel on the right (local +x): levers, buttons, the shape selector and the flag; the canvas below the mouth.
        ShapeMachineControlPanel panel = Placeholder.Child<ShapeMachineControlPanel>(t, "ControlPanel", new Vector3(0.6f, 0f, -0.05f));
        Transform p0 = panel.transform;
        panel.vibrationGroup = Node(p0, "VibrationGroup");
        Transform pg = panel.vibrationGroup;
        panel.riceButton.turnOnGameObject = Visual(pg, "RiceLightOn", new Vector3(0f, 0.45f, 0f), new Vector3(0.05f, 0.05f, 0.01f)).gameObject;
        panel.riceButton.turnOffGameObject = Visual(pg, "RiceLightOff", new Vector3(0f, 0.45f, 0f), new Vector3(0.05f, 0.05f, 0.01f)).gameObject;
        panel.riceButton.promptingInterval = new float[] { 1f, 0.5f };
        ShapePanelControlLever extrudeLever = Lever<ShapePanelControlLever>(pg, "ExtrudeLever", new Vector3(0.25f, 0.1f, 0f), ShapeProperty.ExtrudeShape);
        ShapePanelControlLever girthLever = Lever<ShapePanelControlLever>(pg, "GirthLever", new Vector3(0.1f, 0.1f, 0f), ShapeProperty.Girth);
        ShapePanelControlLever twistLever = Lever<ShapePanelControlLever>(pg, "TwistLever", new Vector3(-0.05f, 0.1f, 0f), ShapeProperty.Twist);
        ShapePanelControlButton fullShapeButton = PanelButton(pg, "FullShapeButton", new Vector3(0.25f, -0.3f, 0f), ShapeProperty.SpawnFullShape);
        ShapePanelControlButton riceButton = PanelButton(pg, "RiceButton", new Vector3(0.05f, -0.3f, 0f), ShapeProperty.SpawnRice);

        ShapePanelFlagButton flag = Placeholder.Child<ShapePanelFlagButton>(pg, "Flag", new Vector3(-0.2f, 0.35f, 0f));
        flag.touchCollider = Box(flag.transform, "TouchCollider", Vector3.zero, new Vector3(0.15f, 0.15f, 0.1f));
        flag.rotationPivot = Node(flag.transform, "RotationPivot");
        Visual(flag.rotationPivot, "Flag", new Vector3(0f, 0.05f, 0f), new Vector3(0.02f, 0.1f, 0.02f));
        extruder.noFoodIndication = flag;

        ShapePanelShapeSelector selector = Placeholder.Child<ShapePanelShapeSelector>(pg, "ShapeSelector", new Vector3(-0.2f, 0f, 0f));
        Transform st = selector.transform;
        selector.touchCollider = Box(st, "TouchCollider", Vector3.zero, new Vector3(0.2f, 0.3f, 0.1f));
        selector.rotationPivot = Node(st, "RotationPivot");
        selector.sidesPivot = Node(selector.rotationPivot, "Sides");
        for (int i = 0; i < 4; i++)
        {
            Transform side = Node(selector.sidesPivot, "Side" + i);
            side.localRotation = Quaternion.Euler(i * 90f, 0f, 0f);
        }
        selector.shapeButtonTransform = Node(selector.sidesPivot.GetChild(0), "ShapeButton", new Vector3(0f, 0f, 0.05f));
        Placeholder.Renderer(Placeholder.Child(selector.shapeButtonTransform, "Shape"), shapes.blueprints[0].extrusionMesh);
        selector.disappearShapeRenderer = Placeholder.Child<MeshFilter>(st, "DisappearShape");
        selector.appearShapeRenderer = Placeholder.Child<MeshFilter>(st, "AppearShape");
        selector.topButton.button = Node(st, "TopButton", new Vector3(0f, 0.15f, 0f));
        selector.bottomButton.button = Node(st, "BottomButton", new Vector3(0f, -0.15f, 0f));
        selector.startingShape = FoodExtrusionFoodShapeType.Round;
        selector.shapes = shapes;

        ShapeCanvas canvas = Placeholder.Child<ShapeCanvas>(t, "ShapeCanvas", new Vector3(0.2f, -0.3f, -0.05f));
        canvas.touchCollider = Box(canvas.transform, "TouchCollider", Vector3.zero, new Vector3(0.3f, 0.25f, 0.05f));
        canvas.lineRenderer = canvas.gameObject.AddComponent<LineRenderer>();
        canvas.lineRenderer.sharedMaterial = Placeholder.Material("ShapeCanvasLine");

        ShapeMachineHose hose = BuildHose(t, "RiceHose", new Vector3(-0.2f, 0.3f, -0.05f), true);
        hose.foodToSpawnBlueprint = b.rollLayerBlueprints[4];

        // The hose from the suction box over to the extruder: segments laid along its path, stretched between
        // neighbours each tick (its bulge, AnimateBulge, has no caller).
        FoodShaperHose shaperHose = Placeholder.Child<FoodShaperHose>(t, "FoodShaperHose");
        shaperHose.path = NodeSpline(shaperHose.transform, "Path", Vector3.zero, new Vector3(-0.6f, 0.4f, 0.05f), new Vector3(-0.35f, 0.6f, 0.05f), new Vector3(-0.1f, 0.45f, 0.05f));
        shaperHose.hosePivot = HoseSegments(shaperHose.transform, 0.1f);

        panel.panelControls = new ShapeToolGUI[] { extrudeLever, girthLever, twistLever, fullShapeButton, riceButton, flag, selector };
        tool.controlPanel = panel;
        tool.shapeCanvas = canvas;
        tool.shapeMachineHose = hose;
        tool.shapeToolGUIs = new ShapeToolGUI[] { extrudeLever, girthLever, twistLever, fullShapeButton, riceButton, flag, selector, canvas, hose, machine, extruder, panel };

        ShaperToolAudioController audio = tool.gameObject.AddComponent<ShaperToolAudioController>();
        audio.controlLever = extrudeLever;
        audio.girthLever = girthLever;
        tool.audioController = audio;
        return station;
    }

    // ---- Hot plate ----

    static Station BuildHotPlateStation(RestaurantBuild b)
    {
        // A touch grabs any food within 0.5 of it (FoodManager.grabbingRadius), so the knob sits farther than that from
        // food in the pan, and the camera stands back to see both.
        FryingStation station = NewStation<FryingStation>(b, "HotPlateStation", StationType.HotPlate, StationSetupType.SubStation, new Vector3(-9f, -10f, 0f), 3f);
        Transform t = StationView(station);
        station.gravity = Vector3.zero;
        // Food in the pan slides and turns to a stop; at the code's angular drag a roll let go with a turn spins its
        // ends out of the pan.
        station.linearDrag = 2f;
        station.angularDrag = 2f;
        station.tableRenderer = Visual(t, "Table", new Vector3(0f, 0f, 0.1f), new Vector3(2.2f, 1.6f, 0.05f));
        // Drawn before the geometry queue so food renders over it, as RollingStation sets its tables (FryingStation only
        // pushes this table's depth).
        station.tableRenderer.gameObject.AddComponent<SetRenderQueue>().renderQueue = 1997;

        FryingTool tool = Placeholder.Child<FryingTool>(t, "FryingTool");
        tool.type = ToolType.FryingTool;
        tool.interactionPlane = station.physicsPlaneTransform;
        b.fryingTool = tool;

        // The pan is the station's tool GUI: its transform up faces the camera, as the touch plane of the pan.
        FryingPan pan = Placeholder.Child<FryingPan>(t, "FryingPan");
        Transform p = pan.transform;
        pan.tool = ToolType.FryingTool;
        pan.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
        pan.touchCollider = Box(p, "TouchCollider", Vector3.zero, new Vector3(1.8f, 0.05f, 1.8f));
        pan.fryingPanWorldPivot = Node(t, "PanWorldPivot");
        pan.fryingPanGraphics = Node(t, "PanGraphics");
        pan.fryingPanRenderer = Visual(pan.fryingPanGraphics, "Pan", new Vector3(0f, 0f, 0.02f), new Vector3(1.5f, 1.5f, 0.04f));
        pan.flamesRenderer = Visual(pan.fryingPanGraphics, "Flames", new Vector3(0f, 0f, 0.06f), new Vector3(1.2f, 1.2f, 0.01f));
        pan.panHeatRenderer = Visual(pan.fryingPanGraphics, "PanHeat", new Vector3(0f, 0f, 0.01f), new Vector3(1.35f, 1.35f, 0.01f));
        pan.fireRenderers = new Renderer[] { pan.fryingPanRenderer, pan.flamesRenderer, pan.panHeatRenderer };
        CircleCollider2D panCollider = pan.fryingPanGraphics.gameObject.AddComponent<CircleCollider2D>();
        panCollider.radius = 0.75f;
        panCollider.isTrigger = true;
        pan.fryingPanCollider = panCollider;
        pan.fryingPanGraphics.gameObject.AddComponent<FryingPanCollisionInterceptor>().fryingPan = pan;

        pan.oil.fryingPanOilRenderer = Skinned(pan.fryingPanGraphics, "Oil");
        pan.oil.oilStartColor = new Color(1f, 0.9f, 0.4f, 0.5f);
        pan.oil.oilToTarget = 50f;
        pan.oil.oilDamp = 10f;
        pan.particles.fryingPanBubbleParticles = Particles(pan.fryingPanGraphics, "Bubbles");
        pan.particles.fryingPanBoilingParticles = Particles(pan.fryingPanGraphics, "Boiling");
        pan.particles.fryingPanSteamParticles = Particles(pan.fryingPanGraphics, "Steam");
        pan.particles.fryingPanOilBubbleParticles = Particles(pan.fryingPanGraphics, "OilBubbles");
        Transform butterPivot = Node(pan.fryingPanGraphics, "ButterPivot");
        GameObject butterBody = Placeholder.Child(butterPivot, "ButterPhysics");
        Rigidbody2D butterPhysics = butterBody.AddComponent<Rigidbody2D>();
        butterPhysics.bodyType = RigidbodyType2D.Kinematic;
        butterBody.AddComponent<CircleCollider2D>().radius = 0.05f;
        TrailRenderer butterTrail = Placeholder.Child<TrailRenderer>(butterBody.transform, "Trail");
        butterTrail.sharedMaterial = Placeholder.Material("ButterTrail");
        pan.butter.butterPivot = butterPivot;
        pan.butter.graphics = Visual(butterBody.transform, "Butter", Vector3.zero, new Vector3(0.08f, 0.08f, 0.03f)).transform;
        pan.butter.trail = butterTrail;
        pan.butter.butterPhysics = butterPhysics;
        pan.audioController = pan.gameObject.AddComponent<FryingPanAudioController>();
        station.fryingPan = pan;
        // The pan's reach is its own radius (graphics and collider); the serialized default, 3, is wider than the view.
        // It holds a cone roll, the largest food the roll mat makes (1.7 long).
        pan.panRadius = 0.75f;
        // The pan's volume: condiment drops entering it oil the pan (FryingStation.OnCondimentParticleEnter).
        BoxCollider oilTrigger = Box(pan.fryingPanGraphics, "OilTrigger", Vector3.zero, new Vector3(1.5f, 1.5f, 1f));
        oilTrigger.isTrigger = true;
        station.particleColliders = new Collider[] { oilTrigger };
        // The oil's size follows its amount (0..2, FryingPanOil's cap); an empty curve would keep it at size zero.
        b.curves.fryingPan.fryingPanLiquidToOilAmountCurve = AnimationCurve.Linear(0f, 0f, 2f, 1f);
        // Pan steam and food steam follow the fire and the food's warmth; empty curves would keep them at zero.
        b.curves.fryingPan.fryingPanFireToBubblesEmissionCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        b.curves.heat.heatToSteamFrequencyCurve = AnimationCurve.Linear(0f, 0f, 20f, 10f);
        // Away from the pan food loses this much warmth a second, hot food (20) faster; empty, it would never cool.
        b.curves.heat.heatToDissipationSpeedCurve = AnimationCurve.Linear(0f, 1f, 20f, 2f);

        // The fire knob on the left, above the open tray: a lever on its own touch plane.
        FryingPanFireKnob knob = (FryingPanFireKnob)Lever<FryingPanFireKnob>(t, "FireKnob", new Vector3(-1.9f, -0.2f, -0.05f), ShapeProperty.None);
        knob.fryingPan = pan;
        knob.offsetPivot = Node(knob.leverPivot, "OffsetPivot");
        return station;
    }
}

public partial class RestaurantBuild
{
    public DoorStation doorStation;
    public FoodPreparationStation foodPreparationStation;
    public Station cuttingStation, rollMatStation, foodShapingStation, hotPlateStation;
    public SlicingTool slicingTool;
    public RollingTool rollingTool;
    public ShaperTool shaperTool;
    public FryingTool fryingTool;
    /// <summary>Nori, leaf, bread, tofu sheets and the rice layer, in that order.</summary>
    public RollLayerBlueprint[] rollLayerBlueprints;
}
