/*
 * Declares an enum for kinds of public key computation: encryption, signing, and key or prime
 * generation.
 */
using SBUtils;
using SBConstants;


namespace SBPKIAsync
{
	public enum TSBPublicKeyComputationTokenType
	{
		ttElgamalEncrypt, ttElgamalSign, ttDSASign, ttPrimeGeneration, ttDSAGeneration, ttRSAGeneration, ttElgamalGeneration
	}
}
