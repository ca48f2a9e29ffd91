// Stand-in for the member of the crypto library's SBMessages.TElMessageDecryptor that its file calls and does not
// hold: reading the RC2-CBC parameters (RFC 2268: version, IV) of an enveloped content.
using SBASN1Tree;
using SBPKCS7;

namespace SBMessages
{
	public partial class TElMessageDecryptor
	{
		/// <summary>Takes the IV from the RC2 parameters; false when they can't be read or name another key length than Key's.</summary>
		protected bool ExtractRC2KeyParameters(TElPKCS7EncryptedContent Content, byte[] Key, ref byte[] IV)
		{
			TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
			if (!Tag.LoadFromBuffer(Content.ContentEncryptionAlgorithmParams) || Tag.Count != 1 || !Tag.GetField(0).CheckType(0x30, true))
				return false;
			TElASN1ConstrainedTag Seq = Tag.GetField(0) as TElASN1ConstrainedTag;
			int Last = Seq.Count - 1;
			if (Last < 0 || Last > 1 || !Seq.GetField(Last).CheckType(4, false))
				return false;
			if (Last == 1 && (!Seq.GetField(0).CheckType(2, false) || GetRC2KeyLengthByIdentifier((Seq.GetField(0) as TElASN1SimpleTag).Content) != (uint)((Key == null ? 0 : Key.Length) << 3)))
				return false;
			IV = (Seq.GetField(Last) as TElASN1SimpleTag).Content;
			return true;
		}
	}
}
