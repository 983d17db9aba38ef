/*
 * Turns a drum of food rows by touch and animates its glass door, tumbler, press, release and
 * impact motions. Setup gathers the rows and caches curve durations, LateSetup selects the
 * starting row, and Tick runs each frame to sync station selection, feed the held touch through
 * TouchTick, ease _currentRot toward _targetRot and rebuild the pivot poses. Touches enter through
 * PressOnToolGUI, and OnTouchStart, OnTouchUpdate and OnTouchEnd decide whether a gesture scrolls
 * the drum, grabs food from a FoodBox in the selected row, or goes back through PassToStation.
 * IncreaseRow is the only place that assigns _selectedRow and _targetRot. _activeRows keeps five
 * slots of rows laid out around the view, and ShiftActiveRows recycles them as the drum turns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Fridge : ToolGUI
{
	/// <summary>
	/// Rows are read from the immediate children of fridgeTypeFilter.selectedTransform in
	/// SetupRows, so the chosen variant must be in place before Setup.
	/// </summary>
	[Header("References")]
	public VeganModeTransformFilter fridgeTypeFilter;

	public Transform rotationPivot;

	public Transform extraAnimationPivot;

	public FoodBox emptyFoodBox;

	public BoxCollider touchTopArea;

	public BoxCollider touchBottomArea;

	public MeshCollider touchLeftWheelArea;

	public MeshCollider touchRightWheelArea;

	public Transform doorGlassPivot;

	/// <summary>
	/// Play IDs of the last door and tumbler touch sounds; -1 means none has been played, and each
	/// new sound of a kind stops the previous one first.
	/// </summary>
	private int _fridgeOpenID = -1;

	private int _fridgeCloseID = -1;

	private int _fridgeTumblerTouchStartID = -1;

	private int _fridgeTumblerTouchEndID = -1;

	private TrayManager _trayManager;

	private AudioHubRestaurant.Fridge _audio;

	private SASource _fridgeStaticLoopSource;

	private SASource _fridgeTumblerLoopSource;

	private AnimationCurve _fridgeTumblerVolumeCurve;

	private AnimationCurve _fridgeTumblerPitchCurve;

	/// <summary>
	/// The animation clocks below use -1 for idle and count up from 0 while running.
	/// </summary>
	private float _touchPressAnimationTime = -1f;

	private float _touchPressAnimationDuration;

	private float _touchReleaseAnimationTime = -1f;

	private float _touchReleaseAnimationDuration;

	private float _touchPressRotationAnimationTime = -1f;

	private float _touchStartRotationAnimationDuration;

	/// <summary>
	/// Scale for the touch-down rotation curve, chosen in OnTouchStart from how high on the drum
	/// the touch lands.
	/// </summary>
	private float _touchRotationTarget;

	private float _reactToImpactAnimationTime = -1f;

	private float _reactToImpactAnimationDuration;

	/// <summary>
	/// Seconds left before the impact offset starts; while it counts down the impact clock stays at
	/// 0.
	/// </summary>
	private float _reactToImpactAnimationDelay = -1f;

	private float _reactToImpactAnimationStrength = 1f;

	private FridgeRow[] _fridgeRows;

	private int _selectedRow;

	private float _currentRot;

	private float _targetRot;

	private float _touchRot;

	/// <summary>
	/// Drum angle at which the active rows were last laid out; Tick shifts the window once
	/// _currentRot strays more than 30 degrees from it.
	/// </summary>
	private float _activeRowRot;

	private float _activeRowIndex;

	/// <summary>
	/// Slot 0 holds row _selectedRow+2, slot 4 row _selectedRow-2, with the selected row in the
	/// middle slot.
	/// </summary>
	private FridgeRow[] _activeRows;

	private Quaternion _extraPivotStartRotation;

	private Quaternion _startRotation;

	private Vector3 _startPosition;

	private Vector3 _touchOffset;

	private STTouch _touch;

	private float _colliderScreenPos;

	/// <summary>
	/// Filled by ComputeBounds: horizontal as (screen x of the max corner, screen x of the min
	/// corner), vertical as (bottom, top).
	/// </summary>
	private Vector2 _fridgeInteractiveHorizontalScreenBounds;

	private Vector2 _fridgeInteractiveVerticalScreenBounds;

	private float _touchDeltaAngle;

	/// <summary>
	/// True while a touch that began over a compartment has not yet shown whether it grabs food or
	/// scrolls.
	/// </summary>
	private bool _isWaitingToDecideTouchReaction;

	private Vector3 _doorOriginalRotation;

	private float _doorAnimationTime = -1f;

	private float _doorAnimationDuration;
	private AnimationCurve _doorAnimationCurve;
	private float _doorAnimationStartRotation;
	private float _doorAnimationEndRotation;
	private float _doorAnimationSpeed = 1f;
	/// <summary>
	/// Starts true, so OpenDoor does nothing until the door has been closed once.
	/// </summary>
	private bool _isDoorOpen = true;

	private AnimationCurve _tumblerRotationAnimationCurve;

	private float _tumblerRotation;

	private float _tumblerStartRotation;

	private float _tumblerEndRotation;

	private AnimationCurveHub.FridgeStation _curves;

	/// <summary>
	/// Starts true, so the first Tick on another station runs SetFridgeSelected(false), closing the
	/// door and queuing a refill.
	/// </summary>
	private bool _isFridgeSelected = true;

	/// <summary>
	/// -1 means start a new ease from _currentRot on the next untouched Tick, 0 and above means
	/// easing, -2 means finished until IncreaseRow or a touch resets it to -1.
	/// </summary>
	private float _toTargetAnimationTime = -1f;

	private float _toTargetAnimationDuration;

	private float _toTargetStartRotation;

	/// <summary>
	/// Set when the fridge loses selection; cleared when Tick refills every row.
	/// </summary>
	private bool _isRefillFridgePending;

	public Material fridgeWheel;

	private int _fridgeWheelMatCustomTimeID;

	private float _shineTime;

	/// <summary>
	/// The start rotation and position recorded here are the rest pose Tick builds on every frame,
	/// so the pivot must be at rest when Setup runs.
	/// </summary>
	public override void Setup()
	{
		base.Setup();
		kf = RootBehaviour<Game>.Instance.stationManager;
		_trayManager = RootBehaviour<Game>.Instance.trayManager;
		_audio = AudioHub.restaurant.fridge;
		_curves = RootBehaviour<Game>.Instance.animationCurveHub.fridgeStation;
		_touchPressAnimationDuration = _curves.fridgeTouchDownOffsetAnimationCurve.Duration();
		_touchStartRotationAnimationDuration = AnimationCurveExtensions.Duration(_curves.fridgeTouchDownRotation);
		_touchReleaseAnimationDuration = AnimationCurveExtensions.Duration(_curves.fridgeTouchReleaseAnimationCurve);
		_reactToImpactAnimationDuration = _curves.fridgeReactToImpactOffsetAnimationCurve.Duration();
		_doorOriginalRotation = doorGlassPivot.localEulerAngles;
		_fridgeTumblerVolumeCurve = _curves.fridgeTumblerLoopVolume;
		_fridgeTumblerPitchCurve = _curves.fridgeTumblerLoopPitch;
		SetupRows();
		_extraPivotStartRotation = extraAnimationPivot.localRotation;
		_startRotation = rotationPivot.localRotation;
		_startPosition = rotationPivot.position;
		_toTargetAnimationDuration = AnimationCurveExtensions.Duration(_curves.goToTargetCurve);
		ComputeBounds();
	}

	/// <summary>
	/// Unselects every row, then IncreaseRow(0) selects the current row; a zero delta leaves
	/// _targetRot unchanged.
	/// </summary>
	public override void LateSetup()
	{
		base.LateSetup();
		for (int i = 0; i < _fridgeRows.Length; i++)
		{
			FridgeRow fridgeRow = _fridgeRows[i];
			fridgeRow.OnRowUnselect();
		}
		IncreaseRow(0);
	}

	/// <summary>
	/// Ignored while an impact is already playing, so a second hit cannot restart or strengthen the
	/// first; a negative delay starts the offset on the next Tick.
	/// </summary>
	public void ReactToImpact(float delay = -1f, float strength = 1f)
	{
		if (_reactToImpactAnimationTime < 0f)
		{
			_reactToImpactAnimationTime = 0f;
			_reactToImpactAnimationDelay = delay;
			_reactToImpactAnimationStrength = strength;
		}
	}

	private void SetupRows()
	{
		_fridgeRows = Utils.GetComponentsInImmediateChildren<FridgeRow>(fridgeTypeFilter.selectedTransform);
		for (int i = 0; i < _fridgeRows.Length; i++)
		{
			FridgeRow fridgeRow = _fridgeRows[i];
			fridgeRow.SetupRow(i);
		}
		_activeRows = new FridgeRow[5];
		_activeRowRot = 0f;
		_activeRowIndex = 0f;
		// With five slots middleIndex is 2, so offsets run 2, 1, 0, -1, -2.
		int middleIndex = Mathf.FloorToInt((float)_activeRows.Length * 0.5f);
		for (int j = 0; j < _activeRows.Length; j++)
		{
			int offset = middleIndex - j;
			float angle = 0f;
			// Mathf.Sign returns 1 for 0, so the middle slot gets direction 1 but an empty loop
			// and angle 0.
			int direction = (int)Mathf.Sign(offset);
			for (int k = 0; k < Mathf.Abs(offset); k++)
			{
				// Angle sums the heights of the rows from the selected row toward the slot; with
				// every angularHeight 30, slots 0 to 4 get +60, +30, 0, -30 and -60 degrees.
				angle += _fridgeRows[ClampRowIndex(_selectedRow + k * direction)].angularHeight;
			}
			SetActiveRow(j, _selectedRow + offset, rotationPivot.rotation * Quaternion.AngleAxis((float)direction * angle, Vector3.right));
		}
	}

	/// <summary>
	/// Only a change from selected to unselected queues a refill; selecting reopens the door and
	/// opens the tray if it is closed.
	/// </summary>
	private void SetFridgeSelected(bool isFridgeSelected)
	{
		if (!isFridgeSelected && _isFridgeSelected)
		{
			_isRefillFridgePending = true;
		}
		_isFridgeSelected = isFridgeSelected;
		if (_isFridgeSelected)
		{
			OpenDoor();
			if (!_trayManager.IsOpen())
			{
				_trayManager.Open(true, false);
			}
		}
		else
		{
			CloseDoor();
		}
	}

	/// <summary>
	/// Does nothing when the Fridge station has no camera configuration, leaving earlier bounds in
	/// place.
	/// </summary>
	public void ComputeBounds()
	{
		StationCameraConfiguration trayCamera = kf.GetStation(StationType.Fridge).cameraConfiguration;
		if (trayCamera != null)
		{
			Bounds bounds = touchCollider.bounds;
			Vector3 center = bounds.center;
			// Sample point halfway between the collider centre and its top, e.g. centre y 1 and
			// top y 2 give 1.5.
			center.y = (center.y + bounds.max.y) * 0.5f;
			_colliderScreenPos = trayCamera.WorldToScreenPoint(center).y;
			Vector3 max = bounds.max;
			Vector3 min = bounds.min;
			// Pulls both x extents 10% toward the centre, e.g. centre x 0 and max x 2 give 1.8.
			max.x = 0.9f * (max.x - center.x) + center.x;
			min.x = 0.9f * (min.x - center.x) + center.x;
			float maxScreenX = trayCamera.WorldToScreenPoint(max).x;
			float minScreenX = trayCamera.WorldToScreenPoint(min).x;
			_fridgeInteractiveHorizontalScreenBounds = new Vector2(maxScreenX, minScreenX);
			Vector3 top = bounds.max;
			Vector3 lowerEdge = bounds.center;
			// The lower edge sits 20% of the way from centre to top.
			lowerEdge.y = Mathf.Lerp(lowerEdge.y, top.y, 0.2f);
			float bottomScreenY = trayCamera.WorldToScreenPoint(lowerEdge).y;
			float topScreenY = trayCamera.WorldToScreenPoint(top).y;
			_fridgeInteractiveVerticalScreenBounds = new Vector2(bottomScreenY, topScreenY);
		}
	}

	/// <summary>
	/// Cancels a held touch so it stops driving the drum once the station ends.
	/// </summary>
	public override void OnStationEnd()
	{
		base.OnStationEnd();
		if (_touch != null)
		{
			OnTouchEnd(_touch, cancelled: true);
			_touch = null;
		}
	}

	/// <summary>
	/// With the fridge selected, a closed tray makes kf select the Door station; the hum loop is
	/// refreshed every update by passing its previous source back to PlayLoop.
	/// </summary>
	public override void OnStationUpdate()
	{
		base.OnStationUpdate();
		if (_isFridgeSelected)
		{
			if (!_trayManager.IsOpen())
			{
				kf.Select(StationType.Door, true);
			}
			_fridgeStaticLoopSource = AudioManager.PlayLoop(_audio.fridgeStaticLoop, _fridgeStaticLoopSource, base.transform, 1f, float.MinValue);
		}
		if (_isDoorOpen)
		{
			// A grabbed condiment or non-fresh food over the scene closes the door at five times
			// speed; it reopens only once neither check holds.
			if (_trayManager.condimentsTray.IsCondimentGrabbedOverScene(0.5f) || IsNonRawFoodOverScene(0.5f))
			{
				CloseDoor(5f);
			}
		}
		else if (_isFridgeSelected && !IsNonRawFoodOverScene(0.5f) && !_trayManager.condimentsTray.IsCondimentGrabbedOverScene(float.MinValue))
		{
			OpenDoor();
		}
	}

	public void HighlightFoods()
	{
		_fridgeRows[_selectedRow].HighlightFood();
	}

	/// <summary>
	/// Food fresh from a box is skipped; any other dragged food counts once its screen position
	/// leaves the tray.
	/// </summary>
	private bool IsNonRawFoodOverScene(float minDist = -1f)
	{
		List<TrayFoodDragger> trayDraggers = RootBehaviour<Game>.Instance.foodDraggerController.trayDraggers;
		for (int i = 0; i < trayDraggers.Count; i++)
		{
			FoodInstance foodInstance = trayDraggers[i].GetFoodInstance();
			if (!foodInstance.isFreshFromBox)
			{
				Camera trayCamera = _trayManager.GetTrayCamera(foodInstance.trayFood.gameObject.layer);
				if (!_trayManager.IsScreenPositionOverTray(trayCamera.WorldToScreenPoint(foodInstance.trayFood.transform.position), 0f, -1f))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Wraps an index onto the row ring through Utils.Mod, so -1 names the last row.
	/// </summary>
	private int ClampRowIndex(int index)
	{
		return Utils.Mod(index, _fridgeRows.Length);
	}

	/// <summary>
	/// Swings the glass to -75 degrees on x and returns the tumbler to 0, cutting off any door
	/// sound still playing.
	/// </summary>
	private void OpenDoor()
	{
		if (!_isDoorOpen)
		{
			_isDoorOpen = true;
			AnimateDoor(RootBehaviour<Game>.Instance.animationCurveHub.fridgeStation.fridgeOpenDoor, -75f);
			AnimateTumbler(RootBehaviour<Game>.Instance.animationCurveHub.fridgeStation.fridgeOpenDoorTumbleRotation, 0f);
			HaltOpenCloseDoorAudio();
			_fridgeOpenID = AudioManager.PlayEffect(_audio.fridgeOpen, base.transform, -1f, -1f).PlayID;
		}
	}

	private void CloseDoor(float animationSpeed = 1f)
	{
		if (_isDoorOpen)
		{
			_isDoorOpen = false;
			AnimateDoor(RootBehaviour<Game>.Instance.animationCurveHub.fridgeStation.fridgeCloseDoor, 0f, animationSpeed);
			// Only a normal-speed close tilts the tumbler to -37.5; the fast close leaves it where
			// it is and passes 2 instead of 1 as the effect's last argument.
			if (animationSpeed == 1f)
			{
				AnimateTumbler(RootBehaviour<Game>.Instance.animationCurveHub.fridgeStation.fridgeCloseDoorTumbleRotation, -37.5f);
			}
			HaltOpenCloseDoorAudio();
			_fridgeCloseID = AudioManager.PlayEffect(_audio.fridgeClose, base.transform, -1f, (animationSpeed > 1f) ? 2f : 1f).PlayID;
		}
	}

	private void HaltOpenCloseDoorAudio()
	{
		if (_fridgeOpenID > -1)
		{
			SingleBehaviour<SimplyAudio>.Instance.StopEffectByPlayId(_fridgeOpenID);
		}
		if (_fridgeCloseID > -1)
		{
			SingleBehaviour<SimplyAudio>.Instance.StopEffectByPlayId(_fridgeCloseID);
		}
	}

	/// <summary>
	/// Starts from the door's current angle, so reversing mid-swing continues from where the glass
	/// is.
	/// </summary>
	private void AnimateDoor(AnimationCurve animationCurve, float targetAngle, float animationSpeed = 1f)
	{
		_doorAnimationTime = 0f;
		_doorAnimationStartRotation = doorGlassPivot.localEulerAngles.x;
		_doorAnimationEndRotation = targetAngle;
		_doorAnimationCurve = animationCurve;
		_doorAnimationDuration = AnimationCurveExtensions.Duration(animationCurve);
		_doorAnimationSpeed = animationSpeed;
	}

	/// <summary>
	/// Only records the target; the tumbler advances inside Tick's door block on the door's clock,
	/// so it moves only while a door animation runs.
	/// </summary>
	private void AnimateTumbler(AnimationCurve animationCurve, float targetAngle)
	{
		_tumblerStartRotation = _tumblerRotation;
		_tumblerEndRotation = targetAngle;
		_tumblerRotationAnimationCurve = animationCurve;
	}

	/// <summary>
	/// Order per frame: sync selection, process the touch, refill if due, ease _currentRot, recycle
	/// rows, then compose pivot rotation and position from the clocks.
	/// </summary>
	public override void Tick()
	{
		base.Tick();
		Station station = kf.station;
		if (station != null)
		{
			bool isFridgeStation = kf.station.type == StationType.Fridge;
			if (isFridgeStation != _isFridgeSelected)
			{
				SetFridgeSelected(isFridgeStation);
			}
		}
		if (_touch == null)
		{
			// With no touch the touch angle tracks the target, so the next drag starts from it.
			_touchRot = _targetRot;
		}
		TouchTick();
		// The refill waits until the fridge is deselected, kf.stationDragging has stopped moving
		// toward a station and the current station is not Door.
		if (!_isFridgeSelected && _isRefillFridgePending && !kf.stationDragging.IsMovingTowardsTargetStation() && kf.station.type != StationType.Door)
		{
			_isRefillFridgePending = false;
			for (int i = 0; i < _fridgeRows.Length; i++)
			{
				_fridgeRows[i].Refill();
			}
		}
		float rotationTarget = ((_touch == null) ? _targetRot : _touchRot);
		AnimationCurve goToTargetCurve = RootBehaviour<Game>.Instance.animationCurveHub.fridgeStation.goToTargetCurve;
		if (_touch != null)
		{
			// While dragging, the drum follows at a lerp rate of 10 per second and any ease is
			// cancelled, so release starts a fresh one.
			_currentRot = Mathf.Lerp(_currentRot, rotationTarget, Time.deltaTime * 10f);
			_toTargetAnimationTime = -1f;
		}
		else
		{
			if (_toTargetAnimationTime == -1f)
			{
				_toTargetAnimationTime = 0f;
				_toTargetStartRotation = _currentRot;
			}
			if (_toTargetAnimationTime >= 0f)
			{
				_toTargetAnimationTime += Game.deltaTime;
				// The curve is sampled with elapsed seconds, not a 0 to 1 fraction, and
				// LerpUnclamped lets it overshoot; past the duration the angle snaps to
				// _targetRot.
				_currentRot = Mathf.LerpUnclamped(_toTargetStartRotation, _targetRot, goToTargetCurve.Evaluate(_toTargetAnimationTime));
				if (_toTargetAnimationTime > _toTargetAnimationDuration)
				{
					_toTargetAnimationTime = -2f;
					_currentRot = _targetRot;
				}
			}
		}
		// The tumbler loop is refreshed only while the drum lags its target by more than 0.02
		// degrees, with volume and pitch read from curves keyed by that lag.
		float rotationDistance = Mathf.Abs(rotationTarget - _currentRot);
		if (rotationDistance > 0.02f)
		{
			float volume = _fridgeTumblerVolumeCurve.Evaluate(rotationDistance);
			float pitch = _fridgeTumblerPitchCurve.Evaluate(rotationDistance);
			_fridgeTumblerLoopSource = AudioManager.PlayLoop(_audio.fridgeTumblerLoop, _fridgeTumblerLoopSource, base.transform, volume, pitch);
		}
		float activeRowDelta = Mathf.DeltaAngle(_activeRowRot, _currentRot);
		// At most one row is recycled per frame, once the drum is more than 30 degrees from the
		// last layout angle.
		if (Mathf.Abs(activeRowDelta) > 30f)
		{
			ShiftActiveRows((int)Mathf.Sign(activeRowDelta));
		}
		float extraRotation = 0f;
		if (_touchPressRotationAnimationTime >= 0f)
		{
			_touchPressRotationAnimationTime += Game.deltaTime;
			extraRotation = _curves.fridgeTouchDownRotation.Evaluate(_touchPressRotationAnimationTime) * _touchRotationTarget;
			if (_touchPressRotationAnimationTime > _touchStartRotationAnimationDuration)
			{
				_touchPressRotationAnimationTime = -1f;
			}
		}
		if (_reactToImpactAnimationTime >= 0f)
		{
			// Impact rotation uses normalised time while the impact offset uses seconds; during
			// the delay the clock stays 0, so the curve's first value applies.
			extraRotation += _curves.fridgeReactToImpactRotationAnimationCurve.Evaluate(_reactToImpactAnimationTime / _reactToImpactAnimationDuration) * _reactToImpactAnimationStrength;
		}
		// The drum rotation is rebuilt from the rest pose each frame, so nothing accumulates.
		rotationPivot.localRotation = _startRotation * Quaternion.AngleAxis(_currentRot, Vector3.right);
		if (_doorAnimationTime >= 0f)
		{
			// The door clock uses Time.deltaTime scaled by its speed, unlike the Game.deltaTime
			// clocks around it.
			_doorAnimationTime += Time.deltaTime * _doorAnimationSpeed;
			float time = _doorAnimationCurve.Evaluate(_doorAnimationTime);
			Vector3 doorOriginalRotation = _doorOriginalRotation;
			doorOriginalRotation.x = Mathf.LerpAngle(_doorAnimationStartRotation, _doorAnimationEndRotation, time);
			doorGlassPivot.localEulerAngles = doorOriginalRotation;
			// Tumbler time is the door's fraction, e.g. 0.3 s into a 0.6 s swing samples the
			// tumbler curve at 0.5.
			float tumblerTime = _doorAnimationTime / _doorAnimationDuration;
			if (_tumblerRotationAnimationCurve != null)
			{
				_tumblerRotation = Mathf.LerpUnclamped(_tumblerStartRotation, _tumblerEndRotation, _tumblerRotationAnimationCurve.Evaluate(tumblerTime));
			}
			if (_doorAnimationTime > _doorAnimationDuration)
			{
				_doorAnimationTime = -1f;
			}
		}
		extraAnimationPivot.localRotation = _extraPivotStartRotation * Quaternion.AngleAxis(extraRotation + _tumblerRotation, Vector3.right);
		Vector3 position = _startPosition;
		bool positionChanged = false;
		// The press offset plays to its duration and then holds for as long as nothing else writes
		// the position; the release scales that last offset by its curve.
		if (_touchPressAnimationTime >= 0f)
		{
			if (_touchPressAnimationTime < _touchPressAnimationDuration)
			{
				_touchPressAnimationTime += Game.deltaTime;
				_touchOffset = _curves.fridgeTouchDownOffsetAnimationCurve.Evaluate(_touchPressAnimationTime);
				position += _touchOffset;
				positionChanged = true;
			}
		}
		else if (_touchReleaseAnimationTime >= 0f)
		{
			_touchReleaseAnimationTime += Game.deltaTime;
			position += _touchOffset * _curves.fridgeTouchReleaseAnimationCurve.Evaluate(_touchReleaseAnimationTime);
			positionChanged = true;
			if (_touchReleaseAnimationTime > _touchReleaseAnimationDuration)
			{
				_touchReleaseAnimationTime = -1f;
			}
		}
		if (_reactToImpactAnimationTime >= 0f)
		{
			if (_reactToImpactAnimationDelay >= 0f)
			{
				_reactToImpactAnimationDelay -= Game.deltaTime;
			}
			else
			{
				_reactToImpactAnimationTime += Game.deltaTime;
				position += _curves.fridgeReactToImpactOffsetAnimationCurve.Evaluate(_reactToImpactAnimationTime) * _reactToImpactAnimationStrength;
				positionChanged = true;
				if (_reactToImpactAnimationTime > _reactToImpactAnimationDuration)
				{
					_reactToImpactAnimationTime = -1f;
				}
			}
		}
		// The pivot is written only when an offset animation ran, so otherwise it keeps its last
		// position.
		if (positionChanged)
		{
			rotationPivot.position = position;
		}
	}

	/// <summary>
	/// A touch in the Release state is ended and dropped; any other state counts as an update.
	/// </summary>
	private void TouchTick()
	{
		if (_touch != null)
		{
			if (_touch.State == STTouchState.Release)
			{
				OnTouchEnd(_touch);
				_touch = null;
			}
			else
			{
				OnTouchUpdate(_touch);
			}
		}
	}

	/// <summary>
	/// A cheap bounds test comes first, then a mesh raycast up to 1000 units; the right wheel is
	/// tested only when the ray misses the left wheel's bounds.
	/// </summary>
	private bool IsTouchingWheel(Ray touchRay)
	{
		if (touchLeftWheelArea.bounds.IntersectRay(touchRay))
		{
			if (touchLeftWheelArea.Raycast(touchRay, out var _, 1000f))
			{
				return true;
			}
		}
		else if (touchRightWheelArea.bounds.IntersectRay(touchRay) && touchRightWheelArea.Raycast(touchRay, out var _, 1000f))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Ignored while the door is closed. A touch over a compartment while the drum is within 5
	/// degrees of rest, and not on a wheel, is held undecided; otherwise it scrolls at once with
	/// the press-rotation kick and the touch-start sound.
	/// </summary>
	private void OnTouchStart(STTouch touch)
	{
		_touch = touch;
		if (touch == null || !_isDoorOpen)
		{
			_touch = null;
			return;
		}
		Ray ray = touch.ToRay();
		if (Mathf.Abs(Mathf.DeltaAngle(_currentRot, _targetRot)) < 5f && !IsTouchingWheel(ray))
		{
			_isWaitingToDecideTouchReaction = IsTouchingCompartment(touch, fetchFood: false);
		}
		else
		{
			_isWaitingToDecideTouchReaction = false;
		}
		if (!_isWaitingToDecideTouchReaction)
		{
			if (_touchPressRotationAnimationTime < 0f)
			{
				_touchPressRotationAnimationTime = 0f;
				Vector3 position = rotationPivot.position;
				Vector3 point = Utils.ProjectOnPlane(ray, Vector3.forward, position);
				// Touch height on a vertical plane through the pivot, measured from 0.2 above it
				// in units of 0.5, e.g. a hit 0.7 above gives 1 and one 0.2 above gives 0.
				float verticalOffset = (point.y - (position.y + 0.2f)) / 0.5f;
				_touchRotationTarget = Utils.SignedLerp(1f, 2.5f, 0f - verticalOffset);
			}
			if (_fridgeTumblerTouchStartID > -1)
			{
				SingleBehaviour<SimplyAudio>.Instance.StopEffectByPlayId(_fridgeTumblerTouchStartID);
			}
			_fridgeTumblerTouchStartID = AudioManager.PlayEffect(_audio.fridgeTumblerTouchStart, touch, -1f, -1f).PlayID;
		}
	}

	/// <summary>
	/// An undecided touch becomes a scroll on an upward slide. It grabs food on a downward slide, a
	/// sideways slide or a hold past half the tap time, and a sideways slide that misses every box
	/// goes to the station. A scrolling touch that slides sideways within the tap time and misses
	/// boxes is also passed on.
	/// </summary>
	private void OnTouchUpdate(STTouch touch)
	{
		if (_isWaitingToDecideTouchReaction)
		{
			if (touch.VerticallySlided)
			{
				if (touch.StartPosition.y < touch.Position.y)
				{
					_isWaitingToDecideTouchReaction = false;
					return;
				}
				Vector3 position = touch.Position;
				// The grab is tested at the touch's start position, then the real position is
				// restored.
				touch.Position = touch.StartPosition;
				IsTouchingCompartment(touch, fetchFood: true);
				touch.Position = position;
				_isWaitingToDecideTouchReaction = false;
			}
			else if (touch.HorizontallySlided)
			{
				if (!IsTouchingCompartment(touch, fetchFood: true))
				{
					PassToStation(touch);
				}
				_isWaitingToDecideTouchReaction = false;
			}
			else if (Time.time - touch.StartTime > STTouch.timeForTap * 0.5f)
			{
				IsTouchingCompartment(touch, fetchFood: true);
				_isWaitingToDecideTouchReaction = false;
			}
		}
		else if (Time.time - _touch.StartTime < STTouch.timeForTap && _touch.HorizontallySlided && !IsTouchingCompartment(_touch, fetchFood: false))
		{
			PassToStation(_touch);
		}
		else
		{
			// Vertical drag, measured against 10% of the screen height, is turned into an angle by
			// SignedLerp with limits 0 and 30.
			_touchDeltaAngle = Utils.SignedLerp(0f, 30f, (touch.Position.y - touch.StartPosition.y) / ((float)Screen.height * 0.1f));
			if (_touchPressAnimationTime < 0f)
			{
				_touchPressAnimationTime = 0f;
				_touchReleaseAnimationTime = -1f;
			}
			// Mathf.Lerp clamps t, so the drum holds still for the first tenth of the tap time and
			// then catches up fully over 0.05 seconds.
			float t = (Time.time - _touch.StartTime - STTouch.timeForTap * 0.1f) / 0.05f;
			_touchRot = Mathf.Lerp(_touchRot, _activeRowRot - _touchDeltaAngle, t);
		}
	}

	/// <summary>
	/// Cancels the fridge's own handling before kf receives the touch.
	/// </summary>
	private void PassToStation(STTouch touch)
	{
		OnTouchEnd(touch, cancelled: true);
		kf.PassTouchFromStation(touch);
	}

	/// <summary>
	/// Only an uncancelled end of the current touch can change rows or play the end sound; the
	/// switch from press to release and the clearing of _touch happen on any call.
	/// </summary>
	private void OnTouchEnd(STTouch touch, bool cancelled = false)
	{
		if (_touch == touch && !cancelled)
		{
			if (_isWaitingToDecideTouchReaction && (touch.Tapped || (touch.VerticallySlided && touch.StartPosition.y > touch.Position.y)))
			{
				Vector3 position = touch.Position;
				touch.Position = touch.StartPosition;
				// cancelTouch is false because cancelling would call back into this method; a
				// successful grab marks the end cancelled, so no row change follows.
				if (IsTouchingCompartment(touch, fetchFood: true, cancelTouch: false))
				{
					cancelled = true;
				}
				touch.Position = position;
			}
			if (!cancelled)
			{
				if (touch.VerticallySlided)
				{
					// A swipe up (positive y) gives IncreaseRow(-1) and a swipe down
					// IncreaseRow(1).
					IncreaseRow(-(int)Mathf.Sign(touch.Position.y - touch.StartPosition.y));
				}
				else if (touch.Tapped)
				{
					// Taps are ignored while an ease is running; the top area steps +1 and the
					// bottom area -1.
					if (_toTargetAnimationTime < 0f)
					{
						Ray ray = touch.ToRay();
						if (touchTopArea.bounds.IntersectRay(ray))
						{
							IncreaseRow(1);
						}
						else if (touchBottomArea.bounds.IntersectRay(ray))
						{
							IncreaseRow(-1);
						}
					}
				}
				else
				{
					// Last-frame movement as a fraction of screen height; beating 0.5 times
					// deltaTime means faster than half a screen per second, which counts as a
					// flick.
					float verticalSpeed = (touch.Position.y - touch.PrevPosition.y) / (float)Screen.height;
					if (Mathf.Abs(verticalSpeed) > 0.5f * Time.deltaTime)
					{
						IncreaseRow(-(int)Mathf.Sign(verticalSpeed));
					}
					else
					{
						float deltaAngle = _touchDeltaAngle;
						int direction = (int)Mathf.Sign(deltaAngle);
						// A slow release steps only past a quarter of the selected row's height,
						// e.g. a height of 40 needs more than 10 degrees.
						if ((float)direction * deltaAngle > _fridgeRows[_selectedRow].angularHeight * 0.25f)
						{
							IncreaseRow(-direction);
						}
					}
				}
				if (_fridgeTumblerTouchEndID > -1)
				{
					SingleBehaviour<SimplyAudio>.Instance.StopEffectByPlayId(_fridgeTumblerTouchEndID);
				}
				_fridgeTumblerTouchEndID = AudioManager.PlayEffect(_audio.fridgeTumblerTouchEnd, touch, -1f, -1f).PlayID;
			}
		}
		// Only a press already under way (time above 0) switches to the release offset.
		if (_touchPressAnimationTime > 0f)
		{
			_touchPressAnimationTime = -1f;
			_touchReleaseAnimationTime = 0f;
		}
		_touch = null;
	}

	public override void PressOnToolGUI(STTouch touch = null)
	{
		base.PressOnToolGUI(touch);
		OnTouchStart(touch);
	}

	/// <summary>
	/// A positive delta moves to the lower index and raises _targetRot by the new row's height,
	/// e.g. six rows, row 0 and delta 1 give row 5 plus row 5's angularHeight. The new row reacts
	/// with the full delta and its neighbours with half, and resetting the ease clock to -1
	/// restarts the ease from the current angle.
	/// </summary>
	public void IncreaseRow(int delta)
	{
		int selectedRow = _selectedRow;
		_selectedRow = Utils.Mod(_selectedRow - delta, _fridgeRows.Length);
		_fridgeRows[selectedRow].OnRowUnselect();
		_fridgeRows[_selectedRow].OnRowSelect();
		_targetRot += (float)delta * _fridgeRows[_selectedRow].angularHeight;
		_fridgeRows[_selectedRow].ReactToRotation(delta);
		_fridgeRows[Utils.Mod(_selectedRow + 1, _fridgeRows.Length)].ReactToRotation((float)delta * 0.5f);
		_fridgeRows[Utils.Mod(_selectedRow - 1, _fridgeRows.Length)].ReactToRotation((float)delta * 0.5f);
		_toTargetAnimationTime = -1f;
	}

	private void DeactivateRow(int rowIndex)
	{
		rowIndex = ClampRowIndex(rowIndex);
		FridgeRow fridgeRow = _fridgeRows[rowIndex];
		fridgeRow.gameObject.SetActive(value: false);
		fridgeRow.OnRowDisable();
	}

	/// <summary>
	/// Reparents the row under rotationPivot at the pivot's position with the given world rotation,
	/// so it turns with the drum.
	/// </summary>
	private void SetActiveRow(int activeIndex, int rowIndex, Quaternion rot)
	{
		rowIndex = ClampRowIndex(rowIndex);
		FridgeRow fridgeRow = _fridgeRows[rowIndex];
		fridgeRow.transform.parent = rotationPivot;
		fridgeRow.transform.SetPositionAndRotation(rotationPivot.position, rot);
		_activeRows[activeIndex] = fridgeRow;
		fridgeRow.gameObject.SetActive(value: true);
		fridgeRow.OnRowEnable();
	}

	/// <summary>
	/// With direction 1, slot i takes slot i+1, the old first row is deactivated, and the last
	/// slot, still holding the old last row, receives the row whose rowID is one lower, turned a
	/// further -angularHeight. Direction -1 mirrors this at slot 0. The first and last IDs are read
	/// before the loop overwrites those slots.
	/// </summary>
	private void ShiftActiveRows(int direction)
	{
		int count = _activeRows.Length;
		int firstRowID = _activeRows[0].rowID;
		int lastRowID = _activeRows[count - 1].rowID;
		int outOfRangeIndex = -1;
		bool isReversed = direction < 0;
		for (int i = 0; i < count; i++)
		{
			int index = (isReversed ? (count - i - 1) : i);
			int targetIndex = index + direction;
			if (targetIndex < 0 || targetIndex >= count)
			{
				outOfRangeIndex = targetIndex;
			}
			else
			{
				_activeRows[index] = _activeRows[targetIndex];
			}
		}
		// freeIndex is the last slot for direction 1 and slot 0 for -1, and it still holds the
		// edge row the new row is placed beyond.
		int freeIndex = outOfRangeIndex - direction;
		FridgeRow fridgeRow = _activeRows[freeIndex];
		int rowIndex = ((freeIndex != 0) ? firstRowID : lastRowID);
		DeactivateRow(rowIndex);
		Quaternion rot = fridgeRow.transform.rotation * Quaternion.AngleAxis((float)(-direction) * fridgeRow.angularHeight, Vector3.right);
		SetActiveRow(freeIndex, fridgeRow.rowID - direction, rot);
		// _activeRowRot moves by the edge row's height, so Tick's 30-degree check is measured from
		// the new layout.
		_activeRowRot += (float)direction * fridgeRow.angularHeight;
		_activeRowIndex -= direction;
	}

	/// <summary>
	/// True while an ease runs or a touch is held; the -1 and -2 states count only when touched.
	/// </summary>
	public bool IsScrolling()
	{
		if (_toTargetAnimationTime < 0f)
		{
			return _touch != null;
		}
		return true;
	}

	public bool HasTouch(STTouch touch)
	{
		return _touch == touch;
	}

	/// <summary>
	/// Returns true whenever the ray hits an interested box in the selected row, even when
	/// fetchFood is false. Only fetchFood marks the touch used and hands it to the box, and
	/// cancelTouch then ends the fridge's handling.
	/// </summary>
	public bool IsTouchingCompartment(STTouch touch, bool fetchFood = true, bool cancelTouch = true)
	{
		if (touch == null)
		{
			return false;
		}
		Ray ray = touch.ToRay();
		FoodBox foodBox = RayToFoodBox(ray);
		if (foodBox != null && foodBox.IsInterestedInTouch(touch))
		{
			if (fetchFood)
			{
				touch.Used = true;
				foodBox.OnTouchStart(touch);
				if (cancelTouch)
				{
					OnTouchEnd(touch, cancelled: true);
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// A tap or a downward vertical slide counts as a grab.
	/// </summary>
	private bool IsFoodGrabbingTouch(STTouch touch)
	{
		if (!touch.Tapped)
		{
			if (touch.VerticallySlided)
			{
				return touch.StartPosition.y > touch.Position.y;
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Acts only on the Fridge station with the door open. SelectRowWithFoodType runs first, so the
	/// drum may turn even when this returns false; if the row declines, the box under the food's
	/// tray position is tried.
	/// </summary>
	public bool WantsToReceiveReleasedTrayFood(TrayFood trayFood, STTouch touch)
	{
		if (kf.station.type == StationType.Fridge && _isDoorOpen)
		{
			bool isOverTray = _trayManager.IsScreenPositionOverTray(touch.Position, 0f, -1f);
			bool isFoodGrabbing = IsFoodGrabbingTouch(touch);
			if (isOverTray || !isFoodGrabbing)
			{
				SelectRowWithFoodType(trayFood.foodInstance.blueprint.Type);
				if (_fridgeRows[_selectedRow].WantsToReceiveTrayFood(trayFood))
				{
					return true;
				}
				Ray ray = _trayManager.TrayPosToSceneRay(trayFood.transform.position, -1);
				FoodBox foodBox = RayToFoodBox(ray);
				if (foodBox != null && foodBox.IsInterestedInFood(trayFood.foodInstance))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Only the selected row is searched, and a closed door finds nothing.
	/// </summary>
	private FoodBox RayToFoodBox(Ray ray)
	{
		if (_isDoorOpen)
		{
			return _fridgeRows[_selectedRow].RayToFoodBox(ray);
		}
		return null;
	}

	private FoodBox GameObjectToFoodBox(GameObject foodBoxGameObject)
	{
		return _fridgeRows[_selectedRow].GameObjectToFoodBox(foodBoxGameObject);
	}

	/// <summary>
	/// Searches outward from the selected row, checking index +i before -i for i up to half the
	/// count, then steps there one IncreaseRow at a time. E.g. eight rows, row 2 selected, food in
	/// row 5: found at i 3, rowOffset -3, and three IncreaseRow(-1) calls visit rows 3, 4 and 5. No
	/// match, or a match in the current row, leaves the selection alone.
	/// </summary>
	public void SelectRowWithFoodType(FoodType foodType)
	{
		FoodBox foodBox = null;
		int rowOffset = 0;
		for (int i = 0; i <= _fridgeRows.Length / 2; i++)
		{
			int rowIndex = Utils.Mod(_selectedRow + i, _fridgeRows.Length);
			foodBox = _fridgeRows[rowIndex].FoodTypeToFoodBox(foodType);
			if (foodBox != null)
			{
				rowOffset = -i;
				break;
			}
			rowIndex = Utils.Mod(_selectedRow - i, _fridgeRows.Length);
			foodBox = _fridgeRows[rowIndex].FoodTypeToFoodBox(foodType);
			if (foodBox != null)
			{
				rowOffset = i;
				break;
			}
		}
		if (rowOffset != 0)
		{
			int direction = ((rowOffset < 0) ? (-1) : 1);
			for (int j = 0; j < direction * rowOffset; j++)
			{
				IncreaseRow(direction);
			}
		}
	}
}
