/*
 * Promo API modes; Unknown is 0 and the default, then Local, Debug and Release.
 */
namespace NorvoRa
{
	public enum PromoAPIMode
	{
		Unknown,
		Local,
		Debug,
		Release
	}
}
