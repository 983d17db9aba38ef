/*
 * Drives the tray flap. Tick watches whether the tray manager reports the tray open and rotates
 * hidePivot toward its original rotation, or toward 45 degrees about X from it when closed. Toggle
 * cross-fades between the food and condiments selection clips. Setup reads the first two children
 * of animatedPivot and must run before Tick.
 */
using System;
using UnityEngine;

[Serializable]
public class TrayFlap : SubComponent
{
	[Header("References")]
	private Transform _foodIndicator;
	private Transform _condimentsIndicator;
	public Transform animatedPivot;
	public Transform hidePivot;
	TrayManager _trayManager;

	[Header("Animation")]
	public Animation trayAnimation;
	public AnimationClip selectFood;
	public AnimationClip selectCondiments;

	Quaternion _hideOriginalRotation;

	Quaternion _hideTargetRotation;
	Quaternion _hideStartRotation;
	float _hideAnimationTime = -1;
	float _hideAnimationDuration = 0.2f;
    
    Vector3 _selectedLocalPosition;
    Vector3 _nonSelectedLocalPosition;
    private string _selectFoodAnimationID;
    private string _selectCondimentsAnimationID;

    bool _isShowing = true;
	/// <summary>
	/// Starts true, so a tray that is closed on the first Tick animates shut.
	/// </summary>
	bool _isTrayOpen = true;

	public override void Setup()
	{
		base.Setup();

		_trayManager = master as TrayManager;

		_foodIndicator = animatedPivot.GetChild(0);
		_condimentsIndicator = animatedPivot.GetChild(1);

		_hideOriginalRotation = hidePivot.localRotation;

		_selectedLocalPosition = _foodIndicator.localPosition;
		_nonSelectedLocalPosition = _condimentsIndicator.localPosition;

        _selectFoodAnimationID = selectFood.name;
        _selectCondimentsAnimationID = selectCondiments.name;

        // Both selection clips play at four times normal speed.
        trayAnimation[_selectFoodAnimationID].speed = 4f;
        trayAnimation[_selectCondimentsAnimationID].speed = 4f;

		UpdateFlapTransforms();
	}

	public override void Tick()
	{
		base.Tick();

		bool isTrayOpen = _trayManager.IsOpen();
		if (_isTrayOpen != isTrayOpen)
		{
			_isTrayOpen = isTrayOpen;

			_hideAnimationTime = 0;
			// Starting from the current rotation lets a change during an animation reverse
			// smoothly.
			_hideStartRotation = hidePivot.localRotation;
			_hideTargetRotation = isTrayOpen ? _hideOriginalRotation : _hideOriginalRotation * Quaternion.AngleAxis(45, Vector3.right);
		}

		if (_hideAnimationTime >= 0)
		{
			_hideAnimationTime += Time.deltaTime;
			// Quaternion.Lerp clamps t, so the last frame past 0.2 seconds lands exactly on the
			// target.
			hidePivot.localRotation = Quaternion.Lerp(_hideStartRotation, _hideTargetRotation, _hideAnimationTime / _hideAnimationDuration);
			if (_hideAnimationTime > _hideAnimationDuration)
			{
				_hideAnimationTime = -1;
			}
		}
	}
    
	private void UpdateFlapTransforms()
	{
        trayAnimation.CrossFade(_isShowing ? _selectFoodAnimationID : _selectCondimentsAnimationID, 0.1f);
	}

    public void Toggle()
    {
        _isShowing = !_isShowing;

		UpdateFlapTransforms();
    }
}
