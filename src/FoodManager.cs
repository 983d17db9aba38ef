using System.Collections.Generic;
using System;
using UnityEngine;
using Collider2DOptimization;

public class FoodManager : MasterBehaviour
{
    #region Var

    [Header("References")]
    public Food foodPrefab;
    public TrayFood trayFoodPrefab;
    public PlatingFood platingFoodPrefab;
    public Material[] normalMaterials;
    private Material[] _presentationViewMaterials;
    private Material[] _shapeMachineMaterials;
    private Material[] _rollsBackSideMaterials;
    private Material[] _fryingPanMaterials;
    public Material doubleSidedMaterial;
    public FoodBehaviourSettings defaultFoodBehaviour;
    public Mesh[] defaultFoodBitMesh;
    public Color[] defaultFoodBitColors;

    [NonSerialized]
    public float foodAreaCoverage = 0;

    [Header("Limits")]
    [NonSerialized]
    public int maxTrayFoods = 100;

    [Header("Prebaked hull datas")]
    public BakedHullData[] bakedHullDatas;

    [Serializable]
    public class BakedHullData
    {
        public RollingTool.RollShape rollShape;
        public HullData hullData;
    }

    private List<Material> _materials = new List<Material>();
    private RaycastHit2D[] _raycastResults = new RaycastHit2D[1];
    private RaycastHit2D[] _raycastMultipleResults = new RaycastHit2D[10];
    private Collider2D[] _colliders = new Collider2D[1];
    [NonSerialized]
    public ContactPoint2D[] contacts = new ContactPoint2D[1];
    public List<Food> sceneFoods { get; private set; }
    public List<PlatingFood> platingFoods { get; private set; }
    public List<TrayFood> trayFoods { get; private set; }

    private List<FoodInstance> _foodInstances;
    private List<ThrownFood> _freeThrownFoods = new List<ThrownFood>(10);
    private List<ThrownFood> _activeThrownFoods = new List<ThrownFood>(10);
    private List<ScaleDownTrayFood> _freeScaleDownFoods = new List<ScaleDownTrayFood>(10);
    private List<ScaleDownTrayFood> _activeScaleDownFoods = new List<ScaleDownTrayFood>(10);

    public static int foodLayerMask;
    public static int floorLayerMask;
    public static int floorLayer;
    public static int foodLayer;
    private PhysicsProxy _physics;
    private FoodDraggerController _draggerController;
    private TrayManager _trayManager;
    private StationManager _stationManager;
    private PlatingStation _platingStation;

    public static float grabbingRadius = 1f;
    public static float defaultGrabbingRadius = 1f;
    public static float grabbingVerticalOffset = 2f;

    private MaterialDB _materialDB = new MaterialDB(20);
    private MaterialDB _presentationViewMaterialsDB = new MaterialDB(20);
    private MaterialDB _shapeMachineMaterialsDB = new MaterialDB(20);
    private MaterialDB _rollsBackSideMaterialsDB = new MaterialDB(20);
    private MaterialDB _fryingPanMaterialsDB = new MaterialDB(20);
    private static int _foodIDs = 0;

    private bool _isTransitioningStations;
    private float _transitionTime;
    private bool _moveFoodToTray;
    public enum MaterialType
    {
        Normal,
        PresentationView,
        ShapeMachine,
        RollBackSide,
        FryingPanView
    }

    public static int fryID;
    public static int stackHighlightAmountID;
    public static int stackRemovalHighlightAmountID;
    public static int presentationViewRenderOffsetID;
    public static int pushZID;
    public static int shadowStrengthID;
    public static int shadowDirectionID;
    private int _stencilID, _stencilOpID, _stencilPassOpID, _cullingModeID, _zWriteID, _zTestOpID;
    private int _lastChangeFrame;
    private int _filterLayer;
    private int _filterLayerMask;
    private float _lastPlateSpawnTime; // checks to delay plates creation

    [NonSerialized]
    private GameObject foodCopy;
    [NonSerialized]
    private MeshFilter meshFilterCopy;
    [NonSerialized]
    private MeshRenderer meshRenderer;
    [NonSerialized]
    private Camera generateCollidersCamera;
    [NonSerialized]
    private Texture2D collidersTexture2D;
    [NonSerialized]
    private GameObject spriteFood;
    [NonSerialized]
    private SpriteRenderer spriteRenderer;
    private int _generatedShapes;
    private List<Vector2> spritePhysicsShapePath;

    #endregion Var

    #region Method

    public override void Setup()
    {
        base.Setup();

        _trayManager = Game.Instance.trayManager;
        _draggerController = Game.Instance.foodDraggerController;
        _stationManager = Game.Instance.stationManager;
        _platingStation = _stationManager.GetStation(StationType.PlatePresentation) as PlatingStation;
        _stationManager.onStationSelect += OnStationSelect;
        _stationManager.onStationTransition += OnStationTransition;
        floorLayer = LayerMask.NameToLayer("Floor");
        foodLayer = LayerMask.NameToLayer("Food");
        foodLayerMask = 1 << foodLayer;
        floorLayerMask = 1 << floorLayer;
        _filterLayer = 20;
        _filterLayerMask = 1 << _filterLayer;


        _presentationViewMaterials = new Material[normalMaterials.Length];
        _shapeMachineMaterials = new Material[normalMaterials.Length];
        _rollsBackSideMaterials = new Material[normalMaterials.Length];
        _fryingPanMaterials = new Material[normalMaterials.Length];
        for(int i = 0; i < normalMaterials.Length; i++)
        {
            normalMaterials[i] = CreateMaterialInstance(normalMaterials[i]);
        }

        _foodIDs = 0;
        _physics = PhysicsProxy.GetPhysics();
        sceneFoods = new List<Food>();
        trayFoods = new List<TrayFood>();
        platingFoods = new List<PlatingFood>();

        FetchSceneFood();

        fryID = Shader.PropertyToID("_FriedFactor");
        stackHighlightAmountID = Shader.PropertyToID("_StackHighlightAmount");
        stackRemovalHighlightAmountID = Shader.PropertyToID("_StackRemovalAmount");
        presentationViewRenderOffsetID = Shader.PropertyToID("_PresentationViewRenderOffset");
        pushZID = Shader.PropertyToID("_PushZ");
        shadowStrengthID = Shader.PropertyToID("_ShadowStrength");
        shadowDirectionID = Shader.PropertyToID("_ShadowDirection");
        _zWriteID = Shader.PropertyToID("_ZWriteOp");
        _stencilID = Shader.PropertyToID("_StencilID");
        _stencilPassOpID = Shader.PropertyToID("_StencilPassOp");
        _stencilOpID = Shader.PropertyToID("_StencilOp");
        _cullingModeID = Shader.PropertyToID("_CullMode");
        _zTestOpID = Shader.PropertyToID("_ZTestOp");

        maxTrayFoods = Game.Instance.limitsHub.maxTrayFoodCount;
    }

    public override void Tick()
    {
        base.Tick();
        for(int i = _activeThrownFoods.Count - 1; i >= 0; i--)
        {
            ThrownFood thrownFood = _activeThrownFoods[i];
            if(thrownFood.Update())
            {
                thrownFood.Free();
                _activeThrownFoods.RemoveAt(i);
                _freeThrownFoods.Add(thrownFood);
            }
        }

        for(int i = _activeScaleDownFoods.Count - 1; i >= 0; i--)
        {
            ScaleDownTrayFood scaleDownFood = _activeScaleDownFoods[i];
            if(scaleDownFood.Update())
            {
                scaleDownFood.Free();
                _activeScaleDownFoods.RemoveAt(i);
                _freeScaleDownFoods.Add(scaleDownFood);
            }
        }
    }

    private void FetchSceneFood()
    {
        FoodLoader[] loaders = FindObjectsOfType<FoodLoader>();
        _foodInstances = new List<FoodInstance>(loaders.Length);
        for(int i = 0; i < loaders.Length; i++)
        {
            FoodLoader foodLoader = loaders[i];
            if(foodLoader.enabled)
            {
                FoodInstance instance = CreateFoodInstance(foodLoader.foodBlueprint);
                Food food = CreateFood(instance);
                instance.localToWorldMatrix = foodLoader.transform.localToWorldMatrix;
                food.transform.SetPositionAndRotation(foodLoader.transform.position, foodLoader.transform.rotation);
                food.transform.localScale = foodLoader.transform.localScale;
                Destroy(foodLoader.gameObject);
            }
        }
    }

