using UnityEngine;
using PlaygroundSplines;

	/// <summary>
	/// Base for components that add data along the spline on the same GameObject.
	/// </summary>
	[RequireComponent(typeof(PlaygroundSpline))]
	public class SplineExtension : MonoBehaviour
	{
		private PlaygroundSpline _spline;

		/// <summary>
		/// Looked up on first use, so it is valid in any subclass message, Start included.
		/// </summary>
		protected PlaygroundSpline spline
		{
			get
			{
				if (_spline == null)
				{
					_spline = GetComponent<PlaygroundSpline>();
				}
				return _spline;
			}
		}

		public virtual void RefreshFromSpline()
		{
			_spline = GetComponent<PlaygroundSpline>();
		}
	}
