/*
 * Plays a timed rice splash on top of the rolling area's layer stack and then calls back.
 * DoRiceSplash arms it, replacing any earlier callback, and Tick animates the top pivot's height
 * and a blend shape until the curve's duration passes. Setup must run first; it fetches the curves
 * and hides the renderer until the first tick.
 */
using UnityEngine;

public class RollingToolRiceSplash : MasterBehaviour
{
	public Transform topPivot;

	public SkinnedMeshRenderer blender;

	private float _animationTime = -1f;

	private Utils.OnSomethingDelegate _riceSplashEnd;

	private AnimationCurve _animationCurve;

	private AnimationCurve _topPivotScaleCurve;

	private AnimationCurve _blendValueCurve;

	private float _animationDuration;

	private RollingTool _rollingTool;

	private RollingArea _rollingArea;

	public bool IsUsing()
	{
		return _animationTime >= 0f;
	}

	public override void Setup()
	{
		base.Setup();
		_rollingTool = (RootBehaviour<Game>.Instance.toolManager.ToolTypeToTool(ToolType.RollTool) as RollingTool);
		_rollingArea = _rollingTool.rollingArea;
		_animationCurve = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.riceSplashAnimationCurve;
		_topPivotScaleCurve = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.riceSplashTopScaleCurve;
		_blendValueCurve = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.riceBlendCurve;
		_animationDuration = _animationCurve.Duration();
		blender.enabled = false;
	}

	public override void Tick()
	{
		base.Tick();
		if (!(_animationTime < 0f))
		{
			_animationTime += Time.deltaTime;
			// Repositioned every frame, so it tracks the stack's top even while that moves.
			base.transform.position = _rollingArea.GetLayersTopPos();
			float time = _animationCurve.Evaluate(_animationTime);
			topPivot.transform.localScale = new Vector3(1f, _topPivotScaleCurve.Evaluate(time), 1f);
			float blendPhase = _blendValueCurve.Evaluate(time);
			// Walks the weight from 100 to 0; Mathf.Lerp clamps, so a phase of 0.25 gives 75.
			float blendShapeWeight = Mathf.Lerp(100f, 0f, blendPhase);
			blender.SetBlendShapeWeight(0, blendShapeWeight);
			blender.enabled = true;
			if (_animationTime >= _animationDuration)
			{
				// Time is reset before the callback, so the callback may start a new splash.
				_animationTime = -1f;
				blender.enabled = false;
				if (_riceSplashEnd != null)
				{
					_riceSplashEnd();
				}
			}
		}
	}

	public void DoRiceSplash(Utils.OnSomethingDelegate onRiceSplashEnd)
	{
		_riceSplashEnd = onRiceSplashEnd;
		_animationTime = 0f;
	}
}
