/*
 * Runs the door station's tutorial and reminders. `Setup` decides from the saved tutorial count
 * whether a tutorial pass is pending. While it is pending, `OnStationUpdate` reveals the home
 * button and then opens the tray after set delays. Otherwise it highlights fridge foods at growing
 * intervals. `OnStationSelect`, hooked to the station manager, resets the timers on arrival and
 * ends and counts the tutorial pass on leaving. An open tray always switches the selection to the
 * fridge.
 */
using UnityEngine;

public class DoorStation : Station
{
    /// <summary>
    /// Static, so every `DoorStation` reads and clears the same flag.
    /// </summary>
    public static bool _isTutorialPending = false;

    
    [Header("Tutorial Configuration")]
    public int tutorialShowCount = 3;
    public float delayToShowHomeButton = 10;
    public float delayToOpenFridge = 20;
    public float fridgeFoodReminder = 15;

    TrayManager _trayManager;
    GUIManager _guiManager;

    bool _isPendingToShowHomeButton;
    float _timeAtStation;

    int _foodReminderCount;

    public override void Setup()
    {
        base.Setup();

        _trayManager = RootBehaviour<Game>.Instance.trayManager;
        _stationManager = RootBehaviour<Game>.Instance.stationManager;
        _guiManager = RootBehaviour<Game>.Instance.guiManager;

        _stationManager.onStationSelect += OnStationSelect;
        // Pending while fewer passes have been counted than `tutorialShowCount`. For example, a
        // count of 2 with 3 shows the tutorial again.
        _isTutorialPending = Game.GetTutorialCount() < tutorialShowCount;
        _isPendingToShowHomeButton = _isTutorialPending;
    }

    void OnStationSelect()
    {
        if (_stationManager.station.type == type)
        {
            if (_trayManager.IsOpen())
            {
                _trayManager.Close(true, false);
            }

            _timeAtStation = 0;
            _foodReminderCount = 0;

            // While the home button is still held back by the tutorial delay, arriving or leaving
            // does not change its state.
            if (!_isPendingToShowHomeButton)
            {
                _guiManager.SetExitToStartButtonEnabled(true);
            }
        }
        else
        {
            if (!_isPendingToShowHomeButton)
            {
                _guiManager.SetExitToStartButtonEnabled(false);
            }

            // Leaving the door ends the current tutorial pass for good and records it, so the
            // tutorial stops after `tutorialShowCount` visits that end this way.
            if (_isTutorialPending)
            {
                _isTutorialPending = false;
                _isPendingToShowHomeButton = false;
                Game.IncreaseTutorialCount();
            }
        }
    }

    public override void OnStationUpdate()
    {
        base.OnStationUpdate();

        if (_isTutorialPending)
        {
            if (_isPendingToShowHomeButton && _timeAtStation > delayToShowHomeButton)
            {
                _isPendingToShowHomeButton = false;
                _guiManager.SetExitToStartButtonEnabled(true, 0);
            }

            _timeAtStation += Game.deltaTime;

            if (_timeAtStation > delayToOpenFridge && !_trayManager.IsOpen())
            {
                _trayManager.Open(true);
            }
        }
        else
        {
            _timeAtStation += Game.deltaTime;

            // The wait grows with each reminder, and the counter caps at 2. With 15 s the
            // reminders come after 15, 30, 45, 45… seconds, because the timer restarts at 0 each
            // time.
            if (_timeAtStation > fridgeFoodReminder * (_foodReminderCount + 1))
            {
                if(_foodReminderCount < 2)
                {
                    _foodReminderCount++;
                }

                _timeAtStation = 0;
                Game.Instance.fridge.HighlightFoods();
            }
        }

        // Checked in both branches, so opening the tray from anywhere at this station moves the
        // selection to the fridge.
        if (_trayManager.IsOpen())
        {
            _stationManager.Select(StationType.Fridge, true);
        }
    }
}
