using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// A tray item the player lifts, drags and shakes; movement, scale and rotation are built each
/// frame from working values and written to moveRotatePivot and scalePivot.
/// </summary>
public class Condiment : MasterBehaviour, ITrayObject 
{

    public enum CondimentType 
    {
        None,
        Salt,
        Pepper,
        SoySauce,
        Wasabi,
        Ketchup,
        Sprinkles,
        Mayo,
        SesamSeeds,
        Lemon,
        Roe,
        ChoclateSause,
        HotSauce,
        DressingSauce,
    }
    
    #region Inspector
    [Header("References")]
    public Collider touchCollider;
    public Transform moveRotatePivot;
    public Transform scalePivot;

    [Header("Configuration")]
    public Transform shakeRotation;
    public Transform pickUpRotation;

    [Header("Particles Configuration")]
    public CondimentParticles particles;

    private TrayManager _trayManager;

    [Header("Food affectance")]
    public FoodAffectance[] foodAffectances;
    public CondimentType type; 
    #endregion

    #region Variables

    private STTouch _touch;
    
    #region Working values (What's used to generate the final world matrix)

    #region Pivots

    #region Tray

    // Vertical center pivot (tray item)
    private Vector3 _position;

    private float _heightOffset;

    // Scale pivot (tray item)
    private Vector3 _scale;

    // Rotation pivot (tray item)
    private Quaternion _rotation;

    // Reorientation pivot (container)
    private Quaternion _scalePivotRotation;

    #endregion

    private Vector3 _velocity;
    private Vector3 _lerpedVelocity;
    private Vector3 _prevPos;

    #endregion

    #region Original values (What are the base values to make the animations)

    // Reorientation pivot (container) 
    private Quaternion _containerOriginalRotation;

    // Vertical center pivot (tray item) 
    private Vector3 _originalPosition;

    // Scale pivot (tray item)
    private Vector3 _originalScale;

    // Rotation pivot (tray item)
    private Quaternion _originalRotation;

    // Reorientation pivot (container)
    private Quaternion _scalePivotOriginalRotation;

    // Scale pivot offset (tray item)
    private Vector3 _outputLocalToScalePosition;

    #endregion

    #region Release Animation

    // Release animation
    private float _releaseAnimationDuration;
    /// <summary>
    /// A value of -1 means the release animation is idle; Tick only animates while this is zero or
    /// more.
    /// </summary>
    private float _releaseAnimationTime = -1;
    private Vector3 _releaseAnimationStartPos;
    private Quaternion _releaseAnimationStartRot;
    private Vector3 _releaseAnimationStartScale;
    private NormalizedVector3AnimationCurve _releaseAnimationCurve;
    private AnimationCurve _releaseHeightAnimationCurve;

    // Release bounce
    private Vector3 _releaseBounceDirection;
    private float _releaseBounceAnimationDuration;
    /// <summary>
    /// -1 means idle; set to 0 when the release curve ends so the bounce phase starts on the next
    /// Tick.
    /// </summary>
    private float _releaseBounceAnimationTime = -1;
    private NormalizedVector3AnimationCurve _releaseBounceAnimationCurve;
    private AnimationCurve _releaseBounceRotAnimationCurve;
    private float _releaseBounceStrength = 1f;

    #endregion

    // PickUp animation
    private float _pickUpAnimationDuration;
    /// <summary>
    /// Starts at -1 and is reset to 0 on every touch start by DoPickUpAnimation.
    /// </summary>
    private float _pickUpAnimationTime = -1;
    private Vector3 _pickUpAnimationStartScale;
    private Quaternion _pickUpAnimationStartRot;
    private Vector3 _pickUpAnimationStartPos;
    private NormalizedVector3AnimationCurve _pickUpAnimationCurve;

    #region Object Animation
    [Header("Object Animation")]
    public Animation animationObject;
    public string pickupAnimationName;
    public string releaseAnimationName;
    #endregion