    public Food GetLastInteractedFood()
    {
        Food food = null;
        float mostRecentInteraction = float.MinValue;
        for(int i = 0; i < _foodInstances.Count; i++)
        {
            Food otherFood = _foodInstances[i].foodGameObject;
            if(otherFood != null)
            {
                float time = otherFood.GetLastInteractionTime();
                if(food == null || time > mostRecentInteraction)
                {
                    mostRecentInteraction = time;
                    food = otherFood;
                }
            }
        }
        return food;
    }

    public Food GetOldestInteractedFood()
    {
        Food food = null;
        float mostOldInteraction = float.MaxValue;
        for(int i = 0; i < _foodInstances.Count; i++)
        {
            Food otherFood = _foodInstances[i].foodGameObject;
            if(otherFood != null)
            {
                float time = Mathf.Max(otherFood.GetLastInteractionTime(), otherFood.creationTime);
                if(food == null || time < mostOldInteraction)
                {
                    mostOldInteraction = time;
                    food = otherFood;
                }
            }
        }
        return food;
    }

    public Vector3 GetSpawnPosition(SceneFood food, Vector3 pos, Quaternion rot = new Quaternion(),
        bool clampPosition = false, Transform spawnOnFoodTrans = null, bool isFoodDragged = false)
    {
        Station station = _stationManager.station;
        Food foodObject = food as Food;
        Transform stationTransform = station.physicsPlaneTransform;
        pos.z = stationTransform.position.z;
        if(spawnOnFoodTrans == null)
        {
            spawnOnFoodTrans = station.foodSpawnTransform;
        }
        // Project x position to spawn transform y position
        if(!isFoodDragged && spawnOnFoodTrans != null)
        {
            pos.y = spawnOnFoodTrans.position.y;
            Vector3 localPoint = stationTransform.InverseTransformPoint(pos);
            if(clampPosition)
            {
                localPoint.x *= 0;
            }
            pos.x = spawnOnFoodTrans.TransformPoint(localPoint).x;
        }
        // Special case for food shaping
        if(_stationManager.type == StationType.FoodShaping && isFoodDragged)
        {
            // Fix x position if shaping station
            Vector3 foodSpawnPosition = spawnOnFoodTrans.position;
            if(pos.x > foodSpawnPosition.x)
            {
                pos.x = foodSpawnPosition.x;
            }
        }
        // Check position for gravity station
        if(Mathf.Abs(station.gravity.y) > 0)
        {
            // Avoid spawning intersecting food
            int layerMask = (foodLayerMask | floorLayerMask);
            RaycastHit2D result = Physics2D.Raycast(new Vector2(pos.x, pos.y + 10), Vector2.down, 100f,
                layerMask);
            Collider2D target = result.collider;
            if(target != null && !target.isTrigger)
            {
                pos.y = Mathf.Max(pos.y, result.point.y);
                Debug.DrawRay(pos, new Vector3(0, 1, 1), Color.magenta);
                // Account for food height in relation with scale like station transition
                Vector3 scale = food.transform.localScale;
                Quaternion rotTemp = food.transform.rotation;
                food.transform.rotation = rot;
                food.transform.localScale = Vector3.one;
                if(_stationManager.type == StationType.FoodShaping && isFoodDragged)
                {
                    ShapeMachine machine = (Game.Instance.toolManager.ToolTypeToTool(ToolType.ShaperTool) as ShaperTool)
                        .shapeMachine;
                    if(target == machine.collider)
                    {
                        pos.y = Mathf.Max(pos.y, spawnOnFoodTrans.position.y);
                    }
                }
                if(foodObject != null)
                {
                    pos.y += foodObject.polygonCollider.bounds.extents.y;
                }
                food.transform.rotation = rotTemp;
                food.transform.localScale = scale;
            }
        }
        else if(station.type == StationType.HotPlate)
        {
            Vector3 groundPosition = spawnOnFoodTrans.position;
            Vector3 foodPosition = pos;
            Vector2 direction = new Vector2(foodPosition.x - groundPosition.x,
                         foodPosition.y - groundPosition.y);
            RaycastHit2D result = Physics2D.Raycast(groundPosition, direction, 100f,
                floorLayerMask);
            if(result.collider != null)
            {
                float offset = foodObject.polygonCollider.bounds.extents.magnitude /
                    foodObject.transform.localScale.magnitude;
                pos.x = result.point.x - (direction.x * offset);
                pos.y = result.point.y - (direction.y * offset);
            }
            else
            {
                float radius = foodObject.meshRenderer.bounds.size.magnitude * 0.5f;
                int attachedShapeCount = foodObject.foodRigidbody.GetAttachedColliders(_colliders);
                Vector3 lastPosition = pos;
                int size = Physics2D.CircleCastNonAlloc(groundPosition, radius, Vector2.zero,
                    _raycastMultipleResults);
                if(size > 0)
                {
                    for(int i = 0; i < size; i++)
                    {
                        Vector3 point = _raycastMultipleResults[i].point;
                        Bounds bounds = _raycastMultipleResults[i].collider.bounds;
                        float magnitude = bounds.size.magnitude;
                        Vector3 diff = pos - bounds.center;
                        diff.z = 0;
                        diff = Vector3.Scale(diff.normalized, bounds.extents);
                        pos.x += diff.x;
                        pos.y += diff.y;
                        pos.z = lastPosition.z;
                        pos = lastPosition + Vector3.ClampMagnitude(pos - lastPosition, 1.2f);
                        Rigidbody2D body = _raycastMultipleResults[i].rigidbody;
                        if(body != null)
                        {
                            body.AddForce((body.position - (Vector2)pos).normalized * magnitude * 0.01f,
                                ForceMode2D.Impulse);
                        }
                    }
                    pos.z = lastPosition.z;
                }
            }
        }
        else if(station.type == StationType.RollMat)
        {
            pos.y = stationTransform.transform.position.y;
            pos.x = stationTransform.transform.position.x;
        }
        // All stations
        Plane plane = new Plane(Vector3.forward, stationTransform.transform.position);
        Camera mainCamera = Game.Instance.cameraManager.mainCamera;
        Ray ray = mainCamera.ScreenPointToRay(new Vector3(0, Screen.height * 0.5f));
        float enter;
        plane.Raycast(ray, out enter);
        float leftPosition = ray.GetPoint(enter).x;
        ray = mainCamera.ScreenPointToRay(new Vector3(Screen.width, Screen.height * 0.5f));
        plane.Raycast(ray, out enter);
        float rightPosition = ray.GetPoint(enter).x;
        pos.x = Mathf.Clamp(pos.x, rightPosition, leftPosition);
        Utils.DrawRotation(pos, Quaternion.identity, 10, 0);
        return pos;
    }

    public void ThrowAwayFood(FoodInstance foodInstance, Vector3 direction, bool animate)
    {
        if(foodInstance.trayFood != null && foodInstance.foodGameObject == null)
        {
            ScaleDownTrayFood(foodInstance.trayFood);
            return;
        }
        if(animate)
        {
            ThrownFood thrownFood = GetThrownFood();
            thrownFood.SetFoodInstance(foodInstance, direction);
        }
        if(foodInstance.rootFoodInstance == foodInstance)
        {
            for(int i = foodInstance.foodAttachments.Count - 1; i >= 0; i--)
            {
                FoodAttachmentPoint connectionPoint = foodInstance.foodAttachments[i];
                FoodInstance connectedFood = connectionPoint.connectedPoint.ownerInstance;
                if(connectedFood != null)
                {
                    ThrownFood thrownFood = GetThrownFood();
                    thrownFood.SetFoodInstance(connectedFood, direction);
                    SeparateFoodInstances(connectedFood);
                    DestroyFoodInstance(connectedFood, !animate);
                }
            }
        }
        SeparateFoodInstances(foodInstance);
        DestroyFoodInstance(foodInstance, !animate);
    }

    public void ScaleDownTrayFood(TrayFood trayFood, bool animate = true)
    {
        ScaleDownTrayFood scaleDownTray = null;
        if(animate && trayFood.meshRenderer.enabled)
        {
            scaleDownTray = GetScaleDownFood();
        }
        if(scaleDownTray != null)
        {
            scaleDownTray.SetTrayFood(trayFood, _trayManager.fakeTransform);
        }
        else
        {
            DestroyFoodInstance(trayFood.foodInstance);
        }
    }

