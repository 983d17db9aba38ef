/*
 * Animates and draws a piece of food flung out of the scene without a GameObject. SetFoodInstance
 * copies the mesh, material, property block and world pose from a FoodInstance and picks a start
 * velocity and spin. Each Update adds gravity, moves the piece, spins it about its mesh bounds
 * centre by the fall-off curve and draws it with Graphics.DrawMesh. Update returns true once the
 * piece drops below y = -10, and Free then destroys the mesh it was given.
 */
using UnityEngine;

public class ThrownFood
{
	private const float _gravity = 20;

	private Vector3 _position;
	private Quaternion _rotation;
	private Vector3 _scale;
	private int _layer;

	private float _animationStartTime;
	private Vector3 _velocity;
	private Quaternion _originalRotation;
	private float _rotationAngle;

	private AnimationCurve _fallOffCurve;

	private Vector3 _targetScale;

	private Mesh _mesh;
	private Material _material;
	private MaterialPropertyBlock _propertyBlock;
	private Camera _camera;

	private Vector3 _meshCenterPivot;

	public void SetFoodInstance (FoodInstance foodInstance, Vector3 velocity) {
		_mesh = foodInstance.displayMesh;

		_material = RootBehaviour<Game>.Instance.foodManager.GetMaterial(foodInstance, FoodManager.MaterialType.Normal);
		_propertyBlock = foodInstance.GetPropertyBlock();
		_camera = RootBehaviour<Game>.Instance.cameraManager.mainCamera;
		_meshCenterPivot = _mesh.bounds.center;
		_layer = LayerMask.NameToLayer("Default");

		_animationStartTime = Game.time;
		_originalRotation = foodInstance.localToWorldMatrix.rotation;
		_rotation = _originalRotation;
		_position = foodInstance.localToWorldMatrix.Position();
		_targetScale = foodInstance.localToWorldMatrix.lossyScale;

		//First force random by fling
		Vector3 velocityNow = velocity;
		float velocityMag = velocityNow.magnitude;
		// A zero velocity gives a throw 5 up with a random sideways drift of ±0.5 and a random
		// spin of ±45 degrees.
		if( velocityMag == 0 ) {
			_velocity = Vector3.up * 5 + Vector3.right * Random.Range(-0.5f,0.5f);
			_rotationAngle = Random.Range(-45f,45f);
		} else {
			// The input is divided by deltaTime and clamped to magnitude 5. The spin uses the
			// original magnitude, which Mathf.Lerp clamps to 0–1: 0.5 gives 195 degrees and 1 or
			// more gives 360, signed by the x direction.
			velocityNow = velocity / Time.deltaTime;
			velocityNow = Vector3.ClampMagnitude(velocityNow,5);
			_velocity = velocityNow;
			_rotationAngle = Mathf.Lerp(30,360,velocityMag) * Mathf.Sign(velocityNow.x);
		}

		_fallOffCurve = RootBehaviour<Game>.Instance.animationCurveHub.food.fallOffCurve;
	}

	public void Free () {
		if( _mesh != null ) {
			// This destroys the mesh object taken from foodInstance.displayMesh.
			Object.Destroy(_mesh);
		}
		_mesh = null;
		_material = null;
		_propertyBlock = null;
		_camera = null;
	}

	public bool Update () {
		// The curve maps elapsed seconds to the fraction of the spin angle applied.
		float animationTime = _fallOffCurve.Evaluate(Game.time - _animationStartTime);
		_velocity.y -= _gravity * Game.clampedDeltaTime;
		Vector3 targetPosition = _position + _velocity * Game.clampedDeltaTime;
		_position = targetPosition;

		// Translating by minus the bounds centre, rotating about z, then translating back makes
		// the spin pivot on the mesh centre rather than the mesh origin.
		Matrix4x4 localToWorld = Matrix4x4.TRS(_position,_originalRotation,_targetScale) * 
			Matrix4x4.TRS(_meshCenterPivot, Quaternion.AngleAxis(Mathf.LerpUnclamped (0, _rotationAngle, animationTime), Vector3.forward), Vector3.one) * 
			Matrix4x4.Translate(-_meshCenterPivot);
		if( _propertyBlock != null ) {
			Graphics.DrawMesh(_mesh, localToWorld, _material, _layer, _camera, 0, _propertyBlock);
		} else {
			Graphics.DrawMesh(_mesh, localToWorld, _material, _layer);
		}
		return targetPosition.y < -10;
	}
}
