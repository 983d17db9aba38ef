/*
 * Owns the restaurant's stations and station groups: it picks the current station and the visible
 * group, and drives fade-and-zoom transitions between stations. Init collects stations and caches
 * managers. LateSetup selects the starting station, applies limits and enters the restaurant. Tick
 * finishes a transition or the exit once the fade quad stops fading. Select enables the matching
 * group, updates the GUI, tray and wall, and aims station dragging at the new station. OnTouch
 * claims the first fresh press for tool selection or dragging and keeps it in _touch until
 * release, possibly handing it to the tool manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class StationManager : MasterBehaviour
{
    [EnumMask(typeof(StationType))] public int stationsInKidsTest;

    [Header("Configuration")] public StationType startingStation;

    [Header("Stations")] public Station[] stations;
    public StationGroup[] stationGroups;

    /// <summary>
    /// _exitRestaurant blocks touch handling and makes Tick load the start scene once the fade
    /// ends. _enteredRestaurant gates touch handling and station start and update.
    /// </summary>
    private bool _exitRestaurant = false;
    private bool _enteredRestaurant = false;

    private bool _isTransitioning = false;
    private bool _isStationLocked = false;
    private bool _isZoomingIn = false;

    /// <summary>
    /// Holds the target station between TransitionTo and FinishTransitionAfterFade.
    /// _transitionPivot is the zoom target, reused to aim the camera when coming back out.
    /// </summary>
    private StationType _transitionStation = StationType.None;
    private Transform _transitionPivot;

    /// <summary>
    /// The single touch this manager owns; null means a new press may be claimed.
    /// </summary>
    private STTouch _touch;

    public Station station { get; private set; }
    public StationType type => station != null ? station.type : StationType.None;
    public StationGroup stationGroup { get; private set; }
    public Station prevStation { get; private set; }
    public StationDragging stationDragging;
    /// <summary>
    /// Time of the last hover-driven station change, used to limit such changes to one per 0.2 s.
    /// </summary>
    private float _lastStationChangeDueToTouchHoveringTime = 0;

    public override void Init()
    {
        stationDragging = InitSubComponent(ref stationDragging);
        if (Application.isPlaying)
        {
            // Falls back to every Station in the scene when none were assigned in the inspector.
            if (stations == null || stations.Length == 0)
                HookStationsAutomatically();

            // arrayIndex is the position inside the initial stations array, in array order.
            for (int i = 0; i < stations.Length; i++)
                stations[i].arrayIndex = i;

            // Dragging limits come from the full stations array, before any Select narrows it to
            // one group's stations.
            stationDragging.SetDraggingLimitations(stations);
            _toolManager = Game.Instance.toolManager;
            _trayManager = Game.Instance.trayManager;
            _guiManager = Game.Instance.guiManager;
            _audio = AudioHub.restaurant.general;
        }
    }

    public override void Setup()
    {
        SimplyTouch.Instance.AddTouchDelegate(OnTouch, STTouchPriority.STATION);
    }

    public override void LateSetup()
    {
        base.LateSetup();
        // Select runs before the limits are applied and may replace stations with a group's array.
        // GetStation also searches the groups, so grouped stations still receive their limits.
        Select(startingStation);

        StationLimitsHub limitsHub = Game.Instance.limitsHub;
        for (int i = 0; i < limitsHub.stationLimits.Length; i++)
        {
            StationLimitsHub.StationLimit limit = limitsHub.stationLimits[i];

            // Limits naming a station that is not found are skipped.
            Station station = GetStation(limit.station);
            if (station != null)
            {
                station.sceneFoodAreaLimit = limit.maxSceneFoodAreaCoverage;
                station.sceneFoodCountLimit = limit.maxSceneFoodCount;
            }
        }

        // With stations present, EnterRestaurant sets the entered flag and starts the current
        // station; otherwise the component is disabled.
        if (stations.Length == 0 || stations == null)
            enabled = false;
        else
            EnterRestaurant();
    }

    private void HookStationsAutomatically()
    {
        // If startingStation was left at None, the first found station becomes the start.
        stations = FindObjectsOfType<Station>();
        if (stations.Length > 0 && startingStation == StationType.None)
            startingStation = stations[0].type;
    }

    /// <summary>
    /// Splits stations by setupType. SubStation entries go to group 1. Every other station goes
    /// into group 0 and becomes the stations array, because defaultStations refers to the same list
    /// as mainStations. Requires at least two stationGroups.
    /// </summary>
    public void SetStationSetup()
    {
        List<Station> mainStations = new List<Station>();
        List<Station> substation = new List<Station>();
        List<Station> defaultStations = mainStations;

        for (int i = 0; i < stations.Length; i++)
        {
            Station station = stations[i];
            switch (station.setupType)
            {
                case StationSetupType.MainStation:
                    mainStations.Add(station);
                    break;
                case StationSetupType.SubStation:
                    substation.Add(station);
                    break;
                default:
                    defaultStations.Add(station);
                    break;
            }
        }

        stationGroups[1].SetStations(substation.ToArray());

        stations = mainStations.ToArray();
        stationGroups[0].SetStations(stations);
    }

    /// <summary>
    /// While locked, Select returns at once, including the Select made when a transition finishes.
    /// </summary>
    public void LockStationChange()
    {
        _isStationLocked = true;
    }

    public void UnlockStationChange()
    {
        _isStationLocked = false;
    }

    public void Select(StationType stationType, bool animateTransition = true)
    {
        // FinishTransitionAfterFade clears _isTransitioning before calling Select, so its own call
        // is not rejected here.
        if (_isTransitioning || _isStationLocked) return;
        /**
         * IF there ARE tools being held, the next release wont take place, because the player task ends here and the station is changing
         */
        SimplyTouch.Instance.ReleaseAll(true);
        // The old station is ended only if it had started and a different type is selected, so
        // reselecting the same type keeps it running.
        if (station != null)
        {
            if (station.stationStarted && station.type != stationType)
                OnStationEnd();
        }

        StationGroup prevStationGroup = null;
        StationType prevStationType = StationType.None;

        // prevStation changes only on a real type change, so reselecting keeps the history
        // TransitionToPreviousStation relies on.
        if (station != null)
        {
            prevStationType = station.type;
            if (prevStationType != stationType)
            {
                prevStation = station;
                prevStationGroup = StationTypeToStationGroup(station.type);
            }
        }

        // Only the group containing the new station stays enabled; the others are switched off
        // station by station through SetEnabled. The stations array then becomes that group's
        // stations, so delta navigation stays inside the group.
        StationGroup stationGroup = StationTypeToStationGroup(stationType);
        if (stationGroup != null)
        {
            for (int i = 0; i < stationGroups.Length; i++)
            {
                StationGroup group = stationGroups[i];
                group.SetEnabled(group == stationGroup, stationType);
            }

            stations = stationGroup.stations;
        }

        // For groups without a back button the background wall is extended. The back wall extends
        // when the previous group was absent or also had no back button. The ingredients wall
        // extends only for FoodPreparation.
        if (stationGroup != null && !stationGroup.showBackButton)
        {
            var extendBackWall = prevStationGroup == null || !prevStationGroup.showBackButton;
            var extendIngredientsWall = stationType == StationType.FoodPreparation;
            Game.Instance.magicBackgroundWall.ExtendWall(extendIngredientsWall, extendBackWall);
        }

        // Searches the narrowed stations array first, then every group.
        station = StationTypeToStation(stationType);

        _trayManager.ShowTrayButton(station.showTrayButton);

        this.stationGroup = stationGroup;
        if (stationGroup != null)
        {
            _guiManager.SetBackButtonEnabled(stationGroup.showBackButton);
            _guiManager.SetNavigationBarEnabled(stationGroup.navigationBarEnabled);
            // Dragging between stations is allowed only in groups without a back button.
            _isDraggingEnabled = !stationGroup.showBackButton;
        }

        if (station != null)
        {
            stationDragging.SetDraggingTargetFromStation(station, animateTransition);

            // Fires only when the type actually changed, not on reselecting.
            if (onStationSelect != null && prevStationType != stationType)
                onStationSelect();

            Game.Instance.foodManager.SetPhysicsConfiguration(station);
        }
    }

    /// <summary>
    /// With no history, falls back to FoodPreparation and takes the pivot from the select-station
    /// tool leading to the current station, so the zoom out heads toward it. If food remains in the
    /// scene after starting the zoom out, tools are deselected and the food moves onto an opened
    /// tray, focusing the leftmost used plate.
    /// </summary>
    public void TransitionToPreviousStation()
    {
        if (prevStation == null)
        {
            prevStation = StationTypeToStation(StationType.FoodPreparation);

            var newFoodPreparation = prevStation as FoodPreparationStation;
            var selectStation = newFoodPreparation.StationTypeToSelectStationTool(station.type);
            if (selectStation != null)
                _transitionPivot = selectStation.zoomTargetPivot;
        }

        SimplyTouch.Instance.ReleaseAll(true);
        TransitionTo(prevStation.type, null, false);

        if (Game.Instance.foodManager.sceneFoods.Count > 0)
        {
            _toolManager.SelectTool(ToolType.None);
            if (!_trayManager.IsOpen())
                _trayManager.Open();
            Game.Instance.foodManager.MoveFoodToTray();
            _trayManager.FocusMostLeftUsedPlate();
        }
    }

    /// <summary>
    /// Vertical-view stations get no vertical offset. The others drop the camera by 0.3 when
    /// zooming in or 0.5 when zooming out, with 0.5 forward in both cases.
    /// </summary>
    private Vector3 GetCameraOffset(bool zoomingIn)
    {
        if (station.HasVerticalView())
            return new Vector3(0, 0, 0.5f);
        return new Vector3(0, zoomingIn ? -0.3f : -0.5f, 0.5f);
    }

    /// <summary>
    /// First half of a transition: notifies the station, plays a sound, fades to the target's
    /// colour, starts the zoom and deactivates touch input. Tick calls FinishTransitionAfterFade
    /// once the fade ends. Calls made during a transition are ignored.
    /// </summary>
    public void TransitionTo(StationType stationType, Transform targetTransform, bool zoomIn = true)
    {
        if (_isTransitioning) return;

        this._isTransitioning = true;
        this._isZoomingIn = zoomIn;

        if (zoomIn)
        {
            station.OnStationTransitionIn();
            AudioManager.PlayEffect(_audio.cameraTransitionIn);
        }

        else
        {
            station.OnStationTransitionOut();
            AudioManager.PlayEffect(_audio.cameraTransitionOut);
        }

        Vector3 offset;

        // Zooming in needs a non-null targetTransform, which is stored as the pivot. Zooming out
        // uses a fixed offset and leaves _transitionPivot unchanged.
        if (zoomIn)
        {
            this._transitionPivot = targetTransform;
            offset = targetTransform.position - Game.Instance.cameraManager.mainCamera.transform.position;
        }
        else
        {
            offset = GetCameraOffset(false);
        }

        this._transitionStation = stationType;

        _guiManager.fadeQuad.FadeInColor(Game.Instance.transitionsHub.GetStationColor(stationType), false);

        Game.Instance.cameraManager.ZoomTo(offset, zoomIn);

        if (onStationTransition != null)
            onStationTransition();

        SimplyTouch.Instance.Deactivate();
    }

    public bool IsTransitioning()
    {
        return _isTransitioning;
    }

    /// <summary>
    /// Runs after the fade-in has finished, so collection, asset unloading and the station switch
    /// happen while the screen shows the fade colour.
    /// </summary>
    private void FinishTransitionAfterFade()
    {
        _isTransitioning = false;

        GC.Collect();
        Resources.UnloadUnusedAssets();

        _guiManager.fadeQuad.FadeOutColor(FadeQuad.lastFadeColor, true, false);
        ShadowManager.FinishFreeingAnimations();
        // The dragging target is set without animation here.
        Select(_transitionStation, false);

        // Arriving at a substation with food in the scene closes the tray.
        if (station.setupType == StationSetupType.SubStation)
        {
            if (Game.Instance.foodManager.sceneFoods.Count > 0)
                _trayManager.Close(false, false);
        }

        Vector3 offset;
        // The camera comes from the opposite side. After a zoom in it starts from the station
        // offset. After a zoom out it starts from the pivot, with the offset clamped to 0.8 units,
        // so a 2-unit offset becomes 0.8 in the same direction.
        if (_isZoomingIn)
        {
            offset = GetCameraOffset(_isZoomingIn);
        }
        else
        {
            offset = _transitionPivot.position - Game.Instance.cameraManager.mainCamera.transform.position;
            offset = Vector3.ClampMagnitude(offset, 0.8f);
        }

        Game.Instance.cameraManager.ZoomFrom(offset, _isZoomingIn, false);

        _transitionStation = StationType.None;

        SimplyTouch.Instance.Reactivate();
    }

    private StationGroup StationTypeToStationGroup(StationType stationType)
    {
        if (stationType != StationType.None)
        {
            for (int i = 0; i < stationGroups.Length; i++)
            {
                StationGroup stationGroup = stationGroups[i];
                for (int j = 0; j < stationGroup.stations.Length; j++)
                {
                    Station station = stationGroup.stations[j];
                    if (station.type == stationType)
                        return stationGroup;
                }
            }
        }

        return null;
    }

    private Station StationTypeToStation(StationType stationType)
    {
        for (int i = 0; i < stations.Length; i++)
            if (stations[i].type == stationType)
                return stations[i];

        for (int i = 0; i < stationGroups.Length; i++)
        {
            StationGroup stationGroup = stationGroups[i];
            for (int j = 0; j < stationGroup.stations.Length; j++)
            {
                Station station = stationGroup.stations[j];
                if (station.type == stationType)
                    return station;
            }
        }

        return null;
    }

    /// <summary>
    /// Exit takes precedence over a transition, and each waits for the fade quad to stop fading.
    /// </summary>
    public override void Tick()
    {
        if (_exitRestaurant)
        {
            if (!_guiManager.fadeQuad.IsFading())
            {
                Game.Instance.LoadStartScene();
            }
        }
        else if (_isTransitioning)
        {
            if (!_guiManager.fadeQuad.IsFading())
            {
                FinishTransitionAfterFade();
            }
        }
    }

    /// <summary>
    /// Accepts a touch from a station only when none is owned, and starts dragging at normal
    /// sensitivity.
    /// </summary>
    public void PassTouchFromStation(STTouch touch)
    {
        if (_touch == null)
        {
            _touch = touch;
            OnTouchStart(touch, false);
        }
    }

    public void PressLeftButton()
    {
        SelectStationWithDeltaIndex(-1);
    }
    

    /// <summary>
    /// Touches on the left half of the screen step back one station, on the right half forward.
    /// </summary>
    public void SelectStationFromHoveringTouch(STTouch touch, float speedFactor = 1f)
    {
        if (Time.time - _lastStationChangeDueToTouchHoveringTime > 0.2f)
        {
            _lastStationChangeDueToTouchHoveringTime = Time.time;
            SelectStationWithDeltaIndex(touch.Position.x < Screen.width * 0.5f ? -1 : 1, speedFactor);
        }
    }

    /// <summary>
    /// Steps within the current stations array, clamped to its ends, so index 0 with -1 stays at 0.
    /// If the current station is missing, IndexOf gives -1 and +1 selects index 0. From the Door a
    /// forward step becomes 2.
    /// </summary>
    public void SelectStationWithDeltaIndex(int deltaIndex, float speedFactor = 1f)
    {
        stationDragging.speedFactor = 1f;
        if (stations != null && station != null)
        {
            if (station.type == StationType.Door)
                if (deltaIndex == 1)
                    deltaIndex = 2;

            Station newStation = stations[Mathf.Clamp(Array.IndexOf(stations, station) + deltaIndex, 0, stations.Length - 1)];
            if (newStation != null)
                Select(newStation.type);
        }
    }

    public void DisableStationDragging()
    {
        stationDragging.slideCanStartDragging = false;
    }

    /// <summary>
    /// Runs once: deselects tools, fades to the title colour, fades out music, stops touch input
    /// and ends the station. Tick loads the start scene after the fade.
    /// </summary>
    public void ExitRestaurant()
    {
        if (_exitRestaurant) return;

        this._exitRestaurant = true;
        _toolManager.SelectTool(ToolType.None);
        _guiManager.fadeQuad.FadeInColor(Game.Instance.transitionsHub.toTitlefromRestaurantColor, false);

        MusicPlayer.Instance.FadeOutAndStopCurrentSong(1f);
        SimplyTouch.Instance.Deactivate();

        OnStationEnd();
    }

    public void EnterRestaurant()
    {
        this._enteredRestaurant = true;
        OnStationStart();
    }

    public bool IsExitingRestaurant()
    {
        return _exitRestaurant;
    }
    
    /// <summary>
    /// Set while an owned press may still become either a station drag or a tool touch. Cleared
    /// once dragging takes over or the touch reaches a tool.
    /// </summary>
    private bool _waitingToDecideIfPressOnStationIsDraggedToScreen;

    public void StartWaitToPassTouchToTool()
    {
        _waitingToDecideIfPressOnStationIsDraggedToScreen = true;
    }

    /// <summary>
    /// While not dragging, the touch goes to the tool manager as soon as it is interested. Handing
    /// it over also frees _touch, so dragging stops receiving it.
    /// </summary>
    private void UpdateWaitToPassTouchToTool(STTouch touch)
    {
        if (!stationDragging.IsDragging())
        {
            if (_toolManager.IsInterestedInReceivingTouchFromStation(touch))
            {
                _toolManager.PassTouchFromStation(touch);
                stationDragging.PassedTouchToStation();
                StopWaitToPassTouchToTool();
            }
        }
        else
        {
            _waitingToDecideIfPressOnStationIsDraggedToScreen = false;
        }
    }

    private void StopWaitToPassTouchToTool()
    {
        _touch = null;
        _waitingToDecideIfPressOnStationIsDraggedToScreen = false;
    }

    private void StationDraggingTookedTouch()
    {
        _waitingToDecideIfPressOnStationIsDraggedToScreen = false;
    }

    /// <summary>
    /// True within the outer 5% of each side, for example x &lt; 54 or x &gt; 1026 on a 1080-wide
    /// screen.
    /// </summary>
    public bool IsScreenPositionOverBorder(Vector3 screenPos)
    {
        return screenPos.x < Screen.width * 0.05f || screenPos.x > Screen.width * 0.95f;
    }

    private bool _isDraggingEnabled = true;

    /// <summary>
    /// Ignores input before entering and after exiting. With no owned touch, it scans for the first
    /// unused press, which the station may claim to select a tool and dragging may claim too. A
    /// held owned touch updates dragging. Any other state releases it to the station and dragging,
    /// then frees it.
    /// </summary>
    private void OnTouch(List<STTouch> touches)
    {
        if (_exitRestaurant || !_enteredRestaurant)
            return;

        if (_touch == null)
        {
            for (int i = 0; i < touches.Count; i++)
            {
                STTouch touch = touches[i];

                if (touch.Used) continue;
                if (touch.State != STTouchState.Press) continue;

                Ray ray = touch.ToRay();

                bool deniedByZoomOut = false;
                if (station.SelectToolFromTouchRay(ray, touch, out deniedByZoomOut))
                {
                    _touch = touch;
                    _touch.Used = true;
                }

                if (_isDraggingEnabled && stationDragging.IsInterestedInTouch(touch))
                {
                    OnTouchStart(touch, deniedByZoomOut);
                    _touch = touch;
                    _touch.Used = true;
                }

                // Once a press is claimed the scan stops, so only one touch is owned.
                if (_touch != null)
                {
                    if (_touch.Used)
                        StartWaitToPassTouchToTool();
                    else
                        StopWaitToPassTouchToTool();
                    break;
                }
            }
        }
        else
        {
            if (_touch.State == STTouchState.Hold)
            {
                if (_waitingToDecideIfPressOnStationIsDraggedToScreen)
                    UpdateWaitToPassTouchToTool(_touch);

                // Checked again because the wait step may hand the touch to a tool and clear it.
                if (_touch != null)
                    OnTouchUpdate(_touch);
            }
            else
            {
                Ray ray = _touch.ToRay();
                station.ReleaseToolFromTouchRay(ray, _touch);
                OnTouchEnd(_touch);
                _touch = null;
            }
        }
    }

    /**
     * Only called when the player touches an station for the first time
     */
    private void OnTouchStart(STTouch touch, bool decreaseSensitivityToStartDrag)
    {
        stationDragging.OnTouchStart(touch, decreaseSensitivityToStartDrag);
    }

    private void OnTouchUpdate(STTouch touch)
    {
        stationDragging.OnTouchUpdate(touch);
    }

    private void OnTouchEnd(STTouch touch)
    {
        stationDragging.OnTouchEnd(touch);
    }

    /// <summary>
    /// Falls back to this object's z when no station is selected.
    /// </summary>
    public float GetInteractionPlaneZ()
    {
        if (station == null)
            return transform.position.z;
        return station.physicsPlaneTransform.position.z;
    }

    /// <summary>
    /// An upward offset applies when gravity's y magnitude exceeds 0.5; for example, -9.8 gives
    /// Vector3.up.
    /// </summary>
    public Vector3 GetInteractionOffset()
    {
        return Mathf.Abs(station.gravity.y) > .5f ? Vector3.up : Vector3.zero;
    }

    /// <summary>
    /// Does nothing until EnterRestaurant. A substation with no scene food opens the tray, and the
    /// entry is reported to Tracking.
    /// </summary>
    public void OnStationStart()
    {
        if (_enteredRestaurant)
        {
            if (station != null)
            {
                station.OnStationStart();

                if (station.setupType == StationSetupType.SubStation)
                {
                    if (Game.Instance.foodManager.sceneFoods.Count == 0)
                        _trayManager.Open(false, false);
                }
                
                Tracking.OnStationEnter(Game.Instance.stationManager.station.type);
            }
        }
    }

    /// <summary>
    /// Starts the current station on its first update if it has not started yet.
    /// </summary>
    public void OnStationUpdate()
    {
        if (_enteredRestaurant)
        {
            if (!station.stationStarted)
                station.OnStationStart();

            station.OnStationUpdate();
        }
    }

    public void OnStationEnd()
    {
        station.OnStationEnd();
    }

    /// <summary>
    /// Searches the current stations array first, then every group, returning the first match or
    /// null.
    /// </summary>
    public Station GetStation(StationType stationType)
    {
        for (int i = 0; i < stations.Length; i++)
        {
            Station station = stations[i];
            if (station.type == stationType)
                return station;
        }

        for (int i = 0; i < stationGroups.Length; i++)
        {
            for (int j = 0; j < stationGroups[i].stations.Length; j++)
            {
                Station station = stationGroups[i].stations[j];
                if (station.type == stationType)
                    return station;
            }
        }

        return null;
    }

    /// <summary>
    /// onStationTransition fires at the start of each TransitionTo; onStationSelect fires after a
    /// Select that changes type.
    /// </summary>
    public Utils.OnSomethingDelegate onStationTransition;
    public Utils.OnSomethingDelegate onStationSelect;

    private ToolManager _toolManager;
    private TrayManager _trayManager;
    private GUIManager _guiManager;
    private AudioHubRestaurant.RestaurantGeneral _audio;
}


