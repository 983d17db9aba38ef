/*
 * Manages the stack of rolled layers on the roll mat and the foods lying on it. RollLayerObjects
 * move between active, despawning and available lists, so instances are reused. _currentHeight
 * tracks the stack height, and adding layers trims the bottom until it fits maxHeight. Tick lowers
 * layers into their slots, finishes despawns, arms the food-hiding quad and runs the jump wave.
 * OnStationUpdate eases the physics plane toward _newHeight, pushes foods back inside the bounds
 * and sends stray or excess foods to a temporary tray.
 */
using UnityEngine;
using System.Collections.Generic;

public class RollingArea : ToolGUI, IRollReceiver
{
    [Header("Rolling area")]
    public Transform rollRoot;
    // for rotating the entire area
    public Transform rollAreaPivot;
    public Transform rollEndRotation;
    [Header("Rolling hiding and stenceling")]
    // for creating stencil and hiding food under the roll
    public Transform rollHidingFoodQuad;
    public MeshFilter rollHidingFoodRoll;
    public MeshRenderer rollHidingFoodRollRenderer;
    public Renderer rollRenderer;
    [Header("Rolling layers")]
    // the sushi rice and things rolled up
    public RollLayerObject rollLayerPrefab;
    [Header("Colliders and Bounds")]
    // the bounds used for the rotating area and for clamping the position of the food
    public Collider rollBounds;
    [Header("Buttons and controlls")]
    public RollingToolRiceButton riceButton;
    public RollingToolSheetDispenser sheetDispenser;
    [Header("Wave")]
    public Transform waveStartPos;
    public Transform waveEndPos;

    /// <summary>
    /// Cap on the stack height; anything above it is removed from the bottom.
    /// </summary>
    public float maxHeight = 0.05f;
    [Header("Rolling ingredient")]
    [Range(0, 2f)]
    public float ingredientsAreaLimit = 1f;

    /// <summary>
    /// Set on any layer change and cleared by GetRollLayers.
    /// </summary>
    private bool _layersChanged = true;
    /// <summary>
    /// A negative value means the food-hider timer is idle.
    /// </summary>
    private float _activateFoodHiderTimer = -1;

    #region VARS PRIVATE

    private FoodManager _foodManager;

    private RollingTool _rollingTool;
    private RollingStation _rollingStation;

    private ParticleSystem _smokeParticles;

    /// <summary>
    /// An object moves from active to despawning to available, and back to active when reused.
    /// </summary>
    private List<RollLayerObject> _activeRollLayers;
    private List<RollLayerObject> _deSpawningRollLayers;
    private List<RollLayerObject> _availableRollLayers;

    /// <summary>
    /// Sum of layerHeight for every stacked layer, counting repeats within one object.
    /// </summary>
    private float _currentHeight;

    /// <summary>
    /// Used in Tick as the maximum fall per second of a layer.
    /// </summary>
    public const float LAYER_FALL_ACCELERATION = 0.01f;
    public const float LAYER_FALL_SPEED = 0.01f;

    /// <summary>
    /// The physics plane moves at most this many units per second.
    /// </summary>
    public const float PHYSICS_PLANE_SPEED = 0.05f;

    private bool _hintToggle = true;

    /// <summary>
    /// _newHeight is the target plane height, and _currentFakePhysicsHeight eases toward it.
    /// </summary>
    private float _newHeight;
    private float _currentFakePhysicsHeight;
    private Transform _physicaPlaneTransform;
    private PhysicsProxy _physics;

    private RollToolIngredientsJumpWave _jumpWave;

    #endregion

    #region GET PROPERTIES

    public Bounds GetRollBounds()
    {
        return rollBounds.bounds;
    }

    /// <summary>
    /// The roll bounds are shrunk by the food's size around the same center, giving the box the
    /// food's center may occupy. A 0.3-wide roll and a 0.05-wide food leave 0.25, or 0.125 either
    /// side. Abs keeps the size positive when the food is larger.
    /// </summary>
    public Bounds GetFoodMoveBounds(Food food)
    {
        Bounds foodBounds = food.meshRenderer.bounds;
        Bounds rollBounds = GetRollBounds();

        Vector3 sizes = rollBounds.size - foodBounds.size;
        sizes.x = Mathf.Abs(sizes.x);
        sizes.y = Mathf.Abs(sizes.y);
        sizes.z = Mathf.Abs(sizes.z);

        Bounds moveBounds = new Bounds(rollBounds.center, sizes);

        return moveBounds;
    }

    public bool HaveLayers()
    {
        return _activeRollLayers.Count > 0;
    }

    /// <summary>
    /// Uses the logical _currentHeight, not the layers' visual positions.
    /// </summary>
    public Vector3 GetLayersTopPos()
    {
        return rollRoot.position + rollRoot.up * _currentHeight;
    }

