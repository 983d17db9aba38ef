/*
 * Asset describing one kind of food: display textures and mesh, hull data, slice texture regions,
 * trash pieces, taste effects and behaviour settings. Food reads TrashObject, ColliderTrash and
 * TrashOriginOffset to decide which attached pieces get colliders, and feelFactor scales the
 * impact squash.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

[CreateAssetMenu]
public class FoodBlueprint : ScriptableObject
{
    [Header("Display")]
    public ProxyTexture Texture;
    public ProxyTexture FryedTexture;

    public Mesh DisplayMesh;
    public HullData HullData;

    public FoodFeel foodFeel;

    public bool offsetSliceHoles = false;
    public bool isConcaveMesh = false;

    [Header("Particles Colors")]
    public Mesh[] particleBits;
    public Color[] particleColors;

    [Header("Trash items")]
    public bool TrashObject = false;
    public bool InnerTrash = false;
    public Vector3 TrashOriginOffset;
    public Quaternion TrashOriginRotation;
    public FoodBlueprint[] TrashBlueprints;
    [Header("Slicing")]
    public bool fillSliceHoles = true;
    /// <summary>
    /// Food.UpdatePhysics adds a collider only when both this and TrashObject are true.
    /// </summary>
    public bool ColliderTrash = true; // Only used on outer trash! 

    [Header("Skin Shape info")]
    public bool ExtrudedShapeHasSkin;
    public bool FullShapeHasSkin;
    public bool HasSkin;

    [Header("Slice Vertical Data")]
    public bool isVerticalSliceLayoutHorizontalInTexture;
    public Vector2 VerticalInsideOffset;
    public Vector2 VerticalInsideOffsetSize;

    [Header("Slice Horizontal Data")]
    public bool isHorizontalSliceLayoutHorizontalInTexture;
    public Vector2 HorizontalInsideOffset;
    public Vector2 HorizontalInsideOffsetSize;

    [Header("Extrude Sideways Data")]
    public Vector2 SidewaysInsideOffset;
    public Vector2 SidewaysInsideOffsetSize;
    public Vector2 FrontOffset;
    public Vector2 FrontOffsetSize;

    [Header("Extrude Front Data")]
    public TextureType FrontSliceTextureType = TextureType.VerticalCut;

    public enum TextureType
    {
        None,
        VerticalCut,
        HorizontalCut,
        Skin,
        Peeled,
    }

    [Header("Peeled Data")]
    public TextureType PeeledSliceTextureType;
    public Vector2 PeeledOffset;
    public Vector2 PeeledOffsetSize;

    [Header("Taste")]
    public FoodType Type;
    public FoodAffectance[] foodAffectanceWhole;
    public FoodAffectance[] foodAffectancePiece;

    [Header("Food Behaviour")]
    public FoodBehaviourSettings foodBehaviourSettings;
    public bool isLayered = false;

    /// <summary>
    /// This multiplies the impact strength, so 0 disables the squash, since only a positive
    /// strength starts it.
    /// </summary>
    public float feelFactor = 1.0f;
    
    [Header("Other configuration")]
    public float upSideSign = 1.0f;

    /// <summary>
    /// Removes every "_blueprint" occurrence from the asset name, for example "Carrot_blueprint"
    /// becomes "Carrot".
    /// </summary>
    public string GetDisplayName()
    {
        return name.Replace("_blueprint", string.Empty);
    }

    public Bounds GetDisplayMeshBounds()
    {
        // Returns a default Bounds, with zero centre and size, when no mesh is set.
        return DisplayMesh != null ? DisplayMesh.bounds : new Bounds();
    }
}
