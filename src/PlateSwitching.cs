/*
 * Runs the plate picker: a small stack of plates on stands whose front plate can be dragged along
 * a spline onto a spinning turntable, or tapped to throw it away along a second spline. The touch
 * callbacks only record drag and hint values and start transitions. Update advances every
 * animation timer each frame and writes plate transforms from those timers. All methods share the
 * visible stack list, the next, selected and previous plate references and the switching flags.
 * After each switch or scrap, the front of the list is again the next plate. PresentationPlate
 * holds each plate's live instance, its scales and its per-plate timers.
 */
using System.Collections.Generic;
using PlaygroundSplines;
using UnityEngine;

public class PlateSwitching : MonoBehaviour
{
	[Header("References")]
	public Transform[] plateStandTransforms;

	/// <summary>
	/// Hit by touch rays in IsTouchingPlateStack. A release that does not switch but still hits
	/// this collider counts as a tap, which scraps the front plate.
	/// </summary>
	public Collider plateSwitchingCollider;

	/// <summary>
	/// Path from the stack to the turntable. Its start point is also where removed main plates are
	/// parked.
	/// </summary>
	public PlaygroundSpline plateInPath;

	/// <summary>
	/// Path a scrapped plate follows while it shrinks away.
	/// </summary>
	public PlaygroundSpline plateOutPath;

	public SplineExtensionDirectionVector plateInPathDir;

	/// <summary>
	/// Gives the facing direction for scrapped plates, and also for the rotation of the dragged
	/// front plate.
	/// </summary>
	public SplineExtensionDirectionVector plateOutPathDir;

	public SpinningPlate spinningPlate;

	public PresentationPlate[] presentationPlates;

	private AnimationCurveHub.Plating _curves;

	private PlatingStation _platingStation;

	private FoodGrid _mainFoodGrid;

	private AudioHubRestaurant.Presentation _audio;

	/// <summary>
	/// Number of stands, which fixes how many plates the stack shows. At least two are needed,
	/// because entry 1 becomes the next plate after a shift.
	/// </summary>
	private int _stackCount;

	/// <summary>
	/// The one touch currently driving the stack. Other touches are ignored until it ends.
	/// </summary>
	[Header("Vars")]
	private STTouch _plateTouch;

	/// <summary>
	/// Set while a drag is past the hint threshold. It makes the turntable plate and its food rise
	/// and wobble.
	/// </summary>
	private bool _hintPlateSwitch;

	/// <summary>
	/// True from SwitchPlateStart until the bounce timer passes 1 in Update.
	/// </summary>
	private bool _isSwitchingInCurrentPlate;

	/// <summary>
	/// True while the previous main plate shrinks away. Together with the flag above, it blocks new
	/// switches.
	/// </summary>
	private bool _isRemovingPreviousPlate;

	private bool _isAppearingBottomPlate;

	/// <summary>
	/// Progress from 0 to 1 of the selected plate along the in-path.
	/// </summary>
	private float _currentPlateTimeOnPath;

	/// <summary>
	/// Touch movement in pixels accumulated since the drag began, with y inverted so that dragging
	/// down counts as positive.
	/// </summary>
	private Vector2 _touchReposition;

	private Vector2 _touchViewportReposition;

	/// <summary>
	/// Last update's movement as a fraction of the screen size. It is used to detect a quick
	/// sideways flick.
	/// </summary>
	private Vector2 _touchViewportDelta;

	/// <summary>
	/// Plate shrinking off the turntable after a switch.
	/// </summary>
	private PresentationPlate _previousMainPlate;

	/// <summary>
	/// Plate on the turntable that receives the food.
	/// </summary>
	private PresentationPlate _selectedMainPlate;

	/// <summary>
	/// Plate at the front of the stack that the player can drag or scrap.
	/// </summary>
	private PresentationPlate _nextPresentationPlate;

	/// <summary>
	/// Plates on the stands, with index 0 on the front stand.
	/// </summary>
	private List<PresentationPlate> _visiblePlateStack;

	/// <summary>
	/// Plates currently flying out along the out-path.
	/// </summary>
	private List<PresentationPlate> _scrappedPlates;

	private float _previousPlateRemoveT;

	private float _nextPlateAppearT;

	/// <summary>
	/// How far, from 0 to 1, the front plate has been dragged along the in-path. After release it
	/// drains back at one unit per second.
	/// </summary>
	private float _nextPlateDragT;

	private float _liftPlateT;

	/// <summary>
	/// Blend from 0 to 1 between resting on the stand and following the finger with bob and wobble.
	/// </summary>
	private float _liftDropWeight;

	private float _bouncePlateInT;

	private float _stackJumpDuration;

	private Vector3 _pathInPos;

	private int _plateLayer;

	private int _doNotShowOnPhotoLayer;

	private int _plateShadowLayer;

	/// <summary>
	/// Time.time of the last scrap, used to keep scraps at least 0.2 seconds apart.
	/// </summary>
	private float _plateScrappedTime;

	/// <summary>
	/// Array index of the selected plate. It is -1 until the first switch, and GetNextIndex skips
	/// it.
	/// </summary>
	private int _selectedPresentationPlateIndex = -1;

	/// <summary>
	/// Durations in seconds. Each one divides deltaTime to advance a timer that runs from 0 to 1.
	/// </summary>
	[Header("Time Settings")]
	public float liftTime = 0.3f;

	public float dropTime = 0.4f;

