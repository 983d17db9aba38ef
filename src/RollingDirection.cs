/*
 * Rolling direction with signed values: Clockwise 1, CouterClockwise -1, None 0.
 */
using UnityEngine;

public enum RollingDirection
{
	None = 0,
	Clockwise = 1,
	CouterClockwise = -1
}
