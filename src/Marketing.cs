/*
 * Provides static debug tooling that registers controls under the "Marketing" group of DebugGUI to
 * pick character reactions, play them after a short delay with the HUD hidden, and toggle a
 * chroma-key mode. Chroma mode moves the chosen objects onto layer 31 and makes the main camera
 * draw only that layer on green without anti-aliasing. Turning it off restores the saved mask and
 * anti-aliasing. Delayed work runs as coroutines on Game.Instance, held in two static slots so a
 * new request cancels the pending one.
 */
using System.Collections;
using UnityEngine;

public static class Marketing 
{
    public enum Chroma
    {
        None,
        Character,
        Food,
    }

    public static Chroma renderChroma = Chroma.None;
    public static CharacterFoodPhysicallReaction physicalReaction = CharacterFoodPhysicallReaction.None;
    /// <summary>
    /// No initializer, so it holds the enum's default value until the dropdown sets it.
    /// </summary>
    public static CharacterFoodNormalReaction normalReaction;
    public static CharacterPlateReaction plateReaction = CharacterPlateReaction.None;

    private static int _cameraAntialiasing;
    private static int _cameraCullingMask;
    /// <summary>
    /// _waitCoroutine holds the pending delayed trigger and _trigger the pending ChewCompleted
    /// call, at most one each.
    /// </summary>
    private static Coroutine _waitCoroutine;
    private static Coroutine _trigger;

    public static void Setup()
    {
        RenderChromaDebugGUI();
        RenderCharacterAnimationDebugGUI();
    }

    public static void RenderChromaDebugGUI()
    {
        // This toggle only switches between Character and None.
        DebugGUI.Instance.Toggle("Toggle Chroma", value =>
        {
            SetRenderChroma(value ? Chroma.Character : Chroma.None);
        }, renderChroma != Chroma.None, "Marketing");
    }
    
    public static void RenderCharacterAnimationDebugGUI()
    {
        // Controls are registered only when Game.Instance exists, since they start coroutines on
        // it and use its character manager.
        if (Game.Instance != null)
        {
            DebugGUI.Instance.Dropdown<CharacterFoodNormalReaction>("Food reaction", value =>
            {
                normalReaction = value;
            }, normalReaction, "Marketing");

            DebugGUI.Instance.Dropdown<CharacterFoodPhysicallReaction>("Super Reaction", value =>
            {
                physicalReaction = value;
            }, physicalReaction, "Marketing");

            DebugGUI.Instance.Button("Food Anim", () =>
            {
                // Stopping the earlier pending coroutine means rapid presses play one animation,
                // 0.1 s after the last press.
                if (_waitCoroutine != null)
                {
                    Game.Instance.StopCoroutine(_waitCoroutine);
                    _waitCoroutine = null;
                }
                _waitCoroutine = Game.Instance.StartCoroutine(WaitAndRun(0.1f, () =>
                {
                    DebugManager.Instance.SetHudActive(false);
                    TriggerAnimation();
                }));
                
            }, "Marketing");
            
            DebugGUI.Instance.Dropdown<CharacterPlateReaction>("Plate React", value =>
            {
                // Choosing a value stores it and schedules the plate reaction 0.5 s later in the
                // same pending slot as Food Anim, so either request cancels the other.
                plateReaction = value;
                if (_waitCoroutine != null)
                {
                    Game.Instance.StopCoroutine(_waitCoroutine);
                    _waitCoroutine = null;
                }
                _waitCoroutine = Game.Instance.StartCoroutine(WaitAndRun(0.5f, () =>
                {
                    DebugManager.Instance.SetHudActive(false);
                    TriggerPlateReaction();
                }));
            }, plateReaction, "Marketing");
        }
    }

    public static void TriggerPlateReaction()
    {
        if (Game.Instance.characterManager != null)
        {
            // Cancels a pending ChewCompleted from an earlier food animation so it does not fire
            // during this plate reaction.
            if (_trigger != null)
            {
                Game.Instance.StopCoroutine(_trigger);
                _trigger = null;
            }
            Character character = Game.Instance.characterManager.GetActiveCharacter();
            character.characterAnimator.TriggerPlateAnimation(plateReaction);
        }
    }
    