	public float liftDropWeightTime = 0.2f;

	/// <summary>
	/// The switch ends when the bounce timer completes. So if pathTime is longer than
	/// bouncePlateInTime, the path is cut short and SwitchPlateEnd snaps the plate onto the
	/// turntable.
	/// </summary>
	public float pathTime = 0.5f;

	public float bouncePlateInTime = 0.5f;

	public float removePreviousPlateTime = 0.5f;

	public float appearNextPlateTime = 0.5f;

	public float scrapNextPlateTime = 0.5f;

	/// <summary>
	/// Multiplies the lift height computed for the front plate.
	/// </summary>
	[Header("Interaction Settings")]
	public float liftAmount = 0.5f;

	/// <summary>
	/// Instantiates every plate, hidden under this object, then shows the first stackCount of them
	/// on the stands at stack scale. presentationPlates must hold at least as many entries as there
	/// are stands.
	/// </summary>
	private void Awake()
	{
		_stackCount = plateStandTransforms.Length;
		_visiblePlateStack = new List<PresentationPlate>(_stackCount);
		_scrappedPlates = new List<PresentationPlate>(3);
		_pathInPos = plateInPath.GetPoint(0f);
		for (int i = 0; i < presentationPlates.Length; i++)
		{
			PresentationPlate presentationPlate = presentationPlates[i];
			presentationPlate.Init(base.transform, i);
		}
		for (int j = 0; j < _stackCount; j++)
		{
			PresentationPlate presentationPlate2 = presentationPlates[j];
			presentationPlate2.instanceGameObject.SetActive(value: true);
			presentationPlate2.standPositionTransform = plateStandTransforms[j];
			presentationPlate2.instanceTransform.position = presentationPlate2.GetPlateStandPosition();
			presentationPlate2.instanceTransform.localScale = presentationPlate2.stackScale;
			presentationPlate2.stackRotation = presentationPlate2.standPositionTransform.rotation;
			presentationPlate2.instanceTransform.rotation = presentationPlate2.stackRotation;
			_visiblePlateStack.Add(presentationPlate2);
		}
		// The plate on the front stand is the first one the player can drag.
		_nextPresentationPlate = _visiblePlateStack[0];
		_plateLayer = LayerMask.NameToLayer("Plate");
		_doNotShowOnPhotoLayer = LayerMask.NameToLayer("DoNotShowOnPhoto");
		_plateShadowLayer = LayerMask.NameToLayer("PlateShadow");
	}

	/// <summary>
	/// Looks up shared services and caches the stack jump duration, which is used as the per-frame
	/// clamp.
	/// </summary>
	private void Start()
	{
		_platingStation = RootBehaviour<Game>.Instance.stationManager.GetStation(StationType.PlatePresentation) as PlatingStation;
		_mainFoodGrid = _platingStation.mainFoodGrid;
		_curves = RootBehaviour<Game>.Instance.animationCurveHub.plating;
		_audio = AudioHub.restaurant.presentation;
		_stackJumpDuration = _curves.plateSwitchStackJump.Duration();
		Tracking.nrOfPresentationPlates = presentationPlates.Length;
	}

