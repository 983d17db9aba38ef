/*
 * Adds two rotations to the curve button. While the pointer is on the button, pressRotationTarget
 * tilts about local z: first along a press curve, then with a looping curve added. When the
 * pointer leaves, that angle is scaled down by a release curve. After Release, spinTarget turns
 * 180 degrees along rotationCurve, with a loop sound and then a stop sound. Setup fetches the
 * three press curves from the game's animation curve hub, so it must precede Tick.
 */
using UnityEngine;

public class UiAnimationCurveRotationButton : UiAnimationCurveButton
{
    [Header("Sound Fx")]
    public SALoop pressedLoopSound;
    public SAEffect rotationLoopStopSound;
    public SALoop rotationLoopSound;

    private SASource _rotationLoopSoundSource;
    private SASource _pressedLoopSoundSource;
    
    [Header("Animations")]
    public AnimationCurve rotationCurve;

    [Header("Configuration")]
    public Transform pressRotationTarget;
    public Transform spinTarget;
    private float _pressAnimationDuration;
    private float _releaseOutsideAnimationDuration;
    /// <summary>
    /// A value of -1 marks a timer as inactive; 0 or more means it is running.
    /// </summary>
    private float _pressAnimationTime = -1.0f;
    private float _pressLoopAnimationTime = -1.0f;
    private float _releaseOutsideAnimationTime = -1.0f;
    private float _pressRotation;
    private float _rotation;
    private AnimationCurve _pressRotationCurve;
    private AnimationCurve _releaseOutRotationCurve;
    private AnimationCurve _pressRotationLoopCurve;
    private Vector3 _pressTargetOriginalRotation;
    private float _spinDuration = 0.65f;
    private bool _spin;
    private bool _didPlayStopSound;
    private float _spinTimeStart;
    private float _spinEndAngle = 180.0f;
    private Quaternion _initialRotation;

    public override void Setup()
    {
        base.Setup();
        _initialRotation = spinTarget.rotation;
        _pressTargetOriginalRotation = pressRotationTarget.localEulerAngles;

        var animationCurveHubGui = RootBehaviour<Game>.Instance.animationCurveHub.gui;
        _pressRotationCurve = animationCurveHubGui.pressRotationCurve;
        _releaseOutRotationCurve = animationCurveHubGui.releaseOutRotationCurve;
        _pressRotationLoopCurve = animationCurveHubGui.pressRotationLoopCurve;
        _releaseOutsideAnimationDuration = _releaseOutRotationCurve.Duration();
        _pressAnimationDuration = _pressRotationCurve.Duration();
    }

    public override void Release(bool playAnimation = false)
    {
        base.Release(playAnimation);
        _spinTimeStart = Time.time;
        _spin = true;
        _didPlayStopSound = false;
    }

    public override void Tick()
    {
        base.Tick();
        
        if (onButton)
        {
            // Timers start only on entry, when the press timer is negative, so staying on the
            // button keeps them advancing.
            if (_pressAnimationTime < 0.0f)
            {
                _pressAnimationTime = 0.0f;
                _releaseOutsideAnimationTime = -1.0f;
                _pressLoopAnimationTime = 0.0f;
            }
        }
        else
        {
            // On leaving, the release-out animation starts from the last pressed angle.
            if (_pressAnimationTime > 0.0f)
            {
                _pressAnimationTime = -1.0f;
                _releaseOutsideAnimationTime = 0.0f;
            }
        }

        if (_pressAnimationTime >= 0.0f)
        {
            _pressAnimationTime += Time.deltaTime;
            // The loop curve is held at its time-0 value until the press curve's duration has
            // passed. After that it advances.
            if (_pressAnimationTime > _pressAnimationDuration)
            {
                _pressLoopAnimationTime += Time.deltaTime;
            }

            _pressRotation = _pressRotationCurve.Evaluate(_pressAnimationTime) + _pressRotationLoopCurve.Evaluate(_pressLoopAnimationTime);
            _rotation = _pressRotation;
            pressRotationTarget.localEulerAngles = _pressTargetOriginalRotation + new Vector3(0.0f, 0.0f, _rotation);
            
            if (pressedLoopSound != null)
            {
                // Called every frame while pressed, passing back the source returned by the
                // previous call.
                _pressedLoopSoundSource = AudioManager.PlayLoop(pressedLoopSound, _pressedLoopSoundSource, pan);
            }
        }
        else if (_releaseOutsideAnimationTime >= 0.0f)
        {
            _releaseOutsideAnimationTime += Time.deltaTime;
            // The release curve scales the final pressed angle. For example, 15 degrees with a
            // curve value of 0.5 gives 7.5 degrees.
            _rotation = _pressRotation * _releaseOutRotationCurve.Evaluate(_releaseOutsideAnimationTime);
                
            if (_releaseOutsideAnimationTime >= _releaseOutsideAnimationDuration)
            {
                // At the end, the timer returns to -1 and the last applied angle remains.
                _releaseOutsideAnimationTime = -1.0f;
            }

            pressRotationTarget.localEulerAngles = _pressTargetOriginalRotation + new Vector3(0.0f, 0.0f, _rotation);
        }

        var spinRot = Quaternion.identity;

        if (_spin)
        {
            // Spin progress is normalized over 0.65 seconds. For example, 0.325 seconds after
            // release evaluates the curve at 0.5.
            var spinCurveEvaluate = rotationCurve.Evaluate((Time.time - _spinTimeStart) / _spinDuration);
            spinRot = Quaternion.AngleAxis(-_spinEndAngle * spinCurveEvaluate, Vector3.forward);
            // Spinning ends only when the curve output is approximately 1. After that, spinRot
            // stays at identity, so spinTarget returns to _initialRotation.
            if (Mathf.Approximately(spinCurveEvaluate, 1.0f))
            {
                _spin = false;
            }

            // The loop sound plays below 80% of the curve. The stop sound plays once after that,
            // guarded by _didPlayStopSound.
            if (spinCurveEvaluate < 0.8f)
            {
                if (rotationLoopSound != null)
                {
                    _rotationLoopSoundSource = AudioManager.PlayLoop(rotationLoopSound, _rotationLoopSoundSource, pan);
                }
            }
            else
            {
                if (!_didPlayStopSound)
                {
                    if (rotationLoopStopSound != null)
                    {
                        AudioManager.PlayEffect(rotationLoopStopSound, pan);
                    }
                    _didPlayStopSound = true;
                }
            }
        }

        // Multiplying on the right applies the spin about the initial rotation's own z axis. This
        // runs every tick, even when not spinning.
        spinTarget.rotation = _initialRotation * spinRot;
    }
}
