/*
 * Holds one touch's screen positions in pixels, its press state and timing, and offers gesture
 * tests plus conversions from its screen position to world points and camera rays, by default
 * through SimplyTouch's main camera.
 */
using UnityEngine;

public class STTouch
{
	/// <summary>
	/// Shared by every touch: the gesture properties only count a touch whose StartTime is less
	/// than this many seconds ago.
	/// </summary>
	public static float timeForTap = 0.2f;
	
	public int Index;
	public Vector2 Position;
	public Vector2 PrevPosition;
	public Vector2 StartPosition;
	public STTouchState State;
	public int FramesDown;
	public float StartTime;
	public bool Used;
	public int HolderLayer;
	public object UserData;
	
	public STTouch()
	{
		Index = 0;
		Position = Vector2.zero;
		PrevPosition = Vector2.zero;
		State = STTouchState.Release;
		Used = false;
	}
	
	/// <summary>
	/// Distances are in density-independent units; a move between 30 and 60 is neither a tap nor a
	/// slide.
	/// </summary>
	public bool Tapped
	{
		get {
			return Time.time - StartTime < timeForTap && 
				Vector2.Distance(ComputeDIPos (StartPosition), DIPos()) < 30;
		}
	}
	
	public bool Slided
	{
		get {
			return Time.time - StartTime < timeForTap && 
				Vector2.Distance(ComputeDIPos (StartPosition), DIPos()) > 60;
		}
	}
	
	public bool VerticallySlided
	{
		get {
			return Time.time - StartTime < timeForTap && 
				Mathf.Abs(ComputeDIPos (StartPosition).y - DIPos().y) > 60;
		}
	}
	
	public bool HorizontallySlided
	{
		get {
			return Time.time - StartTime < timeForTap && 
				Mathf.Abs(ComputeDIPos (StartPosition).x - DIPos().x) > 60;
		}
	}
	
	public Vector2 DIPos()
	{
		return ComputeDIPos(Position);
	}
	
	/// <summary>
	/// Scales pixels to a 160 dpi grid, e.g. 120 px at 320 dpi becomes 60; when the screen reports
	/// dpi 0 the pixels pass through unscaled.
	/// </summary>
	public Vector2 ComputeDIPos(Vector3 pos)
	{
		if(Screen.dpi == 0) return pos;
		float f = Screen.dpi / 160.0f;
		return new Vector2(pos.x / f, pos.y / f);
	}
	
	/// <summary>
	/// Inverse of the ComputeDIPos scale: 160 divided by dpi, or 1 when dpi is 0.
	/// </summary>
	public static float DPIFactor()
	{
		if(Screen.dpi == 0) return 1.0f;
		return 160.0f / Screen.dpi;
	}
	
	/// <summary>
	/// The depth passed to ScreenToWorldPoint is camera z minus z; for a camera at z 10 facing down
	/// -Z, z 0 gives depth 10 and a point on world plane z 0.
	/// </summary>
	public Vector3 ScreenPositionAtZ(float z, Camera camera)
	{
		return camera. ScreenToWorldPoint(new Vector3(Position.x, Position.y, camera.transform.position.z - z));
	}
	
	public Vector3 ScreenPositionAtPosition(Vector3 pos, Camera camera)
	{
		return camera.ScreenToWorldPoint(new Vector3(Position.x, Position.y, Vector3.Distance(camera.transform.position, pos)));
	}
	
	public Vector3 ScreenPositionAtZ(float z)
	{
		return SimplyTouch.Instance.MainCamera.ScreenToWorldPoint(new Vector3(Position.x, Position.y
			, SimplyTouch.Instance.MainCamera.transform.position.z - z));
	}
	
	public static Vector3 ScreenPositionAtZ(Vector3 screenPos, float z)
	{
		return SimplyTouch.Instance.MainCamera.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y
			, SimplyTouch.Instance.MainCamera.transform.position.z - z));
	}
	
	public Vector3 ScreenPositionAtDepth(float depth, Camera camera)
	{
		return camera.ScreenToWorldPoint(new Vector3(Position.x, Position.y, depth));
	}
	
	public Vector3 ScreenPositionAtDepth(float depth)
	{
		return SimplyTouch.Instance.MainCamera.ScreenToWorldPoint(new Vector3(Position.x, Position.y, depth));
	}
	
	public Ray ToRay()
	{
		return SimplyTouch.Instance.MainCamera.ScreenPointToRay(Position);
	}
	
	public Ray ToRay(Vector2 positionOffset)
	{
		return SimplyTouch.Instance.MainCamera.ScreenPointToRay(Position + positionOffset);
	}
	
	/// <summary>
	/// A null camera falls back to SimplyTouch's main camera.
	/// </summary>
	public Ray ToRay(Camera cam)
	{
		return (cam == null ? SimplyTouch.Instance.MainCamera : cam).ScreenPointToRay(Position);
	}
	
	public Vector3 IntersectPlane(Plane plane)
	{
		float d;
		Ray r = ToRay();
		plane.Raycast (r, out d);
		return r.GetPoint(d);
	}
	
	/// <summary>
	/// Intersects the view ray with the world plane z = depth, whereas ScreenPositionAtDepth
	/// measures depth along the camera's view.
	/// </summary>
	public Vector3 ScreenPositionAtDepthOnPlane (float depth)
	{
		Plane plane = new Plane (Vector3.forward, new Vector3 (0.0f, 0.0f, depth));
		Ray r = SimplyTouch.Instance.MainCamera.ScreenPointToRay (Position);
		float d;
		plane.Raycast (r, out d);
		return r.GetPoint (d);
	}

	public Vector3 ScreenPositionAtDepthOnPlane (float depth, Camera cam)
	{
		Plane plane = new Plane (Vector3.forward, new Vector3 (0.0f, 0.0f, depth));
		Ray r = cam.ScreenPointToRay (Position);
		float d;
		plane.Raycast (r, out d);
		return r.GetPoint (d);
	}
	
	public Vector3 ScreenPositionOnPlane(Plane plane)
	{
		Ray r = SimplyTouch.Instance.MainCamera.ScreenPointToRay(Position);
		float d;
		plane.Raycast (r, out d);
		return r.GetPoint(d);
	}
	
}
