/*
 * Animator state behaviour for the put-plate-on-pile animation. It calls the character's plate
 * grab and drop at set times after the state is entered. The character and both times are looked
 * up once, on the first entry that finds a Character.
 */
using UnityEngine;

public class CharacterPutPlateOnPile : StateMachineBehaviour
{
    public Character _character;
    private float _time;
    public float _grabEventTime;
    public float _dropEventTime;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (_character == null)
        {
            _character = animator.gameObject.GetComponentInParent<Character>();
            if (_character != null)
            {
                _grabEventTime = _character.characterAnimator.puttingPlateOnPileGrabTime;
                _dropEventTime = _character.characterAnimator.puttingPlateOnPileDropTime;
            }
        }

        _time = 0f;
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if(_character == null)
        {
            return;
        }

        float prevTime = _time;
        _time += Time.deltaTime;

        // Fires only when the timer crosses the mark, so each event runs once per state entry. For
        // example, a grab time of 0.5 fires on the frame that goes from 0.48 to 0.51.
        if(prevTime < _grabEventTime && _time >= _grabEventTime)
        {
            _character.characterBehavior.PlatePickUpGrab();
        }

        if(prevTime < _dropEventTime && _time >= _dropEventTime)
        {
            _character.characterBehavior.PlatePickUpDrop();
        }
    }
}
