using UnityEngine;

/// <summary>
/// Marks a Vector2 field as a range: x is the minimum and y the maximum, both within the limits.
/// </summary>
public class MinMaxRangeAttribute : PropertyAttribute
{
	public MinMaxRangeAttribute(float minLimit, float maxLimit)
	{
	}
}
