/*
 * Property attribute carrying parallel arrays of names and integer values.
 */
using UnityEngine;

public class IntListAttribute : PropertyAttribute
{
	public string[] Names;
	public int[] Values;

	public IntListAttribute(string[] names, int[] values)
	{
		Names = names;
		Values = values;
	}
}
