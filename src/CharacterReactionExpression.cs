/*
 * Reaction sizes numbered 0 to 2, so they can be compared numerically, Big being largest.
 */
using UnityEngine;

public enum CharacterReactionExpression
{
	None = 0,
	Small = 1,
	Big = 2,
}
