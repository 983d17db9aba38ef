/*
 * Drives the machine's control panel: a blinking rice button and a tilt of the panel group when
 * its controls are touched. RiceButton keeps blinking only while Prompt is called every tick,
 * stepping through promptingInterval, and ends lit once prompting stops. The panel Tick runs only
 * between OnStationStart and OnStationEnd; it follows one touched control at a time, tilting the
 * group by a press curve plus the horizontal drag measured on a plane fixed in Setup. After the
 * touch ends it plays out the remaining press and then a release curve.
 */
using UnityEngine;

public class ShapeMachineControlPanel : ShapeToolGUI
{
    [System.Serializable]
    public class RiceButton : SubComponent
    {
        [Header("References")]
        public GameObject turnOnGameObject;
        public GameObject turnOffGameObject;
        /// <summary>
        /// Set by Prompt and cleared every Tick; _isPrompting follows its value, so prompting lasts
        /// only while Prompt keeps being called.
        /// </summary>
        bool _isPromptingDetector;
        bool _isPrompting;
        float _promptingTimer;
        bool _isTurnedOn;

        /// <summary>
        /// Alternating durations; starting from off, even entries are time spent off and odd
        /// entries time spent lit. Must not be empty, since Tick indexes it.
        /// </summary>
        public float[] promptingInterval;
        int _promptingCount;

        ShaperToolAudioController _audioController;

        public override void Setup()
        {
            base.Setup();
            _audioController = (Game.Instance.toolManager.ToolTypeToTool(ToolType.ShaperTool) as ShaperTool).audioController;
        }

        public void Prompt()
        {
            _isPromptingDetector = true;
        }

        public override void Tick()
        {
            // Acts only on changes in the prompt request.
            if (_isPromptingDetector != _isPrompting)
            {
                _isPrompting = _isPromptingDetector;
                if (_isPrompting)
                {
                    // Starting while lit uses the last interval first; with intervals [0.3, 0.5]
                    // from off, the light comes on after 0.3, goes off after 0.5, and repeats.
                    _promptingCount = _isTurnedOn ? promptingInterval.Length - 1 : 0;
                    _promptingTimer = promptingInterval[_promptingCount];
                }
                else
                {
                    // Stopping while lit cancels the timer and leaves the light on; stopping while
                    // unlit lets the timer run out and TurnOn lights it.
                    if (_promptingTimer > 0f && _isTurnedOn)
                        _promptingTimer = -1f;
                }
            }
            _isPromptingDetector = false;

            if (_promptingTimer >= 0f)
            {
                _promptingTimer -= Game.deltaTime;
                if (_promptingTimer < 0f)
                {
                    if (_isPrompting)
                    {
                        TogglePrompt();
                        // Index wraps so the intervals cycle.
                        _promptingCount = (_promptingCount + 1) % promptingInterval.Length;
                        _promptingTimer = promptingInterval[_promptingCount];
                    }
                    else
                    {
                        TurnOn();
                    }
                }
            }
        }

        void TurnOn()
        {
            // Forcing off first makes the toggle always end lit, whatever the current state.
            _isTurnedOn = false;
            TogglePrompt();
        }

        void TogglePrompt()
        {
            _isTurnedOn = !_isTurnedOn;
            turnOnGameObject.SetActive(_isTurnedOn);
            turnOffGameObject.SetActive(!_isTurnedOn);
            // Sound plays only when lighting up during an active prompt, not on the final TurnOn.
            if (_isTurnedOn && _isPrompting)
            {
                _audioController.RiceNotification();
            }
        }
    }

    [Header("Components")]
    public RiceButton riceButton;
    [Header("Panel controls")]
    public ShapeToolGUI[] panelControls;

    [Header("References")]
    public Transform vibrationGroup;

    Quaternion _vibrationStartRot;
    Vector3 _vibrationStartPos;

    bool _atStation;
    ShapeToolGUI _touchedPanel;

    /// <summary>
    /// Plane through the vibration group facing its forward, fixed in Setup; touch drags are
    /// measured on it.
    /// </summary>
    Plane _interactionPlane;

    Vector3 _touchPanelStartPosition;

    Quaternion _touchPanelRotation;

    float _pressPanelAnimationTime;
    /// <summary>
    /// Signed peak press tilt, chosen from how far the touched control sits from the group's centre
    /// along x.
    /// </summary>
    float _pressPanelRotationStrength;
    float _pressPanelAnimationDuration;

    float _releasePanelAnimationTime;
    float _releasePanelAnimationDuration;

    AnimationCurveHub.ShapeMachine _curves;

    public override void Init()
    {
        base.Init();
        InitSubComponent(ref riceButton);
    }

    public override void Setup()
    {
        base.Setup();

        // Built from the group's Setup pose, so later movement of the group does not move the
        // plane.
        _interactionPlane = new Plane(vibrationGroup.forward, vibrationGroup.position);

        _vibrationStartRot = vibrationGroup.localRotation;
        _vibrationStartPos = vibrationGroup.localPosition;

        _curves = Game.Instance.animationCurveHub.shapeMachine;
        _pressPanelAnimationDuration = _curves.controlPanelPressCurve.Duration();
        _releasePanelAnimationDuration = _curves.controlPanelReleaseCurve.Duration();
    }

