/*
 * Slides a pivot transform between stations in response to touches and eases it toward a target
 * pose on every Tick. A touch first waits until it is classified as a horizontal drag, which moves
 * the target along the station's right axis, or as a vertical slide or hold, which does not. On
 * touch end, a neighbouring station is chosen as a delta index of -1, 0 or +1. Tick switches
 * between a moving state, which ends the current station, and an arrived state, which starts and
 * then updates it. Setup computes minScreenYForOutOfDraggingArea from whatever bounds exist at
 * that moment.
 */
using System;
using UnityEngine;

[Serializable]
public class StationDragging : SubComponent {
	[NonSerialized] private StationManager _stationManager;

	[Header("Configuration")]
	public Transform slidingPivotTransform;

	private Camera _mainCamera;
	[NonSerialized] public float velocity;
	[NonSerialized] public float interStationDistance;
	[NonSerialized] public float minScreenYForOutOfDraggingArea;
	/// <summary>
	/// Starts true, so the first Tick that finds the pivot at its target, with no touch held,
	/// starts the initial station.
	/// </summary>
	private bool _isAnimatingMovingTowardsTargetStation = true;
	private float _minDistForStationReached = 0.1f;
	private bool _isWaitingToDecideDragging;
	private bool _decreaseSensitivityToStartDrag;
	[NonSerialized] public bool slideCanStartDragging;
	private bool _isDragging;
	private bool _hasTouch;
	private Vector3 _onTouchStartLocalPos;
	private Vector3 _deltaTouchScreenToWorld;
	private Vector3 _stationDraggingTarget;
	private Vector3 _stationCenter;
	private Quaternion _stationDraggingTargetRot;
	private Vector3 _stationMovementDirection;
	private float _minDistForStationChange;
	private Vector2 _horizontalLimits;
	private Vector2 _stationHorizontalLimits;
	private Bounds _draggableAreaBounds;
	private Bounds _touchAreaBounds;
	[NonSerialized] public float speedFactor = 1f;

	public override void Setup() {
		Game game = Game.Instance;
		_stationManager = game.stationManager;
		_mainCamera = game.cameraManager.mainCamera;

		if (slidingPivotTransform == null) {
			slidingPivotTransform = trans;
		}
		Vector3 currentPos = slidingPivotTransform.position;
		slidingPivotTransform.position = currentPos;
		_stationDraggingTarget = currentPos;
		_stationCenter = _stationDraggingTarget;
		_stationDraggingTargetRot = slidingPivotTransform.rotation;

		// Gives world units per screen pixel along x, halved, from the x difference between points
		// computed for the left and right screen edges. The difference runs left minus right, so
		// the value carries that sign into OnDragUpdate.
		_deltaTouchScreenToWorld = SimplyTouch.ScreenPositionAtZ(Vector3.zero, 0f) - SimplyTouch.ScreenPositionAtZ(Vector3.right * Screen.width, 0f);
		_deltaTouchScreenToWorld.x /= Screen.width;
		_deltaTouchScreenToWorld.x *= 0.5f;

		minScreenYForOutOfDraggingArea = ComputeYForOutsideStation();
	}

	/// <summary>
	/// Needs at least two stations. The measured spacing is replaced by a fixed 2. The limits run
	/// from the last station's x to the first's, padded by a quarter of the spacing: stations at x
	/// 0 and -4 give station limits (-4, 0) and drag limits (-4.5, 0.5).
	/// </summary>
	public void SetDraggingLimitations(Station[] stations) {
		if (stations == null || stations.Length < 2) {
			return;
		}
		float direction = Mathf.Abs(stations[0].transform.position.x - stations[1].transform.position.x);
		direction = 2f;
		interStationDistance = direction;
		_minDistForStationChange = 0.12f;
		direction *= 0.25f;
		_stationHorizontalLimits = new Vector2(stations[stations.Length - 1].transform.position.x, stations[0].transform.position.x);
		_horizontalLimits = new Vector2(_stationHorizontalLimits.x - direction, _stationHorizontalLimits.y + direction);
		_draggableAreaBounds = new Bounds();
		_draggableAreaBounds.size += Vector3.right * 50f;
	}

