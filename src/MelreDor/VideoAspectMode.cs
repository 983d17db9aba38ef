/*
 * Video aspect modes start at 1, so 0 has no name and an uninitialized value matches none of them.
 */
namespace MelreDor
{
	public enum VideoAspectMode
	{
		AspectFit = 1,
		AspectFill,
		Fill
	}
}
