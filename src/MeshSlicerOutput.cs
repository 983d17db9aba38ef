/*
 * Holds slice result counts and a hull centre; sequential layout with 4-byte packing keeps the
 * declared field order for marshalling.
 */
using UnityEngine;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
public struct MeshSlicerOutput
{
	public int verticesACount;
	public int verticesBCount;
	public int indicesACount;
	public int indicesBCount;
	public float hullCenterX;
	public float hullCenterY;
	public float hullCenterZ;
}
