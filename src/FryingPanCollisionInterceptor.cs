/*
 * Forwards 2D collisions on its object to the frying pan's impact handling.
 */
using UnityEngine;

public class FryingPanCollisionInterceptor : MonoBehaviour
{
    public FryingPan fryingPan;

    public void OnCollisionEnter2D(Collision2D collision)
    {
        fryingPan.OnFoodCollision(collision);
    }
}
