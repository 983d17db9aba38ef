/*
 * Holds and animates a stack of foods on one plate of a tray. SetupTrayPlate must run first: it
 * caches the tray curves, the tray manager, the graphics pivot and the rest transforms, and
 * measures the offset from the previous plate. Each UpdateTrayPlate call then follows the previous
 * plate, advances the bounce tilt, the shadow scale and the highlight timers, and ends in
 * UpdateFoodPositions. That method lays out the stacked foods and flies newly added ones in on a
 * jump arc. AddTrayFood and RemoveFood change the list and restart a food-count transition that
 * recomputes each food's target offset, scale, rotation and shadow. The timers hold -1 when idle,
 * and HoveringFood input together with in-flight foods drives the highlight.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// ShowPlate, StopShowingPlate, OnFoodImpactPlate, Pressed, Released and the OnHover hooks are
/// empty here, and IsVisible always returns true, so subclasses fill in that behaviour.
/// </summary>
public class TrayPlate : MasterBehaviour
{
	/// <summary>
	/// Must be called before the first UpdateTrayPlate, since every cached reference and rest value
	/// used there is filled in here.
	/// </summary>
	public virtual void SetupTrayPlate(int plateIndex)
	{
		this.plateIndex = plateIndex;
		this._trayCurves = RootBehaviour<Game>.Instance.animationCurveHub.tray;
		this._trayManager = RootBehaviour<Game>.Instance.trayManager;
		// Bounce tilts are applied to this first child, so the root transform's position and scale
		// stay free for layout and sizing.
		this._graphicsPivot = base.transform.GetChild(0);
		this._originalScale = base.transform.localScale;
		this._originalRotation = this._graphicsPivot.localRotation;
		// If no previous plate is returned, _originalOffset keeps its default of zero.
		TrayPlate trayPlate = this._trayManager.GetTrayPlate(plateIndex - 1);
		if (trayPlate != null)
		{
			// This is measured in local space at rest. UpdateTrayPlate multiplies it by GetSize,
			// so the gap to the previous plate scales with this plate.
			this._originalOffset = base.transform.localPosition - trayPlate.transform.localPosition;
		}
		this._reactToFoodBounceAnimationDuration = this._trayCurves.foodBouncePlateReactionRotationCurve.Duration();
		if (this.shadowPivot != null)
		{
			this._shadowOriginalScale = this.shadowPivot.localScale;
		}
		if (this.highlightRenderer != null)
		{
			MeshFilter meshFilter = this.highlightRenderer.GetComponent<MeshFilter>();
			// The mesh comes from the tray manager and is assigned as sharedMesh, so it is not
			// copied per plate.
			this._mesh = this._trayManager.highlightMesh.GetMesh();
			meshFilter.sharedMesh = this._mesh;
			this._highlightPropertyBlock = new MaterialPropertyBlock();
			this._alphaID = Shader.PropertyToID("_Alpha");
			this._CutoutZID = Shader.PropertyToID("_Cutout");
			this._CutoutSignID = Shader.PropertyToID("_CutoutSign");
			this._highlightOriginalScale = this.highlightRenderer.transform.localScale;
			this._highlightOriginalRotation = this.highlightRenderer.transform.localRotation;
			// This is the alpha that the appear animation lerps toward.
			this._highlightOriginalAlpha = 0.3f;
			this._highlightAppearAnimationDuration = this._trayCurves.highlightAppearScaleCurve.Duration();
			this._highlightDisappearAnimationDuration = this._trayCurves.highlightDisappearScaleCurve.Duration();
			// The highlight starts invisible. ShowHighlight later captures this zero scale as the
			// start of the appear animation.
			this.highlightRenderer.transform.localScale = Vector3.zero;
			this.highlightRenderer.gameObject.SetActive(false);
		}
		// The curve set is picked by plateType: Normal plates use one set and every other type
		// uses the other.
		this._foodCountTransitionAnimationCurves = ((this.plateType != TrayPlateType.Normal) ? this._trayCurves.foodCountChangeTrayFoodOffsetScaleTransitionCurve : this._trayCurves.foodCountChangeTrayFoodNormalPlateOffsetScaleTransitionCurve);
		this._foodCountTransitionAnimationDuration = this._foodCountTransitionAnimationCurves.Duration();
		// The plate starts empty, so its shadow is shrunk to zero. AddTrayFood grows it back when
		// the first food arrives.
		this.AnimateShadow(Vector3.zero, RootBehaviour<Game>.Instance.animationCurveHub.tray.shadowDisappearCurve);
		// This value is the denominator for the fill ratio and the cap for the surplus count in
		// UpdateFoodPositions.
		this.maxFoodPerPlate = (float)RootBehaviour<Game>.Instance.limitsHub.maxVisibleFoodsPerPlate;
	}

	/// <summary>
	/// Returns a world position. For a dynamically positioned plate that has a predecessor, the
	/// local rest position is converted through the previous plate's parent. Otherwise it falls
	/// back to GetBasePosition, which is shifted by 0.5 in z.
	/// </summary>
	public Vector3 GetAnimatedTargetPosition()
	{
		if (this.isDinamicallyPositioned && this.plateIndex > 0)
		{
			TrayPlate trayPlate = this._trayManager.GetTrayPlate(this.plateIndex - 1);
			if (trayPlate != null)
			{
				// Uses the rest size of 1 rather than the current size, so this returns the rest
				// position the plate will settle at.
				Vector3 position = trayPlate.transform.localPosition + this._originalOffset;
				return trayPlate.transform.parent.TransformPoint(position);
			}
		}
		return this.GetBasePosition();
	}

	/// <summary>
	/// The order matters. Position comes first so foods are laid out around the current plate
	/// position. The highlight is chosen from _highlightIsLerpingFood as set by the previous
	/// frame's UpdateFoodPositions, because that flag is reset and recomputed at the end of this
	/// method.
	/// </summary>
	public virtual void UpdateTrayPlate()
	{
		if (this.isDinamicallyPositioned && this.plateIndex > 0)
		{
			TrayPlate trayPlate = this._trayManager.GetTrayPlate(this.plateIndex - 1);
			if (trayPlate != null)
			{
				// Example: an offset of (1,0,0) at size 0.5 places this plate 0.5 units from the
				// previous one.
				base.transform.localPosition = trayPlate.transform.localPosition + this._originalOffset * this.GetSize();
			}
		}
		if (this._hoveringTrayFood != null)
		{
			this._hoveringAnimationTime += Time.deltaTime;
		}
		else
		{
			this._hoveringEndAnimationTime += Time.deltaTime;
		}
		// The weight eases toward 1 while hovering and toward 0 otherwise, at 5 per second, so a
		// full swing takes 0.2 s. The loop time therefore slows to a stop instead of freezing at
		// once.
		this._hoveringWeight = Mathf.MoveTowards(this._hoveringWeight, (!(this._hoveringTrayFood != null)) ? 0f : 1f, Time.deltaTime * 5f);
		this._hoveringLoopAnimationTime += Time.deltaTime * this._hoveringWeight;
		Quaternion pivotRotation = this._originalRotation;
		bool isBouncing = false;
		// A value of -1 means no bounce. ReactToBounce starts one by setting it to 0.
		if (this._reactToFoodBounceAnimationTime >= 0f)
		{
			this._reactToFoodBounceAnimationTime += Time.deltaTime;
			isBouncing = true;
			if (this._reactToFoodBounceAnimationTime > this._reactToFoodBounceAnimationDuration)
			{
				// On the frame the bounce ends, pivotRotation stays at _originalRotation and is
				// still written below, so the pivot returns to rest.
				this._reactToFoodBounceAnimationTime = -1f;
			}
			else
			{
				// The curve value is scaled per axis by the bounce factor and applied as Euler
				// angles on top of the rest rotation.
				pivotRotation *= Quaternion.Euler(Vector3.Scale(this._reactToFoodBounceFactor, this._trayCurves.foodBouncePlateReactionRotationCurve.Evaluate(this._reactToFoodBounceAnimationTime, 1f)));
			}
		}
		// Outside a bounce the pivot rotation is not touched.
		if (isBouncing)
		{
			this._graphicsPivot.localRotation = pivotRotation;
		}
		if (this._shadowAnimationTime >= 0f)
		{
			this._shadowAnimationTime += Game.deltaTime;
			float shadowProgress = this._shadowAnimationCurve.Evaluate(this._shadowAnimationTime);
			Vector3 shadowOriginalScale = this._shadowOriginalScale;
			// LerpUnclamped lets the curve overshoot the target. Only x and z animate, and y keeps
			// the original shadow scale.
			shadowOriginalScale.x = Mathf.LerpUnclamped(this._shadowStartScale.x, this._shadowScaleTarget.x, shadowProgress);
			shadowOriginalScale.z = Mathf.LerpUnclamped(this._shadowStartScale.z, this._shadowScaleTarget.z, shadowProgress);
			this.shadowPivot.localScale = shadowOriginalScale;
			if (this._shadowAnimationTime >= this._shadowAnimationDuration)
			{
				this._shadowAnimationTime = -1f;
			}
		}
		// These run every frame, but their guards make them start an animation only when the state
		// changes.
		if (this._highlightIsHovering || this._highlightIsLerpingFood)
		{
			this.ShowHighlight();
		}
		else
		{
			this.HideHighlight();
		}
		if (this._highlightAppearAnimationTime >= 0f)
		{
			// A time of exactly 0 marks the first appear frame, so the object is activated and the
			// indication sound plays once.
			if (this._highlightAppearAnimationTime == 0f)
			{
				this.EnableHighlight();
				this._trayManager.audioController.TrayIndication(this.highlightRenderer.transform.position);
			}
			this._highlightAppearAnimationTime += Game.deltaTime;
			// The scale curve is sampled in seconds, while the rotation and alpha curves below use
			// progress normalised by the duration.
			this._highlightScale = Vector3.LerpUnclamped(this._highlightStartAnimationScale, this._highlightOriginalScale, this._trayCurves.highlightAppearScaleCurve.Evaluate(this._highlightAppearAnimationTime));
			this.highlightRenderer.transform.localScale = this._highlightScale;
			float appearProgress = this._highlightAppearAnimationTime / this._highlightAppearAnimationDuration;
			float appearAngle = this._trayCurves.highlightAppearRotationCurve.Evaluate(appearProgress);
			this._highlightAlpha = Mathf.LerpUnclamped(this._highlightStartAnimationAlpha, this._highlightOriginalAlpha, this._trayCurves.highlightAppearAlphaCurve.Evaluate(appearProgress));
			// Once the duration has passed, alpha is no longer sent to the renderer, and the
			// rotation keeps turning on the loop curve using the time past the end. The appear
			// timer is never reset here, so the highlight stays shown until HideHighlight.
			if (this._highlightAppearAnimationTime < this._highlightAppearAnimationDuration)
			{
				this.UpdateHighlightRendering();
			}
			else
			{
				appearAngle += this._trayCurves.highlightAppearRotationLoopCurve.Evaluate(this._highlightAppearAnimationTime - this._highlightAppearAnimationDuration);
			}
			this.highlightRenderer.transform.localRotation = this._highlightOriginalRotation * Quaternion.Euler(0f, 0f, appearAngle);
		}
		else if (this._highlightDisappearAnimationTime >= 0f)
		{
			this._highlightDisappearAnimationTime += Game.deltaTime;
			float disappearProgress = this._highlightDisappearAnimationTime / this._highlightDisappearAnimationDuration;
			// The highlight shrinks from _highlightScale, which is the scale reached on the last
			// appear frame.
			Vector3 localScale = this._highlightScale * this._trayCurves.highlightDisappearScaleCurve.Evaluate(this._highlightDisappearAnimationTime);
			this.highlightRenderer.transform.localScale = localScale;
			float disappearAngle = this._trayCurves.highlightDisappearRotationCurve.Evaluate(disappearProgress);
			this.highlightRenderer.transform.localRotation = this._highlightOriginalRotation * Quaternion.Euler(0f, 0f, disappearAngle);
			this._highlightAlpha = this._highlightStartAnimationAlpha * this._trayCurves.highlightDisappearAlphaCurve.Evaluate(disappearProgress);
			this.UpdateHighlightRendering();
			// After this, both timers are -1, so neither branch runs until ShowHighlight starts
			// again.
			if (this._highlightDisappearAnimationTime > this._highlightDisappearAnimationDuration)
			{
				this.DisableHighlight();
				this._highlightDisappearAnimationTime = -1f;
			}
		}
		this.UpdateFoodPositions();
	}

	/// <summary>
	/// A MaterialPropertyBlock sets the values per renderer without creating a material instance.
	/// The cutout sign is forced to 0 on every call.
	/// </summary>
	public virtual void UpdateHighlightRendering()
	{
		this._highlightPropertyBlock.SetFloat(this._alphaID, this._highlightAlpha);
		this._highlightPropertyBlock.SetFloat(this._CutoutSignID, 0f);
		this.highlightRenderer.SetPropertyBlock(this._highlightPropertyBlock);
	}

	public virtual void EnableHighlight()
	{
		this.highlightRenderer.gameObject.SetActive(true);
	}

	public virtual void DisableHighlight()
	{
		this.highlightRenderer.gameObject.SetActive(false);
	}

	/// <summary>
	/// The guard allows a restart only while idle (-1) or on the very first frame (0). It captures
	/// the current alpha, rotation and scale, so an appear can pick up from a half-finished
	/// disappear. It also cancels any disappear.
	/// </summary>
	public virtual void ShowHighlight()
	{
		if (this._highlightAppearAnimationTime <= 0f)
		{
			this._highlightStartAnimationAlpha = this._highlightAlpha;
			this._highlightOriginalRotation = this.highlightRenderer.transform.localRotation;
			this._highlightStartAnimationScale = this.highlightRenderer.transform.localScale;
			this._highlightAppearAnimationTime = 0f;
			this._highlightDisappearAnimationTime = -1f;
		}
	}

	/// <summary>
	/// Acts only while an appear is running or finished. The disappear scale is taken from
	/// _highlightScale rather than captured here.
	/// </summary>
	public virtual void HideHighlight()
	{
		if (this._highlightAppearAnimationTime >= 0f)
		{
			this._highlightStartAnimationAlpha = this._highlightAlpha;
			this._highlightOriginalRotation = this.highlightRenderer.transform.localRotation;
			this._highlightDisappearAnimationTime = 0f;
			this._highlightAppearAnimationTime = -1f;
		}
	}

	public virtual void ShowPlate()
	{
	}

	public virtual void StopShowingPlate()
	{
	}

	protected virtual void UpdateFoodPositions()
	{
		int count = this.trayFoods.Count;
		// Example: 5 foods with a maximum of 20 give a fill ratio of 0.25.
		float fillRatio = (float)count / this.maxFoodPerPlate;
		if (this._foodCountTransitionAnimationTime >= 0f)
		{
			// AddTrayFood sets a 0.4 s delay before the transition starts. RemoveFood sets -1, so
			// the transition starts on the next update.
			if (this._foodCountTransitionAnimationTimeOffset > 0f)
			{
				this._foodCountTransitionAnimationTimeOffset -= Game.deltaTime;
			}
			else
			{
				// Targets are computed once, when the transition starts. Current values become the
				// start values, so an interrupted transition blends from where each food was.
				if (this._foodCountTransitionAnimationTime == 0f)
				{
					float shadowStrength = this._trayCurves.trayFoodShadowStrengthBasedOnAmountCurve.Evaluate(fillRatio);
					for (int i = 0; i < this.trayFoods.Count; i++)
					{
						TrayFood trayFood = this.trayFoods[i];
						trayFood.trayFoodCountStartScale = this.trayFoods[i].transform.localScale;
						trayFood.trayFoodCountStartVerticalOffset = trayFood.trayFoodCountVerticalOffset;
						trayFood.trayFoodCountStartOffset = trayFood.trayFoodCountOffset;
						trayFood.trayFoodRotationStart = trayFood.trayFoodRotation;
						trayFood.trayFoodShadowStart = trayFood.trayFoodShadow;
						// The last food in the list is the top and gets 0. Example: with count 5
						// and max 20, food 0 gets 4/20 = 0.2.
						float distanceFromTop = (float)(count - 1 - i) / this.maxFoodPerPlate;
						trayFood.trayFoodCountTargetScale = this.trayFoods[i].originalScale * this._trayCurves.foodCountChangeTrayFoodOverallScaleBasedOnAmountCurve.Evaluate(distanceFromTop);
						if (this.plateType != TrayPlateType.Normal)
						{
							float offsetDistribution = this._trayCurves.trayFoodTemporaryPlateOffsetDistributionCurve.Evaluate(distanceFromTop);
							float horizontalDistribution = this._trayCurves.trayFoodTemporaryPlateHorizontalOffsetDistributionCurve.Evaluate(distanceFromTop);
							float foodWidth = Mathf.Abs(trayFood.meshRenderer.bounds.size.x);
							float spreadScale = Mathf.Lerp(1f, 0.9f, Mathf.Abs(horizontalDistribution));
							// Urchins are treated as 1.5 times wider for spacing and overflow.
							if (trayFood.foodInstance.blueprint.Type == FoodType.URCHIN)
							{
								foodWidth *= 1.5f;
							}
							if (distanceFromTop > 0f)
							{
								// Wider foods get less horizontal spread. The factor falls from 1
								// at width 0.4 to 0.5 at width 0.6 (Lerp clamps outside that
								// range), and the top food (distanceFromTop == 0) is exempt.
								horizontalDistribution *= Mathf.Lerp(1f, 0.5f, (foodWidth - 0.4f) / 0.2f);
							}
							trayFood.trayFoodCountTargetScale *= spreadScale;
							float horizontalAmount = this._trayCurves.trayFoodTemporaryPlateHorizontalOffsetNormalPlateBasedOnAmountCurve.Evaluate(fillRatio);
							float verticalAmount = this._trayCurves.trayFoodTemporaryPlateVerticalOffsetNormalPlateBasedOnAmountCurve.Evaluate(fillRatio);
							// Even indices go left (-1) and odd indices go right (+1), so the
							// stack zigzags.
							float side = (float)((i % 2 != 1) ? -1 : 1);
							trayFood.trayFoodCountTargetOffset = side * horizontalDistribution * horizontalAmount;
							// This is how far the food's outer edge passes 0.5. Example: offset
							// 0.3 and width 0.35 give an overflow of 0.15, which is under the cap
							// of 0.225. The offset is pulled back to 0.15 and the scale is
							// multiplied by Lerp(1, 0.6, 1) = 0.6.
							float overflow = Mathf.Abs(trayFood.trayFoodCountTargetOffset) + foodWidth - 0.5f;
							if (overflow > 0f && distanceFromTop > 0f)
							{
								overflow = Mathf.Min(overflow, Mathf.Abs(trayFood.trayFoodCountTargetOffset) * 0.75f);
								trayFood.trayFoodCountTargetOffset += -side * overflow;
								trayFood.trayFoodCountTargetScale *= Mathf.Lerp(1f, 0.6f, overflow / 0.15f);
							}
							trayFood.trayFoodCountTargetVerticalOffset = verticalAmount * offsetDistribution;
							// Non-Normal plates tilt foods about X and Z, while Normal plates tilt
							// about Y and Z. The sign follows the same odd/even alternation as the
							// offset.
							trayFood.trayFoodRotationTarget = Quaternion.Euler(((i % 2 != 0) ? 1 : -1) * this._trayCurves.trayFoodTemporaryPlateRotationDistributionCurve.Evaluate(distanceFromTop), 0f, (float)((i % 2 != 0) ? 1 : -1) * this._trayCurves.trayFoodTemporaryPlateRotationDistributionCurve.Evaluate(distanceFromTop));
						}
						else
						{
							float offsetDistribution = this._trayCurves.trayFoodOffsetDistributionCurve.Evaluate(distanceFromTop);
							float horizontalDistribution = this._trayCurves.trayFoodHorizontalOffsetDistributionCurve.Evaluate(distanceFromTop);
							float horizontalAmount = this._trayCurves.trayFoodHorizontalOffsetNormalPlateBasedOnAmountCurve.Evaluate(fillRatio);
							float verticalAmount = this._trayCurves.trayFoodVerticalOffsetNormalPlateBasedOnAmountCurve.Evaluate(fillRatio);
							trayFood.trayFoodCountTargetOffset = (float)((i % 2 != 1) ? -1 : 1) * horizontalDistribution * horizontalAmount;
							trayFood.trayFoodCountTargetVerticalOffset = verticalAmount * offsetDistribution;
							trayFood.trayFoodRotationTarget = Quaternion.Euler(0f, ((i % 2 != 0) ? 1 : -1) * this._trayCurves.trayFoodRotationDistributionCurve.Evaluate(distanceFromTop), (float)((i % 2 != 0) ? 1 : -1) * this._trayCurves.trayFoodRotationDistributionCurve.Evaluate(distanceFromTop));
						}
						trayFood.trayFoodShadowTarget = shadowStrength * this._trayCurves.trayFoodShadowStrengthDistributionCurve.Evaluate(distanceFromTop);
					}
				}
				// While the delay counts down the timer stays at 0, so the targets are computed on
				// the first frame after the delay.
				this._foodCountTransitionAnimationTime += Game.deltaTime;
			}
			if (this._foodCountTransitionAnimationTime > this._foodCountTransitionAnimationDuration)
			{
				this._foodCountTransitionAnimationTime = -1f;
			}
		}
		Vector3 targetPosition = this.GetTargetPosition();
		// Shifted by 0.5 in z, the same as GetBasePosition.
		targetPosition.z += 0.5f;
		// Reset every frame and set again below while any food is early in its jump.
		// UpdateTrayPlate reads it on the next frame.
		this._highlightIsLerpingFood = false;
		// When the timer is idle (-1) these values are still evaluated, but they are used only
		// inside the time > 0 branch.
		float transitionProgress = this._foodCountTransitionAnimationTime / this._foodCountTransitionAnimationDuration;
		Vector3 transitionBlend = this._foodCountTransitionAnimationCurves.Evaluate(this._foodCountTransitionAnimationTime);
		float shadowProgress = this._trayCurves.foodCountChangeTrayFoodShadowTransitionCurve.Evaluate(transitionProgress);
		// Example: 23 foods with a max of 20 give a surplus of 3. Foods 0 to 2 get negative depth
		// indices, and the top 20 use depths 0 to 19 times 0.3.
		int surplusCount = count - (int)this.maxFoodPerPlate;
		if (surplusCount < 0)
		{
			surplusCount = 0;
		}
		// This is the pivot's current bounce tilt relative to rest. It is applied to the foods so
		// they tilt with the plate.
		Quaternion plateTilt = this._graphicsPivot.localRotation * Quaternion.Inverse(this._originalRotation);
		for (int j = this.trayFoods.Count - 1; j >= 0; j--)
		{
			TrayFood stackedFood = this.trayFoods[j];
			// Foods with a dragger are skipped and left where they are.
			if (!(stackedFood.dragger != null))
			{
				if (!(stackedFood == null))
				{
					Vector3 slotPosition = targetPosition;
					int depthIndex = j - surplusCount;
					slotPosition.z += this.GetDepth(depthIndex);
					// The check is strictly greater than 0, so nothing blends on the frame the
					// targets are computed or while the delay holds the timer at 0.
					if (this._foodCountTransitionAnimationTime > 0f)
					{
						stackedFood.trayFoodCountOffset = Mathf.LerpUnclamped(stackedFood.trayFoodCountStartOffset, stackedFood.trayFoodCountTargetOffset, transitionBlend.x);
						stackedFood.trayFoodCountVerticalOffset = Mathf.LerpUnclamped(stackedFood.trayFoodCountStartVerticalOffset, stackedFood.trayFoodCountTargetVerticalOffset, transitionBlend.x);
						stackedFood.trayFoodShadow = Mathf.Lerp(stackedFood.trayFoodShadowStart, stackedFood.trayFoodShadowTarget, shadowProgress);
						stackedFood.trayFoodRotation = Quaternion.Lerp(stackedFood.trayFoodRotationStart, stackedFood.trayFoodRotationTarget, transitionBlend.x);
					}
					if (stackedFood.trayFoodShadowChanged)
					{
						stackedFood.foodInstance.SetShadowStrength(stackedFood.trayFoodShadow);
						MaterialPropertyBlock propertyBlock = stackedFood.foodInstance.GetPropertyBlock();
						stackedFood.meshRenderer.SetPropertyBlock(propertyBlock);
					}
					Vector3 countOffset = new Vector3(stackedFood.trayFoodCountOffset, stackedFood.trayFoodCountVerticalOffset, 0f);
					Quaternion stackRotation = stackedFood.trayFoodRotation;
					// On dynamically positioned plates, 10000 * 20 clamps the Lerp factor to 1, so
					// rotation snaps. Otherwise, at 60 fps the factor is about 0.33 per frame.
					float rotationStep = (!this.isDinamicallyPositioned) ? Time.deltaTime : 10000f;
					Vector3 foodPosition = slotPosition + countOffset;
					Quaternion foodRotation = stackedFood.GetOriginalTrayRotation() * stackRotation;
					stackedFood.lerpedRotation = Quaternion.Lerp(stackedFood.lerpedRotation, foodRotation, rotationStep * 20f);
					foodRotation = plateTilt * stackedFood.lerpedRotation;
					// A time of 0 or more means the food is flying in from a station. It uses the
					// stack pose computed above as its destination.
					if (stackedFood.lerpFromStationAnimationTime >= 0f)
					{
						float jumpTime = stackedFood.lerpFromStationAnimationTime;
						Vector3 position = stackedFood.transform.position;
						if (jumpTime == 0f)
						{
							stackedFood.lerpFromStationStartPosition = position;
							stackedFood.lerpFromStationStartRotation = stackedFood.transform.rotation;
							stackedFood.lerpStartScale = stackedFood.transform.localScale;
							stackedFood.lerpFromStationScaleAnimationTime = 0f;
							stackedFood._lerpBetweenTrayAndSceneAnimationTime = -1f;
							float heightAboveTarget = position.y - targetPosition.y;
							// Example: a start 0.5 above the target gives Lerp(0.2, 1, 0.5) = 0.6.
							// Any start below the target gives 0.8.
							stackedFood.lerpFromStationJumpScaleFactor = ((heightAboveTarget >= 0f) ? Mathf.Lerp(0.2f, 1f, heightAboveTarget) : 0.8f);
							if (this._trayManager.IsAnimating() || this._trayManager.platesTray.IsAnimating())
							{
								// While the tray is animating, the factor is negated and halved
								// (0.6 becomes -0.3). A negative factor switches the height to the
								// tray-transition curve below and flips the sign of the landing
								// bounce.
								stackedFood.lerpFromStationJumpScaleFactor *= -0.5f;
							}
						}
						// Subtracting the start offset keeps jumpTime negative at first, which
						// delays the curves.
						jumpTime -= stackedFood.lerpFromStationStartOffsetTime;
						Vector3 lerpFromStationStartPosition = stackedFood.lerpFromStationStartPosition;
						Vector3 jumpPosition = foodPosition;
						jumpPosition.x = Mathf.LerpUnclamped(lerpFromStationStartPosition.x, foodPosition.x, this._trayCurves.foodJumpToPlateCurve.x.Evaluate(jumpTime));
						float jumpHeight = this._trayCurves.foodJumpToPlateCurve.y.Evaluate(jumpTime);
						if (stackedFood.lerpFromStationJumpScaleFactor > 0f)
						{
							jumpHeight *= stackedFood.lerpFromStationJumpScaleFactor;
						}
						else
						{
							jumpHeight = this._trayCurves.foodJumpToPlateCurveWhileTrayTransitionCurve.Evaluate(jumpTime);
						}
						// The height is the larger of a 0.2 s straight lerp to the target height
						// and the arc above the start height. Because Lerp clamps, the lerp part
						// rests at the target height after 0.2 s.
						jumpPosition.y = Mathf.Max(Mathf.Lerp(lerpFromStationStartPosition.y, foodPosition.y, jumpTime / 0.2f), lerpFromStationStartPosition.y + jumpHeight);
						// Landing counts only after 0.1 s, once the food is at or below its slot.
						// On the first landing frame the plate tilts about an axis perpendicular
						// to the food's start offset, (dy, -dx).
						if (jumpTime > 0.1f && jumpPosition.y <= foodPosition.y)
						{
							if (stackedFood.lerpFromStationBounceAnimationTime == 0f)
							{
								Vector3 startOffset = stackedFood.lerpFromStationStartPosition - targetPosition;
								this.ReactToBounce(new Vector3(startOffset.y, -startOffset.x, 0f));
							}
							stackedFood.lerpFromStationBounceAnimationTime += Time.deltaTime;
						}
						jumpPosition.y += this._trayCurves.foodJumpToPlateBounceCurve.Evaluate(stackedFood.lerpFromStationBounceAnimationTime) * stackedFood.lerpFromStationJumpScaleFactor;
						float rotationProgress = this._trayCurves.foodJumpToPlateRotationCurve.Evaluate(jumpTime);
						if (rotationProgress > 1f)
						{
							// The overshoot past 1 is scaled by the jump factor, so lower or
							// reversed jumps overshoot less or the other way.
							rotationProgress = 1f + (rotationProgress - 1f) * stackedFood.lerpFromStationJumpScaleFactor;
						}
						foodRotation = Quaternion.LerpUnclamped(stackedFood.lerpFromStationStartRotation, foodRotation, rotationProgress);
						foodPosition = jumpPosition;
						stackedFood.lerpFromStationAnimationTime += Game.deltaTime * stackedFood.lerpFromStationStartSpeed;
						// The highlight stays on while any food is within its first 0.4 s of
						// flight.
						this._highlightIsLerpingFood = (this._highlightIsLerpingFood || jumpTime < 0.4f);
						// True on exactly one frame, when jumpTime crosses 0.3, so the impact hook
						// and the collision sound fire once.
						if (jumpTime < 0.3f && jumpTime + Game.deltaTime >= 0.3f)
						{
							this.OnFoodImpactPlate();
							RootBehaviour<Game>.Instance.foodAudioController.PlayCollisionEffect(stackedFood.foodInstance, DateTime.Now, 1f, 0.15f);
						}
						// After 0.7 s the flight ends, and from then on the food simply follows
						// its stack pose.
						if (jumpTime > 0.7f)
						{
							stackedFood.lerpFromStationAnimationTime = -1f;
						}
					}
					stackedFood.transform.SetPositionAndRotation(foodPosition, foodRotation);
				}
			}
		}
	}

	protected virtual void OnFoodImpactPlate()
	{
	}

	/// <summary>
	/// New bounces are ignored while one is still playing.
	/// </summary>
	private void ReactToBounce(Vector3 bounceFactor)
	{
		if (this._reactToFoodBounceAnimationTime < 0f)
		{
			this._reactToFoodBounceFactor = bounceFactor;
			this._reactToFoodBounceAnimationTime = 0f;
		}
	}

	/// <summary>
	/// Does nothing on plates without a shadow pivot.
	/// </summary>
	private void AnimateShadow(Vector3 target, AnimationCurve animationCurve)
	{
		if (this.shadowPivot != null)
		{
			this._shadowAnimationTime = 0f;
			this._shadowStartScale = this.shadowPivot.localScale;
			this._shadowScaleTarget = target;
			this._shadowAnimationCurve = animationCurve;
			this._shadowAnimationDuration = this._shadowAnimationCurve.Duration();
		}
	}

	public virtual void AddTrayFood(TrayFood trayFood)
	{
		// Starts the transition with a 0.4 s delay, even if the food turns out to be a duplicate.
		// A transition that is already running is left as it is.
		if (this._foodCountTransitionAnimationTime < 0f)
		{
			this._foodCountTransitionAnimationTime = 0f;
			this._foodCountTransitionAnimationTimeOffset = 0.4f;
		}
		// The shadow grows only when the plate was empty before this call.
		if (this.trayFoods.Count == 0)
		{
			this.AnimateShadow(this._shadowOriginalScale, RootBehaviour<Game>.Instance.animationCurveHub.tray.shadowAppearCurve);
		}
		for (int i = 0; i < this.trayFoods.Count; i++)
		{
			TrayFood existingFood = this.trayFoods[i];
			// Duplicates are matched by foodInstance. A repeated add leaves the list unchanged.
			if (existingFood.foodInstance == trayFood.foodInstance)
			{
				return;
			}
		}
		// The new index equals the old count, so the food becomes the top of the stack.
		trayFood.SetTrayPlate(this, this.trayFoods.Count);
		this.trayFoods.Add(trayFood);
	}

	public virtual void RemoveFood(FoodInstance foodInstance)
	{
		// The transition restarts with no delay on every call, even when the food is not found.
		this._foodCountTransitionAnimationTime = 0f;
		this._foodCountTransitionAnimationTimeOffset = -1f;
		for (int i = 0; i < this.trayFoods.Count; i++)
		{
			TrayFood trayFood = this.trayFoods[i];
			if (trayFood.foodInstance == foodInstance)
			{
				// Only the first matching entry is removed. The shadow shrinks when that entry was
				// the last one.
				this.trayFoods.Remove(trayFood);
				trayFood.GrabFromTrayPlate(this);
				if (this.trayFoods.Count == 0)
				{
					this.AnimateShadow(Vector3.zero, RootBehaviour<Game>.Instance.animationCurveHub.tray.shadowDisappearCurve);
				}
				return;
			}
		}
	}

	public FoodInstance RemoveTopFood()
	{
		FoodInstance foodInstance = null;
		// A TrashCan plate never gives food back. The method returns null for it and for an empty
		// plate.
		if (this.plateType != TrayPlateType.TrashCan)
		{
			if (this.trayFoods.Count > 0)
			{
				TrayFood trayFood = this.trayFoods[this.trayFoods.Count - 1];
				foodInstance = trayFood.foodInstance;
				this.RemoveFood(foodInstance);
			}
		}
		return foodInstance;
	}

	public bool HasFoodWithBlueprint(FoodBlueprint blueprint)
	{
		for (int i = 0; i < this.trayFoods.Count; i++)
		{
			if (this.trayFoods[i].foodInstance.blueprint == blueprint)
			{
				return true;
			}
		}
		return false;
	}

	public virtual bool IsEmpty()
	{
		return this.trayFoods.Count == 0;
	}

	public virtual float GetSize()
	{
		// The current x scale is divided by the scale captured in setup. Example: growing from 0.5
		// to 1.0 gives 2.
		return base.transform.localScale.x / this._originalScale.x;
	}

	public virtual bool IsVisible()
	{
		return true;
	}

	public Vector3 GetBasePosition()
	{
		Vector3 position = base.transform.position;
		position.z += 0.5f;
		return position;
	}

	public float GetDepth(int foodIndex)
	{
		// Each stack slot is 0.3 deeper in z. Example: index 4 gives 1.2.
		return (float)foodIndex * 0.3f;
	}

	public float GetTopDepthToRenderOverFood()
	{
		// This is the depth of the first free slot above the top food. Example: 3 foods give base
		// z + 0.9.
		return this.GetBasePosition().z + this.GetDepth(this.trayFoods.Count);
	}

	public virtual Vector3 GetTargetPosition()
	{
		return base.transform.position;
	}

	public virtual float GetAnimatedScaleFactor(TrayFood trayFood)
	{
		return 1f;
	}

	public virtual void Pressed(STTouch touch)
	{
	}

	public virtual void Released(STTouch touch)
	{
	}

	public bool HasHoveringFood(bool checkFrameCount = false)
	{
		// With checkFrameCount set, this is true only if HoveringFood was called during the
		// current frame.
		return (this._hoveringTouch != null || this._hoveringTrayFood != null) && (!checkFrameCount || this._hoveringFoodFrameCount == Time.frameCount);
	}

	/// <summary>
	/// Meant to be called every frame while something hovers. A change of food dispatches start
	/// (from null), end (to null) or update (food to food). The same food with a changed touch
	/// dispatches start for a non-null touch and end for null. Anything else is an update.
	/// </summary>
	public virtual void HoveringFood(TrayFood trayFood, STTouch hoveringTouch)
	{
		bool touchChanged = hoveringTouch != this._hoveringTouch;
		this._hoveringTouch = hoveringTouch;
		if (this._hoveringTrayFood != trayFood)
		{
			if (this._hoveringTrayFood == null)
			{
				this._OnHoverStart(trayFood);
			}
			else if (trayFood == null)
			{
				this._OnHoverEnd(trayFood);
			}
			else
			{
				this._OnHoverUpdate(trayFood);
			}
			this._hoveringTrayFood = trayFood;
		}
		else if (touchChanged)
		{
			if (hoveringTouch != null)
			{
				this._OnHoverStart(trayFood);
			}
			else if (hoveringTouch == null)
			{
				this._OnHoverEnd(trayFood);
			}
			else
			{
				this._OnHoverUpdate(trayFood);
			}
		}
		else
		{
			this._OnHoverUpdate(trayFood);
		}
		this._hoveringFoodFrameCount = Time.frameCount;
	}

	/// <summary>
	/// These wrappers reset the hover timers and the highlight flag before calling the virtual
	/// hooks, so overriding a hook does not stop the highlight.
	/// </summary>
	private void _OnHoverStart(TrayFood trayFood)
	{
		this._hoveringAnimationTime = 0f;
		this._highlightIsHovering = true;
		this.OnHoverStart(trayFood);
	}

	private void _OnHoverUpdate(TrayFood trayFood)
	{
		this.OnHoverUpdate(trayFood);
	}

	private void _OnHoverEnd(TrayFood trayFood)
	{
		this._hoveringEndAnimationTime = 0f;
		this._highlightIsHovering = false;
		this.OnHoverEnd(trayFood);
	}

	protected virtual void OnHoverStart(TrayFood trayFood)
	{
	}

	protected virtual void OnHoverUpdate(TrayFood trayFood)
	{
	}

	protected virtual void OnHoverEnd(TrayFood trayFood)
	{
	}

	/// <summary>
	/// Index 0 is the bottom of the stack and the last entry is the top, as RemoveTopFood and the
	/// distance-from-top layout rely on.
	/// </summary>
	[NonSerialized]
	public List<TrayFood> trayFoods = new List<TrayFood>();

	/// <summary>
	/// When set, UpdateTrayPlate positions this plate from the previous plate and food rotation
	/// snaps instead of easing.
	/// </summary>
	public bool isDinamicallyPositioned;

	[Header("Plate configuration")]
	public TrayPlateType plateType = TrayPlateType.Normal;

	[Header("References")]
	public Transform shadowPivot;

	public Renderer highlightRenderer;

	protected Mesh _mesh;

	[NonSerialized]
	public int plateIndex;

	protected TrayManager _trayManager;

	protected Transform _graphicsPivot;

	protected Vector3 _originalScale;

	protected Vector3 _originalOffset;

	protected Quaternion _originalRotation;

	protected STTouch _hoveringTouch;

	protected TrayFood _hoveringTrayFood;

	protected int _hoveringFoodFrameCount;

	protected float _hoveringAnimationTime;

	protected float _hoveringLoopAnimationTime;

	protected float _hoveringWeight;

	protected float _hoveringEndAnimationTime;

	/// <summary>
	/// Like the other animation timers, -1 means idle and 0 marks the first frame.
	/// </summary>
	protected float _reactToFoodBounceAnimationTime = -1f;

	protected float _reactToFoodBounceAnimationDuration;

	protected Vector3 _reactToFoodBounceFactor;

	protected AnimationCurveHub.Tray _trayCurves;

	private Vector3 _shadowOriginalScale;

	private Vector3 _shadowStartScale;

	private Vector3 _shadowScaleTarget;

	private float _shadowAnimationDuration;

	private float _shadowAnimationTime = -1f;

	private AnimationCurve _shadowAnimationCurve;

	private Quaternion _highlightOriginalRotation;

	private Vector3 _highlightOriginalScale;

	private Vector3 _highlightStartAnimationScale;

	protected int _alphaID;

	protected int _CutoutZID;

	protected int _CutoutSignID;

	protected MaterialPropertyBlock _highlightPropertyBlock;

	private float _highlightOriginalAlpha;

	private float _highlightDisappearAnimationDuration;

	private float _highlightAppearAnimationDuration;

	private float _highlightAppearAnimationTime = -1f;

	private float _highlightDisappearAnimationTime = -1f;

	private float _highlightStartAnimationAlpha;

	protected bool _highlightIsLerpingFood;

	protected bool _highlightIsHovering;

	private Vector3 _highlightScale;

	protected float _highlightAlpha;

	[NonSerialized]
	private NormalizedVector3AnimationCurve _foodCountTransitionAnimationCurves;

	[NonSerialized]
	private float _foodCountTransitionAnimationDuration;

	[NonSerialized]
	private float _foodCountTransitionAnimationTimeOffset = -1f;

	[NonSerialized]
	public float _foodCountTransitionAnimationTime = -1f;

	[NonSerialized]
	private float maxFoodPerPlate = 20f;
}
