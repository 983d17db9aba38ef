/*
 * Keeps one of several eye objects visible and re-picks it each time the object leaves the main
 * camera's horizontal view. A coroutine polls every `frequency` seconds rather than every frame.
 */
using UnityEngine;
using System.Collections;

public class Daruma : MonoBehaviour
{
	public float frequency = 0.5f;
	public Transform[] eyes;
	public Transform startingEye;
	
	private int _selectedEyeIndex;
	private bool _prevOutOfView;

	void Start()
	{
		for (int i = 0; i < eyes.Length; ++i)
		{
			if (eyes[i] == startingEye)
			{
				_selectedEyeIndex = i * 2;
				break;
			}
		}

		StartCoroutine(CustomUpdate());
	}

	IEnumerator CustomUpdate()
	{
		yield return new WaitForSeconds(0.2f);

		ChangeEyes ();

		while (true)
		{
			Vector3 viewport = Camera.main.WorldToViewportPoint(transform.position);

			bool outOfView = viewport.x < -0.1 || viewport.x > 1.1;

			if (outOfView && !_prevOutOfView)
			{
				ChangeEyes();
			}
			else if (_prevOutOfView && !outOfView)
			{
				// The index is stored at twice the eye position and rises by one on each return
				// into view, so the eye changes only on every second exit. With 3 eyes and the
				// start eye at 1 (index 2), eye 1 shows on the first two exits and eye 2 on the
				// third.
				_selectedEyeIndex = (_selectedEyeIndex + 1) % (eyes.Length * 2);
			}
			
			_prevOutOfView = outOfView;
			yield return new WaitForSeconds(frequency);
		}
	}

	void ChangeEyes()
	{
		int i = _selectedEyeIndex / 2;

		for (int j = 0; j < eyes.Length; ++j)
		{
			eyes[j].gameObject.SetActive(j == i);
		}
	}
}
