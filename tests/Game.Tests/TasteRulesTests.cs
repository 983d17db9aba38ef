/*
 * Checks how a taste preference built in code judges foods from the Restaurant scene. Each test
 * loads the scene, makes foods from the blueprints on the scene's food loaders, passes them to
 * plating and adds Spicy or Toxic amounts to single foods. A whole plate is judged through the
 * plating station's meal, while a bite is judged from a plain list of plated foods. The last test
 * calls the reaction check twice on one stack to see that it leaves the stack as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class TasteRulesTests
{
    const float SpicyLimit = 5f;

    // TUNA loved, SALMON liked, SHRIMP disliked, CUCUMBER won't eat, AVOCADO toxic, others neutral.
    // One limit per FoodEffect in enum order: Spicy at 5, the rest at the maximum.
    static CharacterTastePreference Taste()
    {
        CharacterTastePreference taste = ScriptableObject.CreateInstance<CharacterTastePreference>();
        taste.foodPreferences = new List<FoodPreferenceRow>
        {
            new FoodPreferenceRow { foodType = FoodType.TUNA, preferenceValue = FoodPreferenceValue.Love },
            new FoodPreferenceRow { foodType = FoodType.SALMON, preferenceValue = FoodPreferenceValue.Like },
            new FoodPreferenceRow { foodType = FoodType.SHRIMP, preferenceValue = FoodPreferenceValue.DontLike },
            new FoodPreferenceRow { foodType = FoodType.CUCUMBER, preferenceValue = FoodPreferenceValue.WontEat },
            new FoodPreferenceRow { foodType = FoodType.AVOCADO, preferenceValue = FoodPreferenceValue.Toxic },
        };
        taste.foodAffectanceLimits = new List<FoodAffectance>();
        // Enum.GetValues yields every FoodEffect, so the list has exactly one limit per effect, in
        // declaration order.
        foreach (FoodEffect effect in Enum.GetValues(typeof(FoodEffect)))
        {
            // Only Spicy gets a low limit, so no other effect can reach its limit in these tests
            // unless an amount is set to the maximum itself.
            float limit = effect == FoodEffect.Spicy ? SpicyLimit : FoodAffectance.FOOD_AFFECTANCE_MAX;
            taste.foodAffectanceLimits.Add(new FoodAffectance { foodEffect = effect, amount = limit });
        }
        return taste;
    }

    static Game LoadRestaurant()
    {
        GameRunner.Load("Restaurant");
        // Two frames pass before the Game instance is read.
        GameRunner.Frames(2);
        return RootBehaviour<Game>.Instance;
    }

    static FoodBlueprint Blueprint(FoodType type)
    {
        // Inactive loaders count too; First throws if no loader in the scene holds a blueprint of
        // this type.
        return UnityEngine.Object.FindObjectsOfType<FoodLoader>(true).First(l => l.foodBlueprint.Type == type).foodBlueprint;
    }

    // A whole food from the fridge's blueprint, passed to the plating station as the food manager does.
    static PlatingFood Plated(Game game, FoodType type)
    {
        return game.foodManager.PassFoodToPlating(game.foodManager.CreateFood(Blueprint(type), true));
    }

    [Theory]
    [InlineData(CharacterPlateReaction.Empty, 0f)]
    [InlineData(CharacterPlateReaction.Happy, 0f, FoodType.TUNA, FoodType.SALMON, FoodType.CARROT)]
    [InlineData(CharacterPlateReaction.Indiffrent, 0f, FoodType.TUNA, FoodType.CARROT, FoodType.OCTOPUS)]
    [InlineData(CharacterPlateReaction.Unsure, 0f, FoodType.CUCUMBER, FoodType.AVOCADO, FoodType.CARROT)]
    // Liked enough for Happy, but the first food's spice sits exactly at the limit: 1 of 3 over the limit.
    [InlineData(CharacterPlateReaction.Unsure, SpicyLimit, FoodType.TUNA, FoodType.SALMON, FoodType.TUNA)]
    public void PlateReactionFollowsTheDeliveredFoods(CharacterPlateReaction expected, float firstSpice, params FoodType[] types)
    {
        Game game = LoadRestaurant();
        PlatingStation station = game.stationManager.GetStation(StationType.PlatePresentation) as PlatingStation;
        // The plating station is selected before any food is made, so the foods are passed to a
        // station that is already active.
        game.stationManager.Select(StationType.PlatePresentation, false);
        List<PlatingFood> foods = types.Select(t => Plated(game, t)).ToList();
        // With no foods there is nothing to wait for and no transfer, and the untouched meal is
        // expected to read as Empty.
        if (foods.Count > 0)
        {
            // Only the first food gets spice; when firstSpice is 0 it has nothing added.
            foods[0].foodInstance.AddFoodEffect(FoodEffect.Spicy, firstSpice);
            // The transfer runs only once every food holds a grid cell, waiting up to 300 frames.
            Assert.True(GameRunner.Until(() => foods.All(f => f.foodGridCell != null), 300));
            station.meal.DoPointOfNoReturnPlateTransfer();
        }

        // A fresh preference is built for each check.
        Assert.Equal(expected, Taste().GetPlateReaction(station.meal));
    }

    [Theory]
    [InlineData(CharacterFoodNormalReaction.Love, 0f, FoodType.TUNA, FoodType.SALMON)]
    [InlineData(CharacterFoodNormalReaction.Like, 0f, FoodType.SALMON)]
    [InlineData(CharacterFoodNormalReaction.Dislike, 0f, FoodType.CUCUMBER)]
    [InlineData(CharacterFoodNormalReaction.Hate, 0f, FoodType.CUCUMBER, FoodType.AVOCADO)]
    // One unpleasant food against one liked one is a Hate only because the liked one is at its toxic limit.
    [InlineData(CharacterFoodNormalReaction.Hate, FoodAffectance.FOOD_AFFECTANCE_MAX, FoodType.CUCUMBER, FoodType.SALMON)]
    public void BiteReactionFollowsTheFoodsInTheStack(CharacterFoodNormalReaction expected, float lastToxic, params FoodType[] types)
    {
        Game game = LoadRestaurant();
        List<PlatingFood> stack = types.Select(t => Plated(game, t)).ToList();
        // Toxic goes on the last food only, so in the Hate case CUCUMBER plus SALMON at the
        // maximum gives SALMON's toxic amount its full limit.
        stack[stack.Count - 1].foodInstance.AddFoodEffect(FoodEffect.Toxic, lastToxic);

        Assert.Equal(expected, Taste().GetReactions(stack).normalReaction);
    }

    [Theory]
    [InlineData(CharacterFoodPhysicallReaction.None, 4f)]
    // The spice of a bite is summed over its foods; reaching the limit exactly is enough.
    [InlineData(CharacterFoodPhysicallReaction.Spicy, 2f, 3f)]
    public void SpicyReactionWhenTheBiteReachesTheSpicyLimit(CharacterFoodPhysicallReaction expected, params float[] spice)
    {
        Game game = LoadRestaurant();
        // CARROT has no row in the preference list, so the spice amounts alone decide the outcome.
        List<PlatingFood> stack = spice.Select(s => Plated(game, FoodType.CARROT)).ToList();
        // Worked case: 2 + 3 = 5 equals the limit of 5, so Spicy is expected, while a single 4
        // stays under it and gives None.
        for (int i = 0; i < spice.Length; i++)
        {
            stack[i].foodInstance.AddFoodEffect(FoodEffect.Spicy, spice[i]);
        }

        Assert.Equal(expected, Taste().GetReactions(stack).physicalReaction);
    }

    [Fact]
    public void ReactionsToTheSameStackDoNotChangeBetweenCalls()
    {
        Game game = LoadRestaurant();
        // The blueprint's whole-food Spicy value is set before the carrot is made from it.
        Blueprint(FoodType.CARROT).foodAffectanceWhole = new[] { new FoodAffectance { foodEffect = FoodEffect.Spicy, amount = 3f } };
        List<PlatingFood> stack = new List<PlatingFood> { Plated(game, FoodType.CARROT) };
        CharacterTastePreference taste = Taste();

        CharacterFoodReactions first = taste.GetReactions(stack);
        CharacterFoodReactions second = taste.GetReactions(stack);

        Assert.Equal(CharacterFoodPhysicallReaction.None, first.physicalReaction);
        Assert.Equal(first.physicalReaction, second.physicalReaction);
        // After two calls the food's own Spicy amount is still 0, so neither call wrote the
        // blueprint's 3 into the food.
        Assert.Equal(0f, stack[0].foodInstance.GetFoodAffectance(FoodEffect.Spicy));
    }
}
