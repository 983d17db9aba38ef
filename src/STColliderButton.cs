/*
 * Turns a collider into a touch button. On Start it registers OnTouch with the SimplyTouch
 * singleton at its Priority. Each frame, ProcessTouches either follows the one touch this button
 * holds or looks for a new touch over the collider. Hit tests cast a ray from MainCamera through
 * the touch position against this collider only, up to 100 units. Taking a touch sets its Used
 * flag, which other handlers check, and events report press, release or cancel, plus optional
 * leave, enter and move while the touch is held.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Collider))]
public class STColliderButton : MonoBehaviour
{
    Collider coll;
    public bool AllowRollover;
    public bool AllowRollout;
    public bool AllowMouseout;
    [HideInInspector] public Camera MainCamera;

    public int Priority;
    public int HolderLayer;

    [HideInInspector] public bool Rollover;

    public delegate void STColliderButtonDelegate(STColliderButton button, STTouch touch = null);
    public event STColliderButtonDelegate OnSTColliderButtonRelease;
    public event STColliderButtonDelegate OnSTColliderButtonCancel;
    public event STColliderButtonDelegate OnSTColliderButtonPress;
    public event STColliderButtonDelegate OnSTColliderButtonMouseout;
    public event STColliderButtonDelegate OnSTColliderButtonMousein;
    public event STColliderButtonDelegate OnSTColliderButtonMouseMove;

    /// <summary>
    /// True while a touch is held; Disable, ReleaseTouch and a processed release all clear it.
    /// </summary>
    public bool IsDown { get { return touch != null; } }

    private STTouch touch;
    private bool isInside;

    /// <summary>
    /// Starts false, so OnTouch and OnPriorityTouch do nothing until Enable sets it.
    /// </summary>
    [HideInInspector] public bool enabled;

    void Start()
    {
        if (MainCamera == null)
        {
            MainCamera = SimplyTouch.Instance.MainCamera;
        }

        coll = GetComponent<Collider>();
        // SimplyTouch calls higher priorities first, so a high-priority button sees touches before
        // other handlers mark them Used.
        SimplyTouch.Instance.AddTouchDelegate(OnTouch, Priority);
    }

    void OnDestroy()
    {
        // Skips unregistering when no SimplyTouch instance exists any more.
        if (SimplyTouch.Instance == null)
        {
            return;
        }
        SimplyTouch.Instance.RemoveTouchDelegate(OnTouch);
    }

    void OnPriorityTouch(System.Collections.Generic.List<STTouch> touches)
    {
        if (!enabled)
            return;

        ProcessTouches(touches);
    }

    void OnTouch(System.Collections.Generic.List<STTouch> touches)
    {
        if (!enabled)
            return;

        ProcessTouches(touches);
    }

    #region public

    public void Enable()
    {
        enabled = true;
    }

    public void Disable()
    {
        // Hands the touch back by clearing Used, without raising any event.
        if (touch != null)
        {
            touch.Used = false;
        }
        touch = null;
        enabled = false;
    }

    public void ReleaseTouch()
    {
        if (touch != null)
        {
            touch.Used = false;
        }
        // Used is reset first so other handlers can take the touch, and Mouseout still receives it
        // before the reference is dropped.
        if (OnSTColliderButtonMouseout != null) OnSTColliderButtonMouseout(this, touch);
        touch = null;
    }

    /// <summary>
    /// The given touch is only tested when no touch is held; otherwise the held touch is processed
    /// as usual. The enabled flag is not checked on this path.
    /// </summary>
    public void CaptureTouch(STTouch touch) {
        List<STTouch> touches = new List<STTouch>();
        touches.Add(touch);
        ProcessTouches(touches);
    }

    #endregion

    void ProcessTouches(List<STTouch> touches)
    {
        if (touch != null)
        {
            if (touch.State == STTouchState.Release)
            {
                Ray r = MainCamera.ScreenPointToRay(touch.Position);
                RaycastHit hit;
                // A release over the collider, or anywhere when AllowRollout is set, counts as a
                // click; otherwise it is a Cancel. Neither event passes the touch.
                if (coll.Raycast(r, out hit, 100) || AllowRollout)
                {
                    if (OnSTColliderButtonRelease != null) OnSTColliderButtonRelease(this);
                }
                else
                {
                    if (OnSTColliderButtonCancel != null) OnSTColliderButtonCancel(this);
                }
                touch = null;
            }
            else if (touch.State == STTouchState.Hold && AllowMouseout)
            {
                // A held touch is only tracked with AllowMouseout; isInside turns crossings of the
                // collider edge into one Mouseout or Mousein per crossing.
                Ray r = MainCamera.ScreenPointToRay(touch.Position);
                RaycastHit hit;
                if (!coll.Raycast(r, out hit, 100))
                {
                    if (isInside)
                    {
                        if (OnSTColliderButtonMouseout != null) OnSTColliderButtonMouseout(this, touch);
                    }
                    isInside = false;
                }
                else
                {
                    // Without a Mousein handler, coming back inside raises MouseMove instead.
                    if (!isInside && OnSTColliderButtonMousein != null)
                    {
                        OnSTColliderButtonMousein(this, touch);
                    }
                    else
                    {
                        if (OnSTColliderButtonMouseMove != null) OnSTColliderButtonMouseMove(this, touch);
                    }
                    isInside = true;
                }
            }
        }
        else
        {
            foreach (STTouch t in touches)
            {
                // && binds tighter than ||. With AllowRollover, any touch that is not a release
                // can be taken when it slides onto the collider, even one already Used. Without
                // it, only a fresh, unused Press qualifies.
                if (AllowRollover && t.State != STTouchState.Release || t.State == STTouchState.Press && !t.Used)
                {
                    // True when the touch was taken mid-drag rather than at its press.
                    Rollover = t.State != STTouchState.Press;
                    Ray r = MainCamera.ScreenPointToRay(t.Position);
                    RaycastHit hit;
                    if (coll.Raycast(r, out hit, 100))
                    {
                        this.touch = t;
                        this.touch.Used = true;
                        // Stamping the layer lets a button on the same layer pick this touch up
                        // later through the Hold branch below.
                        this.touch.HolderLayer = gameObject.layer;
                        isInside = true;
                        if (OnSTColliderButtonPress != null) OnSTColliderButtonPress(this, this.touch);
                        // Stops at the first touch that hits, so a button holds at most one touch.
                        return;
                    }
                }
                else if (t.State == STTouchState.Hold && gameObject.layer == t.HolderLayer)
                {
                    // A held touch whose HolderLayer matches this object's layer can be taken over
                    // even if Used, for example after another button on that layer called
                    // ReleaseTouch.
                    Ray r = MainCamera.ScreenPointToRay(t.Position);
                    RaycastHit hit;
                    if (coll.Raycast(r, out hit, 100))
                    {
                        this.touch = t;
                        this.touch.Used = true;
                        this.isInside = true;
                        if (OnSTColliderButtonPress != null) OnSTColliderButtonPress(this, this.touch);
                        return;
                    }
                }
            }
        }
    }
}
