/*
 * Drives the food preparation station. Each tick it cycles a shared shader time on two materials.
 * It also closes an open tray shortly after the player arrives from a non-sub-station. While food
 * is being dragged, it tracks which child `ToolGUISelectStation` the touch ray passes over,
 * calling that tool's hover start, hover end and drop handlers. `SelectStation` moves the camera
 * to a chosen tool's station and sets where food spawns.
 */
using UnityEngine;

public class FoodPreparationStation : Station
{
    [Header("Rendering")]
    public Material toolMaterial;
    public Material fridgeWheelMaterial;

    int _toolMatCustomTimeID;
    float _shineTime;


    ToolGUISelectStation[] _stationSelection;

    ToolGUISelectStation _hoveredStation;
    ToolGUISelectStation _selectedStation;

    FoodDragger _hoveringDragger;
    FoodInstance _hoveringFood;
    STTouch _hoveringTouch;

    TrayManager _trayManager;
    /// <summary>
    /// -1 means no close is scheduled. A value of 0 or above is the countdown in seconds.
    /// </summary>
    float _checkTrayCloseTimer =  -1;

    public override void Setup()
    {
        base.Setup();
        _stationSelection = gameObject.GetComponentsInChildren<ToolGUISelectStation>();
        _trayManager = RootBehaviour<Game>.Instance.trayManager;

        _toolMatCustomTimeID = Shader.PropertyToID("_CustomTime");

        _stationManager.onStationSelect += OnStationSelect;
    }

    private void OnStationSelect()
    {
        _checkTrayCloseTimer = -1;

        // A delayed close is scheduled only when the manager is on FoodPreparation, the previous
        // station was not a sub-station, and the tray is open.
        if (_stationManager.prevStation != null && _stationManager.type == StationType.FoodPreparation && (_stationManager.prevStation.setupType != StationSetupType.SubStation))
        {
            if(_trayManager.IsOpen())
            {
                _checkTrayCloseTimer = 0.15f; 
            }
        }
    }

    public override void Unsetup()
    {
        toolMaterial.SetFloat(_toolMatCustomTimeID, 0);
        fridgeWheelMaterial.SetFloat(_toolMatCustomTimeID, 0);
    }

    public override void Tick()
    {
        base.Tick();
        
        // Wraps at 4, so the `_CustomTime` shader value loops from 0 to 4 seconds. `Unsetup`
        // resets it to 0.
        _shineTime = (_shineTime + Time.deltaTime) % 4;
        toolMaterial.SetFloat(_toolMatCustomTimeID, _shineTime);
        fridgeWheelMaterial.SetFloat(_toolMatCustomTimeID, _shineTime);

        // Closing the tray by other means cancels the countdown. Otherwise it counts down and
        // closes the tray once the timer drops below 0.
        if (_checkTrayCloseTimer >= 0)
        {
            if (!_trayManager.IsOpen())
            {
                _checkTrayCloseTimer = -1;
            }
            else
            {
                _checkTrayCloseTimer -= Game.deltaTime;

                if (_checkTrayCloseTimer < 0)
                {
                    _trayManager.Close(true);
                }
            }
        }
    }

    public void SelectStation(ToolGUISelectStation selectStation)
    {
        // The spawn point is switched to the chosen tool's transform before the transition starts.
        foodSpawnTransform = selectStation.foodSpawnTransform; 
        _stationManager.TransitionTo(selectStation.stationType, selectStation.zoomTargetPivot, true);
        _selectedStation = selectStation;
    }

    /// <summary>
    /// Returns the first child tool whose `stationType` matches, or null if none matches.
    /// </summary>
    public ToolGUISelectStation StationTypeToSelectStationTool(StationType stationType)
    {
        for (int i = 0; i < _stationSelection.Length; ++i)
        {
            ToolGUISelectStation selectStation = _stationSelection[i];

            if (selectStation.stationType == stationType)
            {
                return selectStation;
            }
        }

        return null;
    }

    public override void OnStationStart()
    {
        base.OnStationStart();

        if (_selectedStation != null)
        {
            _selectedStation.Remind();
            _selectedStation = null;
        }

        // Zeroing a pending countdown makes the next `Tick` push it below 0, so the tray closes on
        // the first tick after the station starts.
        if(_checkTrayCloseTimer > 0)
        {
            _checkTrayCloseTimer = 0;
        }
    }

    public override void OnStationUpdate()
    {
        base.OnStationUpdate();
        
        // Uses the dragger picked up at the end of the previous update. Each tool's collider
        // bounds are tested against the touch ray, and the first one hit wins.
        if (_hoveringDragger != null)
        {
            Ray ray = _hoveringTouch.ToRay();
            ToolGUISelectStation selectStation = null;
            for (int i = 0; i < _stationSelection.Length; ++i)
            {
                ToolGUISelectStation station = _stationSelection[i];
                if (station.touchCollider.bounds.IntersectRay(ray))
                {
                    selectStation = station;
                    break;
                }
            }

            if (_hoveringTouch.State == STTouchState.Release)
            {
                // The food is handed to the tool under the finger on release, unless `SimplyTouch`
                // reports it is releasing all touches.
                if (!SingleBehaviour<SimplyTouch>.Instance.IsReleasingTouches && selectStation != null)
                {
                    selectStation.OnHoverSelect(_hoveringFood);
                }

                _hoveringDragger = null;
                _hoveringFood = null;
                _hoveringTouch = null;
            }
            else
            {
                // Handles three hover changes. Nothing to a tool starts a hover. A tool to another
                // tool ends the old hover and starts the new one. A tool to nothing only ends the
                // hover.
                if (_hoveredStation != selectStation)
                {
                    if (_hoveredStation == null && selectStation != null)
                    {
                        selectStation.OnHoverStart();
                    }
                    else
                    {
                        if(_hoveredStation != null)
                        {
                            _hoveredStation.OnHoverEnd();

                            if(selectStation != null)
                            {
                                selectStation.OnHoverStart();
                            }    
                        }
                    }

                    _hoveredStation = selectStation;
                }
            }
        }

        // The current dragger is read after the hover logic, so a newly grabbed food is first
        // hover-tested on the following update.
        FoodDragger lastInteractedDragger = Game.Instance.foodDraggerController.GetLastInteractedFoodDragger();

        if (lastInteractedDragger != _hoveringDragger)
        {
            _hoveringDragger = lastInteractedDragger;

            if (lastInteractedDragger != null)
            {
                _hoveringTouch = lastInteractedDragger.GetTouch();
                _hoveringFood = lastInteractedDragger.GetFoodInstance();
            }
            else
            {
                _hoveringTouch = null;
                _hoveringFood = null;
            }
        }
    }

    /// <summary>
    /// Drops the drag references so a drag in progress is not carried into the next visit.
    /// </summary>
    public override void OnStationEnd()
    {
        base.OnStationEnd();

        _hoveringDragger = null;
        _hoveringTouch = null;
        _hoveringFood = null;
    }
}
