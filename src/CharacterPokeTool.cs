/*
 * Tool button that, when pressed, makes the character manager's active character poke at the
 * serving station; the manager is cached in Setup.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class CharacterPokeTool : ToolGUI
{
    private CharacterManager _characterManager;

    public override void Setup()
    {
        base.Setup();
        _characterManager = Game.Instance.characterManager;
    }

    public override void PressOnToolGUI(STTouch touch = null)
    {
        base.PressOnToolGUI(touch);
        _characterManager.GetActiveCharacter().PokeAtServingStation();
    }
}