	/// <summary>
	/// The scrap, remove and switch completions each return early, which skips the rest of that
	/// frame's updates.
	/// </summary>
	private void Update()
	{
		for (int i = 0; i < _visiblePlateStack.Count; i++)
		{
			PresentationPlate presentationPlate = _visiblePlateStack[i];
			if (presentationPlate != null)
			{
				// stackJumpT starts at zero, or at a small negative delay set by
				// AppearBottomPlateStart. It is clamped at the jump curve's duration, after which
				// the offset is zero.
				if (presentationPlate.stackJumpT < 1f)
				{
					presentationPlate.stackJumpT += Time.deltaTime;
					if (presentationPlate.stackJumpT > _stackJumpDuration)
					{
						presentationPlate.stackJumpT = _stackJumpDuration;
					}
				}
				float jumpOffset = ((presentationPlate.stackJumpT < _stackJumpDuration) ? _curves.plateSwitchStackJump.Evaluate(presentationPlate.stackJumpT) : 0f);
				// Eases toward the stand instead of snapping, so plates slide over when their
				// stand changes after a shift.
				presentationPlate.instanceTransform.position = Vector3.Lerp(presentationPlate.instanceTransform.position, presentationPlate.GetPlateStandPosition() + new Vector3(0f, jumpOffset), 12f * Time.deltaTime);
			}
		}
		if (_scrappedPlates.Count > 0)
		{
			// Walks backwards so that RemoveAt here, and Remove in ScrapPlateEnd, do not skip
			// entries.
			for (int scrapIndex = _scrappedPlates.Count - 1; scrapIndex > -1; scrapIndex--)
			{
				PresentationPlate presentationPlate2 = _scrappedPlates[scrapIndex];
				if (presentationPlate2 == null || !(presentationPlate2.scrapPlateT < 1f))
				{
					_scrappedPlates.RemoveAt(scrapIndex);
					continue;
				}
				presentationPlate2.scrapPlateT += Time.deltaTime / scrapNextPlateTime;
				presentationPlate2.lift = Mathf.Lerp(presentationPlate2.lift, 0f, 6f * Time.deltaTime);
				if (presentationPlate2.scrapPlateT > 1f)
				{
					ScrapPlateEnd(presentationPlate2);
					// Finishing a scrap ends Update for this frame.
					return;
				}
				Vector3 point = plateOutPath.GetPoint(presentationPlate2.scrapPlateT);
				Vector3 interpolatedDirectionVector = plateOutPathDir.GetInterpolatedDirectionVector(presentationPlate2.scrapPlateT);
				presentationPlate2.instanceTransform.position = point + new Vector3(0f, presentationPlate2.lift);
				// Faces the plate along the out-path direction, applied on top of its stack
				// rotation.
				presentationPlate2.instanceTransform.rotation = presentationPlate2.stackRotation * Quaternion.LookRotation(Vector3.forward, interpolatedDirectionVector);
				presentationPlate2.instanceTransform.localScale = presentationPlate2.stackScale * _curves.plateScrapScaleCurve.Evaluate(presentationPlate2.scrapPlateT);
			}
		}
		// Shrinks the previous main plate by the remove curve. At the end, RemovePreviousPlateEnd
		// hides and parks it.
		if (_isRemovingPreviousPlate && _previousMainPlate != null && _previousPlateRemoveT < 1f)
		{
			_previousPlateRemoveT += Time.deltaTime / removePreviousPlateTime;
			if (_previousPlateRemoveT > 1f)
			{
				RemovePreviousPlateEnd();
				_previousPlateRemoveT = 1f;
				return;
			}
			float removeScale = _curves.plateSwitchPreviousPlateRemoveCurve.Evaluate(_previousPlateRemoveT);
			_previousMainPlate.instanceTransform.localScale = _previousMainPlate.presentationScale * removeScale;
		}
		if (_isSwitchingInCurrentPlate)
		{
			// Path progress starts from the drag progress taken over in SwitchPlateStart, and is
			// clamped at 1.
			if (_currentPlateTimeOnPath < 1f)
			{
				_currentPlateTimeOnPath += Time.deltaTime / pathTime;
				if (_currentPlateTimeOnPath > 1f)
				{
					_currentPlateTimeOnPath = 1f;
				}
			}
			// The bounce timer, not the path timer, decides when the switch finishes.
			if (_bouncePlateInT < 1f)
			{
				_bouncePlateInT += Time.deltaTime / bouncePlateInTime;
				if (_bouncePlateInT > 1f)
				{
					SwitchPlateEnd();
					return;
				}
			}
			if (_selectedMainPlate != null)
			{
				if (_selectedMainPlate.lift > 0f)
				{
					// Any lift left over from the drag drains at two units per second.
					_selectedMainPlate.lift -= Time.deltaTime * 2f;
					if (_selectedMainPlate.lift < 0f)
					{
						_selectedMainPlate.lift = 0f;
					}
				}
				float easedPathT = _curves.plateSwitchCurrentPlateMoveCurve.Evaluate(_currentPlateTimeOnPath);
				float bounceHeight = _curves.plateSwitchBounceIn.Evaluate(_bouncePlateInT);
				Vector3 point2 = plateInPath.GetPoint(easedPathT);
				Vector3 interpolatedDirectionVector2 = plateInPathDir.GetInterpolatedDirectionVector(easedPathT);
				// The turntable offset fades in with path progress, so the target reaches the full
				// offset only at the end of the path.
				Vector3 blendedTurntableOffset = _selectedMainPlate.turntableOffset * _currentPlateTimeOnPath;
				// Blends from the spline point to the turntable target by a weight curve, then
				// adds the lift and the bounce height.
				_selectedMainPlate.instanceTransform.position = Vector3.Lerp(point2, spinningPlate.plateTransform.position + blendedTurntableOffset, _curves.plateSwitchSplineInToTurnTableWeightCurve.Evaluate(_currentPlateTimeOnPath)) + new Vector3(0f, _selectedMainPlate.lift + bounceHeight);
				// Scale goes linearly from the scale at selection to the presentation scale.
				_selectedMainPlate.instanceTransform.localScale = Vector3.Lerp(_selectedMainPlate.scaleOnSelect, _selectedMainPlate.presentationScale, _currentPlateTimeOnPath);
				Quaternion stackRotation = _selectedMainPlate.stackRotation;
				Quaternion blendedRotation = Quaternion.Slerp(stackRotation, spinningPlate.plateTransform.rotation, _curves.plateSwitchSplineInToTurnTableRotationWeightCurve.Evaluate(easedPathT));
				_selectedMainPlate.instanceTransform.rotation = blendedRotation;
			}
		}
		for (int j = 0; j < _visiblePlateStack.Count; j++)
		{
			PresentationPlate presentationPlate3 = _visiblePlateStack[j];
			// Grows any stack plate whose appearPlateT is below 1. This includes the plates placed
			// in Awake, whose timer starts at its default of 0, and each new bottom plate.
			if (presentationPlate3 != null && presentationPlate3.appearPlateT < 1f)
			{
				presentationPlate3.appearPlateT += Time.deltaTime / appearNextPlateTime;
				if (presentationPlate3.appearPlateT > 1f)
				{
					presentationPlate3.appearPlateT = 1f;
				}
				float appearScale = _curves.plateSwitchNextPlateAppearCurve.Evaluate(presentationPlate3.appearPlateT);
				presentationPlate3.instanceTransform.localScale = presentationPlate3.stackScale * appearScale;
			}
		}
		// While the touch is held, the front plate rises over liftTime and blends into following
		// the finger. After release, each value eases back.
		if (_plateTouch != null)
		{
			_liftPlateT += Time.deltaTime / liftTime;
			if (_liftPlateT > 1f)
			{
				_liftPlateT = 1f;
			}
			if (_liftDropWeight < 1f)
			{
				_liftDropWeight += Time.deltaTime / liftDropWeightTime;
				if (_liftDropWeight > 1f)
				{
					_liftDropWeight = 1f;
				}
			}
		}
		else
		{
			if (_nextPlateDragT > 0f)
			{
				// Drag progress drains at one unit per second, not scaled by any time setting.
				_nextPlateDragT -= Time.deltaTime;
				if (_nextPlateDragT < 0f)
				{
					_nextPlateDragT = 0f;
				}
			}
			if (_liftPlateT > 0f)
			{
				_liftPlateT -= Time.deltaTime / dropTime;
				if (_liftPlateT < 0f)
				{
					_liftPlateT = 0f;
				}
			}
			if (_liftDropWeight > 0f)
			{
				_liftDropWeight -= Time.deltaTime / liftDropWeightTime;
				if (_liftDropWeight < 0f)
				{
					_liftDropWeight = 0f;
				}
			}
		}
		if (_nextPresentationPlate != null)
		{
			// Curve lift plus a bob of up to 0.2 at 5 radians per second, with the bob scaled by
			// the touch weight. With weight 1, liftPlateT 1 and a sine of 1, this gives curve(1) +
			// 0.2 before liftAmount is applied.
			float liftHeight = _curves.plateSwitchLiftFromStackCurve.Evaluate(_liftPlateT) + Mathf.Sin(Time.time * 5f) * 0.2f * _liftDropWeight;
			// The drop curve is read backwards from the lift timer, so after release the plate
			// settles as _liftPlateT returns to 0.
			float dropHeight = _curves.plateSwitchDropFromStackCurve.Evaluate(1f - _liftPlateT);
			_nextPresentationPlate.lift = Mathf.Lerp(dropHeight, liftHeight, _liftDropWeight) * liftAmount;
			// Moves from the stand toward the in-path point at the drag progress, only as far as
			// the lift-drop weight allows.
			Vector3 dragPos = Vector3.Lerp(_nextPresentationPlate.GetPlateStandPosition(), plateInPath.GetPoint(_nextPlateDragT), _liftDropWeight);
			Vector3 interpolatedDirectionVector3 = plateInPathDir.GetInterpolatedDirectionVector(_nextPlateDragT);
			Quaternion wobbleRotation = Quaternion.AngleAxis(Mathf.Sin(Time.time * 5f) * 5f * _liftDropWeight, Vector3.up);
			Vector3 interpolatedDirectionVector4 = plateOutPathDir.GetInterpolatedDirectionVector(_nextPlateDragT);
			// Combines stack rotation, path facing and a wobble of up to 5 degrees around up.
			Quaternion pathRotation = _nextPresentationPlate.stackRotation * Quaternion.LookRotation(Vector3.forward, interpolatedDirectionVector4) * wobbleRotation;
			// As drag progress grows, the rotation turns toward the turntable's rotation.
			Quaternion targetRotation = Quaternion.Slerp(pathRotation, spinningPlate.plateTransform.rotation, _curves.plateSwitchSplineInToTurnTableRotationWeightCurve.Evaluate(_nextPlateDragT));
			_nextPresentationPlate.instanceTransform.position = dragPos + new Vector3(0f, _nextPresentationPlate.lift);
			// Scale goes from stack scale to presentation scale as the plate is dragged along the
			// path.
			_nextPresentationPlate.instanceTransform.localScale = Vector3.Lerp(_nextPresentationPlate.stackScale, _nextPresentationPlate.presentationScale, _nextPlateDragT);
			_nextPresentationPlate.instanceTransform.rotation = Quaternion.Slerp(_nextPresentationPlate.instanceTransform.rotation, targetRotation, 14f * Time.deltaTime);
		}
		// Once landed, the main plate is a child of the turntable, so these are local coordinates
		// relative to it.
		if (_selectedMainPlate != null && !_isSwitchingInCurrentPlate)
		{
			if (_hintPlateSwitch)
			{
				// Wobble of up to 2 degrees: yaw at 8 and roll at 6 radians per second.
				Vector2 wobbleAngles = new Vector2(Mathf.Sin(Time.time * 8f) * 2f, Mathf.Sin(Time.time * 6f) * 2f);
				Quaternion yawWobble = Quaternion.AngleAxis(wobbleAngles.x, Vector3.up);
				Quaternion rollWobble = Quaternion.AngleAxis(wobbleAngles.y, Vector3.forward);
				_selectedMainPlate.instanceTransform.localPosition = Vector3.Lerp(_selectedMainPlate.instanceTransform.localPosition, _selectedMainPlate.turntableOffset + Vector3.up * 0.05f, 6f * Time.deltaTime);
				_selectedMainPlate.instanceTransform.localRotation = Quaternion.Slerp(_selectedMainPlate.instanceTransform.localRotation, _selectedMainPlate.initRotation * yawWobble * rollWobble, 12f * Time.deltaTime);
			}
			else
			{
				_selectedMainPlate.instanceTransform.localPosition = Vector3.Lerp(_selectedMainPlate.instanceTransform.localPosition, _selectedMainPlate.turntableOffset, 6f * Time.deltaTime);
				_selectedMainPlate.instanceTransform.localRotation = Quaternion.Slerp(_selectedMainPlate.instanceTransform.localRotation, _selectedMainPlate.initRotation, 12f * Time.deltaTime);
			}
		}
		// The food holder follows the plate's turntable offset, raised by 0.1 during the hint,
		// even while a switch is running.
		if (_selectedMainPlate != null)
		{
			if (_hintPlateSwitch)
			{
				spinningPlate.foodParent.localPosition = Vector3.Lerp(spinningPlate.foodParent.localPosition, _selectedMainPlate.turntableOffset + new Vector3(0f, 0.1f), 6f * Time.deltaTime);
			}
			else
			{
				spinningPlate.foodParent.localPosition = Vector3.Lerp(spinningPlate.foodParent.localPosition, _selectedMainPlate.turntableOffset, 8f * Time.deltaTime);
			}
		}
	}

