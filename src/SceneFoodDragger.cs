/*
 * Declares a FoodDragger subclass that adds no members of its own.
 */
using UnityEngine;

public class SceneFoodDragger : FoodDragger
{
}
