/*
 * Drives per-frame heat effects for foods in the scene and on plates. Each Tick reads the current
 * station's flags, then SceneFoodWarmTick lowers each food's Warm value along a curve and emits
 * steam and oil-bubble particles at a rate set by that value. Setup caches the curves and the
 * particle manager, and LateSetup then fetches the two particle systems from that manager, so Tick
 * depends on both having run. One steam system and one bubble system serve all foods: each
 * emission moves the system to the food first, and per-food timestamps pace the spawns.
 */
using UnityEngine;
using System.Collections.Generic;

public class HeatManager : MasterBehaviour
{

    private ParticleEffectsManager _particleEffectsManager;
    
    private ParticleSystem _heatParticles;
    
    private ParticleSystem _oilbublesParticles;
    private ParticleSystem.MainModule _oilbublesParticlesMainModule;

    private AnimationCurve _heatToDissipationSpeedCurve;
    private AnimationCurve _heatToSteamFrequencyCurve;
    private AnimationCurve _heatToOilBubblesFrequencyCurve;
    private AnimationCurve _heatToOilBubblesSpeedCurve;
    
    private Quaternion _currentRoration;
    private Vector3 _currentUp;

    private bool _dissapateHeat,_createSteam,_createOilBubles;
    
    private bool _lowQualityParticles;

    public override void Setup()
    {
        base.Setup();
        _particleEffectsManager = Game.Instance.particleEffectsManager;
        
        _heatToDissipationSpeedCurve = Game.Instance.animationCurveHub.heat.heatToDissipationSpeedCurve;
        _heatToSteamFrequencyCurve = Game.Instance.animationCurveHub.heat.heatToSteamFrequencyCurve;
        _heatToOilBubblesFrequencyCurve = Game.Instance.animationCurveHub.heat.heatToOilBublesFrequencyCurve;
        _heatToOilBubblesSpeedCurve = Game.Instance.animationCurveHub.heat.heatToOilBublesSpeedCurve;

        _lowQualityParticles = SingleBehaviour<DeviceLockFilterManager>.Instance.lowQualityParticleFilter.Passed;
    }

    public override void LateSetup()
    {
        base.LateSetup();
        // Uses _particleEffectsManager assigned in Setup, so Setup must have run first.
        _heatParticles = _particleEffectsManager.GetParticleFx(EffectType.FoodHeat).GetParticleSystem();
        _oilbublesParticles = _particleEffectsManager.GetParticleFx(EffectType.FoodHeatOilBubbles).GetParticleSystem();
        // MainModule is an accessor onto the live system, so writes to this cached copy's
        // startSpeedMultiplier still reach the bubble particles.
        _oilbublesParticlesMainModule = _oilbublesParticles.main;
    }

    public override void Tick()
    {
        Station currentStation = Game.Instance.stationManager.station;
        if(currentStation == null)
            return;
        
        // Re-read every tick, so station changes apply on the next frame; if all three are false
        // the food loops are skipped entirely.
        _dissapateHeat = currentStation.enableeHeatDissipation;
        _createSteam = currentStation.enableHeatSteam;
        _createOilBubles = currentStation.enableHeatBubles;

        // Particles get identity rotation on a flipped station and -90 degrees about X otherwise;
        // this and _currentUp are shared by every food this tick.
        _currentRoration = currentStation.IsFlipped() ? Quaternion.identity : Quaternion.Euler(-90f, 0f, 0f);
        _currentUp = currentStation.physicsPlaneTransform.up;
        
        if (_dissapateHeat || _createSteam || _createOilBubles)
        {
            List<Food> foodList = Game.Instance.foodManager.sceneFoods;
            for (int i = 0; i < foodList.Count; i++)
            {
                SceneFoodWarmTick(foodList[i]);
            }

            List<PlatingFood> foodOnPlateList = Game.Instance.foodManager.platingFoods;
            for (int i = 0; i < foodOnPlateList.Count; i++)
            {
                PlatingFood platingFood = foodOnPlateList[i];
                // Only plating entries are null-checked; scene foods are passed on directly.
                if (platingFood != null)
                {
                    SceneFoodWarmTick(platingFood);
                }
            }
        }
    }