	/// <summary>
	/// Claims the touch only if none is active. It needs a next plate, because that plate's type
	/// picks the sound: wood, or else porcelain.
	/// </summary>
	public void OnTouchStart(STTouch touch)
	{
		if (_plateTouch == null)
		{
			_plateTouch = touch;
			SAEffect touchDownEffect = ((_nextPresentationPlate.plateType == PresentationPlate.PlateType.Wood) ? _audio.plateStackTouchDownWood : _audio.plateStackTouchDownPorcelain);
			AudioManager.PlayEffect(touchDownEffect, touch);
		}
	}

	public void OnTouchUpdate(STTouch touch)
	{
		// Reference comparison, so only the claimed touch drives the drag, and only while nothing
		// is switching.
		if ((object)_plateTouch != (object)touch || IsSwitchingPlate())
		{
			return;
		}
		Vector2 touchDelta = touch.Position - touch.PrevPosition;
		_touchViewportDelta = new Vector2(touchDelta.x / (float)Screen.width, touchDelta.y / (float)Screen.height);
		_touchReposition.x += touchDelta.x;
		_touchReposition.y -= touchDelta.y;
		_touchViewportReposition = new Vector2(_touchReposition.x / (float)Screen.width, _touchReposition.y / (float)Screen.height);
		// Dragging right or down both advance the plate. On a 1000x2000 screen, moving 200 px
		// right and 400 px down gives 0.2 + 0.2 = 0.4, which is fed to the drag curve. Moving left
		// or up lowers the value.
		_nextPlateDragT = _curves.plateSwitchLiftDragCurve.Evaluate(_touchViewportReposition.x + _touchViewportReposition.y);
		// The hint shows once drag progress passes 0.05, or once a single update moves more than
		// 5% of the screen width to the right.
		if (_nextPlateDragT > 0.05f || _touchViewportDelta.x > 0.05f)
		{
			_hintPlateSwitch = true;
			if (_nextPlateDragT > 0.25f)
			{
				// Switches automatically past 0.25, then releases without letting EndTouch switch
				// again or scrap.
				SwitchPlate();
				ForceTouchRelease();
			}
		}
		else
		{
			_hintPlateSwitch = false;
		}
	}

