/*
 * A lever or dial that holds a shape property level in [0,1]. Dragging along motionAxis changes
 * the level. Releasing after a slide moves it one step, and a tap cycles it through steps. While
 * the lever is not held, Tick reloads the level from the shaper tool. Tick then moves a damped
 * spring toward that level, remapped if a remap curve is set, bounces the spring off 0 and 1, and
 * adds grab and release feedback. It uses the result to pose the pivot and the optional indicator.
 * If the shaper tool has no info for the property, the lever sends press, hold and release actions
 * instead of setting a value.
 */
using UnityEngine;


public class ShapePanelControlLever : ShapeToolGUI
{
	public enum PanelControlType
	{
		None,
		Translation,
		Rotation,
		Scale
	}

	[Header("Configuration")]
	public ShapeProperty shapeProperty;
	public PanelControlType controlType = PanelControlType.Translation;
	/// <summary>
	/// The release step is 1 / stepCount; 4 gives steps of 0.25.
	/// </summary>
	public int stepCount = 4;
	[Range(0,1)]
	public int motionAxis = 0; // 0, x 1, y
	/// <summary>
	/// Translation uses these as local Y offsets from the pivot's rest position; Rotation uses them
	/// as angles in degrees about Y.
	/// </summary>
	public float minPosition = -0.25f;
	public float maxPosition = 0.25f;
	public float sensibility = 0.01f;

	public AnimationCurve touchRemapCurve;
	public AnimationCurve grabStartCurve;
	public AnimationCurve releaseStartCurve;

	protected bool _performAction;
	protected float _level = 0.5f;
	/// <summary>
	/// Stays -1 when there is no indicator renderer, and Tick uses that as the sign to skip
	/// indicator updates.
	/// </summary>
	private int _uvCutoutID = -1;

	[Header("References")]
	public Transform leverPivot;

	public SphereCollider headCollider; //OPTIONAL

	[Header("Indicator")]
	public Renderer indicatorRenderer; //OPTIONAL

	public AnimationCurve indicatorRemapCurve;        //OPTIONAL
	public AnimationCurve indicatorRotationBasedOnValue; //OPTIONAL

	private Quaternion _indicatorOriginalRotation;
	private Vector3 _topPosition;
	private Vector3 _bottomPosition;
	private Plane _interactionPlane;
	private float _lerpedLevel;
	private Bounds _touchBounds;
	private bool _remapTouch;
	private bool _startFeedback;
	private float _releaseTime;
	private float _startValue;
	private float _lerpSpeed;
	private Material _indicatorMaterial;
	private ShapePropertyInfo _leverSpeedPropertyInfo;

	public override void Setup()
	{
		base.Setup();

		// Plane through the touch collider's center, facing along its up axis; used only by
		// TouchToWorldPosition.
		_interactionPlane = new Plane(touchCollider.transform.up, touchCollider.bounds.center);

		Vector3 pos = leverPivot.localPosition;

		_topPosition = pos;
		_topPosition.y += maxPosition;

		_bottomPosition = pos;
		_bottomPosition.y += minPosition;

		_lerpedLevel = _level;

		_remapTouch = touchRemapCurve.length > 0;

		// With no property info there is no value to set, so touches are sent as actions instead.
		_performAction = shaperTool.GetShapePropertyInfo(shapeProperty) == null;

		// Cached so that Tick can write the smoothed level into it while this lever drives
		// ExtrudeShape.
		_leverSpeedPropertyInfo = shaperTool.GetShapePropertyInfo(ShapeProperty.ExtrusionSpeed);

		_startFeedback = grabStartCurve.length > 0;

		if (headCollider != null)
		{
			_touchBounds = headCollider.bounds;
			// The bounds are copied before the collider is disabled; IsInterestedInTouch moves
			// them onto the head for each test.
			headCollider.enabled = false;
		}

		if (indicatorRenderer != null)
		{
			_uvCutoutID = Shader.PropertyToID("_UVCutout");
			// Reading renderer.material gives this renderer its own material instance, so SetFloat
			// in Tick changes only this indicator.
			_indicatorMaterial = indicatorRenderer.material;
			_indicatorOriginalRotation = indicatorRenderer.transform.localRotation;
		}
	}

