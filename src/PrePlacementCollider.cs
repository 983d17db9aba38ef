/*
 * Shows a mesh collider shaped like a food item at the item's final rotation and scale, and hides
 * it once the item has settled.
 */
using UnityEngine;

public class PrePlacementCollider : MonoBehaviour
{
	public MeshCollider placementCollider;

	[System.NonSerialized]
	public PlatingFood platingFood;

	private GameObject _gameObject;

	private Transform _transform;

	private float _timeSet;

	public void Init()
	{
		_gameObject = base.gameObject;
		_transform = base.transform;
	}

	private void Update()
	{
		if (_gameObject == null)
		{
			Init();
		}
		// Hides the collider when the food is gone, or when the food has stopped lerping and more
		// than two seconds have passed since it was set.
		if (platingFood == null || (!platingFood.IsLerpingGraphics() && Time.time > _timeSet + 2f))
		{
			Disable();
		}
	}

	/// <summary>
	/// Init must have run first, because _gameObject is used directly.
	/// </summary>
	public void SetPlacementCollider(PlatingFood platingFood, Vector3 position)
	{
		_gameObject.SetActive(value: true);
		placementCollider.sharedMesh = platingFood.meshCollider.sharedMesh;
		this.platingFood = platingFood;
		_transform.position = position;
		_transform.rotation = platingFood.GetEndRotation();
		_transform.localScale = platingFood.GetEndScale();
		_timeSet = Time.time;
	}

	public void Disable()
	{
		_gameObject.SetActive(value: false);
	}
}