    public override void Tick()
    {
        base.Tick();

        if (_atStation)
        {
            if (_touchedPanel != null)
            {
                if (_touchedPanel.touch != null)
                {
                    var panelEulerAngl = Vector3.zero;
                    // Press curve's z component scaled by the signed strength; -1 marks the press
                    // animation finished.
                    if (_pressPanelAnimationTime >= 0f)
                    {
                        _pressPanelAnimationTime += Game.deltaTime;
                        var curveValue = _curves.controlPanelPressCurve.Evaluate(_pressPanelAnimationTime);
                        panelEulerAngl.z += curveValue.z * _pressPanelRotationStrength;
                    }

                    var touchPos = TouchToPosition(_touchedPanel.touch);
                    var offsetDistance = touchPos.x - _touchPanelStartPosition.x;

                    // Apply rotation depending on the distance of this axis
                    var touchOffsetToRotationFactor = offsetDistance < 0f ? -1 : 1;
                    // Curve is evaluated on the absolute offset and its sign reapplied, so drags
                    // left and right tilt symmetrically.
                    panelEulerAngl.z -= touchOffsetToRotationFactor * _curves.controlPanelTouchOffsetToRotationCurve.Evaluate(touchOffsetToRotationFactor * offsetDistance);

                    _touchPanelRotation = Quaternion.Euler(panelEulerAngl);

                    vibrationGroup.localRotation = _vibrationStartRot * _touchPanelRotation;
                }
                else
                {
                    // Touch ended: the release animation starts, and the press animation is
                    // cancelled only if it has already run its full duration.
                    _touchedPanel = null;
                    _releasePanelAnimationTime = 0f;
                    if (_pressPanelAnimationTime > _pressPanelAnimationDuration)
                        _pressPanelAnimationTime = -1f;
                }
            }
            else
            {
                // Check touch raycast
                for (int i = 0; i < panelControls.Length; i++)
                {
                    var shapePanelControl = panelControls[i];
                    if (shapePanelControl.touch != null)
                    {
                        _touchedPanel = shapePanelControl;
                        _pressPanelAnimationTime = 0f;
                        _releasePanelAnimationTime = -1f;

                        _touchPanelStartPosition = TouchToPosition(_touchedPanel.touch);

                        // PANEL ROTATION
                        var centralDistance = (vibrationGroup.transform.position - _touchedPanel.transform.position);
                        var centralDistanceXSign = centralDistance.x < 0f ? -1f : 1f;
                        // Same sign trick on the centre distance; a control 0.2 right of the
                        // centre gives x of -0.2 and a strength of minus the curve's value at 0.2.
                        _pressPanelRotationStrength = centralDistanceXSign * _curves.controlPanelDistanceToRotationCurve.Evaluate(centralDistanceXSign * centralDistance.x);
                    }
                }

                if (_touchedPanel == null)
                {
                    // An unfinished press plays out at triple speed before the release starts,
                    // since release only runs once press time is -1.
                    if (_pressPanelAnimationTime >= 0f)
                    {
                        // Panel press animation
                        _pressPanelAnimationTime += Game.deltaTime * 3f;

                        var buttonCurveValue = _curves.controlPanelPressCurve.Evaluate(_pressPanelAnimationTime);
                        var buttonZRotation = buttonCurveValue.z * _pressPanelRotationStrength;

                        _touchPanelRotation = Quaternion.Euler(0f, 0f, buttonZRotation);
                        vibrationGroup.localRotation = _vibrationStartRot * _touchPanelRotation;

                        if (_pressPanelAnimationTime > _pressPanelAnimationDuration)
                            _pressPanelAnimationTime = -1f;
                    }
                    else if (_releasePanelAnimationTime >= 0f)
                    {
                        // Panel release animation
                        _releasePanelAnimationTime += Game.deltaTime;

                        var curveValue = _curves.controlPanelReleaseCurve.Evaluate(_releasePanelAnimationTime);
                        // Unclamped lerp lets the release curve overshoot past identity or beyond
                        // the last touch rotation.
                        var animatedRot = Quaternion.LerpUnclamped(Quaternion.identity, _touchPanelRotation, curveValue.z);

                        vibrationGroup.localRotation = _vibrationStartRot * animatedRot;

                        if (_releasePanelAnimationTime > _releasePanelAnimationDuration)
                            _releasePanelAnimationTime = -1f;
                    }
                }
            }
        }
    }

    Vector3 TouchToPosition(STTouch touch)
    {
        var ray = touch.ToRay();
        // Hit point of the touch ray on the interaction plane, at the distance Raycast reports.
        _interactionPlane.Raycast(ray, out var enter);
        var hitPosition = ray.GetPoint(enter);

        return hitPosition;
    }

    public override void OnStationStart()
    {
        base.OnStationStart();

        // Reset states and variables
        _atStation = true;
    }

    public override void OnStationEnd()
    {
        base.OnStationEnd();

        _atStation = false;
    }
}
