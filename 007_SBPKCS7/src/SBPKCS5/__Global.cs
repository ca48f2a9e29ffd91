/*
 * Holds parallel lookup tables for seven entries: an entry's algorithm id, OID, hash function,
 * block function and PBES function share one index, and SB_PKCS5_SUPPORTED_COUNT gives the entry
 * count.
 */
using SBUtils;

namespace SBPKCS5
{
    public sealed class __Global
    {
        internal static readonly int[] SB_PKCS5_SUPPORTED_ALGs;      

        internal static readonly SBUtils.TBufferTypeConst[] SB_PKCS5_SUPPORTED_OIDs;

        internal static readonly int[] SB_PKCS5_HASH_FUNCTIONS;

        internal static readonly int[] SB_PKCS5_BLOCK_FUNCTIONS;

        internal static readonly int[] SB_PKCS5_PBES_FUNCTIONS;
        internal const int SB_PKCS5_SUPPORTED_COUNT =  7;

        /// <summary>
        /// Fills each array with seven values in matching order, so adding an entry means extending
        /// all five arrays and the count together.
        /// </summary>
        static __Global()
        {
            SB_PKCS5_SUPPORTED_ALGs = new int[] {29217, 29219, 29221, 29218, 29220, 29222, 29250};
            SB_PKCS5_SUPPORTED_OIDs = new TBufferTypeConst[] {"", "", "", "", "", "", ""};
            SB_PKCS5_HASH_FUNCTIONS = new int[] {28931, 28930, 28929, 28931, 28930, 28929, 0x7fff};
            SB_PKCS5_BLOCK_FUNCTIONS = new int[] {28674, 28674, 28674, 28676, 28676, 28676, 0x7fff};
            SB_PKCS5_PBES_FUNCTIONS = new int[] {29249, 29249, 29249, 29249, 29249, 29249, 29250};
        }

        private __Global() { }
}
} // namespace SBPKCS5
