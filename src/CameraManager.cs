/*
 * Keeps the scene cameras, animates zooms by moving the main camera's parent pivot, and picks
 * which camera renders a given layer. Awake records the pivot's starting local pose, Setup fetches
 * the tray manager, and Tick advances any running zoom. ZoomTo and ZoomFrom first snap the pivot
 * back to that recorded pose, so every zoom is measured from it rather than from where the last
 * zoom stopped. GetCamera checks the photo camera first, then the main camera, then asks the tray
 * manager.
 */
#pragma warning disable 618

using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class CameraManager : MasterBehaviour
{
	public new Camera mainCamera;			        // Main camera used for regular rendering and shadow casting
	public Camera guiCamera;			            // Camera used for regular interactive UI rendering
	public Camera trayCamera;		                // Camera used for rendering the Throw trays and cat trays
	public Camera trayBackgroundCamera;	            // Camera used for rendering the background of the trays

	private Camera _currentPhotoCamera;             // Optional camera used to render the photo

    private AnimationCurve _animationCurve;
    private float _animationDuration;
    private Vector3 _animationStartPosition;
    private Vector3 _animationEndPosition;
    /// <summary>
    /// A value of -1 means no zoom is running; Tick and IsAnimating both test for a value of zero
    /// or more.
    /// </summary>
    private float _animationTime = -1f;

	/// <summary>
	/// Zooming moves and resets this parent transform, so the camera keeps its own local offset
	/// from it.
	/// </summary>
	private Transform _zoomPivot;
	private Vector3 _originalMainCameraPosition;
	private Quaternion _originalMainCameraRotation;

	private TrayManager _trayManager;

    public CameraManager() { }

	public void Awake()
	{
        // Outside play mode nothing is resolved, so the pivot stays unset.
        if (Application.isPlaying)
        {
            if (mainCamera == null)	
            {
                mainCamera = Camera.main; // Camera with "MainCamera" tag
            }

            if (guiCamera == null)
            {
                GameObject guiCameraGO = GameObject.FindWithTag("GUICamera");
                if (guiCameraGO != null)
                {
                    guiCamera = guiCameraGO.GetComponent<Camera>(); // Camera with "GUICamera" tag
                }
            }

            // The main camera must have a parent, or the pivot is null and the next line throws.
            _zoomPivot				        = mainCamera.transform.parent;
            _originalMainCameraPosition		= _zoomPivot.localPosition;
            _originalMainCameraRotation		= _zoomPivot.localRotation;
        }
	}

	public override void Setup()
	{
		base.Setup();
		_trayManager = Game.Instance.trayManager;
	}

	public override void Tick()
	{
		if (_animationTime >= 0f)
		{
			// Each step is capped at 1/15 s, so a long hitch barely jumps the curve: a 0.5 s stall
			// advances the time by only about 0.067.
			_animationTime += Mathf.Min(Time.deltaTime, 1f / 15);
            // LerpUnclamped lets curve values below 0 or above 1 overshoot the start or end
            // position.
            Vector3 position = Vector3.LerpUnclamped(_animationStartPosition, _animationEndPosition, _animationCurve.Evaluate(_animationTime));
			_zoomPivot.localPosition = position;

			// The frame that reaches the duration still evaluates the curve, so the pivot lands on
			// the curve's final value before the animation stops.
			if (_animationTime >= _animationDuration)
			{
				_animationTime = -1f;
			}
		}
	}

	public void ResetCameraPosition()
	{
		_zoomPivot.localPosition = _originalMainCameraPosition;
		_zoomPivot.localRotation = _originalMainCameraRotation;
	}

	public void ZoomTo(Vector3 offset, bool zoomIn = true, bool resetAnimationTime = true)
	{
		ResetCameraPosition();

		Vector3 currentPosition = _zoomPivot.localPosition;
		// The offset is given in world space and converted into the space of the pivot's parent
		// before it is added to localPosition.
		AnimateZoom(currentPosition, currentPosition + ToPivotParentSpace(offset), zoomIn, resetAnimationTime);
	}

	public void ZoomFrom(Vector3 offset, bool zoomIn = true, bool resetAnimationTime = true)
	{
		ResetCameraPosition();

		Vector3 currentPosition = _zoomPivot.localPosition;
		// The reverse of ZoomTo: it starts at the offset position and animates back to the
		// recorded pose.
		AnimateZoom(currentPosition + ToPivotParentSpace(offset), currentPosition, zoomIn, resetAnimationTime);
	}

	private Vector3 ToPivotParentSpace(Vector3 worldOffset)
	{
		Transform parent = _zoomPivot.parent;
		// InverseTransformVector applies the parent's rotation and scale but not its position,
		// which suits an offset. With no parent, local space is world space.
		return parent != null ? parent.InverseTransformVector(worldOffset) : worldOffset;
	}

    public void AnimateZoom(Vector3 startPos, Vector3 endPos, bool zoomIn = true, bool resetAnimationTime = true)
    {
        if (resetAnimationTime)
        {
            // If this is false, a running zoom keeps its elapsed time along the new path. If no
            // zoom was running, the time stays at -1 and nothing moves until it is reset.
            _animationTime = 0f;
        }

        _animationStartPosition = startPos;
        _animationEndPosition = endPos;

        _animationCurve = zoomIn ? Game.Instance.animationCurveHub.camera.zoomInCurve : Game.Instance.animationCurveHub.camera.zoomOutCurve;
        // Tick ends the animation once the elapsed time reaches this duration from the chosen
        // curve.
        _animationDuration = _animationCurve.Duration();
    }

    public bool IsAnimating()
    {
        return _animationTime >= 0f;
    }

    public Camera GetCamera(int layer)
    {
        // The photo camera wins when it is set and its culling mask contains the layer.
        if (_currentPhotoCamera != null && Utils.IsLayerInMask(layer, _currentPhotoCamera.cullingMask))
        {
            return _currentPhotoCamera;
        }

        if (Utils.IsLayerInMask(layer, mainCamera.cullingMask))
        {
            return mainCamera;
        }

        // Any layer culled by neither camera is passed to the tray manager.
        return _trayManager.GetTrayCamera(layer);
    }

    public void SetPhotoCamera(Camera photoCamera)
    {
        // Passing null clears the photo camera, so GetCamera falls back to the main or tray
        // camera.
        _currentPhotoCamera = photoCamera;
    }
}