	/// <summary>
	/// Intersects a ray through the bottom-centre pixel with a z-plane at the bounds' min z to get
	/// x. It then returns 1.5 times the screen y of that point placed at the bounds' max y.
	/// </summary>
	private float ComputeYForOutsideStation() {
		var world = _draggableAreaBounds.max;
		world.z = _draggableAreaBounds.min.z;

		var ray = _mainCamera.ScreenPointToRay(new Vector3(Screen.width * 0.5f, 0f, 0f));
		var plane = new Plane(Vector3.forward, world);
		float d;
		plane.Raycast(ray, out d);
		world.x = ray.GetPoint(d).x;
		
		return _mainCamera.WorldToScreenPoint(world).y * 1.5f;
	}

	/// <summary>
	/// Returns 1 at the lower limit and 0 at the upper one. With limits (-4.5, 0.5), x = -2 gives
	/// 0.5.
	/// </summary>
	public float GetRelativePosition() {
		return 1f - (slidingPivotTransform.transform.position.x - _horizontalLimits.x) / (_horizontalLimits.y - _horizontalLimits.x);
	}

	public float GetStationRelativePosition() {
		return 1f - (slidingPivotTransform.transform.position.x - _stationHorizontalLimits.x) / (_stationHorizontalLimits.y - _stationHorizontalLimits.x);
	}

	public float GetCameraRelativePosition() {
		return 1f - (_mainCamera.transform.position.x - _stationHorizontalLimits.x) / (_stationHorizontalLimits.y - _stationHorizontalLimits.x);
	}

	/// <summary>
	/// Without animation, the pivot snaps to the target. StartMovingTowardsTargetStation ends the
	/// current station first, so the next idle Tick starts the new one. The station's right axis
	/// becomes the drag direction.
	/// </summary>
	public void SetDraggingTargetFromStation(Station station, bool animateTransition=true) {
		var targetTrans = station.GetTargetTransform();
		_stationDraggingTarget = targetTrans.position;
		_stationCenter = _stationDraggingTarget;
		_stationDraggingTargetRot = targetTrans.rotation;
		if (!animateTransition) {
			StartMovingTowardsTargetStation();
			slidingPivotTransform.SetPositionAndRotation(_stationDraggingTarget, _stationDraggingTargetRot);
		}
		_stationMovementDirection = station.transform.right;
	}

	/// <summary>
	/// Tests the ray against the collider's axis-aligned bounds, not its shape.
	/// </summary>
	public bool IsInterestedInTouch(STTouch touch) {
		var station = _stationManager.station;
		if (station != null && station.touchCollider != null) {
			return station.touchCollider.bounds.IntersectRay(touch.ToRay());
		} else {
			return false;
		}
	}

	public void OnTouchStart(STTouch touch, bool decreaseSensitivityToStartDrag) {
		_hasTouch = true;
		_isWaitingToDecideDragging = true;
		slideCanStartDragging = true;
		_decreaseSensitivityToStartDrag = decreaseSensitivityToStartDrag;
		_isDragging = false;
		_onTouchStartLocalPos = (Vector3)touch.Position;
	}

	public void OnTouchUpdate(STTouch touch) {
		if (!_hasTouch) {
			return;
		}
		// A vertical slide, or a hold longer than 10 frames when sensitivity is decreased, rules
		// out dragging. It is checked first, so a touch flagged both ways is not a drag. A
		// horizontal slide starts the drag.
		if (_isWaitingToDecideDragging) {
			if (slideCanStartDragging) {
				var pos = (Vector3)touch.Position;
				var offsetFromScreenStart = touch.Position.y - minScreenYForOutOfDraggingArea;
				var distX = Mathf.Abs(pos.x - _onTouchStartLocalPos.x);
				var distY = Mathf.Abs(pos.y - _onTouchStartLocalPos.y);
				if (touch.VerticallySlided || (_decreaseSensitivityToStartDrag && touch.FramesDown > 10)) {
					_isDragging = false;
					_isWaitingToDecideDragging = false;
				} else if (touch.HorizontallySlided) {
					_isDragging = true;
					_isWaitingToDecideDragging = false;
					OnDragStart(touch);
				}
			}
		} else if (_isDragging) {
			OnDragUpdate(touch);
		}
	}

	/// <summary>
	/// Clears every flag, so later updates and the end of this touch are ignored.
	/// </summary>
	public void PassedTouchToStation() {
		_hasTouch = false;
		_isWaitingToDecideDragging = false;
		_isDragging = false;
	}

