/*
 * Serializable pair of a scene GameObject and its FoodBlueprint.
 */
using UnityEngine;

[System.Serializable]
public struct RollingMesh
{
	public GameObject gameObject;
	public FoodBlueprint blueprint;
}
