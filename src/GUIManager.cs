/*
 * Routes touch input to four on-screen buttons (back, change customer, exit to start and photo)
 * and offers methods that show, hide or trigger them. Setup registers OnTouch with the touch
 * system at GUI priority and fetches the GUI camera, which OnTouch needs. Each button tracks its
 * own touch. A fresh press on the button claims the touch and marks it used, later frames update
 * the hover state, and the release decides whether the action fires. Photo capture and the corner
 * navigation buttons can cut these touches short.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class GUIManager:MasterBehaviour 
{
	public StationNavigationCornerButtons stationNavigationCornerButtons;
	public UiAnimationCurveButton backButton;
	[FormerlySerializedAs("receiptButton")]
	public UiAnimationCurveButton changeCustomerButton;
	public UiAnimationCurveButton exitToStartButton;
	public PhotoButton photoButton;
	public FadeQuad fadeQuad;

	[NonSerialized] public StationNavigationGUI activeNavigation;

	[NonSerialized] public Camera guiCamera;

	STTouch _backButtonTouch;
	STTouch _changecustomerButtonTouch;
	STTouch _exitToStartButtonTouch;
	STTouch _photoButtonTouch;

	public override void Setup()
	{
		base.Setup();
		SimplyTouch.Instance.AddTouchDelegate(OnTouch, STTouchPriority.GUI);
		guiCamera = Game.Instance.cameraManager.guiCamera;
		
		if(activeNavigation == null) 
		{
			SetNavigationType();
		}
		
		fadeQuad.FadeOutColor(Game.Instance.transitionsHub.toRestaurantFromTitleColor, true, false);
	}

	void OnTouch (List<STTouch> touches)
	{
		// While a photo is being taken, held corner-navigation and change-customer touches are let
		// go and no button handles input; the other tracked touches stay held.
		if(Game.Instance.photoCaptureController.IsTakingPhoto)
		{
			if(stationNavigationCornerButtons.HasTouch())
			{
				stationNavigationCornerButtons.ForceTouchRelease();
			}

			if(_changecustomerButtonTouch != null)
			{
				changeCustomerButton.ReleaseOutside();
				_changecustomerButtonTouch = null;
			}

			return;
		}

		if(_photoButtonTouch != null) // Force top button to release if the photo button is currently being toggled.
		{
			if(photoButton.onButton && stationNavigationCornerButtons.HasTouch())
			{
				stationNavigationCornerButtons.ForceTouchRelease();				
			}
		}

		// Buttons are checked in this order, and a touch marked used is skipped by the later ones,
		// so an earlier button wins a press that overlaps several buttons.
		if(_backButtonTouch == null) 
		{
			for(int i = 0; i < touches.Count; i++)
			{
				STTouch touch = touches[i];

				if(!touch.Used && touch.State == STTouchState.Press) // Find touch, check touch is on button.
				{
					if(backButton.InterestedInTouch(touch, true, guiCamera))
					{
						backButton.Press();
						_backButtonTouch = touch;
						_backButtonTouch.Used = true;
					}
				}	
			}
		} 
		else // we have a touch, use it until ended.
		{
			// The held touch is re-tested every frame, so a drag off the button and back still
			// counts; the action fires only if the release happens over the button.
			bool currentTouchOverButton = backButton.InterestedInTouch(_backButtonTouch, false, guiCamera);

			if(_backButtonTouch.State == STTouchState.Release) // touch has ended
			{
				if(currentTouchOverButton)
				{
					backButton.Release();
					Game.Instance.stationManager.TransitionToPreviousStation();
				}
				else
				{
					backButton.ReleaseOutside();
				}

				_backButtonTouch = null;
			}
			else
			{
				backButton.UpdateOnButton(currentTouchOverButton);
			}
		}


		if(_changecustomerButtonTouch == null) 
		{
			for(int i = 0; i < touches.Count; i++)
			{
				STTouch touch = touches[i];

				if(!touch.Used && touch.State == STTouchState.Press) // Find touch, check touch is on button.
				{
					// Unlike the other three buttons, this one is not sent Press when claimed.
					if(changeCustomerButton.InterestedInTouch(touch, true, guiCamera))
					{
						_changecustomerButtonTouch = touch;
						_changecustomerButtonTouch.Used = true;
					}
				}	
			}
		} 
		else // we have a touch, use it until ended.
		{
			bool currentTouchOverButton = changeCustomerButton.InterestedInTouch(_changecustomerButtonTouch, false, guiCamera);
			
			if(_changecustomerButtonTouch.State == STTouchState.Release) // touch has ended
			{
				if(currentTouchOverButton)
				{
					// In Remove mode the release only resets the button; otherwise the active
					// character leaves first.
					if(changeCustomerButton.GetMode() != UiButtonMode.Remove) {
						Game.Instance.characterManager.GetActiveCharacter().LeaveRestaurant();
					}

					changeCustomerButton.Release();
				}
				else
				{
					changeCustomerButton.ReleaseOutside();
				}

				_changecustomerButtonTouch = null;
			}
			else
			{
				changeCustomerButton.UpdateOnButton(currentTouchOverButton);
			}
		}


		if(_exitToStartButtonTouch == null) 
		{
			for(int i = 0; i < touches.Count; i++)
			{
				STTouch touch = touches[i];
				if(!touch.Used && touch.State == STTouchState.Press) // Find touch, check touch is on button.
				{
					if(exitToStartButton.InterestedInTouch(touch, true, guiCamera))
					{
						exitToStartButton.Press();
						_exitToStartButtonTouch = touch;
						_exitToStartButtonTouch.Used = true;
					}
				}	
			}
		} 
		else // we have a touch, use it until ended.
		{
			bool currentTouchOverButton = exitToStartButton.InterestedInTouch(_exitToStartButtonTouch, false, guiCamera);
			
			if(_exitToStartButtonTouch.State == STTouchState.Release) // touch has ended
			{
				if(currentTouchOverButton)
				{
					// PressHomeButton releases the button itself, so no separate Release call is
					// made here.
					PressHomeButton();
				}
				else
				{
					exitToStartButton.ReleaseOutside();
				}

				_exitToStartButtonTouch = null;
			}
			else
			{
				exitToStartButton.UpdateOnButton(currentTouchOverButton);
			}
		}


		if(_photoButtonTouch == null) 
		{
			for(int i = 0; i < touches.Count; i++)
			{
				STTouch touch = touches[i];
				if(!touch.Used && touch.State == STTouchState.Press) // Find touch, check touch is on button.
				{
					if(photoButton.InterestedInTouch(touch, true, guiCamera))
					{
						photoButton.Press();
						_photoButtonTouch = touch;
						_photoButtonTouch.Used = true;
					}
				}	
			}
		} 
		else // we have a touch, use it until ended.
		{
			bool currentTouchOverButton = photoButton.InterestedInTouch(_photoButtonTouch, false, guiCamera);

			// Release this touch if we're moving over the other button which can be dangerous in high speed flicking
			if(stationNavigationCornerButtons.HasTouch() && currentTouchOverButton)
			{
				// Dropping the touch skips the release branch below, so this gesture cannot fire
				// the photo action.
				photoButton.OnOut();
				photoButton.ReleaseTouch();
				_photoButtonTouch = null;
			}
			
			if(_photoButtonTouch != null)
			{
				if(_photoButtonTouch.State == STTouchState.Release) // touch has ended
				{
					// Even over the button, the photo action fires only while the corner buttons
					// hold no touch.
					if(currentTouchOverButton && !stationNavigationCornerButtons.HasTouch())
					{
						photoButton.Release();
					}
					else
					{
						photoButton.ReleaseOutside();
					}
	
					_photoButtonTouch = null;
				}
				else
				{
					photoButton.UpdateOnButton(currentTouchOverButton);
				}
			}
		}
	}

	public void SetBackButtonEnabled(bool enabled)
	{
		if(enabled)
		{
			backButton.AppearDelayed(1f);
		}
		else
		{
			backButton.Remove();
		}
	}

	/// <summary>
	/// The same exit a completed touch on the exit button produces, callable without a touch.
	/// </summary>
	public void PressHomeButton()
	{
		exitToStartButton.Release();
		Game.Instance.stationManager.ExitRestaurant();
	}

	/// <summary>
	/// Same effect as a completed back-button touch, without tracking a touch.
	/// </summary>
	public void PressBackButton()
	{
		backButton.Release();
		Game.Instance.stationManager.TransitionToPreviousStation();
	}

	public void SetChangeCustomerButtonEnabled(bool enabled, bool overrideRemoveByPress)
	{
		if(enabled)
		{
			// Fixed 0.4 s delay, unlike the caller-given delays of the exit and photo buttons.
			changeCustomerButton.AppearDelayed(0.4f); // wait for receipt to transition in
		}
		else
		{
			changeCustomerButton.Remove(overrideRemoveByPress);
		}
	}

	public void SetExitToStartButtonEnabled(bool enabled, float startDelay = 1f)
	{
		if(enabled)
		{
			exitToStartButton.AppearDelayed(startDelay);
		}
		else
		{
			exitToStartButton.Remove();
		}
	}

	// Photo button
	public void SetPhotoButtonEnabled(bool enabled, float startDelay = 1f)
	{
		if(enabled)
		{
			photoButton.AppearDelayed(startDelay);
		}
		else
		{
			// A held photo touch is ended first so the button is not removed while pressed and
			// OnTouch stops tracking it.
			if(_photoButtonTouch != null)
			{
				if(photoButton.onButton)
				{
					photoButton.OnOut();
				}

				photoButton.ReleaseOutside();
				_photoButtonTouch = null;
			}

			photoButton.Remove();
		}
	}

	public bool IsPhotoButtonEnabled()
	{
		// A button still waiting on a delayed appearance counts as enabled even though its
		// collider is off.
		return photoButton.ccCollider.enabled || photoButton.ShouldAppearDelayed();
	}

	public void SetNavigationType()
	{
		// Setup calls this when no navigation is assigned yet.
		activeNavigation = stationNavigationCornerButtons;
		stationNavigationCornerButtons.SetEnabled(true);
	}


	public void SetNavigationBarEnabled(bool enabled)
	{
		// Needs activeNavigation, which Setup assigns when it is still null.
		activeNavigation.SetEnabled(enabled);
	}
}
