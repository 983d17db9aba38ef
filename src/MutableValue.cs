using UnityEngine;

/// <summary>
/// An inspector number that is either fixed (int or float), sampled from a curve at a random time
/// in 0..1, or random between min and max.
/// </summary>
[System.Serializable]
public class MutableValue
{
	public MutableValueType type;
	public int intValue;
	public float floatValue;
	public AnimationCurve curve;
	public float min;
	public float max;

	public float value()
	{
		switch (type)
		{
			case MutableValueType.Int:
				return intValue;
			case MutableValueType.AnimationCurve:
				return curve.Evaluate(Random.value);
			case MutableValueType.RandomBetweenNumbers:
				return Random.Range(min, max);
			default:
				return floatValue;
		}
	}
}