    private ThrownFood GetThrownFood()
    {
        ThrownFood thrownFood = null;
        if(_freeThrownFoods.Count > 0)
        {
            thrownFood = _freeThrownFoods[0];
            _freeThrownFoods.RemoveAt(0);
        }
        else
        {
            thrownFood = new ThrownFood();
        }
        _activeThrownFoods.Add(thrownFood);
        return thrownFood;
    }

    private ScaleDownTrayFood GetScaleDownFood()
    {
        ScaleDownTrayFood scaleDownTrayFood = null;
        if(_freeScaleDownFoods.Count > 0)
        {
            scaleDownTrayFood = _freeScaleDownFoods[0];
            _freeScaleDownFoods.RemoveAt(0);
        }
        else
        {
            scaleDownTrayFood = new ScaleDownTrayFood();
        }
        _activeScaleDownFoods.Add(scaleDownTrayFood);
        return scaleDownTrayFood;
    }

    public Food CreateFood(FoodBlueprint foodBlueprint, bool createTrashObjects = false)
    {
        FoodInstance foodInstance = CreateFoodInstance(foodBlueprint, createTrashObjects);
        Food food = CreateFood(foodInstance);
        return food;
    }

    public Food CreateFood(FoodInstance foodInstance)
    {
        Food newFood = Instantiate(foodPrefab);
        foodInstance.foodGameObject = newFood;
        foodInstance.transform = newFood.transform;
        if(foodInstance.blueprint.foodBehaviourSettings == null)
        {
            foodInstance.blueprint.foodBehaviourSettings = defaultFoodBehaviour;
        }
        newFood.SetFoodInstance(foodInstance);
        _physics.SetFoodParamaters(newFood);
        sceneFoods.Add(newFood);
        // calculate area coverage
        foodAreaCoverage = 0;
        for(int i = 0; i < sceneFoods.Count; i++)
        {
            foodAreaCoverage += sceneFoods[i].polygonArea;
        }
        // return back foods
        Station station = _stationManager.station;
        if(station != null)
        {
            station.OnFoodCreate(newFood);
            if(station.sceneFoodAreaLimit > 0 && foodAreaCoverage > Game.Instance.limitsHub.fullScreenAreaCoverage *
                station.sceneFoodAreaLimit)
            {
                ReturnFoodToTrayDueToScreenCoverage();
            }
            if(station.sceneFoodCountLimit > 0 && sceneFoods.Count > station.sceneFoodCountLimit)
            {
                ReturnFoodToTrayDueToFoodCountLimitReached();
            }
        }
        return newFood;
    }

    public void DestroyFood(Food foodGameObject)
    {
        if(foodGameObject != null)
        {
            foodGameObject.callDestroyEvent = false;
            foodGameObject.OnRemoveFoodInstance();
            if(foodGameObject.foodInstance.transform == foodGameObject.transform)
            {
                foodGameObject.foodInstance.transform = null;
            }
            foodGameObject.foodInstance.foodGameObject = null;
            sceneFoods.Remove(foodGameObject);
            if(sceneFoods.Count == 0)
            {
                foodAreaCoverage = 0;
            }
            else
            {
                foodAreaCoverage -= foodGameObject.polygonArea;
            }
            Destroy(foodGameObject.gameObject);
        }
    }

    public void RemoveUnityDestroyedSceneFood(FoodInstance rootFoodInstance)
    {
        DestroyFoodInstance(rootFoodInstance);
    }

    private void DestroySceneFood(SceneFood foodGameObject)
    {
        if(foodGameObject != null)
        {
            foodGameObject.callDestroyEvent = false;
        }
        Food food = foodGameObject as Food;
        if(food != null)
        {
            DestroyFood(food);
        }
        else
        {
            PlatingFood platingFood = foodGameObject as PlatingFood;
            if(platingFood != null)
            {
                DestroyPlatingFood(platingFood);
            }
        }
    }

    public TrayFood CreateTrayFood(FoodInstance foodInstance)
    {
        if(foodInstance.trayFood != null)
        {
            DestroyTrayFood(foodInstance.trayFood);
        }
        TrayFood newTrayFood = Instantiate(trayFoodPrefab);
        foodInstance.transform = newTrayFood.transform;
        foodInstance.trayFood = newTrayFood;
        newTrayFood.SetFoodInstance(foodInstance);
        trayFoods.Add(newTrayFood);
        Tracking.RegisterFoodTypeUsage(newTrayFood.foodInstance.blueprint.Type);
        return newTrayFood;
    }

    public void DestroyTrayFood(TrayFood trayFood)
    {
        if(trayFood != null)
        {
            if(trayFood.foodInstance.transform == trayFood.transform)
            {
                trayFood.foodInstance.transform = null;
            }
            if(trayFood.trayPlate != null)
            {
                trayFood.trayPlate.RemoveFood(trayFood.foodInstance);
            }
            trayFood.foodInstance.trayFood = null;
            trayFood.foodInstance = null;
            trayFoods.Remove(trayFood);
            Destroy(trayFood.gameObject);
        }
    }

    public PlatingFood CreatePlatingFood(FoodInstance foodInstance, bool wasTapInTray = false)
    {
        if(foodInstance.platingFood != null)
        {
            DestroyPlatingFood(foodInstance.platingFood);
        }
        PlatingFood newPlatingFood = Instantiate(platingFoodPrefab);
        foodInstance.transform = newPlatingFood.transform;
        foodInstance.platingFood = newPlatingFood;
        newPlatingFood.createdOnTrayTap = wasTapInTray;
        newPlatingFood.SetFoodInstance(foodInstance);
        platingFoods.Add(newPlatingFood);
        return newPlatingFood;
    }

    public void DestroyPlatingFood(PlatingFood platingFood)
    {
        if(platingFood != null)
        {
            platingFood.callDestroyEvent = false;
            platingFood.OnRemoveFoodInstance();
            PlatingTool tool = Game.Instance.toolManager.ToolTypeToTool(ToolType.Plating) as PlatingTool;
            tool.LiftPlatingFood(platingFood, false);
            if(platingFood.foodInstance.transform == platingFood.transform)
            {
                platingFood.foodInstance.transform = null;
            }
            platingFood.foodInstance.platingFood = null;
            platingFoods.Remove(platingFood);
            Destroy(platingFood.gameObject);
        }
    }

    public FoodInstance TouchToFoodInstance(STTouch touch)
    {
        FoodInstance targetFood = null;
        if(_trayManager != null)
        {
            targetFood = _trayManager.TouchToFoodInstance(touch);
        }
        if(targetFood == null)
        {
            if(!(_stationManager.station.InterceptTouch(touch)))
            {
                Food food = TouchToFood(touch);
                if(food != null)
                {
                    targetFood = food.foodInstance;
                }
            }
        }
        return targetFood;
    }

    public Food TouchToFood(STTouch touch)
    {
        return _physics.TouchToFood(touch, grabbingRadius);
    }

    public Food GetFoodAt(Vector3 position)
    {
        return null;
    }

    public Food GetFood(Collider2D collider2D)
    {
        for(int i = 0; i < sceneFoods.Count; i++)
        {
            Food food = sceneFoods[i];
            if(food.polygonCollider == collider2D)
            {
                return food;
            }
        }
        return null;
    }

    public FoodInstance Raycast(Ray ray, float distance = 100)
    {
        RaycastHit2D results = Physics2D.Raycast(ray.origin, ray.direction, distance, foodLayerMask);
        return GetFoodInstance(results.collider);
    }

    public bool RaycastFood(Ray ray, Food food, out RaycastHit2D raycastHit2D, float radius = 0)
    {
        int size = 0;
        int prevLayer = food.polygonCollider.gameObject.layer;
        food.polygonCollider.gameObject.layer = _filterLayer;
        if(radius > 0)
        {
            size = Physics2D.CircleCastNonAlloc(ray.origin, radius, ray.direction,
                _raycastResults, 100, _filterLayerMask);
            raycastHit2D = _raycastResults[0];
        }
        else
        {
            size = Physics2D.RaycastNonAlloc(ray.origin, ray.direction,
                _raycastResults, 100, _filterLayerMask);
            raycastHit2D = _raycastResults[0];
        }
        food.polygonCollider.gameObject.layer = prevLayer;
        return size > 0;
    }

    public bool RaycastFoodInstance(Ray ray, FoodInstance foodInstance)
    {
        Food food = foodInstance.rootFoodInstance.foodGameObject;
        Food.SubFoodCollider subFood = food.GetSubFoodCollider(foodInstance);
        if(subFood != null)
        {
            return subFood.Raycast(ray);
        }
        return false;
    }

    public List<Food> OverlapBoxToFood(Vector2 point, Vector2 size)
    {
        return _physics.OverlapBoxToFood(point, size);
    }

