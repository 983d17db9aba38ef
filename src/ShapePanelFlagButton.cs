/*
 * A flag that swings between a shown rotation and a hidden one. Touching it makes the shaper tool
 * cut the shape, and then it hides. Tick builds the pivot rotation from three layers: the base
 * pose moved by show and hide animations, a press wobble, and an action swing. The press wobble is
 * weighted by how recently Press was called. The action swing starts each time the flag hides.
 * Touches are accepted only while the flag is shown.
 */
using UnityEngine;

public class ShapePanelFlagButton : ShapeToolGUI
{
	[Header("References")]
	public Transform rotationPivot;

	[Header("Configuration")]
	public Vector3 hideRotation = new Vector3(0, 0, -80);

	private bool _isAnimating;
	private bool _isShowing;
	private bool _isPressing;
	private Quaternion _hideRotation;
	private Quaternion _showRotation;
	/// <summary>
	/// -1 marks no show or hide animation running.
	/// </summary>
	private float _animationTime = -1;
	private Quaternion _localRotation;
	private float _actionAnimationTime = -1;

	[Header("AnimationCurves")]
	public AnimationCurve showCurve;
	public AnimationCurve hideCurve;
	public AnimationCurve pressCurve;
	public AnimationCurve actionCurve;
	private AnimationCurve _animationCurve;
	private float _animationDuration;
	private Quaternion _animationStart;
	private Quaternion _animationEnd;
	private float _pressAnimationTime;
	private float _pressWeight;

	public Vector3 actionRotationOffset;

	public override void Setup()
	{
		base.Setup();

		_showRotation = rotationPivot.localRotation;
		// The hidden pose is the shown pose turned by hideRotation in Euler degrees. The flag
		// starts hidden, and _isShowing starts false, so the first Show animates.
		_hideRotation = _showRotation * Quaternion.Euler(this.hideRotation);
		_localRotation = _hideRotation;
	}

	public override void Tick()
	{
		base.Tick();

		Quaternion rotation = _localRotation;

		if (_animationTime >= 0)
		{
			_animationTime += Time.deltaTime;

			// LerpUnclamped lets the curve overshoot past either end pose.
			_localRotation = Quaternion.LerpUnclamped(_animationStart, _animationEnd, _animationCurve.Evaluate(_animationTime));

			if (_animationTime >= _animationDuration)
			{
				_animationTime = -1;
			}
		}

		// The weight moves 10 per second toward 1 while pressed, so it reaches full weight in 0.1
		// s and fades just as fast.
		_pressWeight = Mathf.MoveTowards(_pressWeight, _isPressing ? 1 : 0, Time.deltaTime * 10);

		_pressAnimationTime += Time.deltaTime * _pressWeight;
		// Cleared every frame, so Press must be called each frame to keep the wobble going.
		_isPressing = false;

		if (_pressWeight > 0)
		{
			rotation *= Quaternion.AngleAxis(pressCurve.Evaluate(_pressAnimationTime) * _pressWeight, Vector3.forward);
		}

		if (_actionAnimationTime >= 0)
		{
			_actionAnimationTime += Time.deltaTime;

			// Once a Hide starts this clock it keeps running; the next Hide restarts it at 0.
			rotation *= Quaternion.Euler(actionRotationOffset * actionCurve.Evaluate(_actionAnimationTime));
		}

		rotationPivot.localRotation = rotation;
	}

	public void Hide()
	{
		if (_isShowing)
		{
			_isShowing = false;
			// Hide has no effect unless the flag is showing, and Show has no effect unless it is
			// hidden, so repeated calls do not restart animations.
			Animate(hideCurve, _hideRotation);
		
			_actionAnimationTime = 0;
		}
	}

	public void Show()
	{
		if (_isShowing == false)
		{
			_isShowing = true;
			Animate(showCurve, _showRotation);
		}
	}

	public void Press()
	{
		_isPressing = true;
	}

	private void Animate(AnimationCurve animationCurve, Quaternion endRotation)
	{
		_animationCurve = animationCurve;
		_animationTime = 0;
		_animationDuration = _animationCurve.Duration();

		_animationEnd = endRotation;
		// Starts from the pivot's current rotation, press and action offsets included, so an
		// interrupted animation continues without a jump.
		_animationStart = rotationPivot.localRotation;

	}

	public override bool IsInterestedInTouch(STTouch touch)
	{
		return this._isShowing && base.IsInterestedInTouch(touch);
	}

	public bool IsShowing()
	{
		return this._isShowing;
	}

	public override void OnTouchStart(STTouch touch)
	{
		base.OnTouchStart(touch);

		// The cut happens first, then the flag hides, which stops it taking further touches.
		shaperTool.CutShape();

		this.Hide();
	}
}
