// The restaurant builder's tray and fridge part: the TrayManager rig with its cameras, plates, trash can and
// condiments, and the Fridge main station with its drum of rows, compartments and food boxes.
// The fridge station's objects are built under its StationView like every station's (RestaurantScene.cs), in the view's
// space: camera pose on local -z looking along local +z (world -z). The tray rig keeps world axes.
// Reads from the other parts: b.root, b.game, b.cameraManager, b.curves, b.Blueprint.
using UnityEngine;

public static partial class RestaurantScene
{
    // The tray rig sits far beside the restaurant, its cameras only see the tray layers. It stays at world y 0 and
    // unrotated: TrayManager reads the tray camera's local y and writes it back as its world y.
    static readonly Vector3 TrayRigPosition = new Vector3(100f, 0f, 0f);
    // Fridge station origin: second main station (Door is first), at x = -2i, so each next station is to the screen right.
    // Moved 1 towards the cameras: its wide touch collider (world z 2) then lies behind the Door's and FoodPreparation's
    // cameras (z 1.5) instead of in front of their tools, which the tool raycast would otherwise never reach.
    static readonly Vector3 FridgeStationPosition = new Vector3(-2f, 0f, 1f);

    static readonly FoodType[][] FridgeNonVeganRows =
    {
        new[] { FoodType.TUNA, FoodType.SALMON, FoodType.SHRIMP },
        new[] { FoodType.CUCUMBER, FoodType.AVOCADO, FoodType.CARROT },
        new[] { FoodType.OCTOPUS, FoodType.SQUID, FoodType.URCHIN },
        new[] { FoodType.NORI_SHEET, FoodType.TOFU, FoodType.SPRING_ONION },
        new[] { FoodType.BEEF, FoodType.SALAMI, FoodType.TUNA_FILET },
        new[] { FoodType.TOMATO, FoodType.MUSHROOM, FoodType.STRAWBERRY },
    };

    static readonly FoodType[][] FridgeVeganRows =
    {
        new[] { FoodType.NORI_SHEET, FoodType.LEAF_SHEET, FoodType.TOFU_SHEETS },
        new[] { FoodType.CUCUMBER, FoodType.AVOCADO, FoodType.CARROT },
        new[] { FoodType.RED_CHILI, FoodType.YELLOW_CHILI, FoodType.SPRING_ONION },
        new[] { FoodType.TOFU, FoodType.MUSHROOM, FoodType.ASPARAGUS },
        new[] { FoodType.POTATO, FoodType.SWEET_POTATO, FoodType.LETTUCE },
        new[] { FoodType.TOMATO, FoodType.PLUM, FoodType.WATERMELON },
    };

    static readonly Condiment.CondimentType[] TrayCondimentTypes =
    {
        Condiment.CondimentType.Salt, Condiment.CondimentType.Pepper, Condiment.CondimentType.SoySauce,
        Condiment.CondimentType.Wasabi, Condiment.CondimentType.Ketchup, Condiment.CondimentType.Lemon,
    };

    /// <summary>Runs after BuildStations: the tray and the fridge station.</summary>
    static void BuildTrayAndFridge(RestaurantBuild b)
    {
        BuildTray(b);
        BuildFridge(b);

        // The tray and temporal plates move by these curves; empty ones would leave them where they start.
        AnimationCurveHub.Tray curves = b.curves.tray;
        if (curves.openCurve.length == 0)
        {
            curves.openCurve = AnimationCurve.EaseInOut(0f, 0f, 0.3f, 1f);
        }
        if (curves.closeCurve.length == 0)
        {
            curves.closeCurve = AnimationCurve.EaseInOut(0f, 0f, 0.3f, 1f);
        }
        if (curves.hideTemporalPlateCurve.length == 0)
        {
            curves.hideTemporalPlateCurve = AnimationCurve.EaseInOut(0f, 0f, 0.2f, 1f);
        }
        // A shake lasts its time curve's length and squeezes out the particles at 65% of it; an empty one never does.
        NormalizedVector3AnimationCurve shake = b.curves.condiments.shakeCondimentCurve;
        if (shake.timeCurve.length == 0)
        {
            shake.timeCurve = AnimationCurve.Linear(0f, 0f, 0.3f, 1f);
        }
    }

