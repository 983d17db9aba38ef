/*
 * Wraps one fridge slot around a food box. OnRowSetup must run first: it finds a child FoodBox or
 * falls back to the fridge's shared empty box, and it parks the child particle systems inactive.
 * Row select and unselect then toggle the box's interactability and start or wind down the
 * particles, and a highlight request arms a countdown that Tick runs down.
 */
using UnityEngine;

public class FridgeCompartment : MasterBehaviour
{
    private FoodBox _foodBox;
    public BoxCollider boxCollider;
    private ParticleSystem[] _particles;
    /// <summary>
    /// Negative means no highlight is pending; HighlightFood sets it to a delay that Tick counts
    /// down.
    /// </summary>
    private float _highlightDelay = -1;

    public bool IsInterestedInTouch(STTouch touch)
    {
        return _foodBox.IsInterestedInTouch(touch);
    }

    public FoodBox GameObjectToFoodBox(GameObject gameObject)
    {
        if (_foodBox != null && _foodBox.gameObject == gameObject)
        {
            return _foodBox;
        }
        return null;
    }

    public FoodBox GetFoodBox()
    {
        return _foodBox;
    }

    public FoodBox RayToFoodBox(Ray ray)
    {
        if (_foodBox != null && _foodBox.IntersectsRay(ray))
        {
            return _foodBox;
        }
        return null;
    }

    public void Refill()
    {
        _foodBox.Refill();
    }

    public override void Tick()
    {
        base.Tick();
        if(_highlightDelay >= 0)
        {
            _highlightDelay -= Game.deltaTime;
            // Fires once when the countdown crosses zero, then stays negative and idles; e.g. a
            // 0.25 delay at 0.1 s frames fires on the third tick.
            if(_highlightDelay < 0)
            {
                _foodBox.ReactToRotation(1);
            }
        }
    }

    public void HighlightFood(float delay)
    {
        if(_foodBox != null)
        {
            _highlightDelay = delay;
        }
    }

    public void OnRowSetup()
    {
        _foodBox = GetComponentInChildren<FoodBox>();
        if(_foodBox == null)
        {
            _foodBox = Game.Instance.fridge.emptyFoodBox;
        }
        else
        {
            // Only a box found under this compartment gets the collider, never the shared empty
            // box.
            _foodBox.SetCollider(boxCollider);
        }

        _particles = GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < _particles.Length; i++)
        {
            var ps = _particles[i];
            ps.gameObject.SetActive(false);
            var main = ps.main;
            // With Disable as the stop action, a system stopped on unselect switches its own
            // GameObject off once its particles die, and OnRowSelect switches it back on.
            main.stopAction = ParticleSystemStopAction.Disable;
        }
    }

    public void OnRowSelect()
    {
        _foodBox.SetIsInteractable(true);
        for (int i = 0; i < _particles.Length; i++)
        {
            _particles[i].gameObject.SetActive(true);
        }
        
    }

    public void OnRowUnselect()
    {
        _foodBox.SetIsInteractable(false);
        for (int i = 0; i < _particles.Length; i++)
        {
            // StopEmitting lets live particles finish instead of vanishing at once.
            _particles[i].Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }
    }
}
