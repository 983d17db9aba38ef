// The serving jobs played from the restaurant's start: guests arriving and sitting (J22), a dish served and eaten bite by
// bite (J21), the change-customer button (J23) and poking the guest (J24).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class ServingJobTests
{
    static Game G { get { return RootBehaviour<Game>.Instance; } }

    static object Private(object target, string field)
    {
        return target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
    }

    static CharacterBehavior.CharacterSate StateOf(Character guest)
    {
        return (CharacterBehavior.CharacterSate)Private(guest.characterBehavior, "_characterSate");
    }

    static bool InAnimation(Character guest, string state)
    {
        return guest.characterAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(state);
    }

    static void TapOn(Camera camera, Vector3 world)
    {
        Vector3 p = camera.WorldToScreenPoint(world);
        GameRunner.Tap(p.x, p.y);
    }

    /// <summary>The right corner arrow, as the player taps it, then the camera's move to the next station.</summary>
    static void TapRightArrow()
    {
        TapOn(G.cameraManager.guiCamera, G.guiManager.stationNavigationCornerButtons.rightButton.transform.position);
        Assert.True(GameRunner.Until(() => !G.stationManager.IsTransitioning(), 300));
    }

    /// <summary>A tap on the seated guest's body, where the serving station's poke tool lies.</summary>
    static void PokeGuest(Character guest)
    {
        TapOn(G.cameraManager.mainCamera, guest.transform.position + Vector3.up);
    }

    /// <summary>The restaurant from its start, run until the first guest sits idle at the serving counter.</summary>
    static Character SeatedGuest()
    {
        GameRunner.Load("Restaurant");
        CharacterManager guests = G.characterManager;
        Assert.True(GameRunner.Until(() => guests.GetActiveCharacter().IsAtServing() && guests.GetActiveCharacter().characterAnimator.IsIdeling(), 1500));
        return guests.GetActiveCharacter();
    }

    [Fact]
    public void AGuestEntersWaitsAtTheFridgeThenWalksToTheServingSeatAndSits()
    {
        GameRunner.Load("Restaurant");
        CharacterManager guests = G.characterManager;
        PathManager paths = G.pathManager;
        Assert.True(GameRunner.Until(() => guests.GetActiveCharacter() != null, 5));
        Character guest = guests.GetActiveCharacter();
        Assert.Equal(CharacterBehavior.CharacterSate.Entering, StateOf(guest));
        Assert.True(guest.gameObject.activeSelf);
        Assert.Equal(2, guests.characters.Count(c => !c.gameObject.activeSelf));

        Assert.True(GameRunner.Until(() => StateOf(guest) == CharacterBehavior.CharacterSate.WaitingAtFridge, 1200));
        Assert.True((guest.transform.position - paths.fridgePosition.GetPosistion(guest).position).magnitude < 0.01f);
        // The player is at the door, not the fridge: the guest leaves for the seat after a second.
        Assert.False(GameRunner.Until(() => StateOf(guest) != CharacterBehavior.CharacterSate.WaitingAtFridge, 55));
        Assert.True(GameRunner.Until(() => StateOf(guest) == CharacterBehavior.CharacterSate.MovingToServing, 20));
        Assert.True(GameRunner.Until(() => guest.characterLocoMotion.IsWalkning(), 120));

        Assert.True(GameRunner.Until(() => guest.IsAtServing(), 1200));
        Assert.Equal(CharacterBehavior.CharacterSate.WaitingForFood, StateOf(guest));
        Assert.True(GameRunner.Until(() => guest.characterAnimator.IsIdeling(), 300));
        Assert.True((guest.transform.position - paths.servingPosition.GetPosistion(guest).position).magnitude < 0.01f);
        Assert.Equal(1, guests.GetNumberOfCharactersInside());
    }

    [Fact]
    public void AServedDishIsEatenBiteByBiteWithReactionsAndThePlateGoesOnTheStack()
    {
        Character guest = SeatedGuest();
        Animator animator = guest.characterAnimator.animator;
        CharacterTastePreference taste = (CharacterTastePreference)guest.characterTasteReactions.characterTastePreference;
        HashSet<FoodType> inFridge = new HashSet<FoodType>(UnityEngine.Object.FindObjectsOfType<FoodLoader>(true).Select(l => l.foodBlueprint.Type));
        FoodType[] loved = taste.foodPreferences.Where(p => p.preferenceValue == FoodPreferenceValue.Love && inFridge.Contains(p.foodType)).Select(p => p.foodType).ToArray();
        Meal meal = ((PlatingStation)G.stationManager.GetStation(StationType.PlatePresentation)).meal;
        PlateStack plateStack = ((ServingStation)G.stationManager.GetStation(StationType.Serving)).plateStack;

        // The player taps three of the guest's loved foods from the fridge into the tray, steps on to the presentation
        // station and drags them onto the plate.
        GameRunner.TakeFromFridge(Enumerable.Range(0, 3).Select(i => loved[i % loved.Length]).ToArray());
        Assert.Equal(3, G.foodManager.trayFoods.Count);
        TapRightArrow();
        TapRightArrow();
        Assert.Equal(StationType.PlatePresentation, G.stationManager.type);
        if (!G.trayManager.IsOpen())
        {
            TapOn(G.trayManager.trayCamera, G.trayManager.trayButton.transform.position);
        }
        // The pieces settle on the tray's plates.
        GameRunner.Frames(60);
        foreach (int cell in new[] { 11, 12, 13 })
        {
            GameRunner.DragTrayFoodOntoPlate(cell);
        }
        Assert.Equal(3, ((PlatingTool)G.toolManager.ToolTypeToTool(ToolType.Plating)).platingFoodsOnPlate.Count);

        TapRightArrow();
        Assert.Equal(StationType.Serving, G.stationManager.type);
        Assert.True(GameRunner.Until(() => guest.IsEating(), 300));
        Assert.Equal(3, meal.GetFoodCount());
        // All loved foods: the plate pleases the guest.
        Assert.Equal((int)CharacterPlateReaction.Happy, animator.GetInteger("plateReactionSelection"));

        List<int> reactions = new List<int>();
        int frame = 0, chewStart = -1;
        bool reacting = false;
        for (; frame < 60 * 60 && plateStack.GetCurrentHeight() == 0f; frame++)
        {
            GameRunner.Frames(1);
            bool chewing = InAnimation(guest, "chewing_loop");
            if (chewing && !reacting && chewStart < 0)
            {
                chewStart = frame;
            }
            if (!chewing && chewStart >= 0 && !reacting)
            {
                // The chew just ended in a reaction: it lasted the bite's computed chewing time.
                CharacterFoodReactions bite = (CharacterFoodReactions)Private(guest.characterBehavior, "_foodReactions");
                Assert.InRange((frame - chewStart) / 60f, bite.chewingTime, bite.chewingTime + 0.05f);
                Assert.Equal((int)bite.normalReaction, animator.GetInteger("normalReactionSelection"));
                reactions.Add(animator.GetInteger("normalReactionSelection"));
                reacting = true;
            }
            if (chewing && reacting)
            {
                // Back to chewing after the reaction with food left: the player pokes for the next bite.
                reacting = false;
                chewStart = -1;
                if (meal.GetFoodCount() > 0)
                {
                    PokeGuest(guest);
                }
            }
        }

        Assert.Equal(3, reactions.Count);
        Assert.All(reactions, r => Assert.True(r == (int)CharacterFoodNormalReaction.Like || r == (int)CharacterFoodNormalReaction.Love));
        Assert.Equal(0, meal.GetFoodCount());
        Assert.Equal(3, (int)Private(guest.characterTasteReactions, "_itemsInBelly"));
        Assert.False(meal.ServingHasPresentationPlate());
        Assert.True(plateStack.GetCurrentHeight() > 0f);
        Assert.True(GameRunner.Until(() => StateOf(guest) == CharacterBehavior.CharacterSate.WaitingForFood && guest.characterAnimator.IsIdeling(), 300));
    }

    [Fact]
    public void TheChangeCustomerButtonSendsTheGuestAwayAndTheNextOneComes()
    {
        Character guest = SeatedGuest();
        CharacterManager guests = G.characterManager;
        int index = Array.IndexOf(guests.characters, guest);
        UiAnimationCurveButton button = G.guiManager.changeCustomerButton;
        TapRightArrow();
        TapRightArrow();
        TapRightArrow();
        Assert.Equal(StationType.Serving, G.stationManager.type);
        Assert.True(GameRunner.Until(() => button.IsEnabled(), 120));

        TapOn(G.cameraManager.guiCamera, button.transform.position);
        Assert.True(guest.IsLeavingRestaurant());
        Assert.True(GameRunner.Until(() => guests.GetActiveCharacter() != guest, 60));
        Character next = guests.GetActiveCharacter();
        Assert.Same(guests.characters[(index + 1) % guests.characters.Length], next);
        Assert.Equal(CharacterBehavior.CharacterSate.Entering, StateOf(next));
        Assert.Equal(2, guests.GetNumverOfActiveCharacters());
        Assert.True(GameRunner.Until(() => !button.IsEnabled(), 120));

        // The leaver stands up, walks out through the door and is switched off.
        Assert.True(GameRunner.Until(() => !guest.gameObject.activeSelf, 60 * 20));
        Assert.False(guest.IsInRestaurant());
        Assert.True(next.IsInRestaurant());
    }

    [Fact]
    public void PokingTheIdleGuestPlaysTheIdlePoke()
    {
        Character guest = SeatedGuest();
        TapRightArrow();
        TapRightArrow();
        TapRightArrow();
        Assert.Equal(StationType.Serving, G.stationManager.type);
        Assert.True(GameRunner.Until(() => guest.characterAnimator.IsIdeling(), 600));

        PokeGuest(guest);
        Assert.True(GameRunner.Until(() => InAnimation(guest, "Idle_poke_a"), 3));
        Assert.True(GameRunner.Until(() => InAnimation(guest, "Idle_default_loop"), 120));
    }
}
