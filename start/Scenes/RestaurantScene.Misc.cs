// The restaurant builder's radio, debug menu and the remaining props: the radio on the FoodPreparation counter (a
// ToolGUI with its ToolRadio), the beat markers of the radio's music, the developer's debug HUD, and decoration no code
// references (a pulsing lantern glow, a blob shadow under the daruma, a GUI badge over the clock, a corner anchor, the
// table colour every shader reads).
// Reads from the other parts: b.root, b.curves, b.restaurantAudio, b.mainCamera, b.guiCamera, b.magicBackgroundWall,
// b.hotPlateStation.
using UnityEngine;
using UnityEngine.UI;

public static partial class RestaurantScene
{
    /// <summary>The radio at the back right of the FoodPreparation counter, built in the station's view space (t).</summary>
    static RadioGUI BuildRadio(RestaurantBuild b, Transform t)
    {
        ToolRadio tool = Placeholder.Child<ToolRadio>(t, "ToolRadio");
        tool.type = ToolType.Radio;

        RadioGUI radio = Placeholder.Child<RadioGUI>(t, "Radio", new Vector3(0.8f, 0.45f, -0.1f));
        radio.tool = ToolType.Radio;
        radio.musicPlayerPrefab = StartScene.MusicPlayerPrefab();

        // What hides when music is off: the body, dial, knobs, speaker and the touch collider.
        Transform group = Node(radio.transform, "RadioGroup");
        radio.radioGroupGameObject = group.gameObject;
        Visual(group, "Body", Vector3.zero, new Vector3(0.3f, 0.2f, 0.12f));
        radio.touchCollider = Box(group, "TouchCollider", Vector3.zero, new Vector3(0.32f, 0.24f, 0.15f));
        radio.speakerTransform = Visual(group, "Speaker", new Vector3(-0.07f, 0f, -0.065f), new Vector3(0.1f, 0.1f, 0.01f)).transform;
        radio.channelTransform = Visual(group, "Channel", new Vector3(0.05f, 0.06f, -0.065f), new Vector3(0.005f, 0.04f, 0.01f)).transform;
        radio.wheelSideTransform = Visual(group, "WheelSide", new Vector3(0.16f, 0f, 0f), new Vector3(0.02f, 0.06f, 0.06f)).transform;
        radio.wheelFrontTransform = Visual(group, "WheelFront", new Vector3(0.08f, -0.05f, -0.065f), new Vector3(0.04f, 0.04f, 0.01f)).transform;
        radio.noteParticles = Particles(radio.transform, "NoteParticles");
        // No stream of its own: the radio emits a note on the music's beats.
        ParticleSystem.EmissionModule notes = radio.noteParticles.emission;
        notes.enabled = false;
        radio.stationMinMax = new Vector2(0f, 0.1f);
        radio.volumeMinMax = new Vector2(0f, 120f);

        radio.animationRef = AnimationWith(group.gameObject, "RadioIdle", "RadioTouchIn", "RadioTouchOut", "RadioTouchOverRelease");
        radio.idleAnimationClip = radio.animationRef.GetClip("RadioIdle");
        radio.touchInAnimationClip = radio.animationRef.GetClip("RadioTouchIn");
        radio.touchOutAnimationClip = radio.animationRef.GetClip("RadioTouchOut");
        radio.touchOverReleaseAnimationClip = radio.animationRef.GetClip("RadioTouchOverRelease");

        // The dial and knobs tween over this curve's own length; an empty curve has no length, so they would never move.
        b.curves.radio.frequencyDisplayCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        // The radio's music marks its beats (120 bpm: every half second) for the speaker and the notes.
        foreach (MusicItem item in b.restaurantAudio.musicList.music)
        {
            if (item.clip != null && item.markerData == null)
            {
                item.markerData = BeatMarkers(item.clip, 120f);
            }
        }
        return radio;
    }

    static AudioMarkerData BeatMarkers(AudioClip clip, float bpm)
    {
        AudioMarkerData data = ScriptableObject.CreateInstance<AudioMarkerData>();
        data.name = clip.name + "_markers";
        data.bpm = bpm;
        int step = Mathf.RoundToInt(clip.frequency * 60f / bpm);
        data.markers = new int[clip.samples / step];
        for (int i = 0; i < data.markers.Length; i++)
        {
            data.markers[i] = i * step;
        }
        return data;
    }

