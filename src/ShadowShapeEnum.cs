/*
 * Shadow shapes pinned to 0 through 4; None is 0, Default is 1.
 */
using UnityEngine;

public enum ShadowShapeEnum
{
	None = 0,
	Default = 1,
	Cube = 2,
	Cylinder = 3,
	Cone = 4
}
