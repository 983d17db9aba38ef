/*
 * Shows one layer's mesh and material on every child mesh; Start refills both arrays from the
 * children, and SetLayer pairs them by index.
 */
using UnityEngine;

public class RollingToolSheetDispenserStack : MonoBehaviour
{
	public MeshFilter[] filters;

	public MeshRenderer[] renders;

	public void Start()
	{
		filters = GetComponentsInChildren<MeshFilter>();
		renders = GetComponentsInChildren<MeshRenderer>();
	}

	public void SetLayer(RollLayerBlueprint rollLayerBlueprint)
	{
		for (int i = 0; i < filters.Length; i++)
		{
			filters[i].mesh = rollLayerBlueprint.GetMesh();
			renders[i].sharedMaterial = rollLayerBlueprint.GetMaterial();
		}
	}
}
