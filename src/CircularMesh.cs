/*
 * Builds and updates a ring or disc mesh that covers a fraction of a full circle, for the
 * MeshFilter on the same object. Setup runs only in play mode: it reuses or creates the mesh and
 * does a first build. Tick then compares the public settings with cached copies and rebuilds when
 * any of them differ. SetPoints fills a cache of circle points and per-vertex colors, and
 * SetCircle turns these into pairs of vertices joined by quads. When the arc grows, SetCircle
 * rebuilds only the changed tail; the SetColor overloads force a full rebuild.
 */
using System;
using UnityEngine;

[RequireComponent (typeof (MeshFilter), typeof(MeshRenderer))]
public class CircularMesh : MasterBehaviour {

	public float circleAmount = 1f;
	public float circleWidth = 0.1f;
	public float circleSize = 1f;
	public int detail = 32;
	public bool rotateOnNegative = false;

	public Color32 vertexSolidColor = Color.white;
	public Gradient vertexGradientColor;

	public CircularMeshType circleType;
	public CircularMeshColorType circleColorType;
	
	public Material material;

	public MeshRenderer ccMeshRenderer;

	MeshFilter _meshFilter;
	[NonSerialized] Mesh _mesh;

	Vector3[] _points;
	Vector3[] _verts;
	
	Vector2[] _uvs;
	
	int[] _tris;

	Color32[] _colors;
	/// <summary>
	/// _colors holds two entries per circle point, filled by SetPoints or SetColor; _meshColors is
	/// the per-vertex copy sent to the mesh, sized to the visible arc.
	/// </summary>
	Color32[] _meshColors;

	float _previousCircleAmount = 0f;
	float _previousCircleWidth;
	float _previousCircleSize;
	int _previousDetail;

	/// <summary>
	/// Number of circle points in the last build; zero means the mesh is empty and the next nonzero
	/// build allocates fresh arrays.
	/// </summary>
	int _previousTotalPoints = 0;

	CircularMeshType _previousCircleType = CircularMeshType.Ring;
	CircularMeshColorType _previousCircleColorType = CircularMeshColorType.Solid;

	/// <summary>
	/// Set by the SetColor overloads so the next SetCircle rewrites every vertex instead of only
	/// the new tail.
	/// </summary>
	bool _colorsUpdated = false;

	bool _hasSetup = false;

	Vector3 _initForward;

	public enum CircularMeshType 
	{ 
		Ring, 
		Disc
	}

	public enum CircularMeshColorType
	{ 
		Solid, 
		GradientLinear, 
		GradientFlower 
	}

	public override void Setup()
	{
		if(!Application.isPlaying) // halts Awake
			return;

		if(_meshFilter == null) 
			_meshFilter = GetComponent<MeshFilter> ();

		if(ccMeshRenderer == null) 
			ccMeshRenderer = GetComponent<MeshRenderer> ();

		// An existing shared mesh is edited in place, so every renderer that shares it shows the
		// same shape.
		if(_meshFilter.sharedMesh != null)
		{
			_mesh = _meshFilter.sharedMesh;
		}
		else
		{
			_mesh = new Mesh();
			_meshFilter.sharedMesh = _mesh;
		}

		// Captured once so rotateOnNegative can switch between this facing and its reverse.
		_initForward = transform.forward;

		_mesh.MarkDynamic();
		
		ccMeshRenderer.sharedMaterial = material;

		SetCircle(circleAmount, circleWidth, circleSize, detail);

		_hasSetup = true;	
	}

	public override void Tick()
	{
		// Only these settings are watched; changing vertexSolidColor or the gradient on its own
		// triggers no rebuild here, the SetColor overloads do that.
		bool circleUpdated = (circleAmount != _previousCircleAmount ||
			circleWidth != _previousCircleWidth ||
			circleSize != _previousCircleSize ||
			detail != _previousDetail ||
			circleType != _previousCircleType ||
			circleColorType != _previousCircleColorType);
		
		if(circleUpdated) 
		{
			SetCircle(circleAmount, circleWidth, circleSize, detail);
		}
	}

