using UnityEngine;
using UnityEngine.UI;

	public partial class DebugGUI
	{
		/// <summary>
		/// Instantiates a UI prefab under parent (the default panel group when null), names it after
		/// the label, writes the label into its first Text and returns its T, searching children too.
		/// </summary>
		public T CreateUI<T>(string label, GameObject prefab, Transform parent) where T : Component
		{
			if (parent == null)
			{
				parent = panelGroup.transform;
			}

			GameObject ui = Instantiate(prefab, parent, false);
			ui.name = label;
			ui.SetActive(true);

			Text labelText = ui.GetComponentInChildren<Text>(true);
			if (labelText != null)
			{
				labelText.text = label;
			}

			T component = ui.GetComponent<T>();
			if (component == null)
			{
				component = ui.GetComponentInChildren<T>(true);
			}
			return component;
		}
	}
