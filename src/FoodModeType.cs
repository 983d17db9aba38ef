/*
 * Food mode choice; None is 0, separate from NonVegan and Vegan.
 */
using UnityEngine;

public enum FoodModeType
{
	None,
	NonVegan,
	Vegan
}
