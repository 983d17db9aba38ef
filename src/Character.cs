/*
 * Wraps the six sub-components of one restaurant character behind a single object, so outside code
 * only calls Character and the calls are forwarded to the matching part, mostly CharacterBehavior.
 * Init passes each sub-component field by reference to InitSubComponent. Setup then hides the
 * character. A visit runs EnterRestaurant, which activates the object, resets audio, animator and
 * belly, and then starts the behavior. DeactivateCharacter stops and resets the parts before the
 * GameObject is switched off.
 */
using UnityEngine;

public class Character : MasterBehaviour
{
        // Character ID type.
		public enum CharacterID
		{
				None,
				Character_A,
				Character_B,
				Character_C,
		}

        [Header("CharacterID")]
        public CharacterID characterID; 
        
        [Header("Components")]
        public CharacterTasteReactions characterTasteReactions; 
        public CharacterAnimator characterAnimator;
        public CharacterLocoMotion characterLocoMotion;
        public CharacterBehavior characterBehavior;
        public CharacterAudio characterAudio;
        public CharacterRenderer characterRenderer;

        public bool IsInRestaurant()
        {
            return characterBehavior.IsInRestaurant();
		}

        public override void Init()
        {
            base.Init();
            InitSubComponent<CharacterTasteReactions>(ref characterTasteReactions);
            InitSubComponent<CharacterAnimator>(ref characterAnimator);
            InitSubComponent<CharacterLocoMotion>(ref characterLocoMotion);
            InitSubComponent<CharacterBehavior>(ref characterBehavior);
            InitSubComponent<CharacterAudio>(ref characterAudio);
            InitSubComponent<CharacterRenderer>(ref characterRenderer);
        }

        public override void Setup()
        {
            base.Setup();

            // Every character starts inactive after Setup and only appears through
            // EnterRestaurant.
            DeactivateCharacter();
        }

        public void Eat( Meal meal )
        {
            characterBehavior.Eat(meal);
		}

        public void StopEating()
        {
            characterBehavior.StopEating();
        }

        public bool IsAtServing()
        {
            return characterBehavior.IsAtServing();
        }

        public bool IsLeavingRestaurant()
        {
            return characterBehavior.IsLeavingRestaurant();
        }

        public bool IsEating()
        {
            return characterBehavior.IsEating();
        }

        public void PokeAtServingStation()
        {
            characterBehavior.PokeAtServingStation();
        }

        public void EnterRestaurant()
        {
            // The object is switched on before any reset, and the behavior is told to enter only
            // after audio, animator and belly are reset, so each visit starts from fresh state.
            ActivateCharacter();

            characterAudio.ResetAudio();
            characterAnimator.ResetAnimator();
            characterTasteReactions.ResetBelly();
            characterBehavior.EnterRestaurant();
        }

        public void LeaveRestaurant()
        {
            characterBehavior.LeaveRestaurant();
        }

        public void DeactivateCharacter()
        {
            // Audio, animator and behavior are stopped or reset while the object is still active;
            // SetActive(false) comes last.
            characterAudio.StopAllAudio();
            characterAudio.OnCharacterDeactivate();
            characterAnimator.OnCharacterDeactivate();
		    characterBehavior.ResetCharacter();

            gameObject.SetActive(false);
        }

        public void ActivateCharacter()
        {
            // Mirrors DeactivateCharacter in reverse: the object is switched on first, then audio
            // is reactivated.
            gameObject.SetActive(true);
            characterAudio.Activte();
        }
}
