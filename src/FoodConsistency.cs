/*
 * Food consistency kinds, Normal pinned to 0 so it is the default.
 */
using UnityEngine;

public enum FoodConsistency
{
	Normal = 0,
	Squishy,
	SuperSquishy,
	Hard,
	Soft,
	Sheet,
	Rough
}
