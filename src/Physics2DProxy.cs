/*
 * Implements `PhysicsProxy` on Unity's 2D physics for food. It stores a physics plane and drag
 * offsets and pushes them to every scene food whenever they change. New foods get them through
 * `SetFoodParamaters`. Touch and box queries hit only the Food layer, and colliders are mapped
 * back to `Food` through the food manager.
 */
using System.Collections.Generic;
using UnityEngine;

public class Physics2DProxy : PhysicsProxy
{
    /// <summary>
    /// Size of the shared collider buffer, so overlap queries report at most 32 colliders.
    /// </summary>
    const int MAX_COLLIDERS_TOUCH = 32;

    FoodManager _foodManager;

    LayerMask _foodLayer;

    Plane _physicsPlane;

    float _linearDragOffset;
    float _angularDragOffset;

    bool _depthFakePhysicsEnabled;

    Collider2D[]  _collidersBuffer = new Collider2D[MAX_COLLIDERS_TOUCH];
    RaycastHit2D[]  _raycastHitsBuffer = new RaycastHit2D[5];
    /// <summary>
    /// Reused for every `OverlapBoxToFood` call. Callers receive this same list, and the next call
    /// replaces its contents.
    /// </summary>
    List<Food>     _result = new List<Food>();

    public Physics2DProxy()
    {
        _foodManager = Game.Instance.foodManager;
        // Converts the layer index into a single-bit mask for the query filters.
        _foodLayer = 1 << LayerMask.NameToLayer("Food");

        // The default plane faces -Z through the origin, which is the z = 0 plane.
        _physicsPlane = new Plane(-Vector3.forward, Vector3.zero);
    }

    public override void SetFoodParamaters(Food food)
    {
        food.UpdatePhysicsPlane(_physicsPlane, _depthFakePhysicsEnabled);
        food.UpdateDrag(_linearDragOffset, _angularDragOffset);
    }

    public override void SetPhysicsPlane(Vector3 inNormal, Vector3 inPoint, bool depthFakePhysicsEnabled)
    {
        _physicsPlane = new Plane(inNormal, inPoint);
        _depthFakePhysicsEnabled = depthFakePhysicsEnabled;

        List<Food>    foods = _foodManager.sceneFoods;
        if (foods != null && foods.Count > 0)
        {
            for (int i = 0; i < foods.Count; ++i)
            {
                foods[i].UpdatePhysicsPlane(_physicsPlane, depthFakePhysicsEnabled);
            }
        }
    }

    public override void SetGravity(Vector3 gravity)
    {
        Physics2D.gravity = gravity;
        // The 3D gravity keeps its current magnitude and points backward when the 2D gravity has
        // no vertical part, otherwise down. For example, a 2D gravity of (9.81, 0) gives a 3D
        // gravity of (0, 0, -|g|).
        Physics.gravity = (gravity.y == 0 ? Vector3.back : Vector3.down) * Physics.gravity.magnitude;
    }

    public override Vector3 GetGravity()
    {
        return Physics2D.gravity;
    }

    /// <summary>
    /// Returns null if the touch ray misses the plane. Otherwise it takes the first food the ray
    /// hits within 100 units, then falls back to the first food inside a circle of `radius` around
    /// the plane point. The default radius depends on the reference type: 0.5 through
    /// `PhysicsProxy`, 1 through `Physics2DProxy`.
    /// </summary>
    public override Food TouchToFood(STTouch touch, float radius = 1)
    {
        Ray ray = touch.ToRay();
        Vector2 intersection;
        float intersectionDist;
        if (_physicsPlane.Raycast(ray, out intersectionDist))
        {
            intersection = ray.GetPoint(intersectionDist);
            
            int size = Physics2D.GetRayIntersectionNonAlloc(ray, _raycastHitsBuffer, 100.0f, _foodLayer);

            if (size > 0)
            {

                return _foodManager.FoodGameObjectToFood(_raycastHitsBuffer[0].collider.gameObject);
            }

            size = Physics2D.OverlapCircleNonAlloc(intersection, radius, _collidersBuffer, _foodLayer);

            if (size > 0)
            {
                return _foodManager.FoodGameObjectToFood(_collidersBuffer[0].gameObject);
            }

            // Draws red debug rays for the touch when no food was found.
            Debug.DrawRay(intersection, Vector3.up, Color.red, 0.5f);
            Debug.DrawRay(ray.origin, ray.direction * 100.0f, Color.red, 0.5f);

        }

        return null;
    }

    public override List<Food> OverlapBoxToFood(Vector2 point, Vector2 size)
    {
        _result.Clear();

        // An angle of 0 keeps the box axis-aligned. Colliders that don't map to a `Food` are
        // skipped below.
        int foodsInBoundsCount = Physics2D.OverlapBoxNonAlloc(point, size, 0, _collidersBuffer, _foodLayer);

        for (int i = 0; i < foodsInBoundsCount; ++i)
        {
            Food food = _foodManager.FoodGameObjectToFood(_collidersBuffer[i].gameObject);
            if (food != null)
            {
                _result.Add(food);
            }
        }


        return _result;
    }

    public override void SetPhysicsParameters(float linearDrag, float angularDrag)
    {
        _linearDragOffset = linearDrag;
        _angularDragOffset = angularDrag;

        List<Food> foods = _foodManager.sceneFoods;

        if (foods != null && foods.Count > 0)
        {
            for (int i = 0; i < foods.Count; ++i)
            {
                foods[i].UpdateDrag(_linearDragOffset, _angularDragOffset);
            }
        }
    }
}
