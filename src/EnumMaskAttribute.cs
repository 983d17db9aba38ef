using System;
using UnityEngine;

/// <summary>
/// Marks an int field as a set of values of enumType: bit i stands for the enum value i.
/// </summary>
public class EnumMaskAttribute : PropertyAttribute
{
	public Type enumType;

	public EnumMaskAttribute(Type enumType)
	{
		this.enumType = enumType;
	}

	public static bool EnumInMaskedAttribute(int enumValue, int mask)
	{
		return (mask & (1 << enumValue)) != 0;
	}
}
