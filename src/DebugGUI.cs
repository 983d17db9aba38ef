/*
 * Builds debug UI widgets from template objects, places them in named panels and tracks the frame
 * phase for the immediate-mode layer in ImGUI. Each widget method instantiates through CreateUI,
 * sets the starting value and forwards the widget's change event to the given delegate. Update and
 * LateUpdate flip the static phase flags, and LateUpdate schedules ImGUI's end-of-frame cleanup
 * while the HUD is shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

	public partial class DebugGUI : MonoBehaviour
	{
		public static bool update = false;
		
		public GridLayoutGroup panelGroup;
		public Button button;
		public GameObject slider;
		public GameObject separator;
		public GameObject dropdown;
		public GameObject toggle;

		public GameObject panel;
		public GameObject text;

		public static bool lateUpdate = false;
		public static int frameCount = 0;
		
		WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();

		public delegate void OnFunctionDelegate();
		public delegate void OnFloatChangedDelegate(float value);
		public delegate void OnIntChangedDelegate(int value);
		public delegate void OnBoolChangedDelegate(bool value);
		public delegate void OnEnumChangedDelegate<T>(T value);

		/// <summary>
		/// Shifts frame comparisons by one while the Update phase runs: a press stamped at frame 10
		/// matches a check made during Update of frame 11, since 11 + (-1) is 10.
		/// </summary>
		public static int frameOffset
		{
			get
			{
				if(update)
				{
					return -1;
				}
				else
				{
					return 0;
				}
			}
		}
		
		public GridLayoutGroup Panel(string label)
		{
			return CreateUI<GridLayoutGroup>(label, panel, panelGroup.transform.parent);
		}
		
		public Button Button(string label, OnFunctionDelegate onClick, string panelID = null)
		{
			var button = CreateUI<Button>(label, this.button.gameObject, FindPanelTransformWithID(panelID));
			button.onClick.AddListener(() => { onClick(); });
			return button;
		}

		public Toggle Toggle(string label, OnBoolChangedDelegate onToggle, bool value = false, string panelID = null)
		{
			var button = CreateUI<Toggle>(label, toggle, FindPanelTransformWithID(panelID));
			button.isOn = value;
			button.onValueChanged.AddListener((bool val) => { onToggle(val); });
			return button;
		}

		/// <summary>
		/// Returns the name of the grid transform that holds the panel's widgets, creating the
		/// panel if needed; a null ID gives null. Needs Instance, which is set only while this
		/// component is enabled.
		/// </summary>
		public static string GetPanel(string panelID)
		{
			Transform parent = Instance.FindPanelTransformWithID(panelID);
			string parentID = null;
			if(parent != null)
				parentID = parent.name;
			return parentID;
		}

		/// <summary>
		/// A null ID yields a null parent. Children are matched by exact name, and
		/// GetComponentInChildren skips inactive objects by default, so a matched panel must be
		/// active to be found.
		/// </summary>
		Transform FindPanelTransformWithID(string panelID)
		{
			if(panelID == null)
			{
				return null;
			}

			var parent = panelGroup.transform.parent;
			int childCount = parent.childCount;
			for (int i = 0; i < childCount; i++)
			{
				Transform child = parent.GetChild(i);
				if(child.name == panelID)
				{
					return child.GetComponentInChildren<GridLayoutGroup>().transform;
				}
			}
			return Panel(panelID).transform;
		}

		public Slider Slider(string label, float min, float max, OnFloatChangedDelegate onValueChanged, float value = float.NegativeInfinity, string panelID = null)
		{
			Slider slider = CreateUI<Slider>(label, this.slider, FindPanelTransformWithID(panelID));
			// Negative infinity marks "no starting value" and gives the midpoint: min 0 and max 10
			// start at 5.
			if(value == float.NegativeInfinity)
			{
				value = (min + max) * 0.5f;
			}
			
			slider.minValue = min;
			slider.maxValue = max;
			slider.value = value;
			
			slider.onValueChanged.AddListener((float val) => { onValueChanged(val); });
			
			return slider;
		}
		
		public Text Text(string label, string text, string panelID = null)
		{
			Text ui = CreateUI<Text>(label, this.text, FindPanelTransformWithID(panelID));	
			ui.text = text;
			return ui;
		}

		public Dropdown Dropdown(string label, List<string> options, OnIntChangedDelegate onValueChanged, int value = 0 , string panelID = null)
		{
			Dropdown dd = CreateUI<Dropdown>(label, dropdown, FindPanelTransformWithID(panelID));
			dd.AddOptions(options);
			dd.value = value;

			dd.onValueChanged.AddListener((val) => { onValueChanged(val); });
			return dd;
		}

		/// <summary>
		/// T must be an enum at runtime, as Enum.GetNames throws otherwise; a selected value whose
		/// text is not one of the names gives index -1.
		/// </summary>
		public Dropdown Dropdown<T>(string label, OnEnumChangedDelegate<T> onValueChanged, T selected = default(T) , string panelID = null) where T : IConvertible
		{
			Dropdown dd = CreateUI<Dropdown>(label, dropdown, FindPanelTransformWithID(panelID));
			List<string> options = new List<string>(Enum.GetNames(typeof(T)));
			int index = options.IndexOf(selected.ToString());
			dd.AddOptions(options);
			dd.value = index;

			// The chosen index is mapped back to a value by parsing its option name.
			dd.onValueChanged.AddListener((val) => { onValueChanged( (T)Enum.Parse(typeof(T), options[val]) ); });
			return dd;
		}

		public void Update()
		{
			frameCount = Time.frameCount;
			update = true;
			lateUpdate = false;
		}

		public void LateUpdate()
		{
			update = false;
			lateUpdate = true;

			if (!DebugManager.isHudActive) { 
				return;
			}

			// Waits until end of frame so this frame's ImGUI calls have all stamped their
			// containers before unused ones are removed; no cleanup runs while the HUD is hidden.
			this.StartCoroutine(ImGUIUpdate());
		}

		System.Collections.IEnumerator ImGUIUpdate()
		{
			yield return _waitForEndOfFrame;
			
			ImGUI.EndOfFrameUpdate();
		}
		
		void OnDestroy()
		{
			ImGUI.Destroy();
		}

		static DebugGUI _instance;

		public static DebugGUI Instance
		{
			get
			{
				return _instance;
			}
		}

		public void OnEnable()
		{
			_instance = this;
		}

		public void OnDisable()
		{
			_instance = null;
		}
	}