    // Shaking
    private bool _isPendingToShake = false;
    private bool _isPendingToNonMotionShake = false;
    private float _shakeAnimationDuration;
    /// <summary>
    /// -1 means no shake is running; Shake only starts a new one while this is negative, otherwise
    /// it queues one.
    /// </summary>
    private float _shakeAnimationTime = -1;
    /// <summary>
    /// Set to 1.5 for shakes triggered by holding still, 1 for shakes triggered by motion.
    /// </summary>
    private float _shakeAnimationSpeed = 1;
    private NormalizedVector3AnimationCurve _shakeAnimationCurve;

    private Vector3 _prevTouchWorldDelta;
    private Vector2 _prevTouchWorldPos;
    private Vector3 _pickUpRotation;
    private Quaternion _shakeEndRot;

    // No motion detect
    private float _detectNoMotion = 0f;

    #endregion

    #endregion

    #region MasterBehaviour inherited methods

    /// <summary>
    /// Called during Game.Setup, before Station's OnSetup.
    /// </summary>
    public override void Setup() 
	{
        base.Setup();

        _trayManager = Game.Instance.trayManager;

        // Pivots setup

        _position = moveRotatePivot.position;
        _rotation = moveRotatePivot.rotation;
        _scale = scalePivot.localScale;
        _originalPosition = _position;
        _originalScale = _scale;
        _originalRotation = _rotation;
        _scalePivotOriginalRotation = scalePivot.localRotation;
        _scalePivotRotation = _scalePivotOriginalRotation;
        _containerOriginalRotation = moveRotatePivot.localRotation;

        // Spray point stored in scalePivot space so it follows scale and rotation of the scale
        // pivot.
        _outputLocalToScalePosition = scalePivot.InverseTransformPoint(moveRotatePivot.position);

        _shakeEndRot = shakeRotation.rotation;
        _pickUpRotation = pickUpRotation.eulerAngles;

        // Animations setup

        var crv = Game.Instance.animationCurveHub.condiments;

        _pickUpAnimationCurve = crv.pickUpCondimentCurve;
        _pickUpAnimationDuration = _pickUpAnimationCurve.Duration();

        _releaseHeightAnimationCurve = crv.releaseCondimentHeightCurve;
        _releaseAnimationCurve = crv.releaseCondimentCurve;
        _releaseAnimationDuration = _releaseAnimationCurve.Duration();
        _releaseBounceAnimationCurve = crv.releaseCondimentBounceCurve;
        _releaseBounceRotAnimationCurve = crv.releaseCondimentBounceRotationCurve;
        _releaseBounceAnimationDuration = _releaseBounceAnimationCurve.Duration();

        _shakeAnimationCurve = crv.shakeCondimentCurve;
        _shakeAnimationDuration = _shakeAnimationCurve.Duration();
    }

    /// <summary>
	/// Update the position of the visual object. Said object simulates a position based on momentum.
	/// </summary>
    public void UpdatePosition(Vector3 position)
    {
        transform.position = position;
        // Re-reads the pivot after moving the root so the rest pose follows the new spawn
        // position.
        _position = moveRotatePivot.position;
        _originalPosition = _position;
    }
    
