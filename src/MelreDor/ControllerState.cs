/*
 * Controller states with Unknown first, so an unset value is Unknown (0).
 */
namespace MelreDor
{
	public enum ControllerState
	{
		Unknown,
		Starting,
		Started,
		Visible,
		SansPromoVisible,
		Hidden
	}
}
