/*
 * Plays the attached Animation's default clip on Rattle, after Setup caches it.
 */
using UnityEngine;

public class ChopStickHolder : MasterBehaviour
{
	Animation _animation;

	public override void Setup()
	{
		base.Setup();
		_animation = GetComponent<Animation>();
	}

	public void Rattle()
	{
		_animation.Play();
	}
}