    static void BuildTray(RestaurantBuild b)
    {
        int trayLayer = LayerMask.NameToLayer("Tray");
        int platesLayer = LayerMask.NameToLayer("TrayPlates");
        int condimentsLayer = LayerMask.NameToLayer("TrayCondiments");

        GameObject rig = Placeholder.Child(b.root.transform, "Tray", TrayRigPosition);
        TrayManager tm = rig.AddComponent<TrayManager>();
        b.trayManager = tm;
        b.game.trayManager = tm;

        // Orthographic cameras looking down -z, so screen right is world -x and the plates run right to left on screen
        // with growing x; tray content lies 3 units in front of them (world z 7 of the rig).
        tm.trayCamera = TrayCamera(rig.transform, "TrayCamera", new Vector3(0f, 0f, 10f), 1 << trayLayer, 5f);
        tm.trayBackgroundCamera = TrayCamera(tm.trayCamera.transform, "TrayBackgroundCamera", Vector3.zero, 0, 3f);
        tm.trayBackgroundCamera.transform.localRotation = Quaternion.identity;
        tm.platesTray = new PlatesTray();
        tm.platesTray.camera = TrayCamera(tm.trayCamera.transform, "PlatesCamera", Vector3.zero, 1 << platesLayer, 4f);
        tm.platesTray.camera.transform.localRotation = Quaternion.identity;
        tm.condimentsTray = new CondimentsTray();
        tm.condimentsTray.camera = TrayCamera(tm.trayCamera.transform, "CondimentsCamera", Vector3.zero, 1 << condimentsLayer, 4f);
        tm.condimentsTray.camera.transform.localRotation = Quaternion.identity;
        b.cameraManager.trayCamera = tm.trayCamera;
        b.cameraManager.trayBackgroundCamera = tm.trayBackgroundCamera;

        // Closed, the tray area (y -4..-2.5 below the camera) is just under the screen; open, the camera drops 1.5.
        const float trayY = -3.25f, trayZ = 7f;
        Transform content = Placeholder.Child(rig.transform, "Content").transform;
        BoxCollider touchArea = Placeholder.Child<BoxCollider>(content, "TouchCollider", new Vector3(0f, trayY, trayZ));
        touchArea.size = new Vector3(40f, 1.5f, 1f);
        touchArea.gameObject.layer = trayLayer;
        tm.touchCollider = touchArea;
        MeshRenderer trayBackground = Placeholder.Renderer(Placeholder.Child(content, "TrayBackground", new Vector3(0f, trayY, trayZ - 0.5f)), Placeholder.QuadMesh());
        trayBackground.transform.localScale = new Vector3(40f, 1.5f, 1f);
        trayBackground.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
        trayBackground.gameObject.layer = trayLayer;
        tm.fakeTransform = Placeholder.Child(content, "FakeTransform").transform;
        tm.plateMaterial = Placeholder.Material("TrayPlate");
        tm.audioController = Placeholder.Child<TrayAudioController>(rig.transform, "TrayAudio");

        // The highlight ring shared by the plates.
        GameObject ring = Placeholder.Child(content, "HighlightMesh");
        ring.AddComponent<MeshFilter>();
        ring.AddComponent<MeshRenderer>();
        ring.layer = platesLayer;
        tm.highlightMesh = ring.AddComponent<CircularMesh>();
        tm.highlightMesh.material = Placeholder.Material("TrayHighlight");
        ring.SetActive(false);

        // Tray button on the right of the screen, just above the bottom edge while closed; the switcher above it at the
        // top of the open tray, by the flap (lower, the open tray's button, raised 0.2, would cover it).
        tm.trayButton = TrayButton(content, "TrayButton", new Vector3(-2.8f, -2.1f, trayZ), trayLayer, "OpenTrayButtonAnimation", "CloseTrayButtonAnimation");
        tm.traySwitcherButton = TrayButton(content, "TraySwitcherButton", new Vector3(-2.8f, -2.75f, trayZ), trayLayer);

        // Throw-into-tray (magic) button, anchored to the bottom centre of the plates camera.
        GameObject throwGo = Placeholder.Child(content, "ThrowIntoTrayButton", new Vector3(0f, -2.1f, trayZ));
        Placeholder.Renderer(Placeholder.Child(throwGo.transform, "Graphics"));
        throwGo.AddComponent<BoxCollider>().size = new Vector3(0.6f, 0.6f, 0.6f);
        throwGo.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
        throwGo.SetLayerRecursively(platesLayer);
        ThrowIntoTrayButton throwButton = throwGo.AddComponent<ThrowIntoTrayButton>();
        throwButton.buttonAnimation = TrayClips(throwGo, "toTray", "toTrash");
        throwButton.ccAnimation = throwButton.buttonAnimation;
        throwButton.trayRenderer = new[] { trayBackground };
        throwButton.toTrayColor = Color.white;
        throwButton.toTrashColor = Color.red;
        ViewportAnchor3D throwAnchor = throwGo.AddComponent<ViewportAnchor3D>();
        throwAnchor.ViewportCamera = tm.platesTray.camera;
        throwAnchor.XAnchor = 1;
        throwAnchor.YAnchor = 0;
        throwAnchor.dist = 3f;
        throwAnchor.Anchor = new Vector2(0f, 0.4f);
        tm.throwIntoTrayButton = throwButton;

        // Flap showing which sub-tray is selected.
        GameObject flapHide = Placeholder.Child(content, "FlapHidePivot", new Vector3(-2.8f, -2.6f, trayZ));
        flapHide.layer = trayLayer;
        tm.trayFlap = new TrayFlap();
        tm.trayFlap.hidePivot = flapHide.transform;
        tm.trayFlap.animatedPivot = Placeholder.Child(flapHide.transform, "FlapAnimatedPivot").transform;
        Placeholder.Child(tm.trayFlap.animatedPivot, "FoodIndicator", new Vector3(0.2f, 0f, 0f));
        Placeholder.Child(tm.trayFlap.animatedPivot, "CondimentsIndicator", new Vector3(-0.2f, 0f, 0f));
        tm.trayFlap.trayAnimation = TrayClips(flapHide, "SelectFood", "SelectCondiments");
        tm.trayFlap.selectFood = tm.trayFlap.trayAnimation.GetClip("SelectFood");
        tm.trayFlap.selectCondiments = tm.trayFlap.trayAnimation.GetClip("SelectCondiments");

        // Plates: 0 is the right-most on screen, the next ones follow to the left (growing x). The trash can is last.
        // The temporal plates come last, so the tray's left end, which it scrolls to when going back from a tool station
        // parks the scene's food on them (TrayManager.FocusMostLeftUsedPlate), shows them. The last one is always shown,
        // so food passed to a temporal plate always finds one. The topper and condiment plates take what has no plate
        // yet: a quick drag into the tray lands on either, food the scene refuses goes to the topper plate (TrayFoodDragger).
        Transform platesGroup = Placeholder.Child(content, "TrayPlates").transform;
        tm.trayPlatesGroup = platesGroup;
        TrayPlateType[] plateTypes =
        {
            TrayPlateType.Normal, TrayPlateType.Normal, TrayPlateType.Normal, TrayPlateType.Normal,
            TrayPlateType.Normal, TrayPlateType.Topper, TrayPlateType.Condiment,
            TrayPlateType.Temporal, TrayPlateType.Temporal, TrayPlateType.Temporal,
        };
        for (int i = 0; i < plateTypes.Length; i++)
        {
            Vector3 position = new Vector3(-1.8f + i * 0.9f, trayY, trayZ - 0.5f);
            TrayPlate plate = plateTypes[i] == TrayPlateType.Temporal
                ? TemporalPlate(platesGroup, "TemporalTrayPlate" + i, position, tm.plateMaterial)
                : (TrayPlate)TrayPlateObject<TrayPlate>(platesGroup, "TrayPlate" + i, position);
            plate.plateType = plateTypes[i];
            // Every plate follows the one before it (TrayPlate itself skips index 0); food parked on a temporal plate is
            // brought back to its station only from such plates.
            plate.isDinamicallyPositioned = true;
            if (i == plateTypes.Length - 1)
            {
                ((TemporalTrayPlate)plate).isAllwaysVisible = true;
            }
            plate.gameObject.SetLayerRecursively(platesLayer);
        }
        TrashCan(platesGroup, tm.trayCamera, new Vector3(2.4f, trayY, trayZ - 0.5f)).gameObject.SetLayerRecursively(trayLayer);
        tm.trayPlatesLeftEndPivot = Placeholder.Child(content, "TrayPlatesLeftEndPivot", new Vector3(6f, trayY, trayZ)).transform;

        // Condiments, spread over the spread collider's width.
        Transform items = Placeholder.Child(content, "Condiments").transform;
        tm.condimentsTray.itemsGroup = items;
        BoxCollider spread = Placeholder.Child<BoxCollider>(content, "CondimentsSpread", new Vector3(0f, trayY, trayZ));
        spread.size = new Vector3(4.4f, 1f, 1f);
        tm.condimentsTray.spreadCollider = spread;
        ParticleSystem particlesPrefab = CondimentParticlesPrefab();
        for (int i = 0; i < TrayCondimentTypes.Length; i++)
        {
            TrayCondiment(items, TrayCondimentTypes[i], new Vector3(-2f + i * 0.8f, trayY, trayZ), particlesPrefab);
        }
        items.gameObject.SetLayerRecursively(condimentsLayer);
    }