    /// <summary>
    /// Reads the top layer's actual position, so the result includes layers that are still falling.
    /// </summary>
    public float GetCurrentTopHeight()
    {
        if(_activeRollLayers.Count != 0)
        {
            RollLayerObject lastLayer = _activeRollLayers[_activeRollLayers.Count - 1];
            float height = GetHeightInStack(lastLayer) + lastLayer.GetLayerHeight();
            return height;
        }
        return 0;
    }

    #endregion

    public float GetCurrentHeight()
    {
        return _currentHeight;
    }

    public bool IsUsing()
    {
        return sheetDispenser.IsUsing() || riceButton.IsUsing();
    }

    /// <summary>
    /// The roll material gets stencil settings and render queue 1997, so it draws before objects in
    /// the default geometry queue of 2000.
    /// </summary>
    public override void Setup()
    {
        base.Setup();

        _foodManager = Game.Instance.foodManager;

        _rollingTool = _toolManager.ToolTypeToTool(ToolType.RollTool) as RollingTool;

        _rollingStation = Game.Instance.stationManager.GetStation(StationType.RollMat) as RollingStation;

        _activeRollLayers = new List<RollLayerObject>();
        _deSpawningRollLayers = new List<RollLayerObject>();
        _availableRollLayers = new List<RollLayerObject>();

        _currentHeight = 0f;

        var mat = rollRenderer.material;
        mat.SetInt("_StencilID", 1);
        mat.SetInt("_StencilOp", (int)UnityEngine.Rendering.CompareFunction.Greater);
        mat.SetInt("_StencilPassOp", (int)UnityEngine.Rendering.StencilOp.Replace);
        mat.renderQueue = 1997;

        _jumpWave = new RollToolIngredientsJumpWave();

        RollingStation station = Game.Instance.stationManager.GetStation(StationType.RollMat) as RollingStation;
        _physicaPlaneTransform = station.physicsPlaneTransform;
        _physics = PhysicsProxy.GetPhysics();
    }
    /// <summary>
    /// The smoke is reparented so it follows this area.
    /// </summary>
    public override void LateSetup()
    {
        base.LateSetup();

        _smokeParticles = Game.Instance.particleEffectsManager.GetParticleFx(EffectType.FinishRollSmoke).GetParticleSystem();
        _smokeParticles.transform.parent = transform;
    }

    /// <summary>
    /// Walks the active layers from the bottom, summing heights into each layer's slot. A layer
    /// above its slot drops by at most LAYER_FALL_ACCELERATION per second, never below the slot. At
    /// 0.025 with slot 0.02 and dt 0.02, it moves to 0.0248.
    /// </summary>
    public override void Tick()
    {
        float newHeight = 0f;
        for (int i = 0; i < _activeRollLayers.Count; i++)
        {
            RollLayerObject rollLayer = _activeRollLayers[i];

            rollLayer.ActiveTick();
            float oldHeight = GetHeightInStack(rollLayer);
            if (oldHeight > newHeight)
            {
                float layerHeight = Mathf.Max(newHeight, oldHeight - LAYER_FALL_ACCELERATION * Time.deltaTime);
                Vector3 layerPosition = rollRoot.position + rollRoot.up * layerHeight;
                rollLayer.SetPosition(layerPosition);
            }

            newHeight += rollLayer.GetLayerHeight();
        }

        // Iterating backwards keeps RemoveAt from skipping entries.
        for (int i = _deSpawningRollLayers.Count - 1; i >= 0; i--)
        {
            RollLayerObject despawningLayer = _deSpawningRollLayers[i];

            despawningLayer.DeSpawnTick();
            if (despawningLayer.IsReadyForDeactivation())
            {
                despawningLayer.Deactivate();
                _deSpawningRollLayers.RemoveAt(i);

                _availableRollLayers.Add(despawningLayer);
            }
        }

        if (_activateFoodHiderTimer >= 0f)
        {
            _activateFoodHiderTimer -= Time.deltaTime;
            if (_activateFoodHiderTimer <= 0f)
            {
                rollHidingFoodQuad.gameObject.SetActive(true);
                rollHidingFoodQuad.transform.localScale = Vector3.zero;
            }
        }

        // Foods waves
        _jumpWave.WaveTick(Time.deltaTime, _foodManager.sceneFoods);
    }


    #region FX


    public void PlaySmoke(Vector3 pos)
    {
        if(_smokeParticles != null)
        {
            _smokeParticles.transform.position = pos;
            _smokeParticles.Play();
        }
    }

