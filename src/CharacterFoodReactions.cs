/*
 * Holds the per-bite outcome CharacterBehavior uses: how long chewing is timed, the chewing speed
 * factor, and the three reaction kinds played afterwards.
 */
using UnityEngine;

public class CharacterFoodReactions
{
    public float chewingTime;
    public float chewingMultiplier;
    public CharacterFoodNormalReaction normalReaction = CharacterFoodNormalReaction.None;
    public CharacterFoodPhysicallReaction physicalReaction = CharacterFoodPhysicallReaction.None;
    public CharacterFoodSuperReaction superReaction = CharacterFoodSuperReaction.None;

    /// <summary>
    /// Chosen for a call with no arguments, so chewingTime and chewingMultiplier stay 0 rather than
    /// taking the 2 and 1 defaults of the other constructor.
    /// </summary>
    public CharacterFoodReactions()
    {

    }

    public CharacterFoodReactions(CharacterFoodNormalReaction normalReaction = CharacterFoodNormalReaction.None, 
        CharacterFoodPhysicallReaction physicalReaction = CharacterFoodPhysicallReaction.None, 
        CharacterFoodSuperReaction superReaction = CharacterFoodSuperReaction.None,
        float chewingTime = 2f, float chewingMultiplier = 1f)
    {
        this.normalReaction = normalReaction;
        this.physicalReaction = physicalReaction;
        this.superReaction = superReaction;
        this.chewingTime = chewingTime;
        this.chewingMultiplier = chewingMultiplier;
    }

}
