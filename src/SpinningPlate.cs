/*
 * Turns touch drags into a lifted, spinning and tilting plate. OnTouchStart claims one touch, and
 * OnTouchUpdate turns that touch's angle around the plate's screen position into a smoothed yaw
 * and its vertical drag into tilt velocity. OnTouchEnd flings the plate with the last angle step,
 * and TryAddForce queues automatic spins while no touch is held. Tick decays the velocities,
 * integrates spin, lift and tilt, writes the plate and tilt transforms, and drives the spin loop
 * sound from the largest spin magnitude.
 */
using UnityEngine;

public class SpinningPlate : MasterBehaviour
{
	[Header("References")]
	public Transform foodParent;
	public Transform plateTransform;
    public Transform tiltTransform;
	public Collider plateCollider;
	AudioHubRestaurant.Presentation _audio;
	Camera _mainCamera;

	[Header("Settings")]
	public float liftTime = 0.3f;
	public float dropTime = 0.3f;
	public float liftAmount = 0.1f;
	public float spinAngleSpeed = 5f;
	[MinMaxRange(-180, 180)]
	public Vector2 minMaxTiltAngle = new Vector2(-10, 10);
	public float tiltAngleSpeed = 3f;

	public AnimationCurve liftCurve, dropCurve, tiltByLiftCurve, touchDistMultiplierCurve, soundVolumeCurve, soundPitchCurve;

		SASource _turntableSpinLoopSource;

	STTouch _touch;
	bool _isTouchingPlate = false;

	float _prevTouchAngle;

	Vector3 _initPlateLocalPosition;
	Quaternion _initPlateLocalRotation;

	float _spinAngle;
	float _spinningPlateVelocity;

	float _tiltAngle;
	float _tiltPlateVelocity;

	/// <summary>
	/// Spin still queued by TryAddForce, which Tick drains into _autoSpinVelocity in steps of 360
	/// per second.
	/// </summary>
	float _autoSpinVelocityTarget = 0;
	float _autoSpinVelocity = 0;

	/// <summary>
	/// Lift progress in [0, 1]: it rises over liftTime while touched and falls over dropTime after
	/// release.
	/// </summary>
	float _liftT = 0;
	float _liftY = 0;

	float _trackingRotationStart;

	Quaternion _yRot = Quaternion.identity;

	/// <summary>
	/// Raw accumulated touch angle; the smooth copy chases it and feeds _yRot.
	/// </summary>
	float _currentTouchAngle;
	float _currentTouchAngleSmooth;

	float _spinSoundAmount = 0;
    /// <summary>
    /// Last frame's touch angle step, reused by OnTouchEnd as the release fling.
    /// </summary>
    private float _deltaAngleUpdate;

    public override void Setup()
	{
		base.Setup();
		_initPlateLocalPosition = plateTransform.localPosition;
		_initPlateLocalRotation = plateTransform.localRotation;

		_audio = AudioHub.restaurant.presentation;

		_mainCamera = Game.Instance.cameraManager.mainCamera;
	}