    static Camera TrayCamera(Transform parent, string name, Vector3 localPosition, int cullingMask, float depth)
    {
        Camera camera = Placeholder.Child<Camera>(parent, name, localPosition);
        camera.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
        camera.orthographic = true;
        camera.orthographicSize = 2.5f;
        camera.nearClipPlane = 0.1f;
        camera.farClipPlane = 20f;
        camera.clearFlags = CameraClearFlags.Depth;
        camera.cullingMask = cullingMask;
        camera.depth = depth;
        return camera;
    }

    /// <summary>A legacy Animation on go with blank clips of these names.</summary>
    static Animation TrayClips(GameObject go, params string[] clipNames)
    {
        Animation animation = go.AddComponent<Animation>();
        animation.playAutomatically = false;
        for (int i = 0; i < clipNames.Length; i++)
        {
            AnimationClip clip = new AnimationClip { name = clipNames[i], length = 0.25f, wrapMode = WrapMode.ClampForever };
            animation.AddClip(clip, clipNames[i]);
        }
        return animation;
    }

    static UiAnimationCurveButton TrayButton(Transform parent, string name, Vector3 position, int layer, params string[] clipNames)
    {
        GameObject go = Placeholder.Child(parent, name, position);
        GameObject graphics = Placeholder.Child(go.transform, "Graphics");
        Placeholder.Renderer(graphics);
        graphics.transform.localScale = new Vector3(0.5f, 0.5f, 0.2f);
        go.AddComponent<BoxCollider>().size = new Vector3(0.6f, 0.6f, 0.6f);
        go.SetLayerRecursively(layer);
        UiAnimationCurveButton button = go.AddComponent<UiAnimationCurveButton>();
        button.buttonTransform = graphics.transform;
        if (clipNames.Length > 0)
        {
            button.ccAnimation = TrayClips(go, clipNames);
        }
        return button;
    }

