/*
 * Holds the shape assets and returns the one whose shape type matches a request.
 */
using UnityEngine;
using UnityEngine.UI;


[CreateAssetMenu( fileName = "FoodExtrusionShapeHub",menuName = "Extrusion/Food Extrusion Shape Hub" )]
public class FoodExtrusionShapeInfoHub : ScriptableObject
{
	public FoodExtrusionShapeInfo[] blueprints;

	public FoodExtrusionShapeInfo GetShape( FoodExtrusionFoodShapeType shapeType )
	{
		// With duplicate types, the earliest entry wins.
		for( int n = 0; n < blueprints.Length; n++ ){
			FoodExtrusionShapeInfo blueprint = blueprints[ n ];

			if( blueprint.shapeType == shapeType ){
				return blueprint;
			}
		}

		// Unmatched types fall back to the first blueprint.
		return blueprints[ 0 ];
	}
}
