/*
 * A rotating drum of faces for choosing the extrusion shape from shapes.blueprints. _shapeIndex is
 * a step counter with no bounds, wrapped with Utils.Mod whenever it indexes blueprints. A vertical
 * slide, or a tap above or below the drum's on-screen center, moves the counter one step. The step
 * selects the next face, fills the face beyond it, and tells the shaper tool the new shape. It
 * also starts a separate preview where the old mesh shrinks out and the new one grows in. Tick
 * turns the drum toward the angle for the counter plus any live drag. Nested classes animate the
 * face scales and the two arrow buttons.
 */
using UnityEngine;


public class ShapePanelShapeSelector : ShapeToolGUI
{
    [Header("References")]
    public Transform rotationPivot;

    public Transform sidesPivot;

    public MeshFilter disappearShapeRenderer;    //Renderer with the current shape
    public MeshFilter appearShapeRenderer;       //Renderer with the next shape

    /// <summary>
    /// Taken from the appear renderer in Setup and used as the base scale for both preview
    /// renderers.
    /// </summary>
    private Vector3 _shapeRenderersOriginalScale;  //Original scale of renderers

    [Header("Arrow buttons")]
    public Button topButton;

    public Button bottomButton;
    public Vector2AnimationCurve tapButtonScaleAnimationCurve;

    /// <summary>
    /// Not serialized because Setup computes it; each Button reads it to end its tap animation.
    /// </summary>
    [System.NonSerialized]
    public float tapButtonAnimationDuration;

    /// <summary>
    /// For both preview clocks, -1 means idle and 0 means starting on the next Tick.
    /// </summary>
    private float _shapeDisappearAnimationTime = -1;

    private float _shapeAppearAnimationTime = -1;

    [Header("Shapes")]
    public FoodExtrusionFoodShapeType startingShape;     //Default shape

    public FoodExtrusionShapeInfoHub shapes;
    private ShapeButton[] _shapeButtons;
    public Transform shapeButtonTransform;

    public NormalizedVector3AnimationCurve shapeDisappearAnimationCurve; //Animation when shape disappears
    public NormalizedVector3AnimationCurve shapeAppearAnimationCurve;    //Animation when shape appears

    private float _shapeDisappearAnimationDuration;   //Actual animation times (seconds)
    private float _shapeAppearAnimationDuration;

    private Quaternion _originalLocalRotation;
    /// <summary>
    /// Can go negative or past the blueprint count; it is wrapped only when used as an index.
    /// </summary>
    private int _shapeIndex;              //Current shape
    private int _startShapeIndex;
    private int _visibleFace = 0;
    private float _touchRot;
    private float _deltaRotation;
    private float _screenPos;
    /// <summary>
    /// -1 until the first step, so no face is unselected the first time.
    /// </summary>
    private int _prevVisibleFace = -1;

    private ShaperToolAudioController _audioController;

    public override void Init()
    {
        base.Init();

        // Button.Setup later casts master to this selector to read the shared tap curve.
        this.InitSubComponent(ref this.topButton);
        this.InitSubComponent(ref this.bottomButton);
    }
    public override void Setup()
    {
        base.Setup();

        _audioController = (Game.Instance.toolManager.ToolTypeToTool(ToolType.ShaperTool) as ShaperTool).audioController;

        _originalLocalRotation = this.rotationPivot.localRotation;

        this.tapButtonAnimationDuration = this.tapButtonScaleAnimationCurve.Duration();
        this._shapeAppearAnimationDuration = this.shapeAppearAnimationCurve.Duration();

        this._shapeDisappearAnimationDuration = this.shapeDisappearAnimationCurve.Duration();
        this._shapeRenderersOriginalScale = appearShapeRenderer.transform.localScale;

        // Must run before the line below, because it creates _shapeButtons; with 6 faces each face
        // spans 60 degrees.
        SetupShapes();

        _deltaRotation = 360f / _shapeButtons.Length;
    }

