/*
 * Base button that tracks pressed and on-button state, the touch it holds and its visibility, and
 * cross-fades named Animation clips. Awake finds missing component references on the object and
 * then on its children, and applies tablet scaling. Setup hides the object when configured to. The
 * Press and Release overloads set flags. _animationsPlayOnLogicChange decides whether later OnIn
 * and OnOut calls, made through UpdateOnButton, replay the press and release-outside clips. Touch
 * handling works in steps: InterestedInTouch raycasts the collider, TakeTouch claims the touch,
 * and UpdateTouch drops it once released.
 */
using System;
using UnityEngine;

/// <summary>
/// - Does the graphical (and only graphical) logic
/// </summary>
public class UiButton : MasterBehaviour
{
    [Header("Aspect Ratio Scaling")]
    public bool useTabletScaling = false;
    public float tabletScaleAmount = 0.85f;

    [Header("Settings")]
    public float fadeLength = 0.2F;
    public bool hideOnStart = false;
    public bool visible = false;
    /// <summary>
    /// Whether the pointer is currently over the button. Changes to it drive OnIn and OnOut.
    /// </summary>
    [NonSerialized] public bool onButton = false;

    public Collider ccCollider;
    public Animation ccAnimation;
    [HideInInspector] public GameObject ccGameObject;
    public Renderer ccRenderer;
    [HideInInspector] public Transform graphicsTransform;
    
    /// <summary>
    /// Clip names are looked up in ccAnimation. PlayAnimation skips any clip it does not find.
    /// </summary>
    private static string _pressAnimation = "ButtonPressAnimation";
    private static string _releaseAnimation = "ButtonReleaseAnimation";
    private static string _releaseOutsideAnimation = "ButtonReleaseOutsideAnimation";
    private static string _showAnimation = "ButtonShowAnimation";
    private static string _hideAnimation = "ButtonHideAnimation";
    
    [NonSerialized] public bool isPressed = false;
    /// <summary>
    /// Press(bool) sets this from playAnimation and Release(bool) always sets it true. The string
    /// overloads of Press, Release and ReleaseOutside clear it.
    /// </summary>
    private bool _animationsPlayOnLogicChange = false;
    
    /// <summary>
    /// Do NOT use this if you use engine- / hardware provided Touch
    /// </summary>
    public STTouch touch;

    public void Awake()
    {
        if (!Application.isPlaying) return;

        ccGameObject = gameObject;

        // The collider is looked up only on this object. Animation and Renderer also fall back to
        // children.
        if (ccCollider == null)
        {
            ccCollider = GetComponent<Collider>();
        }

        if (ccAnimation == null)
        {
            ccAnimation = GetComponent<Animation>();
        }

        if (ccRenderer == null)
        {
            ccRenderer = GetComponent<Renderer>();
        }

        if (ccAnimation == null)
        {
            ccAnimation = GetComponentInChildren<Animation>();
        }

        if (ccRenderer == null)
        {
            ccRenderer = GetComponentInChildren<Renderer>();
        }

        var hasOneChildTransform = transform.childCount > 0;
        // If the object has any children, the first child is used as graphicsTransform; otherwise
        // the object itself is.
        graphicsTransform = hasOneChildTransform ? transform.GetChild(0) : transform;
            
        if(useTabletScaling)
        {
            // Example: an aspect value of 0 gives 0.85, and 0.5 gives 0.925.
            var scaleAmount = Mathf.Lerp(tabletScaleAmount, 1, RootBehaviour<Game>.Instance.aspectManager.GetAspectRangeValue());
            // The scale is multiplied rather than assigned, so it compounds on the authored scale.
            transform.localScale *= scaleAmount;
        }
    }

    public override void Setup()
    {
        if(hideOnStart)
        {
            // The object is deactivated outright; visible mirrors hideOnStart.
            ccGameObject.SetActive(false);
        }
        
        visible = !hideOnStart;
    }

    // SAFE TO OVERRIDE
    public virtual void Press(string animationClipName, STTouch touch)
    {
        isPressed = true;
        onButton = true;
        _animationsPlayOnLogicChange = false;

        if (ccAnimation != null)
        {
            // The clip is played immediately, not cross-faded.
            ccAnimation.Play(animationClipName);
        }
    }

    public virtual void Press(bool playAnimation = true, bool activate = true)
    {
        isPressed = true;
        onButton = true;
        _animationsPlayOnLogicChange = playAnimation;
        
        if (playAnimation)
        {
            PlayAnimation(_pressAnimation);
        }
    }