    #endregion
    public void StartWave()
    {
        _jumpWave.StartWave(waveStartPos.position, waveEndPos.position);
    }
    /// <summary>
    /// MoveTowards lifts or lowers the plane at a fixed speed. A resting food that is outside the
    /// roll box, not lerping and not dragged goes to a temporary tray. The loop runs from the end,
    /// which stays valid if passing a food removes it from sceneFoods.
    /// </summary>
    public override void OnStationUpdate()
    {
        base.OnStationUpdate();

        //Physics shifting we needed to move the station plane as we are adding sushi else we will loose our foods.
        _currentFakePhysicsHeight = Mathf.MoveTowards(_currentFakePhysicsHeight, _newHeight, Time.deltaTime * PHYSICS_PLANE_SPEED);
        _rollingStation.UpdatePhysicsPlaneHeight(_currentFakePhysicsHeight);
        Bounds rollBounds = GetRollBounds();

        List<Food> foods = _foodManager.sceneFoods;
        List<Food> overlapping = _foodManager.OverlapBoxToFood(rollBounds.center, rollBounds.size);
        for (int i = foods.Count - 1; i >= 0; i--)
        {
            Food food = foods[i];

            if (!overlapping.Contains(food) && !food.IsLerping() && !food.IsLerpingGraphics() && !food.HasDragger() && food.HasPhysics())
            {
                _foodManager.PassFoodToTray(food, TrayPlateType.Temporal);
            }

            Bounds moveBounds = GetFoodMoveBounds(food);
            Vector3 foodBC = food.meshRenderer.bounds.center;
            // z is flattened to the box center, so only x and y are checked. The push grows with
            // distance according to the curve and acts only in x/y.
            foodBC.z = moveBounds.center.z;
            if (!moveBounds.Contains(foodBC))
            {
                Vector3 closestPoint = moveBounds.ClosestPoint(foodBC);
                Vector3 relative = closestPoint - foodBC;
                relative.z = 0;
                float distance = relative.magnitude;
                float force = Game.Instance.animationCurveHub.rollTool.ingredientLimitForce.Evaluate(distance);
                Vector3 addForce = relative.normalized * force;
                food.foodRigidbody.AddForce(addForce);
            }
        }

        Debug.DrawRay(GetLayersTopPos(), Vector3.up, Color.cyan);

        if (ingredientsAreaLimit > 0)
        {
            // Totals are recomputed after each removal. The oldest-interacted food is sent away
            // while the limit is exceeded, but at least one food always stays.
            for (float totalArea = GetTotalAreaOfFoods(_foodManager.sceneFoods); totalArea > ingredientsAreaLimit && _foodManager.sceneFoods.Count > 1; totalArea = GetTotalAreaOfFoods(_foodManager.sceneFoods))
            {
                Food food = _foodManager.GetOldestInteractedFood();
                _foodManager.PassFoodToTray(food, TrayPlateType.Temporal);
            }
        }
    }

    /// <summary>
    /// Alternates between the sheet prompt and the rice rattle on each call, starting with the
    /// sheet.
    /// </summary>
    public void TriggerLayerHint()
    {
        if (_hintToggle)
        {
            sheetDispenser.TriggerCornerPromt();
        }
        else
        {
            riceButton.HintRattle();
        }
        _hintToggle = !_hintToggle;
    }

    public void TriggerStartHint()
    {
        StartCoroutine(StartHintCoroutine());
    }

    /// <summary>
    /// Waits 1 s, prompts the sheet, waits another 1 s, then rattles the rice button.
    /// </summary>
    private System.Collections.IEnumerator StartHintCoroutine()
    {
        yield return new WaitForSeconds(1f);
        sheetDispenser.TriggerCornerPromt();
        yield return new WaitForSeconds(1f);
        riceButton.HintRattle();
    }

    #region ROLL LAYERS

    public bool LayersChanged()
    {
        return _layersChanged;
    }

    /// <summary>
    /// Returns the live list and clears the change flag.
    /// </summary>
    public List<RollLayerObject> GetRollLayers()
    {
        _layersChanged = false;
        return _activeRollLayers;
    }

    /// <summary>
    /// Deactivates layers straight into the pool with no despawn animation. It resets both heights,
    /// including the physics target, and hides the food quad.
    /// </summary>
    public void ClearLayers()
    {
        for (int i = _activeRollLayers.Count - 1; i >= 0; i--)
        {
            RollLayerObject item = _activeRollLayers[i];

            item.Deactivate();
            _availableRollLayers.Add(item);
        }

        rollHidingFoodQuad.gameObject.SetActive(false);
        _activateFoodHiderTimer = -1f;

        _activeRollLayers.Clear();
        _currentHeight = 0f;
        _newHeight = 0f;

        _layersChanged = true;
    }

