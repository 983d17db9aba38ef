/*
 * Controls per-frame visibility of a character's eye and mouth renderers and a few prop effects.
 * Setup fills each CullingRenderer's threshold and back-link, and CullingRenderer reads
 * trackingTransform and trackingAxis through that link, so Setup must run before LateTick.
 * LateTick shows or hides each part by its position along the tracking axis, then drives the phone
 * halo tint and its one-shot sound. Chopstick sets are toggled on request, and an optional watch
 * is attached once in Setup.
 */
using UnityEngine;
using System;

[Serializable]
public class CharacterRenderer : CharacterSubComponent 
{
    public enum CullinType
    {
        None,
        Eye,
        Mouth
    }
    public enum CullingAxis
    {
        X,
        Y,
        Z
    }
    /// <summary>
    /// One culled part: its renderer, the transform whose position decides visibility, and a
    /// per-part offset added to that position before the comparison.
    /// </summary>
    [Serializable]
    public class CullingRenderer
    {
        [NonSerialized]
        public CharacterRenderer characterRenderer;
        public Renderer renderer;
        public Transform baseTransform;
        public CullinType cullingType;
        public float cullingOffset;
        /// <summary>
        /// Filled by Setup: eyeLimit for Eye parts and mouthLimit for any other type, None
        /// included.
        /// </summary>
        [NonSerialized]
        public float cullingValue;
        [NonSerialized]
        public CullingAxis axis = CullingAxis.Z;

        public CullingRenderer(Renderer renderer)
        {
            this.renderer = renderer;
        }

        /// <summary>
        /// For a skinned mesh, picks the bone with the largest single weight among all vertices'
        /// four influences, keeping the first one seen on ties. Example: bone 3 at 0.7 in one
        /// vertex and bone 5 at 0.9 in another selects bone 5. Any other renderer uses its own
        /// transform.
        /// </summary>
        public void UpdateBaseTransform(Renderer renderer)
        {
            var sr = renderer as SkinnedMeshRenderer;
            if (sr != null)
            {
                Mesh m = sr.sharedMesh;
                Transform[] bones = sr.bones;
                BoneWeight[] weights = m.boneWeights;
                float bestWeight = 0;
                int bestIndex = -1;
                for (int i = 0; i < weights.Length; i++) {
                    var bw = weights[i];
                    if (bw.weight0 > bestWeight) {
                        bestWeight = bw.weight0;
                        bestIndex = bw.boneIndex0;
                    }
                    if (bw.weight1 > bestWeight) {
                        bestWeight = bw.weight1;
                        bestIndex = bw.boneIndex1;
                    }
                    if (bw.weight2 > bestWeight) {
                        bestWeight = bw.weight2;
                        bestIndex = bw.boneIndex2;
                    }
                    if (bw.weight3 > bestWeight) {
                        bestWeight = bw.weight3;
                        bestIndex = bw.boneIndex3;
                    }
                }
                baseTransform = bones[bestIndex];    
            }
            else
            {
                baseTransform = renderer.transform;
            }
        }
        /// <summary>
        /// The axis enum casts to a Vector3 index (X=0, Y=1, Z=2). With a tracking transform the
        /// position is measured in that transform's local space; otherwise
        /// baseTransform.localPosition, relative to its parent, is used.
        /// </summary>
        public void UpdateCulling()
        {
            float pos;
            if (characterRenderer.trackingTransform != null)
            {
                pos = characterRenderer.trackingTransform.InverseTransformPoint(baseTransform.position)[((int)characterRenderer.trackingAxis)];
            }
            else
            {
                pos = baseTransform.localPosition[((int)characterRenderer.trackingAxis)];
            }
            pos += cullingOffset;
            // Visible only when strictly above the threshold: a local value of 0.02 plus an offset
            // of 0.01 gives 0.03, which beats a threshold of 0.025, while exactly 0.025 would hide
            // the part.
            bool vis = pos > cullingValue;
            if (vis != renderer.enabled)
            {
                renderer.enabled = vis;
            }
        }
    }

    [Header("Apply culling")]
    public bool applyCulling = true;
    [Header("Limits")]
    public float eyeLimit;
    public float mouthLimit;
    [Header("Transform to fix translation of head")]
    public bool useTrackingTransform;
    public Transform trackingTransform;
    public CullingAxis trackingAxis;
    [Header("Culling renderers")]
    public CullingRenderer[] cullingRenderers;
    [Header("ChopSticks renderers")]
    public Renderer[] chopsticksRenderer;
    [Header("Character A special")]
    public GameObject watchPrefab;
    public Transform watchPivot;
    public Vector3 watchOffset;
    public Vector3 watchRotation;
    public Vector3 watchScale;
    [Header("Character C special")]
    public Renderer phoneHalo;
    public Transform phoneHaloLocator;
    public Renderer[] breastpocketChopsticksRenderers;

