namespace SBCustomFSAdapter
{
	/// <summary>
	/// What a file-system entry is.
	/// </summary>
	public enum TSBFileType
	{
		sftFile, sftDirectory
	}
}