	/// <summary>
	/// Only while nobody holds the lever, _level follows the tool's stored value, so changes made
	/// elsewhere show up. A property with no info reads as 0.
	/// </summary>
	protected virtual void UpdateLevel()
	{
		if (shaperTool != null)
		{
			ShapePropertyInfo shapePropertyInfo = shaperTool.GetShapePropertyInfo(shapeProperty);

			if (touch == null)
			{
				if (shapePropertyInfo != null)
				{
					_level = shapePropertyInfo.value;
				}
				else
				{
					_level = 0;
				}
			}
		}
	}

	/// <summary>
	/// Pushes _level to the shaper tool on release; virtual so subclasses can commit differently.
	/// </summary>
	protected virtual void SetLevel(float level)
	{
		shaperTool.SetShapeProperty(shapeProperty, _level);
	}

	public override void Tick()
	{
		base.Tick();

		UpdateLevel();

		float remaped = _level;

		if (_remapTouch)
		{
			remaped = touchRemapCurve.Evaluate(_level);
		}

		// Capping the step at 0.05 s keeps the spring stable after a long frame.
		float deltaTime = Mathf.Min(Time.deltaTime, 0.05f);

		float diff = remaped - _lerpedLevel;

		_lerpSpeed -= _lerpSpeed * Mathf.Min(1, deltaTime * 20);
		// Damped spring: the speed loses min(1, 20·dt) of itself, then gains 400·diff·dt. Example:
		// dt 0.02, speed 0, diff 0.5 gives speed 4, and the level moves 0.08 this frame.
		_lerpSpeed += diff * deltaTime * 400f;

		_lerpedLevel += _lerpSpeed * deltaTime;

		if (shapeProperty == ShapeProperty.ExtrudeShape)
		{
			// This is written before the clamp below, so for one frame it can sit slightly outside
			// [0,1].
			_leverSpeedPropertyInfo.value = _lerpedLevel;
		}

		if (_lerpedLevel < 0 || _lerpedLevel > 1)
		{
			// On overshoot the spring bounces back at 80% speed.
			_lerpSpeed *= -0.8f;
			_lerpedLevel = Mathf.Clamp01(_lerpedLevel);
		}

		float rel = _lerpedLevel;

		// While held, the grab curve, sampled at the time since touch start, adds an offset that
		// is kept in _startValue. After release, that last offset is scaled by the release curve,
		// sampled at the time since release.
		if (_startFeedback)
		{
			if (touch != null)
			{
				_startValue = grabStartCurve.Evaluate(Game.time - touch.StartTime);
				rel += _startValue;
			}
			else
			{
				rel += _startValue * releaseStartCurve.Evaluate(Game.time - _releaseTime);
			}
		}

		if (_uvCutoutID != -1)
		{
			_indicatorMaterial.SetFloat(_uvCutoutID, indicatorRemapCurve.Evaluate(rel));

			// Near zero the indicator snaps back to its original rotation rather than reading the
			// curve.
			if (rel <= 0.01f)
			{
				indicatorRenderer.transform.localRotation = _indicatorOriginalRotation;
			}
			else
			{
				indicatorRenderer.transform.localRotation = _indicatorOriginalRotation * Quaternion.AngleAxis(indicatorRotationBasedOnValue.Evaluate(rel), Vector3.forward);
			}
		}

		// Scale and None leave the pivot where it is.
		if (controlType == PanelControlType.Translation)
		{
			leverPivot.localPosition = Vector3.Lerp(_bottomPosition, _topPosition, rel);
		}
		else if (controlType == PanelControlType.Rotation)
		{
			float angle = Mathf.Lerp(minPosition, maxPosition, rel);
			leverPivot.localRotation = Quaternion.AngleAxis(angle, Vector3.up);
		}
	}

