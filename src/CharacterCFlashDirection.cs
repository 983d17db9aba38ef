/*
 * Two directions, back and forward; back is 0, so it is the default.
 */
using UnityEngine;

public enum CharacterCFlashDirection
{
	back,
	forward
}
