/*
 * Lets an object report an integer blueprint ID through one method.
 */
using UnityEngine;

public interface IAutomaticBlueprint
{
	int GetBlueprintID();
}
