/*
 * Per-character front end that forwards meal and bite queries to the assigned taste asset, with
 * fallbacks when none is set, and counts items eaten. Setup caches the serving station's plate
 * stack, which IsBelyFull reads, so Setup must run first.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class CharacterTasteReactions : SubComponent {

    [Header("Belly Limit (Debug")]
    public int bellyLimit = 30;
    public CharacterTastePreferenceBase characterTastePreference;

    PlateStack _plateStack;
    int _itemsInBelly;

    private const string WARNING_MESSAGE = "No character taste present! please add charachter taste object to character!";

    public override void Setup()
    {
        base.Setup();
        ServingStation servingStation = Game.Instance.stationManager.GetStation(StationType.Serving) as ServingStation;
        _plateStack = servingStation.plateStack;
    }

    public CharacterPlateReaction GetPlateReaction(Meal meal)
    {

        // Without a taste asset the plate reaction is None.
        if (characterTastePreference == null)
        {
            return CharacterPlateReaction.None;
        }
        return characterTastePreference.GetPlateReaction(meal);
    }

    public List<PlatingFood> GetFoodStack(Meal meal)
    {
        if (characterTastePreference == null)
        {
            // Falls back to the meal's plating stack, as both shown taste assets also do.
            return meal.GetPlatingFoodStack();
        }
        return characterTastePreference.GetFoodStack(meal);
    }

    public CharacterFoodReactions GetFoodReactions(List<PlatingFood> foodStack)
    {
        if (characterTastePreference == null)
        {
            // Without a taste asset the bite gets default-constructed reactions.
            return new CharacterFoodReactions();
        }
        return characterTastePreference.GetReactions(foodStack);
    }

    public void ResetBelly()
    {
        _itemsInBelly = 0;
    }

    public bool IsBelyFull()
    {
        // Full once the count reaches bellyLimit, so 30 items under the default limit is full, or
        // when the plate stack reports full.
        bool bellyFull = _itemsInBelly >= bellyLimit;
        bool physicalFull = _plateStack.IsStackFull();
        return bellyFull || physicalFull;
    }

    public void AddToBelly(List<PlatingFood> foodStack)
    {
        // Counts plated entries only, one per item in the stack.
        _itemsInBelly += foodStack.Count;
    }
}
