/*
 * Owns the set of tools, keeps the selected one and routes work to it. Setup finds tools in the
 * scene when none are assigned, picks a default selection, sets up every tool and registers for
 * touches at the TOOL priority. Touches from the touch system and touches handed over by a station
 * go only to the selected tool. Selecting a different type deselects the old tool, selects the new
 * one and points it at the station's physics plane. Each tick runs SelectedTick on the selected
 * tool and on tools that asked for pending updates, then Tick on every tool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ToolManager : MasterBehaviour
{
    // References.
    public Tool[] tools;

    // Computed.
    public Tool selectedTool { get; private set; }
    /// <summary>
    /// Reads selectedTool.type directly, so it needs a selected tool; check HasTool first.
    /// </summary>
    public ToolType selectedToolType { get { return selectedTool.type; } }

	// Which tools to be updated after station updates all of it's GUI's.
	private List<Tool> _toolWithPendingUpdates;


    public override void Setup()
    {
        if (tools == null || tools.Length == 0)
        {
            // Discovery runs only when no tools were assigned, and the default selection is made
            // only in this branch.
            tools = FindObjectsOfType<Tool>();
            for (int i = 0; i < tools.Length; i++)
            {
				// The first tool with a type other than None becomes the default, in the order
				// FindObjectsOfType returns.
				if (tools[ i ].type != ToolType.None)
                {
                    selectedTool = tools[ i ];
                    break;
                }
            }
        }

        for (int i = 0; i < tools.Length; i++)
		{
            // Each tool's Setup creates its touch list and action state, which OnTouch, HasTouch
            // and Deselect need.
            tools[ i ].Setup();
		}

		_toolWithPendingUpdates = new List<Tool>(tools.Length);

        // Assert selected tool type for default state.
        if (selectedTool == null)
        {
           // Falls back to the None-type tool; stays null if no tool has that type.
           selectedTool = ToolTypeToTool(ToolType.None);
        }

		// TOOL is -2, below STATION (0) and FOOD (1) in STTouchPriority.
		SimplyTouch.Instance.AddTouchDelegate(OnTouch, STTouchPriority.TOOL);
    }

	public override void LateSetup()
	{
		base.LateSetup ();
		for (int i = 0; i < tools.Length; i++)
		{
			tools [i].LateSetup ();
		}
	}

	public override void Unsetup()
	{
		for (int i = 0; i < tools.Length; i++)
		{
			tools [i].Unsetup ();
		}
	}

	public override void Tick()
	{
		if (selectedTool != null)
		{
			selectedTool.SelectedTick();
		}

		// Tools with pending updates get SelectedTick even when not selected; the selected one is
		// skipped so it is not ticked twice.
		for (int i = 0; i < _toolWithPendingUpdates.Count; ++i)
		{
			Tool tool = _toolWithPendingUpdates[i];
			if ( this.selectedTool != tool )
			{
				tool.SelectedTick();
			}
		}

		// Every tool gets Tick, selected or not.
		for (int i = 0; i < tools.Length; i++)
		{
			tools[i].Tick();
		}
	}

	public override void LateTick()
	{
		if (selectedTool != null)
		{
			selectedTool.SelectedLateTick();
		}
	}

	public void RequestPendingUpdates( Tool tool )
	{
		// Contains keeps each tool in the list once, however often it asks.
		if (! _toolWithPendingUpdates.Contains( tool ))
		{
			_toolWithPendingUpdates.Add( tool );
		}
	}

	public void FinishPendingUpdates( Tool tool )
	{
		_toolWithPendingUpdates.Remove(tool);
	}

    public bool HasTool() {
        return selectedTool != null;
    }

    public void OnTouch(List<STTouch> touches)
	{
        if (this.selectedTool != null)
		{
            this.selectedTool.OnTouch(touches, Time.smoothDeltaTime);
		}
	}

	public void PassTouchFromStation(STTouch touch)
	{
		if (selectedTool != null)
		{
			this.selectedTool.OnTouchPassedFromElsewhere(touch, Time.smoothDeltaTime);
		}
	}

    public void SelectTool(ToolType toolType)
    {
		var newSelectedTool = ToolTypeToTool(toolType);

        // If there was a selectedTool and it is a different tool to be selected.
		if (this.selectedTool != null && newSelectedTool != null && newSelectedTool.type != selectedTool.type)
		{
            DeselectTool(this.selectedTool);
        }

		this.selectedTool = newSelectedTool;

		if (this.selectedTool != null)
		{
            this.selectedTool.Select();

			var stationManager = Game.Instance.stationManager;

			// Only change interaction plane if a station has been setup.
			if ( stationManager != null)
			{
				// The station's physicsPlaneTransform becomes the plane on which the tool projects
				// touches into the world.
				selectedTool.SetInteractionPlane(stationManager.station.physicsPlaneTransform);
			}
		}
    }

    public void ReleaseTool(ToolType toolType)
    {
        if (this.selectedTool != null)
        {
            // The toolType argument is not used; the currently selected tool is the one released.
            this.selectedTool.Release();
        }
    }

	public bool HasTouch() 
	{
		if (this.selectedTool != null) 
		{
			return this.selectedTool.HasTouch ();
		}
		return false;
	}

	public STTouch FirstTouch()
	{
		if (!HasTouch () || !HasTool ()) {
			return null;
		}
		// HasTouch is false without a tool, so reaching here means index 0 exists.
		return this.selectedTool.GetTouch(0);
	}
		
    private void DeselectTool(Tool tool)
    {
        if (tool != null)
        {
            tool.Deselect();
        }
    }

	public Tool ToolTypeToTool(ToolType toolType)
	{
        // Returns the first tool with the type, or null if none matches.
        for (int i = 0; i < tools.Length; i++)
        {
            Tool comp = tools[ i ];
            if (comp.type == toolType) {
                return comp;
            }
        }

        return null;
	}

    public List<ToolType> GetUnimplementedToolTypes()
    {
        List<ToolType> unimplementedTools = new List<ToolType>();
        for (int i = 0; i < tools.Length; i++)
        {
            // Any ToolEmpty, including subclasses, counts as unimplemented.
            if (tools[i] is ToolEmpty)
            {
				unimplementedTools.Add(tools[i].type);
            }
        }

        return unimplementedTools;
    }

	public bool IsInterestedInReceivingTouchFromStation(STTouch touch)
	{
		// Calls the selected tool without a null check, so a tool must be selected.
		return this.selectedTool.IsInterestedInReceivingTouchFromStation( touch );
	}
}
