/*
 * Kinds of value a mutable setting can hold; Int is 0 and the default.
 */
using UnityEngine;

public enum MutableValueType
{
	Int,
	Float,
	AnimationCurve,
	RandomBetweenNumbers
}
