/*
 * Adjustable shape property keys; None is 0 and the default.
 */
using UnityEngine;

public enum ShapeProperty
{
	None,
	Girth,
	Twist,
	SpawnFullShape,
	ShapingMode,
	SpawnRice,
	ExtrudeShape,
	ExtrusionSpeed
}
