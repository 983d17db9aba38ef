/*
 * Moves the plating tool's food onto the presentation plate released by the plating station, then
 * splits it into a queue of food stacks for serving. DoPointOfNoReturnPlateTransfer fills the
 * plate's grid, builds the stacks through PrepareFoodStacks, and then clears the tool. Consumers
 * take stacks from the front with GetFoodStack or GetPlatingFoodStack. Setup and LateSetup must
 * both run before a transfer, because the transfer uses the station and tool they cache. The plate
 * then passes through three states: on the belt after the transfer, marked fully delivered, and
 * handed out once by GetPresentationPlate.
 */
using System.Collections.Generic;
using UnityEngine;

public class Meal : MasterBehaviour
{
	/// <summary>
	/// Pairs one stack of plated foods with the plate it came from. RemoveParent acts only on the
	/// first food, so an empty list throws.
	/// </summary>
	public class FoodStack
	{
		public List<PlatingFood> platingFoodStack;

		public PresentationPlate presentationPlate;

		public void RemoveParent()
		{
			platingFoodStack[0].RemoveParent();
		}
	}

	[Header("References")]
	public ConveyorBelt conveyorBelt;

	private StationManager _stationManager;

	private PlatingStation _platingStation;

	private FoodGrid _plateFoodGrid;

	private FoodManager _foodManager;

	private ToolManager _toolManager;

	private PlatingTool _platingTool;

	private ServingStation _servingStation;

	private PresentationPlate _presentationPlateOnConveyorBelt;

	private PresentationPlate _fullyDeliveredPresentationPlate;

	/// <summary>
	/// Created by PrepareFoodStacks and null until the first transfer. FoodJump and FoodBounce loop
	/// over it without a null check, so they must run after a transfer.
	/// </summary>
	private List<FoodStack> _deliveredFoodStacks;

	public override void Setup()
	{
		base.Setup();
		_stationManager = Game.Instance.stationManager;
		_foodManager = Game.Instance.foodManager;
		_toolManager = Game.Instance.toolManager;
		_platingStation = _stationManager.GetStation(StationType.PlatePresentation) as PlatingStation;
		_servingStation = _stationManager.GetStation(StationType.Serving) as ServingStation;
	}

	public override void LateSetup()
	{
		// Yields null if the tool registered for Plating is not a PlatingTool.
		_platingTool = _toolManager.ToolTypeToTool(ToolType.Plating) as PlatingTool;
	}

	public PresentationPlate DoPointOfNoReturnPlateTransfer()
	{
		_presentationPlateOnConveyorBelt = _platingStation.plateSwitching.ReleaseCurrentPresentationPlate();
		_plateFoodGrid = _presentationPlateOnConveyorBelt.foodGrid;
		// The grid must be filled before PrepareFoodStacks reads it, and the tool is cleared only
		// after the stacks are built.
		_plateFoodGrid.TransferFoodFromGrid(_platingTool.GetMainFoodGrid());
		PrepareFoodStacks();
		_platingTool.ClearPlatingFoodsOnPlate();
		_platingTool.ClearStickersOnPlate();
		// Counts transfers per plate index.
		Tracking.TrackedPlates[_presentationPlateOnConveyorBelt.index]++;
		return _presentationPlateOnConveyorBelt;
	}

	public void ClearMeal()
	{
		if (_deliveredFoodStacks == null)
		{
			return;
		}
		_deliveredFoodStacks.Clear();
	}

	private void PrepareFoodStacks()
	{
		Character activeCharacter = Game.Instance.characterManager.GetActiveCharacter();
		Vector3 position = _plateFoodGrid.gridTransform.position;
		// Combines the grid's x and y with the character's z, so the closest-food search runs in
		// the character's depth plane.
		Vector3 searchPosition = new Vector3(position.x, position.y, activeCharacter.transform.position.z);
		// The count is taken once, before stacks are pulled out. Each pass takes at most one
		// stack, and empty results are skipped, so there can be fewer stacks than cells.
		int cellsWithFoodCount = _plateFoodGrid.GridCellsWithFoodCount();
		if (_deliveredFoodStacks == null)
		{
			_deliveredFoodStacks = new List<FoodStack>();
		}
		for (int i = 0; i < cellsWithFoodCount; i++)
		{
			List<PlatingFood> closestFoodsFromFirstAvailableStack = _plateFoodGrid.GetClosestFoodsFromFirstAvailableStack(searchPosition, true);
			if (closestFoodsFromFirstAvailableStack == null || closestFoodsFromFirstAvailableStack.Count <= 0)
			{
				continue;
			}
			FoodStack foodStack = new FoodStack();
			foodStack.platingFoodStack = closestFoodsFromFirstAvailableStack;
			foodStack.presentationPlate = _presentationPlateOnConveyorBelt;
			Transform instanceTransform = foodStack.presentationPlate.instanceTransform;
			for (int j = 0; j < foodStack.platingFoodStack.Count; j++)
			{
				PlatingFood platingFood = foodStack.platingFoodStack[j];
				if (platingFood != null)
				{
					// Marks each food as delivered, stops its rendering and ties its shadow to the
					// plate instance.
					platingFood.isDeliveredToServing = true;
					platingFood.EndRendering();
					platingFood.SetShadowDynamicPlane(instanceTransform);
				}
			}
			_deliveredFoodStacks.Add(foodStack);
		}
		// The grid is destroyed only after every stack has been pulled from it.
		_plateFoodGrid.DestroyGrid();
	}

