/*
 * Button that pours rice onto the rolling area and tilts its box along a curve. Touch start and
 * update ask the hose to spawn rice; each spawn callback starts the splash animation and tells the
 * area a layer is coming, and the splash's end callback adds the rice layer and shifts the physics
 * plane. IsUsing reports busy while the hose, the splash or the tilt is still running.
 */
using UnityEngine;

public class RollingToolRiceButton : ShapePanelControlButton
{
	[Header("Rice Button refs")]
	public ShapeMachineHose hose;

	public RollingToolRiceSplash riceSplash;

	public RollLayerBlueprint riceBlueprint;

	[Header("Rice Button rotation")]
	public Transform buttonBoxRotationPivot;

	public Transform buttonBoxShadowRotationPivot;

	public AnimationCurve buttonBoxTiltCurve;

	public AnimationCurve buttonBoxTiltShadowScaleCurve;

	public RollingToolRattleObject buttonTiltRattle;

	[Header("Rice Button rattle")]
	public RollingToolRattleObject buttonFallRattle;

	public RollingToolRattleObject buttonHintRattle;

	private RollingTool _rollingTool;

	private RollingArea _rollingArea;

	public bool IsUsing()
	{
		bool isHoseInUse = hose.IsUsedByRollingTool();
		bool isSplashing = riceSplash.IsUsing();
		bool isTilting = _animationTime > 0f;
		return isHoseInUse || isSplashing || isTilting;
	}

	public override void Init()
	{
		base.Init();
		InitSubComponent(ref buttonTiltRattle);
		InitSubComponent(ref buttonFallRattle);
		InitSubComponent(ref buttonHintRattle);
	}

	public override void Setup()
	{
		base.Setup();
		// Needs the tool manager to hold the roll tool at Setup time; the rolling area is cached
		// from it.
		_rollingTool = (RootBehaviour<Game>.Instance.toolManager.ToolTypeToTool(ToolType.RollTool) as RollingTool);
		_rollingArea = _rollingTool.rollingArea;
	}

	public override void Tick()
	{
		base.Tick();
		// Applied every tick, so the box follows the tilt curve sampled at the base class's
		// animation time, turning around local X.
		buttonBoxRotationPivot.localRotation = _startRotation * Quaternion.AngleAxis(buttonBoxTiltCurve.Evaluate(_animationTime), Vector3.right);
		buttonBoxShadowRotationPivot.localScale = Vector3.one * buttonBoxTiltShadowScaleCurve.Evaluate(_animationTime);
	}

	public override void OnTouchStart(STTouch touch)
	{
		base.OnTouchStart(touch);
		_rollingTool.RiceButtonTouchStart();
		hose.SpawnRiceStart(OnHoseSpawnRice);
	}

	public override void OnTouchUpdate(STTouch touch)
	{
		base.OnTouchUpdate(touch);
		hose.SpawnRiceUpdate(OnHoseSpawnRice);
	}

	public override void OnTouchEnd(STTouch touch)
	{
		base.OnTouchEnd(touch);
		buttonTiltRattle.Rattle();
	}

	private void OnHoseSpawnRice()
	{
		riceSplash.DoRiceSplash(OnSplatDone);
		_rollingArea.GoingToAddLayer(riceBlueprint);
		_rollingTool.audioController.RiceSplash();
	}

	private void OnSplatDone()
	{
		// Runs only after the splash ends, so the layer appears once the animation is over.
		_rollingArea.AddRollLayer(riceBlueprint, false);
		_rollingArea.TriggerPhysicsPlaneShift(null);
	}

	public void HintRattle()
	{
		buttonHintRattle.Rattle();
	}
}