    /// <summary>
    /// Reuses a pooled layer when one exists, otherwise instantiates under rollRoot. Only the first
    /// layer of an empty stack arms the 0.5 s food-hider timer.
    /// </summary>
    private void ActivateRollLayer(RollLayerBlueprint rollLayerBlueprint, Vector3 position, Quaternion rotation, bool animate)
    {
        RollLayerObject rollLayer;
        if (_availableRollLayers.Count > 0)
        {
            rollLayer = _availableRollLayers[0];
            _availableRollLayers.RemoveAt(0);
        }
        else
        {
            rollLayer = Instantiate(rollLayerPrefab, rollRoot);
        }
        if (_activeRollLayers.Count == 0)
        {
            _activateFoodHiderTimer = 0.5f;
        }

        rollLayer.Activate(rollLayerBlueprint, position, rotation, animate);
        _activeRollLayers.Add(rollLayer);
        _currentHeight += rollLayerBlueprint.layerHeight;

        _layersChanged = true;
    }

    /// <summary>
    /// If the top layer has the same blueprint, it is stacked onto that object. Otherwise a new
    /// object is placed at the top, rotated so the blueprint's layerUp matches rollRoot.up, and the
    /// roll tool is triggered. The stack is then trimmed: with maxHeight 0.05, a height of 0.045
    /// plus 0.01 gives 0.055, so the bottom layer goes.
    /// </summary>
    public void AddRollLayer(RollLayerBlueprint rollLayerBlueprint, bool animate = true)
    {
        bool addedAnotherLayer = false;
        if (_activeRollLayers.Count > 0)
        {
            RollLayerObject topRollLayer = _activeRollLayers[_activeRollLayers.Count - 1];
            if (topRollLayer.rollLayerBlueprint == rollLayerBlueprint)
            {
                topRollLayer.AddAnotherLayer(animate);
                _currentHeight += topRollLayer.rollLayerBlueprint.layerHeight;

                addedAnotherLayer = true;
            }
        }

        if (!addedAnotherLayer)
        {
            Vector3 layerPosition = GetLayersTopPos();
            Quaternion layerRotation = Quaternion.FromToRotation(rollLayerBlueprint.layerUp, rollRoot.up);
            ActivateRollLayer(rollLayerBlueprint, layerPosition, layerRotation, animate);

            _rollingTool.TriggerRollback();
            _rollingTool.TriggerFinnishedRollJumpDown();
        }

        while(_currentHeight > maxHeight && _activeRollLayers.Count > 0)
        {
            RemoveLayerAt(0);
        }
    }

    /// <summary>
    /// Trims from the bottom in advance so the upcoming layer will fit under maxHeight.
    /// </summary>
    public void GoingToAddLayer(RollLayerBlueprint rollLayerBlueprint)
    {
        float nextHeight = _currentHeight + rollLayerBlueprint.layerHeight;
        while (nextHeight > maxHeight && _activeRollLayers.Count > 0)
        {
            RemoveLayerAt(0);
            nextHeight = _currentHeight + rollLayerBlueprint.layerHeight;
        }
    }

    /// <summary>
    /// Targets the height including the pending layer, or the current height when no blueprint is
    /// given.
    /// </summary>
    public void TriggerPhysicsPlaneShift(RollLayerBlueprint rollLayerBlueprint = null)
    {
        if (rollLayerBlueprint != null)
        {
            float nextHeight = _currentHeight + rollLayerBlueprint.layerHeight;
            _newHeight = nextHeight;
        }
        else
        {
            _newHeight = _currentHeight;
        }
    }

    /// <summary>
    /// Indexes at or past the count are ignored. An object holding several layers loses one; a
    /// single layer moves to despawning. The height drops by one layerHeight in both cases.
    /// </summary>
    public void RemoveLayerAt(int index)
    {
        if (index < _activeRollLayers.Count)
        {
            RollLayerObject rollLayer = _activeRollLayers[index];

            if (rollLayer.numberOfLayers > 1)
            {
                rollLayer.RemoveLayer(true);
            }
            else
            {
                _activeRollLayers.RemoveAt(index);
                _deSpawningRollLayers.Add(rollLayer);
                rollLayer.DeSpawn();
            }

            _currentHeight -= rollLayer.rollLayerBlueprint.layerHeight;
            _layersChanged = true;
        }
    }

    public bool IsTouchOverRollReceiverArea(STTouch touch)
    {
        return rollBounds.bounds.IntersectRay(touch.ToRay());
    }

    #endregion

    #region UTILS

    /// <summary>
    /// Height is the world z offset from rollRoot.
    /// </summary>
    private float GetHeightInStack(RollLayerObject rollLayer)
    {
        return rollLayer.transform.position.z - rollRoot.position.z;
    }

    /// <summary>
    /// An empty list gives 0.
    /// </summary>
    private float GetTotalAreaOfFoods(List<Food> foods)
    {
        float totalArea = 0;
        for(int i=0;i< foods.Count; i++)
        {
            totalArea += foods[i].polygonArea;
        }

        return totalArea;
    }
    #endregion
}
