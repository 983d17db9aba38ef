/*
 * Wraps the particle system on the same object. Emit moves that system to a given pose and emits
 * there, while each Tick reads the live particles and ends those near the end of their life after
 * passing each to EmitMessy.
 */
using UnityEngine;

public class MessyParticles : MasterBehaviour
{
	[Header("Settings")]
	public bool emitMessyParticlesOnShurikenCollision;

	private ParticleSystem _shurikenParticleSystem;
	private ParticleSystem.Particle[] _shurikenParticles;

	private Transform _shurikenTransform;
	
	public override void Setup()
	{
		base.Setup();
		_shurikenParticleSystem = GetComponent<ParticleSystem>();
		_shurikenTransform = _shurikenParticleSystem.transform;
	}

	public override void Tick()
	{
		base.Tick();

		// Reallocated only when missing or smaller than maxParticles, so GetParticles can return
		// every live particle.
		if (_shurikenParticles == null || _shurikenParticles.Length < _shurikenParticleSystem.main.maxParticles)
			_shurikenParticles = new ParticleSystem.Particle[_shurikenParticleSystem.main.maxParticles];
		
		int particleCount = _shurikenParticleSystem.GetParticles(_shurikenParticles);

		if (particleCount > 0)
		{
			for (int i = 0; i < particleCount; i++)
			{
				ParticleSystem.Particle particle = _shurikenParticles[i];
				
				if (particle.remainingLifetime < 0.1f)
				{
					EmitMessy(particle);
					// Particles with under 0.1 s left get zero lifetime and are written back with
					// SetParticles, which ends them.
					particle.remainingLifetime = 0f;
					_shurikenParticles[i] = particle;
				}
			}
			_shurikenParticleSystem.SetParticles(_shurikenParticles, particleCount);
		}
	}

	private void EmitMessy(ParticleCollisionEvent collisionEvent)
	{

	}

	private void EmitMessy(ParticleSystem.Particle shurikenParticle)
	{
		Debug.Log(shurikenParticle.position);
	}

	public void Emit(int particleCount, Vector3 position, Quaternion rotation)
	{
		_shurikenTransform.position = position;
		_shurikenTransform.rotation = rotation;
		_shurikenParticleSystem.Emit(particleCount);
	}
}
