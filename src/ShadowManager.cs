/*
 * Pools and drives fake shadow objects that follow target GameObjects. DoShadowFor takes a Shadow
 * from the pool, or builds one from the prefab, configures it and adds it to the active list.
 * LateUpdate ticks every active shadow and returns to the pool those whose target is gone or
 * inactive. Each tick places the shadow's instance under its target, optionally pinned to a plane,
 * and eases its scale toward the target's size and height. It also runs appear and disappear
 * animations, and in stencil mode draws the mesh with Graphics.DrawMesh instead of the renderer.
 * Setup resets all per-use state, because pooled shadows reuse their GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 618

public class ShadowManager : SingleBehaviour<ShadowManager>
{
    [Header("Config")]
    public bool useStencilShadows;
    /// <summary>
    /// When set, each stencil shadow is drawn twice, with the start-pass and end-pass materials,
    /// instead of once with the single stencil material.
    /// </summary>
    public bool splitStencilPasses;
    public ShadowShapeInfo[] shadowShapes;
    /// <summary>
    /// When set, every new shadow locks onto the plane at startingLockPositionY. Outside stencil
    /// mode this takes effect only when LockShadowPlane is not overridden by the stencil check.
    /// </summary>
    public bool setStartingLockPosition;
    public float startingLockPositionY;

    [Header("Refs")]
    public GameObject shadowPrefab;

    [Header("Material refs")]
    public Material defaultShadowMaterial;
    public Material shadowColorOnlyMaterial;
    public Material stencilShadowMaterial;
    public Material stencilShadowStartPassMaterial;
    public Material stencilShadowEndPassMaterial;

    /// <summary>
    /// While false, LateUpdate ticks nothing. Shadows freeze in their last pose, none return to the
    /// pool, and stencil shadows are not drawn, since their DrawMesh calls come only from Tick.
    /// </summary>
    private bool _renderShadows = true;

    private List<Shadow> _activeShadows = new List<Shadow>();
    private List<Shadow> _shadowPool = new List<Shadow>();

    void LateUpdate()
    {
        if (_renderShadows)
        {
            // The loop runs backwards so RemoveAt does not shift an unvisited element into the
            // current index.
            for (int i = _activeShadows.Count - 1; i >= 0; i--)
            {
                Shadow shadow = _activeShadows[i];
                // Tick returns false only when the target is destroyed or inactive. A shadow that
                // finishes its disappear animation is cleared by Destroy, so it returns false on
                // the following tick and is pooled one frame later.
                if (!shadow.Tick()) // Shadow end
                {
                    _shadowPool.Add(shadow);
                    _activeShadows.RemoveAt(i);
                }
            }
        }
    }

    public void ToggleShadowRendering()
    {
        _renderShadows = !_renderShadows;
    }

    public void SetForPhoto()
    {
        // Forces an extra update pass right away. It still honours the _renderShadows switch.
        this.LateUpdate();
    }

    /// <summary>
    /// Ends every running disappear animation at once by hiding and clearing those shadows. Other
    /// shadows are untouched. The cleared ones reach the pool on the next LateUpdate.
    /// </summary>
    public static void FinishFreeingAnimations()
    {
        for (int i = Instance._activeShadows.Count - 1; i >= 0; i--)
        {
            Shadow shadow = Instance._activeShadows[i];
            shadow.FinishFreeing();
        }
    }

    /// <summary>
    /// Returns null when no manager instance exists. The bounds argument becomes the shadow's
    /// initial local scale. Setup runs first, so the direction, mesh, plane lock and material set
    /// afterwards override its defaults.
    /// </summary>
    public static Shadow DoShadowFor(GameObject go, Vector3 bounds, int shadowDirection = 1, ShadowShapeEnum shadowType = ShadowShapeEnum.None)
    {
        ShadowManager shadowManager = Instance;
        if (shadowManager != null)
        {
            Shadow shadow = shadowManager.GetShadow();
            shadow.Setup(go, bounds);

            shadow.SetShadowDirection(shadowDirection);
            if (shadowType != ShadowShapeEnum.None)
            {
                // None keeps the prefab mesh that Setup restored. A shape with no matching entry
                // sets a null mesh.
                shadow.SetMesh(GetShadowMesh(shadowType));
            }

            if (shadowManager.setStartingLockPosition)
            {
                shadow.LockShadowPlane(shadowManager.startingLockPositionY);
            }

            // SetMaterial ignores null, so an unassigned default material leaves the prefab's own
            // material in place.
            shadow.SetMaterial(shadowManager.defaultShadowMaterial);

            shadowManager._activeShadows.Add(shadow);
            return shadow;
        }
        return null;
    }

    public static Mesh GetShadowMesh(ShadowShapeEnum shadowShape)
    {
        // Linear search: with duplicate entries the first match wins, and null is returned when
        // none match.
        foreach (ShadowShapeInfo shadowShapeInfo in Instance.shadowShapes)
        {
            if (shadowShapeInfo.shadowShape == shadowShape)
            {
                return shadowShapeInfo.mesh;
            }
        }
        return null;
    }

    private Shadow GetShadow()
    {
        Shadow shadow;
        if (_shadowPool.Count > 0)
        {
            // Taking the last element keeps RemoveAt cheap, since nothing has to shift.
            shadow = _shadowPool[_shadowPool.Count - 1];
            _shadowPool.RemoveAt(_shadowPool.Count - 1);
        }
        else
        {
            shadow = new Shadow();
        }
        return shadow;
    }

    /// <summary>
    /// One reusable shadow instance. Its public methods configure it after Setup, and Tick updates
    /// and draws it once per frame while it is active.
    /// </summary>
    public class Shadow
    {
        public GameObject target;
        public GameObject shadow;
        public Transform transform;

        [System.NonSerialized]
        public bool keepScale;
        [System.NonSerialized]
        public bool setShadowScale;

        private ShadowManager _shadowManager;
        private Mesh _mesh;
        private Renderer _shadowRenderer;
        private MeshFilter _shadowMeshFilter;
        /// <summary>
        /// When set, the combined world bounds of these renderers drive the shadow's footprint
        /// instead of the fixed scale.
        /// </summary>
        private Renderer[] _targetRenderer;
        private Vector3 _targetRendererScaleCorrection;
        [System.NonSerialized]
        public bool useMainShadowRendering = true;
        private Material _defaultMaterial;

        private float _shadowScaleFactor = 1f;
        private Vector3 _shadowScale;
        private Vector3 _shadowOffset;

        private Vector3 _shadowAppearStartPosition;
        private bool _animateShadowAppearPosition;

        private float _shadowAppearDuration = 0.3f;
        private float _destroyDisappearSpeed = 20f;
        private float _destroyDisappearScaleFactor = 1f;

        /// <summary>
        /// The plane coordinate along the shadow axis, used while _isLockingShadowPlane is true.
        /// </summary>
        private float _shadowYPlane = -1f;
        private float _shadowPlaneSign = 1f;
        private float _shadowPlaneLength = 0.1f;
        /// <summary>
        /// A value of -1 means no appear animation is running.
        /// </summary>
        private float _shadowAppearAnimationTime = -1f;
        private bool _isFreeing;

        private int _shadowDirection = 1; // Descriptor of which axis will be considered as the "up" for the shadow
        private Vector3 _destroyTarget;
        [System.NonSerialized]
        public float yRotationFactor = 0.3f;

        private Vector3 _lastActivePosition;


        // General shadow config
        private bool _isLockingShadowPlane;
        private bool _followRotation;
        private bool _lookY;

        // Stencil shadow config
        private float _shadowPlaneOffset;
        private float _shadowStartSizeFactor;
        private bool _useCustomShadowPlane;
        private Transform _shadowPlane;

        private AnimationCurve _appearOffsetCurve;
        private AnimationCurve _appearScaleCurve;

        /// <summary>
        /// Requires ShadowManager.Instance. The constructor caches the renderer, mesh filter,
        /// default material and mesh so Setup can restore them, and it starts inactive. In stencil
        /// mode the renderer is disabled because Tick draws the mesh instead.
        /// </summary>
        public Shadow()
        {
            _shadowManager = ShadowManager.Instance;
            shadow = Instantiate(_shadowManager.shadowPrefab);
            transform = shadow.transform;
            shadow.transform.parent = _shadowManager.transform;
            _shadowRenderer = shadow.GetComponent<MeshRenderer>();
            _shadowMeshFilter = shadow.GetComponent<MeshFilter>();
            _defaultMaterial = _shadowRenderer.sharedMaterial;
            _targetRendererScaleCorrection = Vector3.one;

            _mesh = _shadowMeshFilter.sharedMesh;

            shadow.gameObject.SetActive(false);

            if (_shadowManager.useStencilShadows)
            {
                _shadowRenderer.enabled = false;
            }
        }

        /// <summary>
        /// A null argument collects every renderer under the target, so this must run after Setup
        /// assigns the target. Setup clears the list again.
        /// </summary>
        public void FollowRendererBounds(Renderer[] renderers = null)
        {
            _targetRenderer = renderers;
            if (_targetRenderer == null)
            {
                _targetRenderer = target.GetComponentsInChildren<Renderer>();
            }
        }

        public void SetRendererBoundsScaleCorrection(Vector3 scaleCorrection)
        {
            _targetRendererScaleCorrection = scaleCorrection;
        }

        /// <summary>
        /// The default zero start position disables the position animation, because its
        /// sqrMagnitude is 0. A start size factor of 0 grows the footprint from nothing.
        /// </summary>
        public void AnimateShadowAppear(Vector3 appearShadowStartPosition = new Vector3(), float appearDuration = 0.3f, float shadowStartSizeFactor = 0f, AnimationCurve positionCurve = null, AnimationCurve scaleCurve = null)
        {
            _shadowAppearAnimationTime = 0f;
            _shadowAppearDuration = appearDuration;
            _shadowStartSizeFactor = shadowStartSizeFactor;
            _shadowAppearStartPosition = appearShadowStartPosition;
            _animateShadowAppearPosition = _shadowAppearStartPosition.sqrMagnitude > 0;

            _appearOffsetCurve = positionCurve;
            _appearScaleCurve = scaleCurve;
        }

        private string GetTransformFullPath(GameObject gameObject, string name)
        {
            if (gameObject.transform.parent != null)
            {
                return GetTransformFullPath(gameObject.transform.parent.gameObject, name) + ">" + gameObject.name;
            }
            else
            {
                return  gameObject.name;
            }
        }

        /// <summary>
        /// Resets every per-use field so a pooled shadow carries nothing over from its previous
        /// target. LockShadowConfiguration with no arguments restores plane sign 1, offset 0 and
        /// disappear length 0.1.
        /// </summary>
        public void Setup(GameObject target, Vector3 scale)
        {
            _targetRenderer = null;
            _shadowDirection = 1;
            _followRotation = false;
            _lookY = true;
            _destroyDisappearScaleFactor = 1f;
            yRotationFactor = 0.3f;

            useMainShadowRendering = true;
            _shadowRenderer.enabled = !_shadowManager.useStencilShadows;
            keepScale = false;
            setShadowScale = false;
            shadow.gameObject.SetActive(true);
            transform.localScale = scale;
            this.target = target;
            _shadowScale = scale;
            _shadowOffset = Vector3.zero;
            _shadowScaleFactor = 1f;
            _useCustomShadowPlane = false;
            _shadowPlane = null;

            LockShadowConfiguration();

            _targetRendererScaleCorrection = Vector3.one;
            SetMesh(_mesh);
            _shadowRenderer.sharedMaterial = _defaultMaterial;
            _shadowYPlane = -1f;
            _isLockingShadowPlane = false;
            _isFreeing = false;
        }

        /// <summary>
        /// In stencil mode the lock is ignored unless forceLocking is true.
        /// </summary>
        public void LockShadowPlane(float plane, bool forceLocking = false)
        {
            if (!_shadowManager.useStencilShadows || forceLocking)
            {
                _shadowYPlane = plane;
                _isLockingShadowPlane = true;
            }
        }

        public void SetDynamicShadowPlane(Transform transform)
        {
            _useCustomShadowPlane = true;
            _shadowPlane = transform;
        }

        public void LockShadowConfiguration(float planeSign = 1f, float planeOffset = 0f, float planeDisappearLength = 0.1f)
        {
            _shadowPlaneSign = planeSign;
            _shadowPlaneOffset = planeOffset;
            _shadowPlaneLength = planeDisappearLength;
        }

        public void SetShadowScale(Vector3 shadowScale)
        {
            _shadowScale = shadowScale;
            transform.localScale = _shadowScale;
        }

        public void SetShadowDirection(int direction)
        {
            _shadowDirection = direction;
        }

        /// <summary>
        /// Opts this shadow out of the manager's DrawMesh pass until the next Setup. The argument
        /// only toggles its own renderer.
        /// </summary>
        public void EnableStencil(bool stencil)
        {
            useMainShadowRendering = false;
            _shadowRenderer.enabled = !stencil;
        }

        public void FollowRotation(bool followRotation = true, bool lookY = true)
        {
            _followRotation = followRotation;
            _lookY = lookY;
        }

        public Vector3 GetDestroyTarget()
        {
            return _destroyTarget;
        }

        public void SetDestroyTarget(Vector3 target)
        {
            _destroyTarget = target;
        }

        public bool Tick()
        {
            if (_isFreeing)
            {
                // Lerp closes the fraction deltaTime × speed of the remaining distance each frame,
                // clamped to 1. At 60 fps with speed 20 that is about a third per frame.
                transform.position = Vector3.Lerp(transform.position, _destroyTarget, Game.deltaTime * _destroyDisappearSpeed);
                Vector3 localScale = Vector3.Lerp(transform.localScale, Vector3.zero, Game.deltaTime * _destroyDisappearSpeed * _destroyDisappearScaleFactor);
                transform.localScale = localScale;
                // The scale is treated as gone at sqrMagnitude 0.01; for a uniform scale that is
                // about 0.058 per axis.
                if (localScale.sqrMagnitude <= 0.01f)
                {
                    Destroy();
                }
            }
            else
            {
                // Unity's null check also catches a destroyed target. Returning false makes
                // LateUpdate pool the shadow.
                if (target == null || !target.activeSelf)
                {
                    target = null;
                    shadow.gameObject.SetActive(false);
                    return false;
                }

                Vector3 position = target.transform.position;
                // _shadowDirection indexes the axis treated as up: 0 is x, 1 is y and 2 is z.
                float yPosOriginal = position[_shadowDirection];
                float distanceToGround = yPosOriginal;
                if (_shadowManager.useStencilShadows)
                {
                    if (!setShadowScale)
                    {
                        // In stencil mode the start is lowered by 40% of the shadow's scale on
                        // that axis, unless setShadowScale is set.
                        position[_shadowDirection] -= _shadowScale[_shadowDirection] * .4f; // corrective scale
                    }

                    position[_shadowDirection] += _shadowOffset[_shadowDirection];
                    // Updated so the height-based scale factor below is measured from the
                    // corrected position.
                    yPosOriginal = position[_shadowDirection];
                }

                float shadowLockMultiplier = 1;
                if (_isLockingShadowPlane)
                {
                    // Lerp clamps its t. With plane 0, sign 1, offset 0 and length 0.1, a target
                    // at 0.5 gives t = -5, so the multiplier is 1. A target at -0.05 gives 0.5,
                    // and one at -0.1 or lower gives 0, fading the shadow as it sinks past the
                    // plane.
                    shadowLockMultiplier = Mathf.Lerp(1, 0, _shadowPlaneSign * (_shadowYPlane - (distanceToGround + _shadowPlaneOffset))/_shadowPlaneLength);
                    if (_useCustomShadowPlane && _shadowPlane != null)
                    {
                        // A custom plane transform, when present, overrides the fixed plane value.
                        position[_shadowDirection] = _shadowPlane.position[_shadowDirection];
                    }
                    else
                    {
                        position[_shadowDirection] = _shadowYPlane;
                    }

                    // The offset is added on every axis after the snap to the plane.
                    position += _shadowOffset;
                }

                transform.position = position;

                Vector3 currentShadowScale = transform.localScale;
                Vector3 perfectShadowScale = _shadowScale;
                if (_targetRenderer!= null && _targetRenderer.Length > 0)
                {
                    Bounds r_bounds = _targetRenderer[0].bounds;
                    for (int i = 1; i < _targetRenderer.Length; i++)
                    {
                        r_bounds.Encapsulate(_targetRenderer[i].bounds);
                    }
                    // Only the footprint follows the bounds: the up-axis component is reset to the
                    // current scale on the next lines.
                    perfectShadowScale      = r_bounds.size;
                    perfectShadowScale      = Vector3.Scale(perfectShadowScale, _targetRendererScaleCorrection);
                    perfectShadowScale[_shadowDirection] = currentShadowScale[_shadowDirection];
                }

                
                // With height h = yPosOriginal - position on the axis, t = (h - 1) / 2. For h of 1
                // or less the factor is 1, for h = 2 it is 0.55, and for h of 3 or more it is 0.1.
                // Without a plane lock, h is 0, so the factor is 1.
                float scaleFactor = Mathf.Lerp(1f, 0.1f, (yPosOriginal - position[_shadowDirection] - 1) / 2);
                float currentYScale = currentShadowScale[_shadowDirection];
                // Eases toward the target scale, covering about a sixth of the gap per frame at 60
                // fps.
                Vector3 scale = Vector3.Lerp(currentShadowScale, perfectShadowScale * (scaleFactor * shadowLockMultiplier * _shadowScaleFactor), Time.deltaTime * 10);
				
                if (_shadowManager.useStencilShadows)
                {
                    if (_followRotation && _shadowDirection == 1)
                    {
                        // Following rotation on y: an explicitly set scale is kept, keepScale
                        // forces 1, and otherwise the x scale is copied. Any other case keeps the
                        // previous up-axis scale un-eased.
                        scale[_shadowDirection] = setShadowScale ? scale[_shadowDirection] : keepScale ? 1f : scale.x;
                    }
                    else
                    {
                        scale[_shadowDirection] = currentYScale;
                    }
                }

                if (_shadowAppearAnimationTime >= 0f)
                {
                    _shadowAppearAnimationTime += Time.deltaTime;
                    // Example: a duration of 0.3 s at 0.15 s elapsed gives progress 0.5.
                    float progressDelta = _shadowAppearAnimationTime/_shadowAppearDuration;
                    bool animationFinished = progressDelta >= 1f;
                    if (animationFinished)
                    {
                        progressDelta = 1f;
                    }

                    float evaluatedProgressDelta = progressDelta;
                    if (_appearOffsetCurve != null)
                    {
                        evaluatedProgressDelta = _appearOffsetCurve.Evaluate(progressDelta);
                    }

                    float scaleProgress = progressDelta;
                    if (_appearScaleCurve != null)
                    {
                        scaleProgress = _appearScaleCurve.Evaluate(scaleProgress);
                    }

                    // LerpUnclamped allows curve overshoot. A start factor of 0 at progress 0.5
                    // gives half the footprint.
                    float scaleMultiplier = Mathf.LerpUnclamped(_shadowStartSizeFactor, 1f, scaleProgress);

                    // The footprint axes for a y-up shadow are x and z. Any other direction scales
                    // x and y.
                    if (_shadowDirection == 1)
                    {
                        scale.x *= scaleMultiplier;
                        scale.z *= scaleMultiplier;
                    }
                    else
                    {
                        scale.x *= scaleMultiplier;
                        scale.y *= scaleMultiplier;
                    }
                    
                    

                    if (_animateShadowAppearPosition)
                    {
                        // Blends from the start position toward this frame's computed position.
                        transform.position = Vector3.LerpUnclamped(_shadowAppearStartPosition, transform.position, evaluatedProgressDelta);
                    }

                    if (animationFinished)
                    {
                        _shadowAppearAnimationTime = -1;
                    }
                }

                // A scale that fails the IsNan check is not applied, so the previous scale stays.
                if (!scale.IsNan())
                {
                    transform.localScale = scale;
                }

                if (_followRotation)
                {
                    UpdateRotation(target.transform);
                }
            }

            // Graphics.DrawMesh draws only for the current frame, so it must be called on every
            // tick, including while the shadow is freeing.
            if (useMainShadowRendering && _shadowManager.useStencilShadows)
            {
                Mesh mesh = _shadowMeshFilter.sharedMesh;
                Matrix4x4 transformMatrix = transform.localToWorldMatrix;
                if (_shadowManager.splitStencilPasses)
                {
                    Graphics.DrawMesh(mesh, transformMatrix, _shadowManager.stencilShadowStartPassMaterial, shadow.layer);
                    Graphics.DrawMesh(mesh, transformMatrix, _shadowManager.stencilShadowEndPassMaterial, shadow.layer);
                }
                else
                {
                    Graphics.DrawMesh(mesh, transformMatrix, _shadowManager.stencilShadowMaterial, shadow.layer);
                }
            }

            return true;
        }

        public void FinishFreeing()
        {
            if (_isFreeing)
            {
                Destroy();
            }
        }

        public bool IsFreeing()
        {
            return _isFreeing;
        }

        /// <summary>
        /// Only hides and clears the shadow. It stays in the active list until the next LateUpdate
        /// tick returns false.
        /// </summary>
        public void Destroy()
        {
            shadow.gameObject.SetActive(false);
            target = null;
            _isFreeing = false;
        }

        /// <summary>
        /// Starts the disappearance: from now on Tick moves toward the current position plus the
        /// offset and shrinks, instead of following the target.
        /// </summary>
        public void DestroyWithAnimation(Vector3 destroyTargetOffset = new Vector3(), float destroyDisappearSpeed = 20f, float destroyDisappearScaleSpeedFactor = 1f)
        {
            if (transform != null)
            {
                _lastActivePosition = transform.position;
                _destroyTarget = transform.position + destroyTargetOffset;
                _destroyDisappearSpeed = destroyDisappearSpeed;
                _destroyDisappearScaleFactor = destroyDisappearScaleSpeedFactor;
            }
            _isFreeing = true;
        }

        public void SetMaterial(Material material)
        {
            if (material != null)
            {
                _shadowRenderer.sharedMaterial = material;
            }
        }

        public void SetMesh(Mesh mesh)
        {
            _shadowMeshFilter.sharedMesh = mesh;
        }

        public void SetShadowOffset(Vector3 shadowOffset)
        {
            _shadowOffset = shadowOffset;
        }

        public void SetShadowScaleFactor(float factor)
        {
            _shadowScaleFactor = factor;
        }

        /// <summary>
        /// Zeroes the x and z footprint but keeps y, so later ticks ease the shadow back up from
        /// nothing.
        /// </summary>
        public void ResetScale()
        {
            Vector3 localScale = transform.localScale;
            localScale.x *= 0;
            localScale.z *= 0;
            transform.localScale = localScale;
        }

        /// <summary>
        /// With _lookY set, forward is flattened to the horizontal and the x of up is scaled by
        /// yRotationFactor (default 0.3), which damps sideways tilt.
        /// </summary>
        public void UpdateRotation(Transform target)
        {
            Vector3 forward = target.forward;
            Vector3 up = target.up;
            if (_lookY)
            {
                forward.y = 0;
                up.x *= yRotationFactor;
            }
            transform.rotation = Quaternion.LookRotation(forward, up);
        }
    }
}
