/*
 * Builds a skinned mesh at run time by sweeping a 2D Shape profile along a spline, with one ring
 * of vertices per bone Transform in faces. Repeated Shape calls first start the mesh with a front
 * cap and two rings. Later calls grow _extrudedLength, add a ring whenever the length passes
 * another multiple of _resolution, and move every ring's bone through GetPosition, GetRotation and
 * GetScale. UpdateMeshData then uploads only the buffers flagged dirty. While shaping, LateTick
 * runs a spring jiggle on each ring and draws RollFrontFace's filling meshes at the front ring.
 * GetBakedMesh finishes the piece on bakedMeshSpline, adds the back cap, bakes and re-pivots a
 * copy, and resets everything for the next shape.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;
using PlaygroundSplines;
using System;

/// <summary>
/// Setup must run before Shape, because it creates the mesh, the bone bindings and the _resolution
/// that ring placement divides by.
/// </summary>
public class ShapeMesh : MasterBehaviour
{
    [Header("References")]
    public SkinnedMeshRenderer meshRenderer;
    public PlaygroundSpline spline;
    public PlaygroundSpline bakedMeshSpline;
    /// <summary>
    /// Optional component on the spline; when present, GetRotation takes each ring's up vector from
    /// it instead of the spline normal. GetBakedMesh swaps in the baked spline's one for the
    /// duration of the bake.
    /// </summary>
    SplineExtensionDirectionVector _splineExtensionDirection;
    SplineExtensionDirectionVector _bakedMeshSplineExtensionDirection;
    /// <summary>
    /// Bone transforms, one per ring. Their count caps how many rings CreateSide can add and,
    /// together with the spline length, sets _resolution.
    /// </summary>
    public Transform[] faces;

    [Header("Curves")]
    public AnimationCurve girthCurve;
    /// <summary>
    /// Multiplied by the twist argument to give degrees of roll about the ring's forward axis.
    /// </summary>
    public AnimationCurve twistCurve;
    public bool applyTwist = true;
    public bool applyGirth = true;
    public bool applySpline = true;

    Mesh _mesh;

    /// <summary>
    /// Initial capacity of the per-vertex lists; they still grow past it as rings are added.
    /// </summary>
    const int BUFFER_SIZE = 100;

    /// <summary>
    /// Setup fills this with identity matrices, so each vertex is read in its bone's local space
    /// and the bone transform alone places the ring.
    /// </summary>
    List<Matrix4x4> _bindPoses;
    List<Vector3> _verts = new List<Vector3>(BUFFER_SIZE);
    List<Color32> _colors = new List<Color32>(BUFFER_SIZE);
    List<Vector3> _normals = new List<Vector3>(BUFFER_SIZE);
    List<int> _tris = new List<int>(BUFFER_SIZE * 3);
    List<Vector2> _uvs = new List<Vector2>(BUFFER_SIZE);
    List<BoneWeight> _boneWeights = new List<BoneWeight>(BUFFER_SIZE);
    /// <summary>
    /// Bit set of the buffers changed since the last UpdateMeshData; the five fields below are its
    /// bits.
    /// </summary>
    int _meshDirtyFlags;
    int _vertsDirtyFlag = 1 << 0;
    int _trisDirtyFlag = 1 << 1;
    int _uvsDirtyFlag = 1 << 2;
    int _normalsDirtyFlag = 1 << 3;
    int _boneWeightsDirtyFlag = 1 << 4;

    /// <summary>
    /// Next free slot in the vertex lists. Every Create method inserts its vertices here and then
    /// advances it.
    /// </summary>
    int _vertIndex;
    /// <summary>
    /// Running count of triangle indices written, stored in each ShapeFace as its start.
    /// </summary>
    int _trisIndex;

    /// <summary>
    /// Rings in creation order. Element i drives bone faces[i], and i is also the bone index in its
    /// vertices' weights.
    /// </summary>
    List<ShapeFace> _shapeFaces;
    float _maxExtrudableLength = 2f; //shape length should be matching length of cone in grill;
    /// <summary>
    /// Current extruded distance. GetPosition, GetScale and GetRotation all measure each ring
    /// against it.
    /// </summary>
    float _extrudedLength;
    /// <summary>
    /// Spline length, used to turn distances into the 0..1 spline parameter.
    /// </summary>
    float _splineMaxLength = 1f;
    /// <summary>
    /// Spacing between neighbouring rings: spline length over faces.Length - 1. For example, 2 /
    /// (21 - 1) = 0.1.
    /// </summary>
    float _resolution;

    /// <summary>
    /// True from OnShapeStart until OnShapeEnd. It gates LateTick work and makes Shape grow the
    /// mesh rather than restart it.
    /// </summary>
    bool _isShaping;
    /// <summary>
    /// When false, rings carry no vertices or triangles, so only the caps are built.
    /// </summary>
    [NonSerialized]
    public bool createSides = true;
    Shape _shape;
    FoodBlueprint _foodBlueprint;
    FoodInstance _foodInstance;
    Material _material;
    MaterialPropertyBlock _materialPropertyBlock;
    /// <summary>
    /// Set by SetAsVisualShapeMesh. It enables RollFrontFace drawing and the blend toward
    /// _baseRotation in GetRotation.
    /// </summary>
    bool _isVisualShapeMesh;
    /// <summary>
    /// Set in OnShapeStart when the root food has an inside filling. The caps then get no triangles
    /// in the live mesh, and GetBakedMesh adds them to a separate inside mesh.
    /// </summary>
    bool _isHollowObject;
    bool _isPeeled;
    /// <summary>
    /// True only while GetBakedMesh runs, which turns off the base-rotation blend so the baked
    /// rings follow the spline.
    /// </summary>
    bool _isBakingFinalMesh;

    /// <summary>
    /// Created by SetAsVisualShapeMesh; it stays null for other meshes, and only visual meshes
    /// touch it.
    /// </summary>
    RollFrontFace _rollFrontFace;

    /// <summary>
    /// Extra meshes for the filling and the foods rolled inside it, drawn each frame at the front
    /// ring instead of being merged into the skinned mesh.
    /// </summary>
    class RollFrontFace
    {
        ShaperTool _shaperTool;
        ShapeMesh _shapeMesh;
        bool _isValidMesh;

        /// <summary>
        /// Inputs for one draw call; propertyBlock may be null.
        /// </summary>
        public class RenderData
        {
            public Mesh mesh;
            public Material material;
            public MaterialPropertyBlock propertyBlock;
        }

        List<RenderData> renderDatas = new List<RenderData>(4);

        public RollFrontFace(ShapeMesh shapeMesh)
        {
            _shapeMesh = shapeMesh;
            // Looked up once; its CreateExtrudedShape builds every mesh in the draw list.
            _shaperTool = Game.Instance.toolManager.ToolTypeToTool(ToolType.ShaperTool) as ShaperTool;
        }

        /// <summary>
        /// Must be called every frame, because Graphics.DrawMesh only submits the mesh for the
        /// current frame.
        /// </summary>
        public void Render()
        {
            if (_isValidMesh)
            {
                Camera camera = Game.Instance.cameraManager.mainCamera;
                Transform shapeFaceTransform = _shapeMesh._shapeFaces[0].transform;
                var trs = shapeFaceTransform.localToWorldMatrix;

                // Uses unit scale so the front ring's girth scale is not applied a second time;
                // SetRenderInfo already builds girth into the meshes.
                trs = Matrix4x4.TRS(shapeFaceTransform.position, shapeFaceTransform.rotation, Vector3.one);
                for (int i = 0; i < renderDatas.Count; i++)
                {
                    RenderData render = renderDatas[i];
                    if (render.propertyBlock != null)
                        Graphics.DrawMesh(render.mesh, trs, render.material, _shapeMesh.gameObject.layer, camera, 0, render.propertyBlock);
                    else
                        Graphics.DrawMesh(render.mesh, trs, render.material, _shapeMesh.gameObject.layer, camera);
                }
            }
        }

        /// <summary>
        /// Rebuilds the draw list from the root food. With no inside filling the list stays empty
        /// and Render draws nothing.
        /// </summary>
        public void SetRenderInfo(FoodInstance rootFoodInstance)
        {
            renderDatas.Clear();
            _isValidMesh = false;
            var insideFoodInstance = rootFoodInstance.GetInsideFillingFoodInstance();
            if (insideFoodInstance != null)
            {
                _isValidMesh = true;
                var shapeFace = _shapeMesh._shapeFaces[0];
                // Front ring girth times its girth-curve scale, so the filling matches the visible
                // front cap.
                var girth = shapeFace.girth * _shapeMesh.GetScale(0).x;

                // Zero length, so the filling is a flat cross-section.
                Mesh insideMesh = _shaperTool.CreateExtrudedShape(insideFoodInstance.blueprint,
                    insideFoodInstance, _shapeMesh._shape,
                    0f,
                    Matrix4x4.identity, girth);

                renderDatas.Add(new RollFrontFace.RenderData()
                {
                    material = insideFoodInstance.GetMaterial(),
                    propertyBlock = insideFoodInstance.GetPropertyBlock(),
                    mesh = insideMesh
                });

                // The count and the running index give each rolled-in food its own slot in the
                // inside shape layout.
                var extrudedFoodCount = rootFoodInstance.GetRollInsideExtrudedFoodCount();
                int extrudedIndex = 0;
                FoodExtrusionFoodShapeType extrudedShape = rootFoodInstance.GetRollInsideShape();

                FoodExtrusionShapeInfo currentShapeInfo = _shaperTool.insideShapesInfoHub.GetShape(_shapeMesh._shape.shapeType);
                FoodExtrusionShapeInfo extrudedShapeInfo = _shaperTool.insideShapesInfoHub.GetShape(extrudedShape);

                // Rolled-in foods are thinner than the filling, by the current shape's girthScale
                // times a shared constant.
                girth *= currentShapeInfo.girthScale * ShaperTool.INSIDE_ROLL_EXTRUDED_FOOD_GIRTH_SCALE;

                for (int i = 0; i < rootFoodInstance.foodAttachments.Count; i++)
                {
                    FoodInstance fpInstance = rootFoodInstance.foodAttachments[i].connectedPoint.ownerInstance;
                    // Only attachments marked as rolled inside get a mesh, and extrudedIndex
                    // advances for those alone.
                    if (fpInstance.IsRollInsideExtrudedFood())
                    {
                        Shape extrudedShapePredefinedShape = extrudedShapeInfo.GetInsideShape(
                            _shaperTool.shapeCreator, extrudedFoodCount, extrudedIndex);

                        // MIN_EXTRUSION_LENGTH gives these meshes a small depth, unlike the
                        // zero-length filling.
                        Mesh extrudedFoodMesh = _shaperTool.CreateExtrudedShape(fpInstance.blueprint, fpInstance,
                            extrudedShapePredefinedShape, MIN_EXTRUSION_LENGTH,
                            Matrix4x4.identity, girth);

                        extrudedIndex++;
                        renderDatas.Add(new RollFrontFace.RenderData()
                        {
                            material = fpInstance.GetMaterial(),
                            propertyBlock = fpInstance.GetPropertyBlock(),
                            mesh = extrudedFoodMesh
                        });
                    }
                }
            }
        }
    }

    /// <summary>
    /// One ring of the extrusion. It holds its bone transform, its slice of the vertex and triangle
    /// lists, and the girth, twist, offset and jiggle state that set the bone.
    /// </summary>
    class ShapeFace
    {
        public ShapeMesh shapeMesh;

        public Transform transform;
        public int index;
        /// <summary>
        /// The vertex slice is what RecomputeUV rewrites. The front ring's count covers both its
        /// cap and its first side ring.
        /// </summary>
        public int vertexIndexStart;
        public int vertexIndexCount;

        public int trisIndexStart;
        public int trisIndexCount;

        /// <summary>
        /// Jiggle target: one unit along the ring's local up axis. _jigglePosition is its lagging
        /// world-space copy.
        /// </summary>
        Vector3 _targetJigglePosition = new Vector3(0, 1, 0);
        Vector3 _jigglePosition = new Vector3(0, 1, 0);
        Vector3 _jiggleVelocity;
        Quaternion _lerpedJiggleRotation;

        /// <summary>
        /// Sum of every offset passed to ApplyOffset. Its gap to the front ring's offset drives
        /// this ring's side UVs.
        /// </summary>
        public float extrusionOffset;
        public Quaternion localRotation;
        public Vector3 localScale;
        public float girth = 1f;
        public float twist = 0f;
        /// <summary>
        /// Makes ApplyOffset seed the jiggle point only once per ring instance.
        /// </summary>
        bool _setup;

        /// <summary>
        /// Places the ring's bone for the current _extrudedLength and stores girth and twist.
        /// Callers pass the stored values back in to keep them, since a girth of 0 would shrink the
        /// ring to nothing.
        /// </summary>
        public void ApplyOffset(float offset, float girth = 0f, float twist = 0f)
        {
            this.girth = girth;
            this.twist = twist;
            extrusionOffset += offset;
            transform.position = shapeMesh.GetPosition(index);

            localRotation = shapeMesh.GetRotation(index, twist);
            transform.localRotation = localRotation;

            // The first placement snaps the jiggle point onto its target, so the spring starts at
            // rest instead of pulling in from the origin.
            if (!_setup)
            {
                Matrix4x4 trs = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
                _jigglePosition = trs.MultiplyPoint3x4(_targetJigglePosition);
                _setup = true;
            }

            // Uniform girth times the girth-curve scale.
            localScale = girth * shapeMesh.GetScale(index);
            transform.localScale = localScale;
        }

        /// <summary>
        /// Spring-damper jiggle run each LateTick: a point trails the ring's up target, and the
        /// ring tilts toward it.
        /// </summary>
        public void Update()
        {
            // Restores the un-jiggled rotation first, so the target is not built from last frame's
            // tilt.
            transform.localRotation = localRotation;

            Matrix4x4 trs = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
            Vector3 worldTargetJigglePosition = trs.MultiplyPoint3x4(_targetJigglePosition);
            Vector3 dist = worldTargetJigglePosition - _jigglePosition;
            float dampening = 50f;
            float spring = 1000f;

            // Damping removes dt*50 of the velocity, capped at all of it, then the spring adds
            // dist*1000*dt. For example, at dt 0.01 half the velocity is lost each frame.
            _jiggleVelocity -= Mathf.Min(Game.clampedSmoothDeltaTime * dampening, 1f) * _jiggleVelocity;
            _jiggleVelocity += dist * (spring * Game.clampedSmoothDeltaTime);
            _jigglePosition += _jiggleVelocity * Game.clampedSmoothDeltaTime;

            // Converts back to ring space; the rotation that turns local up toward this point is
            // the tilt.
            Vector3 localJigglePos = trs.inverse.MultiplyPoint3x4(_jigglePosition);
            // LookRotation needs a forward vector perpendicular to up; rotating the point 90°
            // about x supplies one.
            Vector3 forwardUp = Quaternion.AngleAxis(90, Vector3.right) * localJigglePos;
            Quaternion desiredRotation = Quaternion.LookRotation(forwardUp, localJigglePos);

            // Limits the tilt to about 15°. A 30° tilt gets lerp factor 15/30 = 0.5.
            // Quaternion.Lerp is not a slerp, so the cap is approximate.
            float angle = Quaternion.Angle(Quaternion.identity, desiredRotation);
            if (angle > 15)
            {
                angle = 15 / angle;
            }
            else
            {
                angle = 1;
            }

            Quaternion lerpedRot = Quaternion.Lerp(Quaternion.identity, desiredRotation, angle);

            _lerpedJiggleRotation = lerpedRot;
            transform.localRotation = localRotation * _lerpedJiggleRotation;
        }

        /// <summary>
        /// Rewrites this ring's side UVs. v runs across the profile, and u comes from how far this
        /// ring's offset is from the front ring's, mirrored every whole unit.
        /// </summary>
        public void RecomputeUV()
        {
            Vector3 uv = new Vector3(0, 0, 0);
            Bounds bounds = shapeMesh._shape.bounds;

            Vector3 boundsMin = bounds.min;
            Vector3 boundsMax = bounds.max;
            Vector3 boundsSize = bounds.size;

            FoodBlueprint blueprint = shapeMesh._foodBlueprint;
            // A live food's skin flag takes precedence over SetPeeled.
            bool isPeeled = shapeMesh._foodInstance != null ? !shapeMesh._foodInstance.hasSkin : shapeMesh._isPeeled;
            Vector2 peeledOffset = isPeeled ? blueprint.PeeledOffset : blueprint.SidewaysInsideOffset;
            Vector2 peeledOffsetSize = isPeeled ? blueprint.PeeledOffsetSize : blueprint.SidewaysInsideOffsetSize;
            // Scale from offset distance to u: half the profile length times the atlas rectangle's
            // width-to-height ratio, so both texture axes cover similar distances.
            var extrudedArea = shapeMesh._shape.totalLength * 0.5f * peeledOffsetSize.x / peeledOffsetSize.y;

            for (int i = 0; i < vertexIndexCount; i++)
            {
                int vIndex = vertexIndexStart + i;

                // Profile UVs store the around-the-shape coordinate in z.
                if (shapeMesh._shape.hasValidUVs)
                {
                    uv.y = shapeMesh._shape.uvs[i].z;
                }
                else
                {
                    if (shapeMesh._shape.verts.Length > i)
                    {
                        uv.x = (shapeMesh._shape.verts[i].x - boundsMin.x) / boundsSize.x;
                        uv.y = (shapeMesh._shape.verts[i].y - boundsMin.y) / boundsSize.y;
                    }
                }

                uv.x = Mathf.Clamp01(uv.x);
                uv.y = Mathf.Clamp01(uv.y);

                // The front ring sits at u 0; rings whose offset differs more from it get larger
                // u.
                var rayOffset = Mathf.Abs(extrusionOffset - shapeMesh._shapeFaces[0].extrusionOffset);
                uv.z = rayOffset * extrudedArea;

                if (uv.z <= 0)
                    uv.z *= -1;
                
                //need to invert uv's to prevent repeating patternation
                if (uv.z >= 1)
                {
                    // Mirror repeat. 2.3 has an even floor and becomes 0.3; 1.3 has an odd floor
                    // and becomes 1 - 0.3 = 0.7, so neighbouring tiles meet at matching edges.
                    int floorZ = Mathf.FloorToInt(uv.z);
                    uv.z = uv.z - floorZ;

                    if (floorZ % 2 == 1)
                    {
                        uv.z = 1 - uv.z;
                    }
                }

                Vector2 offset = peeledOffset;
                Vector2 size = peeledOffsetSize;
                
                // Mapped into the blueprint's atlas rectangle, with u along the extrusion and v
                // across the profile.
                shapeMesh._uvs[vIndex] = new Vector2(offset.x + size.x * uv.z, offset.y + size.y * uv.y);
            }

            // Only UVs changed; the next UpdateMeshData uploads them.
            shapeMesh._meshDirtyFlags |= shapeMesh._uvsDirtyFlag;
        }
    }

    /// <summary>
    /// Smallest extruded length that counts as a valid shape, and the lower bound for SetMaxLength.
    /// </summary>
    public const float MIN_EXTRUSION_LENGTH = 0.01f;

    /// <summary>
    /// Creates the dynamic mesh and binds one bone per faces entry. This must run before any Shape
    /// call.
    /// </summary>
    public override void Setup()
    {
        base.Setup();

        _mesh = new Mesh();
        // Marked dynamic because the buffers are rewritten every time the shape grows.
        _mesh.MarkDynamic();

        meshRenderer.sharedMesh = _mesh;

        _shapeFaces = new List<ShapeFace>(faces.Length);
        _bindPoses = new List<Matrix4x4>(faces.Length);

        meshRenderer.bones = faces;

        Matrix4x4 trs = Matrix4x4.identity;

        for (int i = 0; i < faces.Length; i++)
        {
            _bindPoses.Add(trs);
        }

        _mesh.bindposes = _bindPoses.ToArray();

        _splineMaxLength = spline.GetLength();
        // faces.Length - 1 gaps between rings span the whole spline, so this needs at least two
        // faces.
        _resolution = _splineMaxLength / (faces.Length - 1);

        if (spline != null)
        {
            _splineExtensionDirection = spline.GetComponent<SplineExtensionDirectionVector>();
        }

        if (bakedMeshSpline != null)
        {
            _bakedMeshSplineExtensionDirection = bakedMeshSpline.GetComponent<SplineExtensionDirectionVector>();
        }
    }

    /// <summary>
    /// Jiggle runs here, after the rings have been placed for the frame. Nothing happens between
    /// shapes.
    /// </summary>
    public override void LateTick()
    {
        base.LateTick();

        if (_isShaping)
        {
            for (int i = 0; i < _shapeFaces.Count; i++)
            {
                _shapeFaces[i].Update();
            }

            if (_isVisualShapeMesh)
            {
                _rollFrontFace.Render();
            }

            if (spline != null)
            {
                spline.UpdateSpline();
            }
        }
    }

    public void SetMaterial(Material material)
    {
        _material = material;
    }

    public void SetPeeled(bool isPeeled)
    {
        _isPeeled = isPeeled;
    }

    public float GetMaxLength()
    {
        return _maxExtrudableLength;
    }

    /// <summary>
    /// Without force, the length is clamped to [MIN_EXTRUSION_LENGTH, spline length]. For example,
    /// 3 on a spline of length 2 becomes 2.
    /// </summary>
    public void SetMaxLength(float length, bool force = false)
    {
        _maxExtrudableLength = force ? length : Mathf.Clamp(length, MIN_EXTRUSION_LENGTH, _splineMaxLength);
    }

    /// <summary>
    /// A second call keeps the existing RollFrontFace.
    /// </summary>
    public void SetAsVisualShapeMesh()
    {
        _isVisualShapeMesh = true;

        if (_rollFrontFace == null)
            _rollFrontFace = new RollFrontFace(this);
    }

    /// <summary>
    /// Called repeatedly while extruding. The first call after a reset starts the mesh at zero
    /// length, and later calls add strength to the length. The shape, blueprint and food are stored
    /// on every call for the next build step. A later call with a null shape skips growth but still
    /// flushes dirty buffers.
    /// </summary>
    public void Shape(Shape shape, FoodBlueprint foodBlueprint, FoodInstance food = null, float strength = 1f, float girth = 1f, float twist = 0f, bool forceNotHollow = false)
    {
        _shape = shape;
        _foodBlueprint = foodBlueprint;
        _foodInstance = food;

        if (!_isShaping)
        {
            // Strength is 0 at the start, so the first OnShapeUpdate does not move any ring.
            OnShapeStart(0, girth, twist, forceNotHollow);
        }
        else if (shape != null)
        {
            OnShapeUpdate(strength, girth, twist);
        }

        UpdateMeshData();
    }

    public bool HasValidShape()
    {
        // The comparison is strictly greater, so after CorrectShape this returns false.
        return _extrudedLength > MIN_EXTRUSION_LENGTH;
    }

    public void CorrectShape()
    {
        // Pins the length to the minimum, which HasValidShape still treats as not valid.
        _extrudedLength = MIN_EXTRUSION_LENGTH;
    }

    public bool IsShaping()
    {
        return _isShaping;
    }

    public bool IsFullyExtruded()
    {
        // True once the length reaches the cap set by SetMaxLength.
        return _extrudedLength >= _maxExtrudableLength;
    }

    public bool CanExtrudeMore()
    {
        // Compares against the spline length, not the extrusion cap.
        return _extrudedLength < _splineMaxLength;
    }

    /// <summary>
    /// Finishes the shape and returns a standalone copy. It swaps in bakedMeshSpline, lays all
    /// rings along it, adds the back cap, bakes the skinned result and re-pivots it. insideMesh is
    /// set only for hollow shapes. ResetMesh runs at the end, so the next Shape call starts over.
    /// </summary>
    public Mesh GetBakedMesh(out Mesh insideMesh, bool offsetMesh = true, bool rotateMesh = false, bool forceNotRotateMesh = false)
    {
        _isBakingFinalMesh = true;
        insideMesh = null;

        var tempSpline = spline;
        var temp = _splineExtensionDirection;
        _splineExtensionDirection = _bakedMeshSplineExtensionDirection;
        var tempLength = _splineMaxLength;

        spline = bakedMeshSpline;
        bakedMeshSpline.UpdateSpline();
        _splineMaxLength = spline.GetLength();
        _resolution = _splineMaxLength / (faces.Length - 1);

        // Walks the spline in parameter steps of 0.002, summing chord lengths until they pass
        // _extrudedLength, then interpolates within the last step. pointLerp ends as the spline
        // parameter at that arc length.
        float length = 0;
        float pointLerp = 0;
        float step = 0.002f;
        Vector3 lastPoint = spline.GetPoint(step);
        while (pointLerp < 1)
        {
            pointLerp += step;
            Vector3 currentPoint = spline.GetPoint(pointLerp);
            float dist = Vector3.Distance(lastPoint, currentPoint);
            var dLength = length + dist;

            if (dLength > _extrudedLength)
            {
                // For example, with length 0.95, dist 0.1 and a target of 1.0, the remainder is
                // half the step, so pointLerp moves back by step/2.
                pointLerp = Mathf.Lerp(pointLerp - step, pointLerp, (_extrudedLength - length) / dist);
                length += Vector3.Distance(lastPoint, spline.GetPoint(pointLerp));
                break;
            }
            else
            {
                length += dist;
                lastPoint = currentPoint;
            }
        }
        var savedLength = _extrudedLength;

        // Converted back to a distance in spline-parameter units, because GetPosition divides by
        // _splineMaxLength to get the parameter.
        _extrudedLength = _splineMaxLength * pointLerp;
        // Ceil plus one so a ring reaches the origin: a length of 0.35 at resolution 0.1 needs
        // ceil(3.5) + 1 = 5 rings. CreateSide stops quietly when bones run out.
        int shapeFaceCount = Mathf.CeilToInt(_extrudedLength / _resolution) + 1;
        var lastShapeFace = _shapeFaces[_shapeFaces.Count - 1];
        int count = shapeFaceCount - _shapeFaces.Count;
        for (int i = 0; i < count; i++)
        {
            // New rings copy the newest ring's girth and twist.
            CreateSide(lastShapeFace.girth, lastShapeFace.twist);
        }

        CreateBack();
        for (int i = 0; i < _shapeFaces.Count; i++)
        {
            var shapeFace = _shapeFaces[i];
            // Zero offset re-places every ring on the baked spline without changing its UV offset.
            shapeFace.ApplyOffset(0, shapeFace.girth, shapeFace.twist);
        }

        OnShapeEnd();

        // Restores the live spline, its direction component, its length and its resolution before
        // baking.
        spline = tempSpline;
        _splineExtensionDirection = temp;
        _splineMaxLength = tempLength;
        _resolution = _splineMaxLength / (faces.Length - 1);
        _extrudedLength = savedLength;

        Mesh mesh = new Mesh();
        // BakeMesh captures the skinned vertices relative to the renderer's transform, freezing
        // the ring bones into the copy.
        meshRenderer.BakeMesh(mesh);
        var bounds = mesh.bounds;

        float maxSize = Mathf.Max(bounds.size.x, bounds.size.y);
        if (forceNotRotateMesh)
        {
            rotateMesh = false;
        }
        else
        {
            // Rotates automatically when the piece is longer along z than its larger cross-section
            // size.
            rotateMesh |= bounds.size.z > maxSize;
        }
        Repivot(mesh, rotateMesh, offsetMesh);

        // Hollow shapes left their cap triangles out of the live mesh; the inside copy gets them
        // back. The front cap is used as stored, since it starts at vertex 0, and the back cap,
        // the last vertex block, is added with reversed winding.
        if (_isHollowObject)
        {
            insideMesh = Instantiate(mesh);
            _tris.AddRange(_shape.tris);

            int offset = _vertIndex - _shape.verts.Length;
            for (int j = 0; j < _shape.tris.Length; j += 3)
            {
                _tris.Add(offset + _shape.tris[j + 0]);
                _tris.Add(offset + _shape.tris[j + 2]);
                _tris.Add(offset + _shape.tris[j + 1]);
            }

            insideMesh.SetTriangles(_tris, 0);
            insideMesh.RecalculateNormals();
            insideMesh.RecalculateBounds();
        }

        // Must come after the inside mesh has read _tris and _vertIndex, since ResetMesh clears
        // both.
        ResetMesh();
        _isBakingFinalMesh = false;
        return mesh;
    }

    Matrix4x4 _repivotTRS;
    bool _applyCustomRepivotTRS;
    /// <summary>
    /// Applies to the next Repivot only; Repivot clears the flag.
    /// </summary>
    public void SetCustomRepivotTRS(Matrix4x4 repivotTRS)
    {
        _repivotTRS = repivotTRS;
        _applyCustomRepivotTRS = true;
    }

    /// <summary>
    /// Written by Repivot so callers can match the baked mesh's orientation.
    /// </summary>
    Matrix4x4 _lastRepivot;
    bool _rotateMesh;
    int _extendAxis;
    public Matrix4x4 GetLastRepivotTRS() { return _lastRepivot; }
    public int GetExtendAxis() { return _extendAxis; }
    public bool GetRotateMesh() { return _rotateMesh; }

    /// <summary>
    /// Moves the baked mesh so its bounds centre sits at the origin (z always, x and y only with
    /// offsetMesh), then turns it 180° about y, or 270° when rotateMesh is set.
    /// </summary>
    void Repivot(Mesh mesh, bool rotateMesh, bool offsetMesh)
    {
        mesh.GetVertices(_verts);

        Vector3 center = mesh.bounds.center;

        float rotation = 180;
        if (rotateMesh)
        {
            //needs to be rotated on x to match meat skin
            rotation += 90;
        }

        _rotateMesh = rotateMesh;

        // The custom matrix is multiplied on the right, so it acts on the vertices before the y
        // rotation.
        Matrix4x4 trs = Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(rotation, Vector3.up), Vector3.one);
        if (_applyCustomRepivotTRS)
        {
            trs *= _repivotTRS;
        }

        // _lastRepivot keeps the rotation only for unrotated meshes; rotated meshes report
        // identity.
        if (!rotateMesh)
        {
            _lastRepivot = trs;
            _extendAxis = 2; //extend along z
        }
        else
        {
            _lastRepivot = Matrix4x4.identity;
            _extendAxis = 0; //extend along x
        }

        for (int i = 0; i < _verts.Count; i++)
        {
            Vector3 vert = _verts[i];
            if (offsetMesh)
            {
                vert.x -= center.x;
                vert.y -= center.y;
            }
            vert.z -= center.z;
            vert = trs.MultiplyPoint3x4(vert);
            _verts[i] = vert;
        }

        mesh.SetVertices(_verts);
        // Bounds and normals are recomputed because every vertex moved.
        mesh.RecalculateBounds();
        mesh.RecalculateNormals();
        _applyCustomRepivotTRS = false;
    }

    public float GetLength()
    {
        return _extrudedLength;
    }

    /// <summary>
    /// Returns the front ring's stored girth, so at least one ring must exist.
    /// </summary>
    public float GetGirth()
    {
        return _shapeFaces[0].girth;
    }

	/// <summary>
	/// Clears buffers and rings, zeroes the length and hides the renderer. Together with OnShapeEnd
	/// clearing _isShaping, this makes the next Shape call start fresh.
	/// </summary>
	void ResetMesh()
    {
        _mesh.Clear();
        for (int i = 0; i < _shapeFaces.Count; i++)
        {
            _shapeFaces[i].transform.ResetToPivot();
        }

        _verts.Clear();
        _tris.Clear();
        _uvs.Clear();
        _shapeFaces.Clear();
        _normals.Clear();
        _colors.Clear();
        _boneWeights.Clear();
        _trisIndex = 0;
        _vertIndex = 0;
        _meshDirtyFlags = 0;

        _extrudedLength = 0;

        meshRenderer.enabled = false;
    }

	/// <summary>
	/// Uploads only the lists flagged dirty, then clears the flags.
	/// </summary>
	void UpdateMeshData()
    {
        if (_meshDirtyFlags == 0) return;

        // Vertices go first because SetTriangles checks indices against the current vertex count;
        // a grown index list would fail against the old vertices.
        if ((_meshDirtyFlags & _vertsDirtyFlag) != 0)
        {
            _mesh.SetVertices(_verts);
            _mesh.SetColors(_colors);
        }

        if ((_meshDirtyFlags & _boneWeightsDirtyFlag) != 0)
        {
            // boneWeights takes an array, so the whole list is copied each time it is dirty.
            _mesh.boneWeights = _boneWeights.ToArray();
        }

        if ((_meshDirtyFlags & _trisDirtyFlag) != 0)
        {
            _mesh.SetTriangles(_tris, 0);
        }
        if ((_meshDirtyFlags & _uvsDirtyFlag) != 0)
        {
            _mesh.SetUVs(0, _uvs);
        }
        if ((_meshDirtyFlags & _normalsDirtyFlag) != 0)
        {
            _mesh.SetNormals(_normals);
        }

        _meshDirtyFlags = 0;
    }

	/// <summary>
	/// Picks the material (the explicit one first, then the food manager's), decides whether the
	/// piece is hollow, and builds the front cap with its first ring and then a second ring, so one
	/// segment exists between bones 0 and 1.
	/// </summary>
	void OnShapeStart(float strength = 0.01f, float girth = 1f, float twist = 0f, bool forceNotHollow = false)
    {
        _isShaping = true;
        meshRenderer.material = _material != null ? _material : Game.Instance.foodManager.GetMaterial(_foodInstance, FoodManager.MaterialType.Normal);
        if (_foodInstance != null)
            meshRenderer.SetPropertyBlock(_foodInstance.GetPropertyBlock());

        meshRenderer.enabled = true;

        _isHollowObject = false;
        // Only the root food's own filling makes the piece hollow.
        if (_foodInstance != null && _foodInstance.rootFoodInstance == _foodInstance)
        {
            var insideFillingInstance = _foodInstance.GetInsideFillingFoodInstance();
            _isHollowObject = insideFillingInstance != null;
        }

        if (forceNotHollow)
            _isHollowObject = false;

        CreateFront(girth, twist);
        CreateSide(girth, twist);

        OnShapeUpdate(strength, girth, twist);

        if (_isVisualShapeMesh)
        {
            _rollFrontFace.SetRenderInfo(_foodInstance);
        }

        // Everything is new, so every buffer is flagged.
        _meshDirtyFlags = _vertsDirtyFlag | _trisDirtyFlag | _uvsDirtyFlag | _normalsDirtyFlag | _boneWeightsDirtyFlag;
    }

	/// <summary>
	/// Grows the length by strength, adds rings as the length crosses multiples of _resolution, and
	/// re-places every ring.
	/// </summary>
	void OnShapeUpdate(float strength, float girth = 1f, float twist = 0f)
    {
        float total = _extrudedLength + strength;
        float difference = total - _maxExtrudableLength;

        // At the cap, strength becomes a small negative ping-pong between 0 and 2% of the cap (0
        // to 0.04 for a cap of 2), so the full shape keeps pulsing. The length is pinned back to
        // the cap at the end.
        bool overFlow = difference > 0;
        if (overFlow)
        {
            strength -= difference;
            _extrudedLength = _maxExtrudableLength;
            strength = -Mathf.PingPong(Time.time * 0.5f, _maxExtrudableLength * 0.02f);
        }

        _extrudedLength += strength;

        // One ring per whole resolution step beyond the first. A length of 0.35 at 0.1 gives 3, so
        // with 2 existing rings, 2 more are added.
        int shapeFaceCount = (int)(_extrudedLength / _resolution);
        int count = shapeFaceCount - (_shapeFaces.Count - 1);
        if (count > 0)
        {
            for (int i = 0; i < count; i++)
            {
                CreateSide(girth, twist);
            }
        }

        if (Mathf.Abs(strength) > 0)
        {
            for (int i = 0; i < _shapeFaces.Count; i++)
            {
                var shapeFace = _shapeFaces[i];

                float actualFaceGirth;
                float actualFaceTwist;

                // The newest ring sits at the origin and takes the current girth and twist with no
                // offset. Older rings keep theirs and accumulate strength, which shifts their UVs.
                var lastShapeFace = i == _shapeFaces.Count - 1;
                if (lastShapeFace)
                {
                    strength = 0;
                    actualFaceGirth = girth;
                    actualFaceTwist = twist;
                }
                else
                {
                    actualFaceGirth = shapeFace.girth;
                    actualFaceTwist = shapeFace.twist;
                }
                
                shapeFace.ApplyOffset(strength, actualFaceGirth, actualFaceTwist);

                // The front ring's UVs come from the blueprint's front rectangle and are not
                // recomputed.
                if (i > 0)
                    shapeFace.RecomputeUV();
            }
        }

        if (overFlow)
        {
            _extrudedLength = _maxExtrudableLength;
        }
    }

	/// <summary>
	/// Stops shaping and rescales ring offsets by distance, so side UVs follow the finished shape's
	/// length rather than its growth history.
	/// </summary>
	void OnShapeEnd()
    {
        _isShaping = false;

        //compensate extrusion UV's to have more detail near face blueprint, instead of end face blueprint
        var faceOffset = _shapeFaces[0].extrusionOffset;
        var faceZero = _shapeFaces[0].transform.position;
        var total = Vector3.Distance(_shapeFaces[_shapeFaces.Count - 1].transform.position, faceZero);

        for (int i = 0; i < _shapeFaces.Count; i++)
        {
            if (i > 0)
            {
                var face = _shapeFaces[i];

                // Fraction of the distance from the front ring to the newest ring. A ring's offset
                // gap becomes offset0 times this fraction, e.g. half of offset0 at the midpoint.
                var lerp = Vector3.Distance(faceZero, face.transform.position) / total;
                var newOffset = Mathf.Lerp(faceOffset, 0, lerp);
                face.extrusionOffset = newOffset;
                face.RecomputeUV();
            }
        }

        UpdateMeshData();
    }

    /// <summary>
    /// Places ring faceIndex at distance extrudedLength - index*resolution from the origin, so the
    /// front ring is farthest out and the newest ring sits at the origin. When applySpline is false
    /// or there is no spline, it goes straight along transform.forward.
    /// </summary>
    Vector3 GetPosition(int faceIndex)
    {
        float local = _resolution * faceIndex;
        float localMax = _extrudedLength - local;

        if (faceIndex == _shapeFaces.Count - 1)
        {
            // The newest ring, and any ring beyond the current length, sits at the origin.
            localMax = 0;
        }
        else if (localMax < 0)
        {
            localMax = 0;
        }
        else if (applySpline && spline != null)
        {
            // The spline parameter is capped at 0.99.
            return spline.GetPoint(Mathf.Min(0.99f, localMax / _splineMaxLength));
        }

        return transform.position + transform.forward * localMax;
    }

    /// <summary>
    /// Samples girthCurve at the ring's distance from the front: index*resolution while that lies
    /// inside the length, else the full length. With resolution 0.1 and length 0.35, ring 1 uses
    /// 0.1 and ring 4 uses 0.35.
    /// </summary>
    Vector3 GetScale(int faceIndex)
    {
        Vector3 scl = Vector3.one;
        if (applyGirth)
        {
            float local = _resolution * faceIndex;
            float localMax = _extrudedLength - local;

            if (localMax > 0)
                localMax = local;
            else
                localMax = _extrudedLength;

            scl *= girthCurve.Evaluate(localMax / _splineMaxLength);
        }

        return scl;
    }

    /// <summary>
    /// Orients a ring along the spline direction at its distance, taking up from the extension
    /// component or the spline normal. The result is relative to this object's rotation, because it
    /// is applied as localRotation. Twist adds twistCurve times twist degrees about forward.
    /// </summary>
    Quaternion GetRotation(int faceIndex, float twist)
    {
        Quaternion localRotation = Quaternion.identity;

        if (applyTwist)
        {
            float local = _resolution * faceIndex;
            float localMax = _extrudedLength - local;

            if (localMax < 0)
            {
                localMax = 0;
            }

            if (spline != null)
            {
                float percentage = Mathf.Min(localMax / _splineMaxLength, 0.99f);
                Vector3 normal;
                if (_splineExtensionDirection != null)
                {
                    normal = _splineExtensionDirection.GetInterpolatedDirectionVector(percentage);
                }
                else
                {
                    normal = spline.GetNormal(percentage);
                }
                localRotation = Quaternion.Inverse(transform.rotation) * Quaternion.LookRotation(spline.GetDirection(percentage), normal);
            }

            localRotation *= Quaternion.AngleAxis(twistCurve.Evaluate(localMax / _splineMaxLength) * twist, Vector3.forward);

            if (_isVisualShapeMesh && !_isBakingFinalMesh)
            {
                // Blend weight toward _baseRotation for rings in the first 20% of the spline.
                // Parameter 0 gives 1, 0.1 gives 0.5, and 0.2 or more gives 0, since Mathf.Lerp
                // clamps.
                var percent = (1f - localMax / _splineMaxLength - 0.8f) / 0.2f;
                float t = Mathf.Lerp(0f, 1f, percent);
                localRotation = Quaternion.Lerp(localRotation, Quaternion.Inverse(transform.rotation) * _baseRotation, t);
            }
        }

        return localRotation;
    }

    /// <summary>
    /// Full weight on a single bone, so each ring moves rigidly with its bone.
    /// </summary>
    BoneWeight GetBoneWeight(int boneIndex)
    {
        BoneWeight boneWeight = new BoneWeight();
        boneWeight.boneIndex0 = boneIndex;
        boneWeight.boneIndex1 = 0;
        boneWeight.boneIndex2 = 0;
        boneWeight.boneIndex3 = 0;
        boneWeight.weight0 = 1;
        boneWeight.weight1 = 0;
        boneWeight.weight2 = 0;
        boneWeight.weight3 = 0;
        return boneWeight;
    }

    /// <summary>
    /// Builds the front cap and, with createSides, a second copy of the profile as the first side
    /// ring, both on bone 0. Vertices are inserted at _vertIndex, which is 0 after a reset, so the
    /// cap triangles use the profile indices unchanged.
    /// </summary>
    void CreateFront(float girth = 1f, float twist = 0f)
    {
        bool createFront = true;
        // Two copies when sides are built: cap vertices with front UVs, then side vertices with
        // side UVs.
        int sidesCount = createFront && createSides ? 2 : 1;

        ShapeFace shapeFace = new ShapeFace();
        shapeFace.index = _shapeFaces.Count;
        shapeFace.shapeMesh = this;
        shapeFace.transform = faces[_shapeFaces.Count];
        shapeFace.vertexIndexStart = _vertIndex;
        shapeFace.vertexIndexCount = _shape.verts.Length * sidesCount;
        shapeFace.trisIndexStart = _trisIndex;
        shapeFace.trisIndexCount = _shape.tris.Length;
        shapeFace.girth = girth;
        shapeFace.twist = twist;
        _shapeFaces.Add(shapeFace);

        if (createFront)
        {
            _verts.InsertRange(_vertIndex, _shape.verts);
            _normals.InsertRange(_vertIndex, _shape.verts);
            _colors.InsertRange(_vertIndex, _shape.colors);
            _uvs.InsertRange(_vertIndex, _shape.GetUVs());
        }

        if (createSides)
        {
            _verts.InsertRange(_vertIndex, _shape.verts);
            _normals.InsertRange(_vertIndex, _shape.normals);
            _colors.InsertRange(_vertIndex, _shape.colors);
            _uvs.InsertRange(_vertIndex, _shape.GetUVs());
        }

        // worldToLocal times localToWorld of the same transform is identity, so vertices keep
        // their profile coordinates and the bone weights place them.
        Matrix4x4 trs = transform.worldToLocalMatrix * transform.localToWorldMatrix;

        Bounds blueprintBounds = _foodBlueprint.GetDisplayMeshBounds();

        Vector3 boundsMin = blueprintBounds.min;
        Vector3 boundsSize = blueprintBounds.size;

        Bounds shapeBounds = _shape.bounds;
        // Maps girth 0.5..1.5 onto 0.5..1, so girth 1 gives 0.75. Valid UVs are pulled toward 0.5
        // by this factor, so a thinner piece shows more of the centre of the front texture.
        float girthLerp = Mathf.Clamp01(girth - 0.5f) * 0.5f + 0.5f;
        // Without valid UVs, the bounds grow by 1/girthLerp around their centre for the same
        // effect.
        shapeBounds.size /= girthLerp;
        Vector3 shapeBoundsMin = shapeBounds.min;
        Vector3 shapeBoundsSize = shapeBounds.size;

        bool isPeeled = _foodInstance != null ? !_foodInstance.hasSkin : _isPeeled;
        Vector2 peeledOffset = _foodBlueprint.FrontOffset;
        Vector2 peeledOffsetSize = _foodBlueprint.FrontOffsetSize;
        // z of 0.2 is the fixed u of the front's side ring.
        Vector3 uv = new Vector3(0f, 0f, 0.2f);
        for (int i = 0; i < _shape.points.Length; i++)
        {
            _verts[_vertIndex + i] = trs.MultiplyPoint3x4(_shape.verts[i]);
            AddBoneWeightForBone(0);
            if (createFront)
            {
                if(createSides)
                {
                    _verts[_vertIndex + i + _shape.points.Length] = _verts[_vertIndex + i];
                    AddBoneWeightForBone(0);
                }

                _normals[_vertIndex + i] = Vector3.forward;
            }

            if (_shape.hasValidUVs)
            {
                uv.x = (_shape.uvs[i].x - 0.5f) * girthLerp + 0.5f;
                uv.y = (_shape.uvs[i].y - 0.5f) * girthLerp + 0.5f;
            }
            else
            {
                uv.x = (_shape.verts[i].x - shapeBoundsMin.x) / shapeBoundsSize.x;
                uv.y = (_shape.verts[i].y - shapeBoundsMin.y) / shapeBoundsSize.y;
            }

            int offsetIndex = 0;
            if (createFront)
            {
                Vector2 offset = _foodBlueprint.FrontOffset;
                Vector2 size = _foodBlueprint.FrontOffsetSize;
                _uvs[_vertIndex + i] = new Vector2(offset.x + size.x * uv.x, offset.y + size.y * uv.y);
                offsetIndex += _shape.points.Length;
            }

            if (createSides)
            {
                peeledOffset = isPeeled ? _foodBlueprint.PeeledOffset : _foodBlueprint.SidewaysInsideOffset;
                peeledOffsetSize = isPeeled ? _foodBlueprint.PeeledOffsetSize : _foodBlueprint.SidewaysInsideOffsetSize;

                Vector2 offset = peeledOffset;
                Vector2 size = peeledOffsetSize;

                if (_shape.hasValidUVs)
                {
                    uv.y = _shape.uvs[i].z;
                }
                _uvs[_vertIndex + i + offsetIndex] = new Vector2(offset.x + size.x * uv.z, offset.y + size.y * uv.y);
            }
        }

        // Hollow pieces leave the caps open; GetBakedMesh puts them into the inside mesh.
        if (!_isHollowObject)
        {
            _tris.AddRange(_shape.tris);
            _trisIndex += _shape.tris.Length;
        }
        _vertIndex += _shape.verts.Length * sidesCount;
    }

    void AddBoneWeightForBone(int boneIndex)
    {
        _boneWeights.Add(GetBoneWeight(boneIndex));
    }

    /// <summary>
    /// Adds the back cap at the end of the vertex lists, weighted to the newest ring's bone. Its
    /// normals face back and its triangles are wound in reverse so it faces the opposite way.
    /// </summary>
    void CreateBack(float girth = 1f, float twist = 0f)
    {
        _verts.InsertRange(_vertIndex, _shape.verts);
        _normals.InsertRange(_vertIndex, _shape.normals);
        _colors.InsertRange(_vertIndex, _shape.colors);
        _uvs.InsertRange(_vertIndex, _shape.GetUVs());

        Matrix4x4 trs = transform.worldToLocalMatrix * transform.localToWorldMatrix;

        Bounds blueprintBounds = _foodBlueprint.GetDisplayMeshBounds();

        Vector3 boundsMin = blueprintBounds.min;
        Vector3 boundsSize = blueprintBounds.size;

        Bounds shapeBounds = _shape.bounds;
        float girthLerp = Mathf.Clamp01(girth - 0.5f) * 0.5f + 0.5f;
        shapeBounds.size /= girthLerp;
        Vector3 shapeBoundsMin = shapeBounds.min;
        Vector3 shapeBoundsSize = shapeBounds.size;

        Vector3 uv = new Vector3(0f, 0f, 0.2f);
        for (int i = 0; i < _shape.points.Length; i++)
        {
            _verts[_vertIndex + i] = trs.MultiplyPoint3x4(_shape.verts[i]);
            _normals[_vertIndex + i] = Vector3.back;
            AddBoneWeightForBone(_shapeFaces.Count - 1);

            if (_shape.hasValidUVs)
            {
                uv.x = (_shape.uvs[i].x - 0.5f) * girthLerp + 0.5f;
                uv.y = (_shape.uvs[i].y - 0.5f) * girthLerp + 0.5f;
            }
            else
            {
                uv.x = (_shape.verts[i].x - shapeBoundsMin.x) / shapeBoundsSize.x;
                uv.y = (_shape.verts[i].y - shapeBoundsMin.y) / shapeBoundsSize.y;
            }

            uv.x = Mathf.Clamp01(uv.x);
            uv.y = Mathf.Clamp01(uv.y);

            Vector2 offset = _foodBlueprint.FrontOffset;
            Vector2 size = _foodBlueprint.FrontOffsetSize;

            _uvs[_vertIndex + i] = new Vector2(offset.x + size.x * uv.x, offset.y + size.y * uv.y);
        }

        if (!_isHollowObject)
        {
            for (int i = 0; i < _shape.tris.Length; i += 3)
            {
                // The order 0, 2, 1 flips each triangle.
                _tris.Add(_vertIndex + _shape.tris[i]);
                _tris.Add(_vertIndex + _shape.tris[i + 2]);
                _tris.Add(_vertIndex + _shape.tris[i + 1]);
            }

            _trisIndex += _shape.tris.Length;
        }

        _meshDirtyFlags |= _trisDirtyFlag | _vertsDirtyFlag | _uvsDirtyFlag | _normalsDirtyFlag | _boneWeightsDirtyFlag;
        _vertIndex += _shape.verts.Length;
    }

    /// <summary>
    /// Appends a ring for the next bone and, with createSides, stitches it to the previous ring
    /// with two triangles per profile edge. It does nothing once every bone has a ring.
    /// </summary>
    void CreateSide(float girth = 1f, float twist = 0f)
    {
        if (faces.Length <= _shapeFaces.Count)
            return;

        ShapeFace shapeFace = new ShapeFace();
        shapeFace.index = _shapeFaces.Count;
        shapeFace.shapeMesh = this;
        shapeFace.transform = faces[_shapeFaces.Count];
        shapeFace.vertexIndexStart = _vertIndex;
        shapeFace.vertexIndexCount = createSides ? _shape.verts.Length : 0;
        shapeFace.trisIndexStart = _trisIndex;
        shapeFace.trisIndexCount = createSides ? _shape.points.Length * 2 * 3 : 0;
        shapeFace.girth = girth;
        shapeFace.twist = twist;
        _shapeFaces.Add(shapeFace);

        if (!createSides)
            return;

        _verts.InsertRange(_vertIndex, _shape.verts);
        _normals.InsertRange(_vertIndex, _shape.normals);
        _colors.InsertRange(_vertIndex, _shape.colors);
        _uvs.InsertRange(_vertIndex, _shape.GetUVs());

        Matrix4x4 trs = transform.worldToLocalMatrix * transform.localToWorldMatrix;

        Bounds blueprintBounds = _foodBlueprint.GetDisplayMeshBounds();

        Vector3 boundsMin = blueprintBounds.min;
        Vector3 boundsSize = blueprintBounds.size;

        Bounds shapeBounds = _shape.bounds;
        float girthLerp = Mathf.Clamp01(girth - 0.5f) * 0.5f + 0.5f;
        shapeBounds.size /= girthLerp;
        Vector3 shapeBoundsMin = shapeBounds.min;
        Vector3 shapeBoundsSize = shapeBounds.size;

        Vector3 uv = new Vector3();
        for (int i = 0; i < _shape.points.Length; i++)
        {
            _verts[_vertIndex + i] = trs.MultiplyPoint3x4(_shape.verts[i]);
            AddBoneWeightForBone(_shapeFaces.Count - 1);
            if (_shape.hasValidUVs)
            {
                uv.y = _shape.uvs[i].z;
            }
            else
            {
                uv.x = (_shape.verts[i].x - shapeBoundsMin.x) / shapeBoundsSize.x;
                uv.y = (_shape.verts[i].y - shapeBoundsMin.y) / shapeBoundsSize.y;
            }

            // Provisional u; RecomputeUV rewrites it when the ring is next offset.
            uv.z = _verts[_vertIndex + i].z / _extrudedLength;

            Vector2 offset = _foodBlueprint.SidewaysInsideOffset;
            Vector2 size = _foodBlueprint.SidewaysInsideOffsetSize;
            _uvs[_vertIndex + i] = new Vector2(offset.x + size.x * uv.z, offset.y + size.y * uv.y);
        }
        _vertIndex += _shape.points.Length;

        // Start of the previous ring, the n vertices before this one. With n = 8 after the front
        // (cap 0-7, ring 8-15), this ring is 16-23 and shapeIndex is 8.
        int shapeIndex = _vertIndex - _shape.points.Length * 2;
        int count = _shape.points.Length;
        for (int i = 0; i < count; i++)
        {
            // Wraps the last edge back to point 0, closing the tube.
            int nextIndex = (i + 1) % _shape.points.Length;
            _tris.Add(i + count + shapeIndex);
            _tris.Add(nextIndex + shapeIndex);
            _tris.Add(i + shapeIndex);

            _tris.Add(i + count + shapeIndex);
            _tris.Add(nextIndex + count + shapeIndex);
            _tris.Add(nextIndex + shapeIndex);
            _trisIndex += 6;
        }

        _meshDirtyFlags = _vertsDirtyFlag | _trisDirtyFlag | _uvsDirtyFlag | _normalsDirtyFlag | _boneWeightsDirtyFlag;
    }

    void OnDrawGizmos()
    {

    }

    /// <summary>
    /// Target rotation for rings near the spline start on visual meshes; GetRotation blends toward
    /// it.
    /// </summary>
    Quaternion _baseRotation;

    public void SetBaseRotation(Quaternion rotation)
    {
        _baseRotation = rotation;
    }
}
