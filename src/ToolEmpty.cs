/*
 * A tool whose touch update does nothing, so ToolManager lists its type as unimplemented.
 */
using UnityEngine;

public class ToolEmpty : Tool {

    public override void OnTouchUpdate(STTouch touch)
    {
       
    }

    
}