    /// <summary>A plate: child 0 is the graphics pivot, then its shadow and its highlight ring.</summary>
    static T TrayPlateObject<T>(Transform parent, string name, Vector3 position) where T : TrayPlate
    {
        GameObject go = Placeholder.Child(parent, name, position);
        GameObject graphics = Placeholder.Child(go.transform, "Graphics");
        MeshRenderer plateRenderer = Placeholder.Renderer(Placeholder.Child(graphics.transform, "Plate"));
        plateRenderer.transform.localScale = new Vector3(0.7f, 0.1f, 0.7f);
        GameObject shadow = Placeholder.Child(go.transform, "Shadow", new Vector3(0f, -0.1f, 0f));
        Placeholder.Renderer(shadow, Placeholder.QuadMesh()).transform.localScale = new Vector3(0.8f, 1f, 0.8f);
        T plate = go.AddComponent<T>();
        plate.shadowPivot = shadow.transform;
        plate.highlightRenderer = Placeholder.Renderer(Placeholder.Child(go.transform, "Highlight"), Placeholder.QuadMesh());
        return plate;
    }

    static TemporalTrayPlate TemporalPlate(Transform parent, string name, Vector3 position, Material plateMaterial)
    {
        TemporalTrayPlate plate = TrayPlateObject<TemporalTrayPlate>(parent, name, position);
        plate.plateRenderer = plate.transform.GetChild(0).GetChild(0).GetComponent<MeshRenderer>();
        plate.plateFrontPivot = Placeholder.Child(plate.transform, "PlateFront").transform;
        plate.frontHighlightRenderer = Placeholder.Renderer(Placeholder.Child(plate.plateFrontPivot, "FrontHighlight"), Placeholder.QuadMesh());
        return plate;
    }

