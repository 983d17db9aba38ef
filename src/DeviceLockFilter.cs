using System;
using UnityEngine;

/// <summary>
/// Asset that picks out a set of devices. What passing means is up to the user of the filter
/// (e.g. "turn antialiasing off", "load the high-res texture"). The result is worked out once.
/// </summary>
[CreateAssetMenu]
public class DeviceLockFilter : ScriptableObject
{
    /// <summary>
    /// Device models that pass; an entry matches when SystemInfo.deviceModel contains it, ignoring case.
    /// </summary>
    public string[] deviceModels;

    [NonSerialized] private bool _evaluated;
    [NonSerialized] private bool _passed;

    public bool Passed
    {
        get
        {
            if (!_evaluated)
            {
                _passed = Evaluate();
                _evaluated = true;
            }
            return _passed;
        }
    }

    protected virtual bool Evaluate()
    {
        return MatchesDevice();
    }

    protected bool HasDeviceCriteria
    {
        get { return deviceModels != null && deviceModels.Length > 0; }
    }

    protected bool MatchesDevice()
    {
        return ContainsIgnoreCase(deviceModels, SystemInfo.deviceModel);
    }

    protected static bool ContainsIgnoreCase(string[] entries, string value)
    {
        if (entries == null || string.IsNullOrEmpty(value))
        {
            return false;
        }

        for (int i = 0; i < entries.Length; i++)
        {
            if (!string.IsNullOrEmpty(entries[i]) && value.IndexOf(entries[i], StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }
        }

        return false;
    }
}