	public void OnTouchEnd(STTouch touch)
	{
		if ((object)_plateTouch == (object)touch)
		{
			EndTouch(touch);
		}
	}

	public bool IsSameTouch(STTouch touch)
	{
		return (object)touch == (object)_plateTouch;
	}

	/// <summary>
	/// On a normal release, a drag past 0.05, or a rightward move of over 5% of the screen width in
	/// the last update, tries a switch. Otherwise, if the finger is still over the stack collider,
	/// the release counts as a tap and scraps the front plate.
	/// </summary>
	private void EndTouch(STTouch touch, bool canSwitchOrScrapPlate = true)
	{
		bool hasSwitched = false;
		if (canSwitchOrScrapPlate && (_nextPlateDragT > 0.05f || _touchViewportDelta.x > 0.05f))
		{
			// Returns false while a switch is already animating, which leaves the tap test below
			// to run.
			hasSwitched = SwitchPlate();
		}
		_touchViewportDelta = Vector2.zero;
		_touchReposition = Vector2.zero;
		_touchViewportReposition = Vector2.zero;
		if (canSwitchOrScrapPlate && !hasSwitched && IsTouchingPlateStack(touch))
		{
			ScrapPlate();
		}
		_plateTouch = null;
		_hintPlateSwitch = false;
	}

	public void ForceTouchRelease()
	{
		if (_plateTouch != null)
		{
			EndTouch(_plateTouch, canSwitchOrScrapPlate: false);
		}
	}

