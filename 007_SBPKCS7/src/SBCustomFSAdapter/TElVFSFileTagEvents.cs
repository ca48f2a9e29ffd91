namespace SBCustomFSAdapter
{
	/// <summary>Handlers an adapter asks to write, read or delete a file tag; each sets Result (0 on success).</summary>
	public delegate void TElVFSWriteFileTagEvent(object Sender, string Path, string TagName, string TagValue, ref int Result);

	public delegate void TElVFSReadFileTagEvent(object Sender, string Path, string TagName, ref string TagValue, ref int Result);

	public delegate void TElVFSDeleteFileTagEvent(object Sender, string Path, string TagName, ref int Result);
}