    public override void Tick()
    {
        // Example: start index 2, current 4, 60 degrees per face gives -120 degrees plus the drag
        // offset.
        float targetRotation = (_shapeIndex - _startShapeIndex) * -_deltaRotation + _touchRot;

        for (int i = 0, n = _shapeButtons.Length; i < n; i++)
        {
            _shapeButtons[i].Update();
        }

        if (_shapeDisappearAnimationTime >= 0)
        {
            // On the first frame of a disappear, the current mesh moves to the disappear renderer
            // and the two renderers swap visibility.
            if (_shapeDisappearAnimationTime == 0)
            {
                //Set the mesh filer of the disappearing shape to the current shape
                disappearShapeRenderer.sharedMesh = appearShapeRenderer.sharedMesh;

                appearShapeRenderer.gameObject.SetActive(false);
                disappearShapeRenderer.gameObject.SetActive(true);
            }

            _shapeDisappearAnimationTime += Game.deltaTime;

            Vector3 shapeScale = shapeDisappearAnimationCurve.Evaluate(_shapeDisappearAnimationTime);
            Vector3 lerpedShapeScale = _shapeRenderersOriginalScale;
            // Only x and y follow the curve; z keeps the original scale.
            lerpedShapeScale.x *= shapeScale.x;
            lerpedShapeScale.y *= shapeScale.y;
            disappearShapeRenderer.transform.localScale = lerpedShapeScale;

            if (_shapeDisappearAnimationTime > _shapeDisappearAnimationDuration)
            {
                _shapeAppearAnimationTime = 0;
                _shapeDisappearAnimationTime = -1;

                this.disappearShapeRenderer.gameObject.SetActive(false);

                this.appearShapeRenderer.gameObject.SetActive(true);

                // The mesh is looked up only when the disappear ends, so several quick steps
                // during the shrink show only the latest shape.
                int lookupIndex = Utils.Mod(_shapeIndex, this.shapes.blueprints.Length);
                FoodExtrusionShapeInfo targetShapeInfo = this.shapes.blueprints[lookupIndex];

                this.appearShapeRenderer.sharedMesh = targetShapeInfo.extrusionMesh;

            }
        }

        if (_shapeAppearAnimationTime >= 0)
        {
            _shapeAppearAnimationTime += Game.deltaTime;

            Vector3 shapeScale = shapeAppearAnimationCurve.Evaluate(_shapeAppearAnimationTime);
            Vector3 lerpedShapeScale = _shapeRenderersOriginalScale;
            lerpedShapeScale.x *= shapeScale.x;
            lerpedShapeScale.y *= shapeScale.y;
            appearShapeRenderer.transform.localScale = lerpedShapeScale;

            if (_shapeAppearAnimationTime > _shapeAppearAnimationDuration)
            {
                _shapeAppearAnimationTime = -1;
            }
        }

        // Lerping by 20·dt each frame makes the drum approach its target quickly and smoothly.
        this.rotationPivot.localRotation = Quaternion.Lerp(this.rotationPivot.localRotation, _originalLocalRotation * Quaternion.AngleAxis(targetRotation, Vector3.right), Time.deltaTime * 20);
    }

    public override void OnTouchStart(STTouch touch)
    {
        // Refreshes the faces two places away on each side with the matching shapes, before any
        // step reveals them.
        this.UpdateShapeFace(_visibleFace, Utils.Mod(_shapeIndex, this.shapes.blueprints.Length), 2);
        this.UpdateShapeFace(_visibleFace, Utils.Mod(_shapeIndex, this.shapes.blueprints.Length), -2);

        Tracking.TrackedShapingMachine[Tracking.ShapingType.Unique]++;
    }

    public override void OnTouchUpdate(STTouch touch)
    {
        // The drag turns the drum by half the vertical movement since touch start, clamped to one
        // face. Example: at 60 degrees a 200-unit drag gives 100, clamped to 60.
        this._touchRot = Mathf.Clamp((touch.StartPosition.y - touch.Position.y) * 0.5f, -_deltaRotation, _deltaRotation);
    }