    /// <summary>
	/// Call this method to update all transform related with the spawner.
	/// </summary>
	public override void Tick() 
	{
        base.Tick();

        // Release/bounce animation, this should happen in the very last frame of execution
        // so we can correctly evaluate velocity and apply it properly when the food is released.
        if (_releaseAnimationTime >= 0)
        {
            if (_releaseAnimationTime < _releaseAnimationDuration)
            {
                _releaseAnimationTime += Time.deltaTime;
                // Normalised 0..1 time for the height and scale curves; the position curve is
                // sampled in seconds instead.
                float t = _releaseAnimationTime / _releaseAnimationDuration;
                var curvedT = _releaseAnimationCurve.Evaluate(_releaseAnimationTime);

                // Position 

                _position = Vector3.LerpUnclamped(_releaseAnimationStartPos, _originalPosition, curvedT.x);
                _position.y += _releaseHeightAnimationCurve.Evaluate(t);

                // Rotation

                _rotation = Quaternion.LerpUnclamped(_releaseAnimationStartRot, _originalRotation, curvedT.y);

                // Scale

                _scale = Vector3.LerpUnclamped(_releaseAnimationStartScale, _originalScale, curvedT.z);
                var addScale =
                        Game.Instance.animationCurveHub.condiments.releaseCondimentScaleCurve.Evaluate(t);
                // Z reuses the X component so width and depth always grow together.
                _scale.x += addScale.x; _scale.y += addScale.y; _scale.z += addScale.x;

                // Did it finished?
                if (_releaseAnimationTime >= _releaseAnimationDuration)
                {
                    // The frame the release curve completes hands over to the bounce branch.
                    _releaseBounceAnimationTime = 0;
                }
            }
            else
            {
                _releaseBounceAnimationTime += Time.deltaTime;
                var animVector = _releaseBounceAnimationCurve.Evaluate(_releaseBounceAnimationTime);

                // Bounce offsets are measured from the rest pose, not from the last release frame.
                _position = _originalPosition;
                _position += _originalRotation * new Vector3(0, animVector.x, 0) /* Height */;

                float scalePivotAngle = _releaseBounceRotAnimationCurve.Evaluate(_releaseBounceAnimationTime / _releaseBounceAnimationDuration);
                // Strength 0 gives a 2 degree tilt and strength 1 a 15 degree tilt; a swing of 1.5
                // units gives strength 0.5, about 8.5 degrees.
                scalePivotAngle *= Mathf.Lerp(2f, 15f, _releaseBounceStrength);
                _scalePivotRotation = _scalePivotOriginalRotation * Quaternion.AngleAxis(scalePivotAngle, _releaseBounceDirection);

                _scale = _originalScale;
                var addScale = Game.Instance.animationCurveHub.condiments.releaseCondimentScaleCurve.Evaluate(1f);
                // The bounce curve's y and z channels scale the final squash instead of adding to
                // it.
                addScale.x *= animVector.y; addScale.y *= animVector.z;
                _scale.x += addScale.x; _scale.y += addScale.y; _scale.z += addScale.x;

                if (_releaseBounceAnimationTime >= _releaseBounceAnimationDuration)
                {
                    // Both timers go back to -1 so the object rests and Tick stops writing the
                    // transform.
                    _releaseBounceAnimationTime = -1;
                    _releaseAnimationTime = -1;
                }
            }

            moveRotatePivot.SetPositionAndRotation(_position, _rotation);
            scalePivot.localScale = _scale;
            scalePivot.localRotation = _scalePivotRotation;
        }

        // Runs every Tick, animating or not, so velocity is current when a touch takes over.
        _velocity = (_position - _prevPos) / Time.deltaTime;
        _prevPos = _position;
    }

    #endregion

    #region ITrayObject methods

    /// <summary>
    /// Returns boolean value indicating if the given collider is the same as the one in this object.
    /// </summary>
    /// <param name="collider"></param>
    /// <returns></returns>
	public bool HasCollider(Collider collider)
	{
        return collider == touchCollider;
	}

	/// <summary>
	/// Do the release animation.
	/// </summary>
	private void DoReleaseAnimation()
	{
        _releaseAnimationTime = 0f;
        _releaseAnimationStartPos = _position;
        _releaseAnimationStartRot = _rotation;
        _releaseAnimationStartScale = _scale;

        // Bounce direction

        // bounce direction based on swing direction
        _releaseBounceDirection = (_position - _originalPosition);
        // bounce strength based on swing power
        _releaseBounceStrength = _releaseBounceDirection.magnitude / 3f;
        // swap axes
        _releaseBounceDirection = new Vector3(_releaseBounceDirection.y, _releaseBounceDirection.z, _releaseBounceDirection.x);
        // A zero swing leaves a zero vector here, which Quaternion.AngleAxis turns into no tilt.
        _releaseBounceDirection.Normalize();

        // Do any animation in the object animation?

        if (animationObject && !string.IsNullOrEmpty(releaseAnimationName))
        {
            animationObject.Play(releaseAnimationName);
        }
    }

    /// <summary>
    /// Do the pick up animation.
    /// </summary>
    private void DoPickUpAnimation()
    {
        _pickUpAnimationTime = 0f;
        _pickUpAnimationStartPos = _originalPosition;
        _pickUpAnimationStartRot = _originalRotation;
        _pickUpAnimationStartScale = _originalScale;

        // Do any animation in the object animation?

        if (animationObject && !string.IsNullOrEmpty(pickupAnimationName))
        {
            animationObject.Play(pickupAnimationName);
        }
    }