    /// <summary>The developer's debug menu: DebugGUI (made first: DebugManager's Awake adds its buttons through it),
    /// DebugManager, the hidden HUD with its panel group, the FPS counter and logger, and the widget prefabs.</summary>
    static DebugManager BuildDebugMenu(RestaurantBuild b)
    {
        GameObject root = Placeholder.Child(b.root.transform, "Debug");
        DebugGUI gui = root.AddComponent<DebugGUI>();
        DebugManager manager = root.AddComponent<DebugManager>();

        manager.HUD = Placeholder.Child(root.transform, "HUD");
        Transform panels = Node(manager.HUD.transform, "Panels");
        gui.panelGroup = Placeholder.Child<GridLayoutGroup>(panels, "PanelGroup");
        manager.FPSCounter = Placeholder.Child(root.transform, "FPSCounter");
        manager.FPSCounter.SetActive(false);
        manager.Logger = Placeholder.Child(root.transform, "Logger");
        manager.Logger.SetActive(false);

        gui.button = Widget<Button>("Button").GetComponent<Button>();
        gui.toggle = Widget<Toggle>("Toggle");
        gui.slider = Widget<Slider>("Slider");
        gui.dropdown = Widget<Dropdown>("Dropdown");
        gui.panel = Widget<GridLayoutGroup>("Panel");
        gui.text = Host.MakePrefab(new GameObject("Text"));
        gui.text.AddComponent<Text>();
        gui.separator = Host.MakePrefab(new GameObject("Separator"));
        return manager;
    }

    /// <summary>A widget prefab: the control on its root and a label Text child.</summary>
    static GameObject Widget<T>(string name) where T : Component
    {
        GameObject go = new GameObject(name);
        GameObject label = Placeholder.Child(go.transform, "Label");
        Host.MakePrefab(go);
        go.AddComponent<T>();
        label.AddComponent<Text>();
        return go;
    }

    /// <summary>Decoration no code references: a pulsing glow on the back wall's lantern, a blob shadow under the
    /// daruma, a GUI badge that follows the clock on screen, a badge anchored to the GUI view's top-right corner, and
    /// the RenderingManager that makes the table material's colour tweak a global shader colour.</summary>
    static void BuildMiscProps(RestaurantBuild b)
    {
        Transform wall = b.magicBackgroundWall.transform;
        GameObject lantern = Placeholder.Child(wall, "Lantern", new Vector3(3f, 1.2f, 0.2f));
        lantern.transform.localScale = new Vector3(0.4f, 0.6f, 0.4f);
        SinUpdateMaterialFloat glow = lantern.AddComponent<SinUpdateMaterialFloat>();
        glow.renderer = Placeholder.Renderer(lantern);
        glow.renderers = new Renderer[0];
        glow.propertyName = "_Glow";
        glow.minMaxValues = new Vector2(0.5f, 1f);

        Transform daruma = wall.Find("Daruma");
        if (daruma != null)
        {
            GameObject blob = Placeholder.Child(b.root.transform, "DarumaShadow", daruma.position + new Vector3(0f, -0.3f, 0.2f));
            blob.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            blob.transform.localScale = new Vector3(0.3f, 0.3f, 1f);
            Placeholder.Renderer(blob, Placeholder.QuadMesh("DarumaShadow"));
            blob.AddComponent<SimpleShadow>().target = daruma;
        }

        Transform clock = wall.Find("Clock");
        if (clock != null)
        {
            MeshRenderer face = clock.GetComponent<MeshRenderer>();
            if (face == null)
            {
                face = Placeholder.Renderer(clock.gameObject, Placeholder.QuadMesh("ClockFace"));
            }
            GameObject badge = Placeholder.Child(b.guiCamera.transform, "ClockBadge", new Vector3(0f, 0f, 10f));
            badge.layer = LayerMask.NameToLayer("UI");
            FollowCamera follow = badge.AddComponent<FollowCamera>();
            follow.baseCamera = b.guiCamera;
            follow.targetCamera = b.mainCamera;
            follow.baseRenderer = Placeholder.Renderer(badge, Placeholder.QuadMesh("ClockBadge"));
            follow.targetRenderer = face;
        }

        GameObject corner = Placeholder.Child(b.guiCamera.transform, "CornerBadge", new Vector3(0f, 0f, 10f));
        corner.layer = LayerMask.NameToLayer("UI");
        Placeholder.Renderer(corner, Placeholder.QuadMesh("CornerBadge"));
        ViewportAnchor anchor = corner.AddComponent<ViewportAnchor>();
        anchor.ViewportCamera = b.guiCamera;
        anchor.XAnchor = 2;
        anchor.YAnchor = 2;
        anchor.Anchor = new Vector2(-0.5f, -0.5f);

        RenderingManager rendering = Placeholder.Child<RenderingManager>(b.root.transform, "RenderingManager");
        rendering.tableMaterial = ((FryingStation)b.hotPlateStation).tableRenderer.sharedMaterial;
        rendering.tableMaterial.SetColor("_ColorTweak", Color.white);
    }
}