    public FoodInstance CreateFoodInstance(FoodInstance baseInstance)
    {
        FoodInstance newFoodInstance = CreateFoodInstance(baseInstance.blueprint);
        newFoodInstance.friedFactor = baseInstance.friedFactor;
        newFoodInstance.hasSkin = baseInstance.hasSkin;
        newFoodInstance.CopyCondimentsAffectance(baseInstance);
        newFoodInstance.CopyRememberedFood(baseInstance);
        newFoodInstance.offsetSliceHoles = baseInstance.offsetSliceHoles;
        newFoodInstance.fillSliceHoles = baseInstance.fillSliceHoles;
        newFoodInstance.isExtrusion = baseInstance.isExtrusion;
        newFoodInstance.shapeBounds = baseInstance.shapeBounds;
        newFoodInstance.rollShape = baseInstance.rollShape;
        if(newFoodInstance.friedFactor > 0)
        {
            newFoodInstance.UpdateCookingState(FoodCookingState.Fried, 0);
        }
        return newFoodInstance;
    }

    public FoodInstance CreateFoodInstance(FoodBlueprint blueprint, bool createTrashObjects = false)
    {
        FoodInstance newFoodInstance = new FoodInstance(blueprint, true);
        newFoodInstance.instanceID = _foodIDs++;
        newFoodInstance.cutPiecesGroupID = newFoodInstance.instanceID;
        newFoodInstance.shapeType = FoodExtrusionFoodShapeType.None;
        newFoodInstance.hasSkin = blueprint.HasSkin;
        newFoodInstance.rollShape = RollingTool.RollShape.None;
        newFoodInstance.fillSliceHoles = true;
        newFoodInstance.offsetSliceHoles = false;
        _foodInstances.Add(newFoodInstance);

        if(createTrashObjects)
        {
            for(int i = 0; i < blueprint.TrashBlueprints.Length; i++)
            {
                FoodBlueprint trashBlueprint = blueprint.TrashBlueprints[i];
                FoodInstance trashInstance = CreateFoodInstance(trashBlueprint, createTrashObjects);
                trashInstance.cutsBeforeDisappear = trashBlueprint.InnerTrash ? 1 : 0;
                CombineFoodInstances(newFoodInstance, trashInstance, trashBlueprint.TrashOriginOffset);
                trashInstance.objectToRootLocalMatrix =
                    Matrix4x4.TRS(trashBlueprint.TrashOriginOffset, trashBlueprint.TrashOriginRotation, Vector3.one);
            }
        }
        return newFoodInstance;
    }

    public void DestroyFoodInstance(FoodInstance foodInstance, bool destroyImmediately = true)
    {
        if(foodInstance.foodGameObject != null)
        {
            DestroyFood(foodInstance.foodGameObject);
        }
        if(foodInstance.trayFood != null)
        {
            DestroyTrayFood(foodInstance.trayFood);
        }
        if(foodInstance.platingFood != null)
        {
            DestroyPlatingFood(foodInstance.platingFood);
        }
        if(foodInstance.rootFoodInstance == foodInstance)
        {
            foodInstance.SendDestroyFoodInstance();
        }
        foodInstance.ReleaseFoodInstanceReferences(destroyImmediately);
        _foodInstances.Remove(foodInstance);
    }

    public Food FoodGameObjectToFood(GameObject foodGameObject)
    {
        for(int i = 0; i < _foodInstances.Count; i++)
        {
            FoodInstance fi = _foodInstances[i];
            if(fi.foodGameObject != null && fi.foodGameObject.gameObject == foodGameObject)
            {
                return fi.foodGameObject;
            }
        }
        return null;
    }

    private Material CreateMaterialInstance(Material sharedMaterial,
        MaterialType materialType = MaterialType.Normal)
    {
        Material newMaterial = new Material(sharedMaterial);
        newMaterial.EnableKeyword("SPLATING_ON");
        newMaterial.DisableKeyword("SPLATING_OFF");

        if(materialType == MaterialType.PresentationView)
        {
            newMaterial.DisableKeyword("PRESENTATIONVIEW_OFF");
            newMaterial.EnableKeyword("PRESENTATIONVIEW_ON");
            newMaterial.SetFloat(presentationViewRenderOffsetID, PlatingTool.FoodAndStickerRenderOffset);
        }
        else if(materialType == MaterialType.ShapeMachine)
        {
            newMaterial.SetFloat(_stencilID, 15);
            newMaterial.SetFloat(_stencilOpID, (float)UnityEngine.Rendering.CompareFunction.Equal);
            newMaterial.SetFloat(_stencilPassOpID, (float)UnityEngine.Rendering.StencilOp.Keep);
        }
        else if(materialType == MaterialType.RollBackSide)
        {
            newMaterial.SetFloat(_cullingModeID, (float)UnityEngine.Rendering.CullMode.Front);
            newMaterial.SetFloat(_zTestOpID, (float)UnityEngine.Rendering.CompareFunction.Less);
        }
        else if(materialType == MaterialType.FryingPanView)
        {
            newMaterial.SetFloat(_stencilID, 14);
            newMaterial.SetFloat(_stencilOpID, (float)UnityEngine.Rendering.CompareFunction.Equal);
            newMaterial.SetFloat(_stencilPassOpID, (float)UnityEngine.Rendering.StencilOp.Replace);
        }
        return newMaterial;
    }

    public Material GetMaterial(FoodInstance foodInstance, MaterialType materialType = MaterialType.Normal)
    {
        if(foodInstance == null || foodInstance.blueprint == null)
        {
            return null;
        }
        return GetMaterial(foodInstance.blueprint, materialType);
    }

    public Material GetMaterial(FoodBlueprint foodBlueprint, MaterialType materialType = MaterialType.Normal)
    {
        MaterialDB materialDB = GetMaterialDB(materialType);
        if(foodBlueprint.Texture == null)
        {
            return null;
        }
        int instanceId = foodBlueprint.GetInstanceID();
        Material material = materialDB.GetMaterial(instanceId);
        if(material == null)
        {
            string resTexture = foodBlueprint.Texture.defaultResTexture;
            for(int i = 0; i < normalMaterials.Length; i++)
            {
                Material matTemp = normalMaterials[i];
                if(matTemp.name == null)
                {
                    continue;
                }
                if(matTemp.mainTexture.name.Contains(resTexture))
                {
                    material = GetMaterial(materialType, i);
                    materialDB.Add(instanceId, material);
                    return material;
                }
            }
        }
        else
        {
            return material;
        }
        return null;
    }

    private MaterialDB GetMaterialDB(MaterialType materialType)
    {
        if(materialType == MaterialType.PresentationView)
        {
            return _presentationViewMaterialsDB;
        }
        else if(materialType == MaterialType.ShapeMachine)
        {
            return _shapeMachineMaterialsDB;
        }
        else if(materialType == MaterialType.RollBackSide)
        {
            return _rollsBackSideMaterialsDB;
        }
        else if(materialType == MaterialType.FryingPanView)
        {
            return _fryingPanMaterialsDB;
        }
        return _materialDB;
    }

    private Material GetMaterial(MaterialType materialType, int index)
    {
        Material[] materialsArray;
        if(materialType == MaterialType.PresentationView)
        {
            materialsArray = _presentationViewMaterials;
        }
        else if(materialType == MaterialType.ShapeMachine)
        {
            materialsArray = _shapeMachineMaterials;
        }
        else if(materialType == MaterialType.RollBackSide)
        {
            materialsArray = _rollsBackSideMaterials;
        }
        else if(materialType == MaterialType.FryingPanView)
        {
            materialsArray = _fryingPanMaterials;
        }
        else
        {
            materialsArray = normalMaterials;
        }
        Material materialInstance = materialsArray[index];
        if(materialInstance == null)
        {
            materialInstance = CreateMaterialInstance(normalMaterials[index], materialType);
            materialsArray[index] = materialInstance;
        }
        return materialInstance;
    }

    public PlatingFood PassFoodToPlating(Food food)
    {
        PlatingFood platingFood = CreatePlatingFood(food.foodInstance, false);
        platingFood.transform.position = food.transform.position;
        platingFood.transform.rotation = food.transform.rotation;
        platingFood.transform.localScale = food.transform.localScale;
        DestroyFood(food);
        return platingFood;
    }

