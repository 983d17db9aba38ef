/*
 * Cooking state; None is 0 and Fried is 1, so default means uncooked.
 */
using UnityEngine;

public enum FoodCookingState
{
	None = 0,
	Fried
}
