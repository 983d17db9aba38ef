using UnityEngine;

/**
 * ToolGUI's reaction to touch in station frame update is triggered events because there can't be two 
 * or more conflicting animations at the same time.
 */

public class ToolGUI : MasterBehaviour
{

    // Types ------------------------------
	protected enum AnimationPlayMode{
		CrossFade,
		PlayQueued
	}

	/// <summary>
	/// Shared by all instances. Resolved once on the first Setup.
	/// </summary>
	public static int layer = -1;

    public ToolType tool;
    public Collider touchCollider;

    public Animation newToolAnimation;

	// Pairs ------

	public bool decreaseSensitivityToStartDrag = false;
	// ------------

	// Computed.
	private AnimationClip _pendingQueuedAnimation = null; 
	private AnimationState _pendingToFinishAnimation; 
	private float _animationLength;
	private WrapMode _lastPlayedAnimationWrapMode;

    // Cache.
    protected ToolManager _toolManager;
    /// <summary>
    /// Assigned to the station manager despite the name.
    /// </summary>
    protected StationManager kf;

    // Etc.
    private bool _guiShowsSelected;

	public bool canBeRememberedAsSelectedToolGUI = true;

    public override void Setup()
    {
		if (layer == -1)
		{
			layer = LayerMask.NameToLayer("ToolGUI");
		}
        if (touchCollider != null)
        {
            touchCollider.gameObject.layer = layer;
        }

        _toolManager = Game.Instance.toolManager;
        kf = Game.Instance.stationManager;
    }

    public bool HasCollider( Collider collider )
    {
        return this.touchCollider == collider;
    }

    public virtual bool IsInterestedInTouchRay(Ray touchRay)
    {
        if (touchCollider == null)
        { 
            return false;
        }

        RaycastHit hit;
        // Hits farther than 100 units from the ray origin are ignored.
        return touchCollider.Raycast(touchRay, out hit, 100.0f);
    }

    public virtual void PressOnToolGUI(STTouch touch = null)
    {
		_toolManager.SelectTool(tool);
    }

    public virtual void ReleaseOnToolGUI(STTouch touch = null)
    {
		_toolManager.ReleaseTool( tool );
    }


    /* 
	 * Animates the tool gui when its selected, this should only be called once
	 * when the tool is selected.
	 */
	protected virtual void AnimateSelectGUI()
	{
		_guiShowsSelected = true;

		PlayAnimationIfExists(newToolAnimation, "activate", AnimationPlayMode.CrossFade);
		PlayAnimationIfExists(newToolAnimation, "idleUse", AnimationPlayMode.PlayQueued);
	}

	protected virtual void AnimateUnselectGUI()
	{
		_guiShowsSelected = false;

		PlayAnimationIfExists(newToolAnimation, "deactivate", AnimationPlayMode.CrossFade);
	}

	protected bool PlayAnimationIfExists(Animation animation, string clipName, AnimationPlayMode playMode)
	{
		if (animation != null)
		{
			AnimationClip clip = animation.GetClip( clipName );
			if (clip != null)
			{
				// Any new clip on the tool animation cancels a queued clip still waiting for Tick.
				if (animation == newToolAnimation)
				{
					_pendingQueuedAnimation = null;
				}

				if (playMode == AnimationPlayMode.PlayQueued)
				{
					if ( animation == newToolAnimation)
					{
						// Because animations are queued, make sure to use different calls depending
						// on the last triggered wrap mode.
						if (_lastPlayedAnimationWrapMode == WrapMode.ClampForever)
						{
							// PlayQueued CrossFade
							_pendingQueuedAnimation = clip;
						}
						else
						{
							// Directly PlayQueued in the other cases.
							animation.PlayQueued(clipName);
						}
					}
					else
					{
						animation.PlayQueued(clipName);
					}
				}
				else
				{
					if (animation.isPlaying)
					{
						animation.CrossFade(clipName, 0.2f, PlayMode.StopAll);
					}
					else
					{
						animation.Play(clipName);
					}

					if (animation == newToolAnimation)
					{
						_lastPlayedAnimationWrapMode = clip.wrapMode;

						// Save animation duration, time and clip library to use name it was set with.
						_pendingToFinishAnimation = newToolAnimation[clip.name];
 						// The 0.99 factor makes Tick's test pass just before the clamped clip's
 						// final time, since its time may stop at the clip length.
 						_animationLength = clip.length*0.99f;
					}
				}
				return true;
			}
		}
		return false;
	}

    public virtual bool IsSelectedTool(ToolType type)
    {
	    return this.tool == type;
    }

	public virtual void OnStationEnable()
	{
		var tool = _toolManager.ToolTypeToTool (this.tool);
		if (tool != null)
		{
			tool.Enable ();
		}
	}

	// Non-virtual method because it serves as a wrapper for useful logic.
	public void _OnStationStart()
	{
		if (touchCollider != null)
		{
			touchCollider.enabled = true;
		}

		OnStationStart();
	}

	public void _OnStationUpdate()
	{
		OnStationUpdate();
	}

	// Non-virtual method because it serves as a wrapper for useful logic.
    public void _OnStationEnd()
    {
		if (touchCollider != null)
		{
			touchCollider.enabled = false;
		}

	    OnStationEnd();
    }

    

	public virtual void OnStationStart()
	{
	}

	public virtual void OnStationUpdate()
	{
		// Compares against the manager's selection each frame, so the animation follows selection
		// changes made anywhere.
		if (IsSelectedTool(_toolManager.selectedToolType))
		{
		    if (!_guiShowsSelected)
		    {
		        AnimateSelectGUI();
		    }
		}
		else
		{
		    if (_guiShowsSelected)
		    {
		        AnimateUnselectGUI();
		    }
		}
	}

	public virtual void OnStationEnd()
	{

		if ( _guiShowsSelected )
		{
			AnimateUnselectGUI();
		}

	}

	public virtual void OnStationDisable()
	{
		var tool = _toolManager.ToolTypeToTool(this.tool);
		if (tool != null)
		{
			tool.Disable();
		}
	}

	public override void Tick()
	{
		// If there's a pending queued animation.
		if (_pendingQueuedAnimation != null)
		{
			// Valid only while a ClampForever clip was the last crossfade, which is when
			// _pendingQueuedAnimation is set.
			if ( _pendingToFinishAnimation.time >= _animationLength)
			{
				newToolAnimation.CrossFade(_pendingQueuedAnimation.name, 0.2f, PlayMode.StopAll);
				_pendingQueuedAnimation = null;
			}
		}
	}

	public void PokeAnimation()
	{

		PlayAnimationIfExists(newToolAnimation, "activate", AnimationPlayMode.CrossFade);
		PlayAnimationIfExists(newToolAnimation, "idleUse", AnimationPlayMode.PlayQueued);
	}
}
