/*
 * Holds a direction tied to a point on a spline and recomputes it from either a look-at target or
 * a spline-relative axis at that point. Update stores the unoffset, normalized direction in
 * cachedDirection, then adds directionOffset and renormalizes direction, returning true; in any
 * other case, including Transform mode with no target, it returns false and changes nothing.
 */
using UnityEngine;
using PlaygroundSplines;

	[System.Serializable]
	public class DirectionVector
	{
		public float time;
		public Vector3 direction = Vector3.forward;
		public Vector3 directionOffset = Vector3.zero;
		public Vector3 cachedDirection = Vector3.forward;
		public Transform lookAtTransform;
		public PredefinedDirectionModes predefinedDirectionMode;
		public DirectionMode directionMode;

		public DirectionVector(){}

		public DirectionVector(float time, Vector3 direction)
		{
			this.time = time;
			this.direction = direction;
		}

		public DirectionVector(DirectionVector directionVector)
		{
			time = directionVector.time;
			direction = directionVector.direction;
			cachedDirection = directionVector.cachedDirection;
			directionOffset = directionVector.directionOffset;
			lookAtTransform = directionVector.lookAtTransform;
			directionMode = directionVector.directionMode;
			predefinedDirectionMode = directionVector.predefinedDirectionMode;
		}

		public bool Update(PlaygroundSpline spline)
		{
			if(directionMode == DirectionMode.Transform && lookAtTransform != null)
			{
				var pos = spline.GetPoint(time);
				direction = (lookAtTransform.position - pos).normalized;
				cachedDirection = direction;
				
				// Offset is added before renormalizing: (0,0,1) plus (1,0,0) becomes about
				// (0.707,0,0.707). A sum of zero length normalizes to the zero vector.
				direction.x += directionOffset.x;
				direction.y += directionOffset.y;
				direction.z += directionOffset.z;
				direction.Normalize();
				
				return true;
			}
			
			if(directionMode == DirectionMode.Predefined)
			{
				// Left and Right use the spline normal, Up and Down the cross product of tangent
				// and normal; an unlisted mode keeps the previous direction.
				switch (predefinedDirectionMode)
				{
					case PredefinedDirectionModes.Forward:
						direction = spline.GetDirection(time, false);
						break;
					case PredefinedDirectionModes.Back:
						direction = -spline.GetDirection(time, false);
						break;
					case PredefinedDirectionModes.Left:
						direction = spline.GetNormal(time, false);
						break;
					case PredefinedDirectionModes.Right:
						direction = -spline.GetNormal(time, false);
						break;
					case PredefinedDirectionModes.Up:
						direction = -Vector3.Cross(spline.GetDirection(time, false), spline.GetNormal(time, false));
						break;
					case PredefinedDirectionModes.Down:
						direction = Vector3.Cross(spline.GetDirection(time, false), spline.GetNormal(time, false));
						break;
				}
				
				cachedDirection = direction.normalized;
				
				direction.x += directionOffset.x;
				direction.y += directionOffset.y;
				direction.z += directionOffset.z;
				
				direction.Normalize();
				
				return true;
			}
			
			return false;
		}
		
	}
