/*
 * Serializable pair of a food type and a preference; a default row holds None with Love.
 */
using UnityEngine;

[System.Serializable]
public struct FoodPreferenceRow
{
	public FoodType foodType;
	public FoodPreferenceValue preferenceValue;
}