    protected void PlayAnimation(string animationName)
    {
        // The indexer returns null for a clip the Animation lacks, so missing clips are skipped.
        if (ccAnimation != null && ccAnimation[animationName] != null)
        {
            ccAnimation.CrossFade(animationName, fadeLength);
        }
    }

    public virtual void Release(bool playAnimation = true)
    {
        isPressed = false;
        onButton = false;
        // Logic-change animations are turned on here even when playAnimation is false.
        _animationsPlayOnLogicChange = true;

        if (playAnimation)
        {
            PlayAnimation(_releaseAnimation);
        }
        ReleaseTouch();
    }

    public virtual void Release(string animationClipName)
    {
        isPressed = false;
        onButton = false;
        _animationsPlayOnLogicChange = false;

        PlayAnimation(animationClipName);
        ReleaseTouch();  
    }

    public virtual void ReleaseOutside(string animationClipName)
    {
        isPressed = false;
        onButton = false;
        _animationsPlayOnLogicChange = false;
        
        PlayAnimation(animationClipName);
        ReleaseTouch();
    }
    
    public virtual void ReleaseOutside(bool playAnimation = false)
    {
        isPressed = false;
        onButton = false;
        _animationsPlayOnLogicChange = playAnimation;

        if (playAnimation)
        {
            PlayAnimation(_releaseOutsideAnimation);
        }
        ReleaseTouch();   
    }

    public virtual bool IsPressed()
    {
        return isPressed;
    }
    
    // SAFELY OVERRIDE THIS
    public virtual void SetAnimation(string animationName, float animationTime)
    {
        if (ccAnimation != null)
        {
            // Seeks the clip's state to animationTime, then plays from that point.
            ccAnimation[animationName].time = animationTime;
            ccAnimation.Play(animationName);
        }
    }

    /// <summary>
    /// Used for unknown input magnitudes: don't check which button activated it
    /// </summary>
    public virtual bool RaycastTouch(STTouch touch, Camera camera = null)
    {
        // Passes false so the raycast runs even while this button already holds a touch.
        return InterestedInTouch(touch, false, camera);
    }

    /// <summary>
    /// Used for unknown input magnitudes: check which button activated it
    /// </summary>
    public virtual bool InterestedInTouch(STTouch touch, bool ignoreIfHasOne = true, Camera camera = null)
    {
        // With ignoreIfHasOne true, a button that holds a touch declines new ones. The ray reaches
        // 300 units.
        if(!ignoreIfHasOne || (this.touch == null))
        {
            if(ccCollider != null)
            {
                var ray = touch.ToRay(camera);
                RaycastHit hit;
                
                return ccCollider.Raycast(ray, out hit, 300);
            }
        }

        return false;
    }
    
    public virtual void UpdateTouch()
    {
        // A held touch is dropped once its state becomes Release.
        if(touch != null && touch.State == STTouchState.Release)
        {
            touch = null;
        }
    }

    public virtual void TakeTouch(STTouch touch)
    {
        this.touch = touch;
    }

    public virtual void ReleaseTouch()
    {
        touch = null;
    }

    public virtual bool Compare(Collider other)
    {
        return other == ccCollider;
    }

    // SAFE TO OVERRIDE
    public virtual void Show(bool playAnimation = false)
    {
        visible = true;
                    
        if (playAnimation)
        {
            PlayAnimation(_showAnimation);
        }
    }

    public virtual void Hide(bool playAnimation = false)
    {
        visible = false;
            
        if (playAnimation)
        {
            PlayAnimation(_hideAnimation);
        }
    }

    public virtual void OnOut()
    {
        onButton = false;
        
        if (_animationsPlayOnLogicChange)
        {
            PlayAnimation(_releaseOutsideAnimation);
        }
    }
        
    public virtual void OnIn()
    {
        onButton = true;
        
        if (_animationsPlayOnLogicChange)
        {
            PlayAnimation(_pressAnimation);
        }
    }
    
    public virtual bool UpdateOnButton(bool onButton)
    {
        // Only transitions call OnIn or OnOut; repeating the same state does nothing. The return
        // value is true when the button is hidden.
        if (!this.onButton && onButton)
        {
            OnIn();
        }
        else if (this.onButton && !onButton)
        {
            OnOut();
        }
        
        return !visible;
    }
}
