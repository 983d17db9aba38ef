/*
 * Scales a button through curve-driven modes (In, Out, Appear, Remove) on every Tick, and plays a
 * sound for each transition. When no mode is active, it adds a looping idle jiggle. Press and OnIn
 * grow the button, OnOut shrinks it back, and Release starts a press removal that shrinks from the
 * enlarged size. Remove shrinks it away, while Hide deactivates it at once. Each transition
 * records _scaleTimeStart; Tick turns elapsed time into clamped progress, scales _initialScale,
 * and returns to None when progress reaches 1. Setup must run before Tick because it captures
 * _initialScale.
 */
using UnityEngine;

/// <summary>
/// - Jiggle animation when sitting still
/// </summary>
public class UiAnimationCurveButton : UiButton
{
    [Header("Sound")]
    public SAEffect inSound;
    public SAEffect outSound;
    public SAEffect pressSound;
    public SAEffect appearSound;
    public float pan;
    
    [Header("Curves")]
    public AnimationCurve scaleInCurve;
    public AnimationCurve scaleOutCurve;
    public AnimationCurve appearCurve;
    public AnimationCurve removeCurve;
    public AnimationCurve removeByPressCurve;
    /// <summary>
    /// Threshold on normalized removal progress. In Remove(true), a press removal that is still
    /// below this value restarts as a normal removal.
    /// </summary>
    public float overrideRemoveByPressTimeLimit;
    private float _scaleInDuration = 0.3f; 
    private float _scaleOutDuration = 0.2f;
    private float _scaleAppearDuration = 0.8f;
    /// <summary>
    /// One duration shared by both removal curves and by the override check in Remove.
    /// </summary>
    public float _scaleRemoveDuration = 0.4f;
    /// <summary>
    /// Peak scale multiplier: In reaches it, while Out and press removal start from it.
    /// </summary>
    private float _maxScaleSize = 1.2f;
    
    public AnimationCurve idlingCurve;
    /// <summary>
    /// _idleTime is a normalized 0–1 position in idlingCurve. _idleDuration is the time of that
    /// curve's last key.
    /// </summary>
    private float _idleTime, _idleDuration;
    
    [Header("References")]
    public Transform buttonTransform;
    [Header("Duration")]
    private GameObject _buttonGameObject;
    
    private float _scaleTimeStart;
   
    private Vector3 _targetScale;
    private Vector3 _initialScale;
    private bool _removeByPress;
    protected UiButtonMode _mode;

    private int _inSoundID = -1;
    private int _outSoundID = -1;

    private float _scaleSize = 1.0f;

    /// <summary>
    /// Set by SetNormalizedIdleTimeDelta. After that, the idle jiggle advances by _idleTimeDelta
    /// instead of frame time.
    /// </summary>
    private bool _idleTimeDrivenExternally;
    private float _externalIdleTime;
    private float _idleCurveDuration;

    private float _appearDelayedTime;
    private bool _shouldAppearDelayed;

    private float _idleTimeDelta;
    
    public UiButtonMode GetMode()
    {
        return _mode;
    }

    public bool IsEnabled()
    {
        return ccCollider.enabled;
    }

    public new void Awake()
    {
        // In edit mode nothing is resolved, so buttonTransform and the idle duration stay unset.
        if (!Application.isPlaying) return;
        
        base.Awake();

        _buttonGameObject = buttonTransform.gameObject;
        _idleDuration = 0.0f;
        if (idlingCurve.length > 0)
        {
            // The idle period equals the curve's last key time. An empty curve leaves it at 0,
            // which turns off the idle jiggle in Tick.
            _idleDuration = idlingCurve.keys[idlingCurve.length - 1].time;
        }
    }

    public override void Setup()
    {
        // Captured once here, and every mode multiplies this scale. With hideOnStart, this class's
        // Hide deactivates the object and sets the mode to None.
        _initialScale = buttonTransform.localScale;
        _targetScale = buttonTransform.localScale;
        
        if(hideOnStart)
        {
            Hide();
        }
    }
    