	public bool IsTouchingPlateStack(STTouch touch)
	{
		// Casts the touch ray up to 100 units. The hit details are discarded.
		if (plateSwitchingCollider.Raycast(touch.ToRay(), out var _, 100f))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Allowed only while at most three plates are already flying out, no plate is switching in,
	/// and 0.2 seconds have passed since the last scrap.
	/// </summary>
	public void ScrapPlate()
	{
		if (!(_scrappedPlates.Count > 3) && !_isSwitchingInCurrentPlate && !(Time.time < _plateScrappedTime + 0.2f))
		{
			_plateScrappedTime = Time.time;
			ScrapPlateStart();
		}
	}

	private void ScrapPlateStart()
	{
		_scrappedPlates.Add(_nextPresentationPlate);
		// Entry 1 becomes the front once AppearBottomPlateStart removes entry 0, so it must be
		// read before that shift.
		_nextPresentationPlate = _visiblePlateStack[1];
		AudioManager.PlayEffect(_audio.plateStackThrowAway, _nextPresentationPlate.instanceTransform.position);
		_nextPlateDragT = 0f;
		AppearBottomPlateStart();
	}

	/// <summary>
	/// The plate is hidden but stays in the array, so GetNextIndex can bring it back onto the stack
	/// later. Its timers are reset for that reuse.
	/// </summary>
	private void ScrapPlateEnd(PresentationPlate scrappedPlate)
	{
		_scrappedPlates.Remove(scrappedPlate);
		scrappedPlate.lift = 0f;
		scrappedPlate.scrapPlateT = 0f;
		// Porcelain plates play the porcelain drop sound. Any other type plays the wood one.
		SAEffect dropEffect = ((scrappedPlate.plateType == PresentationPlate.PlateType.Porcelain) ? _audio.platePorcelainStackDropPlate : _audio.plateWoodStackDropPlate);
		AudioManager.PlayEffect(dropEffect, scrappedPlate.instanceTransform.position, 0.4f);
		scrappedPlate.instanceGameObject.SetActive(value: false);
	}

	/// <summary>
	/// Returns false, changing nothing, while a switch or removal is animating. The next plate
	/// normally becomes the main one. With no next plate, the index rolls on from the current
	/// selection instead.
	/// </summary>
	public bool SwitchPlate()
	{
		if (IsSwitchingPlate())
		{
			return false;
		}
		_previousMainPlate = _selectedMainPlate;
		if (_nextPresentationPlate != null)
		{
			_selectedMainPlate = _nextPresentationPlate;
			_selectedPresentationPlateIndex = _selectedMainPlate.index;
		}
		else
		{
			_selectedPresentationPlateIndex = GetNextIndex(_selectedPresentationPlateIndex);
			_selectedMainPlate = presentationPlates[_selectedPresentationPlateIndex];
		}
		// Read before AppearBottomPlateStart shifts the stack, for the same reason as in
		// ScrapPlateStart.
		_nextPresentationPlate = _visiblePlateStack[1];
		SwitchPlateStart();
		return true;
	}

	private void SwitchPlateStart()
	{
		// The plate continues from where the finger left it. A plate auto-switched at a drag of
		// 0.3 starts its path at 0.3.
		_currentPlateTimeOnPath = _nextPlateDragT;
		_nextPlateDragT = 0f;
		_touchReposition = Vector2.zero;
		_isSwitchingInCurrentPlate = true;
		// The next Update overwrites this, because it samples the path from
		// _currentPlateTimeOnPath.
		_selectedMainPlate.instanceTransform.position = plateInPath.GetPoint(0f);
		// Recorded as the start point of the scale blend in Update.
		_selectedMainPlate.scaleOnSelect = _selectedMainPlate.instanceTransform.localScale;
		_platingStation.platingTool.JumpUpAll();
		// The main grid copies the new plate's grid settings before SetStackGridPositions runs.
		_mainFoodGrid.CloneSettingsFromGrid(_selectedMainPlate.foodGrid, false);
		_platingStation.platingTool.SetStackGridPositions();
		SAEffect impactEffect = ((_selectedMainPlate.plateType == PresentationPlate.PlateType.Porcelain) ? _audio.platePorcelainImpact : _audio.plateWoodImpact);
		AudioManager.PlayEffect(_audio.plateThrowIn, 0f);
		// The impact sound follows the plate's transform and plays 0.3 seconds after the throw-in
		// sound.
		AudioManager.PlayEffectDelayed(impactEffect, _selectedMainPlate.instanceTransform, -1f, -1f, 0.3f);
		// Started together, so the old plate shrinks and the stack shifts during the same
		// animation.
		RemovePreviousPlateStart();
		AppearBottomPlateStart();
		// Moves the renderer from the DoNotShowOnPhoto layer, set while it was in the stack, to
		// the Plate layer, and gives it a shadow.
		_selectedMainPlate.instanceRenderer.gameObject.layer = _plateLayer;
		_selectedMainPlate.DoShadow(_plateShadowLayer);
	}

	/// <summary>
	/// Parents the plate to the turntable so it spins with it, and snaps it to its final offset,
	/// rotation and scale. This clears any error left by the blends.
	/// </summary>
	private void SwitchPlateEnd()
	{
		_selectedMainPlate.instanceTransform.parent = spinningPlate.plateTransform;
		_selectedMainPlate.instanceTransform.localPosition = _selectedMainPlate.turntableOffset;
		_selectedMainPlate.instanceTransform.rotation = spinningPlate.plateTransform.rotation;
		_selectedMainPlate.instanceTransform.localScale = _selectedMainPlate.presentationScale;
		_selectedMainPlate.lift = 0f;
		_currentPlateTimeOnPath = 0f;
		_bouncePlateInT = 0f;
		_isSwitchingInCurrentPlate = false;
	}

	/// <summary>
	/// On the first switch there is nothing to remove, so _isRemovingPreviousPlate stays false.
	/// </summary>
	private void RemovePreviousPlateStart()
	{
		if (!(_previousMainPlate == null))
		{
			_previousMainPlate.RemoveShadow(5f, 2f);
			_previousPlateRemoveT = 0f;
			_isRemovingPreviousPlate = true;
		}
	}

	/// <summary>
	/// Hides the old plate and returns it under this object at the start of the in-path, so the
	/// stack can bring it back.
	/// </summary>
	private void RemovePreviousPlateEnd()
	{
		if (_previousMainPlate != null)
		{
			_previousMainPlate.instanceGameObject.SetActive(value: false);
			_previousMainPlate.instanceTransform.parent = base.transform;
			_previousMainPlate.instanceTransform.position = plateInPath.GetPoint(0f);
			_previousMainPlate = null;
			_isRemovingPreviousPlate = false;
		}
	}

	/// <summary>
	/// Shifts the stack by one. It drops entry 0, appends the plate that follows the current last
	/// one, and moves every plate to the stand that matches its new position.
	/// </summary>
	private void AppearBottomPlateStart()
	{
		int nextIndex = GetNextIndex(_visiblePlateStack[_stackCount - 1].index);
		PresentationPlate presentationPlate = presentationPlates[nextIndex];
		_visiblePlateStack.RemoveAt(0);
		_visiblePlateStack.Add(presentationPlate);
		presentationPlate.appearPlateT = 0f;
		_isAppearingBottomPlate = true;
		for (int i = 0; i < _visiblePlateStack.Count; i++)
		{
			PresentationPlate presentationPlate2 = _visiblePlateStack[i];
			presentationPlate2.standPositionTransform = plateStandTransforms[i];
			presentationPlate2.stackRotation = presentationPlate2.standPositionTransform.rotation;
			// Staggers the jumps. With three stands, the delays are 0, 0.06 and 0.12, so the
			// timers start at 0, -0.012 and -0.024.
			float jumpDelay = (float)i * 1f / (float)(_stackCount - 1) * 0.12f;
			presentationPlate2.stackJumpT = (0f - jumpDelay) * 0.2f;
		}
		presentationPlate.instanceTransform.position = presentationPlate.GetPlateStandPosition();
		// Starts at zero scale so that Update can grow it with the appear curve.
		presentationPlate.instanceTransform.localScale = Vector3.zero;
		presentationPlate.instanceTransform.rotation = presentationPlate.stackRotation;
		presentationPlate.instanceRenderer.gameObject.layer = _doNotShowOnPhotoLayer;
		presentationPlate.instanceGameObject.SetActive(value: true);
	}

	/// <summary>
	/// Steps through the array with wrap-around, skipping the selected plate and the plate leaving
	/// the turntable. -2 means there is no previous plate, so it matches no index. With 5 plates,
	/// fromIndex 4, selected 0 and previous 1, indexes 0 and 1 are skipped and 2 is returned. The
	/// loop ends only if some index differs from both.
	/// </summary>
	private int GetNextIndex(int fromIndex)
	{
		int nextIndex = (fromIndex + 1) % presentationPlates.Length;
		int previousPlateIndex = ((_previousMainPlate != null) ? _previousMainPlate.index : (-2));
		while (nextIndex == _selectedPresentationPlateIndex || nextIndex == previousPlateIndex)
		{
			nextIndex = (nextIndex + 1) % presentationPlates.Length;
		}
		return nextIndex;
	}

	/// <summary>
	/// Hands the selected plate's GameObject to the caller through a clone that shares it, and
	/// detaches that object to the scene root. It then re-initialises the array slot with a fresh
	/// hidden instance, so the picker no longer refers to the released object. Returns null when
	/// nothing is selected.
	/// </summary>
	public PresentationPlate ReleaseCurrentPresentationPlate()
	{
		if (_selectedMainPlate == null)
		{
			return null;
		}
		PresentationPlate result = _selectedMainPlate.Clone();
		result.instanceTransform.parent = null;
		presentationPlates[result.index].Init(base.transform, result.index);
		_selectedMainPlate = null;
		_previousMainPlate = null;
		return result;
	}

	/// <summary>
	/// The clone still points at the same GameObject and shadow as the turntable plate.
	/// </summary>
	public PresentationPlate GetPresentationPlateInstance()
	{
		if (_selectedMainPlate == null)
		{
			return null;
		}
		return _selectedMainPlate.Clone();
	}

	/// <summary>
	/// Requires a selected plate.
	/// </summary>
	public FoodGrid GetCurrentFoodGrid()
	{
		return _selectedMainPlate.foodGrid;
	}

	/// <summary>
	/// Requires a next plate.
	/// </summary>
	public FoodGrid GetNextFoodGrid()
	{
		return _nextPresentationPlate.foodGrid;
	}

	/// <summary>
	/// True while either transition runs. Touch updates and SwitchPlate are blocked meanwhile.
	/// </summary>
	public bool IsSwitchingPlate()
	{
		return _isSwitchingInCurrentPlate || _isRemovingPreviousPlate;
	}

	public bool HasCurrentPlate()
	{
		return _selectedMainPlate != null;
	}
}

/// <summary>
/// Inspector fields describe the prefab, stand offset and material type. The non-serialized fields
/// hold the live instance together with the timers and targets that PlateSwitching animates.
/// </summary>
[System.Serializable]
public class PresentationPlate
{
	public enum PlateType
	{
		None,
		Porcelain,
		Wood
	}

