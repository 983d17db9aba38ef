/*
 * Sets the frying pan's particle systems from the fire heat each frame and emits condiment bubbles
 * at the points where condiments hit. Setup keeps each system's base rate and lifetime, and Tick
 * multiplies them by heat curves, so the inspector values act as the maximum scale. The boiling
 * colour follows the oil colour from FryingPanOil.
 */
using UnityEngine;

[System.Serializable]
public class FryingPanParticles : SubComponent
{
    [Header("References")]
    public ParticleSystem fryingPanBubbleParticles;
    public ParticleSystem fryingPanBoilingParticles;
    public ParticleSystem fryingPanSteamParticles;
    public ParticleSystem fryingPanOilBubbleParticles;

    private FryingPan _pan;

    private ParticleSystem.MainModule _bubblesMain;
    private ParticleSystem.MinMaxGradient _bubblesColor;

    private ParticleSystem.MainModule _boilingMain;
    private ParticleSystem.EmissionModule _boilingEmission;
    private ParticleSystem.EmissionModule _steamEmission;

    private float _boilingLifeTimeMultiplier;
    private float _boilingEmissionRate;
    private ParticleSystem.MinMaxGradient _boilingColor;

    private float _steamEmissionRate;

    /// <summary>
    /// The base multipliers read here are the reference values that Tick scales every frame.
    /// </summary>
    public override void Setup()
    {
        base.Setup();

        _pan = master as FryingPan;

        _bubblesMain = fryingPanBubbleParticles.main;
        _bubblesColor = _bubblesMain.startColor;

        _boilingMain = fryingPanBoilingParticles.main;
        _boilingEmission = fryingPanBoilingParticles.emission;
        _boilingLifeTimeMultiplier = _boilingMain.startLifetimeMultiplier;
        _boilingEmissionRate = _boilingEmission.rateOverTimeMultiplier;
        _boilingColor = _boilingMain.startColor;

        _steamEmission = fryingPanSteamParticles.emission;
        _steamEmissionRate = _steamEmission.rateOverTimeMultiplier;
    }

    public override void Tick()
    {
        base.Tick();

        float heat = _pan.fryingTool.fireProperty.value;
        float bubbleEmission = _pan.curves.fryingPanFireToBubblesEmissionCurve.Evaluate(heat);

        // Steam and boiling emission share one heat curve, which is the same curve FryingPanOil
        // uses for its bubbles.
        _boilingMain.startLifetimeMultiplier = _boilingLifeTimeMultiplier * _pan.curves.fryingPanFireToBubblesLifeTimeCurve.Evaluate(heat);

        _boilingEmission.rateOverTimeMultiplier = _boilingEmissionRate * bubbleEmission;
        _steamEmission.rateOverTimeMultiplier = _steamEmissionRate * bubbleEmission;

        // Like the oil bubbles, boiling ranges from the opaque oil colour to half brightness, and
        // the struct gradient is assigned back.
        Color boilingColor = _pan.oil.oilColor;
        boilingColor.a = 1f;
        _boilingColor.colorMin = boilingColor;
        boilingColor *= 0.5f;
        boilingColor.a = 1f;
        _boilingColor.colorMax = boilingColor;
        _boilingMain.startColor = _boilingColor;
    }

    /// <summary>
    /// The hit point is converted into fryingPanGraphics' local space and used as the emitter's
    /// local position, keeping the emitter's height. One particle is emitted per call.
    /// </summary>
    public void EmitParticles(Condiment condiment, Vector3 pos)
    {
        pos = _pan.fryingPanGraphics.InverseTransformPoint(pos);
        pos.y = fryingPanBubbleParticles.transform.localPosition.y;
        fryingPanBubbleParticles.transform.localPosition = pos;
        fryingPanBubbleParticles.Emit(1);

        Color bubbleColor = condiment.particles.color;
        bubbleColor.a = 1f;
        _bubblesColor.colorMin = bubbleColor;
        bubbleColor = condiment.particles.color * 0.8f;
        bubbleColor.a = 1f;
        _bubblesColor.colorMax = bubbleColor;
        _bubblesMain.startColor = _bubblesColor;
    }
}