    private int _phoneHaloTintId;
    private MaterialPropertyBlock _phoneHaloPropertyBlock;

    /// <summary>
    /// Both flags start true so that Setup's SetChopSticksRenderer(false) passes the change check
    /// and really hides the chopsticks; by the same rule a first breast-pocket call with true does
    /// nothing.
    /// </summary>
    private bool _chopstickActive = true;
    private bool _breastpocketChopstickActive = true;
    private bool _didPlayPhoneSound;

    public override void Setup()
    {
        base.Setup();
        if (cullingRenderers != null)
        {
            for (int i = 0; i < cullingRenderers.Length; i++)
            {
                CullingRenderer cr = cullingRenderers[i];
                cr.cullingValue = cr.cullingType == CullinType.Eye ? eyeLimit : mouthLimit;
                cr.axis = CullingAxis.Z;
                // Required, because UpdateCulling reads trackingTransform and trackingAxis through
                // this link.
                cr.characterRenderer = this;
            }
        }
        SetChopSticksRenderer(false);
        // Created once here and reused by LateTick every frame.
        _phoneHaloTintId = Shader.PropertyToID("_Tint");
        _phoneHaloPropertyBlock = new MaterialPropertyBlock();

        // instantiate and setup worch
        if (watchPivot != null && watchPrefab != null)
        {
            // Parented to watchPivot, so the offset, the Euler rotation in degrees and the scale
            // below are all local to the pivot.
            var watch = UnityEngine.Object.Instantiate(watchPrefab, watchPivot);
            watch.transform.localPosition = watchOffset;
            watch.transform.localRotation = Quaternion.Euler(watchRotation);
            watch.transform.localScale = watchScale;
        }
    }

    public override void LateTick()
    {
        base.LateTick();
        if (cullingRenderers != null && applyCulling)
        {
            for (int i = 0; i < cullingRenderers.Length; i++)
            {
                var cr = cullingRenderers[i];
                cr.UpdateCulling();
            }
        }
        if (phoneHalo != null && phoneHaloLocator != null)
        {
            // The locator's x scale is the tint value pushed into the halo's _Tint.
            float phoneTint = phoneHaloLocator.localScale.x;
            _phoneHaloPropertyBlock.SetFloat(_phoneHaloTintId, phoneTint);
            phoneHalo.SetPropertyBlock(_phoneHaloPropertyBlock);

            // The sound plays once each time the tint rises above zero and rearms when it falls to
            // zero or below; tints 0, 0.3, 0.5, 0, 0.2 play it twice.
            if (phoneTint > 0)
            {
                if (!_didPlayPhoneSound)
                {
                    // character comes from CharacterSubComponent.Init, which must have run with a
                    // Character master.
                    character.characterAudio.PlayPhoneFX();
                    _didPlayPhoneSound = true;
                }                
            }
            else
            {
                _didPlayPhoneSound = false;
            }
        }
    }

    /// <summary>
    /// Sets both the renderer and its GameObject, skipping the loop when already in the requested
    /// state.
    /// </summary>
    public void SetChopSticksRenderer(bool enabled)
    {
        if (_chopstickActive != enabled) {
            for (int i = 0; i < chopsticksRenderer.Length; i++)
            {
                chopsticksRenderer[i].enabled = enabled;
                chopsticksRenderer[i].gameObject.SetActive(enabled);
            }
            _chopstickActive = enabled;
        }
    }

    public void SetBreastpocketChopSticksRenderer(bool enabled)
    {
        if (_breastpocketChopstickActive != enabled) {
            for (int i = 0; i < breastpocketChopsticksRenderers.Length; i++)
            {
                breastpocketChopsticksRenderers[i].enabled = enabled;
                breastpocketChopsticksRenderers[i].gameObject.SetActive(enabled);
            }
            _breastpocketChopstickActive = enabled;
        }
    }

}

/// <summary>
/// The as cast leaves character null when master is not a Character.
/// </summary>
public class CharacterSubComponent : SubComponent
{
    protected Character character;
    
    public override void Init()
    {
        base.Init();
        character = master as Character;
    }
}