    public Food PassPlatingFoodToScene(PlatingFood platingFood)
    {
        Food food = CreateFood(platingFood.foodInstance);
        food.transform.position = platingFood.transform.position;
        food.transform.rotation = platingFood.transform.rotation;
        food.transform.localScale = platingFood.transform.localScale;
        DestroyPlatingFood(platingFood);
        return food;
    }

    public TrayFood PassFoodToTray(SceneFood food)
    {
        return PassFoodToTray(food, TrayPlateType.Normal);
    }

    private void DestroyLatestTrayFood()
    {
        TrayPlate plate = _trayManager.GetFullestPlate(TrayPlateType.Temporal);
        if(plate != null)
        {
            ScaleDownTrayFood(plate.trayFoods[0]);
            return;
        }
        plate = _trayManager.GetFullestPlate(TrayPlateType.Normal);
        if(plate != null)
        {
            ScaleDownTrayFood(plate.trayFoods[0]);
            return;
        }
        ScaleDownTrayFood(trayFoods[0]);
    }

    private void ReturnFoodToTrayDueToFoodCountLimitReached()
    {
        SceneFood food = null;
        for(int i = 0; i < sceneFoods.Count; i++)
        {
            food = sceneFoods[i];
            if(food.foodInstance.lastInteractionTime != Game.time)
            {
                break;
            }
        }
        if(food != null)
        {
            TrayFood trayFood = PassFoodToTray(food, TrayPlateType.Temporal);
        }
    }

    private void ReturnFoodToTrayDueToScreenCoverage()
    {
        SceneFood food = null;
        for(int i = 0; i < sceneFoods.Count; i++)
        {
            food = sceneFoods[i];
            if(food.foodInstance.lastInteractionTime != Game.time)
            {
                PassFoodToTray(food, TrayPlateType.Temporal);
                break;
            }
        }
    }

    public TrayFood PassFoodToTray(SceneFood food, TrayPlateType trayPlateType)
    {
        Bounds foodBounds = food.foodInstance.GetCombinedBounds(false);
        TrayFood trayFood = food.foodInstance.trayFood;
        if(trayFood != null)
        {
            trayFood.StopLerpIntoSceneAndTransitionToTray();
        }
        else
        {
            trayFood = CreateTrayFood(food.foodInstance);
            if(trayFoods.Count > maxTrayFoods)
            {
                DestroyLatestTrayFood();
            }
            Vector3 position = _trayManager.ScenePosToTrayPos(food.transform.position);
            trayFood.transform.position = position;
            Quaternion rotDiff = Quaternion.Inverse(Game.Instance.cameraManager.mainCamera.transform.rotation) *
                food.transform.rotation;
            trayFood.transform.rotation = (_trayManager.trayCamera.transform.rotation) * rotDiff;
            foodBounds.size = new Vector3(foodBounds.size.x, foodBounds.size.y, 0);
            Vector3 newMax = _trayManager.ScenePosToTrayPos(foodBounds.max, trayFood.gameObject.layer);
            Vector3 newMin = _trayManager.ScenePosToTrayPos(foodBounds.min, trayFood.gameObject.layer);
            Bounds _trayFoodBound = trayFood.meshRenderer.bounds;
            Bounds targetBounds = new Bounds(Vector3.Lerp(newMax, newMin, 0.5f),
                Utils.MemberWiseAbs(newMin - newMax));
            trayFood.rescaleFactor = (Mathf.Abs(newMax.x - newMin.x)) /
                (Mathf.Abs(_trayFoodBound.max.x - _trayFoodBound.min.x));
            if(!float.IsNaN(trayFood.rescaleFactor))
            {
                trayFood.transform.localScale = trayFood.transform.localScale * trayFood.rescaleFactor;
            }
            else
            {
                trayFood.rescaleFactor = 1.0f;
            }

            // note: this is needed to remap bigger foods to something smaller
            Vector3 foodLocalSize = food.foodInstance.GetCombinedLocalBounds().size;
            float longestSide = Mathf.Max(foodLocalSize.x, foodLocalSize.y);
            longestSide = 1.0f / Game.Instance.animationCurveHub.tray.foodScaleRemappingCurve.Evaluate(longestSide);

            // note: this is used to clamp the bigger scales to something more appropriate
            const float MAX_SCALE = 5.0f;

            trayFood.originalScale = Vector3.ClampMagnitude(Vector3.one * longestSide, MAX_SCALE);
            trayFood.trayFoodCountTargetScale = trayFood.originalScale;
            trayFood.originalRotation = food.dragger != null ? food.transform.rotation : Quaternion.identity;
            trayFood.rescaleFactor = food.foodInstance.scaleFactor;
            trayFood.SetTransitionScaleToTrayScale();
        }
        bool passFoodToTrayWithoutDragger = food.dragger == null;
        if(food.dragger != null)
        {
            TrayFoodDragger trayFoodDragger = _draggerController.ConvertInto<TrayFoodDragger>(food.dragger);
            if(trayFoodDragger == null)
            {
                passFoodToTrayWithoutDragger = true;
                Game.Instance.foodAudioController.PlayFoodThrown(trayFood.foodInstance);
            }
        }
        bool openPlates = true;
        if(passFoodToTrayWithoutDragger)
        {
            _trayManager.DropFoodOnNearestPlate(trayFood, true, true, Utils.EnumToMask((int)trayPlateType));
            openPlates = !(trayFood.trayPlate.plateType == TrayPlateType.TrashCan);
        }
        DestroySceneFood(food);
        if(openPlates)
        {
            _trayManager.OpenPlatesTray();
        }
        return trayFood;
    }

    public void SetLastPlateSpawnTimeToNow()
    {
        _lastPlateSpawnTime = Game.time;
    }

    public Food PassTrayFoodToScene(TrayFood trayFood, bool animateTransition = true,
        bool forceSpawn = false, bool wasTapInTray = false, bool skipSpawnCheck = false)
    {
        SceneFood food = null;

        bool canSpawnPlate = true;

        // Delay spawning plates when tapping multiple plates
        if(!skipSpawnCheck && _stationManager.type == StationType.PlatePresentation)
        {
            if((Game.time - _lastPlateSpawnTime < 0.2f) ||
                !_platingStation.CanAddFoodToPlate())
            {
                canSpawnPlate = false;
            }
            else
            {
                SetLastPlateSpawnTimeToNow();
            }
        }

        if(canSpawnPlate)
        {
            if(forceSpawn || _stationManager.station.foodCanBeSpawned)
            {
                food = (_stationManager.station.type != StationType.PlatePresentation)
                    ? (SceneFood)CreateFood(trayFood.foodInstance) : CreatePlatingFood(trayFood.foodInstance, wasTapInTray);
                Vector3 origin = trayFood.transform.position;
                if(trayFood.dragger != null)
                {
                    STTouch touch = trayFood.dragger.GetTouch();
                    if(touch != null)
                    {
                        Vector3 _origin = origin;
                        origin = _trayManager.ScreenPosToTrayPos(touch.Position, trayFood.gameObject.layer);
                        origin.z = _origin.z;
                    }
                }
                Vector3 scenePos = _trayManager.TrayPosToScenePos(origin, trayFood.gameObject.layer, 0);
                food.transform.position = scenePos;
                food.transform.rotation = Quaternion.identity;
                food.transform.localScale = Vector3.one * 0.1f;
                SceneFoodDragger sceneFoodDragger = null;
                if(trayFood.dragger != null)
                {
                    if(forceSpawn)
                    {
                        trayFood.dragger.ReleaseFood(true);
                    }
                    else
                    {
                        SceneFoodDragger sceneDraggerPrefab = _stationManager.station.GetFoodDraggerPrefab();
                        sceneFoodDragger = _draggerController.ConvertIntoSceneFoodDragger(trayFood.dragger,
                            sceneDraggerPrefab);
                    }
                }
                bool passFoodToSceneWithoutDragger = sceneFoodDragger != null;
                if(sceneFoodDragger != null || animateTransition)
                {
                    Vector3 foodTarget;
                    if(forceSpawn)
                    {
                        foodTarget = scenePos;
                    }
                    else
                    {
                        foodTarget = GetSpawnPosition(food, scenePos, food.transform.rotation,
                            true, null, passFoodToSceneWithoutDragger);
                    }
                    // Special rotation case for FoodShaping
                    if(_stationManager.type == StationType.FoodShaping)
                    {
                        Vector3 size = food.foodInstance.GetCombinedBounds(false).size;
                        Transform foodSpawnTransform = Game.Instance.stationManager.station.GetFoodSpawnTransform();
                        Vector3 foodSpawnPosition = foodSpawnTransform.position;
                        if(size.x > size.y && Mathf.Abs(foodTarget.x - foodSpawnPosition.x) < 0.6f)
                        {
                            food.transform.rotation *= Quaternion.Euler(0, 0, 90);
                        }
                        else
                        {
                            Bounds bounds = food.foodInstance.GetCombinedBounds(false);
                            float difference = (foodSpawnPosition.x - 0.6f) - (foodTarget.x + bounds.extents.x);
                            if(difference > 0)
                            {
                                foodTarget.x -= difference;
                            }
                        }
                    }
                    Vector3 graphicsPos = food.transform.position;
                    Quaternion graphicsRot = _trayManager.TrayRotToSceneRot(trayFood.transform.rotation,
                        trayFood.gameObject.layer);
                    // Don't do for tap
                    Vector3 scale = Vector3.one * (forceSpawn ? trayFood.rescaleFactor * 0.5f : 0.1f);
                    food.transform.SetPositionAndRotation(foodTarget, food.transform.rotation);
                    // Don't do for tap
                    food.transform.localScale = Vector3.one * trayFood.rescaleFactor;
                    var curves = Game.Instance.animationCurveHub.food;
                    food.LerpGraphicsIntoScene(graphicsPos, graphicsRot, scale,
                        sceneFoodDragger != null ? curves.lerpGraphicsToSceneFromTrayWithTouchTRSCurve :
                            curves.lerpGraphicsToSceneFromTrayTRSCurve);
                    if(forceSpawn)
                    {
                        food.UpdateLerpGraphicsScale();
                    }
                }
                if(trayFood.trayPlate != null)
                {
                    trayFood.trayPlate.RemoveFood(trayFood.foodInstance);
                    trayFood.trayPlate = null;
                }
                if(_stationManager.station.spawningFoodFromTrayClosesTray)
                {
                    _trayManager.Close();
                }
                    
                trayFood.LerpIntoScene(food, forceSpawn ? 0.2f : (sceneFoodDragger != null ? 0.5f : 1.0f),
                    !passFoodToSceneWithoutDragger);
            }
            else
            {
                _trayManager.DropFoodOnOriginalPlate(trayFood);
            }
        }
        else
        {
            _trayManager.DropFoodOnOriginalPlate(trayFood);
        }
        if(food != null)
        {
            Tracking.RegisterFoodTypeUsage(food.foodInstance.blueprint.Type);
        }
        return food as Food;
    }

