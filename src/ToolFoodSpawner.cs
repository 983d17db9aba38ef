/*
 * Lets the selected tool claim a touch from a station only while the touch is fresh and the fridge
 * holds it.
 */
using UnityEngine;

public class ToolFoodSpawner : Tool 
{
	private Fridge _fridge;

	public override void Init()
	{
		base.Init();
		_fridge = Game.Instance.fridge;
	}

	public override bool IsInterestedInReceivingTouchFromStation(STTouch touch)
	{
		// The touch must be younger than half the tap window, so the handover only happens early
		// in the press.
		return Time.time - touch.StartTime < STTouch.timeForTap*0.5f && _fridge.HasTouch(touch);
	}

	public override void OnTouchStart(STTouch touch)
	{

	}

	public override void OnTouchUpdate( STTouch touch )
	{
	}

	public override void OnTouchEnd( STTouch touch )
    {
			
    }

}
