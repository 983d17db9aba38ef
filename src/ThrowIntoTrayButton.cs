/*
 * A button that switches between tray and trash states. Each switch cross-fades a button clip and
 * lerps one color on a material shared by all tray renderers, advanced in Tick with
 * Game.deltaTime. Setup must run before Tick or either switch method.
 */
using UnityEngine;

public class ThrowIntoTrayButton : UiButton
{
    [Header("Throw into tray references")]
    public Animation buttonAnimation;
    public MeshRenderer[] trayRenderer;

    [Header("Color animations")]
    public Color toTrashColor;
    public Color toTrayColor;
    public AnimationCurve toTrashColorCurve;
    public AnimationCurve toTrayColorCurve;

	TrayManager _trayManager;

    private Material _trayMaterial;

    private int _colorID;
    
    private AnimationCurve _animationCurve;
    private float _animationDuration;
    private float _animationTime = -1f;
    private Color _color;
    private Color _startColor;
    private Color _targetColor;

    public override void Setup()
    {
        base.Setup();

        // The first renderer's material is copied once and every renderer is pointed at that copy,
        // so one SetColor recolors them all.
        for (int i = 0; i < trayRenderer.Length; i++)
        {
            if (_trayMaterial == null)
            {
                _trayMaterial = new Material(trayRenderer[i].sharedMaterial);
            }

            trayRenderer[i].sharedMaterial = _trayMaterial;
        }

		_trayManager = RootBehaviour<Game>.Instance.trayManager;

        _colorID = Shader.PropertyToID("_Color");
    }

	public override void Tick()
	{
		base.Tick();

        if (_animationTime >= 0)
        {
            // -1 means idle; the time counts up from 0 until it passes the curve's duration.
            _animationTime += Game.deltaTime;

            _color = Color.Lerp(_startColor, _targetColor, _animationCurve.Evaluate(_animationTime));

            _trayMaterial.SetColor(_colorID, _color);

            if (_animationTime > _animationDuration)
            {
                _animationTime = -1;
            }
        }
	}

    void SetCurve(Color targetColor, AnimationCurve animationCurve)
    {
        // Starts from the last written color, so a switch during an animation continues from the
        // current tint.
        _startColor = _color;
        _targetColor = targetColor;
        _animationCurve = animationCurve;
        _animationTime = 0;
        _animationDuration = _animationCurve.Duration();
    }

    public void SetTray()
    {
        buttonAnimation.CrossFade("toTray", 0.1f);
        SetCurve(toTrayColor, toTrayColorCurve);
    }

    public void SetTrashCan()
    {
        buttonAnimation.CrossFade("toTrash", 0.1f);
        SetCurve(toTrashColor, toTrashColorCurve);
    }
}
