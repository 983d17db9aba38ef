/*
 * Receiver that takes roll layers, optionally animated, and hit-tests touches against its area.
 */
using UnityEngine;

public interface IRollReceiver
{
	void AddRollLayer(RollLayerBlueprint rollLayerBlueprint, bool animate);

	bool IsTouchOverRollReceiverArea(STTouch touch);
}