    public void SceneFoodWarmTick(SceneFood sceneFood)
    {
        float warmAffectance = sceneFood.foodInstance.GetFoodAffectance(FoodEffect.Warm);

        if (_dissapateHeat)
        {
            // Foods with no positive Warm value and any food on a FryingStation lose no heat here.
            if (warmAffectance > 0
                && Game.Instance.stationManager.station as FryingStation == null)
            {
                float d = _heatToDissipationSpeedCurve.Evaluate(warmAffectance);
                // Example: a curve value of 3 with deltaTime 0.02 lowers Warm by 0.06 this frame,
                // so the curve gives a loss per second.
                sceneFood.foodInstance.AddFoodEffect(FoodEffect.Warm, (-d) * Time.deltaTime, 0f, 20f);
            }
            // Re-read so the steam and bubble rates below use this frame's lowered value.
            warmAffectance = sceneFood.foodInstance.GetFoodAffectance(FoodEffect.Warm);
        }
        Bounds bounds = sceneFood.meshRenderer.bounds;
        Vector3 extents = bounds.extents;

        if (_createSteam)
        {
            float steamFrequency = _heatToSteamFrequencyCurve.Evaluate(warmAffectance);
            if(steamFrequency > 0)
            {
                // Frequency is spawns per second: at 4 the interval is 0.25 s, so a food last
                // steamed 0.3 s ago emits one particle and resets lastSteamTime. A food emits at
                // most one particle per tick, however far behind it is.
                float timeToSpawn = 1 / steamFrequency;
                float timeDifference = Time.time - sceneFood.foodInstance.lastSteamTime;
                if (timeDifference >= timeToSpawn)
                {
                    Vector3 pos;
                    // With the plane's up having positive z, the spawn point is limited to the +z
                    // half of the bounds box, otherwise to the +y half; x spans the full width.
                    if (_currentUp.z > 0f)
                    {
                        Vector3 spawnPos = new Vector3(Random.Range(-extents.x, extents.x), Random.Range(-extents.y, extents.y), Random.Range(0f, extents.z));
                        pos = bounds.center + (spawnPos);
                    }
                    else
                    {
                        Vector3 spawnPos = new Vector3(Random.Range(-extents.x, extents.x), Random.Range(0f, extents.y), Random.Range(-extents.z, extents.z));
                        pos = bounds.center + (spawnPos);
                    }
                    // Moves the shared system onto this food before emitting, so each Emit appears
                    // at its own food.
                    _heatParticles.transform.SetPositionAndRotation(pos, _currentRoration);
                    _heatParticles.Emit(1);
                    sceneFood.foodInstance.lastSteamTime = Time.time;
                }
            }
        }

        if (_createOilBubles)
        {
            float oilBublesFrequency = _heatToOilBubblesFrequencyCurve.Evaluate(warmAffectance);
            // Set per food and before the frequency check, so the shared system's start speed
            // follows the last food processed; the particle emitted below uses this food's value.
            _oilbublesParticlesMainModule.startSpeedMultiplier = _heatToOilBubblesSpeedCurve.Evaluate(warmAffectance);
            
            if (oilBublesFrequency > 0)
            {
                float timeToSpawn = 1 / oilBublesFrequency;
                float timeDifference = Time.time - sceneFood.foodInstance.lastOilBubbleTime;
                if (timeDifference >= timeToSpawn)
                {
                    Vector3 pos;
                    if (_currentUp.z > 0f)
                    {
                        Vector3 spawnPos = new Vector3(Random.Range(-extents.x, extents.x), Random.Range(-extents.y, extents.y), Random.Range(0f, extents.z));
                        pos = bounds.center + (spawnPos);
                    }
                    else
                    {
                        Vector3 spawnPos = new Vector3(Random.Range(-extents.x, extents.x), Random.Range(0f, extents.y), Random.Range(-extents.z, extents.z));
                        pos = bounds.center + (spawnPos);
                    }
                    _oilbublesParticles.transform.SetPositionAndRotation(pos, _currentRoration);
                    _oilbublesParticles.Emit(1);
                    sceneFood.foodInstance.lastOilBubbleTime = Time.time;
                }
            }
        }
    }

    /// <summary>
    /// Raises Warm by 1000 on every scene food and plating food through DebugMakeFoodMaxHeat.
    /// </summary>
    private void DebugMakeEverythingMaxHeat()
    {
        List<Food> foodList = Game.Instance.foodManager.sceneFoods;
        for (int i = 0; i < foodList.Count; i++)
        {
            DebugMakeFoodMaxHeat(foodList[i]);
        }
        List<PlatingFood> foodOnPlateList = Game.Instance.foodManager.platingFoods;
        for (int i = 0; i < foodOnPlateList.Count; i++)
        {
            DebugMakeFoodMaxHeat(foodOnPlateList[i]);
        }
    }

    private void DebugMakeFoodMaxHeat(SceneFood sceneFood)
    {
        sceneFood.foodInstance.AddFoodEffect(FoodEffect.Warm, 1000f, -20, 20);
    }
}