    public override void Press(bool playAnimation = false, bool activate = true)
    {
        // A button that is being removed ignores presses.
        if (_mode == UiButtonMode.Remove) return;
        
        base.Press(playAnimation, activate);
        // OnIn starts the In growth that Tick animates. Press calls it directly instead of waiting
        // for an on-button change.
        OnIn();
    }

    public override void Release(bool playAnimation = false)
    {
        if (_mode == UiButtonMode.Remove) return;
        
        base.Release(playAnimation);
        // Switches straight to a press removal. Tick then shrinks from _maxScaleSize using
        // removeByPressCurve. The collider stays enabled until Tick finishes the removal.
        _scaleTimeStart = Time.time;
        _mode = UiButtonMode.Remove;
        _removeByPress = true;
        // In and out sounds are stopped first so the press sound does not overlap them.
        HaltSoundEffectsOverlaying();
        AudioManager.PlayEffect(pressSound, pan);
    }
    
    public override void OnIn()
    {
        if (_mode == UiButtonMode.Remove) return;
        
        base.OnIn();
        _scaleTimeStart = Time.time;
        _mode = UiButtonMode.In;
        
        if (inSound != null)
        {
            HaltSoundEffectsOverlaying();
            // The play ID is kept so HaltSoundEffectsOverlaying can stop this sound later.
            _inSoundID = AudioManager.PlayEffect(inSound, pan).PlayID;
        }
    }
    
    public override void OnOut()
    {
        base.OnOut();
        _scaleTimeStart = Time.time;
        _mode = UiButtonMode.Out;
        
        if (outSound != null)
        {
            HaltSoundEffectsOverlaying();
            _outSoundID = AudioManager.PlayEffect(outSound, pan).PlayID;
        }
    }

    public void AppearDelayed(float delayTime)
    {
        // A pending delayed appearance keeps its first scheduled time. Remove and Hide clear the
        // flag, which cancels it.
        if(_shouldAppearDelayed) return;
        
        _appearDelayedTime = Time.time + delayTime;
        _shouldAppearDelayed = true;
    }

    public void Appear()
    {
        _scaleTimeStart = Time.time;
        _mode = UiButtonMode.Appear;
        visible = true;
        _buttonGameObject.SetActive(true);
        ccCollider.enabled = true;
        // Starts from zero scale. Tick's Appear branch then grows it from 0 to 1 over 0.8 seconds.
        buttonTransform.localScale = Vector3.zero;
        _removeByPress = false;
        
        AudioManager.PlayEffect(appearSound, pan);
    }
    
    public void Remove(bool overrideRemoveByPress = false)
    {
        // Calling Remove again during a removal keeps the original start time, so the shrink
        // continues instead of restarting.
        if (_mode != UiButtonMode.Remove)
        {
            _scaleTimeStart = Time.time;
        }

        if (_removeByPress && overrideRemoveByPress)
        {
            // Example: a press removal started 0.1 seconds ago gives 0.1 / 0.4 = 0.25 progress. If
            // the limit is 0.5, the removal restarts now using removeCurve from scale 1.
            var normalizedProgress = Mathf.Min((Time.time - _scaleTimeStart) / _scaleRemoveDuration, 1);
            if (normalizedProgress < overrideRemoveByPressTimeLimit)
            {
                _removeByPress = false;
                _scaleTimeStart = Time.time;
            }
        }
        
        _mode = UiButtonMode.Remove;
        _shouldAppearDelayed = false;
        // The collider turns off immediately. Tick deactivates the object once removal progress
        // reaches 1.
        ccCollider.enabled = false;
    }

    public override void Hide(bool playAnimation = false)
    {
        base.Hide(playAnimation);
        ccCollider.enabled = false;
        _buttonGameObject.SetActive(false);
        _mode = UiButtonMode.None;
        _shouldAppearDelayed = false;
    }

