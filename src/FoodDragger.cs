/*
 * Base for pooled draggers, each of which owns one food instance plus the touches moving it.
 * `SetFood` claims a dragger and activates it. `Update` feeds the first touch to `_OnTouchUpdate`,
 * which handles hovering over a station border or over the tray. `OnTouch` drops released touches
 * and, once none remain, ends the drag. Ending releases the food and frees the dragger back to the
 * controller. Subclasses fill in the empty virtual hooks.
 */
using System.Collections.Generic;
using UnityEngine;

public class FoodDragger : MonoBehaviour
{
	protected FoodInstance _draggedFoodInstance;
	protected TrayManager _trayManager;
	protected StationManager _stationManager;
	protected FoodManager _foodManager;
	protected FoodDraggerController _draggerController;
	protected float _overTrayTime = 0;
	/// <summary>
	/// Positive values count hover time at a screen border. A negative value is a cooldown after a
	/// station change, counting back up to 0.
	/// </summary>
	protected float _overBorderTime = 0;
	protected bool _isAvailable = true;

	protected List<STTouch> _touches = new List<STTouch>();

	protected virtual void Awake() {
		_trayManager = Game.Instance.trayManager;
		_stationManager = Game.Instance.stationManager;
		_foodManager = Game.Instance.foodManager;
		_draggerController = Game.Instance.foodDraggerController;
	}

	protected virtual void Start() {
	}

	protected virtual void Update() {
		if (_touches.Count > 0) {
			STTouch touch = _touches[0];
			_OnTouchUpdate(touch);
		}
	}

	protected virtual void FixedUpdate() {
		if (_touches.Count > 0) {
			STTouch touch = _touches[0];
			OnTouchFixedUpdate(touch);
		}
	}

	public bool IsAvailable() {
		return _isAvailable;
	}

	/// <summary>
	/// Takes over another dragger's food and touches without replaying touch start. The caller
	/// releases the old dragger afterwards.
	/// </summary>
	public void PassDragger(FoodDragger dragger) {
		SetFood(dragger._draggedFoodInstance, dragger._touches[0], false, dragger);
	}

	public void SetFood(FoodInstance foodInstance, STTouch touch, bool startTouch = true, FoodDragger dragger = null) {
		_isAvailable = false;
		_draggedFoodInstance = foodInstance;
		// A new drag replaces any touches; a hand-over appends the other dragger's touches.
		if (dragger == null) {
			_touches.Clear();
			_touches.Add(touch);
		}
		else {
			for (int i = 0; i < dragger._touches.Count; ++i) {
				_touches.Add(dragger._touches[i]);
			}
		}
		GrabFood(foodInstance, touch, dragger);
		if (startTouch) {
			_OnTouchStart(touch);
		}
		gameObject.SetActive(true);
	}

	/// <summary>
	/// Runs the subclass release hook first, then clears state, hides the object and returns the
	/// dragger to the controller's pool.
	/// </summary>
	public virtual void ReleaseFood(bool isIntentionalReleaseByPlayer = true) {
		ReleaseFood(_draggedFoodInstance, isIntentionalReleaseByPlayer);
		_draggedFoodInstance = null;
		_touches.Clear();
		_isAvailable = true;
		if (gameObject != null) {
			gameObject.SetActive(false);
		}
		_draggerController.Free(this);
	}

	public Food GetFood() {
		return _draggedFoodInstance.foodGameObject;
	}

	public FoodInstance GetFoodInstance() {
		return _draggedFoodInstance;
	}

	public STTouch GetTouch() {
		// Returns the most recently added touch, or null when there are none.
		return _touches.Count == 0 ? null : _touches[_touches.Count - 1];
	}

	public bool HasValidTouch() {
		return _touches.Count > 0 && _touches[0].State != STTouchState.Release;
	}

	public float GetLastInteractionTime() {
		if (_touches.Count > 0) {
			return _touches[_touches.Count - 1].StartTime;
		}
		return float.MinValue;
	}

	public bool HasTouch(STTouch touch) {
		if (_touches == null || _touches.Count == 0) {
			return false;
		}
		return _touches.Contains(touch);
	}

	public void OnTouch(List<STTouch> touches) {
		if (_touches.Count > 0) {
			STTouch touch = null;

			// Iterates backwards so `RemoveAt` does not skip entries. `touch` ends as the released
			// touch with the lowest index.
			for (int i = _touches.Count - 1; i >= 0; --i) {
				if (_touches[i].State == STTouchState.Release) {
					touch = _touches[i];
					_touches.RemoveAt(i);
				}
			}

			if (_touches.Count == 0) {
				_OnTouchEnd(touch);
			}
		}
	}

	public bool IsInterestedInTouch(STTouch touch) {
		return _isAvailable;
	}

	private void _OnTouchStart(STTouch touch) {
		_overTrayTime = 0;
		// Only a positive hover timer is reset, so a running cooldown survives a new grab.
		if (_overBorderTime > 0) {
			_overBorderTime = 0;
		}

		Game.Instance.foodAudioController.PlayFoodGrab(_draggedFoodInstance);

		OnTouchStart(touch);
	}

