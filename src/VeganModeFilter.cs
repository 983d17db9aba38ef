/*
 * Chooses between vegan and non-vegan assets once, from Game.IsVeganModeEnabled. The empty base
 * class is shared by both subclasses. The mesh filter may swap a MeshFilter's shared mesh, while
 * the transform filter keeps one of two transforms and destroys the other's GameObject. Each
 * resolves in Start, caches the choice, then disables itself. The selected getters run Start
 * themselves when nothing is cached, so readers get a result even before Unity calls Start.
 */
using UnityEngine;

public class VeganModeFilter : MonoBehaviour
{
}

public class VeganModeMeshFilter : VeganModeFilter
{
    /// <summary>
    /// Lazily resolves: if Start has not cached a mesh yet, calling it here makes early readers see
    /// the final choice; a mesh resolved to null reruns Start on every read.
    /// </summary>
    public Mesh selectedMesh
    {
        get
        {
            if (_selectedMesh == null)
            {
                Start();
            }

            return _selectedMesh;
        }
        private set
        {
            _selectedMesh = value;
        }
    }

    /// <summary>
    /// Null means unresolved; Start only does work while this is null.
    /// </summary>
    private Mesh _selectedMesh;

    [Header("References")]
    public Mesh veganMesh;
    public MeshFilter targetMeshFilter;

    public void Start()
    {
        if (_selectedMesh == null)
        {
            // The vegan swap needs both references; otherwise the filter's existing mesh is kept
            // as the selection.
            if (veganMesh != null && targetMeshFilter != null)
            {
                if (Game.IsVeganModeEnabled())
                {
                    _selectedMesh = veganMesh;
                    // Assigning sharedMesh changes what the filter renders.
                    targetMeshFilter.sharedMesh = veganMesh;
                }
                else
                {
                    _selectedMesh = targetMeshFilter.sharedMesh;
                }
            }
            else
            {
                _selectedMesh = targetMeshFilter.sharedMesh;
            }

            // Disabled after resolving, so Unity sends no further callbacks to this component.
            this.enabled = false;
        }
    }
}

public class VeganModeTransformFilter : VeganModeFilter
{
    /// <summary>
    /// Lazily runs Start when nothing is cached, so reads before Unity's Start still get the chosen
    /// transform.
    /// </summary>
    public Transform selectedTransform
    {
        get
        {
            if (_selectedTransform == null)
            {
                Start();
            }

            return _selectedTransform;
        }
        private set
        {
            _selectedTransform = value;
        }
    }

    private Transform _selectedTransform;

    [Header("References")]
    public Transform veganMode;
    public Transform nonVeganMode;

    public void Start()
    {
        if (_selectedTransform == null)
        {
            if (veganMode != null && nonVeganMode != null)
            {
                Transform go;
                // One transform is kept and the other, go, is discarded.
                if (Game.IsVeganModeEnabled())
                {
                    selectedTransform = veganMode;
                    go = nonVeganMode;
                }
                else
                {
                    selectedTransform = nonVeganMode;
                    go = veganMode;
                }

                // Deactivating first hides it at once, because Destroy only takes effect at the
                // end of the frame.
                go.gameObject.SetActive(false);
                Destroy(go.gameObject);
            }
            else
            {
                // With only one transform assigned, that one is selected whatever the mode, and
                // nothing is destroyed.
                selectedTransform = veganMode != null ? veganMode : nonVeganMode;
            }

            this.enabled = false;
        }
    }
}
