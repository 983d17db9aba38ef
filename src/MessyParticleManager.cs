/*
 * Maps food blueprints to messy-particle objects. Setup instantiates one copy of each item's
 * prefab, and BlueprintToMessyParticles returns the copy for the first item with a matching
 * blueprint, or null when none matches or Setup has not run.
 */
using System;
using UnityEngine;

public class MessyParticleManager : MasterBehaviour
{
    public MessyParticleItem[] messyParticles;
    public Collider messyParticleTriggerCollider;

    public override void Setup()
    {
        for (int i = 0; i < messyParticles.Length; i++)
        {
            MessyParticleItem messyParticleItem = messyParticles[i];
            messyParticleItem.Init();
        }
    }

    public MessyParticles BlueprintToMessyParticles(FoodBlueprint foodBlueprint)
    {
        for (int i = 0; i < messyParticles.Length; i++)
        {
            MessyParticleItem messyParticleItem = messyParticles[i];
            if (foodBlueprint == messyParticleItem.foodBlueprint)
            {
                return messyParticleItem.messyParticleInstance;
            }
        }
        return null;
    }
    
    [Serializable]
    public class MessyParticleItem
    {
        public MessyParticles messyParticlePrefab;
        public FoodBlueprint foodBlueprint;

        /// <summary>
        /// Runtime-only and not serialized, so it stays null until Init assigns it.
        /// </summary>
        [NonSerialized]
        public MessyParticles messyParticleInstance;
        
        public void Init()
        {
           messyParticleInstance = Instantiate(messyParticlePrefab);
        }
    }
}
