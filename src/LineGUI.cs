/*
 * Draws one straight segment as a four-vertex quad mesh on a GameObject it creates, optionally
 * under a parent. Vertices 0 and 1 sit at the start and 2 and 3 at the end, spread across the line
 * by half of each end's width. Edits to ends, width, UVs, colors or alpha change only the cached
 * arrays until UpdateMesh uploads them. The UpdateLine overloads call UpdateMesh themselves.
 */
using System;
using UnityEngine;

public class LineGUI
{
	public float startWidth = 0.1f;
	public float endWidth = 0.1f;
	public float uvMultiplier = 20f;

	Vector3 _startPoint;
	Vector3 _endPoint;

	Vector3[] _vertices;
	Vector2[] _uvs;
	int[] _triangles;
	Color32[] _colors;
	
	MeshRenderer _meshRenderer;
	MeshFilter _meshFilter;

	[NonSerialized] Mesh _mesh;

	GameObject _gameObject;
	
	Transform _transform;
	
	public LineGUI(Material material, Transform parent = null)
	{
		// Placeholder quad in the XZ plane; the first SetStartPoint and SetEndPoint recompute
		// every vertex.
		_vertices = new Vector3[4];
		_vertices[0] = new Vector3(1,0,1); // 0
		_vertices[1] = new Vector3(1,0,-1); // 1
		_vertices[2] = new Vector3(-1,0,1); // 2
		_vertices[3] = new Vector3(-1,0,-1); // 3

		_uvs = new Vector2[4];
		_uvs[0] = new Vector2(1,1); // 0
		_uvs[1] = new Vector2(1,0); // 1
		_uvs[2] = new Vector2(0,1); // 2
		_uvs[3] = new Vector2(0,0); // 3

		_triangles = new int[6];
		_triangles[0] = 0;
		_triangles[1] = 1;
		_triangles[2] = 2;
		_triangles[3] = 2;
		_triangles[4] = 1;
		_triangles[5] = 3;

		// These colors reach the mesh only on the first UpdateMesh.
		Color32 inactiveColor = new Color32(255, 255, 255, 128);
		_colors = new Color32[4];
		_colors[0] = inactiveColor;
		_colors[1] = inactiveColor;
		_colors[2] = inactiveColor;
		_colors[3] = inactiveColor;

		_gameObject = new GameObject("LineGUI");
		_transform = _gameObject.transform;

		if(parent != null)
		{
			_transform.parent = parent;
		}

		_meshFilter = _gameObject.AddComponent<MeshFilter>();
		_meshRenderer = _gameObject.AddComponent<MeshRenderer>();

		_mesh = new Mesh();
		_mesh.MarkDynamic();
		_mesh.vertices = _vertices;
		_mesh.uv = _uvs;		
		_mesh.triangles = _triangles;
		_meshFilter.mesh = _mesh;
		_mesh.RecalculateNormals();			
		
		_meshRenderer.sharedMaterial = material;
	}

	public void UpdateLine(Vector3 startPosition, Vector3 endPosition, float startWidth, float endWidth, float uvOffset)
	{
		this.startWidth = startWidth;
		this.endWidth = endWidth;
		
		// Both points are stored first, so each end builds its side offset from the new positions.
		_startPoint = startPosition;
		_endPoint = endPosition;
		SetStartPoint(startPosition);
		SetEndPoint(endPosition);
		UpdateUv(uvOffset);
		UpdateMesh();
	}

	public void UpdateLine(Vector3 startPosition, Vector3 endPosition, float width)
	{
		startWidth = width;
		endWidth = width;
		
		_startPoint = startPosition;
		_endPoint = endPosition;
		
		SetStartPoint(startPosition);
		SetEndPoint(endPosition);
		UpdateMesh();
	}

	public void UpdateLine(Vector3 startPosition, Vector3 endPosition)
	{
		_startPoint = startPosition;
		_endPoint = endPosition;

		SetStartPoint(startPosition);
		SetEndPoint(endPosition);
		UpdateMesh();
	}

