/*
 * Drags a TrayFood with a touch. GrabFood binds this dragger to the tray food and keeps the touch
 * offset. OnTouchUpdate either hands the food to the scene once the touch leaves the tray and the
 * station allows spawning, or moves the food toward the touch with a spring and tilts it by its
 * velocity. OnTouchEnd plays the throw sound, sends the food to a plate, to the tap handler or to
 * the scene, and clears the tray food's dragger.
 */
using UnityEngine;

public class TrayFoodDragger : FoodDragger
{
	private TrayFood _trayFood;
	private bool _isPassedTouched;
	private float _grabFoodAnimationTime;
	private Vector3 _velocity;
	private Vector3 _target;
	private Vector3 _position;
	private Quaternion _rotation;
	private Vector3 _touchOffset;
	private float _zTargetDepth;

	protected override void GrabFood (FoodInstance foodInstance, STTouch touch, FoodDragger foodDragger ) {
		_trayFood = foodInstance.trayFood;
		_trayFood.dragger = this;
		// True when the grab was handed over from another dragger.
		_isPassedTouched = foodDragger != null;
		_position = _trayFood.transform.position;
		_rotation = _trayFood.transform.rotation;
		_velocity *= 0;
		_grabFoodAnimationTime = 0;
		_trayFood.OnFoodGrab (this);
		// The offset keeps the food from jumping under the finger; OnTouchUpdate fades it out over
		// 0.2 s.
		_touchOffset = _position - TrayTouchToPos(touch);
	}

	protected override void OnTouchStart ( STTouch touch ) {
	}

	protected override void OnTouchUpdate (STTouch touch) {
		// A tray food that is gone ends the drag through ReleaseFood.
		if( _trayFood == null || _trayFood.gameObject == null ) {
			ReleaseFood(false);
			return;
		}
		
		_grabFoodAnimationTime += Time.deltaTime;

		if( !_trayManager.IsScreenPositionOverTray((Vector3)touch.Position) && _stationManager.station.foodCanBeSpawned ) {
			_foodManager.PassTrayFoodToScene(_trayFood);
		} else {
			// Capping the step at 1/30 s keeps a long frame from making the spring overshoot.
			float tweakedDeltaTime = Mathf.Min(Time.deltaTime, 1.0f/30.0f);
			// Goes from 0 to 1 over 0.2 s; at 0.1 s half the touch offset remains and the food is
			// raised 0.15.
			float animationTime = Mathf.Min(1,_grabFoodAnimationTime/0.2f);
			_target = TrayTouchToPos(touch) + _touchOffset * (1-animationTime) + Vector3.up * Mathf.Lerp(0,0.3f,animationTime);

			//Leaky Integrator
			if( _grabFoodAnimationTime < 0.5f ) {
				Vector3 lerpedPosition = Vector3.Lerp(_position, _target, Time.deltaTime * 20 * 1);
				_velocity = (lerpedPosition - _position) / tweakedDeltaTime;
				_position = lerpedPosition;
			} else {
				Vector3 difference = _target - _position;

				const float leaky = 15;
				const float mult = 150;

				// Afterwards velocity decays by 15 × dt (at most all of it) and gains 150 × dt
				// times the gap, a damped spring.
				_velocity -= _velocity * Mathf.Min(1, leaky * tweakedDeltaTime);
				_velocity += difference * (mult * tweakedDeltaTime);
				_position = _position + _velocity * tweakedDeltaTime;
				_position.z = Mathf.Lerp(_trayFood.transform.position.z, _target.z, Time.deltaTime * 20);
			}

			//apply a tilt to exagerate movement:
			Vector3 normVelo = _velocity.normalized;
			normVelo.x *= 0.8f;
			normVelo.z = 1.0f;

			Quaternion targetTilt = Quaternion.Euler(
				Utils.SignedLerp(0,45,-normVelo.y),
				Utils.SignedLerp(0,10,-normVelo.x),
				Utils.SignedLerp(0,15,normVelo.x)
				);
			_rotation = Quaternion.Lerp(_rotation,Quaternion.Lerp(Quaternion.identity,targetTilt,_velocity.magnitude / 10.0f),Time.deltaTime * 10);

			// The depth always comes from SetDepth.
			_position.z = _zTargetDepth;
			_trayFood.transform.position = _position;
			_trayFood.transform.rotation = _rotation;
			transform.position = _position;
		}
	}

	protected override void OnTouchEnd (STTouch touch, bool canceled = false) {
		if( _trayFood.foodInstance != null ) {
			RootBehaviour<Game>.Instance.foodAudioController.PlayFoodThrown(_trayFood.foodInstance);
		}
		// Over the tray, a cancel goes back to the last plate, a tap goes to TapFood, and a quick
		// release with no last plate only targets Topper or Condiment plates.
		if( _trayManager.IsScreenPositionOverTray((Vector3)touch.Position) ) {
			if( canceled ) {
				_trayManager.DropFoodOnTrayPlate(_trayFood, _trayFood.lastTrayPlate);
			} else if( touch.Tapped ) {
				_trayManager.TapFood(_trayFood, touch);
			} else {
				if( _trayFood.lastTrayPlate == null && Game.time - touch.StartTime < STTouch.timeForTap ) {
					_trayManager.DropFoodOnNearestPlate(_trayFood, touch, false, false, Utils.EnumToMask(TrayPlateType.Topper) | Utils.EnumToMask(TrayPlateType.Condiment));
				} else {
					_trayManager.DropFoodOnNearestPlate(_trayFood, touch);
				}
			}
		} else {
			// Off the tray, if FoodManager gives no food and the touch was a tap or the tray
			// cannot pass it, a food not on a plate is dropped on the nearest Topper plate.
			Food food = _foodManager.PassTrayFoodToScene(_trayFood);
			if( food == null ) {
				if( touch.Tapped || !_trayManager.TryToPassTrayFoodToScene(_trayFood, touch) ) {
					if( _trayFood.trayPlate == null ) {
						_trayManager.DropFoodOnNearestPlate(_trayFood, touch, true, true, Utils.EnumToMask(TrayPlateType.Topper));
					}
				}
			}
		}
		_trayFood.dragger = null;
	}

	//helper function
	private Vector3 TrayTouchToPos (STTouch touch) {
		Vector3 screenPos = touch.Position;
		Camera trayCamera = _trayManager.GetTrayCamera(_trayFood.gameObject.layer);
		// Touch points map to a plane 8 units past the tray camera's near clip plane.
		screenPos.z = trayCamera.nearClipPlane + 8f;
		return trayCamera.ScreenToWorldPoint(screenPos);
	}

	protected override void ReleaseFood (FoodInstance foodInstance, bool isIntentionalReleaseByPlayer) {
		// Cleared only while this dragger still owns the food, so a dragger that took it over
		// stays set.
		if( _trayFood.dragger == this ) {
			_trayFood.dragger = null;
		}
	}

	public void SetDepth (float z) {
		_zTargetDepth = z;
	}

	public void TeleportTo (Vector3 targetPosition) {
		//This position is useful to know the actual local offset of the touch in the food from FoodPrep and also useful when passing food to tray to know z position
		_position = targetPosition;
	}
}
