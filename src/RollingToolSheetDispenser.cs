/*
 * Sheet dispenser that the player drags to pull the top sheet onto the rolling area, or taps to
 * rotate which sheet type is on top. A touch accepted by PressOnToolGUI is tracked in Tick: its
 * drag along the pull-out direction drives the top sheet's animator, and once it passes a
 * threshold the add-to-work-area animation is triggered and the rolling area and tool are told.
 * The top sheet's animation events call back into StackSwitched, AddedToWorkStation and StartWave
 * to finish each step. LateTick reads the animator's state progress to lift the sheets and scale
 * the shadow.
 */
using System;
using UnityEngine;

public class RollingToolSheetDispenser : ToolGUI
{
	[Header("Blueprints")]
	public RollLayerBlueprint[] rollLayerBlueprints;

	[Header("Refs")]
	public RollingToolSheetDispenserTopSheet topSheet;

	public RollingToolSheetDispenserTopSheet[] bottomSheets;

	public RollingToolSheetDispenserTopSheet bottomSheetExtra;

	public RollingToolSheetDispenserStack[] stacks;

	public Transform shadowPivot;

	private int _isPullingOutID;

	private int _addToWorkAreaTriggerID;

	private int _switchSheetTriggerID;

	private int _cornerPrormtTriggerID;

	private int _pullOutBlendID;

	private int _pullOutSpeedID;

	private int _addToWorkAreaStateID;

	private int _idleStateID;

	/// <summary>
	/// Set when a switch animation is triggered and cleared by StackSwitched; it blocks a second
	/// trigger and guards the index advance.
	/// </summary>
	private bool _isSwitchingStack;

	/// <summary>
	/// Queues a tap that arrived while the animator was not idle.
	/// </summary>
	private bool _shouldSwitchStack;

	private Vector3 _pulloutDirection = Vector3.left;

	/// <summary>
	/// Limits each touch to one commit; reset on release.
	/// </summary>
	private bool _touchUsedToAddingToWorkArea;

	/// <summary>
	/// True from commit until the AddedToWorkStation event, and IsUsing reports busy meanwhile.
	/// </summary>
	private bool _addingToWorkArea;

	private int _topLayerBlueprintIndex;

	private AnimationCurve _distanceToPullCurve;

	private AnimationCurve _pullOutToBlendCurve;

	private AnimationCurve _pullOutToSpeedCurve;

	private AnimationCurve _addSheetToWorkspaceTimeHeightCurve;

	private Vector3 _topSheetStartLocalPosition;

	private Vector3[] _bottomSheetStartLocalPositions;

	private float _topSheetTargetHeight;

	private AnimationCurve _switchStackShadowScaleCurve;

	private int _switchStackStateID;

	private Vector3 _shadowOrigScale;

	private STTouch _touch;

	private Plane _touchPlane;

	private Vector3 _startTouchPos;

	private float _pulldistance;

	private RollingStation _rollingStation;

	private RollingTool _rollingTool;

	private RollingArea _rollingArea;

	public bool IsUsingTouch(STTouch touch)
	{
		return _touch == touch;
	}

	public bool IsUsing()
	{
		bool hasTouch = _touch != null;
		return hasTouch || _addingToWorkArea;
	}

