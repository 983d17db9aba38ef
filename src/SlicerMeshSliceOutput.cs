/*
 * Vertex and index counts for two slice results named A and B, plus a hull centre.
 */
using UnityEngine;

public struct SlicerMeshSliceOutput
{
	public int verticesACount;
	public int verticesBCount;
	public int indicesACount;
	public int indicesBCount;
	public float hullCenterX;
	public float hullCenterY;
	public float hullCenterZ;
}
