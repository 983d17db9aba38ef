using UnityEngine;

/// <summary>
/// Passes on Android devices whose GPU (SystemInfo.graphicsDeviceName) contains one of
/// graphicsDevices, ignoring case.
/// </summary>
[CreateAssetMenu]
public class DeviceLockFilterAndroidGraphicsDevice : DeviceLockFilter
{
    public string[] graphicsDevices;

    protected override bool Evaluate()
    {
        return Application.platform == RuntimePlatform.Android && ContainsIgnoreCase(graphicsDevices, SystemInfo.graphicsDeviceName);
    }
}
