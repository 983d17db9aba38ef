/*
 * Sets up the plates sub tray and assigns it the TrayPlates layer.
 */
using System;

[Serializable]
public class PlatesTray : SubTray
{
	public override void Setup()
	{
		base.Setup();

        layer = UnityEngine.LayerMask.NameToLayer("TrayPlates");
	}
}
