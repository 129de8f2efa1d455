using System.Globalization;
using System.Resources;

[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
internal sealed class ResourceStrings
{
	private static global::System.Resources.ResourceManager resourceMan;

	private static global::System.Globalization.CultureInfo resourceCulture;

	[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
	internal ResourceStrings()
	{
	}

	internal static global::System.Resources.ResourceManager GetResourceManager()
	{
		// Created on first use; without locking two threads may each build one, and the last one
		// written wins.
		if (object.ReferenceEquals(resourceMan, null))
		{
			global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(StringDecoder.DecodeString(-2069681795), typeof(ResourceStrings).Assembly);
			resourceMan = temp;
		}
		return resourceMan;
	}

	internal static CultureInfo GetCulture()
	{
		// Null means lookups use the current UI culture.
		return resourceCulture;
	}

	internal static void SetCulture(CultureInfo culture)
	{
		resourceCulture = culture;
	}
}
