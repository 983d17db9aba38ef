/*
 * Bezier control point constraint modes; Aligned is 0 and the default.
 */
using UnityEngine;

namespace PlaygroundSplines
{
	public enum BezierControlPointMode
	{
		Aligned,
		Mirrored,
		Free
	}
}
