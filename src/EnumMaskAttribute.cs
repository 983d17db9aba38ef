using System;
using UnityEngine;

/// <summary>
/// Marks an int field as a set of values of enumType: bit i stands for the enum value i.
/// </summary>
public class EnumMaskAttribute : PropertyAttribute
{
	public EnumMaskAttribute(Type enumType)
	{
	}

	public static bool EnumInMaskedAttribute(int enumValue, int mask)
	{
		return (mask & (1 << enumValue)) != 0;
	}
}
