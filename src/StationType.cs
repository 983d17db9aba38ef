/*
 * Station kinds; None is 0 and every station counts up from 1.
 */
using UnityEngine;

public enum StationType
{
	None = 0,
	Door,
	Cutting,
	HotPlate,
	RollMat,
	PlatePresentation,
	Fridge,
	RiceShaping,
	Serving,
	FoodShaping,
	FoodPreparation
}
