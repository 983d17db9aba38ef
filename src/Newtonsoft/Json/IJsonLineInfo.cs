/*
 * Gives a line number and position, with HasLineInfo telling whether they apply.
 */
using UnityEngine;

namespace Newtonsoft.Json
{
	public interface IJsonLineInfo
	{
		int LineNumber
		{
			get;
		}

		int LinePosition
		{
			get;
		}

		bool HasLineInfo();
	}
}
