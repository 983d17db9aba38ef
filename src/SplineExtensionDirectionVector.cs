using System;
using System.Collections.Generic;
using UnityEngine;

	/// <summary>
	/// Direction keys along the spline, blended by spline time. Used as the up vector of things
	/// that travel the spline.
	/// </summary>
	public class SplineExtensionDirectionVector : SplineExtension
	{
		public List<DirectionVector> directionVectors = new List<DirectionVector>();

		[NonSerialized] private bool _refreshed;

		/// <summary>
		/// Sorts the keys by time and recomputes their directions from the spline.
		/// </summary>
		public override void RefreshFromSpline()
		{
			base.RefreshFromSpline();
			directionVectors.Sort((a, b) => a.time.CompareTo(b.time));
			for (int i = 0; i < directionVectors.Count; i++)
			{
				directionVectors[i].Update(spline);
			}
			_refreshed = true;
		}

		/// <summary>
		/// Slerps between the two keys around t; before the first or after the last key, that key's
		/// direction. Without keys, the spline normal.
		/// </summary>
		public Vector3 GetInterpolatedDirectionVector(float t)
		{
			if (!_refreshed)
			{
				RefreshFromSpline();
			}

			int count = directionVectors.Count;
			if (count == 0)
			{
				return spline.GetNormal(t);
			}

			if (t <= directionVectors[0].time)
			{
				return directionVectors[0].direction;
			}

			for (int i = 1; i < count; i++)
			{
				DirectionVector next = directionVectors[i];
				if (t <= next.time)
				{
					DirectionVector previous = directionVectors[i - 1];
					float span = next.time - previous.time;
					float f = span > 0f ? (t - previous.time) / span : 1f;
					return Vector3.Slerp(previous.direction, next.direction, f);
				}
			}

			return directionVectors[count - 1].direction;
		}
	}
