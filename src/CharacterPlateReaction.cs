/*
 * Plate reactions; None is -1, so an uninitialized value reads as Empty, not None.
 */
using UnityEngine;

public enum CharacterPlateReaction
{
	None = -1,
	Empty,
	Unsure,
	Indiffrent,
	Happy
}
