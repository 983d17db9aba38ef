/*
 * Physical food reaction; None is -1, so a default value is Spicy rather than None.
 */
using UnityEngine;

public enum CharacterFoodPhysicallReaction
{
	None = -1,
	Spicy
}
