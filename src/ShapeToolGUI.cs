/*
 * Base for shaper-tool panel controls: Setup looks up the ShaperTool, touch interest is a ray test
 * against touchCollider's world bounds, and the touch and station hooks are empty for subclasses
 * to override.
 */
using UnityEngine;

public class ShapeToolGUI : MasterBehaviour
{
    [Header("References")]
    public Collider touchCollider;

    protected ShaperTool shaperTool;

    [System.NonSerialized]
    public STTouch touch; //UI Logic

    public override void Setup()
    {
        this.shaperTool = Game.Instance.toolManager.ToolTypeToTool(ToolType.ShaperTool) as ShaperTool;
    }

    public virtual bool IsInterestedInTouch(STTouch touch)
    {
        // Tests the axis-aligned world bounds, not the collider's exact shape; false when there is
        // no collider.
        return touchCollider != null && touchCollider.bounds.IntersectRay(touch.ToRay());
    }

    public virtual void OnTouchStart(STTouch touch)
    {
    }

    public virtual void OnTouchUpdate(STTouch touch)
    {
    }

    public virtual void OnTouchEnd(STTouch touch)
    {
    }

    public virtual void OnStationStart()
    {
    }

    public virtual void OnStationEnd()
    {
    }
}
