/*
 * Moves a character along a CharacterPath at a fixed speed and reports progress as a path
 * parameter, 0 at the start and 1 at the end. Tick advances the walk and raises a completion flag
 * for that single frame. When not walking, it pins the character to a transform given by
 * SetPosition. StartWalking and SetPosition are how callers switch between these two modes.
 */
using UnityEngine;

[System.Serializable]
public class CharacterLocoMotion : CharacterSubComponent
{
    [Header("Walking")]
    public float walkingSpeed = 2f;

    private CharacterAnimator _characterAnimator;
    private CharacterAudio _characterAudio;
    private Transform _currentPosition;
    private bool _isWalking;
    /// <summary>
    /// The path parameter of the current or last walk. StopWalking keeps it, so after a finished
    /// walk it stays at 1 or more.
    /// </summary>
    private float _walkTime = -1f;
    private CharacterPath _currentPath;

    private bool _isWalkingComplete;

    public bool IsWalkning()
    {
        return _isWalking;
    }

    public bool IsWalkCompleted()
    {
        return _isWalkingComplete;
    }

    public float GetWalkTime()
    {
        return _walkTime;
    }

    public override void Setup()
    {
        base.Setup();

        _characterAnimator = character.characterAnimator;
        _characterAudio = character.characterAudio;
    }

    public override void Tick()
    {
        base.Tick();

        // Cleared every frame, so IsWalkCompleted is true only in the frame the walk reached the
        // end.
        _isWalkingComplete = false;

        if(_isWalking)
        {
            if(_currentPath != null)
            {
                // Converts speed to distance so the path advances by length. For example, a speed
                // of 2 at 0.02 seconds per frame moves 0.04 units.
                float deltaDist = walkingSpeed * Time.deltaTime;

                _walkTime = _currentPath.GetNextTbyLenght(character, _walkTime, deltaDist);
                SetPositionOfPath(_currentPath, _walkTime);

                if (_walkTime >= 1f)
                {
                    StopWalking();
                    _isWalkingComplete = true;
                }
            }
            else
            {
                StopWalking();
            }
        }
        else if(_currentPosition != null)
        {
            trans.SetPositionAndRotation(_currentPosition.position, _currentPosition.rotation);
        }
    }

    public void StartWalking(CharacterPath path, float startTime = 0f)
    {
        // Dropping the pinned transform lets the path place the character instead of the old spot.
        _currentPosition = null;
        _currentPath = path;
        _walkTime = startTime;
        _isWalking = true;
        _characterAnimator.SetWalking(true);
        SetPositionOfPath(path, startTime);
    }

    public void StopWalking()
    {
        _isWalking = false;
        _currentPath = null;
    }

    public void SetPosition(Transform position)
    {
        _currentPosition = position;
        trans.SetPositionAndRotation(position.position, position.rotation);
    }

    private void SetPositionOfPath(CharacterPath path, float time)
    {
        character.transform.SetPositionAndRotation(path.GetPosition(character, time), path.GetRotation(character, time));
    }
}
