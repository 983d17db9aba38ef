/*
 * Base for a tray section seen through its own camera. Show and Hide slide that camera's local y
 * toward its original height or two units above it. Tick advances the curve, writes the camera
 * position and switches the camera on or off as the tray manager's visibility changes. A finished
 * hide asks the tray manager to switch depth and disables the camera. Init must run in play mode
 * before Setup, which reads the camera transform.
 */
using System;
using UnityEngine;

public class SubTray : SubComponent
{
	[Header("References")]
	public Camera camera;
	public Transform itemsGroup;
	protected Transform _cameraTrans;
	[NonSerialized] public int layer;

	protected TrayManager _trayManager;

	private AnimationCurve _showAnimationCurve;
	private float _showAnimationDuration;
	/// <summary>
	/// -1 means idle; any value from 0 up is the elapsed time of a running animation.
	/// </summary>
	private float _showAnimationTime = -1f;
	private float _showAnimationStart;
	private float _showAnimationEnd;

	protected Vector3 _cameraPosition;
	protected Vector3 _cameraOriginalPosition;

	protected bool _isShowing = true;
	bool _isVisible;
	
	public override void Init()
	{
		base.Init();

		if (Application.isPlaying)
		{
			_cameraTrans = camera.transform;
		}
	}

	public override void Setup()
	{
		_trayManager = master as TrayManager;

		_cameraOriginalPosition = _cameraTrans.localPosition;
		_cameraPosition = _cameraOriginalPosition;
	}

	public override void Tick()
	{
		base.Tick();

		if (_showAnimationTime >= 0)
		{
			_showAnimationTime += Time.deltaTime;

			float t = _showAnimationCurve.Evaluate(_showAnimationTime);
			// LerpUnclamped lets the curve overshoot the start and end heights.
			_cameraPosition.y = Mathf.LerpUnclamped(_showAnimationStart, _showAnimationEnd, t);

			if (_showAnimationTime > _showAnimationDuration)
			{
				_showAnimationTime = -1;

				if (!_isShowing)
				{
					_trayManager.SwitchDepth();
					camera.enabled = false;
				}
			}
		}
		
		_cameraTrans.localPosition = _cameraPosition;

		// Check if tray is visible
		bool isVisible = _trayManager.IsVisible();
		// The camera is enabled or disabled only when visibility changes.
		if (_isVisible != isVisible)
		{
			_isVisible = isVisible;
			camera.enabled = _isVisible;
		}
	}

	public virtual void Hide(bool animate = true)
	{
		_isShowing = false;

		Animate(RootBehaviour<Game>.Instance.animationCurveHub.tray.subTrayHideOffsetCurve, _cameraOriginalPosition.y + 2f, animate);
	}

	public virtual void Show(bool animate = true)
	{
		_isShowing = true;

		Animate(RootBehaviour<Game>.Instance.animationCurveHub.tray.subTrayShowOffsetCurve, _cameraOriginalPosition.y, animate);
	}

	public void Toggle()
	{
		_isShowing = !_isShowing;

		if (_isShowing)
		{
			Show();
		}
		else
		{
			Hide();
		}
	}

	private void Animate(AnimationCurve curve, float target, bool animate = true)
	{
		_showAnimationCurve = curve;
		_showAnimationDuration = curve.Duration();
		// With animate false the time starts at the duration, so the next Tick jumps to the end
		// and finishes.
		_showAnimationTime = animate ? 0 : _showAnimationDuration;
		_showAnimationStart = _cameraTrans.localPosition.y;
		_showAnimationEnd = target;
		camera.enabled = true;
	}

	public void SetHorizontalPosition(float pos)
	{
		_cameraPosition.x = pos;
	}

	public void SwitchDepth()
	{
		// A showing sub tray gets depth 2, otherwise 1.
		camera.depth = _isShowing ? 2 : 1;
	}

	public virtual void OnOpenMainTray()
	{
		camera.enabled = true;
	}

	public virtual void OnCloseMainTray()
	{
	}

	public bool IsAnimating()
	{
		return _showAnimationTime != -1;
	}

	public bool IsShowing()
	{
		return _isShowing;
	}
}
