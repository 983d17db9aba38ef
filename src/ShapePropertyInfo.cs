/*
 * Init resets value to initialValue and caches the mapping curve's output for it in finalValue.
 */
using UnityEngine;

[System.Serializable]
public class ShapePropertyInfo
{
  public ShapeProperty shapeProperty;
  public AnimationCurve valueMappingCurve;

  [System.NonSerialized]
  public float finalValue;
  public float initialValue = 0.5f;
  [System.NonSerialized]
  public float value = 0.5f;

  public void Init()
  {
    value = initialValue;
    finalValue = valueMappingCurve.Evaluate(value);
  }
}
