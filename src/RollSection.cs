/*
 * Serializable section of a roll: an extrusion shape type plus its food blueprints.
 */
using System;
using UnityEngine;

[Serializable]
public class RollSection
{
	[Header("Shape")]
	public FoodExtrusionFoodShapeType shapeType;

	[Header("Food pieces")]
	public FoodBlueprint[] foods;
}
