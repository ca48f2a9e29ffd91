/// <summary>
/// Sets version information for the assembly.
/// </summary>
internal class VersionInfo
{
	/// <summary>
	/// Represents assembly version.
	/// </summary>
	internal const string Version = "20113.210";
}
