/*
 * A tool that logs frames held per touch update and each selected tick.
 */
using UnityEngine;

public class ToolTest : Tool
{
	public ToolTest ()
	{
	}

	public override void OnTouchUpdate( STTouch touch )
	{
		Debug.Log(touch.FramesDown);
	}


	public override void SelectedTick()
	{
		Debug.Log("Tool test -> Tick");
	}

}
