/*
 * Holds the restaurant scene's sound assets as an AudioHub subclass, split into nested
 * serializable groups with one public field for each group. Because each nested class is marked
 * [System.Serializable], Unity shows its public fields inside the hub's inspector, and the
 * [Header] attributes only add labels to the fields that follow them. No playback happens here:
 * the groups hold SAEffect one-shot assets and SALoop looping assets, the types that
 * AudioManager's PlayEffect and PlayLoop overloads accept.
 */
using UnityEngine;

public class AudioHubRestaurant : AudioHub
{
  /// <summary>
  /// Unity's serializer creates an instance for each serializable class field, so these group
  /// fields are filled even when nothing is assigned in the inspector. The sound fields inside a
  /// group can still be empty, and AudioManager returns null without playing when it is handed a
  /// null effect or loop.
  /// </summary>
  public AudioHubRestaurant.RestaurantGeneral general;
  public AudioHubRestaurant.Fridge fridge;
  public AudioHubRestaurant.Tray tray;
  public AudioHubRestaurant.ShaperTool shaperTool;
  public AudioHubRestaurant.Rolling rolling;
  public AudioHubRestaurant.Frying frying;
  public AudioHubRestaurant.Cutting cutting;
  public AudioHubRestaurant.Presentation presentation;
  public AudioHubRestaurant.Serving serving;
  public AudioHubRestaurant.Radio radio;

  /// <summary>
  /// Sounds shared across the whole restaurant scene: two ambience loops, door and door-bell open
  /// and close one-shots, and camera transition in and out sounds.
  /// </summary>
  [System.Serializable]
  public class RestaurantGeneral
  {
    [Header("Ambience")]
    public SALoop indoorAmbience;
    public SALoop outdoorAmbience;
    [Header("Door")]
    public SAEffect doorOpen;
    public SAEffect doorClose;
    public SAEffect doorBellOpen;
    public SAEffect doorBellClose;
    [Header("Transitions")]
    public SAEffect cameraTransitionIn;
    public SAEffect cameraTransitionOut;
  }

  /// <summary>
  /// Fridge sounds come in three labelled sets. The tumbler set pairs touch start and end one-shots
  /// with a loop and a roll-end sound. The put-back set has one effect per food size: small, medium
  /// and large.
  /// </summary>
  [System.Serializable]
  public class Fridge
  {
    [Header("Fridge General")]
    public SAEffect fridgeOpen;
    public SAEffect fridgeClose;
    public SALoop fridgeStaticLoop;
    [Header("Fridge Tumbler")]
    public SAEffect fridgeTumblerTouchStart;
    public SAEffect fridgeTumblerTouchEnd;
    public SALoop fridgeTumblerLoop;
    public SAEffect fridgeTumblerRollEnd;
    [Header("Fridge Food")]
    public SAEffect fridgePutBackFoodSmall;
    public SAEffect fridgePutBackFoodMedium;
    public SAEffect fridgePutBackFoodLarge;
  }

