/*
 * Taste asset whose reactions come from a few hard-coded food types and Random.value instead of
 * preference rows. Plate reactions are purely random, bite reactions combine type checks with a
 * coin flip, and a debug flag forces the super reaction.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class CharacterTastePreferencePlaceholder : CharacterTastePreferenceBase {

    [Header("Debug")]
    public bool debug_always_super;

    public override CharacterPlateReaction GetPlateReaction(Meal meal)
    {
        // Random.value lies in [0, 1]: above 0.6 gives Happy, above 0.2 Indiffrent and the rest
        // Unsure, roughly 40, 40 and 20 percent.
        float r = UnityEngine.Random.value;
        if (r > 0.6)
        {
            return CharacterPlateReaction.Happy;
        }
        else if (r > 0.2)
        {
            return CharacterPlateReaction.Indiffrent;
        }
        else
        {
            return CharacterPlateReaction.Unsure;
        }
    }

    public override List<PlatingFood> GetFoodStack(Meal meal)
    {
        return meal.GetPlatingFoodStack();
    }

    public override CharacterFoodReactions GetReactions(List<PlatingFood> foodStack)
    {
        // Combines the three checks below with the fixed values 2 and 1 for the remaining
        // constructor arguments.
        return new CharacterFoodReactions(GetFoodNormalReaction(foodStack), GetPhysicalReactions(foodStack), GetFoodSuperReaction(foodStack), 2f, 1f);
    }

    CharacterFoodNormalReaction GetFoodNormalReaction(List<PlatingFood> foodStack)
    {
        for (int i = 0; i < foodStack.Count; i++)
        {
            PlatingFood platFood = foodStack[i];
            FoodInstance foodInstance = platFood.foodInstance;
            // && binds tighter than ||, so the mesh check applies only to tuna: tuna still showing
            // its blueprint's DisplayMesh is hated, while trash or red chili is hated outright.
            if (
                 foodInstance.blueprint.Type == FoodType.TRASH ||
                 foodInstance.blueprint.Type == FoodType.RED_CHILI ||
                 foodInstance.blueprint.Type == FoodType.TUNA && foodInstance.displayMesh == foodInstance.blueprint.DisplayMesh
                )
            {
                return CharacterFoodNormalReaction.Hate;
            }
        }
        // With nothing hated, Love and Like are a coin flip.
        if (UnityEngine.Random.value > 0.5f)
        {
            return CharacterFoodNormalReaction.Love;
        }
        return CharacterFoodNormalReaction.Like;
    }

    CharacterFoodSuperReaction GetFoodSuperReaction(List<PlatingFood> foodStack)
    {
        if (debug_always_super)
        {
            return CharacterFoodSuperReaction.Sunset;
        }
        for (int i = 0; i < foodStack.Count; i++)
        {
            PlatingFood platFood = foodStack[i];
            FoodInstance foodInstance = platFood.foodInstance;
            // Any strawberry anywhere in the stack yields Sunset.
            if (foodInstance.blueprint.Type == FoodType.STRAWBERRY || debug_always_super)
            {
                return CharacterFoodSuperReaction.Sunset;
            }
        }
        return CharacterFoodSuperReaction.None;
    }

    CharacterFoodPhysicallReaction GetPhysicalReactions(List<PlatingFood> foodStack)
    {
        for (int i = 0; i < foodStack.Count; i++)
        {
            PlatingFood platFood = foodStack[i];
            FoodInstance foodInstance = platFood.foodInstance;
            if (foodInstance.blueprint.Type == FoodType.RED_CHILI)
            {
                return CharacterFoodPhysicallReaction.Spicy;
            }
        }
        return CharacterFoodPhysicallReaction.None;
    }

}
