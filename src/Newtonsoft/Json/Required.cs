/*
 * Required-ness levels; Default is 0, then AllowNull, then Always.
 */
using UnityEngine;

namespace Newtonsoft.Json
{
	public enum Required
	{
		Default,
		AllowNull,
		Always
	}
}
