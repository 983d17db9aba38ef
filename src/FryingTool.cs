/*
 * Applies frying and warmth to food and splits touches between a fire knob and a frying pan. A
 * single touch accepted by the knob stays with the knob until it ends, and every other touch goes
 * to the pan.
 */
using System;
using UnityEngine;

public class FryingTool : Tool
{
	[NonSerialized]
	public FryingPan fryingPan;

	[NonSerialized]
	public FryingPanFireKnob fireKnob;

	public ShapePropertyInfo fireProperty;

    public void Fry(Food food, float amount)
    {
        food.foodInstance.UpdateCookingState(FoodCookingState.Fried, amount);

        float f = fireKnob.GetFryingLevel();
        // Fire level f scales both bounds. At f = 0.5, max is 15 and min is 3, so a 0.02 s frame
        // adds 0.06 warmth, passed with -20 and 15.
        float max = Mathf.Lerp(10, 20, f);
        float min = Mathf.Lerp(1, 5, f);
        float warmValue = Time.deltaTime * min;

        food.foodInstance.AddFoodEffect(FoodEffect.Warm, warmValue, -20, max);
	}

	public void SetFireLevel(float level)
	{
		fireProperty.value = level;
	}

	private STTouch _fireKnobTouch;

	public override void OnTouchStart(STTouch touch)
	{
		base.OnTouchStart(touch);

		// Only one knob touch is tracked at a time, so a second touch, or one the knob ignores,
		// goes to the pan.
		if (_fireKnobTouch == null && fireKnob.IsInterestedInTouch(touch))
		{
			_fireKnobTouch = touch;
			fireKnob.OnTouchStart(touch);
		}
		else
		{
			fryingPan.OnTouchStart(touch);
		}
	}

	public override void OnTouchUpdate(STTouch touch)
	{
		base.OnTouchUpdate(touch);

		if (touch == _fireKnobTouch)
			fireKnob.OnTouchUpdate(touch);
		else
			fryingPan.OnTouchUpdate(touch);
	}

	public override void OnTouchEnd(STTouch touch)
	{
		base.OnTouchEnd(touch);

		if (_fireKnobTouch == touch)
		{
			fireKnob.OnTouchEnd(touch);
			_fireKnobTouch = null;
		}
		else
		{
			fryingPan.OnTouchEnd(touch);
		}
	}
}
