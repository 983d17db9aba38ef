/*
 * Places an object at a world offset from a viewport anchor. XAnchor and YAnchor values 0, 1 and 2
 * map to viewport 0, 0.5 and 1. Awake positions the object once, and in the editor a locked anchor
 * is reapplied on every render. UpdateAnchor does the reverse, storing the object's current offset
 * from the anchor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ViewportAnchor : MonoBehaviour 
{
	public Vector2 Anchor = new Vector2();
	public Camera ViewportCamera;
	public bool PixelCorrect = false;
	[IntList(new string[] {"Left", "Center", "Right"}, new int[] {0, 1, 2}),] public int XAnchor;
	[IntList(new string[] {"Bottom", "Center", "Top"}, new int[] {0, 1, 2}),] public int YAnchor;
	public bool Locked = false;
	
	private void Awake()
	{		
		Locked = false;
		CorrectPosition();
	}
	
	public void CorrectPosition()
	{
		// Example: XAnchor 2 and YAnchor 0 give viewport (1, 0), the bottom-right. The object's
		// own z is passed as the depth.
		Vector3 viewport = ViewportCamera.ViewportToWorldPoint(new Vector3((XAnchor * 0.5f),(YAnchor * 0.5f),transform.position.z));
		Vector3 finalPosition = transform.position;
		
		finalPosition.x = viewport.x + Anchor.x;
		finalPosition.y = viewport.y + Anchor.y;
		// Floors the screen coordinates so the final position falls on whole pixels.
		if(PixelCorrect)
		{
			Vector3 screenPos = ViewportCamera.WorldToScreenPoint(finalPosition);
			screenPos.x = Mathf.Floor(screenPos.x);
			screenPos.y = Mathf.Floor(screenPos.y);
			finalPosition = ViewportCamera.ScreenToWorldPoint(screenPos);
		}
		transform.position = finalPosition;
	}
	
	private void OnRenderObject()
	{
		if(Application.isEditor && Locked)
			CorrectPosition();
	}
	
	public void UpdateAnchor()
	{
		// Inverse of CorrectPosition: stores the world x/y offset from the anchor point.
		Vector3 viewport = ViewportCamera.ViewportToWorldPoint(new Vector3((XAnchor * 0.5f),(YAnchor * 0.5f),0));
		Anchor.x = transform.position.x - viewport.x;
		Anchor.y = transform.position.y - viewport.y;
	}
}
