using UnityEngine;

/// <summary>
/// Passes for screens whose longer side has at least minScreenLongSide pixels, limited to the
/// devices of the base criteria when any are set.
/// </summary>
[CreateAssetMenu]
public class DeviceLockFilterResolution : DeviceLockFilter
{
    public int minScreenLongSide = 2048;

    protected override bool Evaluate()
    {
        int longSide = Mathf.Max(Screen.width, Screen.height);
        return longSide >= minScreenLongSide && (!HasDeviceCriteria || MatchesDevice());
    }
}