    /// <summary>
	/// Returns the position where particles should be sprayed from.
	/// </summary>
    public Vector3 GetParticlesSpawnPosition()
	{
        return (scalePivot.TransformPoint(_outputLocalToScalePosition));
	}

    /// <summary>
	/// Returns the rotation where particles should be sprayed towards.
	/// </summary>
    public Quaternion GetParticlesSpawnRotation()
    {
        return (moveRotatePivot.rotation);
    }

    /// <summary>
    /// Shake condiment.
    /// </summary>
    public void Shake()
    {
        if (_shakeAnimationTime < 0f)
        {
            _shakeAnimationTime = 0f;
            _isPendingToShake = false;
            // A queued no-motion shake plays 1.5 times faster.
            _shakeAnimationSpeed = _isPendingToNonMotionShake ? 1.5f : 1;
            _isPendingToNonMotionShake = false;
        }
        else
        {
            _isPendingToShake = true;
        }
    }

    /// <summary>
    /// Called just before the layer change, this method can be used to change world space coordinates
    /// of anything needed to ensure the object remains in a correct position through the layer change.
    /// </summary>
    /// <param name="targetLayer">Target layer where this object will get moved to.</param>
    public void OnLayerChange(int targetLayer)
    {
        var pos = trans.position;
        var fromCam = _trayManager.GetTrayCamera(gameObject.layer);
        var toCam = _trayManager.GetTrayCamera(targetLayer);

        // Keep the same screen position when seen through the target tray camera
        Vector3 newPos = toCam.ScreenToWorldPoint(fromCam.WorldToScreenPoint(pos));
        Vector3 change = newPos - pos;

        // Working and previous positions move by the same offset so the layer switch produces no
        // velocity spike.
        _position += change;
        _prevPos += change;
        gameObject.transform.position = newPos;

        GameObjectExtensions.SetLayerRecursively(gameObject, targetLayer);
    }

    /// <summary>
    /// Returns the layer this object is current in.
    /// </summary>
    /// <returns></returns>
    public int GetLayer()
    {
        return gameObject.layer;
    }

    /// <summary>
    /// Returns a boolean value indicating if the current object has any binded touch.
    /// </summary>
    /// <returns></returns>
	public bool HasTouch()
	{
        return _touch != null;
	}

	/// <summary>
	/// Returns the currently bounded touch.
	/// </summary>
	/// <returns></returns>
	public STTouch GetTouch()
	{
        return _touch;
	}

    /// <summary>
    /// Assigns a new touch to this object (must have been start this frame)
    /// </summary>
    /// <param name="touch"></param>
    public void PassTouch(STTouch touch) 
	{
		_touch = touch;
	}

    /// <summary>
    /// Finishes a touch session regardless of touch state.
    /// </summary>
    public void ReleaseTouch()
	{
        // Runs the end logic before clearing the touch, because OnTouchEnd only plays the release
        // while _touch is set.
        OnTouchEnd(_touch);
        _touch = null;
	}

    /// <summary>
    /// Called by the Tray everytime a PassTouch has been performed.
    /// </summary>
    public void TouchTick() 
	{
		// Start
		if (_touch != null)
        {
            if (_touch.State == STTouchState.Press)
            {
                OnTouchStart(_touch);
            }
            else if (_touch.State == STTouchState.Hold) // Update
            {
                OnTouchUpdate(_touch);
            }
            else
            {
                OnTouchEnd(_touch);
				_touch = null;
            }
        }
	}

    /// <summary>
    /// Called when a touch started on the object.
    /// </summary>
    /// <param name="touch"></param>
    protected virtual void OnTouchStart(STTouch touch)
    {
        _trayManager.MoveToLayer(this, _trayManager.trayLayer);

        // Cancels a bounce in progress and clears its tilt so the pickup starts from the rest
        // orientation.
        if (_releaseAnimationTime != -1)
        {
            _scalePivotRotation = _scalePivotOriginalRotation;
            scalePivot.localRotation = _scalePivotRotation;
        }

        _releaseAnimationTime = -1;
        // Clears the smoothed screen tilt so a new grab does not inherit the last one.
        _lerpedPositionLerp = Quaternion.identity;
        DoPickUpAnimation();

        // Record stats: registers which condiment type was used.
        Tracking.RegisterCondimentTypeUsage(type);

        _trayManager.audioController.LiftCondiment(type, touch);
        _prevTouchWorldPos = TouchToPosition(touch);
        _heightOffset = 0;
    }