	public override void Setup()
	{
		base.Setup();
		_rollingStation = (RootBehaviour<Game>.Instance.stationManager.GetStation(StationType.RollMat) as RollingStation);
		_rollingTool = (RootBehaviour<Game>.Instance.toolManager.ToolTypeToTool(ToolType.RollTool) as RollingTool);
		_rollingArea = _rollingTool.rollingArea;
		// The touch plane is fixed here from the collider's pose; later movement of the collider
		// does not change it.
		_touchPlane = new Plane(touchCollider.transform.up, touchCollider.transform.position);
		_isPullingOutID = Animator.StringToHash("isPullingOut");
		_addToWorkAreaTriggerID = Animator.StringToHash("addToWorkAreaTrigger");
		_switchSheetTriggerID = Animator.StringToHash("switchSheetTrigger");
		_cornerPrormtTriggerID = Animator.StringToHash("cornerPromtTrigger");
		_pullOutBlendID = Animator.StringToHash("pullOutBlend");
		_pullOutSpeedID = Animator.StringToHash("pullOutSpeed");
		_addToWorkAreaStateID = Animator.StringToHash("pull_out_to_work_area_blend");
		_idleStateID = Animator.StringToHash("idle");
		_distanceToPullCurve = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.distanceToPullCurve;
		// The pull threshold is the value Duration() gives for the distance-to-pull curve, so
		// editing that curve changes how far a drag must go.
		_pulldistance = _distanceToPullCurve.Duration();
		_pullOutToBlendCurve = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.pullOutToBlendCurve;
		_pullOutToSpeedCurve = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.pullOutToSpeedCurve;
		_addSheetToWorkspaceTimeHeightCurve = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.addToWorkplaceHeightCurve;
		_topSheetStartLocalPosition = topSheet.transform.localPosition;
		// Start positions are stored by index, so LateTick and AddedToWorkStation can offset from
		// them and restore them.
		_bottomSheetStartLocalPositions = new Vector3[bottomSheets.Length];
		for (int i = 0; i < bottomSheets.Length; i++)
		{
			_bottomSheetStartLocalPositions[i] = bottomSheets[i].sheetTransform.localPosition;
		}
		bottomSheetExtra.sheetTransform.gameObject.SetActive(false);
		_switchStackShadowScaleCurve = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.switchStackShadowScaleCurve;
		_switchStackStateID = Animator.StringToHash("switch_sheet");
		_shadowOrigScale = shadowPivot.localScale;
		// Shows blueprint 0 on top, as the index starts at zero.
		SetStack();
	}

	public override void Tick()
	{
		base.Tick();
		if (_touch != null)
		{
			Vector3 touchPos = Utils.IntersectRay(_touchPlane, _touch.ToRay());
			Vector3 dragOffset = touchPos - _startTouchPos;
			// With the pull-out direction at (-1,0,0), moving from x 0 to x -0.3 gives a drag
			// distance of 0.3; dragging the other way gives a negative value.
			Vector3 pullOffset = Vector3.Project(dragOffset, _pulloutDirection);
			float dragDistance = Vector3.Dot(_pulloutDirection, pullOffset);
			float time = _distanceToPullCurve.Evaluate(dragDistance);
			// The threshold is compared with the raw drag distance, not the curve output.
			bool isPullCommitted = dragDistance > _pulldistance;
			float pullBlend = _pullOutToBlendCurve.Evaluate(time);
			float pullSpeed = _pullOutToSpeedCurve.Evaluate(time);
			if (!_touchUsedToAddingToWorkArea)
			{
				// A touch still counted as a tap does not set the pulling flag.
				SetIsPullingOut(!_touch.Tapped);
				SetPullOutBlend(pullBlend, pullSpeed);
				_rollingTool.audioController.SheetDispenserTouchUpdate(_touch, time, topSheet.GetCurrentFoodType());
			}
			if (isPullCommitted && !_touchUsedToAddingToWorkArea)
			{
				_touchUsedToAddingToWorkArea = true;
				TriggerAddToWorkArea();
				// Uses the blueprint on top at commit time; adding a sheet never advances the
				// index.
				RollLayerBlueprint blueprint = rollLayerBlueprints[_topLayerBlueprintIndex];
				_rollingArea.GoingToAddLayer(blueprint);
				_rollingArea.TriggerPhysicsPlaneShift(blueprint);
				_rollingTool.TriggerRollback(false);
				_addingToWorkArea = true;
			}
			if (_touch.State == STTouchState.Release)
			{
				// A tap switches at once only from the idle state; otherwise it is queued.
				if (_touch.Tapped)
				{
					if (IsIdle())
					{
						TriggerSwitchSheet();
					}
					else
					{
						_shouldSwitchStack = true;
					}
				}
				SetIsPullingOut(false);
				_touch = null;
				_touchUsedToAddingToWorkArea = false;
			}
		}
		// Outside the touch block, so a queued switch fires on a later frame even after the touch
		// is gone.
		if (_shouldSwitchStack && IsIdle())
		{
			_shouldSwitchStack = false;
			TriggerSwitchSheet();
		}
	}

