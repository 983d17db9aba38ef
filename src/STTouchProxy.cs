/*
 * Each frame maps Unity's Input.touches onto pooled STTouch records matched by fingerId, submits
 * each begin, move, stationary and end to SimplyTouch, and reports whether anything was submitted
 * or moved.
 */
using UnityEngine;
using System.Collections.Generic;

public class STTouchProxy : SimplyTouch.TouchProxy
{
	Stack<STTouch> touchPool;
	List<STTouch> touchList;
	
	SimplyTouch st;
	public STTouchProxy()
	{
		st = SimplyTouch.Instance;
		
		touchPool = new Stack<STTouch>();
		touchList = new List<STTouch>();

		// At most 100 touches can be active; a Began arriving with the pool empty is skipped, and
		// later phases of that finger then find no record.
		for(int i = 0 ; i < 100; i ++)
			touchPool.Push(new STTouch());
	}
	
	public bool Update()
	{
		bool something = false;
		
		int totalTouches = 0;

		List<STTouch> toRelease = null;
		foreach(Touch t in Input.touches)
		{
			totalTouches ++;

			STTouch st = null;

			switch (t.phase)
			{
			case TouchPhase.Began:
				if(touchPool.Count == 0) continue;
				st = touchPool. Pop();
				if(st == null) continue;
				touchList. Add(st);
				st.Index = t.fingerId;
				st.State = STTouchState.Press;
				st.UserData = null;
				st.FramesDown = 0; 
				st.Used = false;
				st.StartPosition = t.position;
				st.PrevPosition = st.StartPosition;
				st.StartTime = Time.time;
				this.st.SubmitTouch(st);
				something = true;
				break;

			case TouchPhase.Moved:
			case TouchPhase.Stationary:
				st = GetTouchById(t.fingerId);
				if(st == null) continue;
				st.State = STTouchState.Hold;
				st.FramesDown ++;
				st.PrevPosition = st.Position;
				this.st.SubmitTouch(st);
				something = true;
				break;

			case TouchPhase.Ended:
			case TouchPhase.Canceled:
				st = GetTouchById(t.fingerId);
				if(st == null) continue;	
				st.State = STTouchState.Release;
				this.st.SubmitTouch(st);
				touchList.Remove(st);
				if(toRelease == null)
					toRelease = new List<STTouch>();
				toRelease.Add(st);
				something = true;
				break;
			}

			// Position is written after SubmitTouch, for every phase that found a record.
			if(st == null) continue;				
			if(st.Position != t.position)
				something = true;
			st.Position = t.position;
		}

		// Ended and canceled records stay out of the pool until the loop ends, so a Began in the
		// same frame takes a different object.
		if(toRelease != null)
		{
			foreach(STTouch st in toRelease) {
				touchPool.Push(st);
			}
		}

		return something;
	}
	
	STTouch GetTouchById(int index)
	{
		foreach(STTouch st in touchList)
		{
			if(st.Index == index)
				return st;
		}
		return null;
	}
	
	/// <summary>
	/// Marks every active record released and pools it without calling SubmitTouch; later phases of
	/// those fingers find no record and are skipped.
	/// </summary>
	public void ReleaseAllTouches()
	{
		foreach(STTouch st in touchList)
		{
			st.State = STTouchState.Release;
			touchPool.Push(st);
		}
		touchList.Clear();
	}
}
