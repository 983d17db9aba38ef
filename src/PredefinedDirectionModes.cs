/*
 * Six axis directions; Forward is 0 and the default.
 */
using UnityEngine;

public enum PredefinedDirectionModes
{
	Forward,
	Back,
	Left,
	Right,
	Up,
	Down
}