	private void _OnTouchUpdate(STTouch touch) {
		bool tryMovingStation = false;
		// Border hover switches stations only while the tray is closed and no cooldown runs. After
		// 0.3 s over the border the station changes, the tray closes and the timer drops to -0.5.
		// About half a second of frames then brings it back to 0.
		if (!_trayManager.IsOpen() && _overBorderTime >= 0) {
			if (_stationManager.station.foodCanChangeStation && _stationManager.IsScreenPositionOverBorder(touch.Position)) {
				tryMovingStation = true;
				_overBorderTime += Time.deltaTime;
				if (_overBorderTime > 0.3f) {
					_overBorderTime = -0.5f;
					_stationManager.SelectStationFromHoveringTouch(touch, speedFactor: 0.01f);
					if (_trayManager != null) {
						_trayManager.Close(animateTransition:true, ignoreIfRecentlyChanged:false);
					}
				}
			}
			else {
				_overBorderTime = 0;
			}
		}
		else if (_overBorderTime < 0) {
			_overBorderTime += Time.deltaTime;
		}
		else {
			_overBorderTime = 0;
		}

		// The touch counts as still when it moved less than 0.5 squared units in the touch's DI
		// space this frame.
		Vector3 previousDifference = touch.ComputeDIPos(touch.Position) - touch.ComputeDIPos(touch.PrevPosition);
		bool isNotMovingMuchHorizontally = Vector3.SqrMagnitude(previousDifference) < 0.5f;
		bool goingDownInTouch = touch.Position.y < touch.PrevPosition.y;
		// Passed to the tray hit test as an extra target: 0 when the tray is open, 1.5 when it is
		// closed.
		float extraTarget = _trayManager.IsOpen() ? 0 : 1.5f;
		if (!tryMovingStation && _trayManager != null
			&& (goingDownInTouch || isNotMovingMuchHorizontally)
			&& _trayManager.IsScreenPositionOverTray(touch.Position, extraTarget)
		) {
			_overTrayTime += Time.deltaTime;

			// An open tray takes the food at once. A closed one must be hovered for more than 0.1
			// s first.
			if (_trayManager.IsOpen() || _overTrayTime > 0.1f) {
				_trayManager.Open(animateTransition:true, ignoreIfRecentlyChanged:false);
				if (_draggedFoodInstance.foodGameObject != null) {
					_foodManager.PassFoodToTray(_draggedFoodInstance.foodGameObject);
				}
				else if (_stationManager.station.type == StationType.PlatePresentation && _draggedFoodInstance.platingFood != null) {
					PlatingTool platingTool = Game.Instance.toolManager.ToolTypeToTool(ToolType.Plating) as PlatingTool;
					PlatingFood platingFood = _draggedFoodInstance.platingFood;
					if (!platingFood.IsRotating()) {
						if (!platingTool.IsPartOfDraggingStack(platingFood)) {
							_foodManager.PassFoodToTray(platingFood);
						}
						else {
							platingTool.RemoveFromDraggedStack(platingFood);
							platingTool.PutDraggedStackBack();
							_foodManager.PassFoodToTray(platingFood);
						}
					}
				}
			}
		}
		else {
			_overTrayTime = 0;
		}

		OnTouchUpdate(touch);
	}

	private void _OnTouchEnd(STTouch touch, bool canceled = false) {
		OnTouchEnd(touch, canceled);
		ReleaseFood(isIntentionalReleaseByPlayer:true);
	}

	protected virtual Vector3 TouchToPos(STTouch touch) {
		Plane foodSpawnPlane = _stationManager.station.GetFoodSpawnPlane();
		float distanceToPlane;
		Ray ray = touch.ToRay();
		foodSpawnPlane.Raycast(ray, out distanceToPlane);
		// The interaction offset grows with touch age and stops growing after one second. For
		// example, 0.5 s after the press it adds half of `grabbingVerticalOffset`.
		return ray.GetPoint(distanceToPlane) + _stationManager.GetInteractionOffset() * Mathf.Lerp(0, FoodManager.grabbingVerticalOffset, Time.time - touch.StartTime);
	}

	public void CancelTouch(STTouch touch) {
		// A cancel still reaches `ReleaseFood` as an intentional release; only `OnTouchEnd` sees
		// `canceled`.
		_OnTouchEnd(touch, true);
	}

	protected virtual void GrabFood(FoodInstance foodInstance, STTouch touch, FoodDragger originalDragger = null) {
	}

	protected virtual void ReleaseFood(FoodInstance foodInstance, bool isIntentionalReleaseByPlayer = true) {
	}

	protected virtual void OnTouchStart(STTouch touch) {
	}

	protected virtual void OnTouchUpdate(STTouch touch) {
	}

	protected virtual void OnTouchFixedUpdate(STTouch touch) {
	}

	protected virtual void OnTouchEnd(STTouch touch, bool canceled = false) {
	}
}
