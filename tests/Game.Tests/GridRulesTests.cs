/*
 * Tests the plating station's food grid. Each test loads the restaurant, selects the presentation
 * station, makes plated foods from one food blueprint and places them in cell stacks by index,
 * then checks the stacks. One test moves a food from one cell to another; the other checks a stack
 * at or past the plating tool's limit.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class GridRulesTests
{
    static PlatingStation LoadPlatingStation()
    {
        GameRunner.Load("Restaurant");
        GameRunner.Frames(2);
        Game game = RootBehaviour<Game>.Instance;
        game.stationManager.Select(StationType.PlatePresentation, false);
        GameRunner.Frames(2);
        return game.stationManager.GetStation(StationType.PlatePresentation) as PlatingStation;
    }

    static List<PlatingFood> PlatedFoods(int count)
    {
        FoodManager foodManager = RootBehaviour<Game>.Instance.foodManager;
        // Passing true also finds inactive loaders.
        FoodBlueprint blueprint = Object.FindObjectsOfType<FoodLoader>(true)[0].foodBlueprint;
        return Enumerable.Range(0, count).Select(i => foodManager.PassFoodToPlating(foodManager.CreateFood(blueprint, true))).ToList();
    }

    [Fact]
    public void AFoodAddedToAnOccupiedCellGoesOnTopAndLeavesItsOldCell()
    {
        FoodGrid grid = LoadPlatingStation().mainFoodGrid;
        List<PlatingFood> foods = PlatedFoods(2);

        grid.AddToCellStack(foods[0], 12);
        grid.AddToCellStack(foods[1], 7);
        // foods[1] leaves cell 7 for cell 12, where it goes above foods[0]: cell 12 holds [foods0,
        // foods1], cell 7 is empty, and one cell has food.
        grid.AddToCellStack(foods[1], 12);

        Assert.Equal(foods, grid.gridCells[12].platingFoodStack);
        Assert.Empty(grid.gridCells[7].platingFoodStack);
        Assert.Equal(1, grid.GridCellsWithFoodCount());
    }

    // A stack at the limit stays; one more and its bottom food goes back to the tray.
    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void AStackOverTheLimitPassesItsBottomFoodToTheTray(int overLimit)
    {
        PlatingStation station = LoadPlatingStation();
        FoodGrid grid = station.mainFoodGrid;
        List<PlatingFood> foods = PlatedFoods(PlatingTool.MaxFoodInStack + overLimit);
        foreach (PlatingFood food in foods)
        {
            grid.AddToCellStack(food, 12);
        }

        station.platingTool.TryPassBottomInStackToTray(grid.gridCells[12]);

        // With overLimit 1 the stack holds MaxFoodInStack + 1 foods, so foods[0] leaves the stack
        // and gains a tray food. With 0 the stack stays whole.
        Assert.Equal(foods.Skip(overLimit), grid.gridCells[12].platingFoodStack);
        Assert.Equal(overLimit == 1, foods[0].foodInstance.trayFood != null);
    }
}
