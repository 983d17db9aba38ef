using UnityEngine;

/// <summary>
/// A placeholder component with empty lifecycle methods; it does nothing at runtime.
/// </summary>
public class BackButton : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
