/*
 * Activate binds a blueprint, restores the filter pose and prepares the mesh. Each frame
 * ActiveTick then eases the spawn scale and moves the shown thickness toward numberOfLayers. To
 * remove the object, call DeSpawn, run DeSpawnTick until IsReadyForDeactivation, then call
 * Deactivate. UpdateScale reads rollLayerBlueprint and _filterLocalRotation, so Activate must run
 * before any tick.
 */
using System;
using UnityEngine;

/// <summary>
/// A pooled sheet layer on the roll mat. Repeated layers of the same blueprint merge into one
/// object that grows thicker (numberOfLayers). Each object owns its mesh copy, so rolling can
/// deform it without touching the blueprint's mesh.
/// </summary>
public class RollLayerObject : MonoBehaviour
{
    public MeshRenderer layerRenderer;
    public MeshFilter layerFilter;
    public float spawnDuration = 0.2f;
    public float despawnDuration = 0.2f;
    public float layerGrowSpeed = 5f;

    [NonSerialized] public RollLayerBlueprint rollLayerBlueprint;
    [NonSerialized] public int numberOfLayers;

    private Mesh _mesh;
    /// <summary>
    /// Blueprint the current _mesh was copied from; a different blueprint forces a new copy.
    /// </summary>
    private RollLayerBlueprint _meshBlueprint;

    /// <summary>
    /// The pose is captured only on the first Activate, so later activations restore the prefab
    /// pose rather than a rolled one.
    /// </summary>
    private bool _filterPoseStored;
    private Vector3 _filterLocalPosition;
    private Quaternion _filterLocalRotation;
    private Vector3 _filterLocalScale;

    private float _spawnTime;
    /// <summary>
    /// -1 means not despawning; once this is 0 or more, UpdateScale shrinks the layer instead of
    /// growing it.
    /// </summary>
    private float _despawnTime = -1f;
    /// <summary>
    /// Fractional layer count currently drawn, chasing numberOfLayers.
    /// </summary>
    private float _shownLayers;

    public void Activate(RollLayerBlueprint rollLayerBlueprint, Vector3 position, Quaternion rotation, bool animate)
    {
        gameObject.SetActive(true);

        // Rolling and baking move, turn and scale the filter; every activation starts from the
        // prefab pose again.
        Transform filterTransform = layerFilter.transform;
        if (!_filterPoseStored)
        {
            _filterPoseStored = true;
            _filterLocalPosition = filterTransform.localPosition;
            _filterLocalRotation = filterTransform.localRotation;
            _filterLocalScale = filterTransform.localScale;
        }
        filterTransform.localPosition = _filterLocalPosition;
        // Scale is not reset here; UpdateScale at the end rebuilds it from _filterLocalScale.
        filterTransform.localRotation = _filterLocalRotation;

        this.rollLayerBlueprint = rollLayerBlueprint;
        numberOfLayers = 1;

        if (_mesh == null || _meshBlueprint != rollLayerBlueprint)
        {
            if (_mesh != null)
            {
                // Destroying the old copy keeps each object at one owned mesh.
                Destroy(_mesh);
            }
            _mesh = Instantiate(rollLayerBlueprint.GetMesh());
            _meshBlueprint = rollLayerBlueprint;
        }
        else
        {
            // For the same blueprint the copy is reused, but its undeformed vertices and normals
            // are restored to undo earlier rolling.
            MeshValues values = rollLayerBlueprint.GetMeshValues();
            _mesh.vertices = values.vertices;
            _mesh.normals = values.normals;
        }
        layerFilter.sharedMesh = _mesh;
        layerRenderer.sharedMaterial = rollLayerBlueprint.GetMaterial();

        transform.SetPositionAndRotation(position, rotation);

        // Without animation the timer starts at spawnDuration, so the layer shows at full size at
        // once.
        _spawnTime = animate ? 0f : spawnDuration;
        _despawnTime = -1f;
        _shownLayers = numberOfLayers;
        UpdateScale();
    }

    public void ActiveTick()
    {
        if (_spawnTime < spawnDuration)
        {
            _spawnTime += Time.deltaTime;
        }
        // For example, with layerGrowSpeed 5 at 60 fps the count moves about 0.083 a frame, so
        // growing from 1 to 2 layers takes about 0.2 s.
        _shownLayers = Mathf.MoveTowards(_shownLayers, numberOfLayers, layerGrowSpeed * Time.deltaTime);
        UpdateScale();
    }

    public void AddAnotherLayer(bool animate)
    {
        numberOfLayers++;
        if (!animate)
        {
            _shownLayers = numberOfLayers;
            UpdateScale();
        }
    }

    public void RemoveLayer(bool animate)
    {
        // The count never drops below one layer.
        numberOfLayers = Mathf.Max(1, numberOfLayers - 1);
        if (!animate)
        {
            _shownLayers = numberOfLayers;
            UpdateScale();
        }
    }

    public float GetLayerHeight()
    {
        // This uses the target count, not the animated one: 3 layers of 0.005 give 0.015.
        return numberOfLayers * rollLayerBlueprint.layerHeight;
    }

    public void SetPosition(Vector3 worldPosition)
    {
        transform.position = worldPosition;
    }

    public Mesh GetMesh()
    {
        return _mesh != null ? _mesh : layerFilter.sharedMesh;
    }

    public void DeSpawn()
    {
        _despawnTime = 0f;
    }

    public void DeSpawnTick()
    {
        // Only valid after DeSpawn; otherwise the timer would start from -1.
        _despawnTime += Time.deltaTime;
        UpdateScale();
    }

    public bool IsReadyForDeactivation()
    {
        return _despawnTime >= despawnDuration;
    }

    public void Deactivate()
    {
        _despawnTime = -1f;
        numberOfLayers = 0;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Stretches the filter along the layer's up axis by the shown number of layers, and scales the
    /// whole layer in while spawning and out while despawning.
    /// </summary>
    private void UpdateScale()
    {
        Vector3 upInFilter = Quaternion.Inverse(_filterLocalRotation) * rollLayerBlueprint.layerUp.normalized;
        // Absolute values pick which filter axes to stretch whatever the sign; a filter turned 90°
        // about x stretches along its z.
        Vector3 upAxis = new Vector3(Mathf.Abs(upInFilter.x), Mathf.Abs(upInFilter.y), Mathf.Abs(upInFilter.z));
        // For example, 2.5 shown layers along y give (1, 2.5, 1).
        Vector3 thickness = Vector3.one + upAxis * (Mathf.Max(1f, _shownLayers) - 1f);

        float pop = spawnDuration > 0f ? Mathf.SmoothStep(0f, 1f, _spawnTime / spawnDuration) : 1f;
        if (_despawnTime >= 0f)
        {
            // The despawn shrink overrides any unfinished spawn growth.
            pop = despawnDuration > 0f ? Mathf.SmoothStep(1f, 0f, _despawnTime / despawnDuration) : 0f;
        }

        layerFilter.transform.localScale = Vector3.Scale(_filterLocalScale, thickness) * pop;
    }
}
