/*
 * Animates a tray plate that serves as a trash can. Each frame it opens the lid while food hovers
 * or lerps or trash mode is on, and closes it after a short delay otherwise. It layers hover
 * wobble, throw-prepare and throw curves onto the transforms captured at setup, resizes the shadow
 * to the bin, and fades between two backgrounds. Adding food starts the prepare pose, and the
 * impact starts the throw, raises a food counter and pushes colours through the inner bits. The
 * counter then falls one step every few seconds and hides bits. SetupTrayPlate must run before
 * UpdateTrayPlate, and animation timers use -1 for inactive.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

public class TrayTrashCan : TrayPlate
{
    //Graphics
    [Header("Graphics")]
    public Transform contents;
    public Transform graphics;
    public Transform bin;
    public Transform lid;
    public Transform foodTarget;
    public Transform facesPivot;
    public Transform binShadowPivot;
    public Renderer binRenderer;
    [Header("Backgrounds")]
    public Renderer trashModeBackgroundRenderer;
    public Renderer normalModeBackgroundRenderer;
    private Material _fadingMaterial;
    private Material _normalMaterial;
    public enum FaceType { None, Sleeping, Happy };
    private FaceType _faceType = FaceType.Sleeping;

    //Food Bits
    private int _foodCount;
    private float _foodCountTimer;

    [Header("Insides")]
    private ParticleSystem _throwParticles;
    private ParticleSystemRenderer _throwParticlesRenderer;
    public Transform insidesPivot;
    private Vector3 _insidesOriginalLocalPosition;
    private float _maxFoodCount = 15f;
    private int _foodCountPerBitLevel = 3;
    private float _foodCountTimerDefaultValue = 5f;

    [NonSerialized]
    private InsideBit[] _insideBits;

    private FoodManager _foodManager;

    private Vector3 _lidOriginalPosition;
    private Quaternion _lidOriginalRotation;

    private Vector3 _graphicsOriginalPosition;
    private Vector3 _graphicsOriginalScale;
    private Quaternion _graphicsOriginalRotation;

    private Vector3 _binOriginalPosition;
    private Quaternion _binOriginalRotation;
    private Vector3 _binOriginalScale;

    private float _openLidAnimationTime = -1f;
    private float _closeLidAnimationTime = -1f;
    private float _throwFoodPrepareAnimationTime = -1f;
    private float _throwFoodAnimationTime = -1f;
    private float _alphaAnimationTime = -1f;
    /// <summary>
    /// Starts at 0, not -1, so the first update with trash mode off still runs the fade toward the
    /// normal background once.
    /// </summary>
    private float _trashModeAnimationTime;

    private float _randomOffset;

    private float _closeLidTimer = -1f;

    private Vector3 _lidOffset;
    private Quaternion _lidRotation;

    private Quaternion _hoveringLidRot;
    private Quaternion _hoveringBinRot;

    private float _openLidAnimationDuration;
    private float _closeLidAnimationDuration;

    private float _alpha;
    private float _alphaStart;
    private float _alphaTarget;
    private float _alphaAnimationDuration;
    private AnimationCurve _alphaAnimationCurve;

    private Vector3 _prepareThrowFoodLidOffset;
    private Vector3 _prepareThrowFoodLidRotation;
    private Vector3 _prepareThrowFoodBinRotation;
    private Vector3 _prepareThrowFoodBinScale;
    private float _throwFoodAnimationDuration;

    private Vector3 _shadowOriginalSize;
    private Vector3 _shadowScaleConversionFactor;


    #region Init
    /// <summary>
    /// Bits exist only in play mode, one per child of insidesPivot. Bit i wraps child i, so child
    /// order decides which bits the fill thresholds show first.
    /// </summary>
    public override void Init()
    {
        base.Init();

        if (Application.isPlaying)
        {
            _insideBits = new InsideBit[insidesPivot.childCount];

            //Create inside bits
            for (int i = 0; i < _insideBits.Length; i++)
            {
                var bit = InitPublicSubComponent(ref _insideBits[i]);
                bit.SetupBit(insidesPivot.GetChild(i));
                _insideBits[i] = bit;
            }
        }
    }
    #endregion

    /// <summary>
    /// Always reports the plate as occupied.
    /// </summary>
    public override bool IsEmpty()
    {
        return false;
    }

    public override void SetupTrayPlate(int plateIndex)
    {
        base.SetupTrayPlate(plateIndex);

        _foodManager = Game.Instance.foodManager;

        _graphicsOriginalPosition = graphics.localPosition;
        _graphicsOriginalScale = graphics.localScale;
        _graphicsOriginalRotation = graphics.localRotation;

        _lidOriginalRotation = lid.localRotation;
        _lidOriginalPosition = lid.localPosition;

        _binOriginalPosition = bin.localPosition;
        _binOriginalRotation = bin.localRotation;
        _binOriginalScale = bin.localScale;

        // Added to the bin's hover time so its wobble runs out of phase with the lid's.
        _randomOffset = Random.Range(0f, 1f);

        _trayManager.trayTrashCan = this;

        _openLidAnimationDuration = _trayCurves.trashCanLidPopUpOffsetCurve.Duration();
        _closeLidAnimationDuration = _trayCurves.trashCanLidFallDownCurve.Duration();

        // The throw lasts as long as the longest of its offset, scale and rotation curves.
        _throwFoodAnimationDuration = _trayCurves.trashCanThrowFoodOffsetCurve.Duration();
        _throwFoodAnimationDuration = Mathf.Max(_throwFoodAnimationDuration, _trayCurves.trashCanThrowFoodScaleCurve.Duration());
        _throwFoodAnimationDuration = Mathf.Max(_throwFoodAnimationDuration, _trayCurves.trashCanThrowFoodRotationCurve.Duration());

        _throwParticles = Game.Instance.particleEffectsManager.GetParticleFx(EffectType.TrashCanThrowFood).GetParticleSystem();
        _throwParticles.gameObject.SetLayerRecursively(gameObject.layer);
        _throwParticlesRenderer = _throwParticles.GetComponent<ParticleSystemRenderer>();

        SetFace(FaceType.Sleeping);

        // The fading material comes from .material, which gives this renderer its own instance, so
        // alpha changes leave the shared asset alone. The shared normal material is put back once
        // a fade ends.
        _fadingMaterial = trashModeBackgroundRenderer.material;
        _normalMaterial = normalModeBackgroundRenderer.sharedMaterial;

        _alphaID = Shader.PropertyToID("_Alpha");

        _shadowOriginalSize = binShadowPivot.localScale;

        //Shadow has to track sides of the bin
        _shadowScaleConversionFactor = binRenderer.bounds.size;
        // Holds the ratio of shadow scale to bin bounds on x and z, while y keeps the shadow's own
        // scale. A shadow x of 2 over a bin 4 wide gives 0.5, so a bin widened to 5 casts a shadow
        // 2.5 wide.
        _shadowScaleConversionFactor = new Vector3(_shadowOriginalSize.x / _shadowScaleConversionFactor.x, _shadowOriginalSize.y, _shadowOriginalSize.z / _shadowScaleConversionFactor.z);
    }

    public void SetScreenPosition()
    {
        GetComponent<ViewportAnchor3D>().CorrectPosition();
    }

    public override void UpdateTrayPlate()
    {
        // A non-negative trash-mode time means trash mode is showing. Each fade starts only on the
        // change of state, not every frame.
        if (_trayManager.IsTrashModeActive())
        {
            if (_trashModeAnimationTime < 0f)
            {
                _trashModeAnimationTime = 0f;
                SetAlphaAnimationcurve(1f, _trayCurves.trashCanAlphaForTrashModeBackgroundCurve);
            }
        }
        else if (_trashModeAnimationTime >= 0f)
        {
            _trashModeAnimationTime = -1f;
            SetAlphaAnimationcurve(0f, _trayCurves.trashCanAlphaForNormalModeBackgroundCurve);
        }

        // Any of these triggers cancels a pending close. The open animation and its sound start
        // only if the lid is not already opening.
        if (_highlightIsHovering || _highlightIsLerpingFood || (_trashModeAnimationTime >= 0f))
        {
            _closeLidTimer = -1f;
            if (_openLidAnimationTime < 0f)
            {
                _openLidAnimationTime = 0f;
                _closeLidAnimationTime = -1f;
                SetFace(FaceType.Happy);
                _trayManager.audioController.OpenTrashCan();
            }
        }
        else if (_closeLidTimer < 0f && _openLidAnimationTime > 0f)
        {
            // Counts down 0.1 s before closing. The `< 0` check keeps a countdown already running,
            // such as the 0.2 s one from RemoveFood, from being restarted.
            _closeLidTimer = 0.1f;
        }

        // When the countdown expires, the lid switches from opening to closing.
        if (_closeLidTimer > 0f)
        {
            _closeLidTimer -= Game.deltaTime;
            if (_closeLidTimer <= 0f)
            {
                _openLidAnimationTime = -1f;
                _closeLidAnimationTime = 0f;
                _trayManager.audioController.CloseTrashCan();
            }
        }

        // The weight moves at 5 per second, so a full fade takes 0.2 s. The loop clock advances
        // only in proportion to the weight.
        _hoveringWeight = Mathf.MoveTowards(_hoveringWeight, _hoveringTouch != null ? 1f : 0f, Game.deltaTime * 5f);
        _hoveringLoopAnimationTime += Game.deltaTime * _hoveringWeight;

        // Every frame rebuilds the pose from the captured originals, so the offsets below never
        // build up across frames.
        var lidRot = _lidOriginalRotation;
        var lidPos = _lidOriginalPosition;
        var binPos = _binOriginalPosition;
        var binRot = _binOriginalRotation;
        var binScale = _binOriginalScale;


        // In trash mode the wobble uses game time at four times speed and full strength, ignoring
        // the hover weight.
        if (_trashModeAnimationTime >= 0)
        {
            _trashModeAnimationTime += Game.deltaTime;

            //Compute hovering for each individual bin element
            _hoveringLidRot = Quaternion.Euler(_trayCurves.hoveringFoodRotationCurve.Evaluate(Game.time * 4f, 1f) * 1f);
            _hoveringBinRot = Quaternion.Euler(_trayCurves.hoveringFoodRotationCurve.Evaluate(Game.time * 4f + _randomOffset, 1f) * 1f);
        }
        else if (_hoveringWeight > 0f)
        {
            //Compute hovering for each individual bin element
            _hoveringLidRot = Quaternion.Euler(_trayCurves.hoveringFoodRotationCurve.Evaluate(_hoveringLoopAnimationTime, 1f) * _hoveringWeight);
            _hoveringBinRot = Quaternion.Euler(_trayCurves.hoveringFoodRotationCurve.Evaluate(_hoveringLoopAnimationTime + _randomOffset, 1f) * _hoveringWeight);
        }
        else
        {
            // With no hover and no trash mode, each frame lerps the wobble toward no rotation by
            // deltaTime × 10.
            _hoveringLidRot = Quaternion.Lerp(_hoveringLidRot, Quaternion.identity, Game.deltaTime * 10f);
            _hoveringBinRot = Quaternion.Lerp(_hoveringBinRot, Quaternion.identity, Game.deltaTime * 10f);
        }

        lidRot *= _hoveringLidRot;
        binRot *= _hoveringBinRot;

        // Keeps evaluating the pop-up curves past their end. The last offset and rotation stay
        // stored so that closing can scale them down.
        if (_openLidAnimationTime >= 0f)
        {
            _openLidAnimationTime += Game.deltaTime;

            _lidOffset = _trayCurves.trashCanLidPopUpOffsetCurve.Evaluate(_openLidAnimationTime);
            lidPos += _lidOffset;

            _lidRotation = Quaternion.Euler(_trayCurves.trashCanLidPopUpRotationCurve.Evaluate(_openLidAnimationTime));
            lidRot *= _lidRotation;
        }
        else if (_closeLidAnimationTime >= 0f)
        {
            _closeLidAnimationTime += Game.deltaTime;

            // A fall-down value of 0.5 puts the lid halfway between its opened pose and its rest
            // pose.
            lidPos += _lidOffset * _trayCurves.trashCanLidFallDownCurve.Evaluate(_closeLidAnimationTime);
            lidRot *= Quaternion.Lerp(Quaternion.identity, _lidRotation, _trayCurves.trashCanLidFallDownCurve.Evaluate(_closeLidAnimationTime));

            if (_closeLidAnimationTime > _closeLidAnimationDuration)
            {
                _closeLidAnimationTime = -1f;
                SetFace(FaceType.Sleeping);
            }
        }


        // Runs only until the throw starts. The time curve remaps elapsed time, and the resulting
        // pose is stored so the throw can fade it out.
        if ((_throwFoodPrepareAnimationTime >= 0f) && (_throwFoodAnimationTime < 0f))
        {
            _throwFoodPrepareAnimationTime += Game.deltaTime;

            var t = _trayCurves.trashCanPrepareThrowFoodAnimationTimeCurve.Evaluate(_throwFoodPrepareAnimationTime);
            _prepareThrowFoodLidOffset = _trayCurves.trashCanPrepareThrowFoodLidOffsetCurve.Evaluate(t);
            _prepareThrowFoodLidRotation = _trayCurves.trashCanPrepareThrowFoodLidRotationCurve.Evaluate(t);

            _prepareThrowFoodBinScale = _trayCurves.trashCanPrepareThrowFoodBinScaleCurve.Evaluate(t);
            _prepareThrowFoodBinRotation = _trayCurves.trashCanPrepareThrowFoodBinRotationCurve.Evaluate(t);

            lidPos += _prepareThrowFoodLidOffset;
            lidRot *= Quaternion.Euler(_prepareThrowFoodLidRotation);
            binScale += _prepareThrowFoodBinScale;
            binRot *= Quaternion.Euler(_prepareThrowFoodBinRotation);
        }

        // Moves the whole graphics root rather than the lid or the bin.
        if (_throwFoodAnimationTime >= 0f)
        {
            Vector3 graphicsPosition = _graphicsOriginalPosition;
            Quaternion graphicsRotation = _graphicsOriginalRotation;
            Vector3 graphicsScale = _graphicsOriginalScale;

            _throwFoodAnimationTime += Game.deltaTime;
            graphicsScale += _trayCurves.trashCanThrowFoodScaleCurve.Evaluate(_throwFoodAnimationTime);
            graphicsRotation *= Quaternion.Euler(_trayCurves.trashCanThrowFoodRotationCurve.Evaluate(_throwFoodAnimationTime));
            graphicsPosition += _trayCurves.trashCanThrowFoodOffsetCurve.Evaluate(_throwFoodAnimationTime);

            graphics.localPosition = graphicsPosition;
            graphics.localScale = graphicsScale;
            graphics.localRotation = graphicsRotation;

            // Evaluated at throw progress 0..1. A value of 1 keeps the stored prepare pose whole,
            // 0 or less drops it, since the prepare branch above no longer runs during the throw.
            var curveT = _trayCurves.trashCanThrowFoodRemovePrepareFoodAnimationCurve.Evaluate(_throwFoodAnimationTime / _throwFoodAnimationDuration);
            if (curveT > 0)
            {
                binScale += curveT * _prepareThrowFoodBinScale;
                binRot *= Quaternion.Euler(_prepareThrowFoodBinRotation * curveT);

                lidPos += curveT * _prepareThrowFoodLidOffset;
                lidRot *= Quaternion.Euler(_prepareThrowFoodLidRotation * curveT);
            }

            // Clears both timers, so only another AddTrayFood restarts the prepare pose.
            if (_throwFoodAnimationTime > _throwFoodAnimationDuration)
            {
                _throwFoodAnimationTime = -1f;
                _throwFoodPrepareAnimationTime = -1f;
            }
        }

        lid.localPosition = lidPos;
        lid.localRotation = lidRot;

        bin.localPosition = binPos;
        bin.localRotation = binRot;
        bin.localScale = binScale;

        // Forcing y to 1 lets the shadow's original y scale pass through the factor unchanged.
        var renderSize = binRenderer.bounds.size;
        renderSize.y = 1f;
        binShadowPivot.localScale = Vector3.Scale(renderSize, _shadowScaleConversionFactor);

        UpdateFoodPositions();
        UpdateBackground();
    }

    /// <summary>
    /// Starting from the current alpha lets a reversal mid-fade continue from where the fade
    /// stands. Both backgrounds stay visible while the fade runs.
    /// </summary>
    private void SetAlphaAnimationcurve(float target, AnimationCurve curve)
    {
        _alphaStart = _alpha;
        _alphaTarget = target;

        _alphaAnimationCurve = curve;
        _alphaAnimationDuration = curve.Duration();

        trashModeBackgroundRenderer.gameObject.SetActive(true);
        normalModeBackgroundRenderer.gameObject.SetActive(true);
        trashModeBackgroundRenderer.material = _fadingMaterial;
        _alphaAnimationTime = 0;
    }

    /// <summary>
    /// Faces are children of facesPivot indexed by enum value: None 0, Sleeping 1, Happy 2. The
    /// call at setup does nothing, because the field already starts at Sleeping.
    /// </summary>
    private void SetFace(FaceType faceType)
    {
        if (faceType != _faceType)
        {
            facesPivot.GetChild((int)_faceType).gameObject.SetActive(false);
            _faceType = faceType;
            facesPivot.GetChild((int)faceType).gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// LerpUnclamped lets curve values outside 0..1 overshoot. At the end, alpha above 0.5 keeps
    /// only the trash background and below 0.5 only the normal one; at exactly 0.5 neither stays
    /// active.
    /// </summary>
    private void UpdateBackground()
    {
        if (_alphaAnimationTime >= 0f)
        {
            _alphaAnimationTime += Game.deltaTime;
            _alpha = Mathf.LerpUnclamped(_alphaStart, _alphaTarget, _alphaAnimationCurve.Evaluate(_alphaAnimationTime));
            _fadingMaterial.SetFloat(_alphaID, _alpha);

            if (_alphaAnimationTime > _alphaAnimationDuration)
            {
                trashModeBackgroundRenderer.gameObject.SetActive(_alpha > 0.5f);
                normalModeBackgroundRenderer.gameObject.SetActive(_alpha < 0.5f);
                trashModeBackgroundRenderer.material = _normalMaterial;
                _alphaAnimationTime = -1f;
            }
        }
    }

    #region Inside Bits
    protected override void UpdateFoodPositions()
    {
        base.UpdateFoodPositions();


        // The counter drops one step every 5 s after the last impact, hiding bits each time, until
        // it reaches 0.
        if ((_foodCount > 0) && (_foodCountTimer > 0f))
        {
            _foodCountTimer -= Game.deltaTime;

            if (_foodCountTimer <= 0f)
            {
                UpdateBitsVisibility();

                _foodCountTimer = _foodCountTimerDefaultValue;
                _foodCount--;
            }
        }

        // The fill fraction sets the height: a count of 6 evaluates the curve at 0.4. The pivot
        // then eases toward that height by deltaTime × 10.
        var y = _trayCurves.trashCanInsideBitsOffsetDueToFoodAmountCurve.Evaluate(_foodCount / _maxFoodCount);
        var insidesPos = Vector3.Lerp(insidesPivot.localPosition,
            _insidesOriginalLocalPosition + new Vector3(0f, y, 0f), Game.deltaTime * 10f);
        insidesPivot.localPosition = insidesPos;

        //Delete food
        for (int i = trayFoods.Count - 1; i >= 0; i--)
        {
            var trayFood = trayFoods[i];

            if (trayFood.dragger != null)
            {
                continue;
            }

            if (!trayFood.IsLerping())
            {
                trayFood.transform.localScale = Vector3.zero;

                //Since its no longer on the plate, delete it
                trayFoods.RemoveAt(i);
                _foodManager.DestroyFoodInstance(trayFood.foodInstance, true);
            }
        }
    }

    private void UpdateBitsVisibility()
    {
        for (int i = _insideBits.Length - 1; i >= 0; i--)
        {
            var bit = _insideBits[i];

            // Integer division gives the fill level: a count of 4 gives level 1, so bits 2 and
            // above shrink away. Bits only reappear on an impact.
            var ff = _foodCount / _foodCountPerBitLevel;
            if (ff < i)
            {
                bit.Disappear();
            }
        }
    }
    #endregion

    public override float GetAnimatedScaleFactor(TrayFood trayFood)
    {
        // A negative lerp time means the food did not come from a station. It shrinks from full to
        // zero between 0.05 s and 0.2 s after reaching the plate: 0.125 s gives 0.5.
        float t = trayFood.lerpFromStationAnimationTime;

        if (t < 0f)
        {
            t = Time.time - trayFood.trayPlateStartTime;
            return Mathf.Clamp01(1f - ((t - 0.05f) / (0.15f)));
        }
        else
        {
            // Station food shrinks between 0.2 s and 0.5 s of its lerp time.
            return Mathf.Clamp01(1f - ((t - 0.2f) / (0.3f)));
        }
    }

    public override Vector3 GetTargetPosition()
    {
        return foodTarget.position;
    }

    public override void Pressed(STTouch touch)
    {
        _trayManager.TooggleTrashModeActive();
    }

    public override void RemoveFood(FoodInstance foodInstance)
    {
        base.RemoveFood(foodInstance);

        // Closes 0.2 s after food leaves an open lid, unless a trigger in the next update cancels
        // it.
        if (_openLidAnimationTime > 0f)
        {
            _closeLidTimer = 0.2f;
        }
    }

    public override void AddTrayFood(TrayFood trayFood)
    {
        base.AddTrayFood(trayFood);

        // Every added food restarts the prepare pose from the beginning.
        _throwFoodPrepareAnimationTime = 0f;

        _trayManager.audioController.ThrowFoodIntoTrashCan(trayFood.foodInstance);
    }

    protected override void OnFoodImpactPlate()
    {
        _throwFoodAnimationTime = 0f;

        // The count is capped at 15, and the decay timer restarts so the next drop waits the full
        // 5 s.
        if (_foodCount < _maxFoodCount)
        {
            _foodCount++;
        }
        _foodCountTimer = _foodCountTimerDefaultValue;

        // Takes the first tray food as the one thrown, so at least one must be on the plate.
        var instanceThatWasThrown = trayFoods[0].foodInstance;

        var currentColor = _foodManager.GetParticleBitColor(instanceThatWasThrown);
        for (int i = _insideBits.Length - 1; i >= 0; i--)
        {
            // Staggers bounce starts from 0 to 0.1 s across the bits: with 6 bits, bit 1 waits
            // 0.02 s and bit 5 waits 0.1 s.
            var t = Mathf.Lerp(0f, 0.1f, i / (float)(_insideBits.Length - 1));

            var bit = _insideBits[i];

            // The particle burst is placed at the food target, pointing along its up axis.
            if (i == 0)
            {
                _throwParticles.transform.SetPositionAndRotation(foodTarget.position, Quaternion.LookRotation(foodTarget.up));
                _throwParticles.gameObject.SetActive(true);
                _throwParticlesRenderer.SetMeshes(_foodManager.GetParticleBitMeshes(instanceThatWasThrown));
                _throwParticlesRenderer.material = _foodManager.GetMaterial(instanceThatWasThrown, FoodManager.MaterialType.Normal);

                bit.SetColor(currentColor, t);
            }
            else
            {
                // Going from high to low index means bit i-1 has not yet been updated. Each bit
                // takes its neighbour's previous target, shifting the colours one slot deeper
                // while bit 0 takes the new food's colour.
                bit.SetColor(_insideBits[i - 1]._targetColor, t);
            }

            // Bits up to count / 3 are shown and the rest shrink: a count of 7 shows bits 0 to 2.
            var ff = _foodCount / _foodCountPerBitLevel;
            if (ff >= i)
            {
                bit.Appear();
            }
            else
            {
                bit.Disappear();
            }
        }
    }

    /// <summary>
    /// Projects the plate onto the screen with the camera for its layer. It then casts a ray from
    /// that screen point through the tray camera, so overlap is judged on screen across two
    /// cameras.
    /// </summary>
    public bool IsOverPlate(TrayPlate plate)
    {
        var screenPos = plate.transform.position;

        var trayCamera = _trayManager.GetTrayCamera(plate.gameObject.layer);

        screenPos = trayCamera.WorldToScreenPoint(screenPos);

        var screenPosRay = _trayManager.trayCamera.ScreenPointToRay(screenPos);

        return normalModeBackgroundRenderer.bounds.IntersectRay(screenPosRay);
    }

    #region Inside Bit
    /// <summary>
    /// One visual bit inside the bin, with its own appear, disappear and bounce-with-colour timers.
    /// </summary>
    private class InsideBit : SubComponent
    {
        private Color _color;
        private Color _startColor;
        [NonSerialized]
        public Color _targetColor;
        private int _colorID;

        private float _appearAnimationTime = -1f;
        private float _disappearAnimationTime = -1f;
        private float _disappearAnimationDuration;
        private Vector3 _disappearScale;

        private float _bounceAnimationTime;
        private float _bounceAnimationDuration;
        private float _bounceAnimationOffset;

        private Renderer _bitRenderer;
        private Transform _bitTransform;
        private MaterialPropertyBlock _propertyBlock;

        private Vector3 _originalScale;

        private AnimationCurveHub.Tray _curves;

        public void SetupBit(Transform transform)
        {
            _bitTransform = transform;

            _bitRenderer = _bitTransform.GetComponent<MeshRenderer>();
            _originalScale = _bitTransform.localScale;

            // A property block sets the colour per renderer without creating a material instance.
            _propertyBlock = new MaterialPropertyBlock();

            _curves = Game.Instance.animationCurveHub.tray;
            _bounceAnimationDuration = _curves.trashCanInsideBitsThrowFoodBounceScaleCurve.Duration();
            _disappearAnimationDuration = _curves.trashCanInsideBitsDisappearScaleCurve.Duration();

            _colorID = Shader.PropertyToID("_Color");
        }

        public override void Tick()
        {
            base.Tick();

            // Disappearing takes priority over bouncing. The `start` check deactivates the object
            // only on the frame the duration is crossed.
            if (_disappearAnimationTime >= 0f)
            {
                var start = _disappearAnimationTime;
                _disappearAnimationTime += Game.deltaTime;

                if (_disappearAnimationTime < _disappearAnimationDuration)
                {
                    _bitTransform.localScale = _disappearScale * _curves.trashCanInsideBitsDisappearScaleCurve.Evaluate(_disappearAnimationTime);
                }
                else if (start < _disappearAnimationDuration)
                {
                    _bitTransform.gameObject.SetActive(false);
                }
            }
            else if (_bounceAnimationTime >= 0f)
            {
                // The bounce waits out its stagger offset before it advances.
                if (_bounceAnimationOffset > 0f)
                {
                    _bounceAnimationOffset -= Game.deltaTime;
                }
                else
                {
                    var scale = _originalScale;

                    // Appear time advances only while appearing; otherwise the appear curve is
                    // sampled at -1.
                    if (_appearAnimationTime >= 0f)
                    {
                        _appearAnimationTime += Game.deltaTime;
                    }
                    scale = Vector3.Scale(scale, _curves.trashCanInsideBitsAppearScaleCurve.Evaluate(_appearAnimationTime));

                    _bounceAnimationTime += Game.deltaTime;
                    // The bounce curve is added on top of the appear scale. The colour blends by
                    // the colour curve at bounce progress 0..1.
                    _bitTransform.localScale = scale + _curves.trashCanInsideBitsThrowFoodBounceScaleCurve.Evaluate(_bounceAnimationTime);

                    var t = _bounceAnimationTime / _bounceAnimationDuration;
                     _color = Color.Lerp(_startColor, _targetColor, _curves.trashCanInsideBitsThrowFoodColorCurve.Evaluate(t));
                    _propertyBlock.SetColor(_colorID, _color);
                    _bitRenderer.SetPropertyBlock(_propertyBlock);

                    if (_bounceAnimationTime > _bounceAnimationDuration)
                    {
                        _bounceAnimationTime = -1f;
                    }
                }
            }
        }

        public void SetColor(Color color, float bounceAnimationOffset = 0f)
        {
            _bounceAnimationTime = 0f;
            // Starting from the colour currently shown lets a new hit blend on from a transition
            // still in progress.
            _startColor = _color;
            _targetColor = color;
            _bounceAnimationOffset = bounceAnimationOffset;
        }

        public void Appear()
        {
            // Has no effect if the bit has already appeared. Otherwise it cancels any shrink and
            // grows the bit from zero scale.
            if (_appearAnimationTime < 0f)
            {
                _disappearAnimationTime = -1f;
                _appearAnimationTime = 0f;
                _bitRenderer.gameObject.SetActive(true);
                _bitTransform.localScale = Vector3.zero;
            }
        }

        public void Disappear()
        {
            // Has no effect if the bit has not appeared. The shrink scales down from whatever size
            // the bit has at this moment.
            if (_appearAnimationTime >= 0f)
            {
                _disappearScale = _bitTransform.localScale;
                _disappearAnimationTime = 0f;
                _appearAnimationTime = -1f;
            }
        }
    }
    #endregion
}
