/*
 * Reads a curve value for a spline time inside [startTime, endTime], remapped to 0..1 for the
 * curve, and gives 0 outside that range; the default curve is flat at 0.
 */
using UnityEngine;

	public class SplineExtensionValueCurve : SplineExtension
	{
		public float startTime = 0;
		public AnimationCurve valueCurve = new AnimationCurve(new Keyframe(0, 0),new Keyframe(1, 0));
		public float endTime = 1;
		
		
		public override void RefreshFromSpline()
		{
            base.RefreshFromSpline();
		}
        
        public bool IsWithin(float splineTime)
        {
	        return splineTime >= startTime && splineTime <= endTime;
        }
        
        public float Evaluate(float splineTime)
        {
	        float result = 0f;

	        if(spline.Loop)
	        {
		        // On looping splines time wraps once: 1.25 becomes 0.25 and -0.25 becomes 0.75,
		        // while exactly 1 is kept.
		        if (splineTime > 1)
		        {
			        splineTime %= 1f;
		        }
		        else if (splineTime < 0)
		        {
			        splineTime = 1 + splineTime;
		        }
	        }

	        if (IsWithin(splineTime))
	        {
		        float timeBetweenStartEnd = (splineTime - startTime)/(endTime - startTime);
		        result = valueCurve.Evaluate(timeBetweenStartEnd);
	        }
	        
	        return result;
        }
	}
