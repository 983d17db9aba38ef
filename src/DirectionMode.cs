/*
 * Three ways of supplying a direction; Vector3 is 0 and the default.
 */
using UnityEngine;

public enum DirectionMode
{
	Vector3,
	Transform,
	Predefined
}
