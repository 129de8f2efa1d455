/// <summary>
/// Holds mutable static settings with startup values, which any code can reassign at run time.
/// </summary>
internal sealed class Defaults
{
	public static int MaxItems = 10;
	public static ushort PageSize = 10000;
	public static int FlushSeconds = 3000;
	public static byte KeySize = 60;
	public static bool EnableLogging = false;
	public static bool EnableCache = false;
}
