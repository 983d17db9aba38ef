/*
 * Food effects with None first, so a default value carries no effect.
 */
using UnityEngine;

public enum FoodEffect
{
	None,
	Spicy,
	Sour,
	Salt,
	Warm,
	Burnt,
	Toxic
}
