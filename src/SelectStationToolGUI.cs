/*
 * Selects a configured station when a touch that began on this GUI ends in an allowed swipe or
 * tap. PressOnToolGUI stores the touch, and OnStationUpdate waits for its release, drops it if
 * station dragging starts, and checks the motion against the activationMotions mask. The touch
 * collider is only enabled between OnStationStart and OnStationEnd.
 */
using UnityEngine;

public class SelectStationToolGUI : ToolGUI
{
    /// <summary>
    /// Bit mask of Motion values that are accepted for selection.
    /// </summary>
    [EnumMask(typeof(Motion))]
    public int activationMotions;

    public StationType selectedStation;

    STTouch _touch;

    public override void Setup()
    {
        base.Setup();

        kf = RootBehaviour<Game>.Instance.stationManager;
        touchCollider.enabled = false;
    }

    public override void PressOnToolGUI(STTouch touch = null)
    {
        base.PressOnToolGUI(touch);

        // A null touch is ignored, leaving any stored touch in place.
        if (touch != null)
        {
            touch.Used = false;
            _touch = touch;
        }
    }

    public override void OnStationStart()
    {
        base.OnStationStart();

        touchCollider.enabled = true;
    }

    public override void OnStationEnd()
    {
        base.OnStationEnd();

        touchCollider.enabled = false;
        _touch = null;
    }

    public override void OnStationUpdate()
    {
        base.OnStationUpdate();

        if (_touch != null)
        {
            if (kf.stationDragging.IsDragging())
            {
                _touch = null;
            }
            else if (_touch.State == STTouchState.Release)
            {
                float sign;

                if (_touch.HorizontallySlided)
                {
                    // The direction comes from the last movement step, not from the whole swipe.
                    sign = Mathf.Sign(_touch.Position.x - _touch.PrevPosition.x);

                    if (sign < 0 && Utils.IsLayerInMask((int)Motion.SwipeLeft, activationMotions)
                        || sign > 0 && Utils.IsLayerInMask((int)Motion.SwipeRight, activationMotions))
                    {
                        this.Select();
                    }
                }
                else if (_touch.VerticallySlided)
                {
                    sign = Mathf.Sign(_touch.Position.y - _touch.PrevPosition.y);

                    // A downward screen move (negative sign) is matched against SwipeUp, and an
                    // upward move against SwipeDown.
                    if (sign < 0 && Utils.IsLayerInMask((int)Motion.SwipeUp, activationMotions)
                        || sign > 0 && Utils.IsLayerInMask((int)Motion.SwipeDown, activationMotions))
                    {
                        this.Select();
                    }
                }
                else if (Utils.IsLayerInMask((int)Motion.Tap, activationMotions))
                {
                    if (touchCollider.bounds.IntersectRay(_touch.ToRay()))
                    {
                        this.Select();
                    }
                }

                // Cleared after any release, whether it matched or not.
                _touch = null;
            }
        }
    }

    void Select()
    {
        // When the fridge station is active and both vertical swipes are enabled, selection is
        // skipped while the fridge is scrolling.
        if(this.kf.station.type == StationType.Fridge 
            && Utils.IsLayerInMask((int)Motion.SwipeUp, activationMotions) 
            && Utils.IsLayerInMask((int)Motion.SwipeDown, activationMotions) && RootBehaviour<Game>.Instance.fridge.IsScrolling())
        {
            return;
        }

        kf.Select(selectedStation);
    }
}
