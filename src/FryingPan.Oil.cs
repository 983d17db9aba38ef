/*
 * Drives the oil layer in a frying pan each frame from the pan's tilt, the fire heat and the
 * condiment pours. A damped spring slides the oil mesh within a radius of 0.6 as the pan tilts,
 * and the slide's distance and direction set a blend shape and a rotation. The liquid amount sets
 * the mesh scale: IncreaseLiquidAmount raises a target that Tick eases toward over 0.2 s, and heat
 * evaporates it otherwise, hiding the mesh below 0.01. The oil colour, which FryingPanParticles
 * reads, also tints the bubble particles.
 */
using UnityEngine;

[System.Serializable]
public class FryingPanOil : SubComponent
{
    [Header("References")]
    public SkinnedMeshRenderer fryingPanOilRenderer;

    private Material _oilMaterial;
    private FryingPan _pan;

    [Header("Oil configuration")]
    public Color oilStartColor;
    /// <summary>
    /// Spring stiffness toward the tilt target, and velocity damping per second.
    /// </summary>
    public float oilToTarget;
    public float oilDamp;

    // Oil spring motion variables
    private Vector3 _oilOriginalPosition;
    private Quaternion _oilOriginalRotation;
    private Vector3 _oilOriginalScale;
    private Vector3 _oilSpringOffset;
    private Vector3 _oilOffsetAngleSpeed;

    // Oil color variables
    [System.NonSerialized]
    public Color oilColor;
    [System.NonSerialized]
    private Color _oilColorTarget;

    // Oil bubbles variables
    private ParticleSystem.MainModule _oilBubblesMain;
    private ParticleSystem.EmissionModule _oilBubblesEmission;
    private float _oilBubblesEmissionRate;
    private ParticleSystem.MinMaxGradient _oilBubblesColor;

    // Oil amount variables
    private float _liquidAmount;
    private float _liquidAmountTarget;
    private float _liquidInteractionTimer;

    // Oil react to condiment animation variables
    private float _oilReactToPourCondimentAnimationTime = -1f;
    private float _oilReactToPourCondimentAnimationDuration;

    /// <summary>
    /// The pan and its particle and curve holders must be set up before this runs, because their
    /// members are read here. The liquid starts at 0.02, just above the 0.01 hide threshold.
    /// </summary>
    public override void Setup()
    {
        base.Setup();

        _pan = master as FryingPan;

        // Rest pose of the oil mesh; the spring offset, rotation and scale are all applied
        // relative to it.
        _oilOriginalPosition = fryingPanOilRenderer.transform.localPosition;
        _oilOriginalRotation = fryingPanOilRenderer.transform.localRotation;
        _oilOriginalScale = fryingPanOilRenderer.transform.localScale;

        ParticleSystem panOilParticles = _pan.particles.fryingPanOilBubbleParticles;
        // The particle modules and the gradient are kept so Tick can change emission and colour
        // without looking them up again.
        _oilBubblesMain = panOilParticles.main;
        _oilBubblesEmission = panOilParticles.emission;
        _oilBubblesColor = _oilBubblesMain.startColor;
        _oilBubblesEmissionRate = _oilBubblesEmission.rateOverDistanceMultiplier;

        // Renderer.material gives this renderer its own material instance, so colour changes
        // affect this pan only.
        _oilMaterial = fryingPanOilRenderer.material;

        _oilReactToPourCondimentAnimationDuration = _pan.curves.fryingPanOilReactToPourScaleCurve.Duration();

        _oilColorTarget = oilStartColor;
        oilColor = oilStartColor;
        _liquidAmount = 0.02f;
        _liquidAmountTarget = 0;
    }

