/*
 * Animates a wall so that its two joints slide along local x and its material's horizontal texture
 * tiling grows in step, following a shared curve. Awake records the joints' rest positions and the
 * default tiling. ExtendWall restarts the coroutine only when the requested state differs from the
 * current one. The routine always lerps from the joints' current positions and the current tiling.
 * Because of this, a reversal in the middle of a move carries on smoothly from wherever the wall
 * happens to be.
 */
using UnityEngine;
using System.Collections;

public class MagicBackgroundWall : MonoBehaviour
{
    public float tileWidth = 1;
    public float extendAmount = 10;
    public float extendDuration = 1;
    
    public Transform leftJoint;
    public Transform rightJoint;
    
    private float wallDefaultTileX;

    public Renderer wallRenderer;
    public AnimationCurve extendCurve;

    private Vector3 leftStartPos;
    private Vector3 rightStartPos;
    
    private bool _isWallExtended = false;
    
    private void Awake()
    {
        leftStartPos = leftJoint.localPosition;
        rightStartPos = rightJoint.localPosition;
        wallDefaultTileX = wallRenderer.material.mainTextureScale.x;
    }

    public void ExtendWall(bool extend, bool animate = true)
    {
        // Repeating the current state does nothing at all, including the animate flag. For
        // example, ExtendWall(false, false) on a wall that is already retracted will not snap
        // anything.
        if (extend != _isWallExtended)
        {
            _isWallExtended = extend;
            StopAllCoroutines();
            StartCoroutine(ExtendRoutine(extend, animate));
        }
    }
    IEnumerator ExtendRoutine(bool extend, bool animate)
    {
        // Setting up the starting and ending pos
        float currentExtendAmount = extend ? extendAmount : 0;
        
        Vector3 startLeft = leftJoint.localPosition;
        Vector3 startRight = rightJoint.localPosition;

        // Targets come from the rest positions captured in Awake, not from the current positions,
        // so repeated toggles cannot drift. The left joint moves along +x and the right joint
        // along -x.
        Vector3 targetLeft = leftStartPos + Vector3.right * currentExtendAmount;
        Vector3 targetRight = rightStartPos - Vector3.right * currentExtendAmount;

        Vector2 startTileing = new Vector2(wallRenderer.material.mainTextureScale.x, 1);
        Vector2 targetTileing;
        
        if (extend)
        {
            // Tiling grows in proportion to the distance moved. For example, default tiling 2,
            // tileWidth 1 and extendAmount 10 give a target tiling of 12.
            float tileing = wallDefaultTileX + tileWidth * currentExtendAmount;
            targetTileing = new Vector2(tileing, 1);
        }
        else
        {
            targetTileing = new Vector2(wallDefaultTileX, 1);
        }

        // Setting up chain reaction delay
        float initialDelay = animate && !extend ? 0.1f : 0;

        // Timer
        float t = animate ? 0 : 1;
        // With animate false, t starts at 1, so a single pass evaluates the curve just past 1 and
        // then exits.
        while(t <= 1)
        {
            // Stepping initial delay
            if (initialDelay >= 0)
            {
                // A 0.1 second delay applies only to animated retraction. Until it goes negative,
                // t stays put and the joints hold the curve's t = 0 value. When extending, the
                // delay starts at 0, so t advances on the very first frame.
                initialDelay -= Time.deltaTime;
            }

            if (initialDelay < 0)
            {
                // Lerping the timer
                t += (Time.deltaTime / extendDuration);
            }

            // 0 - 1 lerp value for the animation checkpoint
            float lerpvalue = extendCurve.Evaluate(t);

            // Positioning and scaling
            leftJoint.localPosition = Vector3.Lerp(startLeft, targetLeft, lerpvalue);
            rightJoint.localPosition = Vector3.Lerp(startRight, targetRight, lerpvalue);
            // Only the x tiling animates; y is fixed at 1 for the start, the target and every step
            // in between.
            wallRenderer.material.mainTextureScale = Vector2.Lerp(startTileing, targetTileing, lerpvalue);

            // Moving to the next frame
            yield return null;
        }
    }
}
