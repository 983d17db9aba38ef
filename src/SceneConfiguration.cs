/*
 * Copies the scene's grab radius and vertical offset into FoodManager's static settings, also
 * storing the radius as its default.
 */
using UnityEngine;

public class SceneConfiguration : MonoBehaviour
{
    [Header("Interaction")]
    public float grabbingRadius = 0.5f;
    public float grabbingVerticalOffset = 2f;

    void Start()
    {
        FoodManager.grabbingRadius = grabbingRadius;
        FoodManager.defaultGrabbingRadius = grabbingRadius;
        FoodManager.grabbingVerticalOffset = grabbingVerticalOffset;
    }
}
