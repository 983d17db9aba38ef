/*
 * Base for the audio controllers: holds shared lowpass cutoff settings for outdoor ambience and
 * empty virtual Setup and UnSetup hooks that subclasses extend.
 */
using UnityEngine;

public class AudioController : MonoBehaviour
{
    protected string _outdoorAmbienceCutoffFreqName = "OutdoorAmbienceLowpassCutoffFreq";
    protected float _outdoorAmbienceFreqMin = 351.0f;

    protected float _outdoorAmbienceFreqStartScreenMax = 22000.0f;

    protected float _outdoorAmbienceFreqRestaurantMax = 16000.0f;

    public virtual void Setup()
    {
    }

    public virtual void UnSetup()
    {
    }
}
