/*
 * Pairs one touch with one plating accessory and forwards touch events to it. The primary touch
 * moves the accessory and the optional secondary touch rotates it. The accessory holds a
 * back-reference to this dragger until TouchEnd clears it.
 */
using System;
using UnityEngine;

public class AccessoryDragger
{
	public STTouch touch;
	public STTouch secondaryTouch;
	public PlatingFoodAccessory accessory;
	/// <summary>
	/// Screen offset from the touch to the accessory, which the manager refreshes on each update.
	/// </summary>
	public Vector2 initTouchToStickerDelta;
	[NonSerialized] public Vector3 touchWorldPositionInDepth;

	public AccessoryDragger (STTouch touch, PlatingFoodAccessory accessory)
	{
		this.touch = touch;
		this.accessory = accessory;
		this.accessory.dragger = this;
	}

	public void TouchStart()
	{
		accessory.PostitionTouchStart(touch);
	}

	public void TouchUpdate()
	{
		accessory.PositionTouchUpdate(touch);
	}

	public void TouchEnd()
	{
		accessory.PositionTouchEnd(touch);
		accessory.dragger = null;
	}

	public void TouchRotateStart()
	{
		accessory.TouchRotateStart(secondaryTouch);
	}

	public void TouchRotateUpdate()
	{
		accessory.TouchRotateUpdate(secondaryTouch);
	}

	public void TouchRotateEnd()
	{
		accessory.TouchRotateEnd(secondaryTouch);
	}

	public bool IsRotating()
	{
		return accessory.IsRotating();
	}
}
