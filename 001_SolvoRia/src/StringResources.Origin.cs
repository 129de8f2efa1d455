// The two pieces StringResources.cs names but the first commit lacks, written only so that it
// compiles: the hidden strings' resource data and key are not in the repository, so no lookup
// can succeed here and none is meant to.
internal static partial class StringResources
{
	[System.Flags]
	internal enum CallerOrigin
	{
		ReflectionInvoke = 1,
		NoCaller = 2,
		ForeignAssembly = 4,
		OwnAssembly = 8
	}
}

internal static class AssemblyFingerprint
{
	/// <summary>
	/// Part of the hidden strings' key, which is not in the repository.
	/// </summary>
	public static uint ComputeFingerprint()
	{
		return 0;
	}
}
