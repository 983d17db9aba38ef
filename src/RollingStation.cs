/*
 * Specializes a Station for rolling by forwarding food creation, food removal and tray moves to
 * the RollingTool that Setup fetches once. Setup also gives the table renderers their own material
 * copies with a Z push. UpdatePhysicsPlaneHeight shifts the physics plane from its recorded start
 * position and reapplies the food physics configuration.
 */
using System;
using UnityEngine;

public class RollingStation : Station
{
	[Header("Special Renderers")]
	public Renderer[] tableRenderers;

	private RollingTool _rollingTool;
	private ToolGUI _origRollToolGUI;
	private Vector3 _physicsPivotOrigPos;

	/// <summary>
	/// When false, removing food from the scene no longer triggers a rollback, though tray moves
	/// still do.
	/// </summary>
	bool _checkFoodRemoved = true;

	public override void Setup()
	{
		base.Setup();

		_rollingTool = Game.Instance.toolManager.ToolTypeToTool(ToolType.RollTool) as RollingTool;
		// Kept so OnStationStart can reselect the roll tool GUI if the selection was cleared.
		_origRollToolGUI = selectedToolGUI;

		_physicsPivotOrigPos = physicsPlaneTransform.position;

		// make materials unique
		var cache = new MaterialCache();
		for (int i = 0; i < tableRenderers.Length; i++)
			tableRenderers[i].material = cache.Get(tableRenderers[i].sharedMaterial);
		
		cache.ForEachMaterial(material =>
		{
			material.renderQueue = 1997;

			material.SetFloat("_PushZ", -0.1f);
			material.EnableKeyword("PUSH_Z");
			material.DisableKeyword("PUSH_Z_OFF");
		});
	}

	public override void OnStationStart()
	{
		base.OnStationStart();

		if (selectedToolGUI == null)
		{
			SelectToolGUI(_origRollToolGUI, null);
		}

		_rollingTool.RollingToolStationStart();

	}

	public override void OnStationUpdate()
	{
		base.OnStationUpdate();
	}

	public void DisableFoodRemovedFromScene()
	{
		_checkFoodRemoved = false;
	}

	public void EnableFoodRemovedFromScene()
	{
		_checkFoodRemoved = true;
	}

	public override void OnFoodRemovedFromScene(SceneFood food)
	{
		base.OnFoodRemovedFromScene(food);

		if (_checkFoodRemoved)
			_rollingTool.TriggerRollback(true);
	}

	public override void OnMoveSceneFoodToTray()
	{
		base.OnMoveSceneFoodToTray();
		_rollingTool.TriggerRollback(true);
	}

	public override void OnFoodCreate(Food food)
	{
		base.OnFoodCreate(food);
		_rollingTool.FoodAddedToTheScene(food);
	}
	public override void OnFinnishFoodLerp(SceneFood sceneFood)
	{
		var draggerPhysics = sceneFood.dragger as RollToolPhysics2DFoodDragger;
		var traydragger = sceneFood.dragger as TrayFoodDragger;
		// A collision sound plays only when the food's dragger is neither the roll-tool physics
		// dragger nor the tray dragger.
		if (draggerPhysics == null && traydragger == null)
		{
			Game.Instance.foodAudioController.PlayCollisionEffect(sceneFood.foodInstance, DateTime.Now, 1f, 0f);
		}
	}

	public void UpdatePhysicsPlaneHeight(float height)
	{
		// The offset is always taken from the Setup position, so calls don't accumulate: height
		// 0.2 puts the plane 0.2 units along forward from where it started.
		physicsPlaneTransform.position = _physicsPivotOrigPos + physicsPlaneTransform.forward * height;

		Game.Instance.foodManager.SetPhysicsConfiguration(this);
	}
}
