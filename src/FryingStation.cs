/*
 * A frying station that passes its station events (food landing, removal, condiment hits, start
 * and transition out) on to its frying pan, and pushes the table material along Z on setup.
 */
using UnityEngine;

public class FryingStation : Station
{
    [Header("Station Objects")]
    public FryingPan fryingPan;
    public Renderer tableRenderer;

    public override void Setup()
    {
        base.Setup();

        // The table gets its own material instance, with _PushZ set to -0.1 and the PUSH_Z keyword
        // on and PUSH_Z_OFF off.
        Material tableMat = tableRenderer.material;
        tableMat.SetFloat("_PushZ", -.1f);
        tableMat.EnableKeyword("PUSH_Z");
        tableMat.DisableKeyword("PUSH_Z_OFF");
    }

    public override void OnFinnishFoodLerp(SceneFood food)
    {
        // Food that finishes its lerp counts as an impact of strength 1 and is also passed to the
        // pan's audio.
        fryingPan.OnFoodImpactOnFloor(food, 1f);
        fryingPan.audioController.AddFoodImpact(food);
    }

    public override void OnFoodRemovedFromScene(SceneFood food)
    {
        fryingPan.OnFoodRemovedFromScene(food);
    }

    public override void OnStationTransitionOut()
    {
        base.OnStationTransitionOut();
        fryingPan.TurnOff();
    }

    public override void OnStationStart()
    {
        base.OnStationStart();
        fryingPan.TurnOn();
    }

    public override void OnCondimentParticleEnter(Condiment condiment, Vector3 position)
    {
        fryingPan.OnCondimentParticleEnter(condiment, position);
    }
}
