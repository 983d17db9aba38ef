/*
 * Holds the meshes for one food shape type and turns them into Shape objects through a
 * ShapeCreator, caching each result. GetShape wraps the main extrusion outline in a FoodShapeMesh.
 * GetInsideShape picks one of several groups of inner outlines by piece count, and every group
 * after the first borrows its bounds from the first group's first outline. FoodShapeMesh supplies
 * the outline points, either given or generated as a hull from the mesh, plus per-point UVs whose
 * z runs around the perimeter. GetInstanceMeshWithRetargetedUVs separately copies the full mesh,
 * remaps its UVs and applies a rotation and scale.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;


[CreateAssetMenu( fileName = "FoodExtrusionShape",menuName = "Extrusion/Food Extrusion Shape Info" )]
public class FoodExtrusionShapeInfo : ScriptableObject
{

	/// <summary>
	/// Shared by every FoodShapeMesh as the target of Mesh.GetUVs, so its contents are overwritten
	/// on each UV bounds computation.
	/// </summary>
	static private List<Vector2> _uvsAux;
	static public float renderShapeTolerance = 0.05f;
	/// <summary>
	/// Hull tolerance passed to GenerateColliderHullPaths when an outline must be generated from a
	/// mesh.
	/// </summary>
	static public float shapeTolerance = 0.01f;
	/// <summary>
	/// Uniform scale applied to the mesh before its hull is generated.
	/// </summary>
	static public float shapeScaleFactor = 5;

	public Mesh fullMesh;
	public Mesh extrusionMesh;
	/// <summary>
	/// Outline of the extrusion; when null or empty, the outline is generated from extrusionMesh
	/// instead.
	/// </summary>
	public Vector2[] extusionShapeVerts;
	/// <summary>
	/// Indexed by piece count minus one; GetInsideShape clamps larger counts to the last entry.
	/// </summary>
	public MeshArray[] insideMakiMeshes;
	public FoodExtrusionFoodShapeType shapeType;

	//! ---- shape machine configuration
	[Header("Shape Machine Configuration")]
	public float girthScale = 1;	// grid direction size
	public Vector3 centerOffset = Vector3.zero;

	public Vector3 fullShapeInsideFillingMeshScaleFactor = new Vector3(1,1,1);
	public Vector3 fullShapeInsideContentMeshScaleFactor = new Vector3(1,1,1);

	//! ---- roll configuration
	[Header( "Roll Configuration" )]
	public float cylinderGirthScale = 1;
	public float coneGirthScale = 1;

	//! ---- cache
	[NonSerialized] private Vector2[] _uvs;
	[NonSerialized] private Vector3[] _positions;
	[NonSerialized] private Vector3[] _normals;

	/// <summary>
	/// Filled lazily, slot for slot with insideMakiMeshes; slot 0 is built first because the other
	/// slots take their bounds from it.
	/// </summary>
	[NonSerialized] private InsideMakiShapeMesh[] _insideMakiMeshes;
	[NonSerialized] private FoodShapeMesh _extrusionShapeMesh;


	//! ---- Public Functions
	public Shape GetShape( ShapeCreator shapeCreator )
	{
		// Built once with repivot on; later calls reuse the cached Shape.
		if( _extrusionShapeMesh == null ){
			_extrusionShapeMesh = new FoodShapeMesh( extrusionMesh, extusionShapeVerts, true );
		}

		Shape shape = _extrusionShapeMesh.GetShape( shapeCreator );

		// The same cached Shape instance comes back on every call, so this stamp is written onto a
		// shared object.
		shape.shapeType = shapeType;

		return shape;
	}

	public Shape GetInsideShape( ShapeCreator shapeCreator, int totalFoodPieces = 0, int foodPiece = 0 )
	{
		// A count of n pieces selects the nth group, e.g. 3 pieces reads slot 2.
		int meshIndex = totalFoodPieces-1;
		if( _insideMakiMeshes == null ){
			_insideMakiMeshes = new InsideMakiShapeMesh[ insideMakiMeshes.Length ];

			// The first group is passed a null base, so its first outline computes the shape and
			// UV bounds that the other groups reuse.
			_insideMakiMeshes[0] = new InsideMakiShapeMesh( 
				insideMakiMeshes[ 0 ].meshes, 
				insideMakiMeshes[ 0 ].convertedVerts, 
				null );
		}

		// Counts beyond the configured groups fall back to the last group.
		if( meshIndex >= _insideMakiMeshes.Length ){
			meshIndex = _insideMakiMeshes.Length - 1;
		}

		InsideMakiShapeMesh insideMeshShape = _insideMakiMeshes[ meshIndex ];
		if( insideMeshShape == null ){
			// With slot 0's first outline as base, every piece in this group maps UVs against that
			// outline's bounds.
			insideMeshShape = new InsideMakiShapeMesh( 
				insideMakiMeshes[ meshIndex ].meshes, 
				insideMakiMeshes[ meshIndex ].convertedVerts, 
				_insideMakiMeshes[0].GetFoodShape( 0 ) ); //! maintain the same settings as the first food shape

			_insideMakiMeshes[ meshIndex ] = insideMeshShape;
		}

		Shape shape = insideMeshShape.GetShape( shapeCreator, foodPiece );

		shape.shapeType = shapeType;

		return shape;
	}

	public Mesh GetInstanceMeshWithRetargetedUVs( Vector2 uvScale, Vector2 uvOffset, Quaternion rot, Vector3 scale )
	{
		// The source arrays are read from fullMesh once and reused by later calls.
		if( _uvs == null ){
			_uvs = fullMesh.uv;
			_positions = fullMesh.vertices;
			_normals = fullMesh.normals;
		}

		// Each call returns a separate copy, and fullMesh's own data is only read.
		Mesh mesh = Mesh.Instantiate( fullMesh ) as Mesh;

		Vector2[] newUVs = new Vector2[ _uvs.Length ];
		Vector3[] newPositions = new Vector3[ _positions.Length ];
		Vector3[] newNormals = new Vector3[ _positions.Length ];
		// Left at default, so every vertex colour is written as (0,0,0,0).
		Color32[] newColors = new Color32[ _positions.Length ];

		// There is no translation: positions are rotated and scaled about the origin, and normals
		// get the same matrix through MultiplyVector without renormalising.
		Matrix4x4 transformMatrix = Matrix4x4.TRS( Vector3.zero, rot, scale );

		// The loop runs over the UV count, so fullMesh needs one UV per vertex.
		for( int n = 0; n < _uvs.Length; n++ ){
			// UVs are scaled and then offset, e.g. u 0.5 with scale 0.25 and offset 0.5 becomes
			// 0.625.
			newUVs[ n ].x = _uvs[ n ].x * uvScale.x + uvOffset.x;
			newUVs[ n ].y = _uvs[ n ].y * uvScale.y + uvOffset.y;

			newPositions[ n ] = transformMatrix.MultiplyPoint3x4( _positions[ n ] );
			newNormals[ n ] = transformMatrix.MultiplyVector( _normals[ n ] );
		}

		mesh.uv = newUVs;
		mesh.vertices = newPositions;
		mesh.normals = newNormals;
		mesh.colors32 = newColors;

		return mesh;
	}
	//! ---- aux class for children shapes -> used with makis
	[Serializable]
	public class MeshArray
	{
		/// <summary>
		/// Parallel to convertedVerts: outline n belongs to mesh n.
		/// </summary>
		public Mesh[] meshes;
		public VertsArray[] convertedVerts;
	}

	//! ---- aux class to allow serialization of multi-dimensional arrays
	[Serializable]
	public class VertsArray
	{
		public Vector2[] vertices;
	}

	//! ---- children shapes info (cached on play)
	//! --- ie: makis inside shapes
	[Serializable]
	public class InsideMakiShapeMesh
	{
		//! ---- cached shapes
		[NonSerialized] private FoodShapeMesh[] _meshes;

		public InsideMakiShapeMesh( Mesh[] meshes, VertsArray[] shapeVerts, FoodShapeMesh baseMesh )
		{
			// One FoodShapeMesh is built per mesh, so shapeVerts needs at least as many entries as
			// meshes.
			_meshes = new FoodShapeMesh[ meshes.Length ];

			for( int n = 0; n < meshes.Length; n++ ){
				FoodShapeMesh foodShape = new FoodShapeMesh( meshes[n], shapeVerts[n].vertices, false, baseMesh );

				_meshes[ n ] = foodShape;
			}
		}

		public Shape GetShape( ShapeCreator shapeCreator, int foodPiece )
		{
			// Piece indices past the end reuse the last outline.
			if( foodPiece >= _meshes.Length ){
				foodPiece = _meshes.Length - 1;
			}

			return _meshes[ foodPiece ].GetShape( shapeCreator );
		}

		/// <summary>
		/// Unlike GetShape, this index is not clamped.
		/// </summary>
		public FoodShapeMesh GetFoodShape( int foodPiece ){
			return _meshes[ foodPiece ];
		}

	}

	//! ---- Single Food Shape
	public class FoodShapeMesh
	{
		[NonSerialized] private Vector2[] _shapeVertices;
		[NonSerialized] private Vector3[] _shapeUVs;

		[NonSerialized] public Vector2 _shapeBoundsMin;
		[NonSerialized] public Vector2 _shapeBoundsMax;
		[NonSerialized] public Vector2 _shapeBoundsSize;

		[NonSerialized] public Vector2 _shapeBoundsUVMin;
		[NonSerialized] public Vector2 _shapeBoundsUVMax;
		[NonSerialized] public Vector2 _shapeBoundsUVSize;

		[NonSerialized] public Mesh extrusionMesh;	//! mesh to be shown
		[NonSerialized] private Vector2[] _extrusionShapeVertices;	//! a hull mesh of the original shape
		[NonSerialized] public Shape _generatedShape;


		[NonSerialized] public bool repivotShape;

		//! ---- keep reference to base shape, so that the information of hulls can be shared
		private FoodShapeMesh _baseFoodShapeMesh;

		public FoodShapeMesh( Mesh mesh, Vector2[] extrusionShapeVerts, bool repivot, FoodShapeMesh baseShapeMesh = null )
		{
			extrusionMesh = mesh;
			repivotShape = repivot;
			_extrusionShapeVertices = extrusionShapeVerts;
			// Without a base, the instance is its own base and computes its own bounds.
			_baseFoodShapeMesh = ( baseShapeMesh != null ) ? baseShapeMesh : this;
		}

		public Shape GetShape( ShapeCreator shapeCreator )
		{
			// Computed once; later calls return the same Shape whatever shapeCreator they pass.
			if( _generatedShape == null ){

				// The base must build first so that its shape and UV bounds exist before this
				// outline copies them.
				if( _baseFoodShapeMesh != this ){
					_baseFoodShapeMesh.GetShape( shapeCreator );
				}

				// C# evaluates arguments left to right, so the points and bounds are ready before
				// the UV pass reads _shapeVertices.
				_generatedShape = shapeCreator.CreateShape( GetExtrusionShapePoints(), GetExtrusionShapePointsUV(), repivotShape );
			}

			return _generatedShape;
		}

		public Vector2[] GetExtrusionShapePoints()
		{
			if( _shapeVertices == null ){
				_shapeVertices = _extrusionShapeVertices;
				// A missing outline is taken from the first hull path of the mesh, scaled by
				// shapeScaleFactor.
				if( _shapeVertices == null || _shapeVertices.Length == 0 ){
					_shapeVertices = Game.Instance.foodManager.GenerateColliderHullPaths( extrusionMesh, Vector3.one * shapeScaleFactor, Quaternion.identity, shapeTolerance, false, false )[0];
				}

				if( _baseFoodShapeMesh == this ){
					// Min and max both start at the first point, so no coordinate can be below min
					// and above max at once, and else-if is enough.
					_shapeBoundsMin = _shapeVertices[0];
					_shapeBoundsMax = _shapeBoundsMin;
					for( int c = _shapeVertices.Length, j = 0; j < c; j++ ){
						float x = _shapeVertices[ j ].x;
						float y = _shapeVertices[ j ].y;

						if( x < _shapeBoundsMin.x ) _shapeBoundsMin.x = x;
						else if( x > _shapeBoundsMax.x ) _shapeBoundsMax.x = x;

						if( y < _shapeBoundsMin.y ) _shapeBoundsMin.y = y;
						else if( y > _shapeBoundsMax.y ) _shapeBoundsMax.y = y;
					}

					_shapeBoundsSize = _shapeBoundsMax - _shapeBoundsMin;
				}
				else {
					// Non-base outlines share the base's bounds, so all pieces map onto one common
					// UV rectangle.
					_shapeBoundsMin = _baseFoodShapeMesh._shapeBoundsMin;
					_shapeBoundsMax = _baseFoodShapeMesh._shapeBoundsMax;
					_shapeBoundsSize = _baseFoodShapeMesh._shapeBoundsSize;
				}
			}

			return _shapeVertices;
		}

		/// <summary>
		/// x and y map the outline's bounds linearly onto the mesh's UV bounds; z is the distance
		/// along the closed outline from its topmost point, normalised and passed through a remap
		/// curve.
		/// </summary>
		public Vector3[] GetExtrusionShapePointsUV()
		{

			if( _shapeUVs == null ){

				Vector2 boundsUVMin, boundsUVMax, boundsUVSize;

				if( _baseFoodShapeMesh == this ){

					if( _uvsAux == null ){
						_uvsAux = new List<Vector2>( 100 );
					}

					// Reads UV channel 0 into the shared list.
					extrusionMesh.GetUVs( 0, _uvsAux );

					boundsUVMin = _uvsAux[0];
					boundsUVMax = boundsUVMin;
					// Starts at 1 because entry 0 already seeded min and max.
					for( int c = _uvsAux.Count, j = 1; j < c; j++ ){
						float u = _uvsAux[j].x;
						float v = _uvsAux[j].y;

						if( u < boundsUVMin.x ) boundsUVMin.x = u;
						else if( u > boundsUVMax.x ) boundsUVMax.x = u;

						if( v < boundsUVMin.y ) boundsUVMin.y = v;
						else if( v > boundsUVMax.y ) boundsUVMax.y = v;
					}

					boundsUVSize = boundsUVMax - boundsUVMin;

					_shapeBoundsUVMin = boundsUVMin;
					_shapeBoundsUVMax = boundsUVMax;
					_shapeBoundsUVSize = boundsUVSize;
				}
				else {
					boundsUVMin = _baseFoodShapeMesh._shapeBoundsUVMin;
					boundsUVMax = _baseFoodShapeMesh._shapeBoundsUVMax;
					boundsUVSize = _baseFoodShapeMesh._shapeBoundsUVSize;
				}

				//! ---- generate uv
				int resultantCount = _shapeVertices.Length;

				_shapeUVs = new Vector3[ resultantCount ];

				float ux0, uz = 0;
				// Seeded with the last point, so the first step measures the closing edge and uz
				// ends as the full perimeter.
				float boundsX1 = _shapeVertices[ resultantCount - 1 ].x;
				float boundsY1 = _shapeVertices[ resultantCount - 1 ].y;

				int indexFirstZ = 0;
				float maxZ = _shapeVertices[ 0 ].y;

				// E.g. shape bounds min (0,0) and size (2,1), with UV bounds min (0.5,0) and size
				// (0.5,0.5), give a scale of (0.25,0.5), so point (1,1) maps to UV (0.75,0.5).
				Vector2 boundScale = new Vector2( boundsUVSize.x / _shapeBoundsSize.x, boundsUVSize.y / _shapeBoundsSize.y );
				AnimationCurve curve = Game.Instance.animationCurveHub.general.remapExtrusionUVMapCurve;

				//! ---- Generate UV
				//! - Loop to generate original uv & uz
				for( int n = 0; n < resultantCount; n++ ){
					float vx = _shapeVertices[n].x;
					float vy = _shapeVertices[n].y;

					// The strict comparison keeps the earliest point of greatest y as the start of
					// the z run.
					if( vy > maxZ ){
						indexFirstZ = n;
						maxZ = vy;
					}


					_shapeUVs[ n ].x = boundsUVMin.x + ( vx - _shapeBoundsMin.x ) * boundScale.x;
					_shapeUVs[ n ].y = boundsUVMin.y + ( vy - _shapeBoundsMin.y ) * boundScale.y;
					// z holds the length accumulated before this point's step is added.
					_shapeUVs[ n ].z = uz;

					float dX = boundsX1 - vx;
					float dY = boundsY1 - vy;

					boundsX1 = vx;
					boundsY1 = vy;

					uz += Mathf.Sqrt( dX*dX + dY*dY );

				}


				//! - ir over uvs to remap uz
				ux0 = _shapeUVs[ indexFirstZ ].z;
				for( int n = 0; n < resultantCount; n++ ){
					// Walks from the topmost point around the loop, wrapping the index.
					int i = ( indexFirstZ + n ) % resultantCount;
					float uz1 = _shapeUVs[i].z - ux0;
					// Points before the start wrap by one perimeter: with perimeter 10 and start
					// at 4, a point at 2 becomes 8, then 0.8 before the curve.
					if( uz1 < 0 ) uz1 += uz;
					//! --- rempa
					_shapeUVs[ i ].z = curve.Evaluate( uz1 / uz );
				}
			}


			return _shapeUVs;
		}
	}
}