    Quaternion _lerpedPositionLerp;

    /// <summary>
    /// Called when an active touch updates on the object (once per frame).
    /// </summary>
    /// <param name="touch"></param>
    protected virtual void OnTouchUpdate(STTouch touch)
    {
        Vector3 touchPos = TouchToPosition(touch);
        touchPos.z =_trayManager.GetOverlayDepth();

        // Pick up animation
        _pickUpAnimationTime += Time.deltaTime;
        float t = _pickUpAnimationTime / _pickUpAnimationDuration;

        // Shake animation detection
        var worldPos = Vector3.Lerp(_prevTouchWorldPos, TouchToPosition(_touch), Time.deltaTime * 30);
        float superMagicDelta = worldPos.y - _prevTouchWorldPos.y;

        // Shake detection waits until the pickup animation has finished.
        if (t > 1f)
        {
            // Do no motion detection (and shaking by this cause)
            if (_shakeAnimationTime < 0f && Vector2.Distance(worldPos, _prevTouchWorldPos) < 0.1f)
            {
                // After about two seconds of holding nearly still (under 0.1 units a frame) a
                // shake is queued; any movement re-arms the timer with some random jitter.
                _detectNoMotion -= Game.deltaTime;
                if (_detectNoMotion < 0f)
				{
                    _isPendingToShake = true;
                    _isPendingToNonMotionShake = true;
                }

            }
            else
            {
                _detectNoMotion = UnityEngine.Random.Range(1.9f, 2.1f);
            }

            // A motion shake fires when the vertical movement reverses from downward to upward.
            if (_isPendingToShake || (superMagicDelta > 0.01f && _prevTouchWorldDelta.y < -0.0001f))
            {
                Shake();
            }
        }

        _prevTouchWorldDelta.y = superMagicDelta;
        _prevTouchWorldPos = worldPos;

        // The step is capped at 1/15 s so the spring below stays stable on slow frames.
        var independentFramerate = Mathf.Min(Time.deltaTime, 1f / 15f);

        // Offset correction
        Vector3 pickUpPos = _pickUpAnimationCurve.Evaluate(_pickUpAnimationTime);
        
        // Set raw position

        // Dat magic!!
        _position.y -= _heightOffset;
        Vector3 vel = touchPos - _position;
        // Damping removes 20 times the step of the velocity each frame, capped at all of it; then
        // a spring of 300 per second pulls toward the touch and speed is capped at 300.
        _velocity -= _velocity * Mathf.Min(20f * independentFramerate, 1f);
        _velocity += vel * independentFramerate * 300f;
        _velocity = Vector3.ClampMagnitude(_velocity, 300f);
        _heightOffset = pickUpPos.x;
        _position.y += _heightOffset;

        _position += _velocity * independentFramerate;
        _position.z = touchPos.z;

        // Do we need to shake the object?

        float moveRotateShakeOffsetAngle = 0f;
        float shakeRotationSmoothness = 0f;
        var moveRotateShakeOffset = Vector3.zero;

        if (_shakeAnimationTime >= 0f)
        {
            float prevShakeAnimationTime = _shakeAnimationTime;
            _shakeAnimationTime += Game.deltaTime * _shakeAnimationSpeed;

            // Shake object animation
            var shake = _shakeAnimationCurve.Evaluate(_shakeAnimationTime);

            moveRotateShakeOffset = new Vector3(shake.y, shake.z, shake.y);
            moveRotateShakeOffsetAngle = shake.x * -45f;
            shakeRotationSmoothness = shake.x;

            /*  Do the particle emit animation */

            // (Not sure about this value 0.65)
            float emitTime = _shakeAnimationDuration * 0.65f;
            if ((prevShakeAnimationTime < emitTime) && _shakeAnimationTime >= emitTime)
            {
                int overlayLayer = -1;
                // Particles use this object's layer only when the touch is over the tray;
                // otherwise -1 is passed.
                if (_trayManager.IsScreenPositionOverTray(touch.Position, 0, -1))
                {
                    overlayLayer = gameObject.layer;
                }
                _trayManager.condimentsTray.Emit(this, 1, overlayLayer);
                _trayManager.audioController.ShakeCondiment(type, touch);
            }

            if (_shakeAnimationTime >= _shakeAnimationDuration)
            {
                _shakeAnimationTime = -1f;
            }
        }

        // Set scale
        var pickUpLerpVector = new Vector3(pickUpPos.y, pickUpPos.z, pickUpPos.y);
        _scale = Utils.MemberWiseLerp(_pickUpAnimationStartScale, _originalScale * 1.2f, pickUpLerpVector) + moveRotateShakeOffset;

        //Set rotation
        Vector3 pickUpRot = _pickUpRotation;
        Quaternion pickUpRotation = Quaternion.LerpUnclamped(Quaternion.identity, Quaternion.Euler(pickUpRot),
                Game.Instance.animationCurveHub.condiments.pickUpCondimentRotCurve.x.Evaluate(_pickUpAnimationTime));

        // Tilt follows the touch's offset from screen centre: up to 60 degrees vertically and up
        // to 30 horizontally.
        float xRot = Utils.SignedLerp(0, 60, -((touch.Position.y - Screen.height * .5f) / (Screen.height * .5f)));
        float yRot = Utils.SignedLerp(0, 30, ((touch.Position.x - Screen.width * .5f) / (Screen.width * .5f)));
        // The screen tilt blends in only after the pickup passes its halfway point.
        var lerpedPosition = Quaternion.Lerp(Quaternion.identity, Quaternion.Euler(yRot, yRot, xRot), (t - .5f) / (0.5f));
        _lerpedPositionLerp = Quaternion.Lerp(_lerpedPositionLerp, lerpedPosition, Time.deltaTime * 50f);
        lerpedPosition = _lerpedPositionLerp;

        _lerpedVelocity = Vector3.Lerp(_lerpedVelocity, _velocity, Time.deltaTime * 10f);

        float clampVel = 50;

        // Smoothed velocity leans the object up to 50 degrees on each axis, at 6 degrees per unit
        // of speed.
        Quaternion velocityRotation = Quaternion.Euler(0f, Mathf.Clamp(-_lerpedVelocity.x * 6f, -clampVel, clampVel), Mathf.Clamp(_lerpedVelocity.y * 6f, -clampVel, clampVel));
        Quaternion moveAndShakeFinalRotation = Quaternion.LerpUnclamped(velocityRotation * pickUpRotation * lerpedPosition * _originalRotation, _shakeEndRot, shakeRotationSmoothness);
        // The blend reaches the full target 0.05 s into the pickup.
        _rotation = Quaternion.Lerp(_pickUpAnimationStartRot, moveAndShakeFinalRotation, _pickUpAnimationTime / 0.05f); 


        // Apply to transform
        moveRotatePivot.SetPositionAndRotation(_position, _rotation);
        scalePivot.localScale = _scale;
    }

    /// <summary>
    /// Called when the touch ended on the object.
    /// </summary>
    /// <param name="touch"></param>
    protected virtual void OnTouchEnd(STTouch touch)
    {
        _trayManager.MoveToLayer(this, _trayManager.condimentsTray.layer);
        // A touch end with no bound touch only moves the layer back, with no release animation or
        // sound.
        if (_touch != null)
            {
            DoReleaseAnimation();
            _trayManager.audioController.PutBackCondiment(type, touch);
        }
    }

	/// <summary>
	/// Transforms touch position into object position in world space.
	/// </summary>
	/// <param name="touch"></param>
	protected virtual Vector3 TouchToPosition(STTouch touch)
	{
        // Receives touch coordinates and outputs world position depending on the tray camera the object is in
        return _trayManager.TouchToTrayPos(touch, gameObject.layer);
    }

    #endregion

}

[System.Serializable]
public class CondimentParticles
{
    public ParticleSystem particleSystemPrefab;
    public Color color;
    public MutableValue emitCount;
    public MutableValue emitSpeed;
    public float emitRadius;
    public float gravityFactor = 1f;
    public bool splatFood = true;
}