	private static int _OverallIndex;

	public GameObject prefab;

	public Vector3 plateStandOffset;

	public PlateType plateType;

	[System.NonSerialized]
	public FoodGrid foodGrid;

	[System.NonSerialized]
	public GameObject instanceGameObject;

	[System.NonSerialized]
	public Transform instanceTransform;

	[System.NonSerialized]
	public MeshFilter instanceMeshFilter;

	[System.NonSerialized]
	public Renderer instanceRenderer;

	[System.NonSerialized]
	public Bounds instanceRendererBounds;

	[System.NonSerialized]
	public Quaternion initRotation;

	[System.NonSerialized]
	public Vector3 presentationScale;

	[System.NonSerialized]
	public Quaternion rotationOnTurntable;

	[System.NonSerialized]
	public Transform standPositionTransform;

	[System.NonSerialized]
	public Quaternion stackRotation;

	[System.NonSerialized]
	public Vector3 stackScale;

	[System.NonSerialized]
	public float lift;

	[System.NonSerialized]
	public float appearPlateT;

	[System.NonSerialized]
	public float scrapPlateT;

	[System.NonSerialized]
	public float stackJumpT;

	[System.NonSerialized]
	public Vector3 scaleOnSelect;

	[System.NonSerialized]
	public Vector3 turntableOffset;