  /// <summary>
  /// Tray sounds. The condiment set has one lift, one put-back and one shake effect for each
  /// condiment. Salt and pepper share one lift and one put-back effect but have separate shake
  /// effects. The _effect and _loop suffixes mark one-shots and loops.
  /// </summary>
  [System.Serializable]
  public class Tray
  {
    [Header("Condiments")]
    public SAEffect LiftCondimentKetchup_effect;
    public SAEffect LiftCondimentLemonJuice_effect;
    public SAEffect LiftCondimentSaltPepper_effect;
    public SAEffect LiftCondimentSoy_effect;
    public SAEffect LiftCondimentWasabi_effect;
    public SAEffect PutBackCondimentKetchup_effect;
    public SAEffect PutBackCondimentLemonJuice_effect;
    public SAEffect PutBackCondimentSaltPepper_effect;
    public SAEffect PutBackCondimentSoy_effect;
    public SAEffect PutBackCondimentWasabi_effect;
    public SAEffect ShakeKetchup_effect;
    public SAEffect ShakeLemonJuice_effect;
    public SAEffect ShakePepper_effect;
    public SAEffect ShakeSalt_effect;
    public SAEffect ShakeSoy_effect;
    public SAEffect ShakeWasabi_effect;
    [Header("Tray General")]
    public SAEffect FoodOnTraySpot_effect;
    public SAEffect SwitchBetweenFoodCondiments_effect;
    public SAEffect TrayClose_effect;
    public SAEffect TrayOpen_effect;
    public SAEffect TraySpotIndication_effect;
    public SAEffect TrayTouchStartScroll_effect;
    public SALoop TrayScrollingLoop_loop;
    [Header("Trash Can")]
    public SAEffect TrashCanClose_effect;
    public SAEffect TrashCanMode_off_effect;
    public SAEffect TrashCanMode_on_effect;
    public SAEffect TrashCanOpen_effect;
    public SAEffect TrashingFood_large_effect;
    public SAEffect TrashingFood_medium_effect;
    public SAEffect TrashingFood_small_effect;
    /// <summary>
    /// Unlike the single fields around it, this is an array whose length is set in the inspector.
    /// Any index a caller uses must stay below that length.
    /// </summary>
    public SAEffect[] TrashingMusicality_effects;
    /// <summary>
    /// A loop that sits among the trash-can one-shots and has no _loop suffix.
    /// </summary>
    public SALoop TrashCanModeLoop;
    [Header("Magic Button")]
    public SAEffect magicTrayButtonAppear;
    public SAEffect magicTrayButtonDisappear;
    public SAEffect magicTrayButtonClick;
  }

  /// <summary>
  /// Shaper tool sounds in three sets: shape extrusion (start, end, and a loop with an empty
  /// variant), the rice hose, and the control panel's knob and slider touches.
  /// </summary>
  [System.Serializable]
  public class ShaperTool
  {
    [Header("Shape Creation")]
    public SAEffect SpitOutShape_effect;
    public SAEffect StartExtruding_effect;
    public SAEffect endExtruding_effect;
    public SALoop ExtrudingLoop_loop;
    public SALoop ExtrudingLoopEmpty_loop;
    [Header("Rice")]
    public SAEffect RiceHoseOnTouch_effect;
    public SAEffect RiceHoseTouchRelease_effect;
    public SAEffect RiseHoseSpitRice_effect;
    public SALoop RiceHoseLoop;
    [Header("Panel")]
    public SAEffect SelectShape_1_effect;
    public SAEffect SelectShape_2_effect;
    public SAEffect ShapeMachineRoundKnobTouchEnd_effect;
    public SAEffect ShapeMachineRoundKnobTouchStart_effect;
    public SAEffect ShapeMachineSelectShape_NEW_effect;
    public SAEffect SliderTouchSingleClick_NEW_effect;
    public SAEffect SliderTouchStart_effect;
    public SAEffect SliderTouchStartEnd_effect;
    public SAEffect RoundKnobSpinDragging;
    public SAEffect RiceNotification_effect;
  }

  /// <summary>
  /// Rolling sounds, plus the sheet and rice placement sets. Each set pairs grab or press one-shots
  /// with a loop and an end or release sound.
  /// </summary>
  [System.Serializable]
  public class Rolling
  {
    [Header("Rolling")]
    public SAEffect StartRollingTouch_effect;
    public SAEffect EndRollingTouch_effect;
    public SAEffect Unroll_effect;
    public SAEffect EndRollingFinished_effect;
    public SALoop RollingLoop_loop;
    [Header("Sheets")]
    public SAEffect PutSheetGrab_effect;
    public SAEffect PutSheetEnd_effect;
    public SAEffect SwitchSheet_effect;
    public SALoop PutSheetLoop_loop;
    public SAEffect PutSheetBreadGrab_effect;
    public SAEffect PutSheetBreadEnd_effect;
    public SALoop PutSheetBreadLoop;
    [Header("Rice")]
    public SAEffect PutRicePress_effect;
    public SAEffect PutRiceRelease_effect;
    public SAEffect PutRiceSplash_effect;
    public SALoop PutRiceMachineLoop_loop;
  }

