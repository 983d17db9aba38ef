/*
 * Preference levels from Love to Toxic; Love is 0, so it is the default.
 */
using UnityEngine;

public enum FoodPreferenceValue
{
	Love,
	Like,
	Neutral,
	DontLike,
	WontEat,
	Toxic
}
