/*
 * Contract for taste assets: rate a meal's plate, pick its bite stack, and react to that stack.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class CharacterTastePreferenceBase : ScriptableObject
{
    public abstract CharacterPlateReaction GetPlateReaction(Meal meal);
    public abstract List<PlatingFood> GetFoodStack(Meal meal);
    public abstract CharacterFoodReactions GetReactions(List<PlatingFood> foodStack);
}
