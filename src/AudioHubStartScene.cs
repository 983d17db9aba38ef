/*
 * Holds the start scene's outdoor ambience loop and logo-appear effect.
 */
using UnityEngine;

public class AudioHubStartScene : AudioHub
{
  [Header("Ambience")]
  public SALoop outdoorAmbience;
  [Header("Logo")]
  public SAEffect logoAppear;
}
