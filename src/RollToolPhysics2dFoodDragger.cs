/*
 * Moves a dragged food piece for the roll tool. GrabFood saves the body's drag, computes a tilt
 * and a touch offset, and starts the lift. Update then raises the food above its physics plane
 * along a pick-up curve and eases the mesh toward a tilt built from lift and speed, while
 * OnTouchFixedUpdate steers the joint target inside the rolling area. ReleaseFood ends the lift,
 * restores drag and plays a collision sound.
 */
using System;
using UnityEngine;

public class RollToolPhysics2DFoodDragger : Physics2DFoodDragger
{
    //lift
    private float _liftTime;
    private bool _lift;
    private Quaternion _origLiftRotation;

    //tilt
    private Quaternion _liftQuaternion;
    private const float LIFT_TIME = 0.25f;
    private const float LIFT_HEIGHT = 0.15f;

    //touch offset
    private Vector3 _touchOffset;
    private float _linearDrag;
    private float _angularDrag;

    protected override void Update()
    {
        base.Update();

        if(this._draggedFood != null)
        {
            Quaternion liftRotation = Quaternion.identity;
            Vector3 worldPos = _draggedFood.transform.position;

            if (_lift)
            {
                _liftTime += Time.deltaTime / LIFT_TIME;

                // Height is rebuilt from the plane every frame, so it never accumulates;
                // LerpUnclamped lets curve values above 1 lift past LIFT_HEIGHT.
                float originalZ = _draggedFood._physicsPlane.ClosestPointOnPlane(worldPos).z + _draggedFood.GetPhysicsPlaneOffset();

                float liftAmount = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.ingredientPickUpCurve.Evaluate(this._liftTime);

                worldPos.z = originalZ + Mathf.LerpUnclamped(0f, LIFT_HEIGHT, liftAmount);
                _draggedFood.transform.position = worldPos;

                float rotationLiftMod = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.ingredientPickUpRotaitonCurve.Evaluate(this._liftTime);
                liftRotation = Quaternion.LerpUnclamped(Quaternion.identity, _liftQuaternion, rotationLiftMod);
            }

            Vector3 velocity = _draggedFood.foodRigidbody.velocity;
            // The axis lies in the plane and is perpendicular to the motion, so the mesh leans
            // along its direction of travel.
            Vector3 pullAxis = Vector3.Cross(velocity.normalized, _draggedFood._physicsPlane.normal);
            float liftValue = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.ingredientRotationFromSpeed.Evaluate(velocity.magnitude);

            Quaternion speedRotation = Quaternion.AngleAxis(liftValue, pullAxis) * liftRotation * _draggedFood.transform.rotation;
            // Only the mesh is rotated, not the body; at 60 fps it moves about a sixth of the way
            // toward the target each frame.
            Quaternion currRotation = Quaternion.Lerp(_draggedFood.meshFilter.transform.rotation, speedRotation, Time.deltaTime * 10f);

            _draggedFood.meshFilter.transform.rotation = currRotation;
        }
    }

    protected override void OnTouchFixedUpdate(STTouch touch)
    {
        if (_targetJoint != null)
        {
            if (_isLerping)
            {
                // Eases the anchor from the grab-time mesh center back to the body origin until it
                // is within 0.1 units.
                _targetJoint.anchor = (Vector2)Vector3.Lerp((Vector3)_targetJoint.anchor, Vector3.zero, Time.deltaTime * 20f);
                _isLerping = _targetJoint.anchor.sqrMagnitude > 0.01f;
            }

            _targetJoint.target = ClampTargetPos(TouchToPos(touch) + _touchOffset);
        }
    }

    protected override void GrabFood(FoodInstance foodInstance, STTouch touch, FoodDragger foodDragger = null)
    {
        // Runs first: the lines below read _draggedFood and _targetJoint.
        base.GrabFood(foodInstance, touch, foodDragger);

        //physics drag
        this._liftTime = 0f;
        this._lift = true;
        this._origLiftRotation = _draggedFood.transform.rotation;
        _liftQuaternion = CalculateMaxQuaternion(_draggedFood);
        _linearDrag = _draggedFood.foodRigidbody.drag;
        _draggedFood.foodRigidbody.drag = foodInstance.linearDragBase;

        Bounds bounds = _draggedFood.meshFilter.sharedMesh.bounds;
        Vector3 localCenter = bounds.center;
        Vector3 worldPivot = _draggedFood.transform.TransformVector(localCenter);

        // Example: body at (1,0,0), center offset (0.1,0,0) and touch at (1.3,0.2,0) give
        // (-0.2,-0.2,0), so the food keeps its grab point instead of jumping to the finger.
        _touchOffset = (_draggedFood.transform.position + worldPivot) - TouchToPos(touch);

        //drag towards something, and the pivot translates towards the direction
        _targetJoint.anchor = (Vector2)localCenter;
    }

    protected override void ReleaseFood(FoodInstance foodInstance, bool isIntentionalReleaseByPlayer)
    {
        _lift = false;
        if (_draggedFood.foodRigidbody != null)
        {
            _draggedFood.foodRigidbody.drag = _linearDrag;
        }

        base.ReleaseFood(foodInstance, isIntentionalReleaseByPlayer);
        RootBehaviour<Game>.Instance.foodAudioController.PlayCollisionEffect(foodInstance, DateTime.Now, 1f);
    }

    private Vector3 ClampTargetPos(Vector3 newtargetPos)
    {
        RollingTool rollingTool = RootBehaviour<Game>.Instance.toolManager.ToolTypeToTool(ToolType.RollTool) as RollingTool;
        // Without a RollingTool the target stays unclamped.
        if(rollingTool != null)
        {
            Bounds moveBounds = rollingTool.rollingArea.GetFoodMoveBounds(_draggedFood);
            var closestPoint = moveBounds.ClosestPoint(newtargetPos);
            return closestPoint;
        }
        return newtargetPos;
    }

    private Quaternion CalculateMaxQuaternion(Food food)
    {
        Bounds bounds = food.meshFilter.sharedMesh.bounds;
        float largest = bounds.extents.x;
        float smallest = bounds.extents.y;

        if (bounds.extents.x < bounds.extents.y)
        {
            float temp = largest;
            largest = smallest;
            smallest = temp;
        }

        // Capped at 15°: a larger half-extent of 0.5 gives about 8.6°, and 0.28 or less hits the
        // cap.
        float angle = Mathf.Clamp(Mathf.Asin(Mathf.Clamp01(0.075f / largest)) * Mathf.Rad2Deg, -15f, 15f);

        Vector3 axis = Vector3.zero;
        Transform renderTransform = this._draggedFood.GetRenderTransform();
        // Equal extents take this branch; the axis flips when the mesh center is on the positive
        // side.
        if (bounds.extents.x >= bounds.extents.y/*wide*/)
        {
            axis = renderTransform.up;
            if(bounds.center.y > 0f)
            {
                axis *= -1f;
            }
        }
        else if (bounds.extents.y > bounds.extents.x /*thick*/)
        {
            axis = renderTransform.right;
            if(bounds.center.x > 0f)
            {
                axis *= -1f;
            }
        }

        return Quaternion.AngleAxis(angle, axis);
    }
}
