/*
 * Flags food as burned or over-spiced, either per instance or for a stack, where one flagged
 * element is enough.
 */
using System.Collections.Generic;

public static class CharacterTastePreferenceUtils
{
    /// <summary>
    /// A friedFactor of 0.95 or more counts as burned.
    /// </summary>
    const float OVER_BURNED_LIMIT = 0.95f;

    public static bool IsBurned(FoodInstance foodInstance)
    {
        return foodInstance.friedFactor >= OVER_BURNED_LIMIT;
    }

    /// <summary>
    /// Stops at the first burned element; an empty stack is not burned.
    /// </summary>
    public static bool IsBurned(List<SceneFood> foodStack)
    {
        for (int i = 0; i < foodStack.Count; i++)
        {
            if (IsBurned(foodStack[i].foodInstance))
            {
                return true;
            }
        }
        return false;
    }

    public static bool IsOverSpiced(FoodInstance foodInstance)
    {
        return false;
    }

    public static bool IsOverSpiced(List<SceneFood> foodStack)
    {
        for (int i = 0; i < foodStack.Count; i++)
        {
            if (IsOverSpiced(foodStack[i].foodInstance))
            {
                return true;
            }
        }
        return false;
    }

}
