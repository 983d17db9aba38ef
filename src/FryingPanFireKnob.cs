/*
 * Implements a lever that sets the frying fire level. Touch updates push its level into the frying
 * tool's fire property and the gas audio, and while the lever is untouched its level mirrors that
 * property. TurnOff saves the current level and animates to zero, and TurnOn restores the saved
 * level; neither sends tracking. Press and release timers move the knob graphic up or down by a
 * small offset.
 */
using UnityEngine;

public class FryingPanFireKnob : ShapePanelControlLever
{
    [Header("References")] public FryingPan fryingPan;

    [Header("Animation")]
    public Transform offsetPivot;
    public AnimationCurve pressOffsetCurve;
    public AnimationCurve releaseOffsetCurve;

    /// <summary>
    /// Last press offset; the release animation scales it back toward rest.
    /// </summary>
    private float _offset;
    private float _releaseAnimationDuration;
    private float _releaseAnimationTime = -1f;
    private float _pressAnimationTime = -1f;
    
    private FryingTool _fryingTool;

    private float _fryingLevel;
        
    private bool _sendTracking = true;

    public float GetFryingLevel()
    {
        return _level;
    }

    public override void Setup()
    {
        base.Setup();
        _fryingTool = Game.Instance.toolManager.ToolTypeToTool(ToolType.FryingTool) as FryingTool;
        _fryingTool.fireKnob = this;
        _performAction = false;
        _releaseAnimationDuration = releaseOffsetCurve.Duration();
    }
    
    
    /// <summary>
    /// The press keeps applying its curve value for as long as it runs; the release multiplies the
    /// held offset by the release curve and stops after the curve's duration.
    /// </summary>
    public override void Tick()
    {
        base.Tick();
        if (_pressAnimationTime >= 0f)
        {
            _pressAnimationTime += Game.deltaTime;
            _offset = pressOffsetCurve.Evaluate(_pressAnimationTime);
            offsetPivot.localPosition = new Vector3(0, _offset, 0);
        }
        else if(_releaseAnimationTime >= 0f)
        {
            _releaseAnimationTime += Game.deltaTime;
            var offset = _offset * releaseOffsetCurve.Evaluate(_releaseAnimationTime);
            offsetPivot.localPosition = new Vector3(0, offset, 0);
            if (_releaseAnimationTime > _releaseAnimationDuration)
            {
                _releaseAnimationTime = -1;
            }
        }
    }
    
    
    public override void OnTouchStart(STTouch touch)
    {
        base.OnTouchStart(touch);
        _pressAnimationTime = 0f;
        _releaseAnimationTime = -1f;
        fryingPan.audioController.FirePanKnobTouchStart(touch);
    }

    public override void OnTouchUpdate(STTouch touch)
    {
        base.OnTouchUpdate(touch);
        _fryingTool.SetFireLevel(_level);
        fryingPan.audioController.SetGasLevel(_level);
    }
    
    public override void OnTouchEnd(STTouch touch)
    {
        base.OnTouchEnd(touch);
        _releaseAnimationTime = 0f;
        _pressAnimationTime = -1f;
        fryingPan.audioController.FirePanKnobTouchEnd(touch);
    }

    /// <summary>
    /// Runs only while no touch is active, so a drag in progress is not overwritten by the stored
    /// value; a missing fire property reads as 0.
    /// </summary>
    protected override void UpdateLevel()
    {
        if (_fryingTool != null && touch == null)
        {
            var fireProperty = _fryingTool.fireProperty;
            if (fireProperty != null)
            {
                _level = fireProperty.value;
            }
            else
            {
                _level = 0;
            }
        }
    }

    /// <summary>
    /// Tracking is skipped during station transitions and while AnimateSetLevel has cleared
    /// _sendTracking.
    /// </summary>
    protected override void SetLevel(float level)
    {
        _fryingTool.fireProperty.value = level;
        fryingPan.audioController.SetGasLevel(level);

        if (_sendTracking && !Game.Instance.stationManager.IsTransitioning())
        {
            Tracking.TrackFryingLevel(level);
        } 
    }
    
    public void TurnOff()
    {
        _fryingLevel = _level;
        fryingPan.audioController.SetGasLevel(0);
        AnimateSetLevel(0);
    }

    public void TurnOn()
    {
        fryingPan.audioController.SetGasLevel(_fryingLevel);
        AnimateSetLevel(_fryingLevel);
    }
    
    /// <summary>
    /// Programmatic changes set the level without tracking and replay the press animation.
    /// </summary>
    private void AnimateSetLevel(float level)
    {
        _level = level;
        _sendTracking = false;
        SetLevel(level);
        _sendTracking = true;   
        _pressAnimationTime = 0f;
        _releaseAnimationTime = -1f;
    }
}
