/*
 * Load states with Unknown first as the default, then Loading, Complete or Error.
 */
namespace MelreDor
{
	public enum ParentsState
	{
		Unknown,
		Loading,
		Complete,
		Error
	}
}
