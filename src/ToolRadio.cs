/*
 * A tool with only the base behaviour; its constructor does nothing.
 */
using UnityEngine;

public class ToolRadio : Tool
{
	public ToolRadio()
	{
		
	}
}
