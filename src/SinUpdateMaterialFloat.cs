/*
 * Swings a float material property between two values on a single renderer and on a list of
 * renderers, and disables itself if neither is set.
 */
using UnityEngine;

public class SinUpdateMaterialFloat : MonoBehaviour
{
    public Vector2 minMaxValues;
    public Renderer renderer;
    public Renderer[] renderers;
    public string propertyName;
    float sinTime;
    public float speed = 1;

    void Start()
    {
        if (renderer == null && renderers.Length == 0)
        {
            this.enabled = false;
        }
    }

    void Update()
    {
        sinTime += Time.deltaTime * speed;
        // Maps the sine to 0..1; at sinTime 0 the value is halfway between the two bounds.
        float _t = ((Mathf.Sin(sinTime) + 1) / 2);
        float useVal = Mathf.Lerp(minMaxValues.x, minMaxValues.y, _t);

        if (renderer != null)
        {
            // Accessing material gives each renderer its own material instance.
            renderer.material.SetFloat(propertyName, useVal);
        }

        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].material.SetFloat(propertyName, useVal);
        }
    }
}
