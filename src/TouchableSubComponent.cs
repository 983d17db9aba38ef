using System;
using UnityEngine;

/// <summary>
/// Sub-component that its master forwards touches to. The touch may be null when the master
/// simulates a press without a real touch.
/// </summary>
[Serializable]
public class TouchableSubComponent : SubComponent
{
    public virtual void OnTouchStart(STTouch touch) {}
    public virtual void OnTouchUpdate(STTouch touch) {}
    public virtual void OnTouchEnd(STTouch touch) {}

    /// <summary>
    /// The touch projected to the depth of this sub-component; without a touch, its own position.
    /// </summary>
    public virtual Vector3 TouchToPosition(STTouch touch)
    {
        if (touch == null)
        {
            return trans.position;
        }
        return touch.ScreenPositionAtZ(trans.position.z);
    }
}
