/// <summary>
/// Available host types under which the designers operate.
/// </summary>
internal enum HostType
{
	/// <summary>
	/// Expression Blend host.
	/// </summary>
	Expression,

	/// <summary>
	/// Visual Studio host.
	/// </summary>
	VisualStudio
}