	public override void Tick()
	{
		base.Tick();

		// spin plate velocity
		_spinningPlateVelocity = Mathf.Lerp(_spinningPlateVelocity, 0, (_isTouchingPlate ? 12 : 2) * Time.deltaTime);
		// The decay above brakes held plates at rate 12 and free ones at 2, and values below 0.01
		// snap to zero so the plate fully stops.
		if (Mathf.Abs(_spinningPlateVelocity) < 0.01f)
		{
			_spinningPlateVelocity = 0f;
		}

		// automatic spin hints
		if (!Mathf.Approximately(_autoSpinVelocityTarget, 0f))
		{
			// The step moves from the target into the velocity; for a negative target it is
			// negated, and if it would carry the target past zero, both the step and the target
			// are zeroed.
			float addSpinVelocity = 360f * Time.deltaTime;
			if (_autoSpinVelocityTarget < 0f)
			{
				addSpinVelocity = -addSpinVelocity;
				if (_autoSpinVelocityTarget - addSpinVelocity > 0)
				{
					_autoSpinVelocityTarget = 0f;
					addSpinVelocity = 0f;
				}
			}

			_autoSpinVelocityTarget -= addSpinVelocity;
			_autoSpinVelocity += addSpinVelocity;

			// slowly bring it back to zero
			_autoSpinVelocityTarget = Mathf.Lerp(_autoSpinVelocityTarget, 0f, Time.deltaTime);
		}

		// spin updates
		_autoSpinVelocity = Mathf.Lerp(_autoSpinVelocity, 0f, 5 * Time.deltaTime);

		// reset to zero for small values
		if (Mathf.Abs(_autoSpinVelocity) < 0.01f)
		{
			_autoSpinVelocity = 0f;
		}

		// Auto spin is subtracted, so a positive force turns the plate opposite to a positive
		// touch velocity.
		_spinAngle += (_spinningPlateVelocity - _autoSpinVelocity) * Time.deltaTime * spinAngleSpeed;
		// C# % keeps the sign of the dividend, so negatives are lifted into [0, 360): -30 stays
		// -30, then becomes 330.
		_spinAngle = _spinAngle % 360;
		if (_spinAngle < 0)
			_spinAngle = 360 + _spinAngle;

			// updates spin tilt velocity

		_tiltPlateVelocity = Mathf.Lerp(_tiltPlateVelocity, 0, 10 * Time.deltaTime);
		if (Mathf.Abs(_tiltPlateVelocity) < 0.01f)
		{
			_tiltPlateVelocity = 0f;
		}

		if (_isTouchingPlate)
		{
			if (_liftT < 1)
			{
				// With liftTime 0.3 at 60 frames per second, each frame adds about 0.056, so a
				// full lift takes 18 frames.
				_liftT += Time.deltaTime / liftTime;
					
					if (_liftT > 1)
						_liftT = 1;

				var t = liftCurve.Evaluate(_liftT);
				_liftY = t * liftAmount;
			}

			_tiltAngle += _tiltPlateVelocity * Time.deltaTime * tiltAngleSpeed;
		}
		else
		{
			if (_liftT > 0)
			{
				_liftT -= Time.deltaTime / dropTime;
				if (_liftT < 0)
					_liftT = 0;

				// As _liftT falls, 1 - _liftT rises from 0, so the drop curve is read forward over
				// the descent.
				var t = dropCurve.Evaluate(1 - _liftT);
				_liftY = t * liftAmount;
			}

			_tiltAngle = Mathf.Lerp(_tiltAngle, 0, 12 * Time.deltaTime);
		}

		// clamp tilt angle
		_tiltAngle = Mathf.Clamp(_tiltAngle, minMaxTiltAngle.x, minMaxTiltAngle.y);

		// Lift scales the tilt, so tiltByLiftCurve sets how much of the tilt angle shows at each
		// lift stage.
		var tiltByLift = tiltByLiftCurve.Evaluate(_liftT);

		// rotate holder around

		var pos = _initPlateLocalPosition + new Vector3(0, _liftY);
		plateTransform.localPosition = pos;

		var rot = _yRot * Quaternion.AngleAxis(_spinAngle, Vector3.up);
		var tilt = Quaternion.AngleAxis(_tiltAngle * tiltByLift, Vector3.right);

		// Spin is applied on top of the pose saved in Setup, while the tilt overwrites the tilt
		// transform's world rotation.
		plateTransform.localRotation = _initPlateLocalRotation * rot;
        tiltTransform.rotation = tilt;

        // turntable spin loop audio update
        var spinSoundAmountAbs = Mathf.Abs(_spinSoundAmount);
		var spinningPlateVelocityAbs = Mathf.Abs(_spinningPlateVelocity);
		var autoSpinVelocityAbs = Mathf.Abs(_autoSpinVelocity);
		// A largest magnitude of 40 reads the volume curve at 0.5 and the pitch curve at 0.4.
		if (spinningPlateVelocityAbs > 0.05f || spinSoundAmountAbs > 0.05f || autoSpinVelocityAbs > 0.01f)
		{
			var maxSpinVelocity = Mathf.Max(spinSoundAmountAbs, spinningPlateVelocityAbs);
			maxSpinVelocity = Mathf.Max(maxSpinVelocity, autoSpinVelocityAbs);
			var spinVolume = soundVolumeCurve.Evaluate(maxSpinVelocity / 80f);
			var spinPitch = soundPitchCurve.Evaluate(maxSpinVelocity / 100f);

			_turntableSpinLoopSource = AudioManager.PlayLoop(_audio.turntableSpinLoop, _turntableSpinLoopSource, tiltTransform.position, spinVolume, spinPitch);
		}
		_spinSoundAmount = Mathf.Lerp(_spinSoundAmount, 0, 10f * Time.deltaTime);
	}

	public void OnTouchStart(STTouch touch)
	{
		// Only one touch drives the plate; later touches are ignored until it ends or
		// ForceTouchRelease runs.
		if (_touch != null)
		{
			return;
		}

		_isTouchingPlate = true;
		_autoSpinVelocityTarget = 0; _autoSpinVelocity = 0;
		_touch = touch;
		_touch.Used = true;

		_currentTouchAngle = _currentTouchAngleSmooth;

		Vector3 target2DSpace = _mainCamera.WorldToScreenPoint(transform.position);
		_prevTouchAngle = PositionAngle(target2DSpace, touch.Position);

        _deltaAngleUpdate = 0;

        AudioManager.PlayEffect(_audio.turntableLift, touch, -1f, -1f);

		// This is the quaternion's y component, not an angle; OnTouchEnd compares against it for
		// tracking.
		_trackingRotationStart = plateTransform.rotation.y;
	}

