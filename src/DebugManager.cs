/*
 * Controls the debug HUD: toggles it once per press of Q and A together or of five fingers held
 * for at least 0.1 seconds, registers its buttons and scene picker in DebugGUI on Awake, runs
 * added subcomponents each frame and draws food counts in OnGUI while the FPS counter is active.
 * The static HUD flag it keeps is read by DebugGUI and ImGUI to decide whether to do any work.
 * DebugGUI.Instance must already be set when Awake runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

	public class DebugManager : MonoBehaviour
	{
		[Serializable]
		public class DebugSubcomponent
		{
			public virtual void Start() { }

			public virtual void Update() { }
		}

		static DebugGUI.OnFunctionDelegate dy;
		static DebugGUI.OnFunctionDelegate dx;

		List<DebugSubcomponent> _subcomponents = new List<DebugSubcomponent>();
		
		private static bool _isHudActive;

		public static bool isHudActive { get { return _isHudActive; } }

		private bool _isPressed = false;

		private const int FINGER_COUNT = 5;
		private const float FINGERS_TOUCHING_TIME = 0.1f;
		
		private float _fingersTouchingCurrentTime = 0f;
		
		/// <summary>
		/// Once set, blocks every later toggle by input; nothing in this class clears it.
		/// </summary>
		private static bool _isDisabled;
		
		public static DebugManager Instance { get { return _instance; } }
		
		public void Awake()
		{
			_instance = this;

			// The marketing panel is added while the HUD is still shown: a hidden panel's grid is not found again.
			Marketing.Setup();
			SetHudActive(false);

			DebugGUI.Instance.Button("Toggle FPS Counter", ToggleFPSCounter);
			DebugGUI.Instance.Button("Toggle Logger", ToggleLogger);
			DebugGUI.Instance.Button("GC Collect", delegate() {
				GC.Collect();
				GC.WaitForPendingFinalizers();
			});

			DebugGUI.Instance.Button("Disable Debug GUI", delegate()
			{
				_isDisabled = true;
				SetHudActive(false);
			});
			
			DebugGUI.Instance.Button("Reload", delegate() {
				LoadLevel(SceneManager.GetActiveScene().buildIndex);
			});

			_debugLoadScene = SceneManager.GetActiveScene().buildIndex;

			var options = TestScenesGUI.GetTestSceneNamesAsList();
			var scenes = TestScenesGUI.scenes;
			
			// The active scene's build index is used as the dropdown's starting option index; a
			// choice records that scene's levelIndex and loads it by name.
			DebugGUI.Instance.Dropdown("Scene", options, delegate(int value) {
				_debugLoadScene = scenes[value].levelIndex;
				SceneManager.LoadScene(scenes[value].levelName);
			}, _debugLoadScene);

			DebugGUI.Instance.Button("Shadows", delegate() { ShadowManager.Instance.ToggleShadowRendering(); });
		}

		public void Update()
		{
			if(Input.touchCount == FINGER_COUNT)
			{
				// Accumulates only while exactly five touches are down; roughly six frames at 60
				// fps reach the threshold.
				_fingersTouchingCurrentTime += Time.deltaTime;
			}
			else
			{
				_fingersTouchingCurrentTime = 0;
			}
			
			bool active = (Input.GetKey(KeyCode.Q) && Input.GetKey(KeyCode.A))
				|| _fingersTouchingCurrentTime >= FINGERS_TOUCHING_TIME;

			if (_isDisabled)
			{
				active = false;
			}
			
			if (active) {
				// Edge trigger: the HUD flips once when the condition starts and not again until
				// it has been released. _isPressed is set after SetHudActive because that call
				// clears it.
				if (!_isPressed) {
					SetHudActive(!_isHudActive);
					_isPressed = true;
				}
			} else {
				_isPressed = false;
			}

			for (int i = 0; i < _subcomponents.Count; i++)
			{
				_subcomponents[i].Update();
			}
		}

		int _debugLoadScene;
		
		public void LoadLevel(int level)
		{
			SceneManager.LoadScene(level);
		}
		
		public void SetHudActive(bool active)
		{
			_isHudActive = active;
			_isPressed = false;
			HUD.SetActive(active);
		}
		
		public void ToggleFPSCounter()
		{
			FPSCounter.SetActive(!FPSCounter.activeSelf);
		}

		public void ToggleLogger()
		{
			Logger.SetActive(!Logger.activeSelf);
		}

		public GameObject HUD;
		public GameObject FPSCounter;
		public GameObject Logger;

		GUIStyle _guiStyle;

		public void OnGUI()
		{
			if (FPSCounter.activeSelf && Game.Instance != null)
			{
				var foodManager = Game.Instance.foodManager;

				if (foodManager != null)
				{
					if (_guiStyle == null)
					{
						_guiStyle = new GUIStyle();
						_guiStyle.normal.textColor = Color.white;
						_guiStyle.alignment = TextAnchor.UpperLeft;
					}

					// Labels are 130 wide at the right edge, stepped 20 down from y 10 (10, 30,
					// 50, 70); the box spans y 5 to 90, its 85 height coming from 10 times 8 plus
					// 5.
					float width = 130;
					Rect rect = new Rect(Screen.width - width, 10, width, 10);
					GUI.color = Color.white;
					GUI.Box(new Rect(rect.x - 10, rect.y - 5, rect.width + 10, rect.height * 8 + 5), string.Empty);

					GUI.color = Color.white;
					float f = 10;
					GUI.Label(rect, " Food Instances #" + foodManager.GetFoodCount(), _guiStyle);
					rect.y += rect.height + f;
					GUI.Label(rect, " Scene foods     #" + foodManager.sceneFoods.Count, _guiStyle);
					rect.y += rect.height + f;
					GUI.Label(rect, " Tray foods        #" + foodManager.trayFoods.Count, _guiStyle);
					rect.y += rect.height + f;
					GUI.Label(rect, " Plating foods    #" + foodManager.platingFoods.Count, _guiStyle);
				}
			}
		}

		public void DisableToolActivationCommand()
		{
			SetHudActive(false);
			_isPressed = false;

			_isDisabled = true;
		}
		
		static DebugManager _instance = null;
		
		/// <summary>
		/// Does nothing when no DebugManager exists; otherwise the subcomponent starts at once and
		/// is updated every frame after that, in the order added.
		/// </summary>
		public static void AddDebugSubcomponent<T>() where T : DebugSubcomponent, new()
		{
			if (_instance != null) {
				_instance.AddSubcomponent<T>();
			}
		}

		private void AddSubcomponent<T>() where T : DebugSubcomponent, new() {
			T subcomponent = new T();
			_subcomponents.Add(subcomponent);
			subcomponent.Start();
		}

		public void OnDestroy()
		{
			_instance = null;
		}
	}
