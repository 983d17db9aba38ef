/*
 * Super food reaction kinds; None is -1, so a zero default reads as Sunset.
 */
using UnityEngine;

public enum CharacterFoodSuperReaction
{
	None = -1,
	Sunset
}