    private FoodInstance GetFoodInstance(Collider2D collider)
    {
        for(int i = 0; i < _foodInstances.Count; i++)
        {
            FoodInstance foodInstance = _foodInstances[i];
            if(foodInstance.foodGameObject != null &&
                foodInstance.foodGameObject.polygonCollider == collider)
            {
                if(foodInstance.foodGameObject.IsDraggable())
                {
                    return foodInstance;
                }
                else
                {
                    return null;
                }
            }
        }
        return null;
    }

    public void SeparateFoodInstances(FoodInstance foodInstance)
    {
        FoodInstance rootFoodInstance = foodInstance.rootFoodInstance;
        if(rootFoodInstance.foodGameObject != null)
        {
            rootFoodInstance.foodGameObject.RemoveCollider(foodInstance);
        }
        rootFoodInstance.DettachFood(foodInstance);
        foodInstance.DettachFood(rootFoodInstance);
        foodInstance.SwitchRootInstance(foodInstance);
        foodInstance.rootFoodInstance = foodInstance;
    }

    public void RemoveAttachment(FoodInstance foodInstance, int index)
    {
        FoodAttachmentPoint connectionPoint = foodInstance.foodAttachments[index];
        FoodInstance connectedInstance = connectionPoint.connectedPoint.ownerInstance;
        connectedInstance.foodAttachments.Remove(connectionPoint.connectedPoint);
        foodInstance.foodAttachments.RemoveAt(index);
    }

    public void CombineFoodInstances(FoodInstance rootFood, FoodInstance foodInstance,
        Vector3 offsetLocalToRootFood = new Vector3())
    {
        Vector3 foodCenter = foodInstance.localToWorldMatrix.MultiplyPoint3x4(Vector3.zero);
        rootFood.AttachFood(foodInstance, foodCenter, 30);
        foodInstance.SwitchRootInstance(rootFood);
        foodInstance.rootFoodInstance = rootFood;
        if(offsetLocalToRootFood.sqrMagnitude > 0)
        {
            foodInstance.objectToRootLocalMatrix *=
                Matrix4x4.Translate(foodInstance.objectToRootLocalMatrix.inverse * offsetLocalToRootFood);
        }
    }

    public FoodInstance GameObjectToFoodInstance(GameObject gameObject)
    {
        if(_stationManager.station.type == StationType.PlatePresentation)
        {
            for(int i = 0; i < platingFoods.Count; i++)
            {
                PlatingFood food = platingFoods[i];
                if(food.gameObject == gameObject)
                {
                    return food.foodInstance;
                }
            }
        }
        else
        {
            for(int i = 0; i < sceneFoods.Count; i++)
            {
                SceneFood food = sceneFoods[i];
                if(food.gameObject == gameObject)
                {
                    return food.foodInstance;
                }
            }
        }
        return null;
    }

    private void OnStationSelect()
    {
        if(_isTransitioningStations)
        {
            if(_moveFoodToTray)
            {
                MoveFoodToTrayTemporalPlates();
            }
            for(int i = 0; i < sceneFoods.Count; i++)
            {
                Food food = sceneFoods[i];
                food.OnStationChange();
            }
            MoveFoodFromToStation(_stationManager.station);
            if(!_moveFoodToTray)
            {
                RestoreFoodFromTrayTemporalPlates();
            }
            _isTransitioningStations = false;
        }
        else
        {
            if(_lastChangeFrame == Time.frameCount)
            {
                return;
            }
            _lastChangeFrame = Time.frameCount;
            if(_stationManager.station.moveFoodBetweenStations)
            {
                MoveFoodToTrayTemporalPlates();
            }
            RestoreFoodFromTrayTemporalPlates();
        }
    }

    private void OnStationTransition()
    {
        _isTransitioningStations = true;
        _moveFoodToTray = _stationManager.stationGroup.moveFoodToTemporalTrayPlates;
        _transitionTime = Time.time;
    }

    public void LimitFoodCuts(int foodCutID)
    {
        //check if the maximum amount of cut foods per trayFood was reached
        int count = 0;
        bool limitReached = false;
        for(int i = 0; i < _foodInstances.Count; i++)
        {
            FoodInstance foodInstance = _foodInstances[i];
            if(foodInstance.rootFoodInstance == foodInstance && foodInstance.cutPiecesGroupID == foodCutID)
            {
                count++;
                if(count > Game.Instance.limitsHub.maxCutsPerFood)
                {
                    limitReached = true;
                    break;
                }
            }
        }
        //find the lowest volume piece, and remove it
        if(limitReached)
        {
            FoodInstance smallestFood = null;
            float smallestArea = float.PositiveInfinity;
            for(int i = 0; i < _foodInstances.Count; i++)
            {
                FoodInstance foodInstance = _foodInstances[i];
                if(foodInstance.rootFoodInstance == foodInstance && foodInstance.cutPiecesGroupID == foodCutID)
                {
                    if((foodInstance.foodGameObject != null) && foodInstance.lastInteractionTime !=
                        Game.time && foodInstance.foodGameObject.polygonArea < smallestArea)
                    {
                        smallestFood = foodInstance;
                        smallestArea = foodInstance.foodGameObject.polygonArea;
                    }

                    if(foodInstance.trayFood != null)
                    {
                        if(_trayManager.IsOpen())
                        {
                            ScaleDownTrayFood(foodInstance.trayFood);
                        }
                        else
                        {
                            DestroyFoodInstance(foodInstance);
                        }
                        return;
                    }
                }
            }
            if(smallestFood != null)
            {
                ThrowAwayFood(smallestFood, new Vector3(UnityEngine.Random.Range(0.2f, 0.3f) *
                    Utils.RandomSign(), 1, 0), true);
            }
        }
    }

    public void PrepareFoodForStationTransition(Food food, bool selectedWithFood)
    {
        for(int i = 0; i < _foodInstances.Count; i++)
        {
            FoodInstance foodInstance = _foodInstances[i];
            if(foodInstance.cutPiecesGroupID == food.foodInstance.cutPiecesGroupID &&
                foodInstance.foodGameObject != null)
            {
                foodInstance.foodGameObject.PrepareForStationTransition();
            }
        }
    }

