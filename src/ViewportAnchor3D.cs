/*
 * Positions an object at a viewport anchor at depth dist from the camera. It then adds Anchor
 * offsets along the object's right axis and the camera's up axis. Start falls back to the main
 * camera and repositions only in play mode. UpdateAnchor records the depth and offsets from the
 * current placement.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ViewportAnchor3D : MonoBehaviour
{
	public Vector2 Anchor = new Vector2();
	public float ZOffset = 0;
	public Camera ViewportCamera;
	[IntList(new string[] {"Left", "Center", "Right"}, new int[] {0, 1, 2}),] public int XAnchor;
	[IntList(new string[] {"Bottom", "Center", "Top"}, new int[] {0, 1, 2}),] public int YAnchor;
    public float dist;

    [Header("iPhone X")]
	public bool InsetOnIphoneX;
	public Vector2 Inset = new Vector2();
	private bool _isIphoneX;

	public void Start()
	{
		if(ViewportCamera == null)
			ViewportCamera = Camera.main;

		if(Application.isPlaying)
			CorrectPosition();
	}

	public void CorrectPosition()
	{
        var target =  Vector3.zero;
        
	    if (_isIphoneX)
	    {
	        // When _isIphoneX is true, Inset shifts the viewport point. For example, Inset.x 0.05
	        // with XAnchor 0 gives 0.05.
	        target = GetViewportToWorldPoint(new Vector2(Inset.x + (XAnchor * 0.5f), Inset.y + (YAnchor * 0.5f)), dist);
	    }
	    else
	    {
	        target = GetViewportToWorldPoint(new Vector2((XAnchor * 0.5f), (YAnchor * 0.5f)), dist);
	    }

        // Offsets are applied along the object's right axis and the camera's up axis. UpdateAnchor
        // measures them on world x and y instead.
        transform.position = target + (transform.right * Anchor.x) + (ViewportCamera.transform.up * Anchor.y);
	}
    
    private Vector3 GetViewportToWorldPoint(Vector2 point, float z)
    {
        return ViewportCamera.ViewportToWorldPoint(new Vector3(point.x, point.y, z));
    }

	public void UpdateAnchor()
	{
		// Depth is the z difference plus ZOffset. For example, an object at z 10 with the camera
		// at z -10 gives 20.
		dist = transform.position.z - ViewportCamera.transform.position.z + ZOffset;
        
        var viewport = GetViewportToWorldPoint(new Vector2((XAnchor * 0.5f), (YAnchor * 0.5f)), dist);
        Anchor.x = transform.position.x - viewport.x;
        Anchor.y = transform.position.y - viewport.y;
	}
}
