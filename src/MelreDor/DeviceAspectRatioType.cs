/*
 * Device aspect ratio buckets; Normal is 0 and the default.
 */
namespace MelreDor
{
	public enum DeviceAspectRatioType
	{
		Normal,
		ExtraTall,
		ExtraWide
	}
}