/// <summary>
/// Set of stations shown together, with GUI settings that StationManager.Select applies.
/// </summary>
[Serializable]
public class StationGroup
{
    /// <summary>
    /// Starts true, so a first SetEnabled(false) deactivates the stations, while a first
    /// SetEnabled(true) without matchStation does nothing.
    /// </summary>
    private bool _isEnabled = true;

    [Header("Configuration")]
    public bool navigationBarEnabled;
    public bool showBackButton;

    [Tooltip("If checked, the food in the scene will be moved to the tray")]
    public bool moveFoodToTemporalTrayPlates;

    [Tooltip("If checked, only the selected station within the group will be enabled")]
    public bool matchStation;

    [NonSerialized]
    public Station[] stations = new Station[0];

    /// <summary>
    /// Acts when the enabled state changes, or on every call for an enabled group with matchStation;
    /// with matchStation only the station of the given type is activated.
    /// </summary>
    public void SetEnabled(bool enabled, StationType stationType)
    {
        if (_isEnabled != enabled || (enabled && matchStation))
        {
            for (int i = 0; i < stations.Length; i++)
            {
                Station station = stations[i];
                bool stationEnabled = enabled && (!matchStation || station.type == stationType);
                // Callbacks and SetActive run only when a station's active state actually changes.
                if (stationEnabled != station.gameObject.activeSelf)
                {
                    if (stationEnabled)
                        station.OnStationEnable();
                    else
                        station.OnStationDisable();

                    station.gameObject.SetActive(stationEnabled);
                }
            }

            _isEnabled = enabled;
        }
    }

    /// <summary>
    /// Keeps the given array itself and links each station back to this group.
    /// </summary>
    public void SetStations(Station[] stations)
    {
        this.stations = stations;
        for (int i = 0; i < stations.Length; i++)
            stations[i].stationGroup = this;
    }
}
