// Stand-in for Unity's uGUI controls, UnityEvent and EventSystem: they keep their state and fire their events, nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    // Runtime listeners only: there are no persistent (inspector) calls.
    [Serializable]
    public class UnityEvent
    {
        List<UnityAction> _list;

        List<UnityAction> _calls { get { return _list ?? (_list = new List<UnityAction>()); } }

        public void AddListener(UnityAction call) { _calls.Add(call); }

        public void Invoke()
        {
            foreach (UnityAction call in _calls.ToArray())
            {
                call();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        List<UnityAction<T0>> _list;

        List<UnityAction<T0>> _calls { get { return _list ?? (_list = new List<UnityAction<T0>>()); } }

        public void AddListener(UnityAction<T0> call) { _calls.Add(call); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in _calls.ToArray())
            {
                call(arg0);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1>
    {
        List<UnityAction<T0, T1>> _list;

        List<UnityAction<T0, T1>> _calls { get { return _list ?? (_list = new List<UnityAction<T0, T1>>()); } }

        public void AddListener(UnityAction<T0, T1> call) { _calls.Add(call); }

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (UnityAction<T0, T1> call in _calls.ToArray())
            {
                call(arg0, arg1);
            }
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// Nothing here ever clicks the button: onClick fires only when code calls onClick.Invoke().
    /// Unity's Button invokes onClick itself on a pointer click or submit event while the button is
    /// active and interactable.
    /// </summary>
    public class Button : MonoBehaviour
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent {}

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Text : MonoBehaviour
    {
        public string text = "";
    }

    public class Toggle : MonoBehaviour
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> {}

        bool _isOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        // Setting a different value fires onValueChanged.
        public bool isOn
        {
            get { return _isOn; }
            set
            {
                if (value != _isOn)
                {
                    _isOn = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    public class Slider : MonoBehaviour
    {
        [Serializable] public class SliderEvent : UnityEvent<float> {}

        float _value, _minValue, _maxValue = 1f;
        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue { get { return _minValue; } set { _minValue = value; Set(_value); } }
        public float maxValue { get { return _maxValue; } set { _maxValue = value; Set(_value); } }

        // Clamped to [minValue, maxValue]; a change fires onValueChanged.
        public float value { get { return _value; } set { Set(value); } }

        void Set(float input)
        {
            float clamped = Mathf.Clamp(input, _minValue, _maxValue);
            if (clamped != _value)
            {
                _value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }
    }

    public class Dropdown : MonoBehaviour
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> {}

        [Serializable]
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        int _value;
        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();

        // Clamped to the option indices; a change fires onValueChanged.
        public int value
        {
            get { return _value; }
            set
            {
                if (value == _value || options.Count == 0)
                {
                    return;
                }
                _value = Mathf.Clamp(value, 0, options.Count - 1);
                onValueChanged.Invoke(_value);
            }
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
            {
                this.options.Add(new OptionData(option));
            }
        }
    }

    /// <summary>
    /// The body is empty in this stub, so no child is ever moved or sized. Unity's GridLayoutGroup
    /// arranges its child RectTransforms into a grid of cells.
    /// </summary>
    public class GridLayoutGroup : MonoBehaviour
    {
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        static readonly List<EventSystem> _systems = new List<EventSystem>();

        protected virtual void OnEnable()
        {
            _systems.Add(this);
        }

        protected virtual void OnDisable()
        {
            _systems.Remove(this);
        }

        // The first enabled EventSystem; setting one moves it to the front.
        public static EventSystem current
        {
            get { return _systems.Count > 0 ? _systems[0] : null; }
            set
            {
                if (_systems.Remove(value))
                {
                    _systems.Insert(0, value);
                }
            }
        }

        // Nothing draws or selects UI here, so no object is ever selected.
        public GameObject currentSelectedGameObject { get { return null; } }
    }
}
