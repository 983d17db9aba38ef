/*
 * Serializable settings for one roll: its layer blueprints, its content sections and the roll
 * shape.
 */
using System;
using UnityEngine;

[Serializable]
public class RollConfiguration
{
	[Header("Layers")]
	public RollLayerBlueprint[] rollLayersBlueprint;

	[Header("Contents")]
	public RollSection[] rollSections;

	[Header("Roll Shape")]
	public RollingTool.RollShape rollShape = RollingTool.RollShape.Cylinder;
}
