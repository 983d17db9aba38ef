/*
 * Defines an area along the spline between startTime and endTime, optionally limited to radius
 * from the curve, and tests or measures positions against it by projecting them onto the closest
 * spline point.
 */
using UnityEngine;
using PlaygroundSplines;

	public class SplineExtensionTriggerArea :  SplineExtension
	{
		public float startTime = 0;
		public float endTime = 1;
		public float radius = 1;
		public bool useRadius = true;

		public override void RefreshFromSpline()
		{
            base.RefreshFromSpline();
		}
        
        public bool IsWithinArea(float splineTime)
        {
	        // Both bounds are inclusive.
	        return splineTime >= startTime && splineTime <= endTime;
        }

        public bool IsWithinArea(Vector3 worldPosition)
        {
	        var closeToSplineData = spline.ClosestSplinePositionAndTime(worldPosition, 10);
	        float posToClosestDist = Vector3.Distance(worldPosition, closeToSplineData.position);
	        if (useRadius && posToClosestDist > radius)
	        {
		        return false;
	        }else
	        {
		        return IsWithinArea(closeToSplineData.time);
	        }
        }

        public float Evaluate(float splineTime)
        {
	        var diff = endTime - startTime;
	        // Example: start 0.2, end 0.6 and time 0.4 give 0.5; time 0.7 gives 1.75, clamped to
	        // 1.
	        return Mathf.Clamp01((splineTime - startTime)/diff);
        }
        
        public float Evaluate(Vector3 worldPosition)
        {
	        var closeToSplineData = spline.ClosestSplinePositionAndTime(worldPosition, 10);
	        float posToClosestDist = Vector3.Distance(worldPosition, closeToSplineData.position);
	        if (useRadius && posToClosestDist > radius)
	        {
		        // Outside the radius the result is 0, the same as at startTime.
		        return 0.0f;
	        }else
	        {
		        return Evaluate(spline.ClosestTimeFromPoint(worldPosition, 10));
	        }
        }
	}
