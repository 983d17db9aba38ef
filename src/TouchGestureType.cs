/*
 * Touch gesture kinds; None is 0, then Horizontal, Vertical, Circular.
 */
using UnityEngine;

public enum TouchGestureType
{
	None,
	Horizontal,
	Vertical,
	Circular
}
