/*
 * Service modes; Unknown is 0, so an unset mode is not mistaken for Local.
 */
namespace MelreDor
{
	public enum ServiceMode
	{
		Unknown,
		Local,
		Debug,
		Release
	}
}
