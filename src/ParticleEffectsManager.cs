/*
 * Owns the game's particle effects. ParticleFx entries are found by casting an EffectType to an
 * array index, so the array order must match the enum. Setup does its work once until Unsetup
 * clears the cached transform and lists, and tool particle systems are created on demand and
 * cached per source prefab.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleEffectsManager : MasterBehaviour
{
	public ParticleFx[] particleFx;

	[System.NonSerialized]
	private List<ParticleSystem> _particleGOs;

	[System.NonSerialized]
	private List<ToolParticleSystem> _toolParticles;

	public Plane particlesPlane;

	private Transform _transform;
	private Camera _mainCam;

	public override void Setup()
	{
		if (_transform == null)
		{
			_transform = transform;
			// Normal +z through (0, 0, -0.4), so this is the plane z = -0.4.
			particlesPlane = new Plane(Vector3.forward, -Vector3.forward * 0.4f);
			_mainCam = Game.Instance.cameraManager.mainCamera;
			
			for (int i = 0; i < particleFx.Length; i++)
			{
				particleFx[i].Setup(_transform);
			}
			_particleGOs = new List<ParticleSystem>();
			_toolParticles = new List<ToolParticleSystem>();
		}
	}

	public override void Unsetup()
	{
		if (_toolParticles != null)
		{
			_toolParticles.Clear();
			_particleGOs.Clear();
			_toolParticles = null;
			_transform = null;
			_mainCam = null;
		}
	}

	public ParticleSystem Instantiate(ParticleSystem particle)
	{
		ParticleSystem instantiatedParticle = Instantiate<ParticleSystem>(particle);
		// Each instance is parked at Vector3.down * 666, parented to this manager and recorded in
		// _particleGOs.
		instantiatedParticle.transform.position = Vector3.down * 666f;
		instantiatedParticle.transform.parent = _transform;
		
		_particleGOs.Add(instantiatedParticle);
		
		return instantiatedParticle;
	}

	public Vector3 WorldPositionToParticlePlane(Vector3 worldPos, Plane particlesPlane)
	{
		// Make a ray from World Position to Screen Position where the particle will emitt
		Vector3 pos =  _mainCam.WorldToScreenPoint(worldPos);
		// Projecting to the screen and casting back from the camera gives the point on
		// particlesPlane that appears at the same screen position as worldPos.
		Ray ray = _mainCam.ScreenPointToRay(pos);
		float f;
		particlesPlane.Raycast(ray, out f);
		return ray.GetPoint(f);
	}

	public ToolParticleSystem InstantiateToolParticles(ParticleSystem particlePrefab)
	{
		// Runs Setup on demand when the lists are missing, for example after Unsetup.
		if (_toolParticles == null)
		{
			Setup();
		}

		if (particlePrefab != null)
		{
			GameObject prefabGO = particlePrefab.gameObject;
			for (int i = 0; i < _toolParticles.Count; i++)
			{
				// Matches on the source prefab GameObject, so repeated requests for one prefab
				// share a single instance.
				if (_toolParticles[i].originalPrefab == prefabGO)
				{
					return _toolParticles[i];
				}
			}

			ToolParticleSystem toolParticleSystem = new ToolParticleSystem(prefabGO.InstantiateAndParent(_transform).GetComponent<ParticleSystem>(), prefabGO);

			_toolParticles.Add(toolParticleSystem);
			
			return toolParticleSystem;
		}

		return null;
	}

	public void ParticleFx(EffectType fxType, Vector3 position)
	{
		particleFx[(int)fxType].Play(position);
	}

	public void ParticleFx(EffectType fxType, Vector3 position, Quaternion rotation)
	{
		particleFx[(int)fxType].Play(position, rotation);
	}

	public void Emit(EffectType fxType, Vector3 position, int count)
	{
		particleFx[(int)fxType].Emit(position, count, 0);
	}

	public void Emit(EffectType fxType, Vector3 position, int count, Color color, float size)
	{
		particleFx[(int)fxType].Emit(position, count, color, size);
	}

	public ParticleFx GetParticleFx(EffectType fxType)
	{
		return particleFx[(int)fxType];
	}
}
