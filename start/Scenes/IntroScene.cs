// The intro scene's builder: the intro controller (the movie is played by the SDK stand-in) and a camera.
using UnityEngine;

public static class IntroScene
{
    public static void Build()
    {
        Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
        camera.gameObject.tag = "MainCamera";
        camera.clearFlags = CameraClearFlags.SolidColor;
        camera.backgroundColor = Color.white;

        IntroController intro = new GameObject("IntroController").AddComponent<IntroController>();
        intro.variantsCollection = new ShaderVariantCollection { name = "ShaderVariants" };
    }
}
