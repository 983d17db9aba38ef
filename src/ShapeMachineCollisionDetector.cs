/*
 * Passes 2D collision-enter events from this object to the assigned extruder.
 */
using UnityEngine;

public class ShapeMachineCollisionDetector : MonoBehaviour
{
    public ShapeMachineExtruder shapeMachine;

    public void OnCollisionEnter2D(Collision2D collision)
    {
        shapeMachine.OnCollision(collision);
    }
}