	/// <summary>
	/// Applies the final frame's movement even if no drag started. A clear swipe, where |dx| is
	/// more than twice |dy|, gives 10 times the pixel dx: a 30 px swipe to the right gives 300 and
	/// selects index -1. Without a horizontal slide, the target's local x offset from the station
	/// is used. A horizontal slide that is not a clear swipe leaves 0, so the index stays 0.
	/// </summary>
	public void OnTouchEnd(STTouch touch) {
		if (!_hasTouch) {
			return;
		}
		OnDragUpdate(touch);
		_isWaitingToDecideDragging = true;
		bool onStation = true;

		float targetStationDelta = 0f;
		var posDifference = touch.Position - touch.StartPosition;
		if (touch.HorizontallySlided) {
			if (!touch.VerticallySlided && Mathf.Abs(posDifference.x) > Mathf.Abs(posDifference.y) * 2f) {
				targetStationDelta = -(touch.StartPosition.x - touch.Position.x) * 10f;
			}
		} else {
			targetStationDelta = _stationManager.station.transform.InverseTransformPoint(_stationDraggingTarget).x;
		}
		if (onStation) {
			_stationManager.SelectStationWithDeltaIndex(Mathf.Abs(targetStationDelta) < _minDistForStationChange ? 0 : targetStationDelta > 0f ? -1 : 1);
		}
		_hasTouch = false;
		_isDragging = false;
	}

	public bool IsDragging() {
		return _isDragging;
	}

	public bool IsMovingTowardsTargetStation() {
		return _isDragging || _isAnimatingMovingTowardsTargetStation;
	}

	private void OnDragStart(STTouch touch) {
		StartMovingTowardsTargetStation();
	}

	/// <summary>
	/// Turns the pixel change since the last frame into a distance along the station's right axis.
	/// Only the local x of the new target is soft-clamped against movementLimits, relative to the
	/// previous local x.
	/// </summary>
	private void OnDragUpdate(STTouch touch) {
		float delta = (touch.Position.x - touch.PrevPosition.x) * _deltaTouchScreenToWorld.x;
		var station = _stationManager.station;
		var stationTransform = station.transform;
		var movement = _stationDraggingTarget + _stationMovementDirection * delta;
		var candidatePos = stationTransform.InverseTransformPoint(movement);
		candidatePos.x = Utils.SoftClamp(stationTransform.InverseTransformPoint(_stationDraggingTarget).x, candidatePos.x, station.movementLimits);
		_stationDraggingTarget = stationTransform.TransformPoint(candidatePos);
	}

	/// <summary>
	/// The guard makes tool deselection and OnStationEnd run once for each move.
	/// </summary>
	private void StartMovingTowardsTargetStation() {
		if (!_isAnimatingMovingTowardsTargetStation) {
			_isAnimatingMovingTowardsTargetStation = true;
			Game.Instance.toolManager.SelectTool(ToolType.None);
			_stationManager.OnStationEnd();
		}
	}

	private void IdlingAtTargetStation() {
		_stationManager.OnStationUpdate();
	}
	
	private void EndMovingTowardsTargetStation() {
		_isAnimatingMovingTowardsTargetStation = false;
		// Any custom speedFactor lasts only until arrival.
		speedFactor = 1f;
		_stationManager.OnStationStart();
	}

	/// <summary>
	/// The target counts as reached within 0.1 units, and arrival also requires that no touch is
	/// held. The position lerps by deltaTime*10*speedFactor, about a sixth of the remaining
	/// distance per frame at 60 fps. The rotation ignores speedFactor. velocity is the distance
	/// moved this frame.
	/// </summary>
	public override void Tick() {
		var dist = Vector3.Distance(slidingPivotTransform.position, _stationDraggingTarget);
		if (!_isAnimatingMovingTowardsTargetStation) {
			if (dist > _minDistForStationReached) {
				StartMovingTowardsTargetStation();
			} else {
				IdlingAtTargetStation();
			}
		} else {
			if (dist <= _minDistForStationReached && !_hasTouch) {
				EndMovingTowardsTargetStation();
			}
		}
		var oldX = slidingPivotTransform.position.x;
		var oldVector = slidingPivotTransform.position;
		var newVector = Vector3.Lerp(oldVector, _stationDraggingTarget, Time.deltaTime * 10f * speedFactor);
		slidingPivotTransform.position = newVector;
		velocity = (oldVector - newVector).magnitude;
		var oldRotation = slidingPivotTransform.rotation;
		var newRotation = Quaternion.Slerp(oldRotation, _stationDraggingTargetRot, Time.deltaTime * 10f);
		slidingPivotTransform.rotation = newRotation;
	}
}
