/*
 * Owns the roster of guests and hands the serving seat from one to the next. LateSetup shuffles
 * the roster, picks a random starting index, and starts that guest entering. When a guest begins
 * leaving, ActivateNewCharacter records it as the previous guest and starts the next one in roster
 * order, wrapping at the end. Guests call GetLeavingCharacter to wait until the leaver is far
 * enough along. Only two guests are tracked at a time: the active one and the previous one.
 */
using UnityEngine;

public class CharacterManager : MasterBehaviour
{
    [Header("Available characters")]
    public Character[] characters;
    [Header("Misc References")]
    public BackgroundDoor backgroundDoor;
    public ServingChair servingChair;

    [Header("Configuration")]
    public int startingCharacter = -1;

    private Character _activeCharacter;
    private Character _previousCharacter;
    private int _characterIndex;

    public Character GetActiveCharacter()
    {
        return _activeCharacter;
    }

    public Character GetLeavingCharacter()
    {
        // A deactivated leaver reads as null, which lets the next guest take the seat at once.
        if(_previousCharacter != null && _previousCharacter.isActiveAndEnabled)
        {
            return _previousCharacter;
        }
        return null;
    }

    public int GetNumberOfCharactersInside()
    {
        int numberOfCharacter = 0;
        for(int i = 0; i < characters.Length; i++)
        {
            numberOfCharacter += (characters[i].IsInRestaurant()) ? 1 : 0;
        }

        return numberOfCharacter;
    }

    public int GetNumverOfActiveCharacters()
    {
        int numberOfActiveCharacters = 0;
        for(int i = 0; i < characters.Length; i++)
        {
            numberOfActiveCharacters += characters[i].gameObject.activeInHierarchy ? 1 : 0;
        }

        return numberOfActiveCharacters;
    }

    public bool IsPreviousCharchterUsingDoor()
    {
        if(_previousCharacter == null)
        {
            return false;
        }

        return _previousCharacter.characterAnimator.IsUsingDoor();
    }
    
	public override void LateSetup()
	{
        base.LateSetup();

        bool shuffleCharacters = true;

        if (shuffleCharacters)
        {
            Utils.ShuffleArray(characters, -1, -1);
            _characterIndex = Random.Range(0, characters.Length);
        }

        //if these is to CharacterA should be first.
        for (int i = 0; i < characters.Length; i++)
        {
            Character chara = characters[i];

            if (chara.characterID == Character.CharacterID.Character_B)
            {
                // Only the first Character_B found is checked. If the next slot, wrapping to index
                // 0 after the last, holds Character_A, the two swap. For example, [C, B, A]
                // becomes [C, A, B].
                int a = (i + 1) % characters.Length;
                Character chara_a = characters[a];

                if (chara_a.characterID == Character.CharacterID.Character_A)
                {
                    characters[a] = chara;
                    characters[i] = chara_a;
                }

                break;
            }
        }

        _activeCharacter = characters[_characterIndex];
        StartActiveCharacter(_activeCharacter);
    }

	public override void Tick ()
	{
		base.Tick();
    }

    public void DeactivatePreviusCharacter()
    {
        if(_previousCharacter != null && _previousCharacter.gameObject.activeInHierarchy)
        {
            _previousCharacter.DeactivateCharacter();
        }
    }
    
    public void ActivateNewCharacter(Character previousCharacter)
    {
        // The guest that left earlier is removed before the new leaver takes its place.
        if(_previousCharacter != null && _previousCharacter.gameObject.activeInHierarchy)
        {
            _previousCharacter.DeactivateCharacter();
        }
        
        _previousCharacter = previousCharacter;
        StartActiveCharacter(NextCharachter());
    }

    private void StartActiveCharacter(Character character)
    {
        _activeCharacter = character;

        if(_activeCharacter != null)
        {
            _activeCharacter.EnterRestaurant();
        }
    }

    private Character NextCharachter()
    {
        // Wraps around; for example, with 4 guests, index 3 goes to 0.
        _characterIndex = (_characterIndex + 1) % characters.Length;
        return characters[_characterIndex];
    }

    public void ToolReaction(ToolType type, float probabilityToReact = 1)
    {
    }

    public void ToolReactionLoop(ToolType type)
    {
    }

    public void ToolReactionExpression(CharacterReactionExpression expression)
    {
        
    }

}
