/*
 * Shows or hides the change-customer button as the active character reaches or leaves serving, and
 * tells the plate stack when another station is selected.
 */
using UnityEngine;

public class ServingStation : Station 
{

	#region --------------------VARIABLES
	[Header("Serving station")]
	public      ConveyorBelt               conveyorBelt;
	public      PlateStack                 plateStack;
	public      ChopStickHolder            chopStickHolder;
	private     CharacterManager           _characterManager;
	private     ServingTool                _servingTool;
	private     bool                       _showCharacterChangeButton = false;
	#endregion


	#region SETUP
	public override void Setup ()
	{
		base.Setup ();
		_characterManager = RootBehaviour<Game>.Instance.characterManager;
		_servingTool      = RootBehaviour<Game>.Instance.toolManager.ToolTypeToTool(ToolType.Serve) as ServingTool;
		_stationManager.onStationSelect += OnStationSelect;
	}
	#endregion


	#region TICKS
	/// <summary>
	/// Selecting this station shows the button if the character is at serving. Selecting any other
	/// station forces a hide with the press override and notifies the plate stack.
	/// </summary>
	private void OnStationSelect ()
	{
		if (_stationManager.station.type == type)
		{
			Character activeCharacter = _characterManager.GetActiveCharacter ();
			if(activeCharacter != null && activeCharacter.IsAtServing ())
			{
				ShowCharacterButton (true, false);
			}
		}
		else
		{
			ShowCharacterButton (false, true);
			plateStack.OnServingStationEnd ();
		}
	}

	/// <summary>
	/// The button shows each update only while the active character is at serving and not leaving.
	/// </summary>
	public override void OnStationUpdate ()
	{
		base.OnStationUpdate ();

		Character activeCharacter = _characterManager.GetActiveCharacter ();
		if (activeCharacter != null && activeCharacter.IsAtServing () && !activeCharacter.IsLeavingRestaurant ())
		{
			ShowCharacterButton (true);
		}
		else
		{
			ShowCharacterButton (false);
		}
	}

	/// <summary>
	/// The cached flag limits GUI calls to real changes; the override forces the hide call even
	/// when the button is already hidden and passes the flag to the GUI.
	/// </summary>
	private void ShowCharacterButton (bool active, bool overrideRemoveByPress = false)
	{
		if (active && !_showCharacterChangeButton)
		{
			_showCharacterChangeButton = true;
			RootBehaviour<Game>.Instance.guiManager.SetChangeCustomerButtonEnabled (true, false); 
		}
		else if (!active)
		{
			if(_showCharacterChangeButton || overrideRemoveByPress)
			{
				_showCharacterChangeButton = false;
				RootBehaviour<Game>.Instance.guiManager.SetChangeCustomerButtonEnabled (false, overrideRemoveByPress); 
			}
		}
	}
	#endregion
}
