/*
 * Runs the condiment tray. Setup spreads the condiments across the x range of a layout collider,
 * then destroys that collider. Each touch callback claims fresh presses that hit a condiment,
 * ticks every condiment and drops released touches. Emit asks GetParticleSystem for a pooled
 * instance reconfigured for the condiment and the current station, places it in the tray or,
 * through the tray manager, in the scene, and emits. Hiding the tray or closing the main tray
 * releases all held touches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CondimentsTray : SubTray
{
	[Header("Spreading")]
    public BoxCollider spreadCollider;
	
	/// <summary>
	/// Direct children of itemsGroup; null until Setup, which needs at least one.
	/// </summary>
	private Condiment[] _condiments;

    [NonSerialized]
	public List<STTouch> touches = new List<STTouch>();

	private List<ParticleEntry> _condimentParticles = new List<ParticleEntry>();

	private MaterialCache _normalMaterials;
	private MaterialCache _presentationMaterials;

	public override void Setup()
	{
		base.Setup();

		_condiments = Utils.GetComponentsInImmediateChildren<Condiment>(itemsGroup);

		SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, STTouchPriority.GUI - 1);

		layer = LayerMask.NameToLayer("TrayCondiments");

		// Spread condiments
		Bounds condimentsArea = new Bounds(_condiments[0].transform.position, Vector3.zero);

		for (int i = 1; i < _condiments.Length; i++)
		{
			condimentsArea.Encapsulate(_condiments[i].transform.position);
		}

		float condimentsMinX = condimentsArea.min.x;
		float condimentsMaxX = condimentsArea.max.x;

		float spreadMinX = spreadCollider.bounds.min.x;
		float spreadMaxX = spreadCollider.bounds.max.x;

		// Width of the current layout. With a single condiment, or all at one x, this is zero and
		// the condiments are left where they are.
		float areaRange = Mathf.Abs(condimentsMinX - condimentsMaxX);

		// Each condiment keeps its relative x but is remapped onto the collider's x range; y and z
		// stay. Example: x values 1, 2 and 5 give a range of 4 and fractions 0, 0.25 and 1, so
		// collider bounds of -2 to 6 move them to -2, 0 and 6.
		for (int i = 0; areaRange > 0f && i < _condiments.Length; i++)
		{
			Condiment condiment = _condiments[i];
			Vector3 condimentPos = condiment.transform.position;

			float condimentPosition = (condimentPos.x - condimentsMinX) / areaRange;

			Vector3 newCondimentPos = condimentPos;
			newCondimentPos.x = Mathf.Lerp(spreadMinX, spreadMaxX, condimentPosition);

			condiment.UpdatePosition(newCondimentPos);
		}

		// Destroy spread collider
		GameObject.Destroy(spreadCollider);

		_normalMaterials = new MaterialCache();
		_presentationMaterials = new MaterialCache();
	}

	void OnTouch(List<STTouch> touches)
	{
		// Touches are claimed only while this sub tray is showing and the main tray is open.
		if (_isShowing && _trayManager.IsOpen())
		{
			for (int i = 0; i < touches.Count; i++)
			{
				STTouch touch = touches[i];
                // IsInterestedInTouch already passes the touch to the hit condiment, so it stays
                // last in the condition and runs only for unused presses.
                if (!touch.Used && touch.State == STTouchState.Press && IsInterestedInTouch(touch))
				{
					this.touches.Add(touch);
                    touch.Used = true;
				}
                else if (_trayManager.IsScreenPositionOverTray(touch.Position))
                {
                    // Other touches over the tray, in any state, are consumed without being
                    // tracked.
                    touch.Used = true;
                }
			}
		}

		// Do this always
		for (int i = 0; i < _condiments.Length; i++)
		{
			Condiment condiment = _condiments[i];
			// Runs on every callback, even while hidden or closed.
			condiment.TouchTick();
		}

		// Remove old stuff
		for (int i = this.touches.Count - 1; i >= 0; i--)
		{
			// Reverse order keeps indices valid as RemoveAt shifts entries.
			if (this.touches[i].State == STTouchState.Release)
			{
				this.touches.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Casts up to 100 units against only this tray's layer and gives the touch to the first
	/// condiment that owns the hit collider.
	/// </summary>
	bool IsInterestedInTouch(STTouch touch)
	{
        Ray ray = touch.ToRay(camera);
        if (Physics.Raycast(ray, out RaycastHit hit, 100.0f, 1 << layer))
        {
            for (int i = 0; i < _condiments.Length; i++)
            {
                Condiment condiment = _condiments[i];

				if (condiment.HasCollider(hit.collider))
				{
					condiment.PassTouch(touch);
					return true;
				}
            }
        }

		return false;
	}

	/// <summary>
	/// Linear search; returns null for a null collider or for one that no condiment owns.
	/// </summary>
	Condiment ColliderToCondiment(Collider collider)
	{
		if (collider != null)
		{
	        for (int i = 0; i < _condiments.Length; i++)
	        {
	            Condiment condiment = _condiments[i];
	            if (condiment.HasCollider(collider))
	            {
	                return condiment;
	            }
	        }
		}

		return null;
	}

    public override void Hide(bool animate = true)
    {
        base.Hide();

        ReleaseTouches();
    }

    public override void OnCloseMainTray()
    {
        ReleaseTouches();
    }

    public override void OnOpenMainTray()
    {
    }

    private void ReleaseTouches()
    {
		// _condiments is null before Setup, so this guard lets the method run earlier.
		if (_condiments != null)
		{
	        for (int i = 0; i < _condiments.Length; i++)
	        {
	            Condiment condiment = _condiments[i];
	            condiment.ReleaseTouch();
	        }
		}

		touches.Clear();
	}

	/// <summary>
	/// Layer -1 means a scene emission: the spawn point is mapped from tray to scene and adjusted
	/// per station. Any other layer keeps the tray position and a 90 degree X rotation.
	/// </summary>
	public void Emit(Condiment condiment, int emitCount, int layer = -1)
	{
		ParticleSystem particleSystem = GetParticleSystem(condiment, layer);

		Vector3 position = condiment.GetParticlesSpawnPosition();
		Quaternion rotation = condiment.GetParticlesSpawnRotation();
        
		if (layer == -1)
		{
            Station station = RootBehaviour<Game>.Instance.stationManager.station;
            bool isFlipped = station.IsFlipped();

			float heightMod = isFlipped ? 0.3f : 0;

			position = _trayManager.TrayPosToScenePos(position, condiment.gameObject.layer, heightMod);

			if (isFlipped)
			{
				// Find al food within range to find intersection plane
				Camera sceneCamera = RootBehaviour<Game>.Instance.cameraManager.mainCamera;
				Vector3 screenPosition = sceneCamera.WorldToScreenPoint(position);

				Ray screenRay = sceneCamera.ScreenPointToRay(screenPosition);
				FoodInstance foodInstance = RootBehaviour<Game>.Instance.foodManager.Raycast(screenRay, 100.0f);
            
				// On a food hit, the point moves to where the screen ray crosses a forward-facing
				// plane through the food's position.
				if (foodInstance != null)
                {
                    Vector3 normal = isFlipped ? Vector3.forward : Vector3.up;
					Plane plane = new Plane(normal, foodInstance.transform.position);

					float dist;
					plane.Raycast(screenRay, out dist);

					position = screenRay.GetPoint(dist);
				}
            }
			else if (station.type == StationType.PlatePresentation)
			{
				Camera sceneCamera = RootBehaviour<Game>.Instance.cameraManager.mainCamera;
				Vector3 screenPosition = sceneCamera.WorldToScreenPoint(position);

				Ray screenRay = sceneCamera.ScreenPointToRay(screenPosition);
				PlatingTool platingTool = RootBehaviour<Game>.Instance.toolManager.ToolTypeToTool(ToolType.Plating) as PlatingTool;
				RaycastHit hit;
				// On the presentation station the point snaps to the plating tool's hit; a miss
				// keeps the mapped point.
				if (platingTool.Raycast(screenRay, out hit))
				{
					position = hit.point;
				}
			}
            // Scene particles use 90 degrees about X, or 180 on a flipped station.
            if (!station.IsFlipped())
			rotation = Quaternion.Euler(90f, 0, 0);
			else
				rotation = Quaternion.Euler(180, 0, 0);
		}
		else
		{
			rotation = Quaternion.Euler(90f, 0, 0);
		}

		particleSystem.transform.SetPositionAndRotation(position, rotation);

		particleSystem.Emit((int)condiment.particles.emitCount.value());
	}

	/// <summary>
	/// Returns true as soon as any grabbed condiment's touch is outside the tray area; minDist goes
	/// to the tray manager unchanged.
	/// </summary>
	public bool IsCondimentGrabbedOverScene(float minDist = -1)
	{
		for (int i = 0; i < _condiments.Length; i++)
		{
			Condiment condiment = _condiments[i];
			STTouch touch = condiment.GetTouch();
			if (touch != null)
			{
				if (!_trayManager.IsScreenPositionOverTray(touch.Position, minDist: minDist))
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Pooled instance with cached module handles and the prefab's base multipliers, so each
	/// emission scales from the base values instead of compounding.
	/// </summary>
	class ParticleEntry
	{
		public ParticleSystem prefab;
		public ParticleSystem instance;

		public CondimentCollisionDetection condimentCollisionDetection;

		public ParticleSystem.MainModule main;
		public ParticleSystem.EmissionModule emission;
		public ParticleSystem.ShapeModule shape;
		public ParticleSystem.CollisionModule collisionModule;
		public ParticleSystem.TriggerModule triggerModule;
		public ParticleSystem.SubEmittersModule subEmittersModule;
		public ParticleSystemRenderer[] particleSystemRenderers;
		/// <summary>
		/// Two slots per renderer, the shared material and then the trail material; slots may be
		/// null.
		/// </summary>
		public List<Material> originalMaterials;

		public float startSpeedMultiplier;
		public float startGravityMultiplier;
	}

	/// <summary>
	/// Plate presentation gets its own cache instance, so the SetFloat at the end of
	/// GetParticleSystem touches only that one.
	/// </summary>
	private MaterialCache GetMaterialCache(StationType stationType)
	{
		switch (stationType)
		{
			case StationType.PlatePresentation:
				return _presentationMaterials;
			default:
				return _normalMaterials;
		}
	}

	ParticleSystem GetParticleSystem(Condiment condiment, int layer = -1)
	{
		CondimentParticles particles = condiment.particles;

		ParticleEntry entry = null;

		for (int i = 0; i < _condimentParticles.Count; i++)
		{
			ParticleEntry e = _condimentParticles[i];

			if (e.prefab == particles.particleSystemPrefab)
			{
				// With layer -1 any entry for the prefab matches, whatever its layer.
				if (layer == -1 || e.instance.gameObject.layer == layer)
				{
					entry = e;
					break;
				}
			}
		}

		if (entry == null)
		{
			entry = new ParticleEntry()
			{
				prefab = particles.particleSystemPrefab,
				instance = GameObject.Instantiate(particles.particleSystemPrefab, trans),
			};

			if (layer != -1)
				entry.instance.gameObject.SetLayerRecursively(layer);

			entry.condimentCollisionDetection = entry.instance.GetComponent<CondimentCollisionDetection>();

			entry.main = entry.instance.main;
			entry.startSpeedMultiplier = entry.main.startSpeedMultiplier;
			entry.startGravityMultiplier = entry.main.gravityModifierMultiplier;
			entry.emission = entry.instance.emission;
			entry.shape = entry.instance.shape;

			entry.collisionModule = entry.instance.collision;
			entry.triggerModule = entry.instance.trigger;
			entry.subEmittersModule = entry.instance.subEmitters;

			entry.particleSystemRenderers = entry.instance.GetComponentsInChildren<ParticleSystemRenderer>();

			entry.originalMaterials = new List<Material>(4);
			for (int i = 0; i < entry.particleSystemRenderers.Length; i++)
			{
				ParticleSystemRenderer particleSystemRenderer = entry.particleSystemRenderers[i];
				entry.originalMaterials.Add(particleSystemRenderer.sharedMaterial);
				entry.originalMaterials.Add(particleSystemRenderer.trailMaterial);
			}

			_condimentParticles.Add(entry);
		}

		// Pooled entries are shared by condiments with the same prefab, so every call rewrites
		// them. Example: a base start speed multiplier of 2 with emitSpeed 1.5 gives 3; a later
		// emitSpeed of 1 gives 2, not 3.
		entry.condimentCollisionDetection.condiment = condiment;

		entry.main.startSpeedMultiplier = entry.startSpeedMultiplier * particles.emitSpeed.value();
		entry.main.startColor = particles.color;
		entry.main.gravityModifierMultiplier = entry.startGravityMultiplier * particles.gravityFactor;

		entry.shape.radius = particles.emitRadius;

		Station station = RootBehaviour<Game>.Instance.stationManager.station;

		// 3D collision only on the presentation station; sub emitters are off only on the hot
		// plate.
		entry.collisionModule.mode = station.type == StationType.PlatePresentation ? ParticleSystemCollisionMode.Collision3D : ParticleSystemCollisionMode.Collision2D;
		entry.subEmittersModule.enabled = !(station.type == StationType.HotPlate);

		MaterialCache materialCache = GetMaterialCache(station.type);
		int matsIndex = 0;
		// matsIndex steps two per renderer to match originalMaterials; null slots still advance
		// it.
		for (int i = 0; i < entry.particleSystemRenderers.Length; i++)
		{
			ParticleSystemRenderer particleSystemRenderer = entry.particleSystemRenderers[i];

			Material material = entry.originalMaterials[matsIndex];
			if (material != null)
				particleSystemRenderer.material = materialCache.Get(material);
			matsIndex++;

			material = entry.originalMaterials[matsIndex];
			if (material != null)
				particleSystemRenderer.trailMaterial = materialCache.Get(material);
			matsIndex++;
		}

		if (station.type == StationType.PlatePresentation)
		{
			materialCache.SetFloat(FoodManager.pushZID, PlatingTool.FoodAndStickerRenderOffset);
		}

		int collidersCount = station.particleColliders.Length;

		// Off when the station has no particle colliders; otherwise only the first
		// maxColliderCount are registered.
		entry.triggerModule.enabled = (collidersCount > 0);

		if (collidersCount > 0)
		{
			if (collidersCount > entry.triggerModule.maxColliderCount)
				collidersCount = entry.triggerModule.maxColliderCount;

			for (int i = 0; i < collidersCount; i++)
			{
				// We can't pass the Collider, only the Components that it is a part of (ex: Collider2D, Collider, Terrain etc)
				entry.triggerModule.SetCollider(i % entry.triggerModule.maxColliderCount, station.particleColliders[i]);
			}
		}

		return entry.instance;
	}
}
