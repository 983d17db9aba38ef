/*
 * Collects pointer input once per frame and hands it to registered handlers in priority order.
 * After a two-frame wait, StartLater picks a mouse or touch proxy. Each running Update empties the
 * shared touch list, runs the proxy and calls every delegate with that same list, so a handler
 * that marks a touch Used hides it from lower-priority handlers that check the flag. While the
 * EventSystem has a selected object, all touches are released instead. ReleaseAll sets a flag that
 * the end of Update acts on, or runs the release at once when asked.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using System.Collections;
using System;

/// <summary>
/// Simply class. 
/// Add one instance of SimplyTouch to your scene and it gives you
/// Touches in a List through any added Delegate on TouchDown, TouchStay and TouchUp.
/// Just add a SimplyTouch component in the scene and one in the prefab you want to be activated on touch,
/// then create a function looking like this:
/// public void OnMouseTouch(List<STTouch> touches){}
/// and add it to the SimplyTouch Object in Start 
///SimplyInput.AddTouchDelegate(OnMouseTouch)
/// That's it :)
/// </summary>
public class SimplyTouch : SingleBehaviour<SimplyTouch>
{
    #region Vars

    /// <summary>
    /// Falls back to Camera.main in Awake; STColliderButton and the position helpers below use this
    /// camera.
    /// </summary>
    public Camera MainCamera = null;
    /// <summary>
    /// Uses the touch proxy whatever the device type.
    /// </summary>
    public bool ForceTouchMode = false;

    #endregion

    public interface TouchProxy
    {
        bool Update();
        void ReleaseAllTouches();
    }

    #region TouchDelegate

    public delegate void OnTouchDelegate(List<STTouch> touches);
    public delegate bool TouchCondition(STTouch touch);

    /// <summary>
    /// Pairs a handler with its priority so the list can be kept sorted.
    /// </summary>
    private struct TouchDelegate
    {
        public TouchDelegate(OnTouchDelegate dg, int priority)
        {
            Delegate = dg;
            Priority = priority;
        }

        public OnTouchDelegate Delegate;
        public int Priority;
    }

    #endregion

    private TouchProxy proxy;

    /// <summary>
    /// Filled by SubmitTouch and emptied at the start of each running Update, so handlers only see
    /// touches added in the current frame.
    /// </summary>
    private List<STTouch> activeTouch;

    private List<TouchDelegate> touchDelegates;

    private bool started;
    private bool running;
    /// <summary>
    /// Deferred request set by ReleaseAll and served at the end of Update, even while not running.
    /// </summary>
    private bool releaseAll;
    /// <summary>
    /// Guards _ReleaseAll against being re-entered from a delegate it calls.
    /// </summary>
    private bool isReleasingTouches;

    public bool IsRunning {
        get { return running; }
    }

    public bool IsReleasingTouches
    {
        get
        {
            return isReleasingTouches;
        }
    }

    private EventSystem _currentEventSystem;

    private bool debugWhoTakesTouch;

    void Awake()
    {
        //Initialize, this is what Start() does normaly
        activeTouch = new List<STTouch>();
        touchDelegates = new List<TouchDelegate>();
        // Cached once here, so ButtonTookTheTouch never sees an EventSystem created later.
        _currentEventSystem = EventSystem.current;

        if (MainCamera == null)
        {
            MainCamera = Camera.main;
        }
    }

    void Start()
    {
        StartCoroutine(StartLater());
    }

    IEnumerator StartLater()
    {
        //        Wait 2 frames ... Sry but some ppl tends to cache touch on the first 100ms so this is here to prevent this
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        started = true;
        running = true;

        if (ForceTouchMode)
        {
            proxy = new STTouchProxy();
        }
        else
        {
            // Only desktop and handheld devices get a proxy; on other devices the proxy stays null
            // and Update delivers nothing.
            switch (SystemInfo.deviceType)
            {
                case DeviceType.Desktop:
                    proxy = new STMouseProxy();
                    break;
                case DeviceType.Handheld:
                    proxy = new STTouchProxy();
                    break;
                default:
                    break;
            }
        }
    }

    void Update()
    {
        // Until StartLater finishes, Update does nothing at all, including serving pending
        // ReleaseAll requests.
        if (started == false)
        {
            return;
        }

        if (running)
        {
            activeTouch.Clear();

            // Delegates run only on frames when the proxy's Update returns true.
            if (proxy != null && proxy.Update())
            {
                // A selected UI object takes precedence: all touches are released and no handler
                // sees this frame.
                if (ButtonTookTheTouch())
                {
                    ReleaseAll();
                    return;
                }

                int unusedCount = 0;
                if (debugWhoTakesTouch)
                {
                    unusedCount = CountUnusedTouches();
                }

                for (int i = 0; i < touchDelegates.Count; i++)
                {
                    TouchDelegate cdg = touchDelegates[i];
                    // Every delegate gets the same list, highest priority first.
                    cdg.Delegate(activeTouch);

                    if (debugWhoTakesTouch)
                    {
                        int newCount = CountUnusedTouches();
                        // A drop in the count of unused presses means this delegate claimed one.
                        if (unusedCount != newCount)
                        {
                            unusedCount = newCount;
                            Debug.Log(cdg.Delegate + " " + cdg.Priority + " took a touch!");
                        }
                    }
                }
            }
        }

        if (releaseAll)
        {
            _ReleaseAll();
        }
    }

    private int CountUnusedTouches()
    {
        int count = 0;
        for (int i = 0; i < activeTouch.Count; i++)
        {
            STTouch t = activeTouch[i];
            if (t.State == STTouchState.Press && !t.Used)
            {
                count++;
            }
        }
        return count;
    }

    #region Callbacks

    /// <summary>
    /// Gets called on Touch!
    /// </summary>
    /// <param name="touches">All Touches, make sure to check STTouchState. Querry the right touches using the state!</param>
    public void AddTouchDelegate(OnTouchDelegate dg, int priority)
    {
        // A delegate already in the list is ignored and keeps its first priority.
        if (GetIndexOfTouchDelegate(dg) == -1)
        {
            touchDelegates.Add(new TouchDelegate(dg, priority));
            // Sorts by descending priority; List.Sort is not stable, so the order among equal
            // priorities can change on each sort.
            touchDelegates.Sort(delegate(TouchDelegate a, TouchDelegate b) {
                if (a.Priority == b.Priority)
                {
                    return 0;
                }
                return a.Priority > b.Priority ? -1 : 1;
            });
        }
    }

    private int GetIndexOfTouchDelegate(OnTouchDelegate dg)
    {
        int i = 0;
        foreach (TouchDelegate td in touchDelegates)
        {
            // Delegate equality compares both target and method, so the same method on the same
            // object matches.
            if (td.Delegate == dg)
            {
                return i;
            }
            i++;
        }
        return -1;
    }

    public bool RemoveTouchDelegate(OnTouchDelegate dg)
    {
        int index = GetIndexOfTouchDelegate(dg);
        if (index != -1)
        {
            touchDelegates.RemoveAt(index);
            return true;
        }
        return false;
    }

    public void SubmitTouch(STTouch touch)
    {
        activeTouch.Add(touch);
    }

    /// <summary>
    /// only submit touches to this function
    /// </summary>
    /// <param name="touches"></param>
    /// <param name="state"></param>
    /// <returns></returns>
    public static STTouch FilterTouch(List<STTouch> touches, STTouchState state, TouchCondition condition, bool useUsedTouches = false)
    {
        // Returns the first match in list order, skipping Used touches unless useUsedTouches is
        // set; a null condition accepts any touch in the given state.
        for (int i = 0; i < touches.Count; i++)
        {
            STTouch t = touches[i];

            if (useUsedTouches == false && t.Used)
            {
                continue;
            }

            if (t.State == state)
            {
                if (condition == null || condition(t))
                {
                    return t;
                }
            }
        }
        return null;
    }

    public static STTouch FilterTouch(STTouchState state, TouchCondition condition, bool useUsedTouches = false)
    {
        return FilterTouch(SimplyTouch.Instance.activeTouch, state, condition, useUsedTouches);
    }

    /// <summary>
    /// only submit touches to this function
    /// </summary>
    /// <param name="touches"></param>
    /// <param name="state"></param>
    /// <returns></returns>
    public static STTouch FilterTouch(List<STTouch> touches, TouchCondition condition, bool useUsedTouches = false)
    {
        for (int i = 0; i < touches.Count; i++)
        {
            STTouch t = touches[i];

            if (useUsedTouches == false && t.Used)
            {
                continue;
            }

            // Here the condition is called without a null check, so one must be supplied.
            if (condition(t))
            {
                return t;
            }
        }
        return null;
    }

    /// <summary>
    /// only submit touches to this function
    /// </summary>
    /// <param name="touches"></param>
    /// <param name="state"></param>
    /// <returns></returns>
    public static STTouch FilterTouch(List<STTouch> touches, STTouchState state, bool useUsedTouches = false)
    {
        for (int i = 0; i < touches.Count; i++)
        {
            STTouch t = touches[i];

            if (useUsedTouches == false && t.Used)
            {
                continue;
            }

            if (t.State == state)
            {
                return t;
            }
        }
        return null;
    }

    public static STTouch FilterTouch(STTouchState state, bool useUsedTouches = false)
    {
        for (int i = 0; i < SimplyTouch.Instance.activeTouch.Count; i++)
        {
            STTouch t = SimplyTouch.Instance.activeTouch[i];

            if (useUsedTouches == false && t.Used)
            {
                continue;
            }

            if (t.State == state)
            {
                return t;
            }
        }
        return null;
    }

    #endregion

    public void Deactivate()
    {
        // The release is only queued; it runs at the end of the next Update, which serves it even
        // though running is now false.
        ReleaseAll();
        running = false;
    }

    public void Reactivate()
    {
        running = true;
    }

    public void ReleaseAll(bool now = false)
    {
        releaseAll = true;
        // With now set, the release also runs at once and clears the flag, so the queued request
        // is not repeated.
        if (now) _ReleaseAll();
    }

    void _ReleaseAll()
    {
        if (!isReleasingTouches)
        {
            isReleasingTouches = true;

            if (proxy != null) {
                // The proxy releases its touches first, and then every delegate receives the
                // current list once more.
                proxy.ReleaseAllTouches();
                for (int i = 0; i < touchDelegates.Count; i++)
                {
                    touchDelegates[i].Delegate(activeTouch);
                }
            }

            isReleasingTouches = false;
            // Replaced with a new list rather than cleared, so any list reference kept from the
            // delegate calls is left unchanged.
            activeTouch = new List<STTouch>();
            // Without a proxy nothing is delivered, but the request is still cleared.
            releaseAll = false;
        }
    }

    private bool ButtonTookTheTouch()
    {
        if (_currentEventSystem == null)
        {
            return false;
        }

        // Any selected object counts, not only a pressed button.
        if (!_currentEventSystem.currentSelectedGameObject)
        {
            return false;
        }

        return true;
    }

    public void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            // Releases only when the app pauses; nothing happens here on resume.
            ReleaseAll();
        }
    }

    public static Vector3 ScreenPositionAtZ(Vector3 touchPos, float z)
    {
        // The depth passed in is the camera's z minus the given z, which gives the distance from
        // the camera only when the camera looks along -z.
        return Instance.MainCamera.ScreenToWorldPoint(new Vector3(touchPos.x, touchPos.y, Instance.MainCamera.transform.position.z - z));
    }

    public static Vector3 ScreenPositionAtZPerspective(Vector3 touchPos, float z)
    {
        Camera cam = Instance.MainCamera;
        // Plane facing +z that passes through world z equal to z.
        Plane plane = new Plane(Vector3.forward, Vector3.forward * z);

        float distance;
        Ray ray = cam.ScreenPointToRay(touchPos);

        // The hit result is ignored; if the ray runs parallel to the plane, the distance is 0 and
        // the ray's origin is returned.
        plane.Raycast(ray, out distance);

        return ray.GetPoint(distance);
    }
}