    static TrayTrashCan TrashCan(Transform parent, Camera trayCamera, Vector3 position)
    {
        GameObject go = Placeholder.Child(parent, "TrayTrashCan", position);
        go.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
        Transform graphics = Placeholder.Child(go.transform, "Graphics").transform;
        Transform bin = Placeholder.Child(graphics, "Bin").transform;
        MeshRenderer binRenderer = Placeholder.Renderer(bin.gameObject);
        bin.localScale = new Vector3(0.6f, 0.7f, 0.6f);
        Transform lid = Placeholder.Child(graphics, "Lid", new Vector3(0f, 0.4f, 0f)).transform;
        Placeholder.Renderer(lid.gameObject).transform.localScale = new Vector3(0.65f, 0.1f, 0.65f);
        Transform faces = Placeholder.Child(graphics, "Faces", new Vector3(0f, 0f, 0.35f)).transform;
        string[] faceNames = { "None", "Sleeping", "Happy" };   // indexed by TrayTrashCan.FaceType
        for (int i = 0; i < faceNames.Length; i++)
        {
            Placeholder.Child(faces, faceNames[i]).SetActive(i == (int)TrayTrashCan.FaceType.Sleeping);
        }
        Transform insides = Placeholder.Child(graphics, "Insides", new Vector3(0f, 0.2f, 0f)).transform;
        for (int i = 0; i < 5; i++)
        {
            Placeholder.Renderer(Placeholder.Child(insides, "Bit" + i, new Vector3(-0.2f + i * 0.1f, 0f, 0f))).transform.localScale = Vector3.one * 0.1f;
        }
        Transform shadow = Placeholder.Child(graphics, "BinShadow", new Vector3(0f, -0.35f, 0f)).transform;
        Placeholder.Renderer(shadow.gameObject, Placeholder.QuadMesh());
        Transform foodTarget = Placeholder.Child(graphics, "FoodTarget", new Vector3(0f, 0.3f, 0f)).transform;
        Transform contents = Placeholder.Child(go.transform, "Contents").transform;

        TrayTrashCan can = go.AddComponent<TrayTrashCan>();
        can.plateType = TrayPlateType.TrashCan;
        can.graphics = graphics;
        can.bin = bin;
        can.binRenderer = binRenderer;
        can.lid = lid;
        can.facesPivot = faces;
        can.insidesPivot = insides;
        can.binShadowPivot = shadow;
        can.foodTarget = foodTarget;
        can.contents = contents;
        can.trashModeBackgroundRenderer = Placeholder.Renderer(Placeholder.Child(go.transform, "TrashModeBackground", new Vector3(0f, 0f, -0.5f)), Placeholder.QuadMesh());
        can.trashModeBackgroundRenderer.gameObject.SetActive(false);
        can.normalModeBackgroundRenderer = Placeholder.Renderer(Placeholder.Child(go.transform, "NormalModeBackground", new Vector3(0f, 0f, -0.5f)), Placeholder.QuadMesh());
        can.highlightRenderer = Placeholder.Renderer(Placeholder.Child(go.transform, "Highlight"), Placeholder.QuadMesh());

        // Bottom-left corner of the closed tray camera's view, inside the tray area.
        ViewportAnchor3D anchor = go.AddComponent<ViewportAnchor3D>();
        anchor.ViewportCamera = trayCamera;
        anchor.XAnchor = 0;
        anchor.YAnchor = 0;
        anchor.dist = 3.5f;
        anchor.Anchor = new Vector2(0.6f, -0.75f);
        return can;
    }