    public override void Tick()
    {
        // The delayed appearance is checked before the mode switch, so Appear's mode is animated
        // in the same frame.
        if (_shouldAppearDelayed && Time.time > _appearDelayedTime)
        {
            _shouldAppearDelayed = false;
            Appear();
        }

        var normalizedProgress = 0.0f;

        switch (_mode)
        {
            case UiButtonMode.In:
                // Progress is clamped at 1, but LerpUnclamped lets curves overshoot. For example,
                // an In value of 1.1 gives a scale of 1 + 0.2 × 1.1 = 1.22.
                normalizedProgress = Mathf.Min((Time.time - _scaleTimeStart) / _scaleInDuration, 1);
                _scaleSize = Mathf.LerpUnclamped(1.0f, _maxScaleSize, scaleInCurve.Evaluate(normalizedProgress));
                break;

            case UiButtonMode.Out:
                normalizedProgress = Mathf.Min((Time.time - _scaleTimeStart) / _scaleOutDuration, 1);
                _scaleSize = Mathf.LerpUnclamped(_maxScaleSize, 1.0f, scaleOutCurve.Evaluate(normalizedProgress));
                break;

            case UiButtonMode.Remove:
                normalizedProgress = Mathf.Min((Time.time - _scaleTimeStart) / _scaleRemoveDuration, 1);
                // A press removal shrinks from 1.2 using removeByPressCurve; a normal removal
                // shrinks from 1.0 using removeCurve.
                _scaleSize = Mathf.LerpUnclamped(_removeByPress ? _maxScaleSize : 1.0f, 0.0f, 
                    _removeByPress ? removeByPressCurve.Evaluate(normalizedProgress) : removeCurve.Evaluate(normalizedProgress));
                break;
            
            case UiButtonMode.Appear:
                normalizedProgress = Mathf.Min((Time.time - _scaleTimeStart) / _scaleAppearDuration, 1);
                _scaleSize = Mathf.LerpUnclamped(0.0f, 1f, appearCurve.Evaluate(normalizedProgress));
                break;
            
            default:
                // With no mode, _scaleSize keeps the last mode's final value. Progress 1 simply
                // keeps the mode at None.
                normalizedProgress = 1.0f;
                break;
        }

        _targetScale = _initialScale * _scaleSize;

        var targetScale = _targetScale;

        // The idle jiggle runs only with no active mode and a non-empty curve. The curve value is
        // added equally to every scale axis.
        if (_idleDuration > 0.0f && _mode == UiButtonMode.None)
        {
            if (!isPressed)
            {
                if (_idleTimeDrivenExternally)
                {
                    // The external delta is divided by _idleDuration in place of deltaTime.
                    _idleTime += _idleTimeDelta / _idleDuration;
                }
                else
                {
                    _idleTime += Time.deltaTime / _idleDuration;
                }

                // Wraps straight to 0 and drops any overshoot past 1. While the button is pressed,
                // the idle time stays at 0.
                if (_idleTime > 1.0f)
                {
                    _idleTime = 0.0f;
                }
            }
            else
            {
                _idleTime = 0.0f;
            }

            targetScale += Vector3.one * idlingCurve.Evaluate(_idleTime);
        }

        buttonTransform.localScale = targetScale;
        
        // Because of Min, progress hits exactly 1 at the end of a mode. A finished removal
        // disables the collider and deactivates the object.
        if (Mathf.Approximately(normalizedProgress, 1.0f))
        {
            if (_mode == UiButtonMode.Remove)
            {
                ccCollider.enabled = false;
                _buttonGameObject.SetActive(false);
            }
            _mode = UiButtonMode.None;
        }
    }

    public void SetNormalizedIdleTimeDelta(float idleTimeDelta)
    {
        _idleTimeDrivenExternally = true;
        _idleTimeDelta = idleTimeDelta;
    }

    private void HaltSoundEffectsOverlaying()
    {
        // IDs start at -1, so a sound is stopped only after one has been played. Stored IDs are
        // never reset.
        if (_inSoundID > -1)
        {
            SimplyAudio.Instance.StopEffectByPlayId(_inSoundID);
        }
        
        if (_outSoundID > -1)
        {
            SimplyAudio.Instance.StopEffectByPlayId(_outSoundID);
        }
    }

    public bool ShouldAppearDelayed()
    {
        return _shouldAppearDelayed;
    }
}