    public void MoveFoodToTray()
    {
        _stationManager.station.OnMoveSceneFoodToTray();
        // move food as temporal plates
        for(int i = Game.Instance.foodManager.sceneFoods.Count - 1; i >= 0; i--)
        {
            Game.Instance.foodManager.PassFoodToTray(Game.Instance.foodManager.sceneFoods[i], TrayPlateType.Temporal);
        }
    }

    private void MoveFoodToTrayTemporalPlates()
    {
        for(int i = 0; i < _foodInstances.Count; i++)
        {
            FoodInstance foodInstance = _foodInstances[i];
            if(foodInstance.foodGameObject != null)
            {
                float time = _transitionTime - foodInstance.foodGameObject.GetLastInteractionTime();
                if(time > 0.5f)
                {
                    Vector3 pos = foodInstance.transform.position;
                    Quaternion rot = foodInstance.transform.rotation;
                    Vector3 scale = foodInstance.transform.localScale;
                    TrayFood trayFood = DropFoodOnTrayTemporalPlate(foodInstance.foodGameObject);
                    trayFood.originalStation = _stationManager.prevStation.type;
                    trayFood.originalStationPosition = pos;
                    trayFood.originalStationRotation = rot;
                    trayFood.originalStationScale = scale;
                }
            }
        }
    }

    public TrayFood DropFoodOnTrayTemporalPlate(Food food)
    {
        return PassFoodToTray(food, TrayPlateType.Temporal);
    }

    private void RestoreFoodFromTrayTemporalPlates()
    {
        StationType stationType = _stationManager.station.type;
        for(int i = 0; i < _foodInstances.Count; i++)
        {
            FoodInstance foodInstance = _foodInstances[i];
            TrayFood trayFood = foodInstance.trayFood;
            if(trayFood != null)
            {
                TrayPlate plate = trayFood.trayPlate;
                if(plate != null && plate.isDinamicallyPositioned && trayFood.originalStation == stationType)
                {
                    trayFood.originalStation = StationType.None;
                    Vector3 pos = trayFood.originalStationPosition;
                    Quaternion rot = trayFood.originalStationRotation;
                    Vector3 scale = trayFood.originalStationScale;
                    Food food = PassTrayFoodToScene(trayFood, false);
                    food.transform.SetPositionAndRotation(pos, rot);
                    food.transform.localScale = scale;
                }
            }
        }
    }

    public void MoveFoodFromToStation(Station targetStation)
    {
        if(_stationManager.prevStation != null)
        {
            Transform lastTransform = _stationManager.prevStation.physicsPlaneTransform;
            Transform newTransform = _stationManager.station.physicsPlaneTransform;
            Transform foodTransform = _stationManager.station.GetFoodSpawnTransform();
            if(foodTransform != null)
            {
                newTransform = foodTransform;
            }
            for(int i = 0; i < _foodInstances.Count; i++)
            {
                FoodInstance fi = _foodInstances[i];
                Food food = fi.foodGameObject;
                if(food != null)
                {
                    if(food.dragger == null)
                    {
                        Vector3 lastTransformPosition = lastTransform.InverseTransformPoint(food.transform.position);
                        lastTransformPosition.z = 0;
                        lastTransformPosition.x = Mathf.Clamp(lastTransformPosition.x, -1, 1);
                        Vector3 newPosition = newTransform.TransformPoint(0 * lastTransformPosition);
                        food.transform.position = newPosition;
                    }
                    food.MoveToNewStation();
                }
            }
        }
    }

    public void ReleaseMemory()
    {
        if(collidersTexture2D != null)
        {
            Destroy(collidersTexture2D);
            collidersTexture2D = null;
        }
    }

    [System.Diagnostics.ConditionalAttribute("GAME_DEBUG")]
    private void PrintTime(string message)
    {
    }

    public List<Vector2[]> GetColliderHullPath(RollingTool.RollShape rollShape, bool flip = false)
    {
        for(int i = 0; i < bakedHullDatas.Length; i++)
        {
            BakedHullData bakedHullData = bakedHullDatas[i];
            if(bakedHullData.rollShape == rollShape)
            {
                List<Vector2[]> paths = new List<Vector2[]>(1);
                Vector2[] path = bakedHullData.hullData.paths[0].path;
                if(flip)
                {
                    Vector2[] pathToEdit = path;
                    path = new Vector2[pathToEdit.Length];
                    for(int j = 0; j < path.Length; j++)
                    {
                        path[j] = pathToEdit[j];
                        path[j].y *= -1;
                    }
                }
                paths.Add(path);
                return paths;
            }
        }
        return null;
    }

