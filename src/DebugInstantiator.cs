/*
 * Instantiates every listed prefab as a child of this object on Awake.
 */
using UnityEngine;

	public class DebugInstantiator : MonoBehaviour
	{
		public GameObject[] prefabsToInstantiate;
		
		private void Awake()
		{
			for (int i = 0; i < prefabsToInstantiate.Length; i++)
			{
				Instantiate(prefabsToInstantiate[i], transform);
			}
		}
	}