	[System.NonSerialized]
	public Vector3 conveyorBeltOffset;

	[System.NonSerialized]
	public Quaternion rotationInPlateStack;

	[System.NonSerialized]
	public float heightInPlateStack;

	[System.NonSerialized]
	public int index;

	[System.NonSerialized]
	public ShadowManager.Shadow shadow;

	/// <summary>
	/// Creates the instance hidden under the parent, at the parent's position. Stack scale is half
	/// of the prefab's local scale. The prefab needs a FoodGrid on its root, and a Renderer and
	/// MeshFilter in its hierarchy.
	/// </summary>
	public void Init(Transform parent, int index)
	{
		instanceGameObject = Object.Instantiate(prefab, parent.position, prefab.transform.rotation);
		_OverallIndex++;
		instanceTransform = instanceGameObject.transform;
		instanceTransform.parent = parent;
		initRotation = instanceTransform.rotation;
		presentationScale = instanceTransform.localScale;
		stackScale = presentationScale * 0.5f;
		this.index = index;
		shadow = null;
		instanceRenderer = instanceGameObject.GetComponentInChildren<Renderer>();
		instanceMeshFilter = instanceGameObject.GetComponentInChildren<MeshFilter>();
		instanceRendererBounds = instanceRenderer.bounds;
		foodGrid = instanceGameObject.GetComponent<FoodGrid>();
		turntableOffset = foodGrid.turntableOffset;
		conveyorBeltOffset = foodGrid.conveyorBeltOffset;
		instanceGameObject.SetActive(value: false);
	}

	public void DoShadow(int shadowLayer)
	{
		// Creates the shadow only once. A later call while a shadow exists does nothing.
		if (shadow == null)
		{
			shadow = ShadowManager.DoShadowFor(instanceGameObject, new Vector3(1.01f, 0.1f, 1.01f), 1, ShadowShapeEnum.None);
			shadow.SetMesh(instanceMeshFilter.sharedMesh);
			shadow.FollowRotation(true, false);
			// Places the shadow at the mesh's lowest y, which is the bounds centre minus its
			// extent, pushed 0.1 along z.
			shadow.SetShadowOffset(new Vector3(0f, instanceMeshFilter.sharedMesh.bounds.center.y - instanceMeshFilter.sharedMesh.bounds.extents.y, 0.1f));
			shadow.setShadowScale = true;
			shadow.SetMaterial(SingleBehaviour<ShadowManager>.Instance.shadowColorOnlyMaterial);
			shadow.EnableStencil(stencil: false);
			shadow.shadow.layer = shadowLayer;
			shadow.AnimateShadowAppear(default(Vector3), 0.3f, 0f, null, null);
		}
	}

	/// <summary>
	/// Returns the shadow it started destroying, or null if there was none. The field is cleared in
	/// both cases.
	/// </summary>
	public ShadowManager.Shadow RemoveShadow(float disappearSpeed = 5f, float disappearScaleSpeed = 1f)
	{
		ShadowManager.Shadow result = null;
		if (shadow != null)
		{
			result = shadow;
			shadow.DestroyWithAnimation(default(Vector3), disappearSpeed, disappearScaleSpeed);
			shadow = null;
		}
		return result;
	}

	/// <summary>
	/// Needs standPositionTransform, which only plates placed on a stand receive.
	/// </summary>
	public Vector3 GetPlateStandPosition()
	{
		return standPositionTransform.position + plateStandOffset;
	}

	/// <summary>
	/// Builds a new object pointing at the same GameObject and shadow, looking the renderer and
	/// grid up again. Timers, stand and stack rotation are left at their defaults.
	/// </summary>
	public PresentationPlate Clone()
	{
		return new PresentationPlate
		{
			prefab = prefab,
			plateStandOffset = plateStandOffset,
			plateType = plateType,
			instanceGameObject = instanceGameObject,
			foodGrid = instanceGameObject.GetComponent<FoodGrid>(),
			instanceTransform = instanceGameObject.transform,
			instanceRenderer = instanceGameObject.GetComponentInChildren<Renderer>(),
			instanceRendererBounds = instanceGameObject.GetComponentInChildren<Renderer>().bounds,
			instanceMeshFilter = instanceMeshFilter,
			turntableOffset = turntableOffset,
			conveyorBeltOffset = conveyorBeltOffset,
			initRotation = initRotation,
			presentationScale = presentationScale,
			stackScale = stackScale,
			lift = lift,
			index = index,
			shadow = shadow
		};
	}
}
