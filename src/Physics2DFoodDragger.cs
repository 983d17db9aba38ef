/*
 * Drags a scene food with a 2D target joint that pulls the food's grab point toward the touch on
 * each physics step. GrabFood adds or reuses the joint and anchors it at the touch point in the
 * food's local space; ReleaseFood disables the joint and drops both references. OnTouchEnd handles
 * three cases: a quick downward swipe at the cutting station hands the touch to the tools, a
 * double tap opens the tray, and a tap while the tray is open throws the food into a temporary
 * tray plate.
 */
using UnityEngine;

public class Physics2DFoodDragger : SceneFoodDragger
{
	protected TargetJoint2D _targetJoint;

	protected Food _draggedFood;

	protected bool _isLerping;

	protected override void OnTouchFixedUpdate(STTouch touch)
	{
		if (_targetJoint != null)
		{
			if (_isLerping)
			{
				// After a hand-over grab, the anchor eases toward the food's origin at a rate of
				// deltaTime times 20. Easing stops once the anchor is within 0.1 units (squared
				// length 0.01).
				_targetJoint.anchor = Vector2.Lerp(_targetJoint.anchor, Vector2.zero, Time.deltaTime * 20f);
				_isLerping = _targetJoint.anchor.sqrMagnitude > 0.01f;
			}
			Vector3 touchPosition = TouchToPos(touch);
			_targetJoint.target = touchPosition;
		}
	}

	protected override void OnTouchUpdate(STTouch touch)
	{
		base.OnTouchUpdate(touch);
		// Any update that is not a tap resets the tap count, so dragging between taps breaks a
		// double tap.
		if (!touch.Tapped && _draggedFood != null)
		{
			_draggedFood.ResetTapCount();
		}
	}

	private bool CheckIfIsCutDrag(STTouch touch)
	{
		if (_stationManager.station.type == StationType.Cutting)
		{
			// A smaller screen y means the touch moved down, and only a downward move passes the
			// touch on. Any swipe at the cutting station returns true, so OnTouchEnd stops there
			// either way.
			if (touch.Position.y < touch.StartPosition.y)
			{
				CancelTouch(touch);
				Game.Instance.toolManager.PassTouchFromStation(touch);
			}
			return true;
		}
		return false;
	}

	protected override void OnTouchEnd(STTouch touch, bool canceled = false)
	{
		if (canceled)
		{
			return;
		}
		// A swipe must last under 0.5 seconds, move more than 5 DI units, and not end over the
		// tray.
		if (Game.time - touch.StartTime < 0.5f)
		{
			bool isSwipe = Vector2.Distance(touch.ComputeDIPos(touch.StartPosition), touch.DIPos()) > 5f;
			isSwipe = isSwipe && !_trayManager.IsScreenPositionOverTray(touch.Position, 0f, -1f);
			if (isSwipe && CheckIfIsCutDrag(touch))
			{
				return;
			}
		}
		if (touch.Tapped)
		{
			if (_draggedFood.CheckDoubleTap())
			{
				_trayManager.Open(true, false);
			}
		}
		else
		{
			_draggedFood.ResetTapCount();
		}
		if (touch.Tapped && _trayManager.IsOpen() && _draggedFood.dragger == this)
		{
			_draggedFood.dragger = null;
			if ((bool)_draggedFood && (bool)_draggedFood.gameObject)
			{
				Game.Instance.foodAudioController.PlayFoodThrown(_draggedFood.foodInstance);
				_foodManager.PassFoodToTray((SceneFood)_draggedFood, TrayPlateType.Temporal);
			}
		}
	}

	protected override void GrabFood(FoodInstance foodInstance, STTouch touch, FoodDragger foodDragger = null)
	{
		_draggedFood = foodInstance.foodGameObject;
		_targetJoint = _draggedFood.GetComponent<TargetJoint2D>();
		_draggedFood.dragger = this;
		if (_targetJoint == null)
		{
			// Added once with fixed tuning; the joint stays on the object and is reused by later
			// grabs.
			_targetJoint = _draggedFood.gameObject.AddComponent<TargetJoint2D>();
			_targetJoint.maxForce = 500f;
			_targetJoint.dampingRatio = 10.5f;
			_targetJoint.frequency = 2f;
		}
		if (foodDragger != null)
		{
			_isLerping = true;
		}
		_targetJoint.enabled = true;
		_targetJoint.anchor = _draggedFood.transform.InverseTransformPoint(TouchToPos(touch));
	}

	protected override void ReleaseFood(FoodInstance foodInstance, bool isIntentionalReleaseByPlayer)
	{
		// With no joint, nothing is held, so there is nothing to release.
		if (!(_targetJoint != null))
		{
			return;
		}
		_targetJoint.enabled = false;
		_targetJoint = null;
		if (_draggedFood.dragger == this)
		{
			_draggedFood.dragger = null;
		}
		_draggedFood = null;
	}
}
