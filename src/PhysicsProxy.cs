/*
 * Defines the physics operations that the food code depends on: drag, plane and gravity settings,
 * and touch and box queries that return foods. `GetPhysics` creates a new `Physics2DProxy` on
 * every call.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class PhysicsProxy
{
    public static PhysicsProxy GetPhysics()
    {
        return new Physics2DProxy();
    }

    public abstract void SetFoodParamaters(Food food);

    public abstract Food TouchToFood(STTouch touch, float radius = 0.5f);
    public abstract List<Food> OverlapBoxToFood(Vector2 point, Vector2 size);

    public abstract void SetPhysicsPlane(Vector3 inNormal, Vector3 inPoint, bool depthFakePhysicsEnabled);

    public abstract void SetGravity(Vector3 gravity);

    public abstract Vector3 GetGravity();

    // This function sets the drags applied to all foods
    public abstract void SetPhysicsParameters(float linearDrag, float angularDrag);
}
