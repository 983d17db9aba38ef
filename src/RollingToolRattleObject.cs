/*
 * Shakes a pivot, and optionally a shadow pivot, with a wobble that fades along a shared intensity
 * curve. Rattle picks the parameters and stores the rest pose if idle; Tick then advances the
 * rattle each frame, tilting the pivot around its rest rotation and shifting the shadow to match.
 * Setup must run first to fetch the curve. A negative rattle time means idle.
 */
using System;
using UnityEngine;

[Serializable]
public class RollingToolRattleObject : SubComponent
{
	public Transform rattlePivot;

	public Transform rattleShadowPivot;

	private float _rattleTime = -1f;

	private Quaternion _origLocalRotation;

	private Vector3 _oriShadowLocalPosition;

	private float _rattleIntensity = 1f;

	private float _rattleFrequency;

	private float _rattleAngle;

	private float _rattleDuration;

	private float _shadowDistance;

	public float rattleDefaultIntenisty = 1f;

	public float rattleDefaultFrequency = 20f;

	public float rattleDefaultAngle = 5f;

	public float rattleDefaultDuration = 0.2f;

	public float shadowDefaultDistance = 0.005f;

	private AnimationCurve _rattleInstensityCurve;

	private float _rattleInstensityDuration;

	private float _randomOffset;

	public override void Setup()
	{
		base.Setup();
		_rattleInstensityCurve = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.rattleIntensityCurve;
		_rattleInstensityDuration = _rattleInstensityCurve.Duration();
	}

	public override void Tick()
	{
		if (!(_rattleTime < 0f))
		{
			// Time is divided by the duration, so it gains 1 per duration: with 0.2 and a 0.02 s
			// frame it rises by 0.1.
			_rattleTime += Time.deltaTime / _rattleDuration;
			float currentIntensity = _rattleInstensityCurve.Evaluate(_rattleTime) * _rattleIntensity;
			// The random offset in [0, 1] keeps rattles started at the same moment from swinging
			// in step.
			float swingPhase = Time.time * _rattleFrequency + _randomOffset;
			// The sin/cos pair moves the tilt around a circle in the XZ plane. With currentIntensity = 1
			// and angle 5, the tilt reaches 5 degrees on each axis.
			Vector3 tiltOffset = new Vector3(Mathf.Sin(swingPhase) * currentIntensity, 0f, Mathf.Cos(swingPhase) * currentIntensity);
			Quaternion tiltRotation = Quaternion.Euler(tiltOffset * _rattleAngle);
			Quaternion localRotation = tiltRotation * _origLocalRotation;
			rattlePivot.localRotation = localRotation;
			if (rattleShadowPivot != null)
			{
				// The shadow slides in step with the tilt, by up to the shadow distance on each
				// axis.
				rattleShadowPivot.localPosition = _oriShadowLocalPosition + tiltOffset * _shadowDistance;
			}
			// At the end the rest pose is restored exactly.
			if (_rattleTime >= _rattleInstensityDuration)
			{
				_rattleTime = -1f;
				rattlePivot.localRotation = _origLocalRotation;
				if (rattleShadowPivot != null)
				{
					rattleShadowPivot.localPosition = _oriShadowLocalPosition;
				}
			}
		}
	}

	/// <summary>
	/// Any negative argument selects the matching public default; zero is taken as given.
	/// </summary>
	public void Rattle(float intensity = -1f, float frequency = -1f, float angle = -1f, float duration = -1f, float shadowDistance = -1f)
	{
		_rattleIntensity = ((intensity >= 0f) ? intensity : rattleDefaultIntenisty);
		_rattleFrequency = ((frequency >= 0f) ? frequency : rattleDefaultFrequency);
		_rattleAngle = ((angle >= 0f) ? angle : rattleDefaultAngle);
		_rattleDuration = ((duration >= 0f) ? duration : rattleDefaultDuration);
		_shadowDistance = ((shadowDistance >= 0f) ? shadowDistance : shadowDefaultDistance);
		// The current pose is captured as the rest pose when idle. If a rattle is restarted
		// mid-swing, the rest pose of the running rattle is kept.
		if (_rattleTime < 0f)
		{
			_origLocalRotation = rattlePivot.localRotation;
			if (rattleShadowPivot != null)
			{
				_oriShadowLocalPosition = rattleShadowPivot.localPosition;
			}
		}
		_rattleTime = 0f;
		_randomOffset = UnityEngine.Random.value;
	}
}
