/*
 * Names target platforms; Unknown is listed first so a default-initialized value is 0, and every
 * later member counts up in declared order.
 */
namespace NorvoRa
{
	public enum Platform
	{
		Unknown,
		iOS,
		GooglePlay,
		Kindle,
		KindleFreeTime,
		AmazonTeal,
		SmartEducation,
		Leapfrog,
		Putao,
		Thales,
		WindowsStore,
		WindowsPhone,
		Bemobi,
		Fingerprint,
		Ziosk,
		Panasonic,
		SamsungStore,
		Vanilla,
		Timwe,
		Appland,
		Renxo,
		Hatch,
		Nextbook,
		Turkcell
	}
}
