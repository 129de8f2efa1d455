/*
 * A strongly typed accessor for localized strings. On first use it creates a ResourceManager for
 * this assembly, using a base name resolved from StringResources. Each property looks up its own
 * key through that manager with the culture held in resourceCulture. While that culture is null,
 * the ResourceManager falls back to the current UI culture. SetCulture changes the culture for
 * every later lookup, and a key that is absent yields null.
 */
using System.Globalization;
using System.Resources;

namespace ManagementExtensions_VisualBasic.Properties
{
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
internal sealed class Resources
{
	/// <summary>
	/// Null until the first GetResourceManager call, which fills it. Later calls reuse the same
	/// instance.
	/// </summary>
	private static global::System.Resources.ResourceManager resourceMan;

	/// <summary>
	/// The override culture for all lookups. It stays null unless SetCulture is called.
	/// </summary>
	private static global::System.Globalization.CultureInfo resourceCulture;

	[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
	internal Resources()
	{
	}

	internal static global::System.Resources.ResourceManager GetResourceManager()
	{
		if (object.ReferenceEquals(resourceMan, null))
		{
			// The base name comes from the encoded string table, and the resources are searched in
			// this class's assembly.
			global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(StringResources.ResolveString(-2069681795), typeof(Resources).Assembly);
			resourceMan = temp;
		}
		return resourceMan;
	}

	internal static CultureInfo GetCulture()
	{
		return resourceCulture;
	}

	/// <summary>
	/// The change applies to every property read after this call, and passing null restores the
	/// default culture.
	/// </summary>
	internal static void SetCulture(CultureInfo culture)
	{
		resourceCulture = culture;
	}

	/// <summary>
	/// Every property below works the same way, differing only in its key: a fresh lookup on each
	/// read, with no caching of the returned string.
	/// </summary>
	internal static string Sorry_an_error_occured
	{
		get { return GetResourceManager().GetString("Sorry_an_error_occured", GetCulture()); }
	}

	internal static string Handled
	{
		get { return GetResourceManager().GetString("Handled", GetCulture()); }
	}

	internal static string SenderName
	{
		get { return GetResourceManager().GetString("SenderName", GetCulture()); }
	}

	internal static string of_type
	{
		get { return GetResourceManager().GetString("of_type", GetCulture()); }
	}

	internal static string SenderEnding
	{
		get { return GetResourceManager().GetString("SenderEnding", GetCulture()); }
	}

	internal static string AddExInfo
	{
		get { return GetResourceManager().GetString("AddExInfo", GetCulture()); }
	}

	internal static string InnerBeginning
	{
		get { return GetResourceManager().GetString("InnerBeginning", GetCulture()); }
	}

	internal static string InnerEnding
	{
		get { return GetResourceManager().GetString("InnerEnding", GetCulture()); }
	}

	internal static string Exception
	{
		get { return GetResourceManager().GetString("Exception", GetCulture()); }
	}

	internal static string Source
	{
		get { return GetResourceManager().GetString("Source", GetCulture()); }
	}

	internal static string AppStopping
	{
		get { return GetResourceManager().GetString("AppStopping", GetCulture()); }
	}

	internal static string CorrectDemand
	{
		get { return GetResourceManager().GetString("CorrectDemand", GetCulture()); }
	}

	internal static string Sorry
	{
		get { return GetResourceManager().GetString("Sorry", GetCulture()); }
	}

	internal static string Close
	{
		get { return GetResourceManager().GetString("Close", GetCulture()); }
	}

	internal static string SaveAs
	{
		get { return GetResourceManager().GetString("SaveAs", GetCulture()); }
	}

	internal static string Errors__
	{
		get { return GetResourceManager().GetString("Errors__", GetCulture()); }
	}

	internal static string Plainerrorlog
	{
		get { return GetResourceManager().GetString("Plainerrorlog", GetCulture()); }
	}

	internal static string Extension
	{
		get { return GetResourceManager().GetString("Extension", GetCulture()); }
	}

	internal static string Extension1
	{
		get { return GetResourceManager().GetString("Extension1", GetCulture()); }
	}

	internal static string Of
	{
		get { return GetResourceManager().GetString("Of", GetCulture()); }
	}
}
}
