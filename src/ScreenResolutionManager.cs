using UnityEngine;

/// <summary>
/// Renders at a fraction of the screen's native resolution.
/// </summary>
public static class ScreenResolutionManager
{
    private static int _nativeWidth;
    private static int _nativeHeight;

    /// <summary>
    /// scale is relative to the size the screen had at the first call, so calling it twice with 0.5
    /// still gives half the native size.
    /// </summary>
    public static void SetResolution(float scale)
    {
        if (_nativeWidth == 0)
        {
            _nativeWidth = Screen.width;
            _nativeHeight = Screen.height;
        }

        int width = Mathf.Max(1, Mathf.RoundToInt(_nativeWidth * scale));
        int height = Mathf.Max(1, Mathf.RoundToInt(_nativeHeight * scale));
        Screen.SetResolution(width, height, Screen.fullScreen);
    }
}
