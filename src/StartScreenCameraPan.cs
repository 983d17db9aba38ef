/*
 * Moves the start-screen camera along one of two timed pans. The intro pan changes only local
 * position. The restaurant pan changes position and rotation and can play forward or reversed
 * after a delay. The trigger methods load the parameters, and `Update` advances a normalised time
 * `_t` through the curves until it passes 1. Callers poll the current pan through `IsDonePanning`
 * and `IsIntroPanning`.
 */
using UnityEngine;

public class StartScreenCameraPan : MonoBehaviour
{
    enum CameraPanType
    {
        None,
        Intro,
        Done,
        Restaurant,
        RestaurantReversed
    }

    [Header("Intro pan")]
    public Vector3 introPanStartPos;
    public Vector3 introPanTargetPos;
    public AnimationCurve introPanPosCurve;
    public float introPanDuration;

    [Header("Restaurant pan")]
    public Vector3 panStartPos;
    public Vector3 panTargetPos;
    public Vector3 panTargetRot;
    public AnimationCurve panPosCurve;
    public AnimationCurve panRotCurve;

    public float panDurationIntoRestaurant = 4;
    public float panDurationFromRestaurant = 2;

    /// <summary>
    /// Starts as None, so `Update` does nothing until a trigger method is called.
    /// </summary>
    CameraPanType _cameraPanType;

    Vector3 _startPos;
    /// <summary>
    /// Only `Start` sets this, so the restaurant pan rotates from the camera's rotation at scene
    /// start.
    /// </summary>
    Quaternion _startRot;

    Vector3 _targetPos;
    Vector3 _targetRotEuler;

    AnimationCurve _posCurve;
    AnimationCurve _rotCurve;

    float _t;
    float _duration;
    float _delay;

    void Start()
    {
        _startPos = this.transform.localPosition;
        _startRot = this.transform.localRotation;
    }

    void Update()
    {
        if (_cameraPanType == CameraPanType.None || _cameraPanType == CameraPanType.Done)
        {
            return;
        }

        // The frame on which `_t` passes 1 still applies a pose. Only after that is the pan marked
        // Done.
        if (_t <= 1)
        {
            // While the delay runs, `_t` is held, but the pose at that `_t` is still applied every
            // frame.
            if (_delay > 0)
            {
                _delay -= Time.deltaTime;
            }
            else
            {
                _t += Time.deltaTime / _duration;
            }

            // In a reversed pan `_t` starts at 0.5, so the curves run from 0.5 back to 0. With
            // `panDurationFromRestaurant` = 2, that takes 1 s after the delay.
            float time = _cameraPanType == CameraPanType.RestaurantReversed ? 1 - _t : _t;
            transform.localPosition = Vector3.Lerp(_startPos, _targetPos, _posCurve.Evaluate(time));

            // The intro pan clears the rotation curve, so it leaves rotation untouched.
            if (_rotCurve != null)
            {
                transform.localRotation = Quaternion.Lerp(_startRot, Quaternion.Euler(_targetRotEuler), _rotCurve.Evaluate(time));
            }

            if (_t > 1)
            {
                _cameraPanType = CameraPanType.Done;
            }
        }
        else
        {
            _cameraPanType = CameraPanType.Done;
        }
    }

    public void TriggerIntroCameraMovement()
    {
        _t = 0;
        _duration = introPanDuration;
        _delay = 0;
        _cameraPanType = CameraPanType.Intro;

        _startPos = introPanStartPos;
        _targetPos = introPanTargetPos;
        _posCurve = introPanPosCurve;
        _rotCurve = null;

        // Snaps the camera to the intro start at once. The restaurant pan does not snap.
        transform.localPosition = _startPos;
    }

    public void TriggerRestaurantCameraMovement(bool reversed = false, float startDelay = 0)
    {
        if (reversed)
        {
            _t = 0.5f;
            _cameraPanType = CameraPanType.RestaurantReversed;
        }
        else
        {
            _t = 0;
            _cameraPanType = CameraPanType.Restaurant;
        }

        _duration = reversed ? panDurationFromRestaurant : panDurationIntoRestaurant;
        _delay = startDelay;

        _startPos = panStartPos;
        _targetPos = panTargetPos;
        _targetRotEuler = panTargetRot;
        _posCurve = panPosCurve;
        _rotCurve = panRotCurve;
    }

    public bool IsDonePanning()
    {
        return _cameraPanType == CameraPanType.Done;
    }

    public bool IsIntroPanning()
    {
        return _cameraPanType == CameraPanType.Intro;
    }
}