    static ParticleSystem CondimentParticlesPrefab()
    {
        GameObject go = new GameObject("CondimentParticles");
        ParticleSystem particles = go.AddComponent<ParticleSystem>();
        go.AddComponent<ParticleSystemRenderer>().sharedMaterial = Placeholder.Material("CondimentParticle");
        go.AddComponent<CondimentCollisionDetection>().particles = particles;
        // Emitted only by CondimentsTray.Emit, in world space where it is aimed; each particle that hits a food dies and
        // reports the hit (CondimentCollisionDetection.OnParticleCollision).
        ParticleSystem.MainModule main = particles.main;
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        main.startSizeMultiplier = 0.05f;
        main.startLifetimeMultiplier = 1f;
        ParticleSystem.EmissionModule emission = particles.emission;
        emission.rateOverTimeMultiplier = 0f;
        ParticleSystem.CollisionModule collision = particles.collision;
        collision.enabled = true;
        collision.collidesWith = LayerMask.GetMask("Food");
        collision.lifetimeLossMultiplier = 1f;
        collision.sendCollisionMessages = true;
        // A particle entering one of the station's particle colliders (CondimentsTray.Emit sets them) is reported
        // (CondimentCollisionDetection.OnParticleTrigger) and goes on.
        ParticleSystem.TriggerModule trigger = particles.trigger;
        trigger.enter = ParticleSystemOverlapAction.Callback;
        trigger.inside = ParticleSystemOverlapAction.Ignore;
        Host.MakePrefab(go);
        return particles;
    }

    static void TrayCondiment(Transform parent, Condiment.CondimentType type, Vector3 position, ParticleSystem particlesPrefab)
    {
        GameObject go = Placeholder.Child(parent, type.ToString(), position);
        Transform moveRotate = Placeholder.Child(go.transform, "MoveRotatePivot").transform;
        Transform scale = Placeholder.Child(moveRotate, "ScalePivot").transform;
        GameObject mesh = Placeholder.Child(scale, "Mesh", new Vector3(0f, 0.25f, 0f));
        Placeholder.Renderer(mesh).transform.localScale = new Vector3(0.3f, 0.5f, 0.3f);
        Transform shake = Placeholder.Child(go.transform, "ShakeRotation").transform;
        shake.localRotation = Quaternion.Euler(0f, 0f, 180f);
        Transform pickUp = Placeholder.Child(go.transform, "PickUpRotation").transform;
        pickUp.localRotation = Quaternion.Euler(0f, 0f, 30f);

        Condiment condiment = go.AddComponent<Condiment>();
        condiment.type = type;
        condiment.touchCollider = mesh.AddComponent<BoxCollider>();
        condiment.moveRotatePivot = moveRotate;
        condiment.scalePivot = scale;
        condiment.shakeRotation = shake;
        condiment.pickUpRotation = pickUp;
        condiment.particles.particleSystemPrefab = particlesPrefab;
        condiment.particles.color = Color.white;
        condiment.particles.emitCount.type = MutableValueType.Int;
        condiment.particles.emitCount.intValue = 10;
        condiment.particles.emitSpeed.type = MutableValueType.Float;
        condiment.particles.emitSpeed.floatValue = 1f;
        condiment.particles.emitRadius = 0.05f;
        // What one particle hit adds to a food, after the condiment's kind.
        FoodEffect effect = type == Condiment.CondimentType.Pepper || type == Condiment.CondimentType.Wasabi ? FoodEffect.Spicy
            : type == Condiment.CondimentType.Lemon || type == Condiment.CondimentType.Ketchup ? FoodEffect.Sour : FoodEffect.Salt;
        condiment.foodAffectances = new[] { new FoodAffectance { foodEffect = effect, amount = 0.5f } };
    }