	public void SetStartPoint(Vector3 position)
	{
		_startPoint = position;

		// Perpendicular to the line within the XY plane. SetEndPoint uses the same direction, so
		// unequal widths give a tapered quad. A zero-length line normalizes to zero, collapsing
		// all four vertices onto the point.
		Vector3 normal = Vector3.Cross(Vector3.forward, _endPoint - position).normalized;
		
		Vector3 vertA = position + normal * (startWidth / 2);
		Vector3 vertB = position - normal * (startWidth / 2);
		
		_vertices[0] = vertA;
		_vertices[1] = vertB;
	}

	public void SetEndPoint(Vector3 position)
	{
		_endPoint = position;

		Vector3 normal = Vector3.Cross(Vector3.forward, position - _startPoint).normalized;
		
		Vector3 vertA = position + normal * (endWidth / 2);
		Vector3 vertB = position - normal * (endWidth / 2);
		
		_vertices[2] = vertA;
		_vertices[3] = vertB;
	}

	public void UpdateUv(float offset = 0f) 
	{
		// Half the line length sets the UV span, so a longer line repeats the texture more times.
		float mag = Vector3.Distance(_startPoint, _endPoint) * 0.5f;

		// Wraps the offset into [0, 1); -0.25 becomes 0.75.
		offset %= 1f;

		if(offset < 0) 
		{
			offset = 1f + offset;
		}

		// A line of length 2 with uvMultiplier 20 and offset 0 runs from -1 to 20 on both U and V.
		float offsetMag = -mag + offset;
		float offsetMag2 = mag * uvMultiplier + offset;

		_uvs[0] = new Vector2(offsetMag, offsetMag);
		_uvs[1] = new Vector2(offsetMag, offsetMag2);
		_uvs[2] = new Vector2(offsetMag2, offsetMag);
		_uvs[3] = new Vector2(offsetMag2, offsetMag2);
	}

	public void UpdateAlpha(float alpha)
	{
		// alpha is expected in 0 to 1, where 0.2 gives 51; only the cached colors change until
		// UpdateMesh.
		byte newAlpha = (byte)Mathf.RoundToInt(255f * alpha);

		for(int i = 0; i < _colors.Length; i++)
		{
			_colors[i].a = newAlpha;
		}
	}

	public void UpdateColor(Color32 startColor, Color32 endColor)
	{
		_colors[0] = startColor;
		_colors[1] = startColor;
		_colors[2] = endColor;
		_colors[3] = endColor;
	}

	public void UpdateMesh()
	{
		// Clearing first lets the arrays be reassigned without clashing with the previous mesh
		// data.
		_mesh.Clear();
		_mesh.vertices = _vertices;
		_mesh.uv = _uvs;
		_mesh.triangles = _triangles;
		_mesh.colors32 = _colors;
		_mesh.RecalculateBounds();
	}

	public void EnableRenderer(bool enable = true, bool resetVertices = true)
	{
		// Acts only on a real change, so repeated calls do not reset the line.
		if(_meshRenderer.enabled == enable)
			return;

		_meshRenderer.enabled = enable;

		if(resetVertices)
		{
			// Collapses the line to a zero-size quad at the origin and uploads it.
			UpdateLine(Vector3.zero, Vector3.zero);
		}
	}

	public void OffsetMeshPosition(Vector3 offset)
	{
		// Shifts only the cached vertices, not the stored end points, so the next SetStartPoint or
		// SetEndPoint drops the shift; UpdateMesh must run to show it.
		for(int i = 0; i < _vertices.Length; i++)
		{
			_vertices[i] += offset;
		}
	}

	public void SetTransformPosition(Vector3 position)
	{
		_transform.position = position;
	}

	public bool IsEnabled()
	{
		return _meshRenderer.enabled;
	}
}
