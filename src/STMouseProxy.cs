/*
 * Turns a pressed flag and pointer position per frame into STTouch records submitted to
 * SimplyTouch, reusing four touch objects that are allocated once in the constructor.
 */
using UnityEngine;

public class STMouseProxy : SimplyTouch.TouchProxy
{
	STTouch mouseTouch1, mouseTouch2, mouseTouch3, holdTouch;
	Vector3 holdPos;
	
	SimplyTouch st;
	
	public STMouseProxy()
	{
		st = SimplyTouch.Instance;
		mouseTouch1 = new STTouch();
		mouseTouch2 = new STTouch();
		mouseTouch3 = new STTouch();
		holdTouch = new STTouch();
	}

	public bool Update ()
	{
		return false;
	}

	/// <summary>
	/// Advances a touch one frame: Release goes to Press when down, Press or Hold go to Hold while
	/// down, and any state goes to Release when up; a new press clears UserData and Used.
	/// </summary>
	bool processTouch(ref STTouch mouseTouch, bool isDown, Vector2 pos)
	{
		STTouchState oldState = mouseTouch.State;

		switch(mouseTouch.State)
		{
		case STTouchState.Press: 
			mouseTouch.State = isDown ? STTouchState.Hold : STTouchState.Release; break;
		case STTouchState.Hold: 
			mouseTouch.State = isDown ? STTouchState.Hold : STTouchState.Release; break;
		case STTouchState.Release: 
			mouseTouch.State = isDown ? STTouchState.Press : STTouchState.Release; 
			if(mouseTouch.State == STTouchState.Press)
			{
				mouseTouch.UserData = null;
				mouseTouch.Used = false;
			}
			break;
		}
		
		if(isDown)
		{
			if(mouseTouch.State == STTouchState.Press)
			{
				// Positions are clamped to the screen, and PrevPosition starts equal to
				// StartPosition so the first frame reports no movement.
				mouseTouch.StartPosition.x = Mathf.Clamp(pos.x, 0, Screen.width);
				mouseTouch.StartPosition.y = Mathf.Clamp(pos.y, 0, Screen.height);
				mouseTouch.StartTime = Time.time;
				mouseTouch.PrevPosition = mouseTouch.StartPosition;
			}
			else
			{
				mouseTouch.PrevPosition = mouseTouch.Position;
			}
			mouseTouch.Position . x = Mathf.Clamp(pos.x, 0, Screen.width);
			mouseTouch.Position . y = Mathf.Clamp(pos.y, 0, Screen.height);
			mouseTouch.FramesDown ++;
		}
		else
		{
			mouseTouch.FramesDown = 0;
		}
		
		// Submitted every held frame and on any state change, so an idle released touch is not
		// resent; true means it was submitted.
		if(mouseTouch.State == STTouchState.Hold || oldState != mouseTouch.State)
		{
			st.SubmitTouch(mouseTouch);
			return true;
		}
		
		return false;
	}
	
	public void ReleaseAllTouches()
	{
		mouseTouch1.State = STTouchState.Release;
		mouseTouch2.State = STTouchState.Release;
		mouseTouch3.State = STTouchState.Release;
		holdTouch.State = STTouchState.Release;
	}
}