	public override void OnTouchStart(STTouch touch)
	{
		base.OnTouchStart(touch);

		if (_performAction)
		{
			shaperTool.PerformAction(shapeProperty, STTouchState.Press);
		}
		else
		{
			shaperTool.ShapePanelTouchFromUnperformingAction(shapeProperty, STTouchState.Press);
		}

		switch (shapeProperty)
		{
			case(ShapeProperty.Girth):
				Tracking.TrackedShapingMachine[Tracking.ShapingType.Sizer]++;
				break;

			case(ShapeProperty.Twist):
				Tracking.TrackedShapingMachine[Tracking.ShapingType.Twister]++;
				break;

			case(ShapeProperty.ExtrudeShape):
				Tracking.TrackedShapingMachine[Tracking.ShapingType.Extruder]++;
				break;
		}
	}

	public override void OnTouchUpdate(STTouch touch)
	{
		base.OnTouchUpdate(touch);

		// The level changes by this frame's movement along motionAxis in DI coordinates times
		// sensibility, then is clamped. Example: 30 units at 0.01 adds 0.3.
		_level = Mathf.Clamp01(_level + (touch.DIPos()[motionAxis] - touch.ComputeDIPos((Vector3)touch.PrevPosition)[motionAxis]) * sensibility);		
		
		if (_performAction)
		{
			shaperTool.PerformAction(shapeProperty, STTouchState.Hold);
		}
		else
		{
			// Value properties update live during the drag, not only on release.
			shaperTool.SetShapeProperty(this.shapeProperty, _level);
			shaperTool.ShapePanelTouchFromUnperformingAction(shapeProperty, STTouchState.Hold);
		}
	}

	public override void OnTouchEnd(STTouch touch)
	{
		base.OnTouchEnd(touch);

		float step = 1f / stepCount;

		// A slide along the motion axis moves one step toward the last frame's movement;
		// Mathf.Sign gives 1 for a zero delta.
		if ((motionAxis == 1 && touch.VerticallySlided) || (motionAxis == 0 && touch.HorizontallySlided))
		{
			_level = Mathf.Clamp01(_level + step * Mathf.Sign(touch.Position[motionAxis] - touch.PrevPosition[motionAxis]));
		}
		else if (touch.Tapped)
		{
			// A tap adds a step, wraps to 0 once past 1, then snaps to a multiple of the step.
			// With step 0.25, 0.6 becomes 0.85 and then 0.75, 0.75 becomes 1, and 1 becomes 0.
			_level += step;
			if (_level > 1)
			{
				_level = 0;
			}

			float stepedValue = Mathf.Round(_level / step);
			_level = stepedValue * step;
		}

		if (_performAction)
		{
			shaperTool.PerformAction(shapeProperty, STTouchState.Release);
		}
		else
		{
			SetLevel(_level);
			shaperTool.ShapePanelTouchFromUnperformingAction(shapeProperty, STTouchState.Release);
		}

		// Start time for the release feedback curve in Tick.
		_releaseTime = Game.time;
	}


	/// <summary>
	/// Projects the touch ray onto the interaction plane built in Setup.
	/// </summary>
	public Vector3 TouchToWorldPosition(STTouch touch)
	{
		return Utils.IntersectRay(_interactionPlane, touch.ToRay());
	}

	public override bool IsInterestedInTouch(STTouch touch)
	{
		bool r = false;

		// The head can be grabbed even outside touchCollider; the bounds keep their size from
		// Setup and follow the head's current position.
		if (headCollider != null)
		{
			_touchBounds.center = headCollider.transform.position;
			r = _touchBounds.IntersectRay(touch.ToRay());
		}

		return r || base.IsInterestedInTouch(touch);
	}

	public ShapePropertyInfo GetLeverSpeedPropertyInfo()
	{
		return this._leverSpeedPropertyInfo;
	}
}
