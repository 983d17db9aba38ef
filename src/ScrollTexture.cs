/*
 * Scrolls a renderer's main texture offset at a constant speed on each axis, and disables itself
 * at start if no renderer is set.
 */
using UnityEngine;

public class ScrollTexture : MonoBehaviour
{
    public Renderer rend;
    public Vector2 scrollSpeed;
    float timeX;
    float timeY;

    void Start()
    {
        if (rend == null)
        {
            this.enabled = false;
        }
    }

    void Update()
    {
        timeX += Time.deltaTime * scrollSpeed.x;
        // Beyond ±1, one is taken off toward zero, so the offset stays bounded.
        if (Mathf.Abs(timeX) > 1)
        {
            timeX += 1 * -Mathf.Sign(timeX);
        }
        timeY += Time.deltaTime * scrollSpeed.y;
        if (Mathf.Abs(timeY) > 1)
        {
            timeY += 1 * -Mathf.Sign(timeY);
        }

        Vector2 offset = new Vector2(timeX, timeY);
        rend.material.mainTextureOffset = offset;
    }
}