    public override void Tick()
    {
        base.Tick();

        // Calculate and apply oil spring motion
        Quaternion rotation = _pan.fryingPanGraphics.rotation;
        Vector3 panUpDirection = rotation * Vector3.up;
        float angleBetweenUpAndForward = Vector3.Angle(Vector3.forward, panUpDirection);

        float maxAngle = 5f;
        // The tilt saturates at 5 degrees. Example: an angle of 2.5 gives t 0.5, so the target
        // offset is 0.5 × 0.6 = 0.3.
        float idle = (angleBetweenUpAndForward / maxAngle);
        float t = Mathf.Min(1f, idle);

        // The pan's up vector is turned into a horizontal direction: its y becomes -z and y is
        // dropped before normalizing.
        Vector3 idealOffset = panUpDirection;
        idealOffset.z = -idealOffset.y;
        idealOffset.y = 0f;
        idealOffset = idealOffset.normalized;

        float oilPlaneRadius = 0.6f;

        float mul = 0.6f;
        Vector3 targetOffset = (idealOffset * t) * mul;

        Vector3 forceDiff = (targetOffset - _oilSpringOffset);

        // Velocity decays by dt × oilDamp, capped so it never flips sign, then accelerates toward
        // the target by oilToTarget.
        _oilOffsetAngleSpeed -= _oilOffsetAngleSpeed * Mathf.Min(1f, Game.clampedSmoothDeltaTime * oilDamp);
        _oilOffsetAngleSpeed += ((forceDiff * oilToTarget) * Game.clampedSmoothDeltaTime);

        _oilSpringOffset += (_oilOffsetAngleSpeed * Game.clampedSmoothDeltaTime);
        _oilSpringOffset.y = 0; // Make sure y is always 0

        float magnitude = _oilSpringOffset.magnitude;
        // Past the rim the offset is scaled back onto the circle, and the velocity reverses at
        // half speed so the oil bounces off the edge. Example: a magnitude of 0.9 is divided by
        // 1.5, giving 0.6.
        if (magnitude > oilPlaneRadius)
        {
            _oilSpringOffset /= (magnitude / oilPlaneRadius);
            _oilOffsetAngleSpeed = -_oilOffsetAngleSpeed * 0.5f;
        }

        Vector3 targetPosition = _oilOriginalPosition + _oilSpringOffset;

        fryingPanOilRenderer.transform.localPosition = targetPosition;

        // Calculate and apply renderer blend shape and normal
        float oilNormalT = Vector3.Distance(targetPosition, _oilOriginalPosition) / oilPlaneRadius;

        // The oil only turns toward the slide direction once the offset exceeds about 0.32
        // (squared 0.1), so tiny offsets cause no rotation.
        Vector3 dir = targetPosition - _oilOriginalPosition;
        if (dir.sqrMagnitude > 0.1f)
        {
            Quaternion oilRotationTarget = Quaternion.LookRotation(dir, Vector3.up) * Quaternion.AngleAxis(90f, Vector3.up);
            fryingPanOilRenderer.transform.localRotation = Quaternion.Slerp(fryingPanOilRenderer.transform.localRotation, oilRotationTarget, Game.deltaTime * 42f);
        }

        // Calculate and apply renderer scale
        Vector3 scale = _oilOriginalScale * _pan.curves.fryingPanLiquidToOilAmountCurve.Evaluate(_liquidAmount);

        // Bonus: Apply the react animation when the player pours condiment in the oil
        if (_oilReactToPourCondimentAnimationTime >= 0f)
        {
            _oilReactToPourCondimentAnimationTime += Game.deltaTime;
            // During a pour reaction, the react curve's vector is added on top of the amount-based
            // scale, until the curve's duration has passed.
            scale += _pan.curves.fryingPanOilReactToPourScaleCurve.EvaluateXYX(_oilReactToPourCondimentAnimationTime);
            if (_oilReactToPourCondimentAnimationTime > _oilReactToPourCondimentAnimationDuration)
            {
                _oilReactToPourCondimentAnimationTime = -1f;
            }
        }
        fryingPanOilRenderer.transform.localScale = scale;

        // The offset fraction, 0 to 1 after the rim clamp, is mapped by a curve to a blend shape
        // weight on a 0-100 scale.
        fryingPanOilRenderer.SetBlendShapeWeight(0, _pan.curves.fryingPanRotationToOilBlendShapeCurve.Evaluate(oilNormalT) * 100f);

        // Calculate and apply oil color
        oilColor = Color.Lerp(oilColor, _oilColorTarget, Game.deltaTime * 2f);
        // The colour eases toward its target by about 2 × dt per frame.
        _oilMaterial.color = oilColor;

        float heat = _pan.fryingTool.fireProperty.value;

        // Calculate and apply oil bubbles properties
        _oilBubblesEmission.rateOverDistanceMultiplier = _oilBubblesEmissionRate * _pan.curves.fryingPanFireToBubblesEmissionCurve.Evaluate(heat);
        // The bubbles range from the opaque oil colour to a version 40% darker. The gradient is a
        // struct copy, so it is assigned back to startColor.
        Color bubbleColor = oilColor;
        bubbleColor.a = 1f;
        _oilBubblesColor.colorMin = bubbleColor;
        bubbleColor *= 0.6f;
        bubbleColor.a = 1f;
        _oilBubblesColor.colorMax = bubbleColor;
        _oilBubblesMain.startColor = _oilBubblesColor;

        // Calculate oil variables
        float oldLiquidAmount = _liquidAmount;
        // For 0.2 s after a pour, the blend factor rises from 0 to 1. Example: with 0.1 s left the
        // factor is 0.5. After that the amount evaporates toward 0 at 0.1 per second times the
        // heat curve.
        if (_liquidInteractionTimer >= 0f)
        {
            _liquidInteractionTimer -= Game.deltaTime;
            _liquidAmount = Mathf.Lerp(_liquidAmount, _liquidAmountTarget, 1 - (_liquidInteractionTimer / 0.2f));
        }
        else
        {
            _liquidAmount = Mathf.MoveTowards
            (
                _liquidAmount,
                0f,
                0.1f *
                Game.deltaTime *
                _pan.curves.fryingPanFireToOilEvaporationFactorCurve.Evaluate(heat)
            );
            // The target tracks the evaporating amount, so the next pour adds 0.1 to what is left.
            _liquidAmountTarget = _liquidAmount;
        }

        // The mesh is hidden only on the frame the amount drops through 0.01.
        if (oldLiquidAmount > 0.01f && _liquidAmount <= 0.01f)
        {
            fryingPanOilRenderer.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Called per condiment hit. Each hit moves the colour target 25% toward the condiment colour
    /// and raises the amount target by 0.1, capped at 2 (20 hits from empty).
    /// </summary>
    public void IncreaseLiquidAmount(Condiment condiment)
    {
        // Turn on oil
        if (_liquidAmount < 0.01f)
        {
            fryingPanOilRenderer.gameObject.SetActive(true);
        }

        // Restarts the 0.2 s window in which Tick eases the amount toward the target.
        _liquidInteractionTimer = 0.2f;
        _oilColorTarget = Color.Lerp(_oilColorTarget, condiment.particles.color, 0.25f);
        _liquidAmountTarget += 0.1f;

        // Bonus: Start the react to pour condiment animation
        if (_oilReactToPourCondimentAnimationTime < 0f)
        {
            _oilReactToPourCondimentAnimationTime = 0f;
        }

        // A react animation already playing is not restarted by further pours.
        if (_liquidAmountTarget > 2f)
        {
            _liquidAmountTarget = 2f;
        }
    }
}
