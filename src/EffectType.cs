/*
 * Visual effect kinds, each pinned to an explicit number from 0 to 12, so stored values stay the
 * same if members are reordered.
 */
using UnityEngine;

public enum EffectType
{
	None = 0,
	SlicingToolFoodBits = 1,
	TrashCanThrowFood = 2,
	ShapeMachineSpawnFood = 3,
	ShapeMachineShredFood = 4,
	CharacterEatingFood = 5,
	FoodHeat = 6,
	FoodHeatOilBubbles = 7,
	CharacterEarSmoke = 8,
	CharacterSweat = 9,
	PhoneFlash = 10,
	FinishRollSmoke = 11,
	ShapeMachineNoFoodSmoke = 12
}