    public override void OnTouchEnd(STTouch touch)
    {
        int prevIndex = _shapeIndex;

        // A slide, or a drag past 30% of a face, moves one step. Moving up gives start minus
        // current below 0, so +1.
        if (touch.VerticallySlided || Mathf.Abs(_touchRot) > _deltaRotation * 0.3f)
        {
            _shapeIndex += touch.StartPosition.y - touch.Position.y < 0 ? 1 : -1;
        }
        else if (touch.Tapped && Mathf.Abs(_touchRot) < _deltaRotation * 0.3f)
        {
            // Screen-space y of the drum's center, used to decide whether the tap landed on the
            // upper or lower half.
            _screenPos = Game.Instance.cameraManager.mainCamera.WorldToScreenPoint(base.transform.position).y;

            int dir;

            if (touch.Position.y - _screenPos < 0)
            {
                dir = -1;

                this.bottomButton.Tap();

                _audioController.NextShapeButton();

            }
            else
            {
                dir = 1;

                this.topButton.Tap();

                _audioController.PreviousShapeButton();

            }
            _shapeIndex += dir;
        }

        // Dropping the drag offset lets Tick swing the drum to the new snapped angle.
        _touchRot = 0;

        if (prevIndex != _shapeIndex)
        {
            // At most one step is taken per release, so this is +1 or -1.
            int deli = _shapeIndex - prevIndex;

            if (_prevVisibleFace >= 0)
            {
                _shapeButtons[_prevVisibleFace].Unselect();
            }

            // The face wraps around the drum: with 6 faces, face 5 plus 1 is face 0.
            _visibleFace = Utils.Mod(_visibleFace + deli, _shapeButtons.Length);

            _shapeButtons[_visibleFace].Select();

            _prevVisibleFace = _visibleFace;

            int lookupIndex = Utils.Mod(_shapeIndex, this.shapes.blueprints.Length);
            // Fills the face just beyond the new one in the step direction, ready for the next
            // step.
            this.UpdateShapeFace(_visibleFace, lookupIndex, deli < 0 ? -1 : 1);

            FoodExtrusionShapeInfo shapeInfo = this.shapes.blueprints[lookupIndex];
            shaperTool.SetSelectedShape(shapeInfo);

            // An ongoing shrink is not restarted; it picks up the newest shape when it ends.
            if (this._shapeDisappearAnimationTime < 0)
            {
                this._shapeDisappearAnimationTime = 0;
            }
        }
    }

    private void UpdateShapeFace(int visibleFaceIndex, int visibleShapeIndex, int direction)
    {
        // neighbourOffset becomes the signed shortest distance around the drum. Example: 6 faces,
        // face 0, direction -2 gives face 4 and offset 4. Since 4 > 3, the offset becomes -2, and
        // the face gets the shape two places back.
        int neighbourFaceIndex = Utils.Mod(visibleFaceIndex + direction, this._shapeButtons.Length);
        int neighbourOffset = Utils.Mod(neighbourFaceIndex - visibleFaceIndex, this._shapeButtons.Length);

        if (neighbourOffset > this._shapeButtons.Length * 0.5f)
        {
            neighbourOffset = -(this._shapeButtons.Length - neighbourOffset);
        }

        int neighbourShapeIndex = Utils.Mod(visibleShapeIndex + neighbourOffset, this.shapes.blueprints.Length);
        this._shapeButtons[neighbourFaceIndex].SetShape(this.shapes.blueprints[neighbourShapeIndex]);
    }

