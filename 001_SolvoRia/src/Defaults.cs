internal sealed class Defaults
{
	public static int MaxItems = 10;
	/// <summary>
	/// ushort limits this timeout to 65535 ms.
	/// </summary>
	public static ushort TimeoutMilliseconds = 10000;
	public static int DelayMilliseconds = 3000;
	public static byte RefreshSeconds = 60;
	public static bool EnableLogging = false;
	public static bool EnableCache = false;
}