	public override void LateTick()
	{
		base.LateTick();
		if (base.gameObject.activeInHierarchy)
		{
			AnimatorStateInfo currentAnimatorStateInfo = topSheet.animator.GetCurrentAnimatorStateInfo(0);
			AnimatorStateInfo nextAnimatorStateInfo = topSheet.animator.GetNextAnimatorStateInfo(0);
			float addProgress = 0f;
			// The next state is read first and the current state overrides it; % 1 keeps only the
			// fraction, so 1.25 becomes 0.25.
			if (nextAnimatorStateInfo.shortNameHash == _addToWorkAreaStateID)
			{
				addProgress = nextAnimatorStateInfo.normalizedTime % 1f;
			}
			if (currentAnimatorStateInfo.shortNameHash == _addToWorkAreaStateID)
			{
				addProgress = currentAnimatorStateInfo.normalizedTime % 1f;
			}
			_topSheetTargetHeight = _rollingArea.GetCurrentTopHeight();
			float time = _addSheetToWorkspaceTimeHeightCurve.Evaluate(addProgress);
			// Lifts the top sheet from its start position toward the rolling area's current top
			// height as the add animation advances.
			float topSheetHeight = Mathf.Lerp(0f, _topSheetTargetHeight, time);
			topSheet.sheetTransform.localPosition = _topSheetStartLocalPosition + Vector3.up * topSheetHeight;
			float bottomSheetHeight = Mathf.Lerp(0f, 0.01f, time);
			for (int i = 0; i < bottomSheets.Length; i++)
			{
				RollingToolSheetDispenserTopSheet bottomSheet = bottomSheets[i];
				bottomSheet.sheetTransform.localPosition = _bottomSheetStartLocalPositions[i] + Vector3.up * bottomSheetHeight;
			}
			// The extra bottom sheet is visible only while the height curve is above zero.
			bottomSheetExtra.gameObject.SetActive(time > 0f);
			float switchProgress = 0f;
			if (nextAnimatorStateInfo.shortNameHash == _switchStackStateID)
			{
				switchProgress = nextAnimatorStateInfo.normalizedTime % 1f;
			}
			if (currentAnimatorStateInfo.shortNameHash == _switchStackStateID)
			{
				switchProgress = currentAnimatorStateInfo.normalizedTime % 1f;
			}
			// Outside the switch animation the progress is 0, so the shadow scale is the curve's
			// value at 0.
			float shadowScale = _switchStackShadowScaleCurve.Evaluate(switchProgress);
			shadowPivot.localScale = _shadowOrigScale * shadowScale;
		}
	}

	private void SetTopLayer(RollLayerBlueprint rollLayerBlueprint)
	{
		topSheet.SetActiveSheet(rollLayerBlueprint.foodBlueprint.Type);
		for (int i = 0; i < bottomSheets.Length; i++)
		{
			bottomSheets[i].SetActiveSheet(rollLayerBlueprint.foodBlueprint.Type);
		}
		bottomSheetExtra.SetActiveSheet(rollLayerBlueprint.foodBlueprint.Type);
	}

	private void SetStack()
	{
		RollLayerBlueprint rollLayerBlueprint = rollLayerBlueprints[_topLayerBlueprintIndex];
		SetTopLayer(rollLayerBlueprint);
		for (int i = 0; i < stacks.Length; i++)
		{
			// Stacks show the blueprints after the top one, wrapping: with 3 blueprints and top
			// index 2, two stacks get 0 and 1.
			int stackBlueprintIndex = (_topLayerBlueprintIndex + i + 1) % rollLayerBlueprints.Length;
			RollLayerBlueprint stackBlueprint = rollLayerBlueprints[stackBlueprintIndex];
			stacks[i].SetLayer(stackBlueprint);
		}
	}