    private static void TriggerAnimation()
    {
        if (Game.Instance.characterManager != null)
        {
            if (_trigger != null)
            {
                Game.Instance.StopCoroutine(_trigger);
                _trigger = null;
            }
            Character character = Game.Instance.characterManager.GetActiveCharacter();
            character.characterAnimator.TriggerAnimation(normalReaction, physicalReaction);
            // ChewCompleted runs 1 s after the animation starts unless a later trigger stops it
            // first.
            _trigger = Game.Instance.StartCoroutine(SetChewCompleted(1f, character));
        }
    }

    /// <summary>
    /// Method to create an instance of an interval with a delegate.
    /// </summary>
    /// <param name="seconds">Delay in seconds</param>
    /// <param name="somethingDelegate">Delegate to invoke</param>
    private static IEnumerator WaitAndRun(float seconds, Utils.OnSomethingDelegate somethingDelegate)
    {
        yield return new WaitForSeconds(seconds);
        somethingDelegate();
    }

    private static IEnumerator SetChewCompleted(float seconds, Character character)
    {
        yield return new WaitForSeconds(seconds);
        character.characterAnimator.ChewCompleted();
    }

    private static void SetRenderChroma(Chroma chromaValue)
    {
        // Setting the same value again does nothing, so the saved mask and anti-aliasing are not
        // overwritten.
        if (renderChroma != chromaValue)
        {
            renderChroma = chromaValue;
            int colorLayerId = 31;
            int defaultLayerID = LayerMask.NameToLayer("Default");
            if (Game.Instance != null)
            {
                // On every change, characters return to Default and foods to Food or PlatingFood
                // first, so switching between Character and Food never leaves both on the chroma
                // layer.
                Character[] characters = Game.Instance.characterManager.characters;
                for (int i = 0; i < characters.Length; i++)
                    characters[i].gameObject.SetLayerRecursively(defaultLayerID);

                int foodLayerId = LayerMask.NameToLayer("Food");
                FoodManager foodManager = Game.Instance.foodManager;
                for (int i = 0; i < foodManager.sceneFoods.Count; i++)
                    foodManager.sceneFoods[i].gameObject.SetLayerRecursively(foodLayerId);

                int foodOnPlateLayerId = LayerMask.NameToLayer("PlatingFood");
                for (int i = 0; i < foodManager.platingFoods.Count; i++)
                    foodManager.platingFoods[i].gameObject.SetLayerRecursively(foodOnPlateLayerId);
            }

            // Modify camera
            Camera mainCamera = Camera.main;

            // Set current culling mask as the old one
            if (mainCamera.cullingMask != (1 << colorLayerId))
            {
                // Saved only when the mask is not already chroma-only, so switching directly
                // between two chroma modes keeps the original mask for restoring.
                _cameraCullingMask = mainCamera.cullingMask;
            }

            // Set current current antialiasing as the old one
            if (QualitySettings.antiAliasing != 0)
            {
                // Saved only when non-zero, so the 0 set in chroma mode never replaces the value
                // to restore.
                _cameraAntialiasing = QualitySettings.antiAliasing;
            }

            if (renderChroma != Chroma.None)
            {
                mainCamera.backgroundColor = Color.green;
                mainCamera.allowMSAA = false;
                QualitySettings.antiAliasing = 0;

                if (renderChroma == Chroma.Character)
                {
                    if (Game.Instance != null)
                    {
                        Character[] characters = Game.Instance.characterManager.characters;
                        for (int i = 0; i < characters.Length; i++)
                            characters[i].gameObject.SetLayerRecursively(colorLayerId);
                    }
                }
                else if (renderChroma == Chroma.Food)
                {
                    if (Game.Instance != null)
                    {
                        FoodManager foodManager = Game.Instance.foodManager;

                        for (int i = 0; i < foodManager.sceneFoods.Count; i++)
                            foodManager.sceneFoods[i].gameObject.SetLayerRecursively(colorLayerId);

                        for (int i = 0; i < foodManager.platingFoods.Count; i++)
                            foodManager.platingFoods[i].gameObject.SetLayerRecursively(colorLayerId);
                    }
                }

                // Layer 31 gives the mask 1 << 31, so the camera draws only objects moved onto
                // that layer.
                mainCamera.cullingMask = (1 << colorLayerId);
            }
            else
            {
                mainCamera.allowMSAA = true;
                QualitySettings.antiAliasing = _cameraAntialiasing;
                mainCamera.backgroundColor = Color.black;
                mainCamera.cullingMask = _cameraCullingMask;
            }
        }
    }
}