    static void BuildFridge(RestaurantBuild b)
    {
        GameObject stationGo = Placeholder.Child(b.root.transform, "FridgeStation", FridgeStationPosition);
        Station station = stationGo.AddComponent<Station>();
        // The main camera lands on cameraSetup and looks along local +z (world -z) at the boxes 4 units ahead.
        Transform view = MainStation(station, StationType.Fridge);
        // Tray food released over the fridge goes back into its box instead of into the scene.
        station.foodCanBeSpawned = false;
        b.fridgeStation = station;
        b.mainStations.Add(station);

        // The fridge's tool: grabbing food is the FoodSpawner tool; the box manager refills on entry.
        b.foodSpawnerTool = stationGo.AddComponent<ToolFoodSpawner>();
        b.foodSpawnerTool.type = ToolType.FoodSpawner;
        b.foodSpawnerTool.interactionPlane = station.physicsPlaneTransform;
        b.foodBoxManager = stationGo.AddComponent<FoodBoxManager>();

        GameObject fridgeGo = Placeholder.Child(view, "Fridge");
        Fridge fridge = fridgeGo.AddComponent<Fridge>();
        fridge.tool = ToolType.FoodSpawner;
        BoxCollider fridgeTouch = Placeholder.Child<BoxCollider>(fridgeGo.transform, "TouchCollider", new Vector3(0f, 0f, -1f));
        fridgeTouch.size = new Vector3(5f, 3.5f, 0.2f);
        fridge.touchCollider = fridgeTouch;
        station.selectedToolGUI = fridge;
        b.fridge = fridge;
        b.game.fridge = fridge;

        // Door glass starts open (-75 degrees about x), as the fridge code assumes.
        fridge.doorGlassPivot = Placeholder.Child(fridgeGo.transform, "DoorGlassPivot", new Vector3(0f, 1.8f, -1.3f)).transform;
        fridge.doorGlassPivot.localEulerAngles = new Vector3(-75f, 0f, 0f);
        Placeholder.Renderer(Placeholder.Child(fridge.doorGlassPivot, "Glass", new Vector3(0f, -1.8f, 0f)), Placeholder.QuadMesh()).transform.localScale = new Vector3(5f, 3.6f, 1f);
        fridge.extraAnimationPivot = Placeholder.Child(fridgeGo.transform, "ExtraAnimationPivot").transform;
        fridge.rotationPivot = Placeholder.Child(fridge.extraAnimationPivot, "RotationPivot").transform;
        fridge.fridgeWheel = Placeholder.Material("FridgeWheel");

        fridge.touchTopArea = Placeholder.Child<BoxCollider>(fridgeGo.transform, "TouchTopArea", new Vector3(0f, 1.5f, -1f));
        fridge.touchTopArea.size = new Vector3(4f, 1f, 0.2f);
        // Between the boxes and the open tray, which takes the touches over it (the lowest ~0.3 of the screen).
        fridge.touchBottomArea = Placeholder.Child<BoxCollider>(fridgeGo.transform, "TouchBottomArea", new Vector3(0f, -0.8f, -1f));
        fridge.touchBottomArea.size = new Vector3(4f, 0.6f, 0.2f);
        fridge.touchLeftWheelArea = FridgeWheel(fridgeGo.transform, "TouchLeftWheelArea", new Vector3(-2.7f, 0f, -1f));
        fridge.touchRightWheelArea = FridgeWheel(fridgeGo.transform, "TouchRightWheelArea", new Vector3(2.7f, 0f, -1f));

        // Both content sets; the filter keeps one by the vegan setting and the fridge builds its drum from it.
        VeganModeTransformFilter filter = Placeholder.Child<VeganModeTransformFilter>(fridgeGo.transform, "Contents");
        filter.nonVeganMode = FridgeRows(b, filter.transform, "NonVegan", FridgeNonVeganRows);
        filter.veganMode = FridgeRows(b, filter.transform, "Vegan", FridgeVeganRows);
        fridge.fridgeTypeFilter = filter;

        // A piece put back from the tray flies into its box over these curves (the time curve in seconds, the vertical hop
        // over the flight's 0..1, added to its height); empty, it would stay where it was dropped.
        NormalizedVector3AnimationCurve toBox = b.curves.food.lerpToBoxFromTrayTRSCurve;
        toBox.timeCurve = AnimationCurve.Linear(0f, 0f, 0.3f, 1f);
        toBox.x = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        toBox.y = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        toBox.z = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        b.curves.food.lerpToBoxFromTrayVerticalCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 0.2f), new Keyframe(1f, 0f));

        // The sign above the drum shows what the fridge holds: a fish, swapped for a leaf in vegan mode.
        MeshRenderer sign = Placeholder.Renderer(Placeholder.Child(fridgeGo.transform, "Sign", new Vector3(0f, 2.1f, 0f)), Placeholder.QuadMesh("FishSign"));
        VeganModeMeshFilter signFilter = sign.gameObject.AddComponent<VeganModeMeshFilter>();
        signFilter.targetMeshFilter = sign.GetComponent<MeshFilter>();
        signFilter.veganMesh = Placeholder.QuadMesh("LeafSign");
    }

    static MeshCollider FridgeWheel(Transform parent, string name, Vector3 position)
    {
        MeshCollider wheel = Placeholder.Child<MeshCollider>(parent, name, position);
        wheel.sharedMesh = Placeholder.CubeMesh("FridgeWheel");
        wheel.transform.localScale = new Vector3(0.4f, 3f, 0.4f);
        return wheel;
    }

    /// <summary>A set of rows, each of three compartments holding a box of three pieces. Rows wait at the back of the
    /// drum (180 degrees) until the fridge brings them round.</summary>
    static Transform FridgeRows(RestaurantBuild b, Transform parent, string name, FoodType[][] rows)
    {
        Transform set = Placeholder.Child(parent, name).transform;
        for (int r = 0; r < rows.Length; r++)
        {
            GameObject rowGo = Placeholder.Child(set, "FridgeRow" + r);
            rowGo.transform.localRotation = Quaternion.AngleAxis(180f, Vector3.right);
            FridgeRow row = rowGo.AddComponent<FridgeRow>();
            row.height = 2;
            for (int c = 0; c < rows[r].Length; c++)
            {
                FoodType type = rows[r][c];
                GameObject compartmentGo = Placeholder.Child(rowGo.transform, "Compartment" + c, new Vector3(-1.5f + c * 1.5f, 0f, -1f));
                FridgeCompartment compartment = compartmentGo.AddComponent<FridgeCompartment>();
                compartment.boxCollider = compartmentGo.AddComponent<BoxCollider>();
                compartment.boxCollider.size = new Vector3(1.3f, 0.8f, 0.8f);
                compartmentGo.layer = LayerMask.NameToLayer("FoodBox");
                GameObject boxGo = Placeholder.Child(compartmentGo.transform, "FoodBox_" + type);
                for (int p = 0; p < 3; p++)
                {
                    GameObject piece = Placeholder.Child(boxGo.transform, type + "_" + p, new Vector3(-0.35f + p * 0.35f, 0f, 0.1f * p));
                    Placeholder.Renderer(piece, b.Blueprint(type).DisplayMesh);
                    piece.transform.localScale = Vector3.one * 0.25f;
                    piece.AddComponent<FoodLoader>().foodBlueprint = b.Blueprint(type);
                }
                boxGo.AddComponent<FoodBox>();
            }
        }
        return set;
    }
}

public partial class RestaurantBuild
{
    public TrayManager trayManager;
    public Fridge fridge;
    public Station fridgeStation;
    public ToolFoodSpawner foodSpawnerTool;
    public FoodBoxManager foodBoxManager;
}
