using UnityEngine;

/// <summary>
/// A bump on the rolled sheet: position in roll-root space and shader info scaled by root units.
/// </summary>
public class RollingBuldge
{
    public Vector3 projectedPos;
    public Vector3 info;
}