  /// <summary>
  /// Frying sounds.
  /// </summary>
  [System.Serializable]
  public class Frying
  {
    /// <summary>
    /// Declared before any [Header], so the inspector shows it without a group label.
    /// </summary>
    public SALoop fryingPanLoop;
    [Header("Pan handling")]
    public SAEffect liftPan;
    public SAEffect dropPan;
    public SAEffect panHandling;
    public SALoop panMoveLoop;
    [Header("Food in pan")]
    public SAEffect foodDroppedInPanLight;
    public SAEffect foodDroppedInPanHeavy;
    public SALoop foodInPanLoop;
    public SALoop oilInPanLoop;
    [Header("Gas")]
    public SAEffect gasStart;
    /// <summary>
    /// The gas sounds hold several loops in one array, sized in the inspector, next to a single
    /// start effect.
    /// </summary>
    public SALoop[] gasLoops;
    [Header("Temperature Knob")]
    public SAEffect knobTurnUp;
    public SAEffect knobTurnOff;
    public SAEffect knobTouchStart;
    public SAEffect knobTouchEnd;
    public SAEffect knobIntensityLevelClick;
  }

  /// <summary>
  /// It has no fields, so it serializes with nothing in it and shows as an empty group in the
  /// inspector.
  /// </summary>
  [System.Serializable]
  public class Cutting
  {
  }

  /// <summary>
  /// Presentation sounds. Most plate events have separate wood and porcelain variants, and callers
  /// pick the one that matches the plate material.
  /// </summary>
  [System.Serializable]
  public class Presentation
  {
    [Header("Plates")]
    public SAEffect plateStackTouchDownWood;
    public SAEffect plateStackTouchDownPorcelain;
    public SAEffect platePorcelainStackDropPlate;
    public SAEffect plateWoodStackDropPlate;
    public SAEffect plateStackThrowAway;
    public SAEffect platePorcelainJumpIn;
    public SAEffect plateWoodenJumpIn;
    public SAEffect plateWoodOnConveyorBeltImpact;
    public SAEffect platePorcelainOnConveyorBeltImpact;
    public SAEffect plateThrowIn;
    public SAEffect plateWoodImpact;
    public SAEffect platePorcelainImpact;
    [Header("Turntable")]
    public SAEffect turntableLift;
    public SAEffect turntableDrop;
    public SALoop turntableSpinLoop;
    public SAEffect turntableThrowingOffPlate;
    [Header("Conveyor Belt")]
    public SALoop conveyorBeltLoop;
    /// <summary>
    /// Sticker box and sticker one-shots cover touch-down and release, lid opening, flying away and
    /// placement on food.
    /// </summary>
    [Header("Sticker Boxes")]
    public SAEffect stickerBoxLidOpen;
    public SAEffect stickerBoxTouchDown;
    public SAEffect stickerBoxTouchDownRelease;
    [Header("Stickers")]
    public SAEffect stickerTouchDown;
    public SAEffect stickerFlyingAway;
    public SAEffect stickerPlacedOnFood;
    /// <summary>
    /// Stacking indication and removal sounds, plus grid-cell indication sounds in ascending,
    /// descending and flat forms.
    /// </summary>
    [Header("Misc")]
    public SAEffect stackingIndication;
    public SAEffect stackingRemovalStart;
    public SALoop stackingRemovalLoop;
    public SAEffect gridCellIndicationAsc;
    public SAEffect gridCellIndicationDesc;
    public SAEffect gridCellIndicationFlat;
    public SAEffect guiRotationAppear;
    public SAEffect guiRotationDisappear;
  }

  /// <summary>
  /// Serving sounds also have wood and porcelain variants for grabbing plates and for plate
  /// impacts.
  /// </summary>
  [System.Serializable]
  public class Serving
  {
    public SAEffect plateGrabWood;
    public SAEffect plateGrabPorcelain;
    public SAEffect plateImpactWood;
    public SAEffect plateImpactPorcelain;
    public SAEffect servingTrayOut;
    public SAEffect servingTrayIn;
    public SAEffect chopsticksGrab;
  }

  /// <summary>
  /// Radio one-shots for noise, jumping, switching on and off, and touch in and out. There are no
  /// loops in this group.
  /// </summary>
  [System.Serializable]
  public class Radio
  {
    public SAEffect radioNoises;
    public SAEffect radioJump;
    public SAEffect radioOnOff;
    public SAEffect radioTouchIn;
    public SAEffect radioTouchOut;
  }
}
