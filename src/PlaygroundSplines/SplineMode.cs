/*
 * Spline point source: raw Vector3 values or Transforms; Vector3 is the default.
 */
using UnityEngine;

namespace PlaygroundSplines
{
	public enum SplineMode
	{
		Vector3,
		Transform
	}
}
