/*
 * A tray plate whose disk scales up from zero when food first lands on it. The disk shrinks back
 * once the plate empties and the last removed food has ended up elsewhere, unless isAllwaysVisible
 * keeps its scale fixed. RemoveFood remembers the last piece, UpdateTrayPlate watches where that
 * piece goes, and AddTrayFood cancels the pending shrink if food arrives meanwhile. A second,
 * front highlight renderer is kept matched to the base highlight, with the opposite cutout sign.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class TemporalTrayPlate : TrayPlate
{
	[Header("Configuration")]
	public Transform plateFrontPivot;
	public Renderer frontHighlightRenderer;
	public Renderer plateRenderer;
    public bool isAllwaysVisible;

	/// <summary>
	/// Animation timers use -1 for idle; starting one stops the other.
	/// </summary>
	protected float _appearAnimationTime = -1;
	protected float _disappearAnimationTime = -1;
	protected float _disappearAnimationDuration;
	protected AnimationCurve _disappearAnimationCurve;
	/// <summary>
	/// Both animations start from the current scale, so a reversal partway through continues from
	/// where the disk is.
	/// </summary>
	protected Vector3 _animationStartScale;
	protected bool _forceShowingPlate;
	/// <summary>
	/// Last food removed from an emptied plate; while non-null it keeps the plate visible until
	/// that piece leaves.
	/// </summary>
	protected FoodInstance _lastFoodPiece;

	public override void SetupTrayPlate(int plateIndex)
	{
		base.SetupTrayPlate(plateIndex);

        if (!isAllwaysVisible)
		    transform.localScale = Vector3.zero;

		_disappearAnimationCurve = RootBehaviour<Game>.Instance.animationCurveHub.tray.hideTemporalPlateCurve;
		_disappearAnimationDuration = _disappearAnimationCurve.Duration();

		frontHighlightRenderer.GetComponent<MeshFilter>().sharedMesh = _mesh;

		plateRenderer.sharedMaterial = RootBehaviour<Game>.Instance.trayManager.plateMaterial;
	}

	public override void UpdateTrayPlate()
	{
		base.UpdateTrayPlate();

		frontHighlightRenderer.transform.rotation = highlightRenderer.transform.rotation;
		frontHighlightRenderer.transform.localScale = highlightRenderer.transform.localScale;

        if (_lastFoodPiece != null)
        {
			// The piece fell to the scene or got tossed
            if (_lastFoodPiece.trayFood != null)
            {
                // If the piece is still tray food and was last on this plate, nothing happens and
                // the plate keeps waiting.
                if (_lastFoodPiece.trayFood.lastTrayPlate != this)
                {
                    AnimateDisappear();
                    _lastFoodPiece = null;
                }
			}
           	else
           	{
               // No tray food means the piece has left the tray entirely, so the disk shrinks.
               AnimateDisappear();
               _lastFoodPiece = null;
           	}
		}

		if (!isAllwaysVisible)
		{
			if (_disappearAnimationTime >= 0)
			{
				_disappearAnimationTime += Time.deltaTime;

				transform.localScale = Vector3.LerpUnclamped(_animationStartScale, Vector3.zero, _disappearAnimationCurve.Evaluate(_disappearAnimationTime));

				if (_disappearAnimationTime > _disappearAnimationDuration)
				{
					// The scale is forced to zero at the end, whatever the last curve value was.
					transform.localScale = Vector3.zero;
					_disappearAnimationTime = -1;
				}
			}
			if (_appearAnimationTime >= 0)
			{
				_appearAnimationTime += Time.deltaTime;

				transform.localScale = Vector3.LerpUnclamped(_animationStartScale, _originalScale, _disappearAnimationCurve.Evaluate(_appearAnimationTime));

				if (_appearAnimationTime > _disappearAnimationDuration)
				{
					_appearAnimationTime = -1;
				}
			}
		}
	}

	public override void LateTick()
	{
		base.LateTick();

		Vector3 pos = GetTargetPosition();
		pos.z += GetDepth(42);
		plateFrontPivot.position = pos;
	}

	public override void ShowPlate()
	{
		// The flag keeps repeated calls from restarting the appear animation; StopShowingPlate
		// shrinks the disk only after such a call.
		if (!_forceShowingPlate)
		{
			AnimateAppear();
			_forceShowingPlate = true;
		}
	}

	public override void StopShowingPlate()
	{
		if (_forceShowingPlate)
		{
			AnimateDisappear();
			_forceShowingPlate = false;
		}
	}

	void AnimateAppear()
	{
		if (!isAllwaysVisible)
		{
			_appearAnimationTime = 0;
			_disappearAnimationTime = -1;
			_animationStartScale = transform.localScale;
		}
	}

	void AnimateDisappear()
	{
		if (!isAllwaysVisible)
		{
			_appearAnimationTime = -1;
			_disappearAnimationTime = 0;
			_animationStartScale = transform.localScale;
		}
	}

	public override void AddTrayFood(TrayFood trayFood)
	{
		// The disk appears only for the first food when no removed piece is pending; otherwise
		// clearing the pending piece cancels the later shrink.
		if (trayFoods.Count == 0 && _lastFoodPiece == null)
		{
			// The first object attached to the tray, expand disk
			AnimateAppear();
		}
		else
		{
			_lastFoodPiece = null;
		}

		base.AddTrayFood(trayFood);
	}

	public override void RemoveFood(FoodInstance foodInstance)
	{
		int prevCount = trayFoods.Count;
		base.RemoveFood(foodInstance);

		// Only a change from non-empty to empty records the piece; removing from an already empty
		// plate leaves it unchanged.
		if (trayFoods.Count == 0 && prevCount > 0)
		{
			// The last object was removed from the tray, remember it
			_lastFoodPiece = foodInstance;
		}
	}

	public override bool IsVisible()
	{
		return !IsEmpty() || isAllwaysVisible || _lastFoodPiece != null;
	}

	/// <summary>
	/// One property block serves both renderers: the back highlight cuts at its own z with sign -1,
	/// and the front one at its own z with sign 1.
	/// </summary>
	public override void UpdateHighlightRendering()
	{
		_highlightPropertyBlock.SetFloat(_alphaID, _highlightAlpha);
		_highlightPropertyBlock.SetFloat(_CutoutZID, highlightRenderer.transform.position.z);
		_highlightPropertyBlock.SetFloat(_CutoutSignID, -1);
		highlightRenderer.SetPropertyBlock(_highlightPropertyBlock);

		_highlightPropertyBlock.SetFloat(_CutoutZID, frontHighlightRenderer.transform.position.z);
		_highlightPropertyBlock.SetFloat(_CutoutSignID, 1);
		frontHighlightRenderer.SetPropertyBlock(_highlightPropertyBlock);
	}

	public override void EnableHighlight()
	{
		base.EnableHighlight();
		frontHighlightRenderer.gameObject.SetActive(true);
	}

	public override void DisableHighlight()
	{
		base.DisableHighlight();
		frontHighlightRenderer.gameObject.SetActive(false);
	}
}
