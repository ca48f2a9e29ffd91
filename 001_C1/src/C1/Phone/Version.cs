namespace C1.Phone
{
    /// <summary>
    /// Version numbers of the assembly; the build part matches the design assembly's VersionInfo.Version.
    /// </summary>
    internal static class Version
    {
        internal const string FullVersion = "1.0.20113.210";
        internal const string ProductVersion = "1.0.20113.210";
    }
}
