/*
 * Groups a row's FridgeCompartments and fans row events out to them in child order. SetupRow must
 * run first, caching the compartments and setting each one up. Later queries by touch, ray,
 * GameObject or food type return the first compartment or box that matches. Refill is deferred
 * while the row's GameObject is inactive and replayed by OnRowEnable.
 */
using UnityEngine;

public class FridgeRow : MasterBehaviour
{
    public int height = 2;

    [System.NonSerialized]
    public int rowID;
    [System.NonSerialized]
    public float angularHeight;

    private FridgeCompartment[] _compartments;
    private bool _isPendingToRefill = false;

    public void SetupRow(int id)
    {
        rowID = id;
        // Each height unit adds 30 to the angular height, so the default height of 2 gives 60.
        angularHeight = height * 30;
        _compartments = GetComponentsInChildren<FridgeCompartment>();
        OnRowSetup();
    }

    private void OnRowSetup()
    {
        for (int i = 0; i < _compartments.Length; i++)
        {
            _compartments[i].OnRowSetup();
        }
    }

    public void OnRowEnable()
    {
        // Completes a refill that was requested while the row was inactive.
        if (_isPendingToRefill)
        {
            Refill();
        }
    }

    public void OnRowDisable()
    {
    }

    public void OnRowSelect()
    {
        for (int i = 0; i < _compartments.Length; i++)
        {
            _compartments[i].OnRowSelect();
        }
    }

    public void OnRowUnselect()
    {
        for (int i = 0; i < _compartments.Length; i++)
        {
            _compartments[i].OnRowUnselect();
        }
    }

    public void HighlightFood()
    {
        for (int i = 0; i < _compartments.Length; i++)
        {
            // Spreads highlight delays evenly from 0 to 0.5 across compartments; with three
            // compartments they start at 0, 0.25 and 0.5.
            float delayFactor = i / (_compartments.Length - 1f);
            _compartments[i].HighlightFood(Mathf.Lerp(0, 0.5f, delayFactor));
        }
    }

    public FoodBox FoodTypeToFoodBox(FoodType foodType)
    {
        for (int i = 0; i < _compartments.Length; i++)
        {
            var compartment = _compartments[i];
            var foodBox = compartment.GetFoodBox();
            if (foodBox.HasFood(foodType))
            {
                return foodBox;
            }
        }
        return null;
    }

    public void Refill()
    {
        // Compartments are refilled only while the row is active; otherwise the request is
        // remembered and run on the next OnRowEnable.
        if (gameObject.activeSelf)
        {
            for (int i = 0; i < _compartments.Length; i++)
            {
                _compartments[i].Refill();
            }
            _isPendingToRefill = false;
        }
        else
        {
            _isPendingToRefill = true;
        }
    }

    public FridgeCompartment TouchToCompartment(STTouch touch)
    {
        for (int i = 0; i < _compartments.Length; i++)
        {
            var compartment = _compartments[i];

            if (compartment.IsInterestedInTouch(touch))
            {
                return compartment;
            }
        }
        return null;
    }

    public FoodBox GameObjectToFoodBox(GameObject gameObject)
    {
        FoodBox foodBox = null;
        // The loop stops as soon as a compartment returns a box, so the first match in child order
        // wins.
        for (int i = 0; i < _compartments.Length && foodBox == null ; i++)
        {
            var compartment = _compartments[i];
            foodBox = compartment.GameObjectToFoodBox(gameObject);
        }
        return foodBox;
    }

    public FoodBox RayToFoodBox(Ray ray)
    {
        FoodBox foodBox = null;
        // The ray test sits in the increment clause: the first pass does nothing, each later step
        // tests compartment i and then advances, and the condition ends the loop once a box is
        // found or all are tried.
        for (int i = 0; i < _compartments.Length && foodBox == null; foodBox = _compartments[i].RayToFoodBox(ray), i++) { }
        return foodBox;
    }

    public void ReactToRotation(float rotation)
    {
        for (int i = 0; i < _compartments.Length; i++)
        {
            FoodBox foodBox = _compartments[i].GetFoodBox();
            foodBox.ReactToRotation(rotation);
        }
    }

    /// <summary>
    /// Returns whether a box took the food, which it also drops into that box. The first pass hands
    /// the food back to the box it came from, and only if no box claims it does the second pass
    /// offer it to any box interested in that food.
    /// </summary>
    public bool WantsToReceiveTrayFood(TrayFood trayFood)
    {
        FoodBox foodBox = null;
        for (int i = 0; i < _compartments.Length; i++)
        {
            foodBox = _compartments[i].GetFoodBox();
            if(foodBox != null && foodBox.IsOriginalTrayFood(trayFood))
            {
                foodBox.DropTrayFood(trayFood);
                return true;
            }
        }
        for (int i = 0; i < _compartments.Length; i++)
        {
            foodBox = _compartments[i].GetFoodBox();
            if (foodBox != null && foodBox.IsInterestedInFood(trayFood.foodInstance))
            {
                foodBox.DropTrayFood(trayFood);
                return true;
            }
        }
        return false;
    }
}
