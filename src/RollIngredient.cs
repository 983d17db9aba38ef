using UnityEngine;

/// <summary>
/// A food lying on the sheet while it is rolled. origTransform keeps its local pose under the roll
/// root at the moment it was picked up.
/// </summary>
public class RollIngredient
{
    public Food food;
    public TransformState origTransform;
    public float alignAnimationTime;
    /// <summary>
    /// 0 until the cylinder roll picks a side, then 1 or -1.
    /// </summary>
    public float rollAlignDirection;

    public RollIngredient(Food food)
    {
        this.food = food;
        Transform t = food.transform;
        origTransform = new TransformState(t.localPosition, t.localRotation);
        origTransform.localScale = t.localScale;
    }
}