	/// <summary>
	/// Places detail points round a circle of radius circleSize, starting at (0, circleSize) with
	/// the angle going negative. The step is 2π/(detail-1), so the first and last points coincide
	/// and close the loop; detail 5 gives angles 0, -π/2, -π, -3π/2 and -2π.
	/// </summary>
	public void SetPoints(int detail)
	{
		_points = new Vector3[detail];

		_colors = new Color32[detail * 2];

		for(int i = 0; i < _points.Length; i++)
		{
			float angle = -i * 1f / (detail - 1) * Mathf.PI * 2;
			_points[i] = new Vector3(Mathf.Sin(angle) * circleSize, Mathf.Cos(angle) * circleSize);

			if(circleColorType == CircularMeshColorType.Solid)
			{
				_colors[i*2] = vertexSolidColor;
				_colors[i*2+1] = vertexSolidColor;
			}
			else
			{
				// Sampled at i/(detail-1), so the first point takes the gradient's start color and
				// the last point its end color.
				Color32 c = vertexGradientColor.Evaluate(i * 1f / (detail - 1));
				_colors[i*2] = c;
				_colors[i*2+1] = c;
			}
		}
	}

	public void SetColor(Color32 color)
	{
		circleColorType = CircularMeshColorType.Solid;
		vertexSolidColor = color;

		// With a missing cache, or one sized for another detail, SetPoints rebuilds points and
		// colors together; the method then returns without rebuilding the mesh or setting
		// _colorsUpdated.
		if(_points == null || _points.Length != detail)
		{
			SetPoints(detail);
			return;
		}

		if(_colors == null || _colors.Length != detail * 2)
		{
			_colors = new Color32[detail * 2];
		}

		for(int i = 0; i < _points.Length; i++)
		{
			_colors[i*2] = vertexSolidColor;
			_colors[i*2+1] = vertexSolidColor;
		}

		_colorsUpdated = true;

		SetCircle(circleAmount);
	}

	public Mesh GetMesh()
	{
		return _mesh;
	}

	/// <summary>
	/// In GradientFlower mode, SetCircle gives each pair's first vertex entry 0, the gradient's
	/// start color, and the second vertex the gradient color at that point.
	/// </summary>
	public void SetColor(Gradient color)
	{
		circleColorType = CircularMeshColorType.GradientFlower;
		vertexGradientColor = color;

		if(_points == null || _points.Length != detail)
		{
			SetPoints(detail);
			return;
		}

		if(_colors == null || _colors.Length != detail * 2)
		{
			_colors = new Color32[detail * 2];
		}
		
		for(int i = 0; i < _points.Length; i++)
		{
			Color32 c = vertexGradientColor.Evaluate(i * 1f / (detail - 1));
			_colors[i*2] = c;
			_colors[i*2+1] = c;
		}

		_colorsUpdated = true;

		SetCircle(circleAmount);
	}

	/// <summary>
	/// Repaints every current vertex and re-uploads the cached geometry as it is; this needs an
	/// earlier SetCircle with a nonzero amount, because that is where these arrays are allocated.
	/// </summary>
	public void SetCircleWithColorOnly(Color32 color)
	{
		for(int i = 0; i < _meshColors.Length; i++)
			_meshColors[i] = color;

		_mesh.Clear();
		_mesh.vertices = _verts;
		_mesh.uv = _uvs;
		_mesh.triangles = _tris;
		_mesh.colors32 = _meshColors;
		
		_mesh.RecalculateNormals();
	}

	public void SetCircle(float circleAmount)
	{
		SetCircle(circleAmount, circleWidth, circleSize, detail);
	}