	public void OnTouchUpdate(STTouch touch)
	{
		if (_touch != touch)
		{
			return;
		}

		// Previous minus current position, so its y is the vertical screen drag added to tilt
		// velocity below.
		var drag = touch.PrevPosition - touch.Position;
		Vector3 target2DSpace = _mainCamera.WorldToScreenPoint(transform.position);
		var touchAngle = PositionAngle(target2DSpace, touch.Position);
		var deltaAngle = touchAngle - _prevTouchAngle;
		// Wraps the step across the atan2 seam: going from 170 to -170 gives -340, which is
		// corrected to +20.
		if (deltaAngle > 180f)
			deltaAngle -= 360f;
		else if (deltaAngle < -180f)
			deltaAngle += 360f;

		Vector2 objViewportPosition = _mainCamera.WorldToViewportPoint(transform.position);
		Vector2 touchViewportPosition = new Vector2(touch.Position.x / Screen.width, touch.Position.y / Screen.height);
		var dist = Vector2.Distance(objViewportPosition, touchViewportPosition);

		// The step is weighted by the touch's viewport distance from the plate, then smoothed at
		// rate 12 into the yaw.
		_currentTouchAngle += deltaAngle * touchDistMultiplierCurve.Evaluate(dist);
		_currentTouchAngleSmooth = Mathf.Lerp(_currentTouchAngleSmooth, _currentTouchAngle, 12 * Time.deltaTime);
		_yRot = Quaternion.AngleAxis(_currentTouchAngleSmooth, Vector3.up);
		_tiltPlateVelocity += drag.y;

		// Steps of 90 degrees or more add nothing to the spin sound.
		if (Mathf.Abs(deltaAngle) < 90f)
		    _spinSoundAmount += deltaAngle;

        _deltaAngleUpdate = deltaAngle;

        _prevTouchAngle = touchAngle;
	}

	public void OnTouchEnd(STTouch touch)
	{
		// Any ending touch releases a held plate; it is not compared with the owning touch.
		if (!_isTouchingPlate)
		{
			return;
		}

		Vector3 target2DSpace = _mainCamera.WorldToScreenPoint(transform.position);

		var curTouchAngle = PositionAngle(target2DSpace, touch.Position);
		var prevTouchAngle = PositionAngle(target2DSpace, touch.PrevPosition);

		Vector2 objViewportPosition = _mainCamera.WorldToViewportPoint(transform.position);
		Vector2 touchViewportPosition = new Vector2(touch.Position.x / Screen.width, touch.Position.y / Screen.height);
		var dist = Vector2.Distance(objViewportPosition, touchViewportPosition);

        // A last step of 5 degrees at curve value 1 adds +20, and the total is clamped to ±100.
        _spinningPlateVelocity += _deltaAngleUpdate * 4 * touchDistMultiplierCurve.Evaluate(dist);
        _spinningPlateVelocity = Mathf.Clamp(_spinningPlateVelocity, -100, 100);

		AudioManager.PlayEffect(_audio.turntableDrop, touch, -1f, -1f);


		_isTouchingPlate = false;
		_touch = null;

		if (Mathf.Abs(_trackingRotationStart - plateTransform.rotation.y) > 0.01f)
			Tracking.TrackedPlayerActions[Tracking.PlayerActions.PlateRotation] = "Yes";
	}

	public bool IsTouchingPlate(STTouch touch)
	{
		Ray touchRay = touch.ToRay();

		RaycastHit hit;
		if (plateCollider.Raycast(touchRay, out hit, 100f))
		{
			return true;
		}

		return false;
	}

	public bool IsSameTouch(STTouch touch)
	{
		return (touch == _touch);
	}

	public void ForceTouchRelease()
	{
		// Unlike OnTouchEnd, this releases the plate without a fling, a drop sound or tracking.
		_isTouchingPlate = false;
		_touch = null;
	}

	float PositionAngle(Vector2 pos1, Vector2 pos2)
	{
		// Angle in degrees of the vector from pos2 to pos1, negated; atan2 keeps it within [-180,
		// 180].
		return -Mathf.Atan2(pos1.y - pos2.y, pos1.x - pos2.x) * 180f / Mathf.PI;
	}

	public void TryAddForce(float force)
	{
		// touch wins over turntable.
		if (_isTouchingPlate)
		{
			return;
		}

		// augument allowing negative forces
		_autoSpinVelocityTarget += force;
		// Forces accumulate in the queued target, which Tick later drains into auto spin.
		_autoSpinVelocityTarget = Mathf.Clamp(_autoSpinVelocityTarget, -100, 100);
        
	}

	public void ResetToInitValues()
	{
		// Velocities, lift and tilt are left as they are; only the rotation and angle state are
		// reset.
		plateTransform.localRotation = _initPlateLocalRotation;
		_spinAngle = 0f;
		_yRot = Quaternion.identity;
		_currentTouchAngle = 0f;
		_currentTouchAngleSmooth = 0f;
    }
}
