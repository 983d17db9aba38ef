/*
 * Adds only an integer directionChange to UiAnimationCurveButton.
 */
using UnityEngine;

public class StationChangeButton : UiAnimationCurveButton {
	public int directionChange;
}
