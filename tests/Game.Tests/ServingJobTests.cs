// The serving jobs played from the restaurant's start: guests arriving and sitting, a dish served and eaten bite by bite,
// the change-customer button and poking the guest.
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

    /// <summary>A corner arrow (the right one by default), as the player taps it, then the camera's move to the next station.</summary>
    static void TapArrow(bool right = true)
    {
        StationNavigationCornerButtons arrows = G.guiManager.stationNavigationCornerButtons;
        TapOn(G.cameraManager.guiCamera, (right ? arrows.rightButton : arrows.leftButton).transform.position);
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

    static PlateStack Stack { get { return ((ServingStation)G.stationManager.GetStation(StationType.Serving)).plateStack; } }
    static Meal ServedMeal { get { return ((PlatingStation)G.stationManager.GetStation(StationType.PlatePresentation)).meal; } }

    static int PlatesOnStack()
    {
        return ((List<PresentationPlate>)Private(Stack, "_plateStack")).Count;
    }

    /// <summary>The guest's fridge foods of one taste.</summary>
    static FoodType[] FridgeFoods(Character guest, FoodPreferenceValue value)
    {
        CharacterTastePreference taste = (CharacterTastePreference)guest.characterTasteReactions.characterTastePreference;
        HashSet<FoodType> inFridge = new HashSet<FoodType>(UnityEngine.Object.FindObjectsOfType<FoodLoader>(true).Select(l => l.foodBlueprint.Type));
        return taste.foodPreferences.Where(p => p.preferenceValue == value && inFridge.Contains(p.foodType)).Select(p => p.foodType).ToArray();
    }

    /// <summary>At the presentation station: the first tray foods dragged onto the plate, one a cell, then on to serving,
    /// where the plate rides to the guest.</summary>
    static void PlateAndServe(int count)
    {
        Assert.Equal(StationType.PlatePresentation, G.stationManager.type);
        if (!G.trayManager.IsOpen())
        {
            TapOn(G.trayManager.trayCamera, G.trayManager.trayButton.transform.position);
        }
        // The pieces settle on the tray's plates.
        GameRunner.Frames(60);
        for (int i = 0; i < count; i++)
        {
            GameRunner.DragTrayFoodOntoPlate(11 + i);
        }
        Assert.Equal(count, ((PlatingTool)G.toolManager.ToolTypeToTool(ToolType.Plating)).platingFoodsOnPlate.Count);
        TapArrow();
        Assert.Equal(StationType.Serving, G.stationManager.type);
    }

    /// <summary>The served dish eaten bite by bite, the player poking for each next bite, until its plate is on the stack.
    /// Returns the plate reaction and each bite's reaction.</summary>
    static List<int> EatDish(Character guest, out int plateReaction)
    {
        Animator animator = guest.characterAnimator.animator;
        int plates = PlatesOnStack();
        Assert.True(GameRunner.Until(() => guest.IsEating(), 300));
        plateReaction = animator.GetInteger("plateReactionSelection");
        List<int> reactions = new List<int>();
        int frame = 0, chewStart = -1;
        bool reacting = false;
        for (; frame < 60 * 60 && PlatesOnStack() == plates; frame++)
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
                if (ServedMeal.GetFoodCount() > 0)
                {
                    PokeGuest(guest);
                }
            }
        }
        Assert.Equal(plates + 1, PlatesOnStack());
        Assert.Equal(0, ServedMeal.GetFoodCount());
        Assert.False(ServedMeal.ServingHasPresentationPlate());
        return reactions;
    }

    // One guest served three dishes: one of foods it loves, one of a fridge food it won't eat, and a third; the plate
    // reaction and the bites' reactions follow its tastes, and its stack holds the three plates while it stays seated.
    [Fact]
    public void AGuestReactsToADishItLovesAndOneItWontEatAndItsStackHoldsThreePlates()
    {
        Character guest = SeatedGuest();
        FoodType[] loved = FridgeFoods(guest, FoodPreferenceValue.Love);
        FoodType wontEat = FridgeFoods(guest, FoodPreferenceValue.WontEat)[0];
        int plateReaction;

        // The player taps five foods from the fridge into the tray, where they pile up (the last one on top, dragged out
        // first), and steps on to the presentation station.
        GameRunner.TakeFromFridge(loved[0], wontEat, wontEat, loved[1 % loved.Length], loved[0]);
        Assert.Equal(5, G.foodManager.trayFoods.Count);
        TapArrow();
        TapArrow();

        PlateAndServe(2);
        List<int> lovedBites = EatDish(guest, out plateReaction);
        Assert.Equal((int)CharacterPlateReaction.Happy, plateReaction);
        Assert.Equal(2, lovedBites.Count);
        Assert.All(lovedBites, r => Assert.True(r == (int)CharacterFoodNormalReaction.Like || r == (int)CharacterFoodNormalReaction.Love));

        TapArrow(false);
        PlateAndServe(2);
        List<int> wontEatBites = EatDish(guest, out plateReaction);
        Assert.Equal((int)CharacterPlateReaction.Unsure, plateReaction);
        Assert.Equal(new[] { (int)CharacterFoodNormalReaction.Dislike, (int)CharacterFoodNormalReaction.Dislike }, wontEatBites);

        TapArrow(false);
        PlateAndServe(1);
        EatDish(guest, out plateReaction);
        Assert.Equal(5, (int)Private(guest.characterTasteReactions, "_itemsInBelly"));
        Assert.False(Stack.IsStackFull());
        Assert.True(GameRunner.Until(() => StateOf(guest) == CharacterBehavior.CharacterSate.WaitingForFood && guest.characterAnimator.IsIdeling(), 300));
        Assert.False(guest.IsLeavingRestaurant());
        Assert.Equal(3, PlatesOnStack());
    }

    [Fact]
    public void TheChangeCustomerButtonSendsTheGuestAwayAndTheNextOneComes()
    {
        Character guest = SeatedGuest();
        CharacterManager guests = G.characterManager;
        int index = Array.IndexOf(guests.characters, guest);
        UiAnimationCurveButton button = G.guiManager.changeCustomerButton;
        TapArrow();
        TapArrow();
        TapArrow();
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

    // The change-customer button pressed while the guest chews between bites: it puts its plate, the food left on it,
    // away on the stack, leaves, and the next guest comes, sits and is served.
    [Fact]
    public void ChangingTheGuestBetweenBitesPutsThePlateAwayAndTheNextGuestIsServed()
    {
        Character guest = SeatedGuest();
        CharacterManager guests = G.characterManager;
        Animator animator = guest.characterAnimator.animator;
        UiAnimationCurveButton button = G.guiManager.changeCustomerButton;
        FoodType[] loved = FridgeFoods(guest, FoodPreferenceValue.Love);
        GameRunner.TakeFromFridge(loved[0], loved[0], loved[0]);
        TapArrow();
        TapArrow();
        PlateAndServe(2);

        // The first bite's reaction over, the guest chews on and waits for a poke.
        Assert.True(GameRunner.Until(() => guest.IsEating(), 300));
        Assert.True(GameRunner.Until(() => animator.GetInteger("normalReactionSelection") >= 0, 60 * 10));
        Assert.True(GameRunner.Until(() => InAnimation(guest, "chewing_loop"), 60 * 3));
        Assert.Equal(1, ServedMeal.GetFoodCount());
        Assert.True(GameRunner.Until(() => button.IsEnabled(), 120));

        TapOn(G.cameraManager.guiCamera, button.transform.position);
        Assert.True(guest.IsLeavingRestaurant());
        Assert.True(GameRunner.Until(() => InAnimation(guest, "put_plate_pile"), 3));
        Assert.True(GameRunner.Until(() => InAnimation(guest, "stand_up"), 120));
        Assert.False(ServedMeal.ServingHasPresentationPlate());
        Assert.Equal(0, ServedMeal.GetFoodCount());
        Assert.True(GameRunner.Until(() => guests.GetActiveCharacter() != guest, 60));
        Character next = guests.GetActiveCharacter();

        // The player plates the last piece; the next guest sits down and eats it.
        TapArrow(false);
        PlateAndServe(1);
        Assert.True(GameRunner.Until(() => next.IsEating(), 60 * 30));
        Assert.True(GameRunner.Until(() => !guest.gameObject.activeSelf, 60 * 20));
    }

    [Fact]
    public void PokingTheIdleGuestPlaysTheIdlePoke()
    {
        Character guest = SeatedGuest();
        TapArrow();
        TapArrow();
        TapArrow();
        Assert.Equal(StationType.Serving, G.stationManager.type);
        Assert.True(GameRunner.Until(() => guest.characterAnimator.IsIdeling(), 600));

        PokeGuest(guest);
        Assert.True(GameRunner.Until(() => InAnimation(guest, "Idle_poke_a"), 3));
        Assert.True(GameRunner.Until(() => InAnimation(guest, "Idle_default_loop"), 120));
    }
}
