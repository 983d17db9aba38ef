/*
 * Scores food against one character's tastes, using rows that map food types to preference values
 * and rows that set a limit per food effect. For a whole meal it counts the visible instances of
 * all delivered stacks, turns preference and over-limit counts into fractions of that total, and
 * picks Happy, Unsure or Indiffrent by threshold. For a bite it also takes attached instances and
 * remembered food types, sums effect amounts for the physical reaction, and picks a normal
 * reaction by comparing pleasant, disliked and unpleasant counts. Preference counts live in arrays
 * indexed by the FoodPreferenceValue cast to int.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[CreateAssetMenu]
public class CharacterTastePreference : CharacterTastePreferenceBase {

    /// <summary>
    /// Linear scan returning the first limit row for the effect; null means no limit, which callers
    /// treat as never over.
    /// </summary>
    private FoodAffectance GetLimit(FoodEffect effect)
    {
        for (int i = 0; i < foodAffectanceLimits.Count; i++)
        {
            if (foodAffectanceLimits[i].foodEffect == effect)
            {
                return foodAffectanceLimits[i];
            }
        }
        return null;
    }

    [Space()]
    public List<FoodPreferenceRow> foodPreferences;
    public List<FoodAffectance> foodAffectanceLimits;
    [Range(0f, 5f)]
    public float chewingMultiplierBase = 1f;

    public override List<PlatingFood> GetFoodStack(Meal meal)
    {
        return meal.GetPlatingFoodStack();
    }

    public override CharacterPlateReaction GetPlateReaction(Meal meal)
    {

        // A meal with no food returns Empty before any of the fractions below are computed.
        if (meal.GetFoodCount() == 0)
        {
            return CharacterPlateReaction.Empty;
        }

        var foodInstances = GetVissibleFoodInstances(meal);

        // Remembered types are excluded here, so each instance adds exactly one count and every
        // preference fraction below stays between 0 and 1.
        var foodNumbersForAll = GetFoodNumbersForAll(foodInstances, false);

        int numbOverLimit;
        var isOverLimit = IsOverLimit(foodInstances, out numbOverLimit) ;

        int numbLove = foodNumbersForAll[(int)FoodPreferenceValue.Love];
        int numbLike = foodNumbersForAll[(int)FoodPreferenceValue.Like];
        int numbDislike = foodNumbersForAll[(int)FoodPreferenceValue.DontLike];
        int numHate = foodNumbersForAll[(int)FoodPreferenceValue.WontEat];
        int numbToxic = foodNumbersForAll[(int)FoodPreferenceValue.Toxic];

        // Pleasant is Love plus Like and unpleasant is Toxic plus WontEat; DontLike falls in
        // neither group here.
        int numbPleasant = foodNumbersForAll[(int)FoodPreferenceValue.Love] + foodNumbersForAll[(int)FoodPreferenceValue.Like];
        int numbUnpleasant = foodNumbersForAll[(int)FoodPreferenceValue.Toxic] + foodNumbersForAll[(int)FoodPreferenceValue.WontEat];
        int numb = foodInstances.Count;

        float pleasantPart = (float)numbPleasant / (float)numb;
        float unpleasantPart = (float)numbUnpleasant / (float)numb;
        float overLimitPart = (float)numbOverLimit / (float)numb;
        float toxicPart = (float)isOverLimit[(int)FoodEffect.Toxic] / (float)numb;

        // Example with 5 instances: 3 liked or loved gives pleasantPart 0.6, and with none over
        // any limit the plate is Happy; if one of those 5 is over the Toxic limit, toxicPart 0.2
        // blocks Happy and reaches the 0.1 Unsure threshold. An overLimitPart of exactly 0.2
        // satisfies neither its Happy nor its Unsure condition.
        if (pleasantPart >= 0.6f && toxicPart <= 0 && overLimitPart < 0.2f)
        {
            return CharacterPlateReaction.Happy;
        }
        if (unpleasantPart >= 0.6f || toxicPart >= 0.1f || overLimitPart > 0.2f)
        {
            return CharacterPlateReaction.Unsure;
        }
        return CharacterPlateReaction.Indiffrent;
    }

    public override CharacterFoodReactions GetReactions(List<PlatingFood> foodStack)
    {

        // Bite reactions see attached instances too and count remembered food types, so one
        // instance can add several preference counts.
        var foodInstances = GetAllEatableFoodInstances(foodStack);
        var foodNumbersForAll = GetFoodNumbersForAll(foodInstances, true);
        var foodAffectancies = GetFoodAffectancies(foodInstances);

        int numbOverLimit;
        var isOverLimit = IsOverLimit(foodInstances, out numbOverLimit);
        bool toxicInMeal = isOverLimit[(int)FoodEffect.Toxic] > 0;

        int numbLove = foodNumbersForAll[(int)FoodPreferenceValue.Love];
        int numbLike = foodNumbersForAll[(int)FoodPreferenceValue.Like];
        int numbDislike = foodNumbersForAll[(int)FoodPreferenceValue.DontLike];
        int numHate = foodNumbersForAll[(int)FoodPreferenceValue.WontEat];
        int numbToxic = foodNumbersForAll[(int)FoodPreferenceValue.Toxic];

        int numbPleasant = foodNumbersForAll[(int)FoodPreferenceValue.Love] + foodNumbersForAll[(int)FoodPreferenceValue.Like];
        int numbUnpleasant = foodNumbersForAll[(int)FoodPreferenceValue.Toxic] + foodNumbersForAll[(int)FoodPreferenceValue.WontEat];

        CharacterFoodReactions reactions = new CharacterFoodReactions();

        // normal reaction
        reactions.physicalReaction = GetPhysicalReaction(foodAffectancies);

        // Checked in order, and && binds tighter than || in the Hate test. Example: Love 1, Like 1
        // and unpleasant 1 give pleasant 2, and 2 > 1 yields Love. A lone WontEat item with an
        // instance over the Toxic limit fails the first two tests and is Hate; without that toxic
        // instance it is Dislike, since 1 > 0. A stack of only neutral food fails every test and
        // ends as Like.
        if (numbLove >= 1 && numbPleasant >= 2 && numbPleasant + numbDislike > numbUnpleasant)
        {
            reactions.normalReaction = CharacterFoodNormalReaction.Love;
        }
        else if (numbPleasant + numbDislike > numbUnpleasant )
        {
            reactions.normalReaction = CharacterFoodNormalReaction.Like;
        }
        else if (numbUnpleasant >=1 && toxicInMeal || numbUnpleasant >= 2 && numbUnpleasant > numbPleasant + numbDislike)
        {
            reactions.normalReaction = CharacterFoodNormalReaction.Hate;
        }
        else if (numbUnpleasant > numbPleasant)
        {
            reactions.normalReaction = CharacterFoodNormalReaction.Dislike;
        }
        else
        {
            reactions.normalReaction = CharacterFoodNormalReaction.Like;
        }

        // Starts at 0.8, grows 0.2 per plated item and is capped at 3: 3 items give 1.4, and 11 or
        // more give 3. Only foodStack.Count is used, so attached instances do not lengthen it.
        float chewingTime = Mathf.Clamp(0.8f + foodStack.Count * 0.2f, 0f, 3f);
        reactions.chewingTime = chewingTime;
        reactions.chewingMultiplier = chewingMultiplierBase;

        return reactions;
    }

    /// <summary>
    /// Flattens the plated instances of every delivered stack, with no attached instances and no
    /// filtering.
    /// </summary>
    private List<FoodInstance> GetVissibleFoodInstances(Meal meal) {
        List<FoodInstance> foodInstances = new List<FoodInstance>();
        List<Meal.FoodStack> stacks = meal.GetAllDeliveredFoodStacks();
        for (int i = 0; i < stacks.Count; i++)
        {
            List<PlatingFood> foodStack = stacks[i].platingFoodStack;
            for (int j = 0; j < foodStack.Count; j++)
            {
                FoodInstance foodInstance = foodStack[j].foodInstance;
                foodInstances.Add(foodInstance);
            }
        }
        return foodInstances;
    }


    /// <summary>
    /// Adds each plated instance and then its attached instances not marked destroyOnCut; a null
    /// attached list adds nothing.
    /// </summary>
    private List<FoodInstance> GetAllEatableFoodInstances(List<PlatingFood> foodStack)
    {
        List<FoodInstance> foodInstances = new List<FoodInstance>();
        for (int i = 0; i < foodStack.Count; i++)
        {
            PlatingFood plFood = foodStack[i];
            foodInstances.Add(plFood.foodInstance);
            List<FoodInstance> attachedFoodInstances = plFood.foodInstance.GetAttachedFoodInstances();
            if (attachedFoodInstances != null)
            {
                for (int j = 0; j < attachedFoodInstances.Count; j++)
                {
                    FoodInstance attachedInstance = attachedFoodInstances[j];
                    if (!attachedInstance.destroyOnCut)
                    {
                        foodInstances.Add(attachedInstance);
                    }
                }
            }
        }
        return foodInstances;
    }

    /// <summary>
    /// Seeds every FoodEffect with 0 so the += below never hits a missing key and effects absent
    /// from the food read as 0.
    /// </summary>
    private Dictionary<FoodEffect, float> GetFoodAffectancies(List<FoodInstance> foodInstances)
    {
        Dictionary<FoodEffect, float> affectancies = new Dictionary<FoodEffect, float>();
        FoodEffect[] effects = (FoodEffect[])Enum.GetValues(typeof(FoodEffect));
        for (int i = 0; i < effects.Length; i++)
        {
            affectancies.Add(effects[i], 0);
        }
        for (int i = 0; i < foodInstances.Count; i++)
        {
            FoodInstance foodInstance = foodInstances[i];
            FoodAffectance[] aff = foodInstance.GetFoodAffectances();
            foreach(FoodAffectance fa in aff)
            {
                affectancies[fa.foodEffect] += fa.amount;
            }
        }
        return affectancies;
    }

    /// <summary>
    /// Returns, per effect, how many instances are at or above that effect's limit, and through
    /// numbOverLimit how many instances exceed at least one limit. Example: an instance over both
    /// its Spicy and Toxic limits adds one to each of those two slots but only one to
    /// numbOverLimit.
    /// </summary>
    private int[] IsOverLimit(List<FoodInstance> foodInstances, out int numbOverLimit)
    {
        FoodEffect[] effects = (FoodEffect[])Enum.GetValues(typeof(FoodEffect));
        int[] isOver = new int[effects.Length];
        numbOverLimit = 0;
        for (int i = 0;i < foodInstances.Count;i++)
        {
            FoodInstance foodInstance = foodInstances[i];
            FoodAffectance[] aff = foodInstance.GetFoodAffectances();
            bool isOverByInstance = false;
            for (int j = 0; j < effects.Length; j++)
            {
                FoodEffect effect = effects[j];
                // The food's affectances are indexed by the enum value, one per FoodEffect; limits
                // are looked up by foodEffect, and an effect without a limit row is skipped.
                float amt = aff[(int)effect].amount;
                FoodAffectance limitRow = GetLimit(effect);
                if (limitRow == null)
                {
                    continue;
                }
                float limit = limitRow.amount;
                if (amt >= limit)
                {
                    isOver[j]++;
                    isOverByInstance = true;
                }
            }
            numbOverLimit += isOverByInstance ? 1 : 0;
        }
        return isOver;
    }

    /// <summary>
    /// Only spiciness is considered: Spicy when the summed spicy amount reaches the Spicy limit,
    /// otherwise None, which is also the result when no Spicy limit row exists.
    /// </summary>
    public CharacterFoodPhysicallReaction GetPhysicalReaction(Dictionary<FoodEffect, float> foodAffectencies)
    {
        CharacterFoodPhysicallReaction reaction = CharacterFoodPhysicallReaction.None;
        float maxScore = float.MinValue;
        FoodAffectance limit = GetLimit(FoodEffect.Spicy);
        if (limit != null && foodAffectencies.ContainsKey(FoodEffect.Spicy))
        {
            float spiciness = limit.amount;
            float spicyScore = foodAffectencies[FoodEffect.Spicy];
            if (spicyScore >= spiciness && spicyScore > maxScore)
            {
                reaction = CharacterFoodPhysicallReaction.Spicy;
                maxScore = spicyScore;
            }            
        }
        return reaction;
    }

    /// <summary>
    /// First matching row wins; a food type with no row counts as Neutral.
    /// </summary>
    private FoodPreferenceValue GetFoodPreference(FoodType foodType)
    {
        for (int i = 0; i < foodPreferences.Count;i++)
        {
            FoodPreferenceRow pref = foodPreferences[i];
            if (pref.foodType == foodType)
            {
                return pref.preferenceValue;
            }
        }
        return FoodPreferenceValue.Neutral;
    }

    /// <summary>
    /// Counts each distinct food type once, with TRASH left out, instead of once per instance.
    /// </summary>
    private int[] GetFoodNumbersForUniqueFoodTpes(List<FoodInstance> foodInstances)
    {
        int[] results = new int[System.Enum.GetValues(typeof(FoodPreferenceValue)).Length];
        List<FoodType> foodTypes = GetUniqueFoodTypes(foodInstances);
        for (int i = 0; i < foodTypes.Count; i++)
        {
            int arrIndex = (int)GetFoodPreference(foodTypes[i]);
            results[arrIndex]++;
        }
        return results;
    }

    /// <summary>
    /// Every instance adds one to the slot of its own type's preference, and with includeRemembered
    /// each remembered type adds one more. Example: an instance of a liked type that remembers two
    /// disliked types adds 1 to Like and 2 to DontLike.
    /// </summary>
    private int[] GetFoodNumbersForAll(List<FoodInstance> foodInstances, bool includeRemembered)
    {
        int[] results = new int[System.Enum.GetValues(typeof(FoodPreferenceValue)).Length];
        for (int i = 0; i < foodInstances.Count; i++)
        {
            FoodInstance foodInstance = foodInstances[i];

            FoodType instanceFoodType = foodInstance.blueprint.Type;

            int mainArrIndex = (int)GetFoodPreference(instanceFoodType);
            results[mainArrIndex]++;
            if (includeRemembered)
            {
                for (int j = 0; j < foodInstance.rememberedFoodTypes.Count; j++)
                {
                    int arrIndex = (int)GetFoodPreference(foodInstance.rememberedFoodTypes[j]);
                    results[arrIndex]++;
                }
            }
        }
        return results;
    }

    /// <summary>
    /// Keeps first-seen order, skipping duplicates and TRASH.
    /// </summary>
    private List<FoodType> GetUniqueFoodTypes(List<FoodInstance> foodStack)
    {
        List<FoodType> uniqueTypes = new List<FoodType>();
        for (int i = 0; i < foodStack.Count; i++)
        {
            FoodType type = foodStack[i].blueprint.Type;
            if (!uniqueTypes.Contains(type) && type != FoodType.TRASH)
            {
                uniqueTypes.Add(type);
            }
        }
        return uniqueTypes;
    }
}
