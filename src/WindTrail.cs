/*
 * Animates a wind streak with two coroutines. One sweeps the object and its trail from startPos to
 * the position mirrored in x, then starts again from startPos; the other spins the object through
 * a loop at random intervals. Each sweep picks a random height and depth offset, duration and
 * wait, and adds a vertical sine bob. Between sweeps the trail is hidden by setting its width to
 * zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WindTrail : MonoBehaviour
{
    public TrailRenderer trail;
    float trailWidth;
    public Vector3 startPos;
    Vector3 endPos;
    public Vector2 spred;
    public Vector2 windDuration;
    public Vector2 windRepeatWaitTime;
    public AnimationCurve loopCurve;
    public Vector2 loopInterval;

    [Header("Movement")]
    public float sinSpeed = 10;
    public float sinMagnitude = 1;

    public float loopDuration = 2;


    void Start()
    {
        // The end point mirrors the start across x = 0.
        endPos = new Vector3(-startPos.x, startPos.y, startPos.z);
        trailWidth = trail.widthMultiplier;
        transform.position = startPos;
        StartCoroutine(MoveRoutine());
        StartCoroutine(LoopRoutine());
    }

    IEnumerator MoveRoutine()
    {
        while (true)
        {
            // Clears the old trail and restores the width saved in Start before the new sweep.
            trail.Clear();
            trail.widthMultiplier = trailWidth;
            // spred.y offsets height and spred.x offsets depth.
            Vector3 _offset = new Vector3(0, UnityEngine.Random.Range(-spred.y, spred.y), UnityEngine.Random.Range(-spred.x, spred.x));
            Vector3 _startPos = startPos + _offset;
            Vector3 _endPos = endPos + _offset;
            float _duration = UnityEngine.Random.Range(windDuration.x, windDuration.y);
            float _waitTime = UnityEngine.Random.Range(windRepeatWaitTime.x, windRepeatWaitTime.y);

            float sinTimer = 0;
            float _t = 0;
            while (_t <= 1)
            {
                _t += Time.deltaTime / _duration;
                // On the last frame _t passes 1, but Lerp clamps, so the sweep ends at _endPos.
                transform.position = Vector3.Lerp(_startPos, _endPos, _t);

                //OPTIONAL MOVEMENT EFFECT
                sinTimer += Time.deltaTime * sinSpeed;
                transform.position += new Vector3(0, Mathf.Sin(sinTimer) * sinMagnitude, 0);
                yield return null;
            }
            // Zero width hides the trail during the wait.
            trail.widthMultiplier = 0;
            yield return new WaitForSeconds(_waitTime);
        }
    }

    IEnumerator LoopRoutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(loopInterval.x, loopInterval.y));

            float _t = 0;
            while (_t <= 1)
            {
                _t += Time.deltaTime / loopDuration;
                // The curve value times 360 degrees about Z; a curve going from 0 to 1 gives one
                // full loop over loopDuration seconds.
                transform.localRotation = Quaternion.Euler(0, 0, -loopCurve.Evaluate(_t) * 360);
                yield return null;
            }
        }
    }

    void OnDrawGizmos()
    {
        // A box at startPos with no width in x, marking the spread in y and z.
        Gizmos.DrawWireCube(startPos, new Vector3(0, spred.y, spred.x));
    }
}
