using System.Runtime.InteropServices;

namespace VellaNix.Properties
{
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
	internal sealed class Settings :
		global::System.Configuration.ApplicationSettingsBase
	{
		/// <summary>
		/// Synchronized wraps the single instance so access to it is thread-safe.
		/// </summary>
		private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

		public static Settings Default
		{
			get
			{
				return defaultInstance;
			}
		}
	}
}

/// <summary>
/// Pack 4 with two ints gives an 8-byte layout matching a native width and height pair.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 4)]
internal struct NativeSize
{
	public int Width;
	public int Height;
}
