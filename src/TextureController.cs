/*
 * Holds proxy textures set in the inspector and calls Load on each in array order.
 */
using UnityEngine;

public class TextureController : SingleBehaviour<TextureController>
{
    public ProxyTexture[] Textures;

    public void Load()
    {
        foreach (ProxyTexture proxy in Textures)
        {
            proxy.Load();
        }
    }
}
