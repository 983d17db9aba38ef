/*
 * Stores the game's animation and mapping curves in one Unity asset, sorted into nested
 * serializable classes by feature area so that each group folds out as its own section in the
 * inspector. The outer ScriptableObject holds one field per group, and callers reach a curve
 * through that group field and evaluate it themselves. The only logic is the food group's lookup,
 * which picks the impact curves for a given feel and falls back to the first entry. All values
 * live in the serialized asset, so field names, field types and the [Serializable] markers decide
 * whether saved data survives a code edit.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;


/// <summary>
/// Adds an Animation Curves/Hub entry to the editor's Assets &gt; Create menu, and new assets are
/// named Animation Curves by default. Objects share the asset by reference, so a change to a curve
/// here reaches every object that points at it. Changes made to it during play mode in the editor
/// stay in the asset afterwards.
/// </summary>
[CreateAssetMenu(fileName = "Animation Curves", menuName = "Animation Curves/Hub")]
public class AnimationCurveHub : ScriptableObject
{
    /// <summary>
    /// Each group is a plain serializable class rather than a separate asset, so its data is stored
    /// inside this one file. Unity matches saved values by field name, not by position, so moving
    /// fields or groups keeps their data. Renaming a field without FormerlySerializedAs leaves the
    /// old values unread. A field added later has no saved data in existing assets and starts at
    /// its type's default until someone edits it.
    /// </summary>
    public General general;
    public Accessories accessories;
    public Tools tools;
    public Tray tray;
    public Food food;
    public Condiments condiments;
    public ConveyorBelt conveyorBelt;
    public Character character;
    /// <summary>
    /// Inside AnimationCurveHub the name Camera refers to the nested Camera group below, not
    /// UnityEngine.Camera, so code in this class that needs the engine camera has to write the full
    /// name.
    /// </summary>
    public Camera camera;
    public ShapeMachine shapeMachine;
    public Plating plating;
    public RollTool rollTool;
    public FryingPan fryingPan;
    public DepthFakePhysics depthFakePhysics;
    public FridgeStation fridgeStation;
    public PlateStack plateStack;
    /// <summary>
    /// The field is plural while its type is the singular Shadow group, so uses appear as shadows
    /// and not under the type name.
    /// </summary>
    public Shadow shadows;
    public Radio radio;
    /// <summary>
    /// HeatManager here is only the nested group of curves declared at the end of this class and
    /// has no behaviour of its own.
    /// </summary>
    public HeatManager heat;
    /// <summary>
    /// As with Camera, the nested GUI class hides UnityEngine.GUI for any code written inside this
    /// class.
    /// </summary>
    public GUI gui;
    public CharacterAudio characterAudio;

    /// <summary>
    /// Unity saves a custom class field and shows it in the inspector only when the class is marked
    /// [Serializable], so the gui field would lose its curves without this attribute. Every nested
    /// group below carries the same marker for the same reason.
    /// </summary>
    [Serializable]
    public class GUI
    {
        /// <summary>
        /// Header only draws a bold label above the field in the inspector. It does not change how
        /// the field is saved or what it holds.
        /// </summary>
        [Header("Corner arrows")]
        public AnimationCurve cornerArrowAppearCurve;
        public AnimationCurve cornerArrowDisappearCurve;

        [Header("Rotate button")]
        public AnimationCurve pressRotationCurve;
        public AnimationCurve releaseOutRotationCurve;
        public AnimationCurve pressRotationLoopCurve;
    }

    [Serializable]
    public class General
    {
        /// <summary>
        /// AnimationCurve.Evaluate uses the curve's pre- and post-wrap modes outside its keyed time
        /// range, so inputs beyond the last key give whatever those modes produce and are not
        /// rejected.
        /// </summary>
        public AnimationCurve slowTimeCurve;
        public AnimationCurve remapExtrusionUVMapCurve;
    }

    [Serializable]
    public class Accessories
    {
        /// <summary>
        /// Unity draws the label once above appearCurve, and the fields that follow stay visually
        /// under it until the next Header, which is Tool GUI.
        /// </summary>
        [Header("Accessories")]
        public AnimationCurve appearCurve;
        public AnimationCurve appearScaleCurve;
        public AnimationCurve disappearScaleCurve;
        public AnimationCurve touchStartCurve;
        public AnimationCurve touchEndCurve;
        public AnimationCurve placeCurve;
        public AnimationCurve grabCurve;
        public AnimationCurve scaleCurve;
        public AnimationCurve fallOffCurve;
        public AnimationCurve highlightCurve;
        public AnimationCurve bounceHintCurve;

        [Header("Tool GUI")]
        public AnimationCurve toolGUIAppearCurve;
    }

    /// <summary>
    /// Along with plain curves, this group holds the per-feel impact table and the only lookup
    /// method in the asset.
    /// </summary>
    [Serializable]
    public class Food
    {
        [Header("Food - To scene from box")]
        public NormalizedVector3AnimationCurve lerpToSceneFromBoxTRSCurve;

        [Header("Food - To scene from tray")]
        public NormalizedVector3AnimationCurve lerpToSceneFromTrayTRSCurve;
        public NormalizedVector3AnimationCurve lerpGraphicsToSceneFromTrayTRSCurve;
        public NormalizedVector3AnimationCurve lerpGraphicsToSceneFromTrayWithTouchTRSCurve;

        [Header("Food - To scene from foodshaper")]
        public NormalizedVector3AnimationCurve lerpToSceneFromFoodShaperTRSCurve;

        [Header("Food - Fake depth pickup")]
        public AnimationCurve fakeDepthPickupHeightCurve;
        public NormalizedVector3AnimationCurve fakeDepthPickUpRoationCurve;

        [Header("Food - To box from tray")]
        public NormalizedVector3AnimationCurve lerpToBoxFromTrayTRSCurve;
        public AnimationCurve lerpToBoxFromTrayVerticalCurve;

        [Header("Food - Thrown away")]
        public AnimationCurve fallOffCurve;

        /// <summary>
        /// The order of entries matters because element 0 is the fallback that GetFeelCurves
        /// returns for any feel with no matching entry. The array needs at least one entry for that
        /// fallback to exist.
        /// </summary>
        [Header("Food - Impact")]
        public FoodFeelCurves[] foodFeelCurves;
        public AnimationCurve foodImpactSpeedToSpeedFactor;
        public AnimationCurve foodImpactSpeedToScaleFactor;

        /// <summary>
        /// Scans foodFeelCurves from index 0 and returns the first entry whose foodFeel equals
        /// feel, so when two entries share a feel the earlier one always wins and the later one is
        /// never returned. With entries [A, B] and a request for C, the loop checks A and B, finds
        /// no match, and returns A. An empty array makes the fallback index out of range and
        /// throws. A null array throws when Length is read.
        /// </summary>
        public FoodFeelCurves GetFeelCurves(FoodFeel feel)
        {
            for (int i = 0; i < foodFeelCurves.Length; i++)
            {
                FoodFeelCurves feelCurves = foodFeelCurves[i];
                // Comparison uses ==, so this matches on the value of foodFeel alone with no
                // ranking among entries, and the first equal entry ends the search.
                if (feelCurves.foodFeel == feel)
                {
                    return feelCurves;
                }
            }
            // Reached only when no entry matched, so index 0 acts as the default feel for every
            // unlisted value.
            return foodFeelCurves[0];
        }
    }

    /// <summary>
    /// One row of the impact table, pairing a feel value with its scale-reaction curve. It needs
    /// [Serializable] so it can be saved and edited as an element of the Food array.
    /// </summary>
    [Serializable]
    public class FoodFeelCurves
    {
        public FoodFeel foodFeel;
        public NormalizedVector2AnimationCurve impactReactionScaleCurve;
    }

    [Serializable]
    public class Tools
    {
        public AnimationCurve touchLerpCurve;
        public AnimationCurve cuttingSpeedToStrengthCurve;
        public AnimationCurve cuttingSlowTimeCurve;
        public AnimationCurve cutTrailReachTargetCurve;
    }

    /// <summary>
    /// Tray is the largest group, and its Header labels split it into inspector sections for the
    /// tray itself, the trash can, food placement on normal and temporary plates, and food moving
    /// between tray and scene. The labels do not affect any saved data.
    /// </summary>
    [Serializable]
    public class Tray
    {
        [Header("Open and close")]
        public AnimationCurve openCurve;
        public AnimationCurve closeCurve;

        [Header("Button")]
        public AnimationCurve showTrayButtonCurve;
        public AnimationCurve hideTrayButtonCurve;

        [Header("Temporal plates")]
        public AnimationCurve hideTemporalPlateCurve;

        [Header("Shadows")]
        public AnimationCurve shadowAppearCurve;
        public AnimationCurve shadowDisappearCurve;

        [Header("Highlight")]
        public AnimationCurve highlightAppearScaleCurve;
        public AnimationCurve highlightAppearAlphaCurve;
        public AnimationCurve highlightAppearRotationCurve;
        public AnimationCurve highlightAppearRotationLoopCurve;
        public AnimationCurve highlightDisappearScaleCurve;
        public AnimationCurve highlightDisappearAlphaCurve;
        public AnimationCurve highlightDisappearRotationCurve;

        [Header("Food scale")]
        public AnimationCurve foodScaleRemappingCurve;

        [Header("Hovering")]
        public Vector3AnimationCurve hoveringFoodRotationCurve;

        [Header("Trashcan")]
        public AnimationCurve trashCanLidPopUpCurve;
        public NormalizedVector3AnimationCurve trashCanLidPopUpOffsetCurve;
        public NormalizedVector3AnimationCurve trashCanLidPopUpRotationCurve;
        public AnimationCurve trashCanLidFallDownCurve;

        [Header("Trash Can - Backgrounds")]
        public AnimationCurve trashCanAlphaForTrashModeBackgroundCurve;
        public AnimationCurve trashCanAlphaForNormalModeBackgroundCurve;
        [Header("Trash Can - Prepare to throw Food")]
        public AnimationCurve trashCanPrepareThrowFoodAnimationTimeCurve;
        public Vector3AnimationCurve trashCanPrepareThrowFoodLidOffsetCurve;
        public Vector3AnimationCurve trashCanPrepareThrowFoodLidRotationCurve;
        public Vector3AnimationCurve trashCanPrepareThrowFoodBinRotationCurve;
        public Vector3AnimationCurve trashCanPrepareThrowFoodBinScaleCurve;
        [Header("Trash Can - Throw Food")]
        public NormalizedVector3AnimationCurve trashCanThrowFoodOffsetCurve;
        public NormalizedVector3AnimationCurve trashCanThrowFoodRotationCurve;
        public NormalizedVector3AnimationCurve trashCanThrowFoodScaleCurve;
        public AnimationCurve trashCanThrowFoodRemovePrepareFoodAnimationCurve;
        [Header("Trash Can - Trash Mode activation")]
        public AnimationCurve activateTrashCanModeOffsetCurve;
        public AnimationCurve deactivateTrashCanModeOffsetCurve;

        [Header("Tray Food - Food Motion")]
        public NormalizedVector3AnimationCurve foodCountChangeTrayFoodOffsetScaleTransitionCurve;
        public NormalizedVector3AnimationCurve foodCountChangeTrayFoodNormalPlateOffsetScaleTransitionCurve;
        public AnimationCurve foodCountChangeTrayFoodShadowTransitionCurve;
        public AnimationCurve foodCountChangeTrayFoodOverallScaleBasedOnAmountCurve;
        public AnimationCurve foodCountChangeTrayFoodOverallOffsetBasedOnAmountCurve;
        public AnimationCurve foodCountChangeTrayFoodOffsetBasedOnAmountCurve;
        public AnimationCurve foodCountChangeTrayFoodVerticalOffsetBasedOnAmountCurve;
        [Header("Tray Food - Placement on normal plates")]
        public AnimationCurve trayFoodOffsetDistributionCurve;
        public AnimationCurve trayFoodVerticalOffsetNormalPlateBasedOnAmountCurve;
        public AnimationCurve trayFoodHorizontalOffsetDistributionCurve;
        public AnimationCurve trayFoodHorizontalOffsetNormalPlateBasedOnAmountCurve;
        public AnimationCurve trayFoodRotationDistributionCurve;
        [Header("Tray Food - Placement on temporary plates")]
        public AnimationCurve trayFoodTemporaryPlateOffsetDistributionCurve;
        public AnimationCurve trayFoodTemporaryPlateVerticalOffsetNormalPlateBasedOnAmountCurve;
        public AnimationCurve trayFoodTemporaryPlateHorizontalOffsetDistributionCurve;
        public AnimationCurve trayFoodTemporaryPlateHorizontalOffsetNormalPlateBasedOnAmountCurve;
        public AnimationCurve trayFoodTemporaryPlateRotationDistributionCurve;
        [Header("Tray Food - Highlight on food")]
        public AnimationCurve trayFoodShadowStrengthBasedOnAmountCurve;
        public AnimationCurve trayFoodShadowStrengthDistributionCurve;

        [Header("Trash Can - Inside Bits")]
        public NormalizedVector3AnimationCurve trashCanInsideBitsThrowFoodBounceScaleCurve;
        public NormalizedVector3AnimationCurve trashCanInsideBitsAppearScaleCurve;
        public AnimationCurve trashCanInsideBitsDisappearScaleCurve;
        public AnimationCurve trashCanInsideBitsThrowFoodColorCurve;
        public AnimationCurve trashCanInsideBitsOffsetDueToFoodAmountCurve;

        [Header("Food - Jump to plate")]
        public Vector2AnimationCurve foodJumpToPlateCurve;
        public AnimationCurve foodJumpToPlateRotationCurve;
        public AnimationCurve foodJumpToPlateScaleCurve;
        public AnimationCurve foodJumpToPlateBounceCurve;
        public AnimationCurve foodJumpToPlateCurveWhileTrayTransitionCurve;

        [Header("Food - Reaction")]
        public Vector3AnimationCurve foodBouncePlateReactionRotationCurve;

        [Header("Food - Jump to scene")]
        public Vector2AnimationCurve foodJumpToSceneCurve;
        public AnimationCurve foodJumpToSceneRotationCurve;
        public AnimationCurve foodJumpToSceneScaleCurve;
        public AnimationCurve foodJumpToSceneDirectlyScaleCurve;

        [Header("Food - Move between tray and scene")]
        public Vector2AnimationCurve foodTransitionFromSceneToTrayScaleCurve;
        public Vector2AnimationCurve foodTransitionFromTrayToSceneScaleCurve;

        [Header("Food - Disappear")]
        public NormalizedVector2AnimationCurve foodDisappearScaleCurve;

        [Header("SubTrays - Open and close")]
        public AnimationCurve subTrayShowOffsetCurve;
        public AnimationCurve subTrayHideOffsetCurve;
    }

    [Serializable]
    public class NavigationBar
    {
        public AnimationCurve indicatorExpandCurve;
        public AnimationCurve indicatorContractCurve;
    }

    [Serializable]
    public class ConveyorBelt
    {
        [Header("Conveyor Belt General")]
        public AnimationCurve toServingStationCurve;
        public AnimationCurve toServingStationRotationCurve;
        public AnimationCurve toPlatingStationCurve;
        public AnimationCurve toPlatingStationRotationCurve;
        public AnimationCurve plateConveyorCurve;
        public AnimationCurve plateJumpCurve;
        public AnimationCurve plateRotationCurve;
        public AnimationCurve turntableDeliveredCurve;
        public AnimationCurve turntableDeliveredRotationCurve;
        public AnimationCurve conveyorScrollCurve;

        /// <summary>
        /// These two curves hold audio settings next to the belt's motion curves. An AnimationCurve
        /// stores any float-to-float mapping, not only motion over time.
        /// </summary>
        [Header("Conveyor Belt Audio")]
        public AnimationCurve conveyorVolumeCurve;
        public AnimationCurve conveyorPitchCurve;
    }

    [Serializable]
    public class Camera
    {
        public AnimationCurve zoomInCurve;
        public AnimationCurve zoomOutCurve;
    }

    [Serializable]
    public class Character
    {
        public AnimationCurve eatFoodPositionCurve;
    }

    [Serializable]
    public class ShapeMachine
    {
        [Header("Hose End")]
        public AnimationCurve hosePressNormalizedValues;
        public AnimationCurve hosePressCurve;
        public AnimationCurve hoseReleaseCurve;
        public AnimationCurve hoseSpawnFoodCurve;
        public NormalizedVector3AnimationCurve hoseSpawnRiceCurve;
        public NormalizedVector3AnimationCurve hoseSpawnRiceTransitionCurve;
        public AnimationCurve hoseChargingCurve;
        public AnimationCurve hoseChargingReadyCurve;
        public AnimationCurve hoseEmptyChargingFeedbackCurve;


        [Header("Food Getting extruded")]
        public AnimationCurve suctionFoodVerticalDisplacementCurve;

        /// <summary>
        /// Header text is display-only, so editing these labels never touches saved curves, unlike
        /// renaming the fields beneath them.
        /// </summary>
        [Header("Rice Poopper legs")]
        public NormalizedVector3AnimationCurve ricePooperLegsAppearCurve;
        public NormalizedVector3AnimationCurve ricePooperLegsDisappearCurve;

        [Header("Rice Poopper arms")]
        public AnimationCurve ricePooperArmsSpawnFoodCurve;

        [Header("Rice Poopper body")]
        public AnimationCurve ricePooperBodyAppearRotationCurve;
        public AnimationCurve ricePooperBodyDisappearRotationCurve;

        [Header("Hose")]
        public AnimationCurve hoseSuctionBulgeCurve;

        [Header("Extruder")]
        public Vector3AnimationCurve extruderVibrationOffsetCurve;
        public Vector3AnimationCurve extruderVibrationRotationCurve;
        public Vector3AnimationCurve extruderVibrationNoFoodOffsetCurve;
        public Vector3AnimationCurve extruderVibrationNoFoodRotationCurve;

        [Header("Body - Reaction to scale setting change")]
        public AnimationCurve bodyDueToScaleChangeTimeCurve;
        public Vector3AnimationCurve bodyOffsetDueToScaleChangeCurve;
        public Vector3AnimationCurve bodyRotationDueToScaleChangeCurve;

        [Header("Body - Reaction to twist setting change")]
        public AnimationCurve bodyDueToTwistChangeTimeCurve;
        public Vector3AnimationCurve bodyOffsetDueToTwistChangeCurve;
        public Vector3AnimationCurve bodyRotationDueToTwistChangeCurve;

        [Header("Body - Reaction to food impact")]
        public AnimationCurve bodyDueToFoodImpactTimeCurve;
        public Vector3AnimationCurve bodyOffsetDueToFoodImpactCurve;
        public Vector3AnimationCurve bodyRotationDueToFoodImpactCurve;
        public AnimationCurve bodyRotDueToFoodImpactFactorCurve;
        public AnimationCurve bodyFeedbackDueToFoodImpactBasedOnSpeedCurve;

        [Header("Nozzle - Retract reaction to shape setting change")]
        public AnimationCurve nozzleReactToShapeChangeRetractTimeCurve;
        public Vector2AnimationCurve nozzleReactToShapeChangeRetractScaleCurve;
        public AnimationCurve nozzleShapeReactToShapeChangeRetractScaleCurve;
        public Vector3AnimationCurve bodyOffsetDueToShapeChangeRetractCurve;
        public Vector3AnimationCurve bodyRotationDueToShapeChangeRetractCurve;

        [Header("Nozzle - Appear reaction to shape setting change")]
        public AnimationCurve nozzleReactToShapeChangeAppearTimeCurve;
        public Vector2AnimationCurve nozzleReactToShapeChangeAppearScaleCurve;
        public AnimationCurve nozzleShapeReactToShapeChangeAppearScaleCurve;
        public Vector3AnimationCurve bodyOffsetDueToShapeChangeAppearCurve;
        public Vector3AnimationCurve bodyRotationDueToShapeChangeAppearCurve;

        [Header("React to full shape extrusion load")]
        public AnimationCurve nozzleReactToFullShapeLoadTimeCurve;
        public Vector3AnimationCurve bodyOffsetDueToFullShapeLoadCurve;
        public Vector3AnimationCurve bodyRotationDueToFullShapeLoadCurve;
        public Vector2AnimationCurve nozzleReactToFullShapeLoadScaleCurve;
        public Vector2AnimationCurve nozzleReactToFullShapeLoadOffsetCurve;

        [Header("React to full shape extrusion release")]
        public AnimationCurve nozzleReactToFullShapeReleaseTimeCurve;
        public Vector3AnimationCurve bodyOffsetDueToFullShapeReleaseCurve;
        public Vector3AnimationCurve bodyRotationDueToFullShapeReleaseCurve;
        public Vector2AnimationCurve nozzleReactToFullShapeReleaseScaleCurve;
        public Vector2AnimationCurve nozzleReactToFullShapeReleaseOffsetCurve;

        [Header("Hole")]
        public AnimationCurve suctionHoleScaleStartCurve;
        public AnimationCurve suctionHoleScaleUpdateCurve;
        public AnimationCurve suctionHoleScaleEndCurve;
        public AnimationCurve suctionHoleScaleRemindNoFoodCurve;

        [Header("Control Panel")]
        public NormalizedVector3AnimationCurve controlPanelPressCurve;
        public AnimationCurve controlPanelDistanceToRotationCurve;
        public AnimationCurve controlPanelTouchOffsetToRotationCurve;
        public NormalizedVector3AnimationCurve controlPanelReleaseCurve;
        public AnimationCurve controlPanelSelectShape;
        public AnimationCurve controlPanelUnselectShape;
    }

    [Serializable]
    public class RollTool
    {
        [Header("Roll")]
        public AnimationCurve cylinderRollRadiusModifier;
        public AnimationCurve rollPullDistanceCurve;

        [Header("Rolling")]
        public AnimationCurve rollingProgressCurve;
        public AnimationCurve rollingMovementCylinderCurve;
        public AnimationCurve rollingMovementConeCurve;
        public AnimationCurve rollingProgressionCompletionCurve;
        public AnimationCurve rollDistanceToDirection;

        [Header("Rolling finnish click")]
        public AnimationCurve rollClickFinnishedScaleCurve;
        public AnimationCurve rollClickFinnishedRotationCurve;

        [Header("Rolling finnish move")]
        public AnimationCurve rollFinniehedMoveRotationCurve;
        public Vector3AnimationCurve rollFinniehedMoveRotationOffsetCurve;
        public AnimationCurve rollFinniehedMovePositionCurve;
        public AnimationCurve rollFinniehedMoveJumpCurve;

        [Header("RollPressure")]
        public AnimationCurve pressureStart, pressureRelease, pressureLoop;
        public AnimationCurve pullDistanceToMod, pressureScaleFalloff;

        [Header("Ingredient movement")]
        public AnimationCurve ingredientLimitForce;
        public AnimationCurve ingredientPickUpCurve;
        public AnimationCurve ingredientPickUpRotaitonCurve;
        public AnimationCurve ingredientRotationFromSpeed;

        [Header("Roll animation")]
        public AnimationCurve rollAnimationCurve;

        [Header("RollingLayers")]
        public AnimationCurve sheetRotationFromSpeed;

        [Header("Ingredients when rolling")]
        public AnimationCurve ingredientAlignCylinderCurve;
        public AnimationCurve ingredientAlignConeCurve;
        public Vector2AnimationCurve ingredientAlignScaleCurve;
        /// <summary>
        /// Space only adds a vertical gap between sub-groups of fields in the inspector and changes
        /// no data.
        /// </summary>
        [Space]
        public AnimationCurve ingredientScaleDownTargetLerpCurve;
        public AnimationCurve ingredientScaleDownCurve;
        [Space]
        public AnimationCurve ingredientPressureMoveCurve;
        public AnimationCurve ingredientPressureLerpInCurve;

        [Header("Stack Switching")]
        public AnimationCurve switchStackShadowScaleCurve;

        [Header("Rice pooper")]
        public AnimationCurve ricePooperGoDownCurve;
        public AnimationCurve ricePooperDownLoopCurve;
        /// <summary>
        /// FormerlySerializedAs makes Unity load a curve saved under the key ricePooperGoGoUpCurve
        /// into this field, so older assets keep their data. Removing the attribute before those
        /// assets are saved again would leave this curve at its default.
        /// </summary>
        [FormerlySerializedAs("ricePooperGoGoUpCurve")] public AnimationCurve ricePooperGoUpCurve;

        [Header("Rice splash")]
        public AnimationCurve riceSplashAnimationCurve;
        public AnimationCurve riceSplashTopScaleCurve;
        public AnimationCurve riceBlendCurve;

        [Header("Sheet dispenser")]
        public AnimationCurve addToWorkplaceHeightCurve;
        [Space]
        public AnimationCurve distanceToPullCurve;
        public AnimationCurve pullOutToBlendCurve;
        public AnimationCurve pullOutToSpeedCurve;

        [Header("Sheet dispenser Wave")]
        public AnimationCurve waveHeightCurve;
        public AnimationCurve waveRotationCurve;
        public AnimationCurve waveStrenghtCurve;
        public AnimationCurve waveProgressAnimation;

        [Header("Rattle")]
        public AnimationCurve rattleIntensityCurve;
    }

    [Serializable]
    public class DepthFakePhysics
    {
        public AnimationCurve fallCurve;
        public AnimationCurve fallRotationBackLerp;
    }

    [Serializable]
    public class Plating
    {
        [Header("Ingredients")]
        public AnimationCurve platingIngredientCurve;
        public AnimationCurve platingBounceHintCurve;
        public AnimationCurve platingBounceImpactCurve;
        public AnimationCurve platingJumpUpCurve;
        public AnimationCurve platingStackJumpAmountCurve;
        public AnimationCurve platingFoodHighlightCurve;

        [Header("Plate Switching")]
        public AnimationCurve plateSwitchLiftFromStackCurve;
        public AnimationCurve plateSwitchDropFromStackCurve;
        public AnimationCurve plateSwitchLiftDragCurve;
        public AnimationCurve plateSwitchPreviousPlateRemoveCurve;
        public AnimationCurve plateSwitchNextPlateAppearCurve;
        public AnimationCurve plateSwitchCurrentPlateMoveCurve;
        public AnimationCurve plateSwitchBounceIn;
        public AnimationCurve plateSwitchFoodGridLerpCurve;
        public AnimationCurve plateSwitchSplineInToTurnTableWeightCurve;
        public AnimationCurve plateSwitchSplineInToTurnTableRotationWeightCurve;
        public AnimationCurve plateSwitchStackJump;
        public AnimationCurve plateScrapScaleCurve;
    }

    [Serializable]
    public class Condiments
    {
        [Header("Condiment - Pick up animation")]
        public NormalizedVector3AnimationCurve pickUpCondimentCurve;
        public NormalizedVector3AnimationCurve pickUpCondimentRotCurve;

        [Header("Condiment - Release animation")]
        public NormalizedVector3AnimationCurve releaseCondimentCurve;
        public AnimationCurve releaseCondimentHeightCurve;
        public Vector2AnimationCurve releaseCondimentScaleCurve;
        public NormalizedVector3AnimationCurve releaseCondimentBounceCurve;
        public AnimationCurve releaseCondimentBounceRotationCurve;

        [Header("Condiment - Shake animation")]
        public NormalizedVector3AnimationCurve shakeCondimentCurve;
    }

    [Serializable]
    public class FridgeStation
    {
        [Header("Open/Close door")]
        public AnimationCurve fridgeOpenDoor;
        public AnimationCurve fridgeCloseDoor;

        public AnimationCurve fridgeOpenDoorTumbleRotation;
        public AnimationCurve fridgeCloseDoorTumbleRotation;

        [Header("Interaction curves")]
        public AnimationCurve goToTargetCurve;
        public AnimationCurve fridgeTouchDownRotation;
        public NormalizedVector3AnimationCurve fridgeTouchDownOffsetAnimationCurve;
        public AnimationCurve fridgeTouchReleaseAnimationCurve;
        public NormalizedVector3AnimationCurve fridgeReactToImpactOffsetAnimationCurve;
        public AnimationCurve fridgeReactToImpactRotationAnimationCurve;

        [Header("Fridge Audio")]
        public AnimationCurve fridgeTumblerLoopVolume;
        public AnimationCurve fridgeTumblerLoopPitch;

        [Header("Food Behaviour")]
        public NormalizedVector3AnimationCurve foodReactToGrabFoodOnBoxOffsetCurve;
        public Vector3AnimationCurve foodReactToGrabFoodOnBoxRotationCurve;
        public Vector3AnimationCurve foodReactToGrabFoodOnBoxScaleCurve;

        public AnimationCurve foodReactionsDistanceToStrengthCurve;
        public NormalizedVector3AnimationCurve foodReactToRowMovementRotationCurve;
        public NormalizedVector3AnimationCurve foodDisappearCurve;
    }

    /// <summary>
    /// Reached from the hub through the field named shadows.
    /// </summary>
    [Serializable]
    public class Shadow
    {
        public Vector2AnimationCurve appearOffsetScaleCurve;
        public Vector2AnimationCurve appearFromCutOffsetScaleCurve;
    }

    [Serializable]
    public class FryingPan
    {
        public NormalizedVector3AnimationCurve fryingPanPressCurve;
        public AnimationCurve fryingPanPressOffsetCurve;
        public Vector2AnimationCurve fryingPanRotationBasedOnCenterOffsetCurve;
        public NormalizedVector3AnimationCurve fryingPanReleaseCurve;
        public AnimationCurve fryingPanReleaseOffsetCurve;
        public NormalizedVector3AnimationCurve fryingPanImpactCurve;
        public AnimationCurve fryingPanImpactRotationFromStrengthCurve;
        public AnimationCurve fryingPanImpactOffsetCurve;
        public AnimationCurve fryingPanImpactOffsetFromStrengthCurve;
        public NormalizedVector3AnimationCurve fryingPanFoodRotationJump;
        public AnimationCurve fryingPanFoodOffsetJumpCurve;
        public AnimationCurve fryingPanFoodMassToJumpFactorCurve;
        public AnimationCurve fryingPanFoodDistanceToJumpStrengthCurve;
        public AnimationCurve fryingPanFoodSpeedToJumpStrengthCurve;
        public AnimationCurve fryingPanFoodDistanceToJumpRotationStrengthCurve;

        public AnimationCurve fryingPanRotationToSpeedFactorCurve;
        public AnimationCurve fryingPanSurfaceOffsetCurve;
        public Vector2AnimationCurve fryingPanTouchRemapCurve;
        public AnimationCurve fryingPanFireLevelToStrengthCurve;
        public AnimationCurve fryingPanDistanceToFireStrengthCurve;
        public AnimationCurve fryingPanVerticalDistanceToFireStrengthCurve;
        public AnimationCurve fryingPanFireAnimationTimeCurve;
        public Vector3AnimationCurve fryingPanFireLevelRotationCurve;
        public Vector3AnimationCurve fryingPanFireLevelOffsetCurve;


        [Header("Graphics")]
        public AnimationCurve fryingPanFireStrengthToFlameLengthCurve;
        public AnimationCurve fryingPanFireStrengthToFlameWidthCurve;
        public AnimationCurve fryingPanFireStrengthToFlameWobbleFactorCurve;

        [Header("Oil")]
        public AnimationCurve fryingPanRotationToOilBlendShapeCurve;
        public AnimationCurve fryingPanLiquidToOilAmountCurve;
        public AnimationCurve fryingPanFireToOilEvaporationFactorCurve;
        public NormalizedVector2AnimationCurve fryingPanOilReactToPourScaleCurve;

        [Header("Bubbles")]
        public AnimationCurve fryingPanFireToBubblesEmissionCurve;
        public AnimationCurve fryingPanFireToBubblesLifeTimeCurve;

        [Header("Butter")]
        public AnimationCurve fryingPanFireStrengthToButterLifeTimeCurve;
        public Vector2AnimationCurve fryingPanButterLifeTimeToScaleCurve;
    }

    [Serializable]
    public class PlateStack
    {
        [Header("Falling plate")]
        public AnimationCurve fallingPlateBounceCurve;
        public AnimationCurve fallingPlateBounceRotationCurve;
        public AnimationCurve fallingPlateBounceWobbelingStrenght;
        [Space]
        public AnimationCurve fallingPlateWobbelingStrenght;
        public AnimationCurve fallingPlateWobbelingStart;
        /// <summary>
        /// Both attributes act only on layout, so a gap and the Stack rattle label both appear
        /// above stackRattleFalloff in the inspector.
        /// </summary>
        [Space]
        [Header("Stack rattle")]
        public AnimationCurve stackRattleFalloff;
        public AnimationCurve stackRattleStrenghtCurve;
        public AnimationCurve stackRattleRotationCurve;
        [Space]
        [Header("Stack clearing")]
        [FormerlySerializedAs("stackClearingMovement")] public AnimationCurve stackClearingHorizontalMovement;
        public AnimationCurve stackClearingVerticalMovement;
        public AnimationCurve stackClearingWobelingStrenght;
        public AnimationCurve stackClearingStaggering;
        [Space]
        public AnimationCurve stackTrayShadowSize;
    }

    [Serializable]
    public class Radio
    {
        [Header("Volume")]
        public AnimationCurve volumeKnobCurve;

        [Header("Frequency")]
        public AnimationCurve frequencyDisplayCurve;

        [Header("Beats")]
        public AnimationCurve[] onBeatCurves;
    }

    [Serializable]
    public class HeatManager
    {
        [Header("heat dissipation")]
        public AnimationCurve heatToDissipationSpeedCurve;

        public AnimationCurve heatToSteamFrequencyCurve;
        public AnimationCurve heatToOilBublesFrequencyCurve;
        public AnimationCurve heatToOilBublesSpeedCurve;
    }

    /// <summary>
    /// Holds a single curve but is still wrapped in a group like the others, so callers reach it as
    /// characterAudio.audioVolumeFromDistance.
    /// </summary>
    [Serializable]
    public class CharacterAudio
    {
        public AnimationCurve audioVolumeFromDistance;
    }
}
