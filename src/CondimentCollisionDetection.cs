/*
 * Sends particle hits from a condiment's particle system to whatever they hit, passing along the
 * owning condiment. On a collision, FoodManager checks whether the object is food: each event goes
 * to that food, or else to the current station only if it wants non-food collisions. On a trigger,
 * each entering particle's position goes to the station. condiment is not serialized, so it must
 * be set from code.
 */
using System.Collections.Generic;
using UnityEngine;

public class CondimentCollisionDetection : MonoBehaviour
{

    public ParticleSystem particles;

    #region Variables

    private FoodManager _foodManager;
    private StationManager _stationManager;
    [System.NonSerialized]
    public Condiment condiment;

    /// <summary>
    /// Both lists are kept and refilled on each callback instead of being allocated per hit.
    /// </summary>
    private List<ParticleCollisionEvent> _collisionEvents = new List<ParticleCollisionEvent>();
    private List<ParticleSystem.Particle> _enterParticles = new List<ParticleSystem.Particle>();

    #endregion

    private void Start()
    {
        _foodManager = Game.Instance.foodManager;
        _stationManager = Game.Instance.stationManager;
    }

    private void OnParticleCollision(GameObject other)
    {
        var foodCollision = _foodManager.GameObjectToFoodInstance(other);

        if (foodCollision != null)
        {
            // GetCollisionEvents returns how many events it wrote, and the loop uses that count.
            var numParticles = particles.GetCollisionEvents(other, _collisionEvents);

            for (int i = 0; i < numParticles; i++)
            {
                foodCollision.OnCondimentParticleCollision(condiment, _collisionEvents[i]);
            }
        }
        else if (_stationManager.station.isInterestedInCollisionsWithNonFoods)
        {
            var numParticles = particles.GetCollisionEvents(other, _collisionEvents);

            for (int i = 0; i < numParticles; i++)
            {
                _stationManager.station.OnCondimentParticleCollision(condiment, _collisionEvents[i]);
            }
        }

    }

    private void OnParticleTrigger()
    {
        // Only particles that entered a trigger this step are read; each position goes to the
        // station.
        int numParticles = particles.GetTriggerParticles(ParticleSystemTriggerEventType.Enter, _enterParticles);
        for (int i = 0; i < numParticles; i++)
        {
            _stationManager.station.OnCondimentParticleEnter(condiment, _enterParticles[i].position);
        }
    }
}