	public void StackSwitched()
	{
		// Only acts for a switch this dispenser triggered, so an extra event does not advance the
		// index twice.
		if (_isSwitchingStack)
		{
			_topLayerBlueprintIndex = (_topLayerBlueprintIndex + 1) % rollLayerBlueprints.Length;
			SetStack();
			_isSwitchingStack = false;
		}
	}

	public void AddedToWorkStation()
	{
		// Adds the layer the player pulled, then resets the sheets to their start positions.
		_rollingArea.AddRollLayer(rollLayerBlueprints[_topLayerBlueprintIndex], false);
		SetIsPullingOut(false);
		topSheet.sheetTransform.localPosition = _topSheetStartLocalPosition;
		for (int i = 0; i < bottomSheets.Length; i++)
		{
			RollingToolSheetDispenserTopSheet bottomSheet = bottomSheets[i];
			bottomSheet.sheetTransform.localPosition = _bottomSheetStartLocalPositions[i];
		}
		_addingToWorkArea = false;
	}

	public void StartWave()
	{
		_rollingArea.StartWave();
		_rollingTool.TriggerFinnishedRollJumpDown();
	}

	private void SetIsPullingOut(bool isPullingOut)
	{
		topSheet.animator.SetBool(_isPullingOutID, isPullingOut);
	}

	private void SetPullOutBlend(float pullBlend, float pullSpeed)
	{
		topSheet.animator.SetFloat(_pullOutBlendID, pullBlend);
		topSheet.animator.SetFloat(_pullOutSpeedID, pullSpeed);
	}

	public void TriggerCornerPromt()
	{
		// Only prompts when kf and its station are non-null and that station is the roll mat.
		if (kf != null && kf.station != null && kf.station.type == StationType.RollMat)
		{
			topSheet.animator.SetTrigger(_cornerPrormtTriggerID);
		}
	}

	private void TriggerAddToWorkArea()
	{
		topSheet.animator.SetTrigger(_addToWorkAreaTriggerID);
		_rollingTool.audioController.SheetDispenserAddToWorkArea(topSheet.GetCurrentFoodType());
	}

	private void TriggerSwitchSheet()
	{
		if (!_isSwitchingStack)
		{
			_isSwitchingStack = true;
			topSheet.animator.SetTrigger(_switchSheetTriggerID);
			for (int i = 0; i < bottomSheets.Length; i++)
			{
				bottomSheets[i].animator.SetTrigger(_switchSheetTriggerID);
			}
			_rollingTool.audioController.SheetDispenserSwitch();
		}
	}

	private bool IsAddingToWorkArea()
	{
		return topSheet.animator.GetCurrentAnimatorStateInfo(0).shortNameHash == _addToWorkAreaStateID;
	}

	/// <summary>
	/// Compares only the current state of layer 0, so it reads false while a transition into idle
	/// is still under way.
	/// </summary>
	private bool IsIdle()
	{
		return topSheet.animator.GetCurrentAnimatorStateInfo(0).shortNameHash == _idleStateID;
	}

	public override void PressOnToolGUI(STTouch touch = null)
	{
		base.PressOnToolGUI(touch);
		// Keeps the first touch; others are ignored until it is released.
		if (_touch == null && touch != null)
		{
			_touch = touch;
			_startTouchPos = Utils.IntersectRay(_touchPlane, _touch.ToRay());
			_rollingTool.audioController.SheetDispenserTouchStart(touch, topSheet.GetCurrentFoodType());
		}
	}

	public override void OnStationStart()
	{
		base.OnStationStart();
	}

	public override void OnStationDisable()
	{
		base.OnStationDisable();
	}
}
