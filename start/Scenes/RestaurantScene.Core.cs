// The restaurant builder's core part: the Game root, cameras, managers, hubs, GUI, global singletons, and the
// final wiring of the station manager (stations, groups, starting station) and of Game's references to the parts.
// Reads from the other parts (in FinishCore): b.mainStations, b.subStations, b.trayManager, b.fridge,
// b.characterManager, b.pathManager, b.photoCaptureController, and the tools they built.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static partial class RestaurantScene
{
    // The GUI camera looks at its own corner of the world, above the restaurant; its buttons sit on its z = 0 plane.
    static readonly Vector3 GuiCameraPosition = new Vector3(0f, 100f, -10f);

    // Navigation order of the main stations (group 0): SelectStationWithDeltaIndex steps through this order, stepping
    // right from the Door skips the Fridge (reached by the tray or a fridge arrow), and Fridge/Door select each other.
    static readonly StationType[] MainStationOrder =
    {
        StationType.Door, StationType.Fridge, StationType.FoodPreparation, StationType.PlatePresentation, StationType.Serving,
    };

    /// <summary>Runs first: the Game root, its managers, hubs and GUI, the food and dragger prefabs, the singletons.</summary>
    static void BuildCore(RestaurantBuild b)
    {
        b.root = new GameObject("Game");
        b.game = b.root.AddComponent<Game>();
        Transform t = b.root.transform;
        Game g = b.game;

        BuildHubs(b);
        BuildCameras(b);

        g.aspectManager = b.root.AddComponent<AspectManager>();
        b.cameraManager = Placeholder.Child<CameraManager>(t, "CameraManager");
        b.cameraManager.mainCamera = b.mainCamera;
        b.cameraManager.guiCamera = b.guiCamera;

        b.toolManager = Placeholder.Child<ToolManager>(t, "ToolManager");
        BuildFoodManager(b);
        BuildDraggers(b);
        BuildParticles(b);
        BuildGui(b);

        b.heatManager = Placeholder.Child<HeatManager>(t, "HeatManager");
        // The scene's interaction settings (grab radius 0.5, a dragged food's rise), written into FoodManager at Start.
        Placeholder.Child<SceneConfiguration>(t, "SceneConfiguration");
        BuildBackgroundWall(b);
        BuildProps(b);

        b.restaurantAudioController = Placeholder.Child<RestaurantAudioController>(t, "RestaurantAudioController");
        b.restaurantAudioController.audioMixer = new UnityEngine.Audio.AudioMixer();
        b.foodAudioController = Placeholder.Child<FoodAudioController>(t, "FoodAudioController");

        BuildSingletons(b);

        g.cameraManager = b.cameraManager;
        g.toolManager = b.toolManager;
        g.foodManager = b.foodManager;
        g.guiManager = b.guiManager;
        g.particleEffectsManager = b.particles;
        g.foodDraggerController = b.foodDraggerController;
        g.magicBackgroundWall = b.magicBackgroundWall;
        g.restaurantAudioController = b.restaurantAudioController;
        g.foodAudioController = b.foodAudioController;
        g.animationCurveHub = b.curves;
        g.restaurantAudioHub = b.restaurantAudio;
        g.foodAudioHub = b.foodAudio;
        g.limitsHub = b.limits;
        g.transitionsHub = b.transitions;
    }

    /// <summary>Runs last: the station manager's stations and starting station, the camera's first pose, and Game's
    /// references to the objects the other parts built.</summary>
    static void FinishCore(RestaurantBuild b)
    {
        // Made last, so it is set up after every other master: its LateSetup selects the starting station and
        // enters the restaurant, whose listeners (the conveyor belt) need the first guest chosen.
        b.stationManager = Placeholder.Child<StationManager>(b.root.transform, "StationManager");
        // The sliding pivot carries the zoom pivot and the main camera onto each station's camera transform.
        b.stationManager.stationDragging = new StationDragging { slidingPivotTransform = b.cameraSlidingPivot };
        b.stationManager.stationGroups = new[]
        {
            new StationGroup { navigationBarEnabled = true, showBackButton = false, moveFoodToTemporalTrayPlates = true },
            new StationGroup { navigationBarEnabled = false, showBackButton = true, matchStation = true },
        };
        b.game.stationManager = b.stationManager;

        List<Station> main = new List<Station>(b.mainStations);
        main.Sort((x, y) => MainStationRank(x.type).CompareTo(MainStationRank(y.type)));
        List<Station> all = new List<Station>(main);
        all.AddRange(b.subStations);
        // Game.Setup's SetStationSetup splits these by setupType into group 0 (main, in this order) and group 1.
        b.stationManager.stations = all.ToArray();
        b.stationManager.startingStation = StationType.Door;

        // The camera starts on the starting station's view, so StationDragging.Setup measures the screen from there.
        Station start = main.Find(s => s.type == StationType.Door);
        if (start != null)
        {
            Transform view = start.cameraConfiguration.cameraTransform != null ? start.cameraConfiguration.cameraTransform : start.cameraSetup;
            if (view != null)
            {
                b.cameraSlidingPivot.SetPositionAndRotation(view.position, view.rotation);
            }
        }

        // The parts set the Game fields of what they build; these are the same objects.
        Game g = b.game;
        g.trayManager = b.trayManager;
        g.fridge = b.fridge;
        g.characterManager = b.characterManager;
        g.pathManager = b.pathManager;
        g.photoCaptureController = b.photoCaptureController;

        // The tools are serialized, so ToolManager starts on the None tool (its fallback) rather than on the first
        // tool its scene search would find (a sub-station's tool, which would take the Door's swipes).
        b.toolManager.tools = UnityEngine.Object.FindObjectsOfType<Tool>(true);

        List<Material> materials = new List<Material>(b.foodMaterials);
        b.foodManager.normalMaterials = materials.ToArray();
        // Every food texture's proxy, for TextureController.Load (no code calls it: each proxy loads on first use).
        Placeholder.Child<TextureController>(b.root.transform, "TextureController").Textures = b.foodTextures.ToArray();
    }

    static int MainStationRank(StationType type)
    {
        int index = Array.IndexOf(MainStationOrder, type);
        return index < 0 ? MainStationOrder.Length : index;
    }

    // ---- hubs ----

    static void BuildHubs(RestaurantBuild b)
    {
        b.curves = ScriptableObject.CreateInstance<AnimationCurveHub>();
        b.curves.name = "AnimationCurveHub";
        // GetFeelCurves falls back to entry 0 and throws on an empty array: one entry per feel.
        FoodFeel[] feels = (FoodFeel[])Enum.GetValues(typeof(FoodFeel));
        b.curves.food.foodFeelCurves = new AnimationCurveHub.FoodFeelCurves[feels.Length];
        for (int i = 0; i < feels.Length; i++)
        {
            NormalizedVector2AnimationCurve impact = new NormalizedVector2AnimationCurve { timeCurve = new AnimationCurve(), x = new AnimationCurve(), y = new AnimationCurve() };
            b.curves.food.foodFeelCurves[i] = new AnimationCurveHub.FoodFeelCurves { foodFeel = feels[i], impactReactionScaleCurve = impact };
        }
        // RadioGUI cycles through the beat curves modulo their count.
        b.curves.radio.onBeatCurves = new[] { new AnimationCurve() };
        // A zoom ends where its curve ends: with an empty curve the zoom pivot would stay at the transition's offset
        // after every station transition (ZoomFrom starts at the offset), so the zooms get the plainest full shape.
        b.curves.camera.zoomInCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        b.curves.camera.zoomOutCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        b.limits = ScriptableObject.CreateInstance<StationLimitsHub>();
        b.limits.name = "StationLimitsHub";
        // A food's area is its collider's (auto mass). The fridge's foods are 0.3 placeholder squares (0.09), so the
        // limits on pieces are 0.15 of the code's defaults (also RollingArea.ingredientsAreaLimit): a cut in half leaves
        // two pieces that stay, a thin sliver is thrown away.
        b.limits.minFoodArea = 0.015f;
        // The stations where food lies whole or cut send their oldest food to the tray once their food covers more than
        // fullScreenAreaCoverage or passes 20 pieces. That area is not scaled to the pieces: the roll mat's sheet is
        // built at the code's own scale, so a roll alone covers up to ~0.66 (a cone; a cylinder ~0.34). One unit holds
        // a roll alone, or eleven whole pieces. The roll mat and the shaper keep their own limits: what they make (a
        // roll with its fillings, the food in the machine with its extruded part) can cover more than that and would
        // be sent off as it is made.
        b.limits.fullScreenAreaCoverage = 1f;
        b.limits.stationLimits = Array.ConvertAll(new[] { StationType.FoodPreparation, StationType.Cutting, StationType.HotPlate },
            type => new StationLimitsHub.StationLimit { station = type, maxSceneFoodAreaCoverage = 1f, maxSceneFoodCount = 20 });

        b.transitions = StartScene.Transitions();

        Transform t = b.root.transform;
        b.restaurantAudio = Placeholder.Child<AudioHubRestaurant>(t, "RestaurantAudioHub");
        foreach (FieldInfo field in typeof(AudioHubRestaurant).GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
        {
            b.FillSounds(field.GetValue(b.restaurantAudio));
        }
        b.restaurantAudio.musicList.music = new MusicItem[3];
        for (int i = 0; i < 3; i++)
        {
            b.restaurantAudio.musicList.music[i] = new MusicItem { clip = Placeholder.Clip("RadioMusic" + i, 30f) };
        }
        b.foodAudio = Placeholder.Child<AudioHubFood>(t, "FoodAudioHub");
        b.FillSounds(b.foodAudio.foodCollideEffects);
        b.FillSounds(b.foodAudio.foodActionsEffects);
    }

    // ---- cameras ----

    static void BuildCameras(RestaurantBuild b)
    {
        Transform t = b.root.transform;
        b.cameraSlidingPivot = Placeholder.Child(t, "CameraSlidingPivot").transform;
        // CameraManager zooms the main camera's parent.
        b.cameraZoomPivot = Placeholder.Child(b.cameraSlidingPivot, "CameraZoomPivot").transform;
        b.mainCamera = Placeholder.Child<Camera>(b.cameraZoomPivot, "Main Camera");
        b.mainCamera.tag = "MainCamera";
        b.mainCamera.fieldOfView = 60f;
        b.mainCamera.nearClipPlane = 0.1f;
        b.mainCamera.farClipPlane = 100f;
        b.mainCamera.depth = 0f;
        b.mainCamera.cullingMask = ~(LayerMask.GetMask("UI", "Tray", "TrayPlates", "TrayCondiments"));

        b.guiCamera = Placeholder.Child<Camera>(t, "GUI Camera", GuiCameraPosition);
        b.guiCamera.tag = "GUICamera";
        b.guiCamera.orthographic = true;
        b.guiCamera.orthographicSize = 5f;
        b.guiCamera.nearClipPlane = 0.1f;
        b.guiCamera.farClipPlane = 20f;
        b.guiCamera.depth = 10f;
        b.guiCamera.clearFlags = CameraClearFlags.Depth;
        b.guiCamera.cullingMask = LayerMask.GetMask("UI");
    }

    // ---- food ----

    static void BuildFoodManager(RestaurantBuild b)
    {
        FoodManager fm = Placeholder.Child<FoodManager>(b.root.transform, "FoodManager");
        b.foodManager = fm;
        fm.doubleSidedMaterial = Placeholder.Material("FoodDoubleSided");
        fm.defaultFoodBehaviour = ScriptableObject.CreateInstance<FoodBehaviourSettings>();
        fm.defaultFoodBehaviour.name = "DefaultFoodBehaviour";
        fm.defaultFoodBehaviour.collisionEffect = b.Effect("foodCollision");
        fm.defaultFoodBitMesh = new[] { Placeholder.CubeMesh("FoodBit") };
        fm.defaultFoodBitColors = new[] { Color.white };
        // The cone roll's ready-made outline (a cylinder roll's is computed from its mesh): the cone a counter-clockwise roll
        // makes of the roll mat's 1.3 x 1.2 sheet, seen from the camera, lies under its pivot (-y) with its tip 0.9 along +x
        // and its mouth 0.65 wide at the -x end; a clockwise roll gets it mirrored.
        HullData coneHull = ScriptableObject.CreateInstance<HullData>();
        coneHull.name = "ConeRollHull";
        coneHull.paths = new[] { new HullPath(new[] { new Vector2(0.9f, -0.05f), new Vector2(-0.4f, 0f), new Vector2(-0.75f, -0.65f), new Vector2(0f, -0.65f) }) };
        fm.bakedHullDatas = new[] { new FoodManager.BakedHullData { rollShape = RollingTool.RollShape.Cone, hullData = coneHull } };

        // Scene food: a 2D body and collider on the root, the mesh on a graphics child (the pivot SceneFood lerps).
        GameObject food = new GameObject("Food");
        food.layer = LayerMask.NameToLayer("Food");
        GameObject foodGraphics = Placeholder.Child(food.transform, "Graphics");
        foodGraphics.layer = food.layer;
        Food foodScript = food.AddComponent<Food>();
        foodScript.meshFilter = foodGraphics.AddComponent<MeshFilter>();
        foodScript.meshRenderer = foodGraphics.AddComponent<MeshRenderer>();
        foodScript.foodRigidbody = food.AddComponent<Rigidbody2D>();
        // Food.UpdatePhysics takes the food's area from its mass: the body's mass is its collider's area.
        foodScript.foodRigidbody.useAutoMass = true;
        // The low-quality physics filter turns this down to Discrete (Food.SetFoodInstance).
        foodScript.foodRigidbody.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        foodScript.polygonCollider = food.AddComponent<PolygonCollider2D>();
        fm.foodPrefab = Host.MakePrefab(food).GetComponent<Food>();

        GameObject trayFood = new GameObject("TrayFood");
        trayFood.layer = LayerMask.NameToLayer("TrayPlates");
        GameObject trayGraphics = Placeholder.Child(trayFood.transform, "Graphics");
        trayGraphics.layer = trayFood.layer;
        TrayFood trayScript = trayFood.AddComponent<TrayFood>();
        trayScript.meshFilter = trayGraphics.AddComponent<MeshFilter>();
        trayScript.meshRenderer = trayGraphics.AddComponent<MeshRenderer>();
        fm.trayFoodPrefab = Host.MakePrefab(trayFood).GetComponent<TrayFood>();

        // Plating food: a 3D body and mesh collider on the root; jiggle bone -> render transform (mesh); accessories
        // are parented to parentingTransform under the render transform.
        GameObject platingFood = new GameObject("PlatingFood");
        platingFood.layer = LayerMask.NameToLayer("PlatingFood");
        GameObject jiggle = Placeholder.Child(platingFood.transform, "JiggleBone");
        GameObject render = Placeholder.Child(jiggle.transform, "Render");
        GameObject parenting = Placeholder.Child(render.transform, "Parenting");
        PlatingFood platingScript = platingFood.AddComponent<PlatingFood>();
        platingScript.defaultMaterialType = FoodManager.MaterialType.PresentationView;
        platingScript.rigidbodyRef = platingFood.AddComponent<Rigidbody>();
        platingScript.rigidbodyRef.isKinematic = true;
        platingScript.rigidbodyRef.useGravity = false;
        platingScript.meshCollider = platingFood.AddComponent<MeshCollider>();
        platingScript.jiggleBone = jiggle.AddComponent<STUtils.JiggleBone>();
        platingScript.renderTransform = render.transform;
        platingScript.meshFilter = render.AddComponent<MeshFilter>();
        platingScript.meshRenderer = render.AddComponent<MeshRenderer>();
        platingScript.parentingTransform = parenting.transform;
        fm.platingFoodPrefab = Host.MakePrefab(platingFood).GetComponent<PlatingFood>();
    }

    static void BuildDraggers(RestaurantBuild b)
    {
        FoodDraggerController dc = Placeholder.Child<FoodDraggerController>(b.root.transform, "FoodDraggerController");
        b.foodDraggerController = dc;

        GameObject physics = new GameObject("Physics2DFoodDragger");
        dc.physics2DDraggerPrefab = Host.MakePrefab(physics).AddComponent<Physics2DFoodDragger>();
        dc.defaultSceneFoodDraggerPrefab = dc.physics2DDraggerPrefab;

        GameObject tray = new GameObject("TrayFoodDragger");
        dc.trayFoodDraggerPrefab = Host.MakePrefab(tray).AddComponent<TrayFoodDragger>();

        // The plating dragger's dot marks the predicted landing point.
        GameObject plating = new GameObject("PlatingFoodDragger");
        GameObject dot = Placeholder.Child(plating.transform, "PlatingDot");
        Placeholder.Renderer(dot, Placeholder.QuadMesh("PlatingDot"));
        Host.MakePrefab(plating);
        PlatingFoodDragger platingDragger = plating.AddComponent<PlatingFoodDragger>();
        platingDragger.platingDotGui = dot;
        dc.platingFoodDraggerPrefab = platingDragger;
    }

    static void BuildParticles(RestaurantBuild b)
    {
        ParticleEffectsManager pem = Placeholder.Child<ParticleEffectsManager>(b.root.transform, "ParticleEffectsManager");
        b.particles = pem;
        // ParticleFx is indexed by (int)EffectType, so the array holds one entry per value, None included.
        EffectType[] types = (EffectType[])Enum.GetValues(typeof(EffectType));
        pem.particleFx = new ParticleFx[types.Length];
        for (int i = 0; i < types.Length; i++)
        {
            GameObject go = new GameObject("Fx" + types[i]);
            go.AddComponent<ParticleSystem>();
            go.AddComponent<ParticleSystemRenderer>().sharedMaterial = Placeholder.Material("Fx" + types[i]);
            Host.MakePrefab(go);
            pem.particleFx[(int)types[i]] = new ParticleFx { effectType = types[i], prefab = go, poolAmount = 1 };
        }

        // Messy particles: one system per messy food (rice grains), instantiated at the manager's Setup. Its particles
        // come only from MessyParticles.Emit (BlueprintToMessyParticles, the way to it, has no caller), so the system
        // neither plays on awake nor emits by itself.
        MessyParticleManager messy = Placeholder.Child<MessyParticleManager>(b.root.transform, "MessyParticleManager");
        GameObject riceGrains = Host.MakePrefab(new GameObject("MessyRiceParticles"));
        ParticleSystem grains = riceGrains.AddComponent<ParticleSystem>();
        ParticleSystem.MainModule main = grains.main;
        main.playOnAwake = false;
        ParticleSystem.EmissionModule emission = grains.emission;
        emission.enabled = false;
        riceGrains.AddComponent<ParticleSystemRenderer>().sharedMaterial = Placeholder.Material("MessyRiceParticles");
        messy.messyParticles = new[]
        {
            new MessyParticleManager.MessyParticleItem { messyParticlePrefab = riceGrains.AddComponent<MessyParticles>(), foodBlueprint = b.Blueprint(FoodType.RICE) },
        };
    }

    // ---- GUI ----

    static void BuildGui(RestaurantBuild b)
    {
        GUIManager gm = Placeholder.Child<GUIManager>(b.root.transform, "GUIManager");
        b.guiManager = gm;
        Transform gui = b.guiCamera.transform;

        // Each button: collider, animation and button script on the root; the scaled graphics are its first child.
        gm.backButton = CurveButton<UiAnimationCurveButton>(b, gui, "BackButton", new Vector3(-5.8f, 4f, 10f));
        gm.exitToStartButton = CurveButton<UiAnimationCurveButton>(b, gui, "ExitToStartButton", new Vector3(-5.8f, 2.6f, 10f));
        // The change-customer button tilts while pressed and spins its arrows half a turn when released.
        UiAnimationCurveRotationButton changeCustomer = CurveButton<UiAnimationCurveRotationButton>(b, gui, "ChangeCustomerButton", new Vector3(5.8f, 4f, 10f));
        changeCustomer.pressRotationTarget = changeCustomer.buttonTransform;
        GameObject arrows = Placeholder.Child(changeCustomer.buttonTransform, "Arrows", new Vector3(0f, 0f, -0.01f));
        arrows.layer = changeCustomer.gameObject.layer;
        Placeholder.Renderer(arrows, Placeholder.QuadMesh("Arrows"));
        changeCustomer.spinTarget = arrows.transform;
        changeCustomer.rotationCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        changeCustomer.pressedLoopSound = b.Loop("ChangeCustomerPressedLoop");
        changeCustomer.rotationLoopSound = b.Loop("ChangeCustomerRotationLoop");
        changeCustomer.rotationLoopStopSound = b.Effect("ChangeCustomerRotationStop");
        // Its tilt (degrees) eases in on press and back out when the finger leaves; no wobble while held.
        b.curves.gui.pressRotationCurve = AnimationCurve.EaseInOut(0f, 0f, 0.2f, -15f);
        b.curves.gui.releaseOutRotationCurve = AnimationCurve.EaseInOut(0f, 1f, 0.2f, 0f);
        gm.changeCustomerButton = changeCustomer;
        // The photo button is built with the photo capture (RestaurantScene.PlatingServing.cs).

        // The fade draws over the GUI camera's image.
        FadeQuad fade = b.guiCamera.gameObject.AddComponent<FadeQuad>();
        fade.material = Placeholder.Material("FadeQuad");
        gm.fadeQuad = fade;

        StationNavigationCornerButtons nav = Placeholder.Child<StationNavigationCornerButtons>(gui, "StationNavigationCornerButtons", new Vector3(0f, 0f, 10f));
        nav.gameObject.layer = LayerMask.NameToLayer("UI");
        nav.leftButton = ArrowButton(b, nav.transform, "LeftArrow", new Vector3(-5.8f, 0f, 0f), 0.5f);
        nav.rightButton = ArrowButton(b, nav.transform, "RightArrow", new Vector3(5.8f, 0f, 0f), -0.5f);
        gm.stationNavigationCornerButtons = nav;
    }

    static T CurveButton<T>(RestaurantBuild b, Transform parent, string name, Vector3 localPosition) where T : UiAnimationCurveButton
    {
        GameObject go = Placeholder.Child(parent, name, localPosition);
        go.layer = LayerMask.NameToLayer("UI");
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = new Vector3(1f, 1f, 0.2f);
        GameObject graphics = Placeholder.Child(go.transform, "Graphics");
        graphics.layer = go.layer;
        Placeholder.Renderer(graphics, Placeholder.QuadMesh(name));
        T button = go.AddComponent<T>();
        button.ccCollider = box;
        button.ccRenderer = graphics.GetComponent<MeshRenderer>();
        button.buttonTransform = graphics.transform;
        // Every one of these buttons appears only when its station asks for it.
        button.hideOnStart = true;
        button.inSound = b.Effect(name + "In");
        button.outSound = b.Effect(name + "Out");
        button.pressSound = b.Effect(name + "Press");
        button.appearSound = b.Effect(name + "Appear");
        return button;
    }

    static RoomArrowButton ArrowButton(RestaurantBuild b, Transform parent, string name, Vector3 localPosition, float pan)
    {
        GameObject go = Placeholder.Child(parent, name, localPosition);
        go.layer = LayerMask.NameToLayer("UI");
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = new Vector3(1f, 1f, 0.2f);
        Placeholder.Renderer(go, Placeholder.QuadMesh(name));
        // The clips RoomArrowButton plays and crossfades by name.
        Animation animation = go.AddComponent<Animation>();
        animation.playAutomatically = false;
        foreach (string clipName in new[] { "Enter", "Exit", "PressDown", "ConfirmPress", "Release" })
        {
            animation.AddClip(new AnimationClip { name = clipName, length = 0.25f }, clipName);
        }
        RoomArrowButton button = go.AddComponent<RoomArrowButton>();
        button.ccCollider = box;
        button.ccAnimation = animation;
        button.ccRenderer = go.GetComponent<MeshRenderer>();
        button.pan = pan;
        button.onColor = Color.yellow;
        button.inSound = b.Effect(name + "In");
        button.outSound = b.Effect(name + "Out");
        button.pressSound = b.Effect(name + "Press");
        button.appearSound = b.Effect(name + "Appear");
        // One icon per arrow type; the first is shown, SetArrowType swaps them.
        StationNavigationButtonType[] types = { StationNavigationButtonType.Arrow, StationNavigationButtonType.Fridge, StationNavigationButtonType.ArrowUp };
        button.buttons = new RoomArrowButton.ButtonType[types.Length];
        for (int i = 0; i < types.Length; i++)
        {
            GameObject icon = Placeholder.Child(go.transform, types[i] + "Icon");
            icon.layer = go.layer;
            Placeholder.Renderer(icon, Placeholder.QuadMesh(types[i] + "Icon"));
            icon.SetActive(i == 0);
            button.buttons[i] = new RoomArrowButton.ButtonType { transform = icon.transform, buttonType = types[i] };
        }
        return button;
    }

    // ---- scene props ----

    static void BuildBackgroundWall(RestaurantBuild b)
    {
        // The back wall of the main stations, behind the counters (world -z). It keeps world axes: its joints extend
        // along local +-x, the left joint (world +x, screen left) further left and the right one further right, while
        // the wall's tiling grows. Its surface quad is turned to face the cameras on +z.
        GameObject wall = Placeholder.Child(b.root.transform, "MagicBackgroundWall", new Vector3(0f, 1f, -4f));
        MagicBackgroundWall mbw = wall.AddComponent<MagicBackgroundWall>();
        mbw.leftJoint = Placeholder.Child(wall.transform, "LeftJoint", new Vector3(6f, 0f, 0f)).transform;
        mbw.rightJoint = Placeholder.Child(wall.transform, "RightJoint", new Vector3(-6f, 0f, 0f)).transform;
        GameObject surface = Placeholder.Child(wall.transform, "Wall");
        surface.transform.localScale = new Vector3(12f, 4f, 1f);
        surface.transform.localRotation = StationRotation;
        mbw.wallRenderer = Placeholder.Renderer(surface, Placeholder.QuadMesh("Wall"));
        b.magicBackgroundWall = mbw;
    }

    /// <summary>Decoration on the back wall and outside, referenced by no code: the clock, the daruma, the wind trail.</summary>
    static void BuildProps(RestaurantBuild b)
    {
        Transform wall = b.magicBackgroundWall.transform;
        // The clock and the daruma face the cameras: their local +z looks along the cameras' view (world -z).
        Clock clock = Placeholder.Child<Clock>(wall, "Clock", new Vector3(1f, 1f, 0.05f));
        clock.transform.localRotation = StationRotation;
        clock.axisRotation = new Vector3(0f, 0f, 1f);
        // The second and minute hands ease to the time over these curves; empty ones would keep them at twelve.
        clock.secondsCurve = AnimationCurve.EaseInOut(0f, 0f, 0.3f, 1f);
        clock.minutesCurve = AnimationCurve.EaseInOut(0f, 0f, 0.3f, 1f);
        clock.hoursTrans = Placeholder.Child(clock.transform, "Hours").transform;
        clock.minutesTrans = Placeholder.Child(clock.transform, "Minutes").transform;
        clock.secondsTrans = Placeholder.Child(clock.transform, "Seconds").transform;

        Daruma daruma = Placeholder.Child<Daruma>(wall, "Daruma", new Vector3(-1f, 0.5f, 0.1f));
        daruma.transform.localRotation = StationRotation;
        daruma.eyes = new[] { Placeholder.Child(daruma.transform, "EyesOpen").transform, Placeholder.Child(daruma.transform, "EyesClosed").transform };
        daruma.startingEye = daruma.eyes[0];

        WindTrail wind = Placeholder.Child<WindTrail>(b.root.transform, "WindTrail");
        wind.trail = wind.gameObject.AddComponent<TrailRenderer>();
        wind.startPos = new Vector3(8f, 1.5f, -6f);
        wind.spred = new Vector2(1f, 0.5f);
        wind.windDuration = new Vector2(3f, 5f);
        wind.windRepeatWaitTime = new Vector2(4f, 8f);
        wind.loopInterval = new Vector2(5f, 10f);
    }

    static void BuildSingletons(RestaurantBuild b)
    {
        Transform t = b.root.transform;
        SimplyTouch touch = Placeholder.Child<SimplyTouch>(t, "SimplyTouch");
        touch.MainCamera = b.mainCamera;

        SimplyAudio audio = Placeholder.Child<SimplyAudio>(t, "SimplyAudio");
        audio.mainCamera = b.mainCamera;

        // Shadows: a pooled quad under each food, plate and roll.
        ShadowManager shadows = Placeholder.Child<ShadowManager>(t, "ShadowManager");
        GameObject shadow = new GameObject("Shadow");
        shadow.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        Placeholder.Renderer(shadow, Placeholder.QuadMesh("Shadow"));
        shadows.shadowPrefab = Host.MakePrefab(shadow);
        shadows.defaultShadowMaterial = Placeholder.Material("Shadow");
        shadows.shadowColorOnlyMaterial = Placeholder.Material("ShadowColorOnly");
        shadows.stencilShadowMaterial = Placeholder.Material("StencilShadow");
        shadows.stencilShadowStartPassMaterial = Placeholder.Material("StencilShadowStart");
        shadows.stencilShadowEndPassMaterial = Placeholder.Material("StencilShadowEnd");
        ShadowShapeEnum[] shapes = { ShadowShapeEnum.Default, ShadowShapeEnum.Cube, ShadowShapeEnum.Cylinder, ShadowShapeEnum.Cone };
        shadows.shadowShapes = new ShadowShapeInfo[shapes.Length];
        for (int i = 0; i < shapes.Length; i++)
        {
            shadows.shadowShapes[i] = new ShadowShapeInfo { shadowShape = shapes[i], mesh = Placeholder.QuadMesh("Shadow" + shapes[i]) };
        }
    }
}

public partial class RestaurantBuild
{
    public GameObject root;
    public Game game;
    public Camera mainCamera;
    public Camera guiCamera;
    /// <summary>The main camera's grandparent, moved onto each station's camera transform by StationDragging.</summary>
    public Transform cameraSlidingPivot;
    /// <summary>The main camera's parent, moved by CameraManager's zooms.</summary>
    public Transform cameraZoomPivot;
    public CameraManager cameraManager;
    public AnimationCurveHub curves;
    public AudioHubRestaurant restaurantAudio;
    public AudioHubFood foodAudio;
    public StationLimitsHub limits;
    public TransitionsHub transitions;
    public FoodManager foodManager;
    public ToolManager toolManager;
    public StationManager stationManager;
    public GUIManager guiManager;
    public ParticleEffectsManager particles;
    public FoodDraggerController foodDraggerController;
    public HeatManager heatManager;
    public MagicBackgroundWall magicBackgroundWall;
    public RestaurantAudioController restaurantAudioController;
    public FoodAudioController foodAudioController;

    /// <summary>One plain material per food type blueprint made so far; FinishCore gives them to FoodManager.</summary>
    public readonly List<Material> foodMaterials = new List<Material>();
    /// <summary>The texture proxy of each food type blueprint made so far, for the TextureController (FinishCore).</summary>
    public readonly List<ProxyTexture> foodTextures = new List<ProxyTexture>();

    readonly Dictionary<FoodType, FoodBlueprint> _blueprints = new Dictionary<FoodType, FoodBlueprint>();
    readonly Dictionary<string, SAEffect> _effects = new Dictionary<string, SAEffect>();
    readonly Dictionary<string, SALoop> _loops = new Dictionary<string, SALoop>();
    Mesh _foodCube;
    HullData _foodHull;

    /// <summary>Half the edge of the food cube (its display mesh is a 0.3 cube).</summary>
    public const float FoodHalfSize = 0.15f;

    /// <summary>The blueprint of a food type, made on first use: a 0.3 cube display mesh (rice's with vertex colours)
    /// with a matching square hull, a texture proxy whose name matches its own plain food material, no trash pieces.</summary>
    public FoodBlueprint Blueprint(FoodType type)
    {
        FoodBlueprint bp;
        if (!_blueprints.TryGetValue(type, out bp))
        {
            if (_foodCube == null)
            {
                _foodCube = Placeholder.CubeMesh("FoodCube", Vector3.one * (FoodHalfSize * 2f));
                _foodHull = ScriptableObject.CreateInstance<HullData>();
                _foodHull.name = "FoodCubeHull";
                float h = FoodHalfSize;
                _foodHull.paths = new[] { new HullPath(new[] { new Vector2(-h, -h), new Vector2(h, -h), new Vector2(h, h), new Vector2(-h, h) }) };
            }
            string name = type.ToString().ToLowerInvariant();
            bp = ScriptableObject.CreateInstance<FoodBlueprint>();
            bp.name = name + "_blueprint";
            bp.Type = type;
            bp.DisplayMesh = _foodCube;
            if (type == FoodType.RICE)
            {
                // The rice mesh carries vertex colours (white), which every new rice food clears (FoodInstance).
                bp.DisplayMesh = UnityEngine.Object.Instantiate(_foodCube);
                bp.DisplayMesh.name = "RiceCube";
                Color32[] colors = new Color32[_foodCube.vertexCount];
                for (int i = 0; i < colors.Length; i++)
                {
                    colors[i] = Color.white;
                }
                bp.DisplayMesh.colors32 = colors;
            }
            bp.HullData = _foodHull;
            bp.particleBits = new[] { _foodCube };
            bp.particleColors = new[] { Color.white };
            bp.TrashBlueprints = new FoodBlueprint[0];
            bp.foodAffectanceWhole = new FoodAffectance[0];
            bp.foodAffectancePiece = new FoodAffectance[0];
            bp.TrashOriginRotation = Quaternion.identity;

            // FoodManager.GetMaterial finds a blueprint's material by its texture name containing the proxy's name.
            string textureName = "food_" + name + "_tex";
            bp.Texture = ScriptableObject.CreateInstance<ProxyTexture>();
            bp.Texture.name = textureName;
            bp.Texture.defaultResTexture = textureName;
            Material material = Placeholder.Material("food_" + name);
            material.mainTexture = new Texture2D(2, 2) { name = textureName };
            foodMaterials.Add(material);
            foodTextures.Add(bp.Texture);
            _blueprints[type] = bp;
        }
        return bp;
    }

    /// <summary>A silent one-shot sound asset, one per name.</summary>
    public SAEffect Effect(string name)
    {
        SAEffect e;
        if (!_effects.TryGetValue(name, out e))
        {
            e = Placeholder.Effect(name);
            _effects[name] = e;
        }
        return e;
    }

    /// <summary>A silent looping sound asset, one per name.</summary>
    public SALoop Loop(string name)
    {
        SALoop l;
        if (!_loops.TryGetValue(name, out l))
        {
            l = Placeholder.Loop(name);
            _loops[name] = l;
        }
        return l;
    }

    /// <summary>Gives every empty sound slot of an audio hub group a silent asset named after the field; arrays get
    /// four (the gas loops are indexed by gas level 0..3). The guests' packs put their name before the field's.</summary>
    public void FillSounds(object group, string prefix = "")
    {
        if (group == null)
        {
            return;
        }
        foreach (FieldInfo field in group.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            object value = field.GetValue(group);
            string name = prefix + field.Name;
            if (field.FieldType == typeof(SAEffect) && value == null)
            {
                field.SetValue(group, Effect(name));
            }
            else if (field.FieldType == typeof(SALoop) && value == null)
            {
                field.SetValue(group, Loop(name));
            }
            else if (field.FieldType == typeof(SAEffect[]) && (value == null || ((SAEffect[])value).Length == 0))
            {
                field.SetValue(group, new[] { Effect(name + 0), Effect(name + 1), Effect(name + 2), Effect(name + 3) });
            }
            else if (field.FieldType == typeof(SALoop[]) && (value == null || ((SALoop[])value).Length == 0))
            {
                field.SetValue(group, new[] { Loop(name + 0), Loop(name + 1), Loop(name + 2), Loop(name + 3) });
            }
        }
    }
}
