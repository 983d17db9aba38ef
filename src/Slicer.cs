/*
 * Cuts a triangle mesh with a plane into two SliceGroup outputs, sliceA for points on the plane's
 * positive side and sliceB for the rest, and can cap the open cut with fans of triangles.
 * SliceMesh reads the index list three corners at a time. A triangle wholly on one side is copied.
 * A triangle crossed by the plane is split at its two edge crossings into one triangle on the lone
 * corner's side and two on the other, with UVs, normals and colours interpolated at the crossings.
 * Each cut segment is also recorded in static lists of unique cut vertices, edges and adjacency,
 * matched by position rounded down to a 0.01 grid; the cap pass can group those edges into hulls,
 * merge touching hulls and fan every segment to a centre on both sides. All buffers and both
 * groups are static and rewound at the start of each call, so the returned counts describe sliceA
 * and sliceB only until SliceMesh runs again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;



public static class Slicer
{
    /// <summary>
    /// Receives every vertex and triangle on the side where Plane.GetSide is true, the side
    /// planeNormal points to; points lying exactly on the plane go to sliceB.
    /// </summary>
    public static SliceGroup sliceA = new SliceGroup();
    /// <summary>
    /// Receives the triangles on the other side of the cut; each group also gets its own copy of
    /// every crossing point and cap vertex.
    /// </summary>
    public static SliceGroup sliceB = new SliceGroup();

    /// <summary>
    /// Single reused result: SliceMesh overwrites its counts and centre before every return,
    /// including the abort path.
    /// </summary>
    private static MeshSlicerOutput outputData;
    /// <summary>
    /// Maps an input vertex index to the index it got in sliceA or sliceB, or -1 until first seen;
    /// a vertex's side depends only on its position, so one entry serves every triangle sharing it.
    /// </summary>
    private static List< int > vertexTranslation = new List<int>( BUFFER_SIZE );
    /// <summary>
    /// Crossing points of the current triangle in edge order; the side changes an even number of
    /// times around a triangle's three edges, so there are zero or two crossings and two slots
    /// suffice.
    /// </summary>
    private static Vector3[] intersectionVertices = new Vector3[2];

    //vars init previuosly
    private static bool _initVars = false;

    /// <summary>
    /// Initial capacities for the lists below; edgesConnectivity and verticesNewConnectivity are
    /// fixed arrays sized from these, so cut vertex ids must stay below BUFFER_SIZE and only the
    /// first CUT_EDGES_SIZE/2 edges get connectivity.
    /// </summary>
    private const int BUFFER_SIZE = 3000;
    private const int CUT_VERTICES_SIZE = 300;
    private const int CUT_EDGES_SIZE = 300;
    private const int HULLS_SIZE = 5;

    /// <summary>
    /// Unique cut points of the current call; the first position seen in a rounded 0.01 cell is the
    /// one stored.
    /// </summary>
    static List< Vector3 > cachedCutVertices = new List<Vector3>( CUT_VERTICES_SIZE );
    /// <summary>
    /// Hull id per cut vertex, parallel to cachedCutVertices; -1 until the hull walk first reaches
    /// an edge using it, never overwritten after that.
    /// </summary>
    static List< int > cachedCutHullCenter = new List<int>( CUT_VERTICES_SIZE );
    /// <summary>
    /// Unique cut edges as flat pairs of cut vertex ids, smaller id first, so edge e sits at
    /// positions 2e and 2e+1.
    /// </summary>
    static List< int > cachedEdges = new List<int>( CUT_EDGES_SIZE );
    /// <summary>
    /// For each cut edge, the ids of other cut edges sharing one of its endpoints; filled only when
    /// concaveMesh is set.
    /// </summary>
    static List< int >[] edgesConnectivity = new List<int>[ CUT_EDGES_SIZE/2 ];
    /// <summary>
    /// Slot k lists the cut vertices joined to cut vertex k; the lists persist between calls and
    /// only slots below verticesNewConnectivityIt belong to this call.
    /// </summary>
    static List< int >[] verticesNewConnectivity = new List<int>[ BUFFER_SIZE ];
    static int verticesNewConnectivityIt = 0;

    /// <summary>
    /// Positions in the index list, not vertex indices, of the current triangle's corners on each
    /// side; the split code rebuilds corner numbers from these positions.
    /// </summary>
    static List< int > verticesSideA = new List<int>( BUFFER_SIZE );
    static List< int > verticesSideB = new List<int>( BUFFER_SIZE );
    /// <summary>
    /// Translated indices of the current triangle, used only when it lies wholly on one side.
    /// </summary>
    static int[] currentIndices = new int[ 3 ];

    /// <summary>
    /// Mean position of each hull's edge endpoints; a hull merged away keeps its old centre, but
    /// its weight drops to zero.
    /// </summary>
    static List< Vector3 > hullCenters = new List< Vector3 >( HULLS_SIZE );
    /// <summary>
    /// Weight of each hull centre, two per edge walked, used when hulls are merged by weighted
    /// mean.
    /// </summary>
    static List<int> hullCenterEdgeCounts = new List<int>( HULLS_SIZE );
    /// <summary>
    /// Parent links between hulls: a hull whose entry equals its own index is a root, otherwise it
    /// points to the hull it was merged into.
    /// </summary>
    static List< int > hullCenterIds = new List<int>( HULLS_SIZE );

    /// <summary>
    /// Hull id of each cut edge, -1 while not yet walked.
    /// </summary>
    static List<int> visitedEdges = new List<int>( CUT_EDGES_SIZE );
    static List<int> currentEdges = new List<int>( CUT_EDGES_SIZE );
    /// <summary>
    /// Edges queued during one hull walk; the next edge is whichever the set enumerates first.
    /// </summary>
    static HashSet<int> connectedEdges = new HashSet<int>();

    /// <summary>
    /// Every cut segment as two points in creation order, duplicates kept, oriented per triangle
    /// for the cap winding; verticesCutToCutIndex holds the matching cut vertex ids.
    /// </summary>
    static List< Vector3 > verticesCut = new List<Vector3>( 4096 );
    static List< int > verticesCutToCutIndex = new List<int>( 4096 );

    static Vector3 zero = new Vector3( 0.0f, 0.0f, 0.0f );

    /// <summary>
    /// Planes y = 0 and x = 0 through the origin, used to compare how far apart two points are in
    /// XZ against YZ.
    /// </summary>
    static Plane horizontalPlane = new Plane( new Vector3(0.0f, 1.0f, 0.0f ), zero );
    static Plane verticalPlane = new Plane( new Vector3(1.0f, 0.0f, 0.0f ), zero );



    /// <summary>
    /// Rounds each component down to a multiple of 0.01 so nearby cut points compare equal; (1.237,
    /// -0.001, 2.0) becomes (1.23, -0.01, 2.0), since Floor goes toward negative infinity.
    /// </summary>
    public static Vector3 ReduceVectorPrecission( Vector3 vector ){
        return new Vector3( Mathf.Floor(vector.x * 100.0f) * 0.01f, Mathf.Floor(vector.y * 100.0f) * 0.01f, Mathf.Floor(vector.z * 100.0f) * 0.01f );
    }

    /// <summary>
    /// Solves start + t·dir on the plane with t = n·(P − start) / n·dir. For plane y = 0, start
    /// (0,−1,0) and end (0,3,0), t = 1/4 and the result is (0,0,0). SliceMesh only passes endpoints
    /// on opposite sides, which keeps the divisor nonzero.
    /// </summary>
    public static Vector3 IntersectSegment( Plane plane, Vector3 start, Vector3 end )
	{
		Vector3 dir   = end - start;
		Vector3 pointInPlane = GetPointInPlane( plane );
		float distanceAlongNormal = Vector3.Dot( plane.normal, ( pointInPlane - start ) );
		float dirAlongNormal      = Vector3.Dot( plane.normal, dir );
		
		return start + ( distanceAlongNormal / dirAlongNormal ) * dir;
	}

	/// <summary>
	/// The plane point nearest the origin, used as a fixed reference point by Project and
	/// IntersectSegment.
	/// </summary>
	public static Vector3 GetPointInPlane( Plane plane )
	{
		return plane.ClosestPointOnPlane( Vector3.zero );
	}

	/// <summary>
	/// Orthogonal projection onto the plane: subtracts the normal times the point's signed
	/// distance; for y = 0, (2,5,1) maps to (2,0,1).
	/// </summary>
	public static Vector3 Project( Plane plane, Vector3 point )
    {
        Vector3 rel = point - GetPointInPlane( plane );
        float distance = Vector3.Dot( rel, plane.normal );
        return point - distance * plane.normal;
    }

    /// <summary>
    /// True when a and b are farther apart with y dropped than with x dropped. For a (0,0,0) and b
    /// (3,1,0), XZ gives 9 against 1 in YZ, so the result is true. SliceMesh uses it to pick the UV
    /// projection plane and axes.
    /// </summary>
    public static bool ComputeMostSignificantProjection( Vector3 a, Vector3 b )
    {
        Vector3 hp0 = Project( horizontalPlane, a );
        Vector3 hp1 = Project( horizontalPlane, b );

        Vector3 vp0 = Project( verticalPlane, a );
        Vector3 vp1 = Project( verticalPlane, b );

        return ( hp0 - hp1 ).sqrMagnitude > ( vp1 - vp0 ).sqrMagnitude;
    }

    /// <summary>
    /// Maps a point into 0..1 coordinates inside the bounds. The first value comes from z; the
    /// second comes from x reversed when horizontal, otherwise from y. flipOrientation swaps them,
    /// and both are then clamped. With min (0,0,0), size (2,4,10) and v (0.5,1,5), horizontal gives
    /// (0.5, 0.75). The axes read need a nonzero size.
    /// </summary>
    public static Vector2 NormalizeToBounds( Vector3 v, Bounds b, bool horizontal, bool flipOrientation )
    {
        float sn = (v.z - b.min.z) / b.size.z;
        float st;

        if( horizontal )
        {
            st = 1.0f - (v.x - b.min.x) / b.size.x;
        } else {
            st = (v.y - b.min.y) / b.size.y;
        }

        if( flipOrientation )
        {
            float u = st;
            st = sn;
            sn = u;
        }

        sn = Mathf.Clamp01( sn );
        st = Mathf.Clamp01( st );
        
        return new Vector2( sn, st );
    }


    /// <summary>
    /// Calls to this method are removed at compile time unless GAME_DEBUG is defined.
    /// </summary>
    [Conditional("GAME_DEBUG")]
    static void PrintTime( string message ) {        
    }

    static void CheckNan( Vector3 vertex, string message = null )
    {
    }

    /// <summary>
    /// Returns the index and vertex counts written to sliceA and sliceB, plus the cap centre.
    /// vertices, UVs, normals and vertexColor are parallel per-vertex lists; indices is read in
    /// threes, and any remainder is ignored. min, max, offset and tilling only shape cap UVs.
    /// concaveMesh turns on hull grouping, so each separate outline of the cut gets its own centre.
    /// </summary>
    public static MeshSlicerOutput SliceMesh
        ( List< Vector3 > vertices, List< int > indices, List< Vector2 > UVs, List< Vector3 > normals, List<Color32> vertexColor
        , Vector3 sliceStart, Vector3 sliceEnd, bool horizontal, bool flipOrientation
        , Vector3 min, Vector3 max 
        , Vector2 offset, Vector2 tilling
        , bool fillInCenter = true, bool offsetCenter = false, float offsetPushSign = 0.0f
        , bool concaveMesh = false
        )
        
    {
        // Starts false and is set only inside a branch that already needs it true, so the logging
        // and drawing blocks below run only if this value is changed here.
        bool debugBreak = false;

        // One-time allocation of the per-slot lists; later calls clear slots as they reuse them.
        if( ! _initVars )
        {
            _initVars = true;
            for( int ietmp = 0; ietmp < verticesNewConnectivity.Length; ietmp++ )
            {
                verticesNewConnectivity[ ietmp ] = new List<int>( HULLS_SIZE );
            }
            for( int ietmp = 0; ietmp < edgesConnectivity.Length; ietmp++ )
            {
                edgesConnectivity[ ietmp ] = new List<int>( 20 );
            }
        }

        int verticesCount = vertices.Count;
        int indicesCount = indices.Count;

        Vector3 tangent = sliceEnd - sliceStart;
        Bounds bounds = new Bounds();
        bounds.min = min;
        bounds.max = max;
        bounds.size = max - min;


        // Rewinds both output groups so this call's vertices and triangles start from their
        // beginning.
        sliceA.ResetIterators();
        sliceB.ResetIterators();


        int nTriangles = indicesCount / 3;


        // The normal is the tangent turned 90 degrees in XY, with z carried over; a cut from
        // (0,0,0) to (1,0,0) gives normal (0,1,0), the plane y = 0, and points above it go to
        // sliceA.
        Vector3 planeNormal = new Vector3( -tangent.y, tangent.x, tangent.z );
        Plane plane = new Plane( planeNormal, sliceStart );


        verticesCut.Clear();
        verticesCutToCutIndex.Clear();


        //temp vars
        Vector3 zero = new Vector3( 0.0f, 0.0f, 0.0f );
        Vector3 centerCutSides = zero;


        vertexTranslation.Clear();
        for( int _i = 0; _i < verticesCount; _i++ )
        {
            vertexTranslation.Add(  -1 );
        }


        cachedCutVertices.Clear();
        cachedCutHullCenter.Clear();
        cachedEdges.Clear();

        verticesNewConnectivityIt = 0;

        // flagW0 aborts the slice on a bad index; flagW1 records a cut vertex with more than two
        // neighbours.
        bool flagW0 = false;
        bool flagW1 = false;

//slice algorithm
        for( int n = 0; n < nTriangles; n++ ) // for each triangle
        {
            verticesSideA.Clear();
            verticesSideB.Clear();
            int nIntersectionVertices = 0;


            // Index-list position where the first crossing edge starts; it tells which crossing
            // landed first in intersectionVertices.
            int firstCutVertex = -1;
            for( int l = 0; l < 3; l++ )
            {
                int i = n * 3 + l;
                int i0 = indices[i];
                int i1 = indices[ n * 3 + ( l + 1 ) % 3 ];


                // A negative index, or an i1 above vertices.Count, stops the loop and makes the
                // slice return with every count zero.
                if( i0 < 0 || i1 < 0 || i1 > verticesCount )
                {
                    flagW0 = true;
                    break;
                }
                bool side0 = plane.GetSide( vertices[i0] );
                bool side1 = plane.GetSide( vertices[i1] );

                SliceGroup sliceSide = side0 ? sliceA : sliceB;
                
                // Each corner is copied once, to the group on its side, when first met; later
                // triangles reuse the stored index.
                if( vertexTranslation[ i0 ] == -1 )
                    vertexTranslation[ i0 ] = sliceSide.AddVertexWithUVAndNormal( vertices[i0], UVs[i0], normals[i0], vertexColor[i0] );
                
                currentIndices[l] = vertexTranslation[ i0 ];

                if( side0 )
                    verticesSideA.Add( i );
                else
                    verticesSideB.Add( i );

                // Endpoints on different sides mean this edge crosses the plane; crossings are
                // stored in the order their edges are visited.
                if( side0 != side1 ) // there is an intersection
                {
                    Vector3 p = IntersectSegment( plane, vertices[i0], vertices[i1] );
                    intersectionVertices[ nIntersectionVertices ] = p;
                    nIntersectionVertices++;

                    if( firstCutVertex == -1 )
                        firstCutVertex = i;
                }
            } // iterate 3 edges

            // The groups keep whatever was already added, but all returned counts are zero.
            if( flagW0 )
            {
                outputData.indicesACount = 0;
                outputData.indicesBCount = 0;
                outputData.verticesACount = 0;
                outputData.verticesBCount = 0;
                return outputData;
            }

            // One corner alone on a side means the triangle is split; otherwise all three corners
            // share a side.
            if( verticesSideA.Count == 1 || verticesSideB.Count == 1 )
            {
                bool aIsOne = verticesSideA.Count == 1;
                int isolatedSide = aIsOne ? verticesSideA[0] : verticesSideB[0];
                // Rebuilds the other two corners from the lone corner's position: v0 becomes the
                // previous corner and v1 the next. For isolatedSide 7: t0 = 6, v0 = (1+2)%3 = 0
                // and v1 = 3−0−7+6 = 2, giving 6 and 8.
                int t0 = 3 * ( isolatedSide / 3 );
                int v0 = ( isolatedSide % 3 + 2 )%3;
                int v1 = 3 - v0 - isolatedSide + t0;
                v0 += t0;
                v1 += t0;

                // i0 is the previous corner, i1 the next and i2 the lone one; d0 is the length of
                // lone→next and d1 of previous→lone.
                int i0 = indices[ v0 ];
                int i1 = indices[ v1 ];
                int i2 = indices[ isolatedSide ];

                Vector3 v00 = vertices[i0];
                Vector3 v01 = vertices[i2];
                Vector3 v02 = vertices[i1];

                Vector3 v10 = intersectionVertices[0];
                Vector3 v11 = intersectionVertices[1];

                float d0 = Vector3.Distance( v02, v01 );
                float d1 = Vector3.Distance( v01, v00 );
                
                float t1;
                float t2;

                Vector2 uv0, uv1;
                Vector3 tg0, tg1;
                Color32 p0c, p1c;

                // side gets the lone corner's small triangle, intersectionSide the remaining quad.
                SliceGroup side, intersectionSide;
                if( aIsOne )
                {
                    side = sliceA;
                    intersectionSide = sliceB;
                } else {
                    side = sliceB;
                    intersectionSide = sliceA;
                }
                int[] intersections = side.intersections;
                int[] intersections1 = intersectionSide.intersections;

                int translation0 = vertexTranslation[ i0 ];
                int translation1 = vertexTranslation[ i1 ];
                int translation2 = vertexTranslation[ i2 ];

                // The lone corner's outgoing edge is crossed first only when it is the triangle's
                // first corner. Then v10 lies on lone→next and v11 on previous→lone; the else
                // branch has them the other way round. t1 and t2 are the fractions from the
                // neighbouring corner toward the lone corner.
                if( firstCutVertex == isolatedSide )
                {
                    t1 = ( v10 - v02 ).magnitude / d0;
                    t2 = ( v11 - v00 ).magnitude / d1;

                    uv0 = UVs[ i1 ];
                    uv1 = UVs[ i0 ];

                    tg0 = normals[ i1 ];
                    tg1 = normals[ i0 ];

                    p0c = vertexColor[ i1 ];
                    p1c = vertexColor[ i0 ];

                } else {
                    t1 = ( v10 - v00 ).magnitude / d1;
                    t2 = ( v11 - v02 ).magnitude / d0;

                    uv0 = UVs[ i0 ];
                    uv1 = UVs[ i1 ];
     
                    tg0 = normals[ i0 ];
                    tg1 = normals[ i1 ];

                    p0c = vertexColor[ i0 ];
                    p1c = vertexColor[ i1 ];     
                }

                // Values at v10 use t1 and values at v11 use t2; the variable suffixes do not
                // follow the point names, so match them by the t used.
                Vector2 uv21 = UVs[ i2 ];
                Vector2 uv20 = Vector2.LerpUnclamped(uv0, uv21, t1);
                Vector2 uv22 = Vector2.LerpUnclamped(uv1, uv21, t2);

                Vector3 tg21 = normals[ i2 ];
                Vector3 tg22 = Vector3.LerpUnclamped( tg0, tg21, t1 );
                Vector3 tg20 = Vector3.LerpUnclamped( tg1, tg21, t2 );

                Color32 p21c = vertexColor[ i2 ];
                Color32 p22c = Color32.LerpUnclamped( p0c, p21c, t1 );
                Color32 p20c = Color32.LerpUnclamped( p1c, p21c, t2 );


                // Each group gets its own copies of both crossing points with the same
                // interpolated attributes, and the indices are kept in that group's intersections
                // array for the triangles below.
                sliceA.intersections[0] = sliceA.AddCutVertexWithUVAndNormal(v10, uv20, tg22, p22c );
                sliceA.intersections[1] = sliceA.AddCutVertexWithUVAndNormal(v11, uv22, tg20, p20c );


                //=====================================================

                Vector3 rv0 = ReduceVectorPrecission(v10);
                // Crossings are matched to earlier ones by rounded position, so a point shared by
                // neighbouring triangles becomes one cut vertex; the scan stops once both are
                // found.
                Vector3 rv1 = ReduceVectorPrecission(v11);
                
                int cachedV0 = -1;
                int cachedV1 = -1;
                for( int cv = 0; cv < cachedCutVertices.Count && (cachedV0 == -1 || cachedV1 == -1); cv++ )
                {
                    Vector3 cv0 = ReduceVectorPrecission(cachedCutVertices[cv]);
                    if( cv0.x == rv0.x && cv0.y == rv0.y && cv0.z == rv0.z )
                        { cachedV0 = cv; }
                    else if( cv0.x == rv1.x && cv0.y == rv1.y && cv0.z == rv1.z )
                        { cachedV1 = cv; }            
                }

                // An unmatched point becomes a new cut vertex with no hull yet; ids are handed out
                // in order.
                if( cachedV0 == -1 )
                {
                    cachedV0 = cachedCutVertices.Count;
                    cachedCutVertices.Add( v10 );
                    cachedCutHullCenter.Add( -1 );
                }
                if( cachedV1 == -1 )
                {
                    cachedV1 = cachedCutVertices.Count;
                    cachedCutVertices.Add( v11 );
                    cachedCutHullCenter.Add( -1 );
                }

                // Sorting the pair makes the edge key direction-free, so a segment produced by two
                // triangles is stored once.
                int c0, c1;
                if( cachedV0 < cachedV1 ) {
                    c0 = cachedV0; c1 = cachedV1;
                } else {
                    c0 = cachedV1; c1 = cachedV0;
                }

                int cachedIndex = -1;
                for( int edgeIt = 0; edgeIt < cachedEdges.Count && cachedIndex == -1; edgeIt+=2 )
                {
                    if( cachedEdges[ edgeIt ] == c0 && cachedEdges[ edgeIt + 1] == c1 )
                    {
                        cachedIndex = edgeIt;
                    }
                }

                if( cachedIndex == -1 )
                {
                    cachedEdges.Add( c0 );
                    cachedEdges.Add( c1 );
                }


                // A new cut vertex id always equals verticesNewConnectivityIt, because each new
                // vertex claims its slot in the same step it is created; an existing vertex gains
                // the neighbour only if it is not listed yet.
                if( c0 >= verticesNewConnectivityIt )
                {
                    List<int> incudingList = verticesNewConnectivity[ verticesNewConnectivityIt ];
                    incudingList.Clear();
                    incudingList.Add( c1 );
                    verticesNewConnectivityIt++;
                } else {
                    bool found = false;
                    for( int itex = 0; itex < verticesNewConnectivity[ c0 ].Count && ! found; itex++ )
                    {
                        if( verticesNewConnectivity[ c0 ][ itex ] == c1 )
                        { found = true; }
                    }
                    if( ! found )
                    {
                        verticesNewConnectivity[ c0 ].Add( c1 );
                        if( verticesNewConnectivity[ c0 ].Count > 2 )
                        {
                            flagW1 = true;
                        }
                    }
                }
                // Same update for the other endpoint, keeping adjacency symmetric.
                if( c1 >= verticesNewConnectivityIt )
                {
                    List<int> incudingList = verticesNewConnectivity[ verticesNewConnectivityIt ];
                    incudingList.Clear();
                    incudingList.Add( c0 );
                    verticesNewConnectivityIt++;
                } else {
                    bool found = false;
                    for( int itex = 0; itex < verticesNewConnectivity[ c1 ].Count && ! found; itex++ )
                    {
                        if( verticesNewConnectivity[ c1 ][ itex ] == c0 )
                        { found = true; }
                    }
                    if( ! found )
                    {
                        verticesNewConnectivity[ c1 ].Add( c0 );
                        if( verticesNewConnectivity[ c1 ].Count > 2 )
                            flagW1 = true;
                    }
                }


                sliceB.intersections[0] = sliceB.AddCutVertexWithUVAndNormal(v10, uv20, tg22, p22c);
                sliceB.intersections[1] = sliceB.AddCutVertexWithUVAndNormal(v11, uv22, tg20, p20c);


                
                // With X0 and X1 the crossing points, both branches keep the original triangle's
                // corner order, so the faces still point the same way. Branch one builds previous,
                // X1, next and X0, next, X1; branch two builds previous, X0, next and X0, X1,
                // next.
                if( firstCutVertex == isolatedSide )
                {
                    intersectionSide.AddTriangle( translation0, intersections1[1], translation1 );
                    intersectionSide.AddTriangle( intersections1[0], translation1, intersections1[1] );
                    side.AddTriangle( intersections[0], intersections[1], translation2 );

                } else {
                    intersectionSide.AddTriangle( translation0, intersections1[0], translation1 );
                    intersectionSide.AddTriangle( intersections1[0], intersections1[1], translation1 );
                                        
                    side.AddTriangle( intersections[0], translation2, intersections[1] );
                }

                // Sum of all crossing points, duplicates included; it is averaged into the cap
                // centre when no hulls are built.
                centerCutSides += v10;
                centerCutSides += v11;

                
                // mult is negative when exactly one of "first crossing not on the lone corner's
                // outgoing edge" and "lone corner in sliceA" holds; the stored segment direction
                // sets the winding of its cap triangle.
                int mult = ( ( firstCutVertex != isolatedSide ) ? -1 : 1 ) * ( aIsOne ? -1 : 1);
                if( mult < 0 )
                {
                    verticesCut.Add( v10 );
                    verticesCut.Add( v11 );
                    verticesCutToCutIndex.Add( c0 );
                    verticesCutToCutIndex.Add( c1 );
                } else {
                    verticesCut.Add( v11 );
                    verticesCut.Add( v10 );
                    verticesCutToCutIndex.Add( c1 );
                    verticesCutToCutIndex.Add( c0 );
                }
            }
            else
            {
                // No split: all three corners are on one side, and the translated indices form the
                // triangle as is.
                SliceGroup side = ( verticesSideA.Count == 3 ) ? sliceA : sliceB;
                side.AddTriangle( currentIndices );
            }
        } //=================================================================

        // Cap pass: builds triangles that close the cut on both groups, with transparent black
        // vertex colour.
        if( fillInCenter )
        {
            currentEdges.Clear();
            hullCenters.Clear();
            hullCenterEdgeCounts.Clear();
            hullCenterIds.Clear();


            Color32 color0 = new Color32( 0, 0, 0, 0 );
            //fill hole on Center

            int unvisitedEdges = cachedEdges.Count / 2;


            // Hull grouping runs only for concave meshes; without it there are no hulls and every
            // cap triangle uses the single overall centre.
            bool calculateConnectivity = concaveMesh;
            if( calculateConnectivity )
            {
                // For each edge, collects every other edge sharing an endpoint. Both endpoints are
                // checked by swapping c0 and c1, and each neighbour pair is looked up under its
                // sorted key. With edges 0 (0,1) and 1 (1,2), edge 0 gets {1}.
                for( int ed = 0; ed < cachedEdges.Count; ed+=2 )
                {
                    currentEdges.Clear();
                    int c0 = cachedEdges[ed];
                    int c1 = cachedEdges[ed+1];
                    for( int i = 0; i != 2; i++ )
                    {
                        for( int vnc = 0; vnc < verticesNewConnectivity[ c0 ].Count; vnc++ )
                        {
                            if( verticesNewConnectivity[ c0 ][ vnc ] != c1 )
                            {
                                int ini, end;
                                if( c0 < verticesNewConnectivity[ c0 ][ vnc ] )
                                {
                                    ini = c0;
                                    end = verticesNewConnectivity[ c0 ][ vnc ];
                                } else {
                                    ini = verticesNewConnectivity[ c0 ][ vnc ];
                                    end = c0;
                                }
   
                                int cachedIndex = -1;
                                for( int edgeIt = 0; edgeIt < cachedEdges.Count; edgeIt+=2 )
                                {
                                    if( cachedEdges[ edgeIt ] == ini && cachedEdges[ edgeIt + 1] == end )
                                    {
                                        cachedIndex = edgeIt;
                                        break;
                                    }
                                }
                                if( cachedIndex != -1 )
                                {
                                    currentEdges.Add( cachedIndex / 2 );
                                }
                            }
                        }

                        int tmp = c1; c1 = c0; c0 = tmp;
                    }

                    // Edges past the array size get no neighbour list and are walked as one-edge
                    // hulls.
                    if( ed / 2 < edgesConnectivity.Length )
                    {
                        List<int> edgeConnectivityToEdge = edgesConnectivity[ ed / 2 ];
                        edgeConnectivityToEdge.Clear();
                        edgeConnectivityToEdge.AddRange( currentEdges );
                    }
                }


    //now Create concave center

                visitedEdges.Clear();

                for( int ve = 0; ve < unvisitedEdges; ve++ )
                    visitedEdges.Add( -1 );

                bool found = true;

                int edge = 0;

                connectedEdges.Clear();

                // Each round starts from the first unvisited edge at or after the previous start
                // and walks outward from it, giving one hull per round.
                while( unvisitedEdges > 0 && found )
                {
                    int it = edge;
                    found = false;

                    for( ; it < cachedEdges.Count * 0.5f; it++ )
                        if( visitedEdges[ it ] == -1 )
                        {
                            edge = it;
                            found = true;
                            break;
                        }
                    if( found )
                    {
                        Vector3 accHullCenter = new Vector3( 0.0f, 0.0f, 0.0f );
                        int edgesInHull = 0;
                        int newHullId = hullCenters.Count;
                        hullCenterIds.Add( newHullId );


                        connectedEdges.Clear();
                        int next;

                        do
                        {
                            // One step queues at most one unvisited, unqueued neighbour and marks
                            // the current edge with the hull id. It also adds both endpoints to
                            // the centre sum and gives any endpoint without a hull this one. A
                            // neighbour not queued becomes its own hull in a later round, and the
                            // merge passes rejoin it.
                            next = -1;
                        
                            if( it < edgesConnectivity.Length )
                            {
                                for( int ic = 0; ic < edgesConnectivity[ it ].Count; ic++ )
                                {
                                    int connectedEdge = edgesConnectivity[ it ][ ic ];
                                    if( visitedEdges[ connectedEdge ] == -1 && ! connectedEdges.Contains( connectedEdge ) )
                                    {
                                        connectedEdges.Add( connectedEdge );
                                        break;
                                    }
                                }
                            }

                            if( it < visitedEdges.Count )
                            {
                                visitedEdges[ it ] = newHullId;
                            }
                            edgesInHull++;
                            unvisitedEdges--;

                            int cachedV0 = cachedEdges[it * 2];
                            int cachedV1 = cachedEdges[it * 2 + 1];

                            accHullCenter += cachedCutVertices[ cachedV0 ];
                            accHullCenter += cachedCutVertices[ cachedV1 ];

                            if( cachedCutHullCenter[ cachedV0 ] == -1 )
                                cachedCutHullCenter[ cachedV0 ] = newHullId;
                            if( cachedCutHullCenter[ cachedV1 ] == -1 )
                                cachedCutHullCenter[ cachedV1 ] = newHullId;



                            // Takes any queued edge as the next one; the walk ends when the queue
                            // is empty.
                            if( connectedEdges.Count > 0 )
                            {
                                var enumeratorTmp = connectedEdges.GetEnumerator();
                                enumeratorTmp.MoveNext();
                                next = enumeratorTmp.Current;
                                connectedEdges.Remove( next );
                                enumeratorTmp.Dispose();
                            }
                            it = next;
                        } while( next != -1 );


                        // Each edge gave two endpoints, so the divisor counts points: chain
                        // (A,B),(B,C) gives (A + 2B + C) / 4 with weight 4.
                        edgesInHull *= 2;
                        hullCenters.Add( new Vector3( accHullCenter.x / edgesInHull,
                                                    accHullCenter.y / edgesInHull, 
                                                    accHullCenter.z / edgesInHull )
                                        );
                        hullCenterEdgeCounts.Add( edgesInHull );
                    }
                }

//combine hull centers

                if( hullCenters.Count > 1 )
                {
                    // Joins hulls that have cut vertices within about 0.045 of each other (squared
                    // distance below 0.002), stopping once one hull remains.
                    for( int remainingHulls = hullCenters.Count, i0 = 0; i0 < cachedCutVertices.Count && remainingHulls > 1; i0++ )
                    {
                        for( int i1 = i0+1; i1 < cachedCutVertices.Count && remainingHulls > 1; i1++ )
                        {
                            float distance = Vector3.SqrMagnitude( cachedCutVertices[ i0 ] - cachedCutVertices[ i1 ] );
                            if( debugBreak )
                            {
                                Debug.Log( " vert " + i0 + "(" + hullCenterIds[ cachedCutHullCenter[i0] ] + ") and " + i1 + "(" + hullCenterIds[ cachedCutHullCenter[i1] ] + ") has distance " + distance );
                            }

                            if( distance < 0.002f )
                            {
                                // Hull ids are looked up one link deep, and the higher id is
                                // merged into the lower by weighted mean. Centre (0,0,0) with
                                // weight 4 and centre (1,0,0) with weight 2 give (1/3, 0, 0) with
                                // weight 6; the merged hull's weight becomes 0.
                                int index0 = hullCenterIds[ cachedCutHullCenter[ i0 ] ];
                                int index1 = hullCenterIds[ cachedCutHullCenter[ i1 ] ];

                                if( index0 != index1 )
                                {
                                    remainingHulls--;
                                    int biggerId = index1;
                                    if( index1 < index0 )
                                    { biggerId = index0; index0 = index1; }

                                    Vector3 newHullCenter = hullCenters[ index0 ] * hullCenterEdgeCounts[ index0 ];
                                    newHullCenter += hullCenters[ biggerId ] * hullCenterEdgeCounts[ biggerId ];
                                    hullCenters[ index0 ] = newHullCenter / ( hullCenterEdgeCounts[ index0 ] + hullCenterEdgeCounts[ biggerId ] );
                                    hullCenterEdgeCounts[ index0 ] += hullCenterEdgeCounts[ biggerId ];
                                    hullCenterEdgeCounts[ biggerId ] = 0;
                                    hullCenterIds[ biggerId ] = index0;
                                }

                            }
                        }
                    }

                    // Second pass: an edge whose endpoints were given different hulls joins those
                    // hulls the same way.
                    for( int ea = 0; ea < cachedEdges.Count; ea+=2 )
                    {
                        int firstHullId = hullCenterIds[ cachedCutHullCenter[ cachedEdges[ ea ] ] ];
                        int secondHullId = hullCenterIds[ cachedCutHullCenter[ cachedEdges[ ea + 1 ] ] ];

                        if( firstHullId != secondHullId )
                        {
                            if( debugBreak )
                            {
                                Debug.Log( "Found discordance between " + secondHullId + " and " + firstHullId);
                            }
                            int secondIndex = secondHullId;
                            if( secondHullId < firstHullId )
                            { secondIndex = firstHullId; firstHullId = secondHullId; }
                            
                            Vector3 newHullCenter = hullCenters[ firstHullId ] * hullCenterEdgeCounts[ firstHullId ];
                            newHullCenter += hullCenters[ secondIndex ] * hullCenterEdgeCounts[ secondIndex ];
                            hullCenters[ firstHullId ] = newHullCenter / ( hullCenterEdgeCounts[ firstHullId ] + hullCenterEdgeCounts[ secondIndex ] );
                            hullCenterEdgeCounts[ firstHullId ] += hullCenterEdgeCounts[ secondIndex ];
                            hullCenterEdgeCounts[ secondIndex ] = 0;
                            hullCenterIds[ secondIndex ] = firstHullId;
                        }
                    }
                    // Debug only: counts hulls that are still their own root.
                    if( debugBreak )
                    {
                        int matchId = 0;

                        string currrent = string.Empty;
                        for( int i = 0; i < hullCenterIds.Count; i++ )
                        {
                            currrent = currrent + hullCenterIds[i] + " ";
                            if( i == hullCenterIds[i] )
                                matchId++;
                        }
                        Debug.Log( matchId + " : " + currrent );
                        if( matchId >= 2 )
                        {
                            Debug.Break();
                            debugBreak = true;
                        }
                    }
                }
            }


            // Debug only: draws cut vertices as shaded rays and cut edges coloured by hull.
            if( debugBreak )
            {
                for( int cv = 0; cv < cachedCutVertices.Count; cv++ )
                {
                    float pct = cv / (cachedCutVertices.Count - 1.0f);
                    Vector3 toff = new Vector3( 0.0f, 0.0f, -2.0f );
                    Color colorlerp = Color.Lerp( Color.black, Color.white, pct );
                    Debug.DrawRay( cachedCutVertices[cv] + toff, ( cv % 2 == 0 ? Vector3.forward : Vector3.back ) * Mathf.Lerp( 0.10f, 1.00f, pct ), colorlerp );
                }


                for( int e = 0; e < cachedEdges.Count / 2; e++ )
                {
                    Debug.DrawLine( cachedCutVertices[ cachedEdges[ e*2+ 0 ] ], cachedCutVertices[ cachedEdges[ e*2 + 1 ] ], Color.yellow );
                    if( visitedEdges[e] != -1 )
                    {
                        int hullId = hullCenterIds[ visitedEdges[e] ];
                        Vector3 toff = new Vector3( 0.0f, 0.0f, ( (1 + hullId) * 0.15f ) );
                        Color colorlerp = Color.Lerp( Color.red, Color.green, hullId / 4.0f );
                        Debug.DrawLine( cachedCutVertices[ cachedEdges[ e*2+ 0 ] ] + toff, cachedCutVertices[ cachedEdges[ e*2 + 1 ] ] + toff, colorlerp );
                    } else {
                        Debug.Log( "Found edge with -1" );
                        Vector3 toff = new Vector3( 0.0f, 0.0f, visitedEdges[e] );
                        Color colorlerp = Color.cyan;
                        Debug.DrawLine( cachedCutVertices[ cachedEdges[ e*2+ 0 ] ] + toff, cachedCutVertices[ cachedEdges[ e*2 + 1 ] ] + toff, colorlerp );
                    }
                }
            }


            int nVertsCut = verticesCut.Count;

            Vector3 planeCenterProject = new Vector3( 0.0f, 1.0f, 0.0f );
            Vector3 planeCenterProject2 = new Vector3( 1.0f, 0.0f, 0.0f );


            Plane hPlane = new Plane( planeCenterProject, zero );


            // Picks y = 0 or x = 0 as the UV plane; the projection only zeroes the axis
            // NormalizeToBounds ignores in the matching mode, y when horizontal and x otherwise.
            bool mostSignificantProjection = ComputeMostSignificantProjection(  GetPointInPlane(plane), tangent );
            Plane hxPlane = mostSignificantProjection ? new Plane( planeCenterProject, zero ) : new Plane( planeCenterProject2, zero );


            // With hulls, the overall centre is their weighted mean, and merged-away hulls weigh
            // zero; without hulls it is the plain mean of all crossing points.
            if( hullCenters.Count > 0 )
            {
                centerCutSides *= 0.0f;
                int hullPointsTotal = 0;
                for( int hcc = 0; hcc < hullCenters.Count; hcc++ )
                {
                    centerCutSides += hullCenters[ hcc ] * hullCenterEdgeCounts[ hcc ];
                    hullPointsTotal += hullCenterEdgeCounts[ hcc ];
                }

                centerCutSides /= hullPointsTotal;
            } else {

                centerCutSides.x /= nVertsCut;
                centerCutSides.y /= nVertsCut;
                centerCutSides.z /= nVertsCut;
            }

            // Cap centre vertex index per hull in each group; only root hulls get one.
            int[] cache_sliceA_c_indices = new int[ hullCenters.Count ];
            int[] cache_sliceB_c_indices = new int[ hullCenters.Count ];

            Vector3 _normal = planeNormal.normalized;
            
            Vector3 off0, off1;
            // offsetCenter moves sliceA's cap vertices 0.0025 along the normal and sliceB's the
            // same amount against it.
            if( offsetCenter ) {
                off0 = _normal * 0.0025f;
                off1 = -_normal * 0.0025f;
            } else {
                off0 = Vector3.zero;
                off1 = Vector3.zero;
            }
            // Centre vertices also move by offsetPushSign × 0.05, along the normal for sliceA and
            // against it for sliceB; 0 leaves the caps flat.
            Vector3 pushCenterNormalP = _normal * ( offsetPushSign * 0.05f );
            Vector3 pushCenterNormalN = -pushCenterNormalP;

            for( int hcc = 0; hcc < hullCenters.Count; hcc++ )
            {
                // For root hulls only, a centre vertex goes into each group with normal
                // −planeNormal in sliceA and planeNormal in sliceB, and UV = offset + tilling ×
                // normalized position.
                if( hullCenterIds[ hcc ] == hcc )
                {
                    Vector3 hullCenterAssign = hullCenters[ hcc ];
                    Vector2 uvhullCenter = NormalizeToBounds( Project( hxPlane, hullCenterAssign ), bounds, mostSignificantProjection, flipOrientation );
                    Vector2 uvHull = new Vector2( offset.x + ( tilling.x ) * uvhullCenter.x, offset.y + ( tilling.y ) * uvhullCenter.y );

                    
                    cache_sliceA_c_indices[ hcc ] = sliceA.AddVertexWithUVAndNormal( hullCenterAssign + off0 + pushCenterNormalP, uvHull, -planeNormal, color0 );
                    cache_sliceB_c_indices[ hcc ] = sliceB.AddVertexWithUVAndNormal( hullCenterAssign + off1 + pushCenterNormalN, uvHull, planeNormal, color0 );
                }
            }

            // The overall centre is always added to both groups; segments without a valid hull fan
            // to it.
            Vector2 uvCenter = NormalizeToBounds( Project( hxPlane, centerCutSides ), bounds, mostSignificantProjection, flipOrientation );
            Vector2 uvCenterOffset = new Vector2( offset.x + ( tilling.x ) * uvCenter.x, offset.y + ( tilling.y ) * uvCenter.y );
            
            int c_sliceA_index = sliceA.AddVertexWithUVAndNormal( centerCutSides + off0 + pushCenterNormalP, uvCenterOffset, -planeNormal, color0 );
            int c_sliceB_index = sliceB.AddVertexWithUVAndNormal( centerCutSides + off1 + pushCenterNormalN, uvCenterOffset, planeNormal, color0 );


//redo indices
            //Redo indices for non convex meshes

            if( verticesCut.Count > 0 )
            {
                // One fan triangle per cut segment on each side, with UVs taken from the rounded
                // endpoints.
                for( int edgeVertex = 0; edgeVertex < verticesCut.Count; edgeVertex += 2 )
                {
                    Vector3 edgeVertex0 = verticesCut[ edgeVertex ];
                    Vector3 rev0 = ReduceVectorPrecission(edgeVertex0);

                    Vector3 edgeVertex1 = verticesCut[ edgeVertex+1 ];
                    Vector3 rev1 = ReduceVectorPrecission(edgeVertex1);

                    //find hull
                    int cachedVertex = -1;
                    // For concave meshes, finds the first cut vertex matching either rounded
                    // endpoint and follows hull links to the root, leaving cachedVertex as a root
                    // hull id or -1.
                    if( calculateConnectivity )
                    {
                        for( int cv = 0; cv < cachedCutVertices.Count && cachedVertex == -1; cv++ )
                        {
                            Vector3 cv0 = ReduceVectorPrecission(cachedCutVertices[cv]);
                            if( cv0.x == rev0.x && cv0.y == rev0.y && cv0.z == rev0.z )
                            { cachedVertex = cv; }
                            else if( cv0.x == rev1.x && cv0.y == rev1.y && cv0.z == rev1.z )
                            { cachedVertex = cv; }
                        }
                    }
                    if( cachedVertex != -1 )
                    {
                        int c0 = cachedCutHullCenter[ cachedVertex ];
                        while( c0 != hullCenterIds[ c0 ] ) { c0 = hullCenterIds[ c0 ]; }
                        cachedVertex = c0;
                    }
                    Vector2 uvV0 = NormalizeToBounds( Project( hxPlane, rev0 ), bounds, mostSignificantProjection, flipOrientation );
                    Vector2 uvOffset0 = new Vector2( offset.x + ( tilling.x ) * uvV0.x, offset.y + ( tilling.y ) * uvV0.y );

                    Vector2 uvV1 = NormalizeToBounds( Project( hxPlane, rev1 ), bounds, mostSignificantProjection, flipOrientation );
                    Vector2 uvOffset1 = new Vector2( offset.x + ( tilling.x ) * uvV1.x, offset.y + ( tilling.y ) * uvV1.y );

                    // Adds the endpoints to sliceA and a triangle ordered centre, v1, v0. The
                    // centre is the hull's, or the overall one when there is no valid hull. It
                    // then writes cap UV, normal and colour at both endpoint indices.
                    if( sliceA.verticesIt > 0 )
                    {                
                        int vert0Index, vert1Index;
                        if( offsetCenter )
                        {
                            vert0Index = sliceA.AddVertexCaching( edgeVertex0 + off0 );
                            vert1Index = sliceA.AddVertexCaching( edgeVertex1 + off0 );
                        } else {
                            vert0Index = sliceA.AddVertexCaching( edgeVertex0 );
                            vert1Index = sliceA.AddVertexCaching( edgeVertex1 );
                        }

                        if( cachedVertex >= cache_sliceA_c_indices.Length )
                        {
                            cachedVertex = -1;
                        }

                        sliceA.AddTriangle( cachedVertex == -1? c_sliceA_index : cache_sliceA_c_indices[ cachedVertex ] , vert1Index, vert0Index );
                        sliceA.AddUVAt( uvOffset0, vert0Index );
                        sliceA.AddNormalAt( -planeNormal, vert0Index );
                        sliceA.AddColorAt( color0, vert0Index );

                        sliceA.AddUVAt( uvOffset1, vert1Index );
                        sliceA.AddNormalAt( -planeNormal, vert1Index );
                        sliceA.AddColorAt( color0, vert1Index );
                    }


                    // sliceB uses the order centre, v0, v1 and the opposite normal, so its cap
                    // faces the other way.
                    if( sliceB.verticesIt > 0 )
                    {
                        int vert0Index, vert1Index;
                        if( offsetCenter )
                        {
                            vert0Index = sliceB.AddVertexCaching( edgeVertex0 + off1 );
                            vert1Index = sliceB.AddVertexCaching( edgeVertex1 + off1 );
                        } else {

                            vert0Index = sliceB.AddVertexCaching( edgeVertex0 );
                            vert1Index = sliceB.AddVertexCaching( edgeVertex1 );
                        }

                        if( cachedVertex >= cache_sliceB_c_indices.Length )
                        {
                            cachedVertex = -1;
                        }

                        sliceB.AddTriangle( cachedVertex == -1? c_sliceB_index : cache_sliceB_c_indices[ cachedVertex ], vert0Index, vert1Index );

                        sliceB.AddUVAt( uvOffset0, vert0Index );  
                        sliceB.AddNormalAt( planeNormal, vert0Index );
                        sliceB.AddColorAt( color0, vert0Index );
                        
                        sliceB.AddUVAt( uvOffset1, vert1Index );
                        sliceB.AddNormalAt( planeNormal, vert1Index );
                        sliceB.AddColorAt( color0, vert1Index );
                    }
                }
            }
        }

        // Counts say how much of sliceA and sliceB this call filled. Without capping,
        // centerCutSides still holds the unaveraged sum of crossing points from the split loop.
        outputData.indicesACount = sliceA.indicesIt;
        outputData.indicesBCount = sliceB.indicesIt;
        outputData.verticesACount = sliceA.verticesIt;
        outputData.verticesBCount = sliceB.verticesIt;
        outputData.hullCenterX = centerCutSides.x;
        outputData.hullCenterY = centerCutSides.y;
        outputData.hullCenterZ = centerCutSides.z;


        return outputData;
    }
}
