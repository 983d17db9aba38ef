/*
 * Offers immediate-mode controls: each call names a control by label, finds or creates a retained
 * container holding its widget, stamps it with the current frame, reconciles the caller's value
 * with the widget's and returns the result. All containers share one dictionary keyed by label, so
 * a label must belong to a single kind of control or the cast in the public method fails. A
 * control stays on screen only while called every frame, because the end-of-frame pass scheduled
 * by DebugGUI destroys containers not stamped that frame. While the HUD is hidden most calls just
 * return the caller's value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

	public static class ImGUI 
	{
		private abstract class UIContainer
		{
			public UIContainer() { }

			/// <summary>
			/// Frame of the latest call; EndOfFrameUpdate removes the container when this lags
			/// behind DebugGUI.frameCount.
			/// </summary>
			public int calledFrame = 0;
			/// <summary>
			/// Frame in which the widget last reported a user change, stamped by the subclass
			/// callbacks.
			/// </summary>
			protected int _pressedFrame = 0;
			
			protected GameObject gameObject = null;

			protected string _panelID = null;
			protected string _label;

			public UIContainer Update(string panelID)
			{
				// The return value is dropped; the call stamps the panel's container, when one
				// exists, so the panel stays alive with its widgets.
				ImGUI.GetPanel(panelID);
				_panelID = panelID;

				// Unity's == makes a destroyed object equal null, so a widget destroyed elsewhere
				// is rebuilt here.
				if(gameObject == null)
					gameObject = InstantiateGameObject();

				calledFrame = DebugGUI.frameCount;

				return this;
			}

			/// <summary>
			/// True when the user changed the widget in the frame of this call; then the widget's
			/// value wins over the caller's argument.
			/// </summary>
			public bool OnValueChangedByGUI() {
				return calledFrame + DebugGUI.frameOffset == _pressedFrame;
			}

			protected abstract GameObject InstantiateGameObject();

			public void Destroy()
			{
				if(gameObject != null)
					GameObject.Destroy(gameObject);
				this.gameObject = null;
				this._panelID = null;
				this._label = null;
			}
		}

		private class PanelContainer : UIContainer
		{
			private UnityEngine.UI.GridLayoutGroup _grid;
			/// <summary>
			/// Built on the grid from DebugGUI.Panel; the tracked object is the grid's parent, so
			/// Destroy removes the whole panel.
			/// </summary>
			public PanelContainer(string label) : base()
			{
				_grid = DebugGUI.Instance.Panel(label);
				_label = label;
				gameObject = _grid.transform.parent.gameObject;
			}

			protected override GameObject InstantiateGameObject()
			{
				return null;
			}

			/// <summary>
			/// Panels are never passed through Update, so this stamp is what keeps them alive; the
			/// label returned is used as the panel ID.
			/// </summary>
			public string Touch()
			{
				calledFrame = DebugGUI.frameCount;
				return _label;
			}
		}

		private class ButtonContainer : UIContainer
		{
			private UnityEngine.UI.Button _button = null;

			public ButtonContainer(string label, string panelID) : base()
			{
				_label = label;
				_panelID = panelID;
				gameObject = InstantiateGameObject();
			}

			protected override GameObject InstantiateGameObject()
			{
				_button = DebugGUI.Instance.Button(_label, OnPress, GetPanel(_panelID));
				return _button.gameObject;
			}

			void OnPress()
			{
				_pressedFrame = DebugGUI.frameCount;
			}

			/// <summary>
			/// True only for the one frame matching the press, so a caller checking every frame
			/// sees each click once.
			/// </summary>
			public bool Value()
			{
				return _pressedFrame == DebugGUI.frameCount + DebugGUI.frameOffset;
			}
		}

		private class ToggleContainer : UIContainer
		{
			private UnityEngine.UI.Toggle _toggle = null;
			private bool _toggleValue;

			public ToggleContainer(string label, bool value, string panelID) : base()
			{
				calledFrame = DebugGUI.frameCount;

				_label = label;
				_panelID = panelID;
				_toggleValue = value;

				gameObject = InstantiateGameObject();
			}

			protected override GameObject InstantiateGameObject()
			{
				_toggle = DebugGUI.Instance.Toggle(_label, OnToggle, _toggleValue, GetPanel(_panelID));
				return _toggle.gameObject;
			}

			void OnToggle(bool value)
			{
				_pressedFrame = DebugGUI.frameCount;
				_toggleValue = value;
			}

			/// <summary>
			/// The caller must feed back what it got: after the user turns the toggle on, a call in
			/// the matching frame returns true, but once that frame has passed, passing false again
			/// switches the widget back off.
			/// </summary>
			public bool Value(bool value)
			{
				if(!OnValueChangedByGUI() && value != _toggleValue)
				{
					_toggle.isOn = value;
					_toggleValue = value;
				}

				return _toggleValue;
			}
		}

		private class SliderContainer : UIContainer
		{
			private UnityEngine.UI.Slider _slider = null;
			
			// data
			private float _value;
			private float _min;
			private float _max;

			public SliderContainer(string label, float value, float min, float max, string panelID) : base()
			{
				calledFrame = DebugGUI.frameCount;

				_label = label;
				_panelID = panelID;
				_value = value;
				_min = min;
				_max = max;

				gameObject = InstantiateGameObject();
			}

			protected override GameObject InstantiateGameObject()
			{
				_slider = DebugGUI.Instance.Slider(_label, _min, _max, OnSlide, _value, GetPanel(_panelID));
				return _slider.gameObject;
			}

			void OnSlide(float value)
			{
				_pressedFrame = DebugGUI.frameCount;
				_value = value;
			}

			/// <summary>
			/// Positive infinity means "no caller value", so the widget's value is simply read
			/// back.
			/// </summary>
			public float Value(float value)
			{
				if(!OnValueChangedByGUI() && value != float.PositiveInfinity && value != _value)
				{
					_slider.value = value;
					_value = value;
				}

				return _value;
			}
		}

		private class DropdownContainer : UIContainer
		{
			private UnityEngine.UI.Dropdown _dropdown;

			private List<string> _options;
			private int _selectedValue;

			public DropdownContainer(string label, List<string> options, int selected, string panelID) : base()
			{
				_label = label;
				_panelID = panelID;
				_options = options;
				_selectedValue = selected;
				gameObject = InstantiateGameObject();
			}

			protected override GameObject InstantiateGameObject()
			{
				_dropdown = DebugGUI.Instance.Dropdown(_label, _options, OnValueChanged, _selectedValue);
				return _dropdown.gameObject;
			}

			void OnValueChanged(int value)
			{
				_pressedFrame = DebugGUI.frameCount;
				_selectedValue = value;
			}

			public int Value(int selectedValue)
			{
				if(!OnValueChangedByGUI() && _selectedValue != selectedValue)
				{
					_dropdown.value = selectedValue;	
					_selectedValue = selectedValue;
				}

				return _selectedValue;
			}
		}

		private class DropdownEnumContainer<T> : UIContainer where T : IConvertible
		{
			private UnityEngine.UI.Dropdown _dropdown;

			private int _selectedValue;
			private T _selected;
			private List<string> _options;

			public DropdownEnumContainer(string label, T selected, string panelID = null) : base()
			{
				calledFrame = DebugGUI.frameCount;
				
				_label = label;
				_panelID = panelID;
				_options = new List<string>(Enum.GetNames(typeof(T)));
				_selectedValue = _options.IndexOf(selected.ToString());
				this._selected = selected;

				gameObject = InstantiateGameObject();
			}

			protected override GameObject InstantiateGameObject()
			{
				_dropdown = DebugGUI.Instance.Dropdown(_label, _options, OnValueChanged, _selectedValue, _panelID);
				return _dropdown.gameObject;
			}

			void OnValueChanged(int value)
			{
				_pressedFrame = DebugGUI.frameCount;
				_selectedValue = value;
				// The index is mapped back to the enum by parsing its option name.
				_selected = (T)Enum.Parse(typeof(T), _options[_selectedValue]);
			}

			public T Value(T selectedValue)
			{
				// object.Equals compares the boxed values, since T has no equality constraint; a
				// value not among the names gives index -1.
				if(!OnValueChangedByGUI() && object.Equals(_selected, selectedValue) == false)
				{
					_selected = selectedValue;
					_selectedValue = _options.IndexOf(_selected.ToString());
					_dropdown.value = _selectedValue;
				}

				return _selected;
			}
		}

		private class TextContainer : UIContainer
		{
			private UnityEngine.UI.Text _text = null;
			private string _textValue;

			public TextContainer(string label, string text, string panelID) : base()
			{
				_label = label;
				_textValue = text;
				_panelID = panelID;

				gameObject = InstantiateGameObject();
			}

			protected override GameObject InstantiateGameObject()
			{
				_text = DebugGUI.Instance.Text(_label, _textValue, _panelID);
				_text.text = _textValue;
				
				return _text.gameObject;
			}

			public string Value(string value)
			{
				if(!OnValueChangedByGUI() && _textValue != value)
				{
					_text.text = value;
					_textValue = value;
				}

				return _textValue;
			}
		}

		static Dictionary<string, UIContainer> _containers = new Dictionary<string, UIContainer>();
		/// <summary>
		/// Removals are collected here and applied after the loop, because changing a Dictionary
		/// while enumerating it throws.
		/// </summary>
		static List<string> _containersToDestroy = new List<string>();

		public static bool Button(string label, string panelID = null)
		{
			if(!DebugManager.isHudActive) { return false; }

			UIContainer container;
			if(!_containers.TryGetValue(label, out container))
			{
				container = new ButtonContainer(label, panelID);
				_containers.Add(label, container);
			}
			
			return ((ButtonContainer)container.Update(panelID)).Value();
		}

		public static bool Toggle(string label, bool value, string panelID = null)
		{
			if(!DebugManager.isHudActive) { return value; }

			UIContainer container;
			if(!_containers.TryGetValue(label, out container))
			{
				container = new ToggleContainer(label, value, panelID);
				_containers.Add(label, container);
			}

			return ((ToggleContainer)container.Update(panelID)).Value(value);
		}

		public static int Dropdown(string label, List<string> options, int selected, string panelID = null)
		{
			if(!DebugManager.isHudActive) { return selected; }

			UIContainer container;
			if(!_containers.TryGetValue(label, out container))
			{
				container = new DropdownContainer(label, options, selected, panelID);
				_containers.Add(label, container);
			}

			return ((DropdownContainer)container.Update(panelID)).Value(selected);
		}

		public static T Dropdown<T>(string label, T selected, string panelID = null) where T : IConvertible
		{
			if(!DebugManager.isHudActive) { return selected; }

			UIContainer container;
			if(!_containers.TryGetValue(label, out container))
			{
				container = new DropdownEnumContainer<T>(label, selected, panelID);
				_containers.Add(label, container);
			}

			return ((DropdownEnumContainer<T>)container.Update(panelID)).Value(selected);
		}

		public static float Slider(string label, float initialValue, float min, float max, float value, string panelID = null)
		{
			// With the infinity sentinel this check is bypassed, so the slider is created and
			// stamped even while the HUD is hidden.
			if(value != float.PositiveInfinity && !DebugManager.isHudActive) { return value; }
			

			UIContainer container;
			if(!_containers.TryGetValue(label, out container))
			{
				// initialValue matters only when the container is first made; later calls keep the
				// slider's own value.
				container = new SliderContainer(label, initialValue, min, max, panelID);
				_containers.Add(label, container);
			}

			return ((SliderContainer)container.Update(panelID)).Value(value);
		}

		public static void Text(string label, string text, string panelID = null)
		{
			if(!DebugManager.isHudActive) { return; }
			
			UIContainer container;
			if(!_containers.TryGetValue(label, out container))
			{
				container = new TextContainer(label, text, panelID);					
				_containers.Add(label, container);
			}

			((TextContainer)container.Update(panelID)).Value(text);
		}

		public static float Slider(string label, float initialValue, float min, float max, string panelID = null)
		{
			return Slider(label, initialValue, min, max, float.PositiveInfinity, panelID);
		}

		static string GetPanel(string panelID)
		{
			// A known panel container is stamped and its label returned; otherwise the name comes
			// from DebugGUI, and a PanelContainer is added only if that lookup gives null. A null
			// ID passes through as null.
			if(panelID != null)
			{
				UIContainer container;
				if(!_containers.TryGetValue(panelID, out container))
				{
					string parent = DebugGUI.GetPanel(panelID);
					if (parent == null)
					{
						container = new PanelContainer(panelID);
						_containers.Add(panelID, container);
					}
					else
					{
						return parent;
					}
				}

				return ((PanelContainer)container).Touch();	
			}

			return panelID;
		}

		public static void EndOfFrameUpdate()
		{
			foreach (KeyValuePair<string, UIContainer> pair in _containers)
			{
				// Example: at frame 42 a container last called at 41 is destroyed, while one
				// called at 42 stays.
				if(pair.Value.calledFrame < DebugGUI.frameCount)
				{
					pair.Value.Destroy();
					_containersToDestroy.Add(pair.Key);
				}
			}

			for (int i = 0; i < _containersToDestroy.Count; i++)
			{
				_containers.Remove(_containersToDestroy[i]);
			}

			if(_containersToDestroy.Count > 0)
			{
				_containersToDestroy.Clear();
			}
		}

		public static void Destroy()
		{
			// Only forgets the containers; their GameObjects are not destroyed here.
			_containersToDestroy.Clear();
			_containers.Clear();
		}
	}
