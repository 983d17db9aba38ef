/*
 * Runs a slide-up food tray. It raises and lowers the tray camera along animation curves while
 * blending the main camera between its closed pose and a station-adjusted open pose. It scrolls
 * the plates sideways under a dragged touch, with a spring that eases them back toward a clamped
 * target on release. It routes presses and releases to nearby plates, converts positions between
 * the tray cameras and the scene, and drops food onto plates or into the trash can. Setup must run
 * before LateSetup, which needs trayTrashCan assigned and the plates placed. Tick then drives the
 * tray animation and scrolling, and LateTick positions the tray button, the trash can and the
 * throw-into-tray button. Tick, UpdateSideDrag and the drop methods all steer the shared
 * _draggingTarget.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// LateSetup reads _plates, _screenWidth and the cached cameras from Setup, so Setup must run
/// first.
/// </summary>
public class TrayManager : MasterBehaviour
{
	[Header("References")]
	public Camera trayCamera;
	public Camera trayBackgroundCamera;
	public Transform fakeTransform;
	public UiAnimationCurveButton trayButton;
	public UiAnimationCurveButton traySwitcherButton;
	public ThrowIntoTrayButton throwIntoTrayButton;
	/// <summary>
	/// Disabled in Setup so that LateTick can call CorrectPosition itself and then override only
	/// the x coordinate.
	/// </summary>
	private ViewportAnchor3D _throwIntoTrayButtonViewportAnchor;
	public BoxCollider touchCollider;
	public Transform trayPlatesGroup;
	public Transform trayPlatesLeftEndPivot;
	public TrayAudioController audioController;

	[Header("Components")]
	public PlatesTray platesTray;
	public CondimentsTray condimentsTray;
	public TrayFlap trayFlap;

	[Header("Other")]
	public CircularMesh highlightMesh;
	public Material plateMaterial;
	/// <summary>
	/// Must be assigned from outside before LateSetup, which dereferences it without a check.
	/// </summary>
	[NonSerialized] public TrayTrashCan trayTrashCan;
	/// <summary>
	/// Equals -1 while no open or close animation runs; otherwise it holds the seconds elapsed
	/// along _animationCurve.
	/// </summary>
	private float _animationTime = -1f;
	// Dragging
	private FoodDraggerController _draggerController;
	private FoodManager _foodManager;
	private StationManager _stationManager;
	[NonSerialized] private TrayPlate[] _plates;
	/// <summary>
	/// GetClosestPlate compares squared distances, so this 0.3 acts as a radius of about 0.548
	/// world units.
	/// </summary>
	private float _plateRadius;
	private Camera _mainCamera;
	private Vector3 _trayCameraPosition;
	private float _lastChangedTime;
	private bool _isOpen;
	private bool _isVisible;
	private float _animationDuration;
	private float _animationStart;
	private float _animationEnd;
	private float _openPosition;
	/// <summary>
	/// Local y of the tray camera when closed. _openPosition sits 1.5 units below it.
	/// </summary>
	private float _closePosition;
	private Transform _trayCameraTrans;
	/// <summary>
	/// Runs from 0 when closed to 1 when open. It follows elapsed time linearly, not the curve.
	/// </summary>
	private float _trayOpenAmount;
	private AnimationCurveHub.Tray _trayCurves;
	private AnimationCurve _animationCurve;
	private Quaternion _mainCameraCloseRotation;
	private Vector3 _mainCameraClosePosition;
	private Quaternion _mainCameraOpenRotation;
	private Vector3 _mainCameraOpenPosition;
	private STTouch _draggingTouch;
	/// <summary>
	/// True while a touch on the tray has not yet shown whether it scrolls the plates or drags out
	/// a food.
	/// </summary>
	private bool _isWaitingToDecideDraggingTouch;
	private float _draggingTarget;
	/// <summary>
	/// x and y are the two limits the scroll target is clamped between. y is refreshed every Tick
	/// from the last moving plate.
	/// </summary>
	private Vector2 _draggingBounds;
	private float _screenWidth;
	/// <summary>
	/// Half of the reduced _screenWidth minus the DPI factor. It pulls the right-hand bound inward
	/// from the last moving plate.
	/// </summary>
	private float _screenWidthForBoundsY;
	private float _draggingSpeed;
	private float _draggingDampingMargin;
	private float _draggingReleaseSpeed;
	private Quaternion _trayTrashCanLocalRotationToTrayPlatesCamera;
	private Vector3 _trayTrashCanLocalPositionToTrayPlatesCamera;
	/// <summary>
	/// float.MinValue marks that LateSetup has not run yet. Tick and LateTick skip camera and
	/// button placement until then.
	/// </summary>
	private float _trayButtonToTrayCameraOffset = float.MinValue;
	private float _trayButtonVerticalOffset;
	/// <summary>
	/// Overwritten in LateSetup with a measured screen-space offset.
	/// </summary>
	private float _trayButtonOpenPositionOffset = -1.3f;
	private float _trayButtonAppearPosition;
	private float _trayButtonDisappearPosition;
	/// <summary>
	/// Equals -1 when the button's show or hide animation is idle.
	/// </summary>
	private float _trayButtonAnimationTime = -1f;
	private float _trayButtonAnimationStartPosition;
	private float _trayButtonAnimationEndPosition;
	private float _trayButtonAnimationDuration;
	private Vector3 _trayButtonScreenPosition;
	private AnimationCurve _trayButtonAnimationCurve;
	private bool _isTrayButtonVisible = true;
	private bool _isFocusingLeftMostUsedPlate;
	private bool _isFocusingLastFoodPiece;
	private TrayPlate _lastDropFoodPiecePlate;
	private float _draggingDueToFoodOnSides;
	private float _isInSideDraggingTime;
	private bool _trashModeActive;
	/// <summary>
	/// Equals -1 when the trash-mode slide animation is idle.
	/// </summary>
	private float _trashModeAnimationTime = -1f;
	private float _trashModeAnimationDuration;
	private float _trashModeAnimationOffset;
	private float _trashModeAnimationOffsetStart;
	private float _trashModeAnimationOffsetTarget;
	private AnimationCurve _trashModeAnimationCurve;
	private STTouch _swipeCandidateTouch;
	/// <summary>
	/// Set when a food is lifted from the tray. The throw-into-tray button waits one second after
	/// it before appearing.
	/// </summary>
	private float _lastTouchTime;
	[NonSerialized] public int trayLayer;
	private float _lastReactionTime;

	public override void Init()
	{
		base.Init();
		InitSubComponent(ref platesTray);
		InitSubComponent(ref condimentsTray);
		InitSubComponent(ref trayFlap);
	}
	public override void Setup()
	{
		base.Setup();

		// Copies the material so that the render queue change below affects only this tray and not
		// the shared asset.
		plateMaterial = new Material(plateMaterial);
		plateMaterial.renderQueue = 2002;
		_stationManager = Game.Instance.stationManager;
		_foodManager = Game.Instance.foodManager;
		_draggerController = Game.Instance.foodDraggerController;
		_throwIntoTrayButtonViewportAnchor = throwIntoTrayButton.GetComponent<ViewportAnchor3D>();
		_throwIntoTrayButtonViewportAnchor.enabled = false;
		_stationManager.onStationTransition += OnStationTransition;
		_stationManager.onStationSelect += OnStationSelect;

		_trayCurves = Game.Instance.animationCurveHub.tray;

		_trayCameraTrans = trayCamera.transform;
		// The closed height is whatever local y the tray camera has at setup.
		_closePosition = _trayCameraTrans.localPosition.y;
		_openPosition = GetOpenPosition();
		_mainCamera = Game.Instance.cameraManager.mainCamera;
		_mainCameraClosePosition = _mainCamera.transform.localPosition;
		_mainCameraCloseRotation = _mainCamera.transform.localRotation;

		_trayCameraPosition = _trayCameraTrans.position;
		// Dragging
		_draggingBounds = new Vector2(trayCamera.ScreenToWorldPoint(Vector3.right * trayCamera.pixelWidth).x,
									  trayCamera.ScreenToWorldPoint(Vector3.zero).x);
		_screenWidth = Mathf.Abs(_draggingBounds.x - _draggingBounds.y);
		// Example: a visible width of 10 units gives a damping margin of 1.5, then _screenWidth
		// becomes 3 and the bound inset becomes (3 - DPI factor) * 0.5.
		_draggingDampingMargin = _screenWidth * 0.15f;
		_screenWidth *= 0.3f; // Diff between left and right parts of the screen
		_screenWidthForBoundsY = (_screenWidth - STTouch.DPIFactor()) * 0.5f;


		// The open pose sits 0.2 units lower. The zero-angle rotation leaves the open rotation
		// equal to the closed one, so only station offsets added in Tick change it.
		_mainCameraOpenPosition = _mainCameraClosePosition + new Vector3(0f, -0.2f, -0f);
		_mainCameraOpenRotation = this._mainCameraCloseRotation * Quaternion.AngleAxis(0f, Vector3.right);

		// Plates are indexed in hierarchy order. GetLastMovingPlate reads index Length-2, so at
		// least two plates are required.
		_plates = trayPlatesGroup.GetComponentsInChildren<TrayPlate>();
		for (int i = 0; i < _plates.Length; i++)
		{
			_plates[i].SetupTrayPlate(i);
		}
		_plateRadius = 0.3f;

		trayLayer = LayerMask.NameToLayer("Tray");

		// Registered at GUI priority so that OnTouch sees touches at that level of the touch
		// system.
		SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, STTouchPriority.GUI);
	}
	public override void LateSetup()
	{
		base.LateSetup();

		Vector3 trayButtonPosition = trayButton.transform.position;
		// The horizontal gap between the button and the tray camera. LateTick keeps it constant so
		// the button follows the camera sideways.
		this._trayButtonToTrayCameraOffset = trayButtonPosition.x - trayCamera.transform.position.x;
		// Button heights are kept in screen pixels. Appear is the current height, and disappear is
		// the height of a point 2 world units lower.
		this._trayButtonAppearPosition = trayCamera.WorldToScreenPoint(trayButtonPosition).y;
		this._trayButtonDisappearPosition = trayCamera.WorldToScreenPoint(trayButtonPosition + new Vector3(0f, -2f, 0f)).y;
		// The pixel drop of a point 0.2 units below the button. LateTick eases the button down by
		// this amount while the tray is open.
		this._trayButtonOpenPositionOffset = this._trayButtonAppearPosition - trayCamera.WorldToScreenPoint(trayButtonPosition + new Vector3(0f, -0.2f, 0f)).y;
		this._trayButtonAnimationEndPosition = this._trayButtonAppearPosition;

		this.trayTrashCan.SetScreenPosition();
		Vector3 trashCanPosition = trayTrashCan.transform.position;
		Transform trayPlatesCamTransform = GetTrayCamera().transform;
		// Stores the trash can's pose relative to the tray camera so that LateTick can reapply it
		// as the camera moves.
		this._trayTrashCanLocalPositionToTrayPlatesCamera = trayPlatesCamTransform.InverseTransformPoint(trashCanPosition);
		this._trayTrashCanLocalRotationToTrayPlatesCamera = Quaternion.Inverse(trayPlatesCamTransform.rotation) * this.trayTrashCan.transform.rotation;

		// Dragging
		_draggingBounds.x = _plates[0].transform.position.x + _screenWidth;
		_draggingBounds.y = GetLastMovingPlate().transform.position.x - _screenWidthForBoundsY;
		_draggingTarget = (_draggingBounds.x + _draggingBounds.y) * 0.5f;

		// Starts with the plates view shown, condiments hidden, the throw button hidden and trash
		// mode off.
		platesTray.Show(false);
		condimentsTray.Hide(false);

		throwIntoTrayButton.Hide(true);
		this.SetTrashModeActive(false);
	}
	private void OnStationTransition()
	{
		// Reset trashmode
		this.SetTrashModeActive(false);
	}
	private void OnStationSelect()
	{
		// The open height is recomputed only when the setup type differs from that of the previous
		// station, and never on the first selection.
		if (this._stationManager.prevStation != null)
		{
			if (this._stationManager.prevStation.setupType != this._stationManager.station.setupType)
			{
				UpdateTrayOpenPosition();
			}
		}
	}
	private TrayPlate GetLastMovingPlate()
	{
		// The final plate in _plates is left out of the scroll bounds.
		return _plates[_plates.Length - 2];
	}
	private float GetOpenPosition()
	{
		return _closePosition - 1.5f;
	}

	/// <summary>
	/// An open tray is snapped closed and reopened without animation so that it lands on the new
	/// height. Close also turns trash mode off as a side effect.
	/// </summary>
	public void UpdateTrayOpenPosition()
	{
		_openPosition = GetOpenPosition();

		if (_isOpen)
		{
			Close(false, false);
			Open(false, false);
		}
	}
	public override void Tick()
	{
		// Update tray pos
		if (_animationTime >= 0f)
		{
			// When SetAnimation sets the time straight to the duration, this increment passes the
			// end, so the tray jumps to its final pose in a single frame.
			_animationTime += Time.deltaTime;
			float curveValue = _animationCurve.Evaluate(_animationTime);
			// The lerp is unclamped, so curve values outside 0..1 overshoot the target height.
			_trayCameraPosition.y = Mathf.LerpUnclamped(_animationStart, _animationEnd, curveValue);
			{
				float closeOpenAmount = _animationCurve.Evaluate(_animationTime);
				// The amount is flipped when closing so that it still reads 1 at fully open.
				_trayOpenAmount = _animationTime / _animationDuration;
				// Opening feeds 1 - curve into the lerp toward the closed pose: at curve 0 the
				// camera is closed and at curve 1 it is open. Closing uses the curve as is.
				if (!_isOpen)
					_trayOpenAmount = 1f - _trayOpenAmount;
				else
					closeOpenAmount = 1f - closeOpenAmount;

				// Station offset
				Vector3 mainCameraOpenPosition = this._mainCameraOpenPosition;
				Quaternion mainCameraOpenRotation = this._mainCameraOpenRotation;
				// Station offsets are applied every frame, so a station change during the
				// animation is picked up at once.
				mainCameraOpenPosition += _stationManager.station.openTrayOffset;
				mainCameraOpenRotation *= Quaternion.Euler(_stationManager.station.openTrayRotation);
				_mainCamera.transform.localPosition = Vector3.LerpUnclamped(mainCameraOpenPosition, _mainCameraClosePosition, closeOpenAmount);
				_mainCamera.transform.localRotation = Quaternion.LerpUnclamped(mainCameraOpenRotation, _mainCameraCloseRotation, closeOpenAmount);
			}


			// Once past the duration the animation stops and the open amount snaps to exactly 0 or
			// 1.
			if (_animationTime > _animationDuration)
			{
				_animationTime = -1f;
				if (_isOpen)
					_trayOpenAmount = 1f;
				else
					_trayOpenAmount = 0f;
			}
		}

		// Show/Hide background camera
		bool isVisible = _isOpen || _animationTime != -1f;
		if (isVisible != _isVisible)
		{
			_isVisible = isVisible;
			trayBackgroundCamera.enabled = _isVisible;
		}

		// Update dragging
		float lastPlatePosX = GetLastMovingPlate().transform.position.x;
		_draggingBounds.y = lastPlatePosX - _screenWidthForBoundsY;
		Vector3 trayPlatesCameraPosition = trayPlatesLeftEndPivot.position;
		trayPlatesCameraPosition.x = lastPlatePosX + 1f;
		trayPlatesLeftEndPivot.position = trayPlatesCameraPosition;

		if (_draggingTouch != null)
		{
			// Leaving the tray area, or sliding upward, hands the touch to food dragging. Sliding
			// sideways by more than 5 pixels makes it a scroll. Otherwise the decision waits for a
			// later frame.
			if (_isWaitingToDecideDraggingTouch)
			{
				bool wantsToBeDraggingTouch = false;
				if (!IsScreenPositionOverTray(_draggingTouch.Position))
				{
					wantsToBeDraggingTouch = true;
				}
				else if (_draggingTouch.HorizontallySlided || Mathf.Abs(_draggingTouch.Position.x - _draggingTouch.StartPosition.x) > 5f)
				{
					_isWaitingToDecideDraggingTouch = false;
				}
				else if (_draggingTouch.VerticallySlided && _draggingTouch.StartPosition.y < _draggingTouch.Position.y)
				{
					wantsToBeDraggingTouch = true;
				}

				if (wantsToBeDraggingTouch)
				{
					// The food is looked up at the start position. If none is found, the touch
					// stays here with the decision closed, so it scrolls instead.
					TrayFood tappedTrayFood = ScreenPosToTrayFood(_draggingTouch.StartPosition);
					if (tappedTrayFood != null)
					{
						Game.Instance.foodDraggerController.StartFoodDraggingFromElsewhere(tappedTrayFood.foodInstance, _draggingTouch);
						_draggingTouch = null;
					}
					_isWaitingToDecideDraggingTouch = false;
				}
			}
			else
			{
				this._isFocusingLeftMostUsedPlate = false;
				this._isFocusingLastFoodPiece = false;
				float newTarget = _draggingTarget;

				// Pixel movement since the last frame becomes world units through the DPI factor
				// times 0.008.
				newTarget += (_draggingTouch.Position.x - _draggingTouch.PrevPosition.x) * STTouch.DPIFactor() * 0.008f;
				Vector2 dampedBounds = _draggingBounds;
				dampedBounds.x -= _draggingDampingMargin;
				dampedBounds.y += _draggingDampingMargin;
				// The soft clamp works against bounds widened by the damping margin on both sides,
				// so the plates can be pulled slightly past their ends.
				_draggingTarget = Utils.SoftClamp(_draggingTarget, newTarget, dampedBounds, 2f);

				// Lerp just a bit, caused awful issue
				float prevX = _trayCameraPosition.x;
				// The camera x eases toward the target. The speed measured from that step,
				// doubled, is kept as the release speed for when the finger lifts.
				_trayCameraPosition.x = Mathf.Lerp(_trayCameraPosition.x, _draggingTarget, Game.deltaTime * 10f);
				_draggingSpeed = (_trayCameraPosition.x - prevX) / Game.deltaTime;
				_draggingReleaseSpeed = _draggingSpeed * 2f;

				this.audioController.TrayScrollUpdate(_draggingSpeed);
			}
		}
		// Not being dragged, update release motion
		else
		{
			float dt = Game.clampedSmoothDeltaTime;

			// After release the target keeps drifting by the decaying release speed.
			_draggingTarget += _draggingReleaseSpeed * dt;
			if (this._isFocusingLeftMostUsedPlate)
			{
				this._isFocusingLastFoodPiece = false;
				// Pins the target to the right-hand bound for as long as the flag stays set. A new
				// scroll touch or a side drag clears it.
				this._draggingTarget = _draggingBounds.y;
			}
			else if (this._isFocusingLastFoodPiece)
			{
				// Example: target 5, plate at 10, _screenWidth 3. The difference of 5 exceeds 3,
				// so the target becomes 10 - 3 = 7. With the plate at 7 the difference is only 2
				// and the target stays put.
				float lastDropFoodPiecePlatePosition = _lastDropFoodPiecePlate.transform.position.x;
				float diff = lastDropFoodPiecePlatePosition - this._draggingTarget;
				lastDropFoodPiecePlatePosition -= Mathf.Sign(diff) * _screenWidth;
				if (Mathf.Abs(diff) > _screenWidth)
				{
					this._draggingTarget = lastDropFoodPiecePlatePosition;
				}
			}
			_draggingTarget = Utils.Clamp(_draggingTarget, _draggingBounds.x, _draggingBounds.y);

			// Each frame removes a dt*20 share of the release speed. Any frame of 0.05 s or longer
			// zeroes it.
			_draggingReleaseSpeed -= _draggingReleaseSpeed * Mathf.Min(dt * 20f, 1f);
			float divergeStiffness = 10f;		// stiffness regulates how instantly the dragging speed goes from 0 (when static) to the max speed the user is dragging it at
			float returningStiffness = 50f;     // stiffness regulates how fast the scroller goes back to original position when let go
			float distanceToTarget = _draggingTarget - _trayCameraPosition.x;

			// This is a damped spring. The speed loses a dt*10 share, gains the distance to the
			// target times dt*50, and then moves the position.
			_draggingSpeed -= _draggingSpeed * Mathf.Min(dt * divergeStiffness, 1f);
			_draggingSpeed += distanceToTarget * dt * returningStiffness;
			_trayCameraPosition.x += _draggingSpeed * dt;
			if (this.IsOpen())
			{
				this.audioController.TrayScrollUpdate(_draggingSpeed);
			}
		}

		// Apply pos and fix camera transform
		if (this._trayButtonToTrayCameraOffset != float.MinValue)
		{
			Vector3 trayCameraTransPosition = this._trayCameraTrans.position;
			trayCameraTransPosition.y = _trayCameraPosition.y;
			this._trayCameraTrans.position = trayCameraTransPosition;
			platesTray.SetHorizontalPosition(trayCamera.transform.InverseTransformPoint(_trayCameraPosition).x);
		}

		// Update plates hovering
		UpdateHoveringInfo();

		// Update side dragging
		UpdateSideDrag();

		// Update trayplates
		for (int i = 0; i < _plates.Length; i++)
		{
			_plates[i].UpdateTrayPlate();
		}

		if (this._trashModeActive)
		{
			audioController.TrashCanModeLoop();
		}
	}
	private void UpdateHoveringInfo()
	{
		// Update touch hovering
		List<TrayFoodDragger> draggers = this._draggerController.trayDraggers;
		for (int i = 0; i < draggers.Count; i++)
		{
			TrayFoodDragger dragger = draggers[i];
			dragger.SetDepth(this.trayTrashCan.GetTopDepthToRenderOverFood());
			CheckTrayPlateTouch(dragger.GetTouch(), dragger.GetFoodInstance().trayFood);
		}
		List<STTouch> condimentTouches = this.condimentsTray.touches;
		for (int i = 0; i < condimentTouches.Count; i++)
		{
			CheckTrayPlateTouch(condimentTouches[i]);
		}

		for (int i = 0; i < _plates.Length; i++)
		{
			TrayPlate plate = _plates[i];
			if (!plate.HasHoveringFood(true))
				plate.HoveringFood(null, null);
		}
	}
	private void CheckTrayPlateTouch(STTouch touch, TrayFood trayFood = null)
	{
		// Choose layer
		int layer = -1;
		float minDist = float.MaxValue;
		if (!platesTray.IsShowing())
		{
			layer = Utils.EnumToMask(TrayPlateType.TrashCan);
			minDist = 0.5f;
		}

		if (touch != null && IsScreenPositionOverTray(touch.Position))
		{
			Vector3 hoverPos = TouchToTrayPos(touch);
			TrayPlate nearestPlate = GetClosestPlate(
				position: hoverPos,
				minDist: minDist,
				foodBlueprint: null,
				prioritizeEmptyPlateOverCloseness: false,
				plateTypeFilter: layer);
			if (nearestPlate != null)
			{
				nearestPlate.HoveringFood(trayFood, touch);
			}
		}
	}
	public float GetOverlayDepth()
	{
		return this.trayTrashCan.GetTopDepthToRenderOverFood();
	}
	public void UpdateSideDrag()
	{
		// Only works while no scroll touch is active, so a food held near the screen sides scrolls
		// the plates instead.
		if (this._draggingTouch == null)
		{
			List<TrayFoodDragger> draggers = this._draggerController.trayDraggers;
			for (int i = 0; i < draggers.Count; i++)
			{
				TrayFoodDragger dragger = draggers[i];
				if (!dragger.IsAvailable())
				{
					STTouch touch = draggers[i].GetTouch();

					// Active unless the finger moved down by at least 0.05% of the screen height
					// this frame. Enough drag means at least 1% of the screen width away from the
					// start x.
					bool wantsToBeActive = touch.PrevPosition.y - touch.Position.y < Screen.height * 0.0005f;
					bool isDraggingEnough = Mathf.Abs(touch.StartPosition.x - touch.Position.x) > Screen.width * 0.01f;

					if (this.IsScreenPositionOverTray(touch.Position))
					{
						// A single timer is shared by every dragger in the loop. It must stay over
						// the tray for more than 0.2 s before side scrolling starts.
						this._isInSideDraggingTime += Time.deltaTime;
					}
					else
					{
						this._isInSideDraggingTime = 0f;
					}

					if (this._isInSideDraggingTime > 0.2f && isDraggingEnough && wantsToBeActive)
					{
						float touchX = touch.Position.x;

						Vector3 trashCanBoundCenter = this.trayTrashCan.normalModeBackgroundRenderer.bounds.min;
						Vector3 trashCanScreenPos = this.trayCamera.WorldToScreenPoint(trashCanBoundCenter);
						Vector3 trayButtonBoundCenter = this.trayButton.ccRenderer.bounds.max;
						Vector3 trayButtonScreenPos = this.trayCamera.WorldToScreenPoint(trayButtonBoundCenter);

						// Example: trash can at screen x 100, button at 900, screen width 1000.
						// edgeLeft is 500 and edgeRight is 400 - 50 = 350. A touch at 880 gives
						// limit -30, so dragSpeed is min(30, 100) / 1000 * 30 = 0.9.
						float edgeLeft = Mathf.Lerp(trashCanScreenPos.x, trayButtonScreenPos.x, 0.5f);
						float edgeRight = Mathf.Abs(trashCanScreenPos.x - edgeLeft) - trashCanScreenPos.x * 0.5f;
						float diff = touchX - edgeLeft;
						float touchDistToEdgeRight = Mathf.Abs(diff);
						float limit = edgeRight - touchDistToEdgeRight;

						if (limit < 0)
						{
							float dragSpeed = Mathf.Sign(diff) * Mathf.Min(-limit, trashCanScreenPos.x) / Screen.width * 30f;
							this._draggingDueToFoodOnSides = Mathf.Lerp(this._draggingDueToFoodOnSides, dragSpeed, Time.deltaTime * 20f);

							this._draggingTarget -= this._draggingDueToFoodOnSides * Time.deltaTime;
							this._isFocusingLastFoodPiece = false;
							this._isFocusingLeftMostUsedPlate = false;
							// Only the first dragger past the edge pushes the scroll each frame.
							break;
						}
						else
						{
							this._draggingDueToFoodOnSides = 0f;
						}
					}
				}
			}
		}
	}
	public override void LateTick()
	{
		// Button animation
		if (_trayButtonToTrayCameraOffset != float.MinValue)
		{
			Vector3 pos = trayButton.transform.position;
			pos.x = trayCamera.transform.position.x + _trayButtonToTrayCameraOffset;
			// Break y conversion so that the height is constant and we can use garnish scroller to move horizontally
			float height = 0f;
			// The button height is kept in screen pixels and converted back to world y at the end.
			// This keeps the height constant however the camera moves sideways.
			if (_trayButtonAnimationTime >= 0f)
			{
				_trayButtonAnimationTime += Time.deltaTime;
				height = Mathf.LerpUnclamped(this._trayButtonAnimationStartPosition, _trayButtonAnimationEndPosition, this._trayButtonAnimationCurve.Evaluate(_trayButtonAnimationTime));
				if (_trayButtonAnimationTime >= this._trayButtonAnimationDuration)
				{
					_trayButtonAnimationTime = -1f;
				}
			}
			else
			{
				height = _trayButtonAnimationEndPosition;
			}
			// Eases toward the open offset at a rate of deltaTime*10 per frame, rather than
			// jumping to it.
			_trayButtonVerticalOffset = Mathf.Lerp(_trayButtonVerticalOffset, _isOpen ? _trayButtonOpenPositionOffset : 0f, Time.deltaTime * 10f);
			height += _trayButtonVerticalOffset;
			pos.y = trayCamera.ScreenToWorldPoint(new Vector3(0f, height, 0f)).y;
			trayButton.transform.position = pos;
		}

		// Trash and garnishes offset
		if (this._trayTrashCanLocalPositionToTrayPlatesCamera.sqrMagnitude != 0f)
		{
			Transform trayPlatesCamTransform = this.trayCamera.transform;
			Quaternion rot = trayPlatesCamTransform.rotation * this._trayTrashCanLocalRotationToTrayPlatesCamera;
			Vector3 pos = trayPlatesCamTransform.TransformPoint(this._trayTrashCanLocalPositionToTrayPlatesCamera);
			// Break vertical transformation to avoid weird side dragging
			pos.y = this.trayTrashCan.transform.position.y;
			// Movement over x for trashcan and garnishs
			pos.x += this._trashModeAnimationOffset;
			if (this._trashModeAnimationTime >= 0f)
			{
				this._trashModeAnimationTime += Game.deltaTime;
				// The offset is lerped unclamped along the curve from wherever it was when the
				// animation started.
				this._trashModeAnimationOffset = Mathf.LerpUnclamped(this._trashModeAnimationOffsetStart, this._trashModeAnimationOffsetTarget, this._trashModeAnimationCurve.Evaluate(this._trashModeAnimationTime));
				if (this._trashModeAnimationTime > this._trashModeAnimationDuration)
				{
					this._trashModeAnimationTime = -1f;
				}
			}
			this.trayTrashCan.transform.SetPositionAndRotation(pos, rot);
			// Move Trash garnish content to match movement on x
			this.trayTrashCan.contents.localPosition = new Vector3(-this._trashModeAnimationOffset * 0.5f, 0f, 0f);
		}

		// The current position is saved, the anchor corrects the button, the trash offset is
		// added, and then only the corrected x is kept while y and z return to their saved values.
		Vector3 position = this._throwIntoTrayButtonViewportAnchor.transform.position;
		this._throwIntoTrayButtonViewportAnchor.CorrectPosition();
		this._throwIntoTrayButtonViewportAnchor.transform.position += new Vector3(this._trashModeAnimationOffset, 0f, 0f);
		position.x = this._throwIntoTrayButtonViewportAnchor.transform.position.x;
		this._throwIntoTrayButtonViewportAnchor.transform.position = position;

		int sceneFoodsCount = _foodManager.sceneFoods.Count;
		if (!this.throwIntoTrayButton.visible)
		{
			// Appears when food is in the scene, no station transition is running and at least one
			// second has passed since food was last lifted from the tray.
			if (!_stationManager.IsTransitioning() && sceneFoodsCount > 0 && Game.time - this._lastTouchTime > 1f)
			{
				this.throwIntoTrayButton.Show(true);

				this.audioController.MagicButtonAppear();
			}
		}
		else
		{
			if (sceneFoodsCount == 0)
			{
				// The disappear sound plays only while the tray is open and not during a station
				// transition.
				if (this.IsOpen() && this.throwIntoTrayButton.visible)
				{
					if (!RootBehaviour<Game>.Instance.stationManager.IsTransitioning())
						this.audioController.MagicButtonDisappear();
				}
				this.throwIntoTrayButton.Hide(true);
				this.throwIntoTrayButton.visible = false;
			}
		}
		base.LateTick();
	}
	public void FocusMostLeftUsedPlate()
	{
		this._isFocusingLeftMostUsedPlate = true;
	}
	#region OPEN/CLOSE
	public bool IsOpen()
	{
		return _isOpen;
	}
	public bool IsVisible()
	{
		return _isVisible;
	}
	public bool IsAnimating()
	{
		return (_animationTime != -1f);
	}
	public void Open(bool animateTransition = true, bool ignoreIfRecentlyChanged = false)
	{
		if (!_isOpen)
		{
			if (ignoreIfRecentlyChanged)
			{
				// With ignoreIfRecentlyChanged set, a change within 0.1 s of the last one is
				// dropped, which keeps swipe frames from repeating it.
				if (Game.time - _lastChangedTime < 0.1f)
				{
					return;
				}
			}
			_isOpen = true;
			_lastChangedTime = Time.time;
			AnimateButton("OpenTrayButtonAnimation", animateTransition);
			SetAnimation(_trayCurves.openCurve, _openPosition, animateTransition);
			platesTray.OnOpenMainTray();
			condimentsTray.OnOpenMainTray();
			if (animateTransition)
				this.audioController.OpenTray();
		}
	}

	public void OpenPlatesTray()
	{
		if (!platesTray.IsShowing())
		{
			ToggleTrayType();
		}
	}
	public void Close(bool animateTransition = true, bool ignoreIfRecentlyChanged = false)
	{
		if (_isOpen)
		{
			if (ignoreIfRecentlyChanged)
			{
				if (Game.time - _lastChangedTime < 0.1f)
				{
					return;
				}
			}
			_isOpen = false;
			_lastChangedTime = Game.time;
			AnimateButton("CloseTrayButtonAnimation", animateTransition);
			SetAnimation(_trayCurves.closeCurve, _closePosition, animateTransition);
			// Closing always ends trash mode as well.
			this.SetTrashModeActive(false);
			platesTray.OnCloseMainTray();
			condimentsTray.OnCloseMainTray();

			if (animateTransition)
				this.audioController.CloseTray();
		}
	}

	void AnimateButton(string animation, bool animateTransition)
	{
		if (animateTransition)
		{
			trayButton.ccAnimation.CrossFade(animation);
		}
		else
		{
			trayButton.ccAnimation.Play(animation);
			// Without a transition the clip jumps almost to its end, so the button shows its final
			// pose at once.
			trayButton.ccAnimation[animation].normalizedTime = 0.99f;
		}
	}

	public void ShowTrayButton(bool show = true)
	{
		if (show != _isTrayButtonVisible)
		{
			this._isTrayButtonVisible = show;
			if (this._isTrayButtonVisible)
			{
				SetTrayButtonAnimation(_trayCurves.showTrayButtonCurve, this._trayButtonAppearPosition);
			}
			else
			{
				// Hiding the button also closes the tray with animation.
				this.Close(true, false);
				SetTrayButtonAnimation(_trayCurves.hideTrayButtonCurve, this._trayButtonDisappearPosition);
			}
		}

	}
	public TrayPlate GetTrayPlate(int plateIndex)
	{
		// Returns null for any index outside the plate array.
		if (plateIndex >= 0 && plateIndex < _plates.Length)
		{
			return _plates[plateIndex];
		}
		return null;
	}
	void Toggle()
	{
		if (_isOpen)
			Close();
		else
			Open();
	}
	#endregion

	private void SetAnimation(AnimationCurve curve, float targetPosition, bool animateTransition = true)
	{
		// If an animation started this very frame, with time still exactly 0, the new one is made
		// instant.
		if (_animationTime == 0f)
			animateTransition = false;

		// Starting from the current height lets a reversed open or close continue from where the
		// tray is now.
		_animationStart = _trayCameraTrans.localPosition.y;
		_animationEnd = targetPosition;
		_animationCurve = curve;
		_animationDuration = _animationCurve.Duration();
		_animationTime = animateTransition ? 0f : _animationDuration;
	}
	private void SetTrayButtonAnimation(AnimationCurve curve, float targetPosition)
	{
		this._trayButtonAnimationTime = 0f;
		// The current eased vertical offset is subtracted because LateTick adds it back on top of
		// the animated height.
		this._trayButtonAnimationStartPosition = this.trayCamera.WorldToScreenPoint(this.trayButton.transform.position).y - this._trayButtonVerticalOffset;
		this._trayButtonAnimationEndPosition = targetPosition;
		this._trayButtonAnimationCurve = curve;
		this._trayButtonAnimationDuration = curve.Duration();
	}
	public void MoveToOverlayLayer(TrayFood trayFood, bool remapPosition = true, bool skipOpenPlatesTray = false)
	{
		// Food already on the tray layer is left alone, with no reprojection and no switch to the
		// plates view.
		if (trayFood.gameObject.layer == trayLayer)
			return;

		trayFood.gameObject.SetLayerRecursively(trayLayer);
		if (remapPosition)
		{
			Vector3 prevPosition = trayFood.transform.position;
			// Reproject maps the position from the platesTray camera to trayCamera.
			Vector3 newPosition = this.platesTray.camera.Reproject(this.trayCamera, prevPosition);
			trayFood.TeleportTo(newPosition);
		}

		if (!skipOpenPlatesTray)
			OpenPlatesTray();
	}
	public void MoveToPlatesLayer(TrayFood trayFood)
	{
		int layer = platesTray.layer;
		bool shouldMove = trayFood.gameObject.layer != layer;
		// Food is also moved when already on the plates layer if the plates view is hidden.
		if (!shouldMove && !platesTray.IsShowing())
			shouldMove = true;

		if (shouldMove)
		{
			trayFood.gameObject.SetLayerRecursively(layer);
			Vector3 prevPosition = trayFood.transform.position;
			Vector3 newPosition = this.trayCamera.Reproject(platesTray.camera, prevPosition);
			trayFood.TeleportTo(newPosition);
		}
	}

	public void MoveToLayer(ITrayObject trayObject, int layer)
	{
		if (trayObject.GetLayer() == layer)
			return;
		trayObject.OnLayerChange(layer);
	}

	private void OnTouch(List<STTouch> touches)
	{
		// Press handling runs only while the tray button is shown. Each check below sees the same
		// press even after an earlier one marks it Used.
		if (_isTrayButtonVisible)
		{
			// Only press can toggle tray state
			STTouch pressTouch = SimplyTouch.FilterTouch(STTouchState.Press);
			if (pressTouch != null)
			{
				// The 0.05 s gap stops one press from toggling the tray twice.
				if (this.trayButton.InterestedInTouch(pressTouch, true, this.trayCamera) && Game.time - this._lastReactionTime > 0.05f)
				{
					this._lastReactionTime = Time.time;
					pressTouch.Used = true;
					trayButton.Press(true, true);
					Toggle();
				}
				if (this.throwIntoTrayButton.visible)
				{
					if (this.throwIntoTrayButton.InterestedInTouch(pressTouch, true, this.platesTray.camera))
					{
						pressTouch.Used = true;
						this.throwIntoTrayButton.Release(true);
						this.throwIntoTrayButton.visible = false;
						this.audioController.MagicButtonClick(pressTouch);
						this._foodManager.MoveFoodToTray();
					}
				}
				// Plates/Condiments Switch
				if (this.IsOpen() && this.traySwitcherButton.InterestedInTouch(pressTouch, true, this.trayCamera))
				{
					pressTouch.Used = true;
					this.ToggleTrayType();
				}
				// Swipe to open/close tray
				var stationType = _stationManager.station.type;
				// Door and fridge stations never start a swipe.
				if (stationType != StationType.Door && stationType != StationType.Fridge)
				{
					// A closed tray accepts presses up to 1 unit from the collider, an open one
					// only 0.1.
					float minDist = _isOpen ? 0.1f : 1f;
					if (this.IsScreenPositionOverTray(pressTouch.Position, 1f, minDist))
					{
						this._swipeCandidateTouch = pressTouch;
					}
				}
			}
			if (this._swipeCandidateTouch != null)
			{
				// The swipe must slide vertically within tap time. Upward opens and downward
				// closes. The candidate is dropped on release or when time runs out.
				if (Game.time - this._swipeCandidateTouch.StartTime < STTouch.timeForTap)
				{
					if (this._swipeCandidateTouch.VerticallySlided)
					{
						if (this._swipeCandidateTouch.Position.y > this._swipeCandidateTouch.StartPosition.y)
							this.Open(true, true);
						else
							this.Close(true, true);
					}
					if (this._swipeCandidateTouch.State == STTouchState.Release)
					{
						this._swipeCandidateTouch = null;
					}
				}
				else
				{
					this._swipeCandidateTouch = null;
				}
			}
		}
		if (this._swipeCandidateTouch != null)
		{
			if (SingleBehaviour<SimplyTouch>.Instance.IsReleasingTouches)
			{
				this._swipeCandidateTouch = null;
			}
		}

		// We need to manage this at global level because touch may be stolen before the plate has a chance to store it
		if (_draggingTouch != null)
		{
			switch (_draggingTouch.State)
			{
				case STTouchState.Press:
					OnTouchStart(_draggingTouch);
					break;
				case STTouchState.Hold:
					OnTouchUpdate(_draggingTouch);
					break;
				case STTouchState.Release:
					OnTouchEnd(_draggingTouch);
					_draggingTouch = null;
					break;
			}
		}

		// Pass all touches that are contained by a plate. As the plates are able to decide whether they want the touch or not, it doesn't matter if they are not visible, they will discard the touch themselves
		for (int i = 0; i < touches.Count; i++)
		{
			STTouch touch = touches[i];
			if (touch.State == STTouchState.Press)
			{
				Vector3 pos = TouchToTrayPos(touch);
				// Presses and releases go to the nearest visible plate within _plateRadius,
				// compared as a squared distance.
				TrayPlate pressPlate = GetClosestPlate(pos, this._plateRadius);
				if (pressPlate != null)
				{
					pressPlate.Pressed(touch);
				}
			}
			else if (touch.State == STTouchState.Release)
			{
				Vector3 pos = TouchToTrayPos(touch);
				TrayPlate releasePlate = GetClosestPlate(pos, this._plateRadius);
				if (releasePlate != null)
				{
					releasePlate.Released(touch);
				}
			}

			if (IsTrashModeActive())
			{
				// Any other active touch that is not a tap ends trash mode.
				if (!touch.Tapped && touch != this._draggingTouch && touch.State != STTouchState.Release)
				{
					this.SetTrashModeActive(false);
				}
			}
		}
	}

	public void PassTouchFromTrayFood(TrayFood trayFood)
	{
		if (this._draggingTouch == null)
		{
			// The dragger's touch becomes the scroll touch at once, with no deciding phase, and
			// the dragger lets it go.
			this._draggingTouch = trayFood.dragger.GetTouch();
			this._isWaitingToDecideDraggingTouch = false;
			OnTouchStart(this._draggingTouch);
			trayFood.dragger.CancelTouch(this._draggingTouch);
		}
	}

	private void OnTouchStart(STTouch touch)
	{
	}
	private void OnTouchUpdate(STTouch touch)
	{
	}

	private TrayFood ScreenPosToTrayFood(Vector3 position)
	{
		Vector3 inputPos = this.ScreenPosToTrayPos(position);
		// The search uses four times the radius, a squared 1.2 or about 1.1 units, but the plate
		// must lie within 0.3 units horizontally. The top food is the last one in the plate's
		// list.
		TrayPlate pressedPlate = GetClosestPlate(inputPos, this._plateRadius * 4f);
		if (pressedPlate != null)
		{
			if (Mathf.Abs(pressedPlate.transform.position.x - inputPos.x) < this._plateRadius && pressedPlate.trayFoods.Count > 0)
			{
				return pressedPlate.trayFoods[pressedPlate.trayFoods.Count - 1];
			}
		}
		return null;
	}

	private void OnTouchEnd(STTouch touch)
	{
		Vector3 position = Vector3.zero;
		bool wantsToTap = false;
		// A tap uses the release point. An upward slide uses the start point, because that is
		// where the food was.
		if (touch.Tapped)
		{
			position = touch.Position;
			wantsToTap = true;
		}
		else if (touch.VerticallySlided && touch.StartPosition.y < touch.Position.y)
		{
			position = touch.StartPosition;
			wantsToTap = true;
		}

		if (wantsToTap)
		{
			TrayFood tappedTrayFood = ScreenPosToTrayFood(position);
			if (tappedTrayFood != null)
			{
				this.TapFood(tappedTrayFood, touch);
			}
		}
	}

	public void TapFood(TrayFood trayFood, STTouch touch)
	{
		if (IsTrashModeActive())
		{
			DropFoodInTrash(trayFood);
		}
		else
		{
			// When the scene will not take the food, the fridge gets a chance. The result of that
			// call is ignored.
			Food food = _foodManager.PassTrayFoodToScene(trayFood, true, false);
			if (food == null) this.TryToPassTrayFoodToScene(trayFood, touch);
		}
	}
	public bool IsTrayFoodOverTray(TrayFood trayFood, float minDist = 0f)
	{
		Vector3 touchPos = Vector3.zero;
		bool using3D = true;
		// The screen point comes from the drag touch when there is one, otherwise from projecting
		// the food itself.
		if (trayFood.dragger != null)
		{
			STTouch touch = trayFood.dragger.GetTouch();
			if (touch != null)
			{
				touchPos = touch.Position;
				using3D = false;
			}
		}
		if (using3D)
		{
			touchPos = trayCamera.WorldToScreenPoint(trayFood.transform.position);
		}

		touchPos.z = touchCollider.bounds.center.z;
		Vector3 posInWorld = trayCamera.ScreenToWorldPoint(touchPos);

		// ClosestPoint returns an inside point unchanged, so with the default minDist of 0 only
		// points within the collider's vertical extent pass.
		return Mathf.Abs(touchCollider.ClosestPoint(posInWorld).y - posInWorld.y) <= minDist;
	}
	public bool IsScreenPositionOverTray(Vector3 screenPos, float minDistFactor = 0f, float minDist = -1f)
	{
		screenPos.z = touchCollider.bounds.center.z;
		Vector3 posInWorld = trayCamera.ScreenToWorldPoint(screenPos);
		Vector3 closestPoint = touchCollider.ClosestPoint(posInWorld);
		// A minDist of -1 means 0 when open and 0.5 * minDistFactor when closed. With a factor of
		// 1 a closed tray allows 0.5, and with the default factor of 0 it allows none.
		minDist = minDist == -1f ? (_isOpen ? 0f : 0.5f) * minDistFactor : minDist;
		return Mathf.Abs(closestPoint.y - posInWorld.y) <= minDist;
	}
	public Vector3 TouchToTrayPos(STTouch touch, int layer = -1)
	{
		return GetTrayCamera(layer).ScreenToWorldPoint(touch.Position);
	}
	public Vector3 ScreenPosToTrayPos(Vector3 screenPos, int layer = -1)
	{
		return GetTrayCamera(layer).ScreenToWorldPoint(screenPos);
	}
	public Vector3 ScenePosToTrayPos(Vector3 worldPos, int layer = -1)
	{
		Vector3 screenPos = _mainCamera.WorldToScreenPoint(worldPos);
		// Scene points are placed 3 units deep in front of the tray camera.
		screenPos.z = 3f;
		return GetTrayCamera(layer).ScreenToWorldPoint(screenPos);
	}
	public int GetTrayLayer()
	{
		// Returns -1 when the condiments view is hidden.
		if (condimentsTray.IsShowing())
			return condimentsTray.layer;
		return -1;
	}
	public Camera GetTrayCamera(int layer = -1)
	{
		Camera camera;
		// An explicit layer picks the first camera whose culling mask holds it, falling back to
		// the plates camera. Without one, the plates camera is used while its view shows.
		if (layer != -1)
		{
			if (Utils.IsLayerInMask(layer, trayCamera.cullingMask))
				camera = trayCamera;
			else if (Utils.IsLayerInMask(layer, condimentsTray.camera.cullingMask))
				camera = condimentsTray.camera;
			else camera = platesTray.camera; // platesTray case
		}
		else
		{
			if (platesTray.IsShowing())
				camera = platesTray.camera;
			else
				camera = trayCamera;
		}
		return camera;
	}
	public Vector3 TrayPosToScenePos(Vector3 trayPos, int layer = -1, float offset = 0f)
	{
		Ray ray = TrayPosToSceneRay(trayPos, layer);

		Plane foodSpawnPlane = _stationManager.station.GetFoodSpawnPlane(offset);
		// Returns Vector3.zero when the ray misses the spawn plane.
		if (foodSpawnPlane.Raycast(ray, out float enter))
		{
			Vector3 point = ray.GetPoint(enter);
			return point;
		}
		return Vector3.zero;
	}
	public Ray TrayPosToSceneRay(Vector3 trayPos, int layer = -1)
	{
		Vector3 screenPos = GetTrayCamera(layer).WorldToScreenPoint(trayPos);
		return _mainCamera.ScreenPointToRay(screenPos);
	}
	public Quaternion TrayRotToSceneRot(Quaternion trayRot, int layer = -1)
	{
		// The rotation relative to the tray camera is reapplied relative to the main camera.
		Quaternion deltaRot = Quaternion.Inverse(GetTrayCamera(layer).transform.rotation) * trayRot;

		return _mainCamera.transform.rotation * deltaRot;
	}
	public float TrayScaleToSceneScale(Bounds trayBounds, Bounds sceneBounds)
	{
		Vector3 trayBoundsInScene0 = TrayPosToScenePos(trayBounds.min);
		Vector3 trayBoundsInScene1 = TrayPosToScenePos(trayBounds.max);

		// All points share one z, so the scale is the ratio of the planar diagonals of the two
		// boxes.
		trayBoundsInScene0.z = trayBoundsInScene1.z;
		Vector3 sceneBounds1 = sceneBounds.min; sceneBounds1.z = trayBoundsInScene1.z;
		Vector3 sceneBounds2 = sceneBounds.max; sceneBounds2.z = trayBoundsInScene1.z;
		return Vector3.Distance(trayBoundsInScene0, trayBoundsInScene1) / Vector3.Distance(sceneBounds1, sceneBounds2);
	}
	public TrayPlate GetFullestPlate(TrayPlateType plateType)
	{
		TrayPlate fullestPlate = null;
		int maxCount = 0;
		for (int i = 0; i < _plates.Length; i++)
		{
			TrayPlate plate = _plates[i];
			if (plate.plateType == plateType)
			{
				int count = plate.trayFoods.Count;
				// Strictly greater, so ties keep the earlier plate and the result is null when
				// every plate of that type is empty.
				if (count > maxCount)
				{
					maxCount = count;
					fullestPlate = plate;
				}
			}
		}
		return fullestPlate;
	}

	public TrayPlate GetClosestPlate(Vector3 position, float minDist = float.MaxValue, FoodBlueprint foodBlueprint = null, bool prioritizeEmptyPlateOverCloseness = false, int plateTypeFilter = -1)
	{
		// A garnish-only filter also searches hidden plates.
		bool checkAll = plateTypeFilter == Utils.EnumToMask(TrayPlateType.Garnish);
		TrayPlate closePlate = null;
		for (int i = 0; i < _plates.Length; i++)
		{
			TrayPlate plate = _plates[i];
			if (plateTypeFilter != -1)
			{
				if (!Utils.IsLayerInMask((int)plate.plateType, plateTypeFilter))
					continue;
			}
			if (checkAll || plate.IsVisible())
			{
				Vector3 platePos = plate.transform.position;
				if (plate.plateType == TrayPlateType.TrashCan)
				{
					// The trash can is drawn by trayCamera, so its position is remapped into the
					// active tray camera before the distances are compared.
					Vector3 screenPos = this.trayCamera.WorldToScreenPoint(platePos);
					platePos = this.GetTrayCamera().ScreenToWorldPoint(screenPos);
				}
				Vector3 diff = platePos - position;
				diff.z = 0f;
				float dist = Vector3.SqrMagnitude(diff);

				// Make hovering the trash can a little bit easier
				if (plate.plateType != TrayPlateType.TrashCan)
				{
					if (this.trayTrashCan.IsOverPlate(plate))
					{
						// Plates under the trash can count as ten times farther, so the can wins
						// hovers near them.
						dist *= 10f;
					}
				}

				if (plate.plateType != TrayPlateType.TrashCan)
				{
					if (plate.IsEmpty())
					{
						// Prioritize empty plate over closeness
						if (prioritizeEmptyPlateOverCloseness)
							dist *= 0.01f;
					}
					else if (foodBlueprint != null && plate.HasFoodWithBlueprint(foodBlueprint))
					{
						// Example: plates at squared distances 0.04 and 0.5. If the second holds
						// food with the same blueprint, its 0.5 becomes 0.00005 and it wins.
						dist *= 0.0001f;
					}
				}
				// minDist shrinks to each better match, so a plate is chosen only if it beats both
				// the limit and every earlier plate.
				if (dist < minDist)
				{
					minDist = dist;
					closePlate = plate;
				}
			}
		}
		return closePlate;
	}
	public FoodInstance TouchToFoodInstance(STTouch touch)
	{
		FoodInstance existingInstance = null;
		if (_isOpen && this.platesTray.IsShowing())
		{
			if (this.IsScreenPositionOverTray(touch.Position, 0f, -1f))
			{
				Vector3 pos = TouchToTrayPos(touch);
				TrayPlate touchedPlate = GetClosestPlate(pos, this._plateRadius);
				if (touchedPlate != null)
				{
					// The vertical gap is measured in the plate's own layer camera. Only touches
					// within 0.18 units lift the top food.
					float dy = touchedPlate.transform.position.y - TouchToTrayPos(touch, touchedPlate.gameObject.layer).y;
					if (Mathf.Abs(dy) < 0.18f)
					{
						existingInstance = touchedPlate.RemoveTopFood();
					}
				}
				// A touch that lifts no food becomes a candidate scroll touch. The touch is marked
				// used in both cases.
				if (existingInstance == null)
				{
					this._draggingTouch = touch;
					this._isWaitingToDecideDraggingTouch = true;
					this.audioController.TrayScrollStart(this._draggingTouch);
				}
				else
				{
					this._lastTouchTime = Time.time;
				}
				touch.Used = true;
			}
		}
		return existingInstance;
	}
	public void DropFoodOnNearestPlate(TrayFood food, bool prioritizeSameBlueprint = false, bool prioritizeEmptyPlate = false, int plateTypeFilter = -1)
	{
		DropFoodOnNearestPlate(food, food.transform.position, prioritizeSameBlueprint, prioritizeEmptyPlate, plateTypeFilter);
	}
	public void DropFoodOnNearestPlate(TrayFood food, STTouch touch, bool prioritizeSameBlueprint = false, bool prioritizeEmptyPlate = false, int plateTypeFilter = -1)
	{
		DropFoodOnNearestPlate(food, this.TouchToTrayPos(touch), prioritizeSameBlueprint, prioritizeEmptyPlate, plateTypeFilter);
	}
	public void DropFoodOnNearestPlate(TrayFood food, Vector3 pos, bool prioritizeSameBlueprint = false, bool prioritizeEmptyPlate = false, int plateTypeFilter = -1)
	{
		TrayPlate closestPlate;
		Vector3 position = pos;
		FoodBlueprint foodBlueprint = (prioritizeSameBlueprint) ? food.foodInstance.blueprint : null;
		closestPlate = GetClosestPlate(position, float.MaxValue, foodBlueprint, prioritizeEmptyPlate, plateTypeFilter);
		DropFoodOnTrayPlate(food, closestPlate);
	}
	public void DropFoodOnTrayPlate(TrayFood food, TrayPlate trayPlate)
	{
		if (IsTrashModeActive())
		{
			// In trash mode every drop goes to the trash can whatever plate was chosen.
			trayPlate = this.trayTrashCan;
		}
		if (trayPlate != null)
		{
			// Read before AddTrayFood. Only a food's first placement turns on focusing its plate.
			bool first = food.lastTrayPlate == null;
			trayPlate.AddTrayFood(food);

			if (!IsOpen())
				Open(true);
			if (trayPlate.plateType != TrayPlateType.TrashCan)
			{
				this._lastDropFoodPiecePlate = trayPlate;
				if (first)
					this._isFocusingLastFoodPiece = true;
				MoveToPlatesLayer(food);
				OpenPlatesTray();
			}
			else
			{
				MoveToOverlayLayer(food);
			}
		}
	}
	public void DropFoodOnOriginalPlate(TrayFood trayFood)
	{
		if (trayFood != null)
		{
			// A null lastTrayPlate makes this drop nothing unless trash mode redirects it.
			DropFoodOnTrayPlate(trayFood, trayFood.lastTrayPlate);
			trayFood.dragger = null;
		}
	}
	public bool HasFood()
	{
		return _foodManager.trayFoods.Count > 0;
	}
	public bool TryToPassTrayFoodToScene(TrayFood trayFood, STTouch touch)
	{
		if (Game.Instance.fridge.WantsToReceiveReleasedTrayFood(trayFood, touch))
		{
			return true;
		}
		return false;
	}
	public void SwitchDepth()
	{
		platesTray.SwitchDepth();
		condimentsTray.SwitchDepth();
	}
	/// <summary>
	/// The plates tray, the condiments tray and the flap each toggle on every call.
	/// </summary>
	public void ToggleTrayType()
	{
		this.platesTray.Toggle();
		this.condimentsTray.Toggle();
		this.trayFlap.Toggle();
		this.audioController.SwitchBetweenFoodCondiments();
		Tracking.condimentsView = true;
	}
	public float GetTrayOpenAmount()
	{
		return _trayOpenAmount;
	}
	public void DropFoodInTrash(TrayFood trayFood)
	{
		DropFoodOnTrayPlate(trayFood, this.trayTrashCan);
		trayFood.dragger = null;
	}
	public bool IsTrashModeActive()
	{
		return this._trashModeActive;
	}
	public float GetTrashModeOffset()
	{
		return this._trashModeAnimationOffset;
	}
	public void TooggleTrashModeActive()
	{
		SetTrashModeActive(!this._trashModeActive);
	}
	public void SetTrashModeActive(bool active)
	{
		if (active)
		{
			this.throwIntoTrayButton.SetTrashCan();
			// An active trash mode slides the offset to 0, an inactive one to 0.25. The animation
			// restarts from the current offset even when the mode does not change.
			SetTrashModeAnimationCurve(0f, Game.Instance.animationCurveHub.tray.activateTrashCanModeOffsetCurve);
			this.audioController.TrashCanModeOn();
		}
		else
		{
			this.throwIntoTrayButton.SetTray();
			SetTrashModeAnimationCurve(0.25f, Game.Instance.animationCurveHub.tray.deactivateTrashCanModeOffsetCurve);
			// The off sound plays only when trash mode was active and the tray is open. It is
			// checked before the flag is overwritten below.
			if (this.IsOpen() && this._trashModeActive)
			{
				this.audioController.TrashCanModeOff();
			}
		}
		this._trashModeActive = active;
	}
	private void SetTrashModeAnimationCurve(float target, AnimationCurve animationCurve)
	{
		// Starting from the current offset lets a reversal continue smoothly in LateTick.
		this._trashModeAnimationTime = 0f;
		this._trashModeAnimationOffsetTarget = target;
		this._trashModeAnimationOffsetStart = this._trashModeAnimationOffset;
		this._trashModeAnimationCurve = animationCurve;
		this._trashModeAnimationDuration = this._trashModeAnimationCurve.Duration();
	}
}
