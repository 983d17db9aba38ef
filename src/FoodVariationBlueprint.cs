/*
 * An editor-creatable asset holding a display mesh, hull data and a flag for generating hull data.
 */
using UnityEngine;

[CreateAssetMenu]
public class FoodVariationBlueprint : ScriptableObject
{
	[Header("Overriders")]
	public Mesh DisplayMesh;

	public HullData HullData;

	public bool generateHullData;
}
