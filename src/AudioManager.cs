/*
 * Static front end that turns world positions, touches or explicit pans into a stereo pan and a
 * volume, then hands playback to the SimplyAudio singleton. Every PlayEffect and PlayEffectDelayed
 * overload returns null, without playing, when the effect is null or when no SimplyAudio instance
 * exists. Positions are projected to screen pixels with a camera and mirrored when they are behind
 * it, and GetPan then maps the pixel x to a pan centred on zero. The PlayLoop overloads pass the
 * caller's SASource through to SimplyAudio.PlayLoop, return the source it gives back, and scale
 * the loop volume by the shared levelLoadingVolume.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager
{
  /// <summary>
  /// Shared multiplier for every loop started through PlayLoop. A value of 1 leaves volumes
  /// unchanged. One-shot effects ignore it.
  /// </summary>
  public static float levelLoadingVolume = 1f;

  private static SASource EditorNullrefWarning()
  {
    return null;
  }

  /// <summary>
  /// A missing SimplyAudio instance is treated as a scene that is still loading, and the effect
  /// calls then play nothing.
  /// </summary>
  private static bool IsLoadingScene()
  {
    return SingleBehaviour<SimplyAudio>.Instance == null;
  }

  /// <summary>
  /// A null touch leaves the pan at 0, which is centre. Otherwise the touch's x position is taken
  /// as a screen pixel value.
  /// </summary>
  public static SASource PlayEffect(SAEffect effect, STTouch touch, float volume = -1, float pitch = -1)
  {
    if (effect != null)
    {
      if (!IsLoadingScene())
      {
        float pan = 0;
        if (touch != null)
        {
          pan = AudioManager.GetPan(touch.Position.x);
        }
        return AudioManager.PlayEffect(effect, pan, volume, pitch);
      }
      return null;
    }

    return EditorNullrefWarning();
  }

  public static SASource PlayEffect(SAEffect effect, Vector3 pos, float volume = -1, float pitch = -1)
  {
    if (effect != null)
    {
      if (!IsLoadingScene())
      {
        Vector3 screenPos = SingleBehaviour<SimplyAudio>.Instance.mainCamera.WorldToScreenPoint(pos);
        // A point behind the camera projects to a flipped x, so the code mirrors it across the
        // screen: with a 1000-pixel-wide screen, x = 200 becomes 800.
        if (screenPos.z < 0)
        {
          //Mirror the pan, as it's behind us
          screenPos.x = Screen.width - screenPos.x;
        }
        // A volume of zero or below, including the default -1, falls back to effect.BaseVolume.
        // The pitch is passed on unchanged.
        return SingleBehaviour<SimplyAudio>.Instance.PlayEffectSetPan(effect, volume > 0 ? volume : effect.BaseVolume, GetPan(screenPos.x), pitch);
      }
      return null;
    }

    return EditorNullrefWarning();
  }

  /// <summary>
  /// Same as the overload above, but it projects with the given camera instead of SimplyAudio's
  /// main camera.
  /// </summary>
  public static SASource PlayEffect(SAEffect effect, Vector3 pos, Camera camera, float volume = -1, float pitch = -1)
  {
    if (effect != null)
    {
      if (!IsLoadingScene())
      {
        Vector3 screenPos = camera.WorldToScreenPoint(pos);
        if (screenPos.z < 0)
        {
          //Mirror the pan, as it's behind us
          screenPos.x = Screen.width - screenPos.x;
        }
        return SingleBehaviour<SimplyAudio>.Instance.PlayEffectSetPan(effect, volume > 0 ? volume : effect.BaseVolume, GetPan(screenPos.x), pitch);
      }
      return null;
    }

    return EditorNullrefWarning();
  }

  public static SASource PlayEffect(SAEffect effect, Transform trans, float volume = -1, float pitch = -1)
  {
    if (effect != null)
    {
      if (!IsLoadingScene())
      {
        Vector3 screenPos = SingleBehaviour<SimplyAudio>.Instance.mainCamera.WorldToScreenPoint(trans.position);
        if (screenPos.z < 0)
        {
          //Mirror the pan, as it's behind us
          screenPos = -screenPos;
        }
        // The sound is attached to trans through SimplyAudio's tracking call, so no pan is passed
        // here. Only the volume fallback and the pitch are applied.
        return SingleBehaviour<SimplyAudio>.Instance.PlayEffectSetTrackingTransform(effect, trans, volume > 0 ? volume : effect.BaseVolume, pitch);
      }
      return null;
    }

    return EditorNullrefWarning();
  }

  public static SASource PlayEffectDelayed(SAEffect effect, Transform trans, float volume = -1, float pitch = -1, float delay = 0)
  {
    if (effect != null)
    {
      if (!IsLoadingScene())
      {
        Vector3 screenPos = SingleBehaviour<SimplyAudio>.Instance.mainCamera.WorldToScreenPoint(trans.position);
        if (screenPos.z < 0)
        {
          //Mirror the pan, as it's behind us
          screenPos = -screenPos;
        }
        // Same as the tracking overload above, with the delay handed to SimplyAudio's delayed
        // tracking call.
        return SingleBehaviour<SimplyAudio>.Instance.PlayEffectDelayedSetTrackingTransform(effect, trans, volume > 0 ? volume : effect.BaseVolume, pitch, delay);
      }
      return null;
    }

    return EditorNullrefWarning();
  }

  public static SASource PlayEffect(SAEffect effect, float pan = 0, float volume = -1, float pitch = -1)
  {
    if (effect != null)
    {
      if (!IsLoadingScene())
      {
        // The pan is used exactly as given, with no projection, so values are expected in the
        // range GetPan produces.
        return SingleBehaviour<SimplyAudio>.Instance.PlayEffectSetPan(effect, volume > 0 ? volume : effect.BaseVolume, pan, pitch);
      }
      return null;
    }

    return EditorNullrefWarning();
  }

  public static SASource PlayEffectDelayed(SAEffect effect, float pan = 0, float volume = -1, float pitch = -1, float delay = 0)
  {
    if (effect != null)
    {
      if (!IsLoadingScene())
      {
        return SingleBehaviour<SimplyAudio>.Instance.PlayEffectDelayed(effect, volume > 0 ? volume : effect.BaseVolume, pan, pitch, delay);
      }
      return null;
    }

    return EditorNullrefWarning();
  }

  public static SASource PlayLoop(SALoop effect, SASource source, Vector3 pos)
  {
    // pos.x is passed to GetPan as a horizontal pixel value as it stands, without any camera
    // projection.
    return PlayLoop(effect, source, GetPan(pos.x));
  }

  public static SASource PlayLoop(SALoop effect, SASource source, STTouch touch)
  {
    return PlayLoop(effect, source, GetPan(touch.Position.x));
  }

  public static SASource PlayLoop(SALoop effect, SASource source, STTouch touch, float volumeMultiplier)
  {
    return PlayLoop(effect, source, GetPan(touch.Position.x), volumeMultiplier);
  }

  public static SASource PlayLoop(SALoop effect, SASource source, STTouch touch, float volumeMultiplier, float pitch)
  {
    return PlayLoop(effect, source, GetPan(touch.Position.x), volumeMultiplier, pitch);
  }

  public static SASource PlayLoop(SALoop effect, SASource source, float pan = 0)
  {
    if (effect != null)
    {
      // The volume is scaled after the loop starts, by multiplying the AudioSource's volume. The
      // pan and volume are set only when a source with an AudioSource comes back.
      source = SingleBehaviour<SimplyAudio>.Instance.PlayLoop(effect, source);
      if (source != null && source.Source != null)
      {
        source.Source.panStereo = pan;
        source.Source.volume *= levelLoadingVolume;
      };
      return source;
    }
    return EditorNullrefWarning();
  }

  public static SASource PlayLoop(SALoop effect, SASource source, float pan, float volumeMultiplier, float pitch = float.MinValue)
  {
    if (effect != null)
    {
      // float.MinValue marks that no pitch was given, and the loop's own pitch is used instead: a
      // PitchOffset of 0.1 gives a pitch of 1.1.
      if (pitch == float.MinValue)
      {
        pitch = 1 + effect.PitchOffset;
      };
      volumeMultiplier *= levelLoadingVolume;
      source = SingleBehaviour<SimplyAudio>.Instance.PlayLoop(effect, source, volumeMultiplier, pitch);
      if (source != null && source.Source != null)
      {
        source.Source.panStereo = pan;
      };
      return source;
    }
    return EditorNullrefWarning();
  }

  public static SASource PlayLoop(SALoop effect, SASource source, Transform trackingTransform, float volumeMultiplier = 1, float pitch = float.MinValue)
  {
    if (effect != null)
    {
      if (pitch == float.MinValue)
      {
        pitch = 1 + effect.PitchOffset;
      };
      volumeMultiplier *= levelLoadingVolume;
      // The loop follows trackingTransform, so no pan is set here, unlike the pan overloads.
      source = SingleBehaviour<SimplyAudio>.Instance.PlayLoop(effect, source, trackingTransform,
        volumeMultiplier, pitch);
      return source;
    }
    return EditorNullrefWarning();
  }

  public static SASource PlayLoop(SALoop effect, SASource source, Vector3 pos, float volumeMultiplier, float pitch)
  {
    // Projects with SimplyAudio's main camera and mirrors points behind it, as PlayEffect does,
    // before passing a pan to the overload above.
    Vector3 screenPos = SingleBehaviour<SimplyAudio>.Instance.mainCamera.WorldToScreenPoint(pos);
    if (screenPos.z < 0)
    {
      //Mirror the pan, as it's behind us
      screenPos.x = Screen.width - screenPos.x;
    }
    float pan = AudioManager.GetPan(screenPos.x);
    return PlayLoop(effect, source, pan, volumeMultiplier, pitch);
  }

  /// <summary>
  /// Pans from [-0.4f, 0.4f]
  /// </summary>
  /// <param name="horizontalPixelValue"></param>
  /// <returns></returns>
  public static float GetPan(float horizontalPixelValue)
  {
    //0.8f magnitude
    const float magnitude = 0.8f;
    // Normalises x to the 0–1 screen range and centres it. With a 1000-pixel screen, x = 750 gives
    // (0.75 − 0.5) × 0.8 = 0.2. Pixel values outside the screen give pans beyond ±0.4.
    return ((horizontalPixelValue / (float)Screen.width) - 0.5f) * magnitude;
  }

  public static float GetPan(Vector3 position, Camera camera)
  {
    // Does not mirror points behind the camera, unlike the PlayEffect overloads.
    return AudioManager.GetPan(camera.WorldToScreenPoint(position).x);
  }

  public static float GetVolume(Vector3 position, Camera camera)
  {
    Vector3 screenPos = camera.WorldToScreenPoint(position);
    // Mathf.Lerp clamps t to 0–1, so any point on screen gives t ≤ 0 and a volume of 1. Off screen
    // the volume fades: at x = 1.5 × width, |1.5 − 0.5| / 0.5 = 2, and t = (2 − 1) / 2 = 0.5, so
    // the volume is 0.5. It reaches 0 at x = 2 × width.
    return Mathf.Lerp(1f, 0f, (((Mathf.Abs((screenPos.x / (float)Screen.width) - 0.5f) / 0.5f) - 1f) / 2f));
  }

  public static float GetPitchFromNote(float note)
  {
    //Formula: 1 * 2 ^ (note / 12)
    return 1.0f * Mathf.Pow(1.05946f, note);
  }
}
