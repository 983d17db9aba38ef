/*
 * Tool kinds; None is 0 and every tool counts up from 1.
 */
using UnityEngine;

public enum ToolType
{
	None = 0,
	Test,
	AccessoriesPlacer,
	Slicer,
	RiceShaper,
	RollTool,
	FoodSpawner,
	Serve,
	ShaperTool,
	Plating,
	FryingTool,
	Photo,
	Radio,
}
