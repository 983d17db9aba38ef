/*
 * Turns touches into press, hold and release actions on the shaper tool for one shape property,
 * unless the button is the roll tool rice toggle, and counts ricer and shaper presses for
 * tracking. It also plays a press animation on an optional pivot. Setup records the pivot's rest
 * pose and the longest duration among the non-empty curves. Tick runs a clock toward a target at
 * one unit per second. A press sets the target to the full duration, and a release only flags a
 * pending reversal. Once the clock arrives, the target flips to zero, so even a quick tap plays
 * the whole forward motion before easing back.
 */
using UnityEngine;

public class ShapePanelControlButton : ShapeToolGUI
{
	[Header("Shape Machine")]
	public ShapeProperty shapeProperty;

	[Header("Roll Tool")]
	public bool isRollToolRiceButton = false; //TRUE if it is the button that toggles Roll Tool's Rice

	[Header("Animation")]
	public Transform animationPivot;

	public AnimationCurve animationCurve;
	public AnimationCurve offsetCurve;
	public AnimationCurve scaleCurve;

	protected Quaternion _startRotation;
	protected Vector3 _startScale;
	protected bool _animateScale, _animateRotation, _animateOffset;
	protected float _animationTime;
	protected float _animationTarget;
	protected float _animationDuration;
	protected Vector3 _startPosition;
	protected bool _isReleaseTouchPending;

	public override void Setup()
	{
		base.Setup();

		if (animationPivot != null)
		{
			_startRotation = animationPivot.localRotation;
			_startPosition = animationPivot.localPosition;
			_startScale = animationPivot.localScale;

			// A curve with no keys switches its channel off; _animationDuration ends up as the
			// longest Duration() of the enabled curves, and stays 0 when none is set.
			_animateRotation = animationCurve.length > 0;
			if (_animateRotation)
			{
				_animationDuration = animationCurve.Duration();
			}

			_animateOffset = offsetCurve.length > 0;
			if (_animateOffset)
			{
				_animationDuration = Mathf.Max(_animationDuration, offsetCurve.Duration());
			}

			_animateScale = scaleCurve.length > 0;
			if (_animateScale)
			{
				_animationDuration = Mathf.Max(_animationDuration, scaleCurve.Duration());
			}
		}
	}

	public override void Tick()
	{
		base.Tick();

		if (animationPivot != null)
		{
			// MoveTowards never overshoots and lands exactly on the target, which makes the
			// equality check below reliable.
			_animationTime = Mathf.MoveTowards(_animationTime, _animationTarget, Time.deltaTime);

			if (_isReleaseTouchPending && _animationTime == _animationTarget)
			{
				_isReleaseTouchPending = false;
				// The target here equals the full duration, so this sends it to 0. Example:
				// duration 0.3 and release at 0.1; the clock keeps rising to 0.3, then runs back
				// to 0.
				_animationTarget = _animationDuration - _animationTarget;
			}

			if (_animateRotation)
			{
				// The curve value is an angle in degrees about local X, applied on top of the rest
				// rotation.
				animationPivot.localRotation = _startRotation * Quaternion.AngleAxis(animationCurve.Evaluate(_animationTime), Vector3.right);
			}

			if (_animateOffset)
			{
				Vector3 v = _startPosition;
				// Only Y is animated; the offset and scale curves add to the rest values rather
				// than replacing them.
				v.y += offsetCurve.Evaluate(_animationTime);
				animationPivot.localPosition = v;
			}

			if (_animateScale)
			{
				Vector3 v = _startScale;
				v.y += scaleCurve.Evaluate(_animationTime);
				animationPivot.localScale = v;
			}
		}

	}

	public override void OnTouchStart(STTouch touch)
	{
		base.OnTouchStart(touch);

		// The rice toggle skips the shaper actions but still animates.
		if(!isRollToolRiceButton)
        {
            shaperTool.PerformAction(shapeProperty, STTouchState.Press);
        }        

		_animationTarget = _animationDuration;
		// Clearing the pending flag lets a new press that interrupts the return swing drive
		// forward again.
		_isReleaseTouchPending = false;

		if(!isRollToolRiceButton)
        {
			if (shapeProperty == ShapeProperty.SpawnRice)
			{
				Tracking.TrackedShapingMachine[Tracking.ShapingType.Ricer]++;
			}
			if (shapeProperty == ShapeProperty.SpawnFullShape)
			{
				Tracking.TrackedShapingMachine[Tracking.ShapingType.Shaper]++;
			}
        }
	}

	public override void OnTouchUpdate(STTouch touch)
	{
		base.OnTouchUpdate(touch);

		if(!isRollToolRiceButton)
        {
            shaperTool.PerformAction(shapeProperty, STTouchState.Hold);
        }
	}

	public override void OnTouchEnd(STTouch touch)
	{
		base.OnTouchEnd(touch);

		if(!isRollToolRiceButton)
        {
            shaperTool.PerformAction(shapeProperty, STTouchState.Release);
        }

		// The reversal waits in Tick until the forward motion has reached the full duration.
		_isReleaseTouchPending = true;
	}
}
