/*
 * Service load states; Unknown (0) is the default before loading starts.
 */
namespace MelreDor
{
	public enum ServiceState
	{
		Unknown,
		Loading,
		Complete,
		Error
	}
}
