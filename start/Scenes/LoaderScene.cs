// The loader scene's builder: the loading screen's camera and the spinning octopus the loader fades and waits on.
using UnityEngine;

/// <summary>
/// Builds the loader scene: a camera five units back on -z, a rotating octopus made of a unit-cube
/// body and a flattened eye cube, and a LoaderController handed the camera, both renderers and the
/// rotator.
/// </summary>
public static class LoaderScene
{
    public static void Build()
    {
        Camera camera = Placeholder.Child<Camera>(null, "Main Camera", new Vector3(0f, 0f, -5f));
        camera.gameObject.tag = "MainCamera";
        camera.clearFlags = CameraClearFlags.SolidColor;

        GameObject octopus = Placeholder.Child(null, "Octopus");
        RotateObjects rotate = octopus.AddComponent<RotateObjects>();
        MeshRenderer body = Placeholder.Renderer(Placeholder.Child(octopus.transform, "Body"));
        // The eyes sit on the body cube's front face (z -0.5), the side the camera at z -5 sees.
        GameObject eyes = Placeholder.Child(octopus.transform, "Eyes", new Vector3(0f, 0.2f, -0.5f));
        eyes.transform.localScale = new Vector3(0.6f, 0.2f, 0.1f);
        MeshRenderer eyesRenderer = Placeholder.Renderer(eyes);

        LoaderController loader = new GameObject("LoaderController").AddComponent<LoaderController>();
        loader.mainCamera = camera;
        loader.bodyRenderer = body;
        loader.eyesRenderer = eyesRenderer;
        loader.rotateObject = rotate;
    }
}
