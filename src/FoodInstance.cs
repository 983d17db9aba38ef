/*
 * Holds the runtime state of one piece of food: its own copy of the blueprint mesh, hull paths for
 * physics, condiment effect amounts, frying progress and cached transform matrices. Pieces join
 * into groups through pairs of linked attachment points. One piece of a group is the root; every
 * other piece stores its placement as objectToRootLocalMatrix relative to that root. The root
 * forwards cooking, condiment splats and shader values to the pieces attached directly to it.
 * Attaching reads the cached world matrices of both roots, so UpdateTRS or FetchTRS must run
 * first; non-root pieces are drawn with Graphics.DrawMesh at the root's render transform,
 * optionally with a lazily created MaterialPropertyBlock.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class FoodInstance
{
    /// <summary>
    /// Shared source data (mesh, hull, texture regions, base effect amounts); the constructor and
    /// most methods dereference it, so every instance needs one.
    /// </summary>
    public FoodBlueprint blueprint;
    public int instanceID;
    public int cutPiecesGroupID;
    public int cutsBeforeDisappear;
    /// <summary>
    /// Indicated if this piece has not been cut since it was released from the food box
    /// </summary>
    [NonSerialized]
    public bool isFreshFromBox = true;
    /// <summary>
    /// Together with offsetSliceHoles this marks the filling layer inside a roll (see
    /// IsRollInsideFillingLayerFood); when either flag is set, RenderAttachments does not draw this
    /// piece itself.
    /// </summary>
    [NonSerialized]
    public bool fillSliceHoles = false;
    [NonSerialized]
    public bool offsetSliceHoles = false;
    /// <summary>
    /// Piece whose frame objectToRootLocalMatrix is relative to; equals this for a standalone or
    /// root piece, and only a root forwards cooking, splats and shader values to its attachments.
    /// </summary>
    [NonSerialized]
    public FoodInstance rootFoodInstance;
    /// <summary>
    /// Refreshed from the root's instanceID every time Render or RenderAttachments runs.
    /// </summary>
    public int rootFoodInstanceID;
    [NonSerialized]
    public Mesh displayMesh;
    [NonSerialized]
    public RollingTool.RollShape rollShape;
    /// <summary>
    /// Cached, not tied to the Transform: these change only when UpdateTRS, FetchTRS,
    /// SwitchRootInstance, RootSwitchLocalTransform or a render call writes them. After
    /// RootSwitchLocalTransform, localToWorldMatrix holds a transform relative to the attaching
    /// piece until FetchTRS or a render overwrites it.
    /// </summary>
    [NonSerialized]
    public Matrix4x4 localToWorldMatrix;
    [NonSerialized]
    public Matrix4x4 worldToLocalMatrix;
    [NonSerialized]
    public float scaleFactor = 1;
    public Food foodGameObject;
    public TrayFood trayFood;
    public PlatingFood platingFood;
    public Transform transform;
    public float hullArea;
    public List<Vector2[]> hullPaths;
    [Header("Physics")] public float linearDragBase;
    public float angularDragBase = 0.05f;
    [NonSerialized]
    public float lastInteractionTime;
    [NonSerialized]
    public float lastSteamTime;
    [NonSerialized]
    public float lastOilBubbleTime;
    [NonSerialized]
    public FoodAttachments foodAttachments = new FoodAttachments();
    [NonSerialized]
    public bool isExtrusion;
    [NonSerialized]
    public FoodExtrusionFoodShapeType shapeType = FoodExtrusionFoodShapeType.None;
    [NonSerialized]
    public bool hasSkin;
    [NonSerialized]
    public Bounds shapeBounds;
    [NonSerialized]
    public bool destroyOnCut;
    /// <summary>
    /// Maps this piece's mesh space into the root's local space; identity for a root, which is why
    /// UpdateTRS resets it, and rendering multiplies the root's render transform by it.
    /// </summary>
    [NonSerialized]
    public Matrix4x4 objectToRootLocalMatrix = Matrix4x4.identity;
    /// <summary>
    /// Distinct food types merged in through RememberFood or CopyRememberedFood; a type is never
    /// added twice.
    /// </summary>
    [NonSerialized]
    public List<FoodType> rememberedFoodTypes = new List<FoodType>();

    /// <summary>
    /// _propBlockInstance keeps the one allocated block for reuse, while _propBlock is the active
    /// one: non-null means draws and renderers receive it. UnsetPropertyBlock clears only
    /// _propBlock, so a later SetPropertyBlock reactivates the same block with its old values.
    /// </summary>
    MaterialPropertyBlock _propBlockInstance;
    MaterialPropertyBlock _propBlock;
    /// <summary>
    /// Cycle position for GetConsecutiveInsideFoodInstance, advanced before each lookup.
    /// </summary>
    int _insideFoodInstanceCount;
    /// <summary>
    /// Frying progress raised by UpdateCookingState and capped at 1; while it is non-zero the
    /// property block stays active so the fry value keeps reaching the shader.
    /// </summary>
    [NonSerialized]
    public float friedFactor;


    /// <summary>
    /// One entry per FoodEffect value, with the slot index equal to the enum's integer value, so
    /// every lookup indexes it directly by (int)effect.
    /// </summary>
    [NonSerialized]
    public FoodAffectance[] condimentsAffectances;
    /// <summary>
    /// Starts as its own root. With createMeshAndCollisions it clones the blueprint's display mesh,
    /// so cuts and splats change only this copy, marks the piece whole and copies the blueprint
    /// hull paths; without it no mesh or hull exists yet. The affectance table is filled in every
    /// case.
    /// </summary>
    public FoodInstance(FoodBlueprint blueprint, bool createMeshAndCollisions = false)
    {
        this.blueprint = blueprint;
        isFreshFromBox = true;
        rootFoodInstance = this;

        if (createMeshAndCollisions)
        {
            if (displayMesh == null)
            {
                isWhole = true;
                displayMesh = UnityEngine.Object.Instantiate(blueprint.DisplayMesh);

                if (blueprint.Type == FoodType.RICE)        // Rice has no x=0 still containing colors
                {
                    // Rice clears every vertex colour to transparent black, so the clone starts
                    // with no tint or alpha.
                    var colors = displayMesh.GetColors();
                    Color32 color = new Color32(0, 0, 0, 0);
                    for (int i = 0; i < colors.Count; i++)
                    {
                        colors[i] = color;
                    }
                    displayMesh.SetColors(colors);
                }
            }

            if (this.blueprint.HullData != null)
            {
                ConstructPathsFromHullData(this.blueprint.HullData);
            }
        }

        // Add all affectances not existing in blueprints as not existing
        var effects = (FoodEffect[])Enum.GetValues(typeof(FoodEffect));
        // Expects the FoodEffect values to run 0 to n-1: each entry goes into the slot equal to
        // its integer value, with amount 0.
        condimentsAffectances = new FoodAffectance[effects.Length];

        for (int i = 0; i < effects.Length; i++)
        {
            FoodEffect effect = effects[i];
            condimentsAffectances[(int)effect] = new FoodAffectance
            {
                foodEffect = effect,
                amount = 0
            };
        }
    }

    /// <summary>
    /// True only from the mesh-creating constructor until the first UpdateDisplayMesh;
    /// GetFoodAffectances uses it to pick the blueprint's whole or piece amounts.
    /// </summary>
    public bool isWhole { get; private set; }

    public bool isRoll
    {
        get { return rollShape != RollingTool.RollShape.None; }
    }


    /// <summary>
    /// Extruded pieces report the bounds stored by SetExtrusionInfo; others report the blueprint's
    /// display mesh bounds, not those of the current, possibly cut, mesh.
    /// </summary>
    public Bounds GetOriginalMeshBounds()
    {
        var b = blueprint.GetDisplayMeshBounds();

        if (isExtrusion)
        {
            return shapeBounds;
        }

        return b;
    }

    /// <summary>
    /// Forwards the effect and amount of a FoodAffectance, with the same default range of -20 to
    /// 20.
    /// </summary>
    public void AddFoodEffect(FoodAffectance foodAffectance, float minValue = -20, float maxValue = 20)
    {
        AddFoodEffect(foodAffectance.foodEffect, foodAffectance.amount, minValue, maxValue);
    }

    /// <summary>
    /// The new amount is old plus change, clamped to [minValue, maxValue]. A negative change takes
    /// the clamped result and can lower the amount; a zero or positive change keeps the larger of
    /// old and clamped, so it never lowers it. Examples: 18 + 5 gives 20; -3 + (-4) gives -7; an
    /// old 25 plus 5 stays 25, since the clamped 20 is smaller.
    /// </summary>
    public void AddFoodEffect(FoodEffect foodEffect, float ammount, float minValue = -20, float maxValue = 20)
    {
        int index = (int)foodEffect;
        var fa = condimentsAffectances[index];
        // Writes only when the slot holds the matching effect.
        if (fa.foodEffect == foodEffect)
        {
            float oldValue = fa.amount;
            float newValue = Mathf.Clamp(fa.amount + ammount, minValue, maxValue);
            // If the foodEffect doesn't behave like Saltyness, then ignore negative changes
            fa.amount = ammount < 0 ? newValue : Mathf.Max(oldValue, newValue);
        }
    }

    /// <summary>
    /// Returns only the amount added to this instance, without the blueprint base amounts that
    /// GetFoodAffectances adds.
    /// </summary>
    public float GetFoodAffectance(FoodEffect foodEffect)
    {
        return condimentsAffectances[(int)foodEffect].amount;
    }

    public void DebugFoodAddectance(FoodEffect effect)
    {
    }


    /// <summary>
    /// Rolled pieces use a shared cylinder or cone shadow mesh from ShadowManager; everything else
    /// casts its shadow with its own display mesh.
    /// </summary>
    public Mesh GetShadowMesh()
    {
        switch (rollShape)
        {
            case RollingTool.RollShape.Cylinder:
                return ShadowManager.GetShadowMesh(ShadowShapeEnum.Cylinder);
            case RollingTool.RollShape.Cone:
                return ShadowManager.GetShadowMesh(ShadowShapeEnum.Cone);
            default:
                return displayMesh;
        }
    }

    /// <summary>
    /// Concave only when the blueprint says so and the piece has not become a roll, a shaped
    /// extrusion or an extrusion.
    /// </summary>
    public bool IsConcaveMesh()
    {
        return blueprint.isConcaveMesh && rollShape == RollingTool.RollShape.None &&
               shapeType == FoodExtrusionFoodShapeType.None &&
               !isExtrusion;
    }

    /// <summary>
    /// Drops the links to the mesh, components and root and clears the attachment list; the mesh
    /// object is destroyed only when destroyImmediately is true. With the root cleared,
    /// GetCombinedBounds returns empty bounds afterwards.
    /// </summary>
    public void ReleaseFoodInstanceReferences(bool destroyImmediately = true)
    {
        if (destroyImmediately)
        {
            UnityEngine.Object.Destroy(displayMesh);
        }
        displayMesh = null;

        if (_propBlockInstance != null)
        {
            _propBlockInstance = null;
            _propBlock = null;
        }

        foodGameObject = null;
        trayFood = null;
        platingFood = null;
        transform = null;
        rootFoodInstance = null;
        foodAttachments.Clear();
    }

    /// <summary>
    /// From now on GetOriginalMeshBounds returns these bounds, and GetUVInfo uses the blueprint's
    /// peeled and front texture regions.
    /// </summary>
    public void SetExtrusionInfo(Bounds extrusionBounds)
    {
        isExtrusion = true;
        shapeBounds = extrusionBounds;
    }

    /// <summary>
    /// Chooses the texture region for new cut faces. Extrusions use the peeled region for
    /// horizontal cuts and the front region otherwise, never flipped. Other pieces use the
    /// blueprint's horizontal or vertical inside region and that slice's flag for a horizontal
    /// layout in the texture.
    /// </summary>
    public void GetUVInfo(bool isHorizontalCut, out Vector2 offset, out Vector2 size, out bool flipOrientation)
    {
        if (isExtrusion)
        {
            if (isHorizontalCut)
            {
                offset = blueprint.PeeledOffset;
                size = blueprint.PeeledOffsetSize;
                flipOrientation = false;
            }
            else
            {
                offset = blueprint.FrontOffset;
                size = blueprint.FrontOffsetSize;
                flipOrientation = false;
            }
        }
        else
        {
            if (isHorizontalCut)
            {
                offset = blueprint.HorizontalInsideOffset;
                size = blueprint.HorizontalInsideOffsetSize;
                flipOrientation = blueprint.isHorizontalSliceLayoutHorizontalInTexture;
            }
            else
            {
                offset = blueprint.VerticalInsideOffset;
                size = blueprint.VerticalInsideOffsetSize;
                flipOrientation = blueprint.isVerticalSliceLayoutHorizontalInTexture;
            }
        }
    }

    /// <summary>
    /// Builds a new array that callers can change freely: each slot starts from this instance's
    /// stored amount, then the blueprint's base amounts for a whole or a cut piece are added
    /// without clamping. Example: stored 3 plus a blueprint piece entry of 2 for the same effect
    /// gives 5.
    /// </summary>
    public FoodAffectance[] GetFoodAffectances()
    {

        var foodEffects = (FoodEffect[])Enum.GetValues(typeof(FoodEffect));
        var effects = new FoodAffectance[foodEffects.Length];

        // Copy value from food
        for (int i = 0; i < effects.Length; i++)
            effects[i] = new FoodAffectance { foodEffect = condimentsAffectances[i].foodEffect, amount = condimentsAffectances[i].amount };

        // Add values from food blueprint
        var foodBlueprintEffects = isWhole ? blueprint.foodAffectanceWhole : blueprint.foodAffectancePiece;
        foreach (var foodBlueprintEffect in foodBlueprintEffects)
        {
            var index = (int)foodBlueprintEffect.foodEffect;
            effects[index].amount += foodBlueprintEffect.amount;
        }

        return effects;
    }

    #region Affectances & Attachments
    /// <summary>
    /// Returns null, not an empty list, when there are no attachment points. Otherwise it returns
    /// the piece on the far side of each point, skipping null and this piece, which can still leave
    /// the list empty; a piece linked by two points appears twice.
    /// </summary>
    public List<FoodInstance> GetAttachedFoodInstances()
    {
        if (foodAttachments.Count == 0)
        {
            return null;
        }

        List<FoodInstance> attachedFoodInstances = new List<FoodInstance>();

        for (int i = 0; i < foodAttachments.Count; i++)
        {
            FoodInstance attachedFoodInstance = foodAttachments[i].connectedPoint.ownerInstance;

            if (attachedFoodInstance != this && attachedFoodInstance != null)
            {
                attachedFoodInstances.Add(attachedFoodInstance);
            }
        }

        return attachedFoodInstances;
    }
    #endregion

    public Material GetMaterial()
    {
        return Game.Instance.foodManager.GetMaterial(this, FoodManager.MaterialType.Normal);
    }

    /// <summary>
    /// After a cut or reshape, the new mesh means the piece is no longer whole or fresh, and its
    /// Food component, if any, rebuilds its graphics. The previous mesh is not destroyed here.
    /// </summary>
    public void UpdateDisplayMesh(Mesh mesh)
    {
        displayMesh = mesh;
        isWhole = false;
        isFreshFromBox = false;
        if (foodGameObject != null)
        {
            foodGameObject.UpdateGraphics();
        }
    }

    /// <summary>
    /// Keeps the given list itself, not a copy, and lets the Food component rebuild its physics.
    /// </summary>
    public void UpdateHullPaths(List<Vector2[]> hullPaths)
    {
        this.hullPaths = hullPaths;
        if (foodGameObject != null)
        {
            foodGameObject.UpdatePhysics();
        }
    }


    /// <summary>
    /// Caches the Transform's matrices and resets the root offset to identity, making this piece
    /// its own frame.
    /// </summary>
    public void UpdateTRS(Transform transform)
    {
        localToWorldMatrix = transform.localToWorldMatrix;
        worldToLocalMatrix = transform.worldToLocalMatrix;
        objectToRootLocalMatrix = Matrix4x4.identity;
    }

    /// <summary>
    /// A piece without its own Food component derives its world matrix from the root's Transform
    /// and its offset to the root; one with a component reads its own transform field. Both then
    /// recompute the inverse.
    /// </summary>
    public void FetchTRS()
    {
        if (foodGameObject == null)
        {
            localToWorldMatrix = rootFoodInstance.transform.localToWorldMatrix * objectToRootLocalMatrix;
            worldToLocalMatrix = localToWorldMatrix.inverse;
        }
        else
        {
            localToWorldMatrix = transform.localToWorldMatrix;
            worldToLocalMatrix = localToWorldMatrix.inverse;
        }
    }

    // just copies this food instance conds.
    // used by combination root when "attach" for pasta. the affectances returned by attachment points do change the scene illumination.
    public void CopyCondimentsAffectance(FoodInstance sourceInstance)
    {
        // Overwrites rather than adds, slot by slot; both tables share the enum-indexed layout, so
        // index i holds the same effect on each side.
        for (int i = 0; i < condimentsAffectances.Length; i++)
        {
            condimentsAffectances[i].amount = sourceInstance.condimentsAffectances[i].amount;
        }
    }

    /// <summary>
    /// FoodManager combines each listed piece with this one, receiving the same offset in every
    /// call.
    /// </summary>
    public void AttachFoodInstances(List<FoodInstance> foodInstances, Vector3 offset = default(Vector3))
    {
        for (int i = 0; i < foodInstances.Count; i++)
        {
            Game.Instance.foodManager.CombineFoodInstances(this, foodInstances[i], offset);
        }
    }

    /// <summary>
    /// Re-expresses this piece relative to a new root without changing rootFoodInstance. An invalid
    /// offset is reset to identity, the world matrix is rebuilt from the current root's cached
    /// matrix, and the offset becomes the new root's worldToLocalMatrix times that. One-axis
    /// example: old root at x=2 with offset 1 puts the piece at 3; a new root at x=5 gives offset
    /// -2.
    /// </summary>
    public void SwitchRootInstance(FoodInstance newRootInstance)
    {
        if (!objectToRootLocalMatrix.ValidTRS())
        {
            objectToRootLocalMatrix = Matrix4x4.identity;
        }

        localToWorldMatrix = rootFoodInstance.localToWorldMatrix * objectToRootLocalMatrix;
        worldToLocalMatrix = localToWorldMatrix.inverse;
        objectToRootLocalMatrix = newRootInstance.worldToLocalMatrix * localToWorldMatrix;
    }

    /// <summary>
    /// Walks the attachment graph when groups merge; returning early on an unchanged root stops the
    /// walk from revisiting pieces. A piece other than the new root chains its stored matrix onto
    /// the neighbour's offset, and the new root takes its own matrix. It then forwards to every
    /// other point and records the new root only afterwards.
    /// </summary>
    public void SwitchRootInstance(FoodInstance newRootInstance, FoodAttachmentPoint comingFrom)
    {
        if (rootFoodInstance == newRootInstance)
        {
            return;
        }

        if (this != newRootInstance)
        {
            objectToRootLocalMatrix = comingFrom.connectedPoint.ownerInstance.objectToRootLocalMatrix * localToWorldMatrix;
        }
        else
        {
            objectToRootLocalMatrix = localToWorldMatrix;
        }
        for (int i = 0; i < foodAttachments.Count; i++)
        {
            FoodAttachmentPoint attachmentPoint = foodAttachments[i];
            if (attachmentPoint == comingFrom)
            {
                continue;
            }
            // Also skips points whose owner matches comingFrom's owner.
            if (attachmentPoint.ownerInstance != null && attachmentPoint.ownerInstance == comingFrom.ownerInstance)
            {
                continue;
            }
            attachmentPoint.SendSwitchRootInstance(newRootInstance);
        }
        rootFoodInstance = newRootInstance;
    }



    #region Drawing
    /// <summary>
    /// Copies each hull path into a new array, so later edits to hullPaths never change the
    /// blueprint's HullData.
    /// </summary>
    public void ConstructPathsFromHullData(HullData hullData)
    {
        hullPaths = new List<Vector2[]>(hullData.paths.Length);
        for (int i = 0; i < hullData.paths.Length; i++)
        {
            Vector2[] path = new Vector2[hullData.paths[i].path.Length];
            Array.Copy(hullData.paths[i].path, path, path.Length);
            hullPaths.Add(path);
        }
    }

    #region Attachment
    /// <summary>
    /// Links this piece and another at one world point. rotation is in radians and sets the link
    /// direction as (sin, cos): 0 gives (0, 1). Each side gets a new point facing the opposite way,
    /// the two are connected, and only then is the first earlier link between the pair, if any,
    /// removed from both lists. Attaching a piece to itself does nothing.
    /// </summary>
    public void AttachFood(FoodInstance otherFoodInstance, Vector3 worldPos, float rotation)
    {
        if (otherFoodInstance == this)
        {
            return;
        }


        // Looked up before the new points exist, so these can only be older links.
        FoodAttachmentPoint attachRemovePoint = GetAttachmentPoint(otherFoodInstance);
        FoodAttachmentPoint otherAttachRemovePoint = otherFoodInstance.GetAttachmentPoint(this);

        Vector3 attachLocalDir = new Vector3(Mathf.Sin(rotation), Mathf.Cos(rotation));


        // Create new attachments
        FoodAttachmentPoint attachmentPoint = AddAttachmentPoint(worldPos, attachLocalDir);

        FoodAttachmentPoint otherAttachmentPoint = otherFoodInstance.AddAttachmentPoint(worldPos, -attachLocalDir);

        AttachFoodToAttachment(attachmentPoint, otherAttachmentPoint);

        // Remove old attachments
        RemoveAttachmentPoint(attachRemovePoint);
        otherFoodInstance.RemoveAttachmentPoint(otherAttachRemovePoint);
    }

    /// <summary>
    /// Removes the first entry that is this exact point; null is ignored.
    /// </summary>
    private void RemoveAttachmentPoint(FoodAttachmentPoint attachmentPoint)
    {
        if (attachmentPoint != null)
        {
            for (int i = 0; i < foodAttachments.Count; i++)
            {
                if (foodAttachments[i] == attachmentPoint)
                {
                    foodAttachments.RemoveAt(i);
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Gets the attachment point.
    /// </summary>
    /// <returns>The attachment point.</returns>
    /// <param name="foodInstance">Other food instance.</param>
    private FoodAttachmentPoint GetAttachmentPoint(FoodInstance foodInstance)
    {
        // Returns the first point whose connected point belongs to foodInstance, or null.
        // connectedPoint is read without a check, so every point in the list is expected to be
        // connected.
        for (int i = 0; i < foodAttachments.Count; i++)
        {
            FoodAttachmentPoint foodAttachment = foodAttachments[i];
            if (foodAttachment.connectedPoint.ownerInstance == foodInstance)
            {
                return foodAttachment;
            }
        }

        return null;
    }

    /// <summary>
    /// Removes only this side of the link: the search runs from the end, so the most recent link to
    /// the other piece goes, and the other piece keeps its own point.
    /// </summary>
    public void DettachFood(FoodInstance otherFoodInstance)
    {
        if (otherFoodInstance == this)
        {
            return;
        }


        for (int i = foodAttachments.Count - 1; i >= 0; i--)
        {
            FoodAttachmentPoint foodAttachment = foodAttachments[i];
            if (foodAttachment.connectedPoint.ownerInstance == otherFoodInstance)
            {
                // Remove attachment
                foodAttachments.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Turns the world position and normal into this piece's mesh space: the root's cached
    /// worldToLocalMatrix gives root-local coordinates, and the inverse offset gives object-local
    /// ones, so the root's matrices must be current. The new point is owned by this piece and not
    /// yet connected.
    /// </summary>
    private FoodAttachmentPoint AddAttachmentPoint(Vector3 worldPos, Vector3 worldNormal)
    {
        Matrix4x4 localToRootLocalMatrix = objectToRootLocalMatrix.inverse * rootFoodInstance.worldToLocalMatrix;

        Vector3 localPos = localToRootLocalMatrix.MultiplyPoint(worldPos);
        Vector3 localDirection = localToRootLocalMatrix.MultiplyVector(worldNormal);

        FoodAttachmentPoint attachmentPoint = new FoodAttachmentPoint(localPos, localDirection, this);
        foodAttachments.Add(attachmentPoint);
        return attachmentPoint;
    }

    /// <summary>
    /// Stops when either point is null, both belong to one piece, or the first point is not in this
    /// piece's list. Otherwise the other piece's world matrix is rebuilt from its root and offset,
    /// moved into this piece's mesh space and passed to RootSwitchLocalTransform, so its offset
    /// becomes relative to this piece's root. The points are then linked both ways, and the root is
    /// pushed across the new link.
    /// </summary>
    public void AttachFoodToAttachment(FoodAttachmentPoint thisAttachmentPoint, FoodAttachmentPoint otherAttachmentPoint)
    {
        if (thisAttachmentPoint == null || otherAttachmentPoint == null)
        {
            return;
        }

        if (thisAttachmentPoint.ownerInstance != null && thisAttachmentPoint.ownerInstance == otherAttachmentPoint.ownerInstance)
        {
            return;
        }

        if (!foodAttachments.Contains(thisAttachmentPoint))
        {
            return;
        }

        FoodInstance otherRootFoodInstance = otherAttachmentPoint.ownerInstance.rootFoodInstance;
        Matrix4x4 otherRootLocalToWorld =
            otherRootFoodInstance.localToWorldMatrix * otherAttachmentPoint.ownerInstance.objectToRootLocalMatrix;

        // World to this piece's mesh space: the root's world-to-local step, then the inverse of
        // this piece's offset.
        Matrix4x4 rootLocalToObjectLocal = objectToRootLocalMatrix.inverse * rootFoodInstance.worldToLocalMatrix;

        otherAttachmentPoint.ownerInstance.RootSwitchLocalTransform(objectToRootLocalMatrix,
            (rootLocalToObjectLocal * otherRootLocalToWorld), rootFoodInstance.worldToLocalMatrix);

        thisAttachmentPoint.connectedPoint = otherAttachmentPoint;
        otherAttachmentPoint.connectedPoint = thisAttachmentPoint;

        thisAttachmentPoint.SendSwitchRootInstance(rootFoodInstance);
    }

    /// <summary>
    /// Stores newLocalTransform, which AttachFoodToAttachment passes relative to the attaching
    /// piece, in localToWorldMatrix, and sets the offset to the parent's offset times it, which
    /// puts this piece in the parent root's frame. The SwitchRootInstance overload with an
    /// attachment point later reads that stored matrix.
    /// </summary>
    public void RootSwitchLocalTransform(Matrix4x4 parentsObjectTransform, Matrix4x4 newLocalTransform,
        Matrix4x4 newRootWorldToLocalMatrix)
    {
        Matrix4x4 newObjectToRootLocalMatrix = parentsObjectTransform * newLocalTransform;
        localToWorldMatrix = newLocalTransform;
        objectToRootLocalMatrix = newObjectToRootLocalMatrix;
    }
    #endregion

    /// <summary>
    /// Its type is added once, and its full affectances (stored plus blueprint base) go through
    /// AddFoodEffect with the default -20 to 20 range, so positive amounts never lower what is
    /// already here.
    /// </summary>
    public void RememberFood(FoodInstance foodInstance)
    {
        // Add food type
        if (!rememberedFoodTypes.Contains(foodInstance.blueprint.Type))
        {
            rememberedFoodTypes.Add(foodInstance.blueprint.Type);
        }

        var foodAffectances = foodInstance.GetFoodAffectances();

        foreach (var effect in foodAffectances)
        {
            AddFoodEffect(effect.foodEffect, effect.amount);
        }
    }

    /// <summary>
    /// Merges only the type list, skipping types already present; effect amounts are not copied.
    /// </summary>
    public void CopyRememberedFood(FoodInstance sourceInstance)
    {
        for (int i = 0; i < sourceInstance.rememberedFoodTypes.Count; i++)
        {
            FoodType type = sourceInstance.rememberedFoodTypes[i];
            if (!rememberedFoodTypes.Contains(type))
            {
                rememberedFoodTypes.Add(type);
            }
        }
    }

    /// <summary>
    /// A piece with a Food component toggles both renderer and physics, passing
    /// disableMakingKinematic on when disabling; a plating piece toggles only its renderer; a piece
    /// with neither is left unchanged.
    /// </summary>
    public void EnableRendering(bool enabled = true, bool disableMakingKinematic = false)
    {
        if (foodGameObject != null)
        {
            foodGameObject.SetRendererEnabled(enabled);

            if (enabled)
            {
                foodGameObject.EnablePhysics();
            }
            else
            {
                foodGameObject.DisablePhysics(disableMakingKinematic);
            }
        }
        else if (platingFood != null)
        {
            platingFood.SetRendererEnabled(enabled);
        }
    }

    public void DisableRendering(bool disableMakingKinematic = false)
    {
        EnableRendering(false, disableMakingKinematic);

    }

    /// <summary>
    /// Draws a group: each attached piece renders at the given transform with the requested
    /// material, then this piece draws with the roll back side material, unless it is a slice-hole
    /// layer or the shape machine material is requested. Render skips any attached piece that is
    /// its own root.
    /// </summary>
    public void RenderAttachments(Transform renderTransform, FoodManager.MaterialType materialType = FoodManager.MaterialType.Normal)
    {
        rootFoodInstanceID = rootFoodInstance.instanceID;

        if (foodAttachments != null)
        {
            for (int i = 0; i < foodAttachments.Count; i++)
            {
                FoodAttachmentPoint attachmentPoint = foodAttachments[i];

                attachmentPoint.connectedPoint.ownerInstance.Render(renderTransform, materialType);
            }
        }

        if (!fillSliceHoles && !offsetSliceHoles && materialType != FoodManager.MaterialType.ShapeMachine)
        {
            localToWorldMatrix = renderTransform.localToWorldMatrix * objectToRootLocalMatrix;

            RenderObject(Game.Instance.foodManager.GetMaterial(this, FoodManager.MaterialType.RollBackSide),
                renderTransform.gameObject.layer);
        }
    }

    /// <summary>
    /// Without an active property block the mesh draws for all cameras; with one, it is limited to
    /// the camera the camera manager maps to this layer, on submesh 0, so the block's values apply.
    /// </summary>
    private void RenderObject(Material material,
        int layer)
    {
        if (_propBlock == null)
        {
            Graphics.DrawMesh(displayMesh, localToWorldMatrix, material, layer);
        }
        else
        {
            var camera = Game.Instance.cameraManager.GetCamera(layer);
            var submeshIndex = 0;
            Graphics.DrawMesh(displayMesh, localToWorldMatrix, material, layer, camera, submeshIndex, _propBlock);
        }
    }
    /// <summary>
    /// Draws only non-root pieces, at renderTransform times their offset; the world matrix computed
    /// here stays cached afterwards.
    /// </summary>
    public void Render(Transform renderTransform, FoodManager.MaterialType materialType = FoodManager.MaterialType.Normal)
    {
        rootFoodInstanceID = rootFoodInstance.instanceID;

        if (rootFoodInstance != this)
        {
            localToWorldMatrix = renderTransform.localToWorldMatrix * objectToRootLocalMatrix;

            FoodManager foodManager = Game.Instance.foodManager;
            int layer = renderTransform.gameObject.layer;

            RenderObject(foodManager.GetMaterial(this, materialType), layer);
        }
    }

    /// <summary>
    /// Activates the property block, allocating it on first use and reusing it afterwards. A root
    /// also activates the blocks of attached pieces, so later SetPropertyBlockFloat calls reach the
    /// whole group.
    /// </summary>
    void SetPropertyBlock()
    {
        if (_propBlock == null)
        {
            if (_propBlockInstance == null)
            {
                _propBlockInstance = new MaterialPropertyBlock();
            }
            _propBlock = _propBlockInstance;
        }

        if (rootFoodInstance == this)
        {
            for (int i = 0; i < foodAttachments.Count; i++)
            {
                var fa = foodAttachments[i].connectedPoint.ownerInstance;
                fa.SetPropertyBlock();
            }
        }
    }

    /// <summary>
    /// Copies the active block to the renderer; with no active block the renderer's current block
    /// is left as it is.
    /// </summary>
    public void SetMaterialPropertyBlock(MeshRenderer meshRenderer)
    {
        if (_propBlock != null)
        {
            meshRenderer.SetPropertyBlock(_propBlock);
        }
    }

    public void StartPlatingPropertyBlock()
    {
        SetPropertyBlock();
    }

    /// <summary>
    /// Axis 2 activates the block and sets the shadow direction across the group. Any other axis
    /// sets the direction only if the block is already active, then deactivates this piece's block
    /// unless it is fried; attached pieces keep theirs.
    /// </summary>
    public void RenderShadowAxis(int axis = 1)
    {
        if (axis == 2)
        {
            SetPropertyBlock();
            SetPropertyBlockFloat(FoodManager.shadowDirectionID, axis);
        }
        else
        {
            SetPropertyBlockFloat(FoodManager.shadowDirectionID, axis);
            EndShadowStrength();
        }
    }

    /// <summary>
    /// Activates the block and sets strength by an unclamped lerp from 1.12 at 0 to -1 at 1: 0.5
    /// gives 0.06, and values outside 0 to 1 go past both ends.
    /// </summary>
    public void SetShadowStrength(float lerp)
    {
        SetPropertyBlock();
        SetPropertyBlockFloat(FoodManager.shadowStrengthID, Mathf.LerpUnclamped(1.12f, -1f, lerp));
    }

    // set the same value for all the food pieces that were cut from the food
    void SetPropertyBlockFloat(int id, float value)
    {
        // Does nothing while this piece's block is inactive. From a root it also writes to each
        // attached piece whose block is active, skipping those that are not.
        if (_propBlock != null)
        {
            _propBlock.SetFloat(id, value);
            if (rootFoodInstance == this)
            {
                for (int i = 0; i < foodAttachments.Count; i++)
                {
                    MaterialPropertyBlock propBlock = foodAttachments[i].connectedPoint.ownerInstance._propBlock;
                    if (propBlock != null)
                    {
                        propBlock.SetFloat(id, value);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Deactivates only this piece's block, and keeps it while fried.
    /// </summary>
    public void EndShadowStrength()
    {
        UnsetPropertyBlock();
    }

    /// <summary>
    /// A fried piece keeps its block active so the fry value keeps being drawn; the allocated block
    /// stays in _propBlockInstance either way.
    /// </summary>
    void UnsetPropertyBlock()
    {
        if (friedFactor == 0)
        {
            _propBlock = null;
        }
    }

    /// <summary>
    /// Activates the block and sets highlight, removal highlight and render offset on this piece
    /// and, from a root, on attached pieces with an active block.
    /// </summary>
    public void SetPlatingPropertyBlock(float highlightAmount, float removalAmount, float zOffset)
    {
        SetPropertyBlock();
        if (_propBlock != null)
        {
            SetPropertyBlockFloat(FoodManager.stackHighlightAmountID, highlightAmount);
            SetPropertyBlockFloat(FoodManager.stackRemovalHighlightAmountID, removalAmount);

            SetPropertyBlockFloat(FoodManager.presentationViewRenderOffsetID, zOffset);
        }
    }

    /// <summary>
    /// Resets the three plating values to 0 before deactivating, so the reused block does not carry
    /// them into its next activation.
    /// </summary>
    public void EndPlatingPropertyBlock()
    {
        if (_propBlock != null)
        {
            SetPropertyBlockFloat(FoodManager.stackHighlightAmountID, 0);
            SetPropertyBlockFloat(FoodManager.stackRemovalHighlightAmountID, 0);
            SetPropertyBlockFloat(FoodManager.presentationViewRenderOffsetID, 0);
            UnsetPropertyBlock();
        }
    }

    public MaterialPropertyBlock GetPropertyBlock()
    {
        return _propBlock;
    }

    public void OnDrawGizmos()
    {
    }

    /// <summary>
    /// Returns empty bounds without a mesh or root, and the mesh's local bounds when the root has
    /// no Transform. Otherwise the mesh bounds go to world space through the root's matrix, or
    /// through only its position and scale when normalizeRotation is set. A piece without its own
    /// Transform also applies its offset to the root; a piece with one encapsulates the bounds each
    /// attachment point reports.
    /// </summary>
    public Bounds GetCombinedBounds(bool normalizeRotation = false)
    {
        if (displayMesh == null || rootFoodInstance == null)
        {
            return new Bounds();
        }

        Bounds b = displayMesh.bounds;

        Transform rootTransform = rootFoodInstance.transform;

        if (rootTransform != null)
        {
            Matrix4x4 m;
            if (normalizeRotation)
            {
                m = Matrix4x4.TRS(rootTransform.position, Quaternion.identity, rootTransform.localScale);
            }
            else
            {
                m = rootTransform.localToWorldMatrix;
            }

            // Buffer foods dont have their own gameobject
            if (transform == null)
            {
                m *= objectToRootLocalMatrix;
            }

            Bounds combinedBounds = b.TransformBounds(m);

            // Add childs
            if (transform != null && foodAttachments != null)
            {
                for (int i = 0; i < foodAttachments.Count; i++)
                {
                    combinedBounds.Encapsulate(foodAttachments[i].SendGetBounds());
                }
            }
            return combinedBounds;
        }

        return b;
    }

    /// <summary>
    /// Only this piece's own mesh bounds in mesh space, or empty bounds without a mesh or root;
    /// attachments are not included.
    /// </summary>
    public Bounds GetCombinedLocalBounds()
    {
        if (displayMesh == null || rootFoodInstance == null)
        {
            return new Bounds();
        }

        Bounds b = displayMesh.bounds;

        return b;
    }

    public void SendCut()
    {
    }

    /// <summary>
    /// Passes the destroy request to every attachment point.
    /// </summary>
    public void SendDestroyFoodInstance()
    {
        for (int i = 0; i < foodAttachments.Count; i++)
        {
            foodAttachments[i].SendDestroyFoodInstance();
        }
    }

    /// <summary>
    /// Only a non-root piece is handed to FoodManager for destruction; a root piece is left in
    /// place.
    /// </summary>
    public void DestroyFoodInstance()
    {
        if (rootFoodInstance != this)
        {
            Game.Instance.foodManager.DestroyFoodInstance(this);
        }
    }

    // Recipes -------------------------------------------------------------

    public void UpdateCookingState(FoodCookingState state, float delta)
    {
        // Any cooking step means the piece is no longer fresh from the box.
        isFreshFromBox = false;
        bool changed = false;
        switch (state)
        {
            case FoodCookingState.Fried:
                // Frying adds delta to friedFactor, capped at 1, and is skipped once the factor
                // reaches 1 unless delta is 0, which re-sends the current value. Example: 0.95
                // plus 0.1 gives 1, and the next positive step is skipped. The block is activated
                // and the value sent only while the factor is above 0.
                if (friedFactor < 1 || delta == 0)
                {
                    friedFactor = Mathf.Min(friedFactor + delta, 1);
                    if (friedFactor > 0)
                    {
                        changed = true;
                        SetPropertyBlock();
                        SetPropertyBlockFloat(FoodManager.fryID, friedFactor);
                    }
                }
                break;
        }

        // Only the root refreshes its Food material and forwards the same state and delta to
        // attached pieces, each of which keeps its own friedFactor.
        if (rootFoodInstance == this)
        {
            if (changed && foodGameObject != null)
            {
                foodGameObject.UpdateMaterial();
            }

            for (int i = 0; i < foodAttachments.Count; i++)
            {
                FoodAttachmentPoint attachmentPoint = foodAttachments[i];
                attachmentPoint.connectedPoint.ownerInstance.UpdateCookingState(state, delta);
            }
        }
    }

    public bool IsFreshFromBox()
    {
        return isFreshFromBox;
    }

    /// <summary>
    /// A piece inside another's roll is an extrusion that is not its own root.
    /// </summary>
    public bool IsRollInsideExtrudedFood()
    {
        return (rootFoodInstance != this) && isExtrusion;
    }

    /// <summary>
    /// Counted from the root only; any other piece returns 0.
    /// </summary>
    public int GetRollInsideExtrudedFoodCount()
    {
        int count = 0;
        if (this == rootFoodInstance)
        {
            for (int i = 0; i < foodAttachments.Count; i++)
            {
                if (foodAttachments[i].connectedPoint.ownerInstance.IsRollInsideExtrudedFood())
                {
                    count++;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Scans from the end, so the most recently attached inside extrusion decides the shape;
    /// non-roots and groups without one return None.
    /// </summary>
    public FoodExtrusionFoodShapeType GetRollInsideShape()
    {
        if (this == rootFoodInstance)
        {
            for (int i = foodAttachments.Count - 1; i >= 0; i--)
            {
                FoodInstance foodInstance = foodAttachments[i].connectedPoint.ownerInstance;

                if (foodInstance.IsRollInsideExtrudedFood())
                {
                    return foodInstance.shapeType;
                }
            }
        }

        return FoodExtrusionFoodShapeType.None;
    }


    /// <summary>
    /// Having both slice-hole flags set marks the filling layer of a roll.
    /// </summary>
    public bool IsRollInsideFillingLayerFood()
    {
        return (fillSliceHoles && offsetSliceHoles);
    }

    public bool IsRollLayerFood()
    {
        return !fillSliceHoles;
    }

    /// <summary>
    /// From the root only: an attached filling layer is chosen before the root itself; other pieces
    /// get null.
    /// </summary>
    public FoodInstance GetInsideFillingFoodInstance()
    {
        if (this == rootFoodInstance)
        {
            // Check if other foods with attachments are inside food tube
            for (int i = 0; i < foodAttachments.Count; i++)
            {
                FoodInstance foodInstance = foodAttachments[i].connectedPoint.ownerInstance;

                if (foodInstance.IsRollInsideFillingLayerFood())
                {
                    return foodInstance;
                }
            }

            // Check if this is a rollInsideFood
            if (IsRollInsideFillingLayerFood())
            {
                return this;
            }
        }

        return null;
    }

    /// <summary>
    /// When the group has a filling layer, its mesh is used as the collision mesh in place of this
    /// piece's display mesh.
    /// </summary>
    public Mesh GetCollisionMesh()
    {
        FoodInstance fillingFoodInstance = GetInsideFillingFoodInstance();

        if (fillingFoodInstance != null)
        {
            return fillingFoodInstance.displayMesh;
        }

        return displayMesh;
    }

    /// <summary>
    /// Returns the inside extrusion pieces in turn across calls. The counter advances before the
    /// lookup, modulo the current count, and the loop returns the piece at that position among
    /// inside extrusions. With three, successive calls return the second, third, then first;
    /// non-roots and groups without one return null and leave the counter unchanged.
    /// </summary>
    public FoodInstance GetConsecutiveInsideFoodInstance()
    {
        if (this == rootFoodInstance)
        {
            // Count insideFood
            int insideFoodCount = 0;
            for (int i = 0; i < foodAttachments.Count; i++)
            {
                FoodInstance foodInstance = foodAttachments[i].connectedPoint.ownerInstance;

                if (foodInstance.IsRollInsideExtrudedFood())
                {
                    insideFoodCount++;
                }
            }

            if (insideFoodCount > 0)
            {
                _insideFoodInstanceCount = (_insideFoodInstanceCount + 1) % insideFoodCount;

                int _insideFoodCount = _insideFoodInstanceCount;

                // Check if other foods with attachments are inside food tube
                for (int i = 0; i < foodAttachments.Count; i++)
                {
                    FoodInstance foodInstance = foodAttachments[i].connectedPoint.ownerInstance;

                    if (foodInstance.IsRollInsideExtrudedFood())
                    {
                        if (_insideFoodCount == 0)
                        {
                            return foodInstance;
                        }
                        else
                        {
                            _insideFoodCount--;
                        }
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Adds every condiment effect with the default range and marks the piece not fresh; only
    /// splatting condiments also tint vertex colours near the hit. From the root, the same
    /// collision is forwarded to each attached piece, which adds the effects to itself as well.
    /// </summary>
    public void OnCondimentParticleCollision(Condiment condiment, ParticleCollisionEvent particleCollisionEvent)
    {
        for (int i = 0; i < condiment.foodAffectances.Length; i++)
        {
            AddFoodEffect(condiment.foodAffectances[i]);
        }

        isFreshFromBox = false;

        if (!condiment.particles.splatFood)
        {
            return;
        }

        Color32 color = condiment.particles.color;

        List<Vector3> vertices = displayMesh.GetVertices();
        List<Color32> colors = displayMesh.GetColors();

        // if the mesh has texturevalues (UV), use the actual mesh's vertex, else just draw next to camera considering whole food
        bool hasMeshUV = false;

        var intersection = particleCollisionEvent.intersection;

        var camera = Game.Instance.cameraManager.mainCamera;
        Vector3 screenPoint = Game.Instance.cameraManager.mainCamera.WorldToScreenPoint(intersection);
        Ray ray = camera.ScreenPointToRay(screenPoint);
        var combinedBounds = rootFoodInstance.GetCombinedBounds();

        if (hasMeshUV && combinedBounds.IntersectRay(ray, out float distance))
        {
            intersection = ray.GetPoint(distance);
        }

        // The hit point is moved into the root's local space, so the root needs a Transform, and
        // the radii come from the root's own mesh bounds. Example: bounds 2 by 4 give
        // colliderRadius (1 + 2) * 0.05 = 0.15 and colliderRadiusSqr 0.225, both compared with
        // squared distances.
        Vector3 localPos = rootFoodInstance.transform.worldToLocalMatrix.MultiplyPoint(intersection);
        Bounds bounds = rootFoodInstance.GetCombinedLocalBounds();
        Vector3 boundsSize = bounds.size;
        float colliderRadius = (boundsSize.x * 0.5f + boundsSize.y * 0.5f) * 0.05f;
        float colliderRadiusSqr = colliderRadius * 1.5f;

        float lerp = hasMeshUV ? 0.4f : 0.1f;

        // Splat applies to color 
        int maxSplat = 20; // Max splat per collision with food
        int alphaSelf = color.a;

        int verticesCount = vertices.Count;
        int colorsCount = colors.Count;
        for (int i = 0; i < verticesCount; i++)
        {
            // A mesh with fewer colours than vertices gets the missing entries appended, starting
            // from transparent black.
            bool shouldAdd = colorsCount <= i;

            Color32 foodColor = shouldAdd ? new Color32(0, 0, 0, 0) : colors[i];

            float distanceToZero = (localPos - vertices[i]).sqrMagnitude;
            if (distanceToZero < colliderRadiusSqr)
            {
                // Vertices within the outer range move their RGB part of the way toward the
                // condiment colour; the byte cast truncates the result.
                foodColor.r = (byte)Mathf.Lerp(foodColor.r, color.r, lerp);
                foodColor.g = (byte)Mathf.Lerp(foodColor.g, color.g, lerp);
                foodColor.b = (byte)Mathf.Lerp(foodColor.b, color.b, lerp);

                // Splat only when collision take place in area near local zero
                if (distanceToZero < colliderRadius)
                {
                    // Alpha rises in steps of 20 only while the result stays below the condiment's
                    // alpha. Example: with condiment alpha 100, a vertex alpha of 70 becomes 90,
                    // then stays 90 because 110 is not below 100.
                    int a = foodColor.a;
                    if ((a + maxSplat) < alphaSelf)
                    {
                        a += maxSplat;
                    }
                    foodColor.a = (byte)(a > 255 ? 255 : a);
                }
            }

            if (shouldAdd)
            {
                colors.Add(foodColor);
            }
            else
            {
                colors[i] = foodColor;
            }
        }

        // Writes all colours back to this piece's own mesh.
        displayMesh.SetColors(colors);

        if (rootFoodInstance == this)
        {
            for (int i = 0; i < foodAttachments.Count; i++)
            {
                FoodAttachmentPoint attachmentPoint = foodAttachments[i];

                attachmentPoint.connectedPoint.ownerInstance.OnCondimentParticleCollision(condiment, particleCollisionEvent);
            }
        }
    }


    #endregion
}
