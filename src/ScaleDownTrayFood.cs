/*
 * Plays a shrink animation for food leaving the tray. SetTrayFood records the tray food's pose and
 * destroys the tray object but keeps its food instance. Update redraws that instance through a
 * separate transform scaled by a curve, and Free destroys the instance once Update reports the
 * end.
 */
using UnityEngine;

public class ScaleDownTrayFood
{
	private FoodInstance _foodInstance;

	private Transform _fakeTransform;

	private Vector3 _position;

	private Quaternion _rotation;

	private Vector3 _scale;

	private int _layer;

	private Camera _camera;

	private float _animationTime;

	private float _animationDuration;

	private NormalizedVector2AnimationCurve _scaleDownCurve;

	public void SetTrayFood(TrayFood trayFood, Transform fakeTransform)
	{
		_foodInstance = trayFood.foodInstance;
		_fakeTransform = fakeTransform;
		_position = trayFood.transform.position;
		_rotation = trayFood.transform.rotation;
		_scale = trayFood.transform.localScale;
		_camera = RootBehaviour<Game>.Instance.trayManager.platesTray.camera;
		_layer = RootBehaviour<Game>.Instance.trayManager.platesTray.layer;
		_scaleDownCurve = RootBehaviour<Game>.Instance.animationCurveHub.tray.foodDisappearScaleCurve;
		_animationTime = 0f;
		_animationDuration = _scaleDownCurve.Duration();
		// Only the tray wrapper goes here; the food instance lives on for Update to render until
		// Free.
		RootBehaviour<Game>.Instance.foodManager.DestroyTrayFood(trayFood);
	}

	public void Free()
	{
		RootBehaviour<Game>.Instance.foodManager.DestroyFoodInstance(_foodInstance, true);
		_camera = null;
		_foodInstance = null;
		_fakeTransform = null;
	}

	public bool Update()
	{
		_animationTime += Game.deltaTime;
		_fakeTransform.SetPositionAndRotation(_position, _rotation);
		// The curve's output multiplies the stored scale axis by axis.
		_fakeTransform.localScale = Vector3.Scale(_scale, _scaleDownCurve.EvaluateXYX(_animationTime));
		_foodInstance.RenderAttachments(_fakeTransform, FoodManager.MaterialType.Normal);
		// True once elapsed time passes the curve's duration.
		return _animationTime > _animationDuration;
	}
}
