/*
 * Keeps one static list per type T of its enabled components: OnEnable appends the component and
 * OnDisable removes it.
 */
using UnityEngine;
using System.Collections.Generic;

public class MultiBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
	private static List<T> _instances;
	
	public static List<T> Instances
	{
		get
		{
			if(_instances == null)
			{
				_instances = new List<T>();
			}
			return _instances;
		}
	}
	
	protected void OnEnable()
	{
		if(_instances == null)
		{
			_instances = new List<T>();
		}
		
		_instances.Add(this as T);
	}
	
	protected void OnDisable()
	{
		_instances.Remove(this as T);
	}
}
