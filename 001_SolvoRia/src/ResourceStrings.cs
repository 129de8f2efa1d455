[System.Diagnostics.DebuggerNonUserCode]
[System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
internal sealed class ResourceStrings {
    private static System.Resources.ResourceManager resourceManager;
    private static System.Globalization.CultureInfo culture;
    internal ResourceStrings() {
    }
    internal static System.Resources.ResourceManager GetResourceManager() {
        if (object.ReferenceEquals(resourceManager, null)) {
            System.Resources.ResourceManager temp = new System.Resources.ResourceManager(StringResources.ResolveString(916791022), typeof(ResourceStrings).Assembly);
            resourceManager = temp;
        }
        return resourceManager;
    }
    internal static System.Globalization.CultureInfo GetCulture() {
        return culture;
    }
    internal static void SetCulture(System.Globalization.CultureInfo value) {
        culture = value;
    }
    internal static System.Drawing.Icon GetIcon() {
        object obj = GetResourceManager().GetObject(StringResources.ResolveString(916791090), culture);
        return ((System.Drawing.Icon)(obj));
    }
}
internal sealed class ByteArrayHelper<T0> : IByteCodec<byte> {
    public ByteArrayHelper() {
    }

    public byte[] Serialize(byte p0) {
        byte[] retVal = new byte[] {
                p0};
        return retVal;
    }

    public byte Deserialize(byte[] p0, int p1, int p2) {
        return p0[p1];
    }
}
