using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Must be implemented by all roll shapes
/// </summary>
public interface IRollShape
{
	/// <summary>
	/// All public properties must be set bfore  Init is called.
	/// Use this method to initiate the variables that you're gonna need
	/// </summary>
	void Init();

	/// <summary>
	/// Returns the completion rate of the shape based on roll data and ingredients lists
	/// </summary>
	/// <param name="rollingData">Data about the touch made by the player</param>
	float GetCompletionRate(RollingDataContainer rollingData);


	/// <summary>
	/// Call to find the completion rate of a roll with non liquid ingredients
	/// </summary>
	/// <param name="rollingData">Data about the touch made by the player</param>
	/// <param name="localPos">Touch position relative to the roll</param>
	float GetCompletionRate(RollingDataContainer rollingData, Vector3 localPos);

	/// <summary>
	/// Returns the end position of a roll according to the given info.
	/// </summary>
	/// <param name="rollingData">Data about the touch made by the player</param>
	/// <param name="localPos">Touch position relative to the roll</param>
	Vector3 GetEndPos(RollingDataContainer rollingData, Vector3 localPos);

	/// <summary>
	/// Gets called when the player first touches on the HotRoll
	/// </summary>
	/// <param name="rollingData">Data about the touch made by the player</param>
	/// <param name="ingredients">Ingredinete list to determine the required size of the roll</param>
	/// <param name="localRollPos">Touch position relative to the roll</param>
	void RollStart(RollingDataContainer rollingData, List<RollIngredient> ingredients, List<RollingPressurePoint> pressurePoints, Vector3 localRollPos);

	/// <summary>
	/// Called for each movement the player makes while still touching
	/// </summary>
	/// <param name="rollingData">Data about the touch made by the player</param>
	/// /// <param name="ingredients">Ingredinete list to determine the required size of the roll</param>
	/// <param name="pressurePoints">List of points to apply bending pressure</param>
	/// <param name="localRollPos">Touch position relative to the roll</param>
	void RollTouchUpdate(RollingDataContainer rollingData, List<RollIngredient> ingredients, List<RollingPressurePoint> pressurePoints, Vector3 localRollPos);

	/// <summary>
	/// Called inside "Update" after the player ends the touch and till the roll is fully done rolling. Return false after roll is completed, otherwise return true
	/// </summary>
	/// <param name="rollingData">Data about the touch made by the player</param>
	/// <param name="ingredients">Ingredinete list to determine the required size of the roll</param>
	/// /// <param name="pressurePoints">List of points to apply bending pressure</param>
	/// <param name="deltaTime">Deltra time to match the speed of the rolling to the main loop</param>
	bool RollCompletingUpdate(RollingDataContainer rollingData, List<RollIngredient> ingredients, List<RollingPressurePoint> pressurePoints, float deltaTime);

	/// <summary>
	/// Called inside "Update" after roll if the food is not ready to be rolled and the player released the touch in the middle. Return false after roll is completed, otherwise return true
	/// </summary>
	/// <param name="rollingData">Data about the touch made by the player</param>
	/// /// <param name="ingredients">Ingredinete list to determine the required size of the roll</param>
	/// /// <param name="pressurePoints">List of points to apply bending pressure</param>
	/// <param name="deltaTime">Deltra time to match the speed of the rolling animation to the main loop</param>
	bool RollRollbackUpdate(RollingDataContainer rollingData, List<RollIngredient> ingredients, List<RollingPressurePoint> pressurePoints, float deltaTime);

	/// <summary>
	/// Called after Completing roll is done and before the ingredients are cooked. Here we return the offset value by which the heat gradient will be evaluated inside hotplate.
	/// </summary>
	/// <param name="rollingData">Data about the touch made by the player</param>
	/// <param name="ingredients">Ingredinete list to determine the required size of the roll</param>
	Vector3 Bake(RollingDataContainer rollingData, List<RollIngredient> ingredients);

	/// <summary>
	/// Resets the roll the original mesh
	/// </summary>
	/// <param name="rollingData">Data about the touch made by the player</param>
	/// <param name="ingredients">Ingredinete list to determine the required size of the roll</param>
	void Reset(RollingDataContainer rollingData, List<RollIngredient> ingredients);
}
