/*
 * Food like levels from Hate to Love; with None at -1, a default-initialized value reads as Hate.
 */
using UnityEngine;

public enum CharacterFoodNormalReaction
{
	None = -1,
	Hate,
	Dislike,
	Like,
	Love
}
