using UnityEngine;
using System.Collections;

public class BackgroundDoor : MonoBehaviour 
{
    // Door Animation Data
    public Transform door;
    public AnimationCurve openCurve;
    public float openDuration;
    public AnimationCurve closeCurve;
    public float closeDuration;
    public float openAngle;

    // Runtime Data
    bool m_doorOpen = false;
    bool m_doorInMotion = false;
    float m_doorOpenAmount = 0;

    private void Awake()
    {
        m_doorOpen = false;
        door.localRotation = Quaternion.identity;
    }

    // Opening or closing the door
    public void OpenCloseDoor(bool open, bool animate = true)
    {
        // A new request cancels one in progress. The routine starts from the door's current
        // rotation.
        StopAllCoroutines();

        if (animate)
        {
            // The state reports the target at once, before the animation finishes.
            m_doorOpen = open;
            m_doorInMotion = true;
            StartCoroutine(OpenCloseDoorRoutine(open ? openCurve : closeCurve, open ? openDuration : closeDuration));

            if (open)
            {
                RootBehaviour<Game>.Instance.restaurantAudioController.OpenDoor();
            }
            else
            {
                RootBehaviour<Game>.Instance.restaurantAudioController.CloseDoor();
            }
        }
        else
        {
            m_doorOpen = open;
            m_doorInMotion = false;
            // The door snaps to the curve's end amount, 0 or 1, without any sound.
            m_doorOpenAmount = open ? 1 : 0;

            var doorRot = Quaternion.Euler(0, m_doorOpenAmount * openAngle, 0);
            door.localRotation = doorRot;
        }
    }
    public void ToggleDoorState()
    {
        OpenCloseDoor(!m_doorOpen, true);
    }

    IEnumerator OpenCloseDoorRoutine(AnimationCurve motionCurve, float duration)
    {
        // Starting transform
        Quaternion startRot = door.localRotation;

        // Timer
        float t = 0;
        // t overshoots 1 on the last frame. With a duration of 0, the loop finishes after one
        // frame with a nonzero delta.
        while (t <= 1)
        {
            // Lerping the timer
            t += Time.deltaTime / duration;
            // Evaluating the animation curve for the current timer value
            // This will return a varying percentage of "closeness" and we need to map it to the open angle of the door
            m_doorOpenAmount = motionCurve.Evaluate(t);

            // Creating the rotation by mapping "m_doorOpenAmount" to the open angle
            Quaternion doorRot = Quaternion.Euler(0, m_doorOpenAmount * openAngle, 0);

            // Clamping the tweening speed for a bit of a "smarter" looking tweening
            float tweenLerpValue = m_doorInMotion ? Mathf.Clamp01(t * 5) : 1;
            door.localRotation = Quaternion.Lerp(startRot, doorRot, tweenLerpValue);

            // Moving to the next frame
            yield return null;
        }

        m_doorInMotion = false;
    }

    public bool IsDoorOpen()
    {
        return m_doorOpen;
    }

    /// <summary>
    /// This is the raw curve value, so it can go outside 0 to 1.
    /// </summary>
    public float GetDoorOpenAmount()
    {
        return m_doorOpenAmount;
    }
}