	public FoodStack GetFoodStack(bool removeParent = true)
	{
		if (_deliveredFoodStacks == null || _deliveredFoodStacks.Count == 0)
		{
			return null;
		}
		// Stacks come out first in, first out, in the order they were extracted.
		FoodStack foodStack = _deliveredFoodStacks[0];
		_deliveredFoodStacks.RemoveAt(0);
		if (removeParent)
		{
			foodStack.RemoveParent();
		}
		return foodStack;
	}

	public List<PlatingFood> GetPlatingFoodStack()
	{
		FoodStack foodStack = GetFoodStack();
		if (foodStack != null)
		{
			return foodStack.platingFoodStack;
		}
		// Returns an empty list rather than null when no stacks remain.
		return new List<PlatingFood>();
	}

	public int GetFoodCount()
	{
		if (_deliveredFoodStacks == null)
		{
			return 0;
		}
		return _deliveredFoodStacks.Count;
	}

	public void FoodJump()
	{
		AnimationCurve platingStackJumpAmountCurve = Game.Instance.animationCurveHub.plating.platingStackJumpAmountCurve;
		for (int i = 0; i < _deliveredFoodStacks.Count; i++)
		{
			FoodStack foodStack = _deliveredFoodStacks[i];
			int count = foodStack.platingFoodStack.Count;
			for (int j = 0; j < count; j++)
			{
				PlatingFood platingFood = foodStack.platingFoodStack[j];
				// With 4 foods, j = 0..3 gives curve times 0, 0.25, 0.5 and 0.75, and delays 1,
				// 1.2, 1.4 and 1.6. Higher foods therefore jump later, each by the curve value
				// times 0.2.
				float time = (float)j * 1f / (float)count;
				float jumpAmount = platingStackJumpAmountCurve.Evaluate(time) * 0.2f;
				float jumpDelay = 1f + (float)j * 1f / (float)count * 0.8f;
				platingFood.JumpUp(jumpAmount, jumpDelay);
			}
		}
	}

	public void FoodBounce()
	{
		for (int i = 0; i < _deliveredFoodStacks.Count; i++)
		{
			FoodStack foodStack = _deliveredFoodStacks[i];
			int count = foodStack.platingFoodStack.Count;
			for (int j = count - 1; j > -1; j--)
			{
				PlatingFood platingFood = foodStack.platingFoodStack[j];
				// Runs from the top of the stack down. With 4 foods the factor goes from 0.85 at j
				// = 3 up to 1 at j = 0.
				float bounceFactor = 1f - (float)j * 1f / (float)count * 0.2f;
				platingFood.BounceImpact(0.5f, bounceFactor);
			}
		}
	}

	public void SetFullyDeliveredPresentationPlate()
	{
		_fullyDeliveredPresentationPlate = _presentationPlateOnConveyorBelt;
		// Saves the renderer bounds as they are at this moment.
		_fullyDeliveredPresentationPlate.instanceRendererBounds = _fullyDeliveredPresentationPlate.instanceRenderer.bounds;
	}

	public void SetFinalDeliveredPresentationPlate()
	{
		// Clears only the belt reference; the fully delivered plate stays until
		// GetPresentationPlate takes it.
		_presentationPlateOnConveyorBelt = null;
	}

	public PresentationPlate GetPresentationPlate(bool clearPlate = false)
	{
		// Hands the plate out once; a second call returns null.
		PresentationPlate fullyDeliveredPresentationPlate = _fullyDeliveredPresentationPlate;
		_fullyDeliveredPresentationPlate = null;
		return fullyDeliveredPresentationPlate;
	}

	public bool ServingHasPresentationPlate()
	{
		return !(_fullyDeliveredPresentationPlate == null);
	}

	public bool IsMoving()
	{
		return conveyorBelt.IsMoving();
	}

	public List<FoodStack> GetAllDeliveredFoodStacks()
	{
		// Returns the live list, not a copy; it is null before the first transfer.
		return _deliveredFoodStacks;
	}
}