    public List<Vector2[]> GenerateColliderHullPaths(Mesh bakedMesh, Vector3 meshScale, Quaternion meshRotation,
        float tolerance = -1, bool onlyBoundsCollider = false, bool checkInEditor = false)
    {
        if(onlyBoundsCollider)
        {
            bakedMesh.RecalculateBounds();
            Bounds bounds = bakedMesh.bounds;
            if(!Utils.IsValid(meshRotation))
            {
                meshRotation = Quaternion.identity;
            }
            Matrix4x4 TRS = Matrix4x4.TRS(Vector3.zero, meshRotation, meshScale);
            Vector2 mesScale = TRS.MultiplyVector(bounds.size);
            Vector2 meshCenter = TRS.MultiplyPoint3x4(bounds.center);
            bounds.center = meshCenter;
            bounds.size = mesScale;
            List<Vector2[]> hullPath = new List<Vector2[]>(1);
            Vector2[] path = new Vector2[4];
            path[3] = bounds.min;
            path[2] = bounds.min;
            path[2].y += bounds.size.y;
            path[1] = bounds.max;
            path[0] = bounds.max;
            path[0].y -= bounds.size.y;
            hullPath.Add(path);
            return hullPath;
        }
        if(foodCopy == null)
        {
            int layerBits = int.MinValue;
            foodCopy = new GameObject();
            meshFilterCopy = foodCopy.AddComponent<MeshFilter>();
            meshRenderer = foodCopy.AddComponent<MeshRenderer>();
            meshRenderer.material = doubleSidedMaterial;
            foodCopy.layer = 31;
            spriteFood = new GameObject();
            spriteRenderer = spriteFood.AddComponent<SpriteRenderer>();
            GameObject cameraObject = new GameObject();
            generateCollidersCamera = cameraObject.AddComponent<Camera>();
            generateCollidersCamera.orthographic = true;
            generateCollidersCamera.backgroundColor = new Color(0, 0, 0, 0);
            generateCollidersCamera.clearFlags = CameraClearFlags.SolidColor;
            generateCollidersCamera.cullingMask = layerBits;
        }
        else
        {
            foodCopy.SetActive(true);
            spriteFood.SetActive(true);
            generateCollidersCamera.gameObject.SetActive(true);
        }
        if(collidersTexture2D == null)
        {
            collidersTexture2D = new Texture2D(64, 64, TextureFormat.ARGB32, false);
            collidersTexture2D.filterMode = FilterMode.Point;
        }
        bakedMesh.RecalculateBounds();
        meshFilterCopy.sharedMesh = bakedMesh;
        generateCollidersCamera.transform.position = Vector3.up * 42 + Vector3.right * _generatedShapes * 10;
        foodCopy.transform.position = generateCollidersCamera.transform.position +
            10 * generateCollidersCamera.transform.forward;
        foodCopy.transform.rotation = meshRotation;
        foodCopy.transform.localScale = meshScale;
        generateCollidersCamera.transform.LookAt(foodCopy.transform);
        Bounds colliderBounds = meshRenderer.bounds;
        Bounds frustrumBounds = Utils.GetFrustrumBounds(generateCollidersCamera);
        float longestMeshSide = Mathf.Max(colliderBounds.size.x, colliderBounds.size.y);
        float longestFrustrumSide = Mathf.Max(frustrumBounds.size.x, frustrumBounds.size.y);
        Vector3 meshCenterDiff = foodCopy.transform.position - colliderBounds.center;
        meshCenterDiff.z = 0;
        foodCopy.transform.Translate(meshCenterDiff);
        const float meshMaxOrthoSize = 5;
        generateCollidersCamera.orthographicSize = meshMaxOrthoSize * ((longestMeshSide / longestFrustrumSide) * 3);
        RenderTexture renderTexture = RenderTexture.GetTemporary(collidersTexture2D.width, collidersTexture2D.height,
            0, RenderTextureFormat.ARGB32);
        generateCollidersCamera.targetTexture = renderTexture;
        generateCollidersCamera.Render();
        generateCollidersCamera.targetTexture = null;
        RenderTexture.active = renderTexture;
        collidersTexture2D.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0, false);
        RenderTexture.active = null;
        Sprite bakedSprite = Sprite.Create(collidersTexture2D,
            new Rect(0, 0, renderTexture.width, renderTexture.height), new Vector2(0.5f, 0.5f), 100,
            0, SpriteMeshType.FullRect, Vector4.zero, true);
        spriteRenderer.sprite = bakedSprite;
        List<Vector2[]> hullPaths = null;
        int shapeCount = bakedSprite.GetPhysicsShapeCount();
        if(shapeCount > 0)
        {
            if(spritePhysicsShapePath == null)
            {
                spritePhysicsShapePath = new List<Vector2>(50);
            }
            int pointCount = bakedSprite.GetPhysicsShape(0, spritePhysicsShapePath);
            if(tolerance <= 0)
            {
                tolerance = FoodExtrusionShapeInfo.shapeTolerance;
            }
            Bounds bakedBounds;
            List<Vector2> resultPath = ShapeOptimizationHelper.DouglasPeuckerReduction(spritePhysicsShapePath,
                tolerance, out bakedBounds);
            Vector2 spriteBoundsSize = bakedBounds.size;
            Vector2 meshBoundsSize = meshRenderer.bounds.size;
            float reScaleFactorX = meshBoundsSize.x / spriteBoundsSize.x;
            float reScaleFactorY = meshBoundsSize.y / spriteBoundsSize.y;
            hullPaths = new List<Vector2[]>();
            Vector2[] hullPath = new Vector2[resultPath.Count];
            for(int i = 0; i < hullPath.Length; i++)
            {
                hullPath[i].x = resultPath[i].x * reScaleFactorX - meshCenterDiff.x;
                hullPath[i].y = resultPath[i].y * reScaleFactorY - meshCenterDiff.y;
            }
            hullPaths.Add(hullPath);
        }
        RenderTexture.ReleaseTemporary(renderTexture);
        bool keepDebugInformation = false;
#if GAME_DEBUG
        keepDebugInformation = checkInEditor || keepDebugInformation;
#endif
        keepDebugInformation = false;
        if(keepDebugInformation)
        {
            spriteFood.transform.position = foodCopy.transform.position;
            foodCopy = null;
        }
        else
        {
            foodCopy.SetActive(false);
            spriteFood.SetActive(false);
            generateCollidersCamera.gameObject.SetActive(false);
            if(!Application.isPlaying)
            {
                CustomDestroy(foodCopy);
                CustomDestroy(generateCollidersCamera.gameObject);
                CustomDestroy(spriteFood.gameObject);
                CustomDestroy(collidersTexture2D);
                CustomDestroy(bakedSprite);
                foodCopy = null;
                spriteFood = null;
                collidersTexture2D = null;
                generateCollidersCamera = null;
            }
            else
            {
                CustomDestroy(bakedSprite);
            }
        }
        renderTexture = null;
        if(shapeCount <= 0)
        {
            return GenerateColliderHullPaths(bakedMesh, meshScale, meshRotation, tolerance, true);
        }
        else
        {
            return hullPaths;
        }
    }

    private void CustomDestroy(UnityEngine.Object obj)
    {
        if(Application.isPlaying)
        {
            UnityEngine.Object.Destroy(obj);
        }
        else
        {
            UnityEngine.Object.DestroyImmediate(obj);
        }
    }

    private void DebugDrawPath(FoodInstance foodInstance, float offset, Color color)
    {
        List<Vector2[]> hullPath = foodInstance.hullPaths;
        if(hullPath != null)
        {
            Transform foodTransform = foodInstance.transform;
            if(foodTransform != null)
            {
                for(int j = 0; j < hullPath.Count; j++)
                {
                    for(int i = 0; i < hullPath[j].Length; i++)
                    {
                        Debug.DrawLine(foodTransform.TransformPoint((Vector3)hullPath[j][i] + Vector3.forward * offset),
                            foodTransform.TransformPoint((Vector3)hullPath[j][(i + 1) %
                                hullPath[j].Length] + Vector3.forward * offset), color);
                    }
                }
            }
        }
    }

    // stations interface
    public void SetPhysicsConfiguration(Station station)
    {
        if(station.physicsPlaneTransform != null)
        {
            _physics.SetPhysicsPlane(station.physicsPlaneTransform.forward,
                station.physicsPlaneTransform.position, station.depthFakePhysicsEnabled);
        }
        _physics.SetGravity(station.gravity);
        _physics.SetPhysicsParameters(station.linearDrag, station.angularDrag);
    }

    public int GetFoodCount()
    {
        return _foodInstances.Count;
    }

    #region Effects

    public Mesh[] GetParticleBitMeshes(FoodInstance foodInstance)
    {
        Mesh[] meshes = foodInstance.blueprint.particleBits;
        if(meshes == null || meshes.Length == 0)
        {
            meshes = defaultFoodBitMesh;
        }
        return meshes;
    }

    public Color GetParticleBitColor(FoodInstance foodInstance)
    {
        Color[] colors = foodInstance.blueprint.particleColors;
        if(colors == null || colors.Length == 0)
        {
            colors = defaultFoodBitColors;
        }
        return colors[UnityEngine.Random.Range(0, colors.Length)];
    }

    public void SpawnFoodParticlesAt(FoodInstance foodInstance, Vector3 position,
        Quaternion rotation, EffectType effectType)
    {
        Mesh[] bitMeshes = GetParticleBitMeshes(foodInstance);
        if(bitMeshes != null)
        {
            var prefab = Game.Instance.particleEffectsManager.GetParticleFx(effectType);
            ParticleSystem particleSystem = prefab.GetParticleSystem();
            if(particleSystem != null && !particleSystem.isPlaying)
            {
                ParticleSystemRenderer renderer = particleSystem.GetComponent<ParticleSystemRenderer>();
                renderer.SetMeshes(bitMeshes, bitMeshes.Length);
                Material material;
                if(foodInstance.foodGameObject != null)
                {
                    material = foodInstance.foodGameObject.meshRenderer.sharedMaterial;
                }
                else
                {
                    material = Game.Instance.foodManager.GetMaterial(foodInstance);
                }
                renderer.material = material;
                particleSystem.transform.SetPositionAndRotation(position, rotation);
                particleSystem.gameObject.SetActive(true);
            }
        }
    }
    #endregion

    public override void Unsetup()
    {
        base.Unsetup();
        if(Application.isPlaying)
        {
            if(_foodInstances != null)
            {
                _foodInstances.Clear();
            }
            if(trayFoods != null)
            {
                trayFoods.Clear();
            }
            if(sceneFoods != null)
            {
                sceneFoods.Clear();
            }
            if(platingFoods != null)
            {
                platingFoods.Clear();
            }
            if(_materialDB != null)
            {
                _materialDB.Unsetup();
            }
            if(_presentationViewMaterialsDB != null)
            {
                _presentationViewMaterialsDB.Unsetup();
            }
            if(_fryingPanMaterialsDB != null)
            {
                _fryingPanMaterialsDB.Unsetup();
            }
            if(_shapeMachineMaterialsDB != null)
            {
                _shapeMachineMaterialsDB.Unsetup();
            }
            if(_rollsBackSideMaterialsDB != null)
            {
                _rollsBackSideMaterialsDB.Unsetup();
            }
            if(normalMaterials != null)
            {
                for(int i = 0; i < normalMaterials.Length; i++)
                {
                    UnityEngine.Object.Destroy(normalMaterials[i]);
                    if(_presentationViewMaterials[i] != null)
                    {
                        UnityEngine.Object.Destroy(_presentationViewMaterials[i]);
                    }
                    if(_shapeMachineMaterials[i] != null)
                    {
                        UnityEngine.Object.Destroy(_shapeMachineMaterials[i]);
                    }
                    if(_fryingPanMaterials[i] != null)
                    {
                        UnityEngine.Object.Destroy(_fryingPanMaterials[i]);
                    }
                    if(_rollsBackSideMaterials[i] != null)
                    {
                        UnityEngine.Object.Destroy(_rollsBackSideMaterials[i]);
                    }
                    normalMaterials[i] = null;
                    _presentationViewMaterials[i] = null;
                    _shapeMachineMaterials[i] = null;
                    _fryingPanMaterials[i] = null;
                    _rollsBackSideMaterials[i] = null;
                }
                normalMaterials = null;
            }
        }
    }

    #endregion Method
}
