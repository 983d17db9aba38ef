using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

	/// <summary>
	/// The scenes in the build, for the debug scene picker. Names and scenes share the same order.
	/// </summary>
	public static class TestScenesGUI
	{
		public class TestScene
		{
			public string levelName;
			public int levelIndex;
		}

		private static List<TestScene> _scenes;

		public static List<TestScene> scenes
		{
			get
			{
				if (_scenes == null)
				{
					_scenes = new List<TestScene>();
					for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
					{
						string path = SceneUtility.GetScenePathByBuildIndex(i);
						_scenes.Add(new TestScene { levelName = Path.GetFileNameWithoutExtension(path), levelIndex = i });
					}
				}
				return _scenes;
			}
		}

		public static List<string> GetTestSceneNamesAsList()
		{
			List<string> names = new List<string>();
			for (int i = 0; i < scenes.Count; i++)
			{
				names.Add(scenes[i].levelName);
			}
			return names;
		}
	}
