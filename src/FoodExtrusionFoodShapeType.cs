/*
 * Extrusion shapes; None is 0, and Default is a separate member at the end (9).
 */
using UnityEngine;

public enum FoodExtrusionFoodShapeType
{
	None = 0,
	Cross,
	Heart,
	Long,
	Round,
	Square,
	Triangle,
	HalfRing,
	Star,
	Default
}
