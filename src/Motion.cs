/*
 * Touch motions: four swipe directions and a tap, with None as 0.
 */
using UnityEngine;

public enum Motion
{
	None,
	SwipeLeft,
	SwipeRight,
	SwipeUp,
	SwipeDown,
	Tap
}
