/*
 * Analytics modes; Unknown is 0 and the default before Debug or Release is set.
 */
namespace NorvoRa
{
	public enum AnalyticsMode
	{
		Unknown,
		Debug,
		Release
	}
}
