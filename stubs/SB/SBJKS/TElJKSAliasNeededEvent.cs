// Stand-in for the crypto library's SBJKS.TElJKSAliasNeededEvent: asks for the alias of a certificate saved to a keystore.
namespace SBJKS
{
	public delegate bool TElJKSAliasNeededEvent(SBX509.TElX509Certificate Cert, ref string Alias);
}
