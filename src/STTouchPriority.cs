/*
 * This class serves as a constant sling to prevent touch propagation from the underlying
 * masters into higher level states.
 */
public static class STTouchPriority
{
	public static int STATION = 0;
	public static int TOOL = -2;
	public static int FOOD = 1;
	public static int SUPER_STATION = 2;
	public static int ACCESSORY = 3;
	public static int GUI = int.MaxValue-1;
	public static int MAX = int.MaxValue;
	public static int MIN = int.MinValue;
}
