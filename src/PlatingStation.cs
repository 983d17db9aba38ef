/*
 * Holds the plating station's scene references and sets up its pools in play mode. It also toggles
 * the photo button on station changes, opens the tray when the plate is empty, and forwards plate
 * queries to the plating tool. platingTool is not assigned in this class, and every forwarding
 * method depends on it.
 */
using System;
using UnityEngine;

public class PlatingStation : Station
{
    [Header("Plating Station References")]
    public PlatingFoodAccessoryManager accessoryManager;
    public SpinningPlate spinningPlate;
    public PlateSwitching plateSwitching;
    public FoodGrid mainFoodGrid;
    public Meal meal;
    [NonSerialized]
    public PlatingTool platingTool;

    [NonSerialized, Header("Other References")]
    private TrayManager _trayManager;
    [NonSerialized]
    private FoodManager _foodManager;

    [Header("Settings")]
    public LayerMask platingFoodMask;
    public LayerMask draggedPlatingFoodMask;
    public LayerMask prePlatingMask;

    public float minHeight = 0.5f;
    public float maxHeight = 1f;
    public float lineUvSpeed = 2f;
    [Header("GUI")]
    public SelectionGUI selectionGuiPrefab;
    public RotationGUI rotationGui;
    public Material lineGuiMaterial;

    [Header("Placement Colliders")]
    public PrePlacementCollider prePlacementColliderPrefab;

    [NonSerialized]
    public SelectionGUI[] selectionGuiPool;
    [NonSerialized]
    public PrePlacementCollider[] prePlacementColliders;

    public override void Init()
    {
        base.Init();

        // Init can also run outside play mode, and in that case no objects are created.
        if (!Application.isPlaying)
        {
            return;
        }

        // Saved GUIs to interact with foods
        selectionGuiPool = new SelectionGUI[10];
        // Ten selection GUIs are created at the prefab's pose and parented to the station, so that
        // many can be shown at once.
        for (int i = 0; i < selectionGuiPool.Length; ++i)
        {
            SelectionGUI gui = Instantiate(selectionGuiPrefab, selectionGuiPrefab.transform.position, selectionGuiPrefab.transform.rotation);
            gui.transform.parent = transform;
            selectionGuiPool[i] = gui;
        }

        // Saved colliders with triggers to adding plating foods
        prePlacementColliders = new PrePlacementCollider[10];
        for (int i = 0; i < prePlacementColliders.Length; ++i)
        {
            PrePlacementCollider collider = Instantiate(prePlacementColliderPrefab, prePlacementColliderPrefab.transform.position, prePlacementColliderPrefab.transform.rotation);
            collider.transform.parent = transform;
            collider.Init();
            // The colliders are initialized and then disabled, so they stay inactive until used.
            collider.Disable();
            prePlacementColliders[i] = collider;
        }
    }

    public override void Setup()
    {
        base.Setup();

        _trayManager = Game.Instance.trayManager;
        _foodManager = Game.Instance.foodManager;

        _stationManager.onStationSelect += OnStationSelect;
    }

    /// <summary>
    /// The photo button is on at this station and at Serving, and off elsewhere. The setter is only
    /// called when the state changes, with 1 as its second argument.
    /// </summary>
    private void OnStationSelect()
    {
        if (_stationManager.station.type == type || _stationManager.station.type == StationType.Serving)
        {
            if (!Game.Instance.guiManager.IsPhotoButtonEnabled())
            {
                Game.Instance.guiManager.SetPhotoButtonEnabled(true, 1f);
            }
        }
        else
        {
            if (Game.Instance.guiManager.IsPhotoButtonEnabled())
            {
                Game.Instance.guiManager.SetPhotoButtonEnabled(false, 1f);
            }
        }
    }

    public override void OnStationStart()
    {
        base.OnStationStart();

        // The tray opens on arrival only when no plating foods are on the plate and the tray is
        // still closed.
        if (platingTool.GetPlatingFoodsCount() == 0 && !_trayManager.IsOpen())
        {
            _trayManager.Open(true, false);
        }
    }

    public override void OnStationEnd()
    {
        base.OnStationEnd();

        // Because platingTool is set from outside, it may be null here, so the draggers and GUI
        // are only released when it is set.
        if (platingTool != null)
        {
            platingTool.ReleaseFoodDraggers();
            platingTool.ReleaseGui();
        }
    }

    public bool CanAddFoodToPlate()
    {
        return platingTool.CanAddFoodToPlate();
    }

    /// <summary>
    /// Null entries in the food manager's list are skipped.
    /// </summary>
    public void SetForPhoto()
    {
        for (int i = 0; i < _foodManager.platingFoods.Count; i++)
        {
            PlatingFood platingFood = _foodManager.platingFoods[i];
            if (platingFood != null)
            {
                platingFood.SetForPhoto();
            }
        }
    }

    public void UnsetForPhoto()
    {
        for (int i = 0; i < _foodManager.platingFoods.Count; i++)
        {
            PlatingFood platingFood = _foodManager.platingFoods[i];
            if (platingFood != null)
            {
                platingFood.UnsetForPhoto();
            }
        }
    }

    /// <summary>
    /// This method hides the base member with new, so a call through a Station reference runs the
    /// base version.
    /// </summary>
    public new Bounds GetFoodBoundsForCamera()
    {
        return platingTool.GetFoodBoundsForCamera();
    }
}
