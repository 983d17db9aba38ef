/*
 * Watches each agent transform against the spline trigger area every frame and fires onEnter,
 * onUpdate or onExit with this GameObject and the agent's 0-to-1 progress from Evaluate. The state
 * array is sized once in Start, where agents already inside fire onEnter.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

	[Serializable]
	public class SplineExtensionEventAreaEvent: UnityEvent<GameObject, float> { }

	public class SplineExtensionEventArea : SplineExtensionTriggerArea
	{
		public Transform[] eventTriggerAgents = null;

		public SplineExtensionEventAreaEvent onEnter = null;
		public SplineExtensionEventAreaEvent onUpdate = null;
		public SplineExtensionEventAreaEvent onExit = null;

		private bool[] _isInArea = null;

		public void Start()
		{
			_isInArea = new bool[eventTriggerAgents.Length];
			UpdatePositions(true);
		}

		public void Update()
		{
			UpdatePositions();
		}

		private void UpdatePositions(bool init = false)
		{
			if(_isInArea == null || _isInArea.Length == 0)
			{
				return;
			}
			
			for (int i = 0; i < eventTriggerAgents.Length; i++)
			{
				var pos = eventTriggerAgents[i].position;
				var wasInArea = _isInArea[i];
				var isInArea = IsWithinArea(pos);

				if(!wasInArea && isInArea)
				{
					onEnter.Invoke(this.gameObject, Evaluate(pos));
				}
				else if(wasInArea && isInArea)
				{
					onUpdate.Invoke(this.gameObject, Evaluate(pos));
				}
				else if(!init && wasInArea && !isInArea)
				{
					onExit.Invoke(this.gameObject, Evaluate(pos));
				}
				
				_isInArea[i] = isInArea;
			}
		}
	}