    private void SetupShapes()
    {
        // One ShapeButton per child of sidesPivot; their count sets the face angle.
        this._shapeButtons = new ShapeButton[this.sidesPivot.childCount];

        Vector3 shapeButtonLocalPosition = this.shapeButtonTransform.localPosition;
        Quaternion shapeButtonLocalRotation = this.shapeButtonTransform.localRotation;
        _startShapeIndex = 0;

        // Finds the first blueprint of the starting shape type, or uses 0 when none matches.
        for (int i = 0, n = this.shapes.blueprints.Length; i < n; i++)
        {
            if (this.shapes.blueprints[i].shapeType == this.startingShape)
            {
                _startShapeIndex = i;
                break;
            }
        }

        _shapeIndex = _startShapeIndex;

        for (int i = 0, n = this._shapeButtons.Length; i < n; i++)
        {
            ShapeButton shapeButton = new ShapeButton();
            shapeButton.transform = this.sidesPivot.GetChild(i);
            shapeButton.Start();

            GameObject g;
            // Face 0 uses the template itself; each other face gets a clone placed at the same
            // local offset and rotation under its own child transform.
            if (i > 0)
            {
                g = GameObject.Instantiate(this.shapeButtonTransform.gameObject,
                                            shapeButton.transform.TransformPoint(shapeButtonLocalPosition),
                                            shapeButton.transform.rotation * shapeButtonLocalRotation,
                                            shapeButton.transform);
            }
            else
            {
                g = this.shapeButtonTransform.gameObject;
            }

            shapeButton.meshFilter = g.GetComponentInChildren<MeshFilter>();

            int index;
            // The first half of the faces run forward from the start shape and the rest run
            // backward. Example: 6 faces, 5 blueprints, start 3 gives shapes 3, 4, 0, 0, 1, 2.
            if (i < this._shapeButtons.Length * 0.5f)
            {
                index = (_shapeIndex + i) % this.shapes.blueprints.Length;
            }
            else
            {
                index = _shapeIndex - (_shapeButtons.Length - i);
                if (index < 0)
                {
                    index += this.shapes.blueprints.Length;
                }
            }

            shapeButton.SetShape(this.shapes.blueprints[index]);

            this._shapeButtons[i] = shapeButton;
        }

        this.shaperTool.SetSelectedShape(this.shapes.blueprints[_shapeIndex]);

    }

    /// <summary>
    /// A plain per-face helper that the selector updates from its own Tick. Start must run before
    /// Select or Unselect, because it records the scale they scale from.
    /// </summary>
    private class ShapeButton
    {
        public Transform transform;
        public MeshFilter meshFilter;

        private float _animationTime = -1;
        private Vector3 _animationStartScale;
        private Vector3 _animationTargetScale;
        private float _animationDuration = -1;
        private float _animationScale;
        private AnimationCurve _animationCurve;
        private Vector3 _originalScale;

        public void SetShape(FoodExtrusionShapeInfo shapeInfo)
        {
            this.meshFilter.sharedMesh = shapeInfo.extrusionMesh;
        }

        public void Start()
        {
            _originalScale = transform.localScale;
        }

        public void Update()
        {
            if (_animationTime >= 0)
            {
                _animationTime += Game.deltaTime;
                // LerpUnclamped lets the curve overshoot the target scale.
                this.transform.localScale = Vector3.LerpUnclamped(_animationStartScale, _animationTargetScale, this._animationCurve.Evaluate(_animationTime));

                if (_animationTime > _animationDuration)
                {
                    _animationTime = -1;
                }
            }
        }

        public void Select()
        {
            // Selected faces grow to 1.5 times their original scale; Unselect returns them to 1.
            this.Animate(1.5f, Game.Instance.animationCurveHub.shapeMachine.controlPanelSelectShape);
        }

        public void Unselect()
        {
            this.Animate(1, Game.Instance.animationCurveHub.shapeMachine.controlPanelUnselectShape);
        }

        private void Animate(float target, AnimationCurve curve)
        {
            // Starting from the current scale lets a new animation take over from an unfinished
            // one without a jump.
            _animationStartScale = this.transform.localScale;
            _animationTargetScale = _originalScale * target;
            _animationTime = 0;
            _animationCurve = curve;
            _animationDuration = curve.Duration();
        }
    }

    [System.Serializable]
    public class Button : SubComponent
    {
        [Header("References")]
        public Transform button;

        private ShapePanelShapeSelector _shapeSelector;
        private Vector3 _originalScale;

        private float _tapAnimationTime = -1;

        public override void Setup()
        {
            _originalScale = this.button.localScale;
            _shapeSelector = this.master as ShapePanelShapeSelector;
        }

        public override void Tick()
        {
            if (_tapAnimationTime >= 0)
            {
                _tapAnimationTime += Game.deltaTime;

                Vector2 scale = _shapeSelector.tapButtonScaleAnimationCurve.Evaluate(_tapAnimationTime, 1);

                Vector3 s = _originalScale;
                s.z *= scale.y;
                s.x *= scale.x;
                s.y *= scale.x;
                this.button.localScale = s;

                if (_tapAnimationTime > _shapeSelector.tapButtonAnimationDuration)
                {
                    _tapAnimationTime = -1;
                }
            }

        }

        public void Tap()
        {
            _tapAnimationTime = 0;
        }
    }
}
