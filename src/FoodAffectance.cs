/*
 * Serializable record pairing a food effect with an amount, plus a shared maximum constant.
 */
using System;
using UnityEngine;

[Serializable]
public class FoodAffectance
{
    public const float FOOD_AFFECTANCE_MAX = 20f;

    public FoodEffect foodEffect;
    public float amount;
}
