/*
 * Makes a hop travel across a list of foods from a start point to a target, offsetting and tilting
 * each food's mesh. A StartWave overload sets the endpoints, two planes facing the travel
 * direction and the time, and WaveTick then has to run every frame. A negative wave time means
 * idle, and the wave ends once the progress curve's duration has passed.
 */
using System.Collections.Generic;
using UnityEngine;

public class RollToolIngredientsJumpWave
{
	private Plane _wavePlane;

	/// <summary>
	/// Stays at the start point, so a food's distance to it measures how far along the path the
	/// food lies and drives the strength curve.
	/// </summary>
	private Plane _waveStartPlane;

	private AnimationCurve _waveHeightCurve;

	private AnimationCurve _waveRotationtCurve;

	private AnimationCurve _waveStrenghtCurve;

	private AnimationCurve _waveProgressAnimation;

	private Vector3 _startPos;

	private Vector3 _targetPos;

	private float _waveTime = -1f;

	private float _waveDuration;

	/// <summary>
	/// Reads all curves from the game's curve hub, so a Game instance must exist when this is
	/// built.
	/// </summary>
	public RollToolIngredientsJumpWave()
	{
		_waveHeightCurve = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.waveHeightCurve;
		_waveRotationtCurve = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.waveRotationCurve;
		_waveStrenghtCurve = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.waveStrenghtCurve;
		_waveProgressAnimation = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.waveProgressAnimation;
		_waveDuration = _waveProgressAnimation.Duration();
	}

	public void StartWave(Vector3 startPosition, Vector3 direction, float distance)
	{
		_startPos = startPosition;
		_targetPos = _startPos + direction * distance;
		// SetNormalAndPosition takes the normal first, then a point on the plane.
		_wavePlane.SetNormalAndPosition(direction, _startPos);
		_waveStartPlane.SetNormalAndPosition(direction, _startPos);
		_waveTime = 0f;
	}

	public void StartWave(Vector3 startPosition, Vector3 targetPosition)
	{
		_startPos = startPosition;
		_targetPos = targetPosition;
		Vector3 normalized = (_targetPos - _startPos).normalized;
		_wavePlane.SetNormalAndPosition(normalized, _startPos);
		_waveStartPlane.SetNormalAndPosition(normalized, _startPos);
		_waveTime = 0f;
	}

	public void WaveTick(float deltaTime, List<Food> foods)
	{
		if (!(_waveTime < 0f))
		{
			_waveTime += deltaTime;
			float time = _waveProgressAnimation.Evaluate(_waveTime);
			// Unclamped, so a progress curve that rises past 1 carries the front beyond the
			// target.
			Vector3 waveFrontPos = Vector3.LerpUnclamped(_startPos, _targetPos, time);
			Vector3 normal = _wavePlane.normal;
			// Axis perpendicular to world forward and to the travel direction; for a plane normal
			// of (1,0,0) it is (0,1,0).
			Vector3 tiltAxis = Vector3.Cross(Vector3.forward, _wavePlane.normal).normalized;
			_wavePlane.SetNormalAndPosition(normal, waveFrontPos);
			for (int i = 0; i < foods.Count; i++)
			{
				Food food = foods[i];
				float waveDistance = _wavePlane.GetDistanceToPoint(food.transform.position);
				float startDistance = _waveStartPlane.GetDistanceToPoint(food.transform.position);
				float strength = _waveStrenghtCurve.Evaluate(startDistance);
				float hopHeight = _waveHeightCurve.Evaluate(waveDistance) * strength;
				Vector3 localPosition = food.meshFilter.transform.localPosition;
				localPosition.z = hopHeight;
				food.meshFilter.transform.localPosition = localPosition;
				// Converted into the mesh's local space so the tilt turns about the same world
				// axis whatever the food's orientation.
				Vector3 axis = food.meshFilter.transform.InverseTransformVector(tiltAxis);
				float angle = _waveRotationtCurve.Evaluate(waveDistance) * strength;
				Quaternion localRotation = Quaternion.AngleAxis(angle, axis);
				food.meshFilter.transform.localRotation = localRotation;
			}
			if (_waveTime >= _waveDuration)
			{
				_waveTime = -1f;
			}
			Debug.DrawRay(waveFrontPos, _wavePlane.normal, Color.blue);
			Debug.DrawRay(waveFrontPos, Vector3.forward, Color.blue);
			Debug.DrawRay(waveFrontPos, Vector3.Cross(_wavePlane.normal, Vector3.forward).normalized, Color.red);
			Debug.DrawRay(waveFrontPos, Vector3.Cross(Vector3.forward, _wavePlane.normal).normalized, Color.green);
		}
	}
}
