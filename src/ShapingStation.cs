/*
 * Routes food creation, dragging, touches and tray returns to the shaper tool's machine and
 * extruder.
 */
using UnityEngine;

public class ShapingStation : Station 
{
	ShaperTool shaperTool;

	public override void LateSetup ()
	{
		base.LateSetup ();
		// The tool is fetched in LateSetup; only OnFoodCreate checks it for null.
		shaperTool = RootBehaviour<Game>.Instance.toolManager.ToolTypeToTool(ToolType.ShaperTool) as ShaperTool;
	}

	public override void OnFoodCreate (Food food) 
	{
		base.OnFoodCreate (food);

		if (shaperTool != null)
			shaperTool.shapeMachine.CheckPiecesToReturnToTray ();
	}

	/// <summary>
	/// Food the machine is holding is released from suction instead of going through the base
	/// handling.
	/// </summary>
	public override FoodInstance TryGettingDraggedFood(FoodInstance foodInstance)
	{
		if(shaperTool.shapeMachine.HasFood(foodInstance))
		{
			return shaperTool.shapeMachine.ReleaseSuctionedFood(false);
		}

		return base.TryGettingDraggedFood (foodInstance);
	}

	public override bool InterceptTouch (STTouch touch)
	{
		return shaperTool.shapeMachineExtruder.ButtonsIntersectsRay(touch.ToRay());
	}

	public override void OnMoveSceneFoodToTray ()
	{
		shaperTool.ReleaseSuctionedFood();
	}
}
