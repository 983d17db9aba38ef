/*
 * Food feel kinds; Normal is 0 and therefore the default.
 */
using UnityEngine;

public enum FoodFeel
{
	Normal,
	Bouncy,
	Hard
}