	public void SetCircle(float circleAmount, float circleWidth, float circleSize, int detail)
	{
		// Wraps the amount into (-1.001, 1.001) so exactly 1 stays a full circle; 1.5 becomes
		// 0.499. The C# remainder keeps the sign of the dividend, so a negative amount stays
		// negative.
		float amount = circleAmount > 0 ? circleAmount % 1.001f : circleAmount % -1.001f;

		if(rotateOnNegative)
		{
			if(amount < 0)
			{
				transform.rotation = Quaternion.LookRotation(-_initForward, Vector3.up);
			}
			else
			{
				transform.rotation = Quaternion.LookRotation(_initForward, Vector3.up);
			}
		}

		detail = Mathf.Clamp(detail, 5, 2000);
		
		bool colorsGenRebuild = false;

		// These comparisons must run before the previous values are overwritten below.
		if(detail != _previousDetail || circleSize != _previousCircleSize) // regenerate _points, _colors since they need to change
		{
			this.circleSize = circleSize;
			SetPoints(detail); 
			colorsGenRebuild = true;
		}

		if(circleWidth != _previousCircleWidth || // colors regenerated
		  circleType != _previousCircleType || 
		  circleColorType != _previousCircleColorType || 
		  _colorsUpdated)
		{
			colorsGenRebuild = true;
		}
		
		this.circleAmount = circleAmount;
		this.circleWidth = circleWidth;
		this.circleSize = circleSize;
		this.detail = detail;

		// Stored so Tick sees no difference next frame; circleAmount keeps the caller's unwrapped
		// value.
		_previousCircleAmount = circleAmount;
		_previousCircleWidth = circleWidth;
		_previousCircleSize = circleSize;
		_previousDetail = detail;

		_previousCircleType = circleType;
		_previousCircleColorType = circleColorType;

		_colorsUpdated = false;
		
		if(amount == 0f)
		{
			_previousTotalPoints = 0;
			_mesh.Clear();
			return;
		}
	
		float absAmount = Mathf.Abs(amount);
		// Number of covered circle points, at least one: detail 32 with amount 0.5 gives 16 points
		// and 32 vertices.
		int totalPoints = Mathf.Clamp(Mathf.CeilToInt(detail * 1f * absAmount), 1, detail);
		
		int diff = totalPoints - _previousTotalPoints;
		// Works out to the previous point count minus two, clamped. Rebuilding therefore starts
		// just before the old end, so the old final interpolated vertex is recomputed. For
		// example, growing from 10 points to 16 gives a minorStep of 8.
		int minorStep = Mathf.Clamp(totalPoints - diff - 2, 0, totalPoints);
		
		// divMod is 1/detail, so divAmount is about absAmount*detail and interp1 is how far the
		// final partial segment reaches. With detail 32 and amount 0.51, divAmount is 16.3199 and
		// interp1 is 0.3199. The 0.0001 makes an exact 0.5 give 15.9999, so a whole step is drawn
		// almost in full instead of collapsing to zero.
		float divMod = (detail + 1) * 1f / (detail * 1f) - 1;
		float divAmount = absAmount / divMod - 0.0001f;
		float interp = Mathf.Floor(divAmount);
		float interp1 = divAmount - interp;
		
		int numberOfVerts = totalPoints * 2;

		if(_previousTotalPoints == 0)
		{
			_verts = new Vector3[numberOfVerts];
			_uvs = new Vector2[numberOfVerts];
			_tris = new int[(numberOfVerts - 1) * 3 * 2];
			_meshColors = new Color32[numberOfVerts];
		}
		else if(_previousTotalPoints != totalPoints)
		{
			if(_previousTotalPoints < totalPoints)
			{
				// Array.Resize keeps the earlier entries, which the partial rebuild from minorStep
				// depends on.
				System.Array.Resize(ref _verts, numberOfVerts);
				System.Array.Resize(ref _uvs, numberOfVerts);
				System.Array.Resize(ref _tris, numberOfVerts * 3 * 2);
				System.Array.Resize(ref _meshColors, numberOfVerts);
			}
			else
			{
				_verts = new Vector3[numberOfVerts];
				_uvs = new Vector2[numberOfVerts];
				_tris = new int[(numberOfVerts - 1) * 3 * 2];
				_meshColors = new Color32[numberOfVerts];
				// The new arrays are empty, so every point must be written again.
				minorStep = 0;
			}
		}

		if(colorsGenRebuild) // rebuild colors, circleType, since we need to
		{
			minorStep = 0;
		}
		
		// Circle point i becomes the vertex pair 2i and 2i+1, one on each side of a normal to the
		// direction from a to b.
		for(int i = minorStep; i < totalPoints; i++)
		{
			Vector3 a, b;

			Vector3 controlPoint = Vector3.zero;

			if(i < totalPoints-1)
			{
				a = _points[i];
				b = _points[i + 1];
			}
			else if(totalPoints < 3)
			{
				// With one or two points, the final vertex slides from point 0 toward point 1 by
				// interp1.
				b = _points[1];
				a = Vector3.Lerp(_points[0], b, interp1);
				controlPoint = (b - Vector3.Lerp(b, _points[totalPoints], interp1));
			}
			else if(totalPoints < detail)
			{
				// The final vertex slides from the second-to-last covered point toward the last
				// one by interp1, so the end of the arc moves smoothly between steps; controlPoint
				// tilts its direction.
				b = _points[totalPoints-1];
				a = Vector3.Lerp(_points[totalPoints-2], b, interp1);
				controlPoint = (b - Vector3.Lerp(b, _points[totalPoints], interp1));
			}
			else
			{
				// At a full circle, point 0 stands in for the coincident last point, and point 1
				// steers the direction across the seam.
				b = _points[0];
				a = Vector3.Lerp(_points[totalPoints-2], b, interp1);
				controlPoint = (b - Vector3.Lerp(b, _points[1], interp1));
			}
						
			Vector3 normal = Vector3.Cross(Vector3.forward, (b - controlPoint - a)).normalized;
			
			// Ring offsets the two vertices by half the width on either side of the circle; Disc
			// puts the first vertex at the centre, making a fan.
			Vector3 pointA = circleType == CircularMeshType.Ring ? a + (normal * (circleWidth / 2)) : Vector3.zero;
			Vector3 pointB = a - (normal * (circleWidth / 2));
			
			float normX = i * 1f / (detail - 1) ;
			
			_verts[i*2] = pointA;
			_verts[i*2+1] = pointB;
			
			_uvs[i*2] = new Vector2(normX, 0);
			_uvs[i*2+1] = new Vector2(normX, 1);

			// Only GradientLinear colors both vertices from the point's own entry; the other modes
			// give the first vertex entry 0.
			_meshColors[i*2] = circleColorType == CircularMeshColorType.GradientLinear ? _colors[i*2] : _colors[0];
			_meshColors[i*2+1] = _colors[i*2+1];

			// Each point after the first closes a quad with the previous pair: i = 3 writes
			// (4,5,6) and (6,5,7) at index 12.
			if(i > 0)
			{
				int index = (i - 1) * 3 * 2;
				
				int previousStep = i * 2;
				
				_tris[index] = previousStep - 2;
				_tris[index+1] = previousStep - 1;
				_tris[index+2] = previousStep;
				
				_tris[index+3] = previousStep;
				_tris[index+4] = previousStep - 1;
				_tris[index+5] = previousStep + 1;
			}
		}

		_previousTotalPoints = totalPoints;
		
		// Clearing first allows assigning fewer vertices than the old triangles refer to.
		_mesh.Clear();
		_mesh.vertices = _verts;
		_mesh.uv = _uvs;
		_mesh.triangles = _tris;
		_mesh.colors32 = _meshColors;
		
		_mesh.RecalculateNormals();
	}
}
