/*
 * Tray object told of a new target layer and able to report its layer.
 */
using UnityEngine;

public interface ITrayObject
{
	void OnLayerChange(int targetLayer);
	int GetLayer();
}
