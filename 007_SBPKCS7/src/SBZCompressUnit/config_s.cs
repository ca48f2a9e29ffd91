/*
 * Groups four ushort tuning limits with the compress_func the compressor calls.
 */
namespace SBZCompressUnit
{
	public struct config_s
	{
		public ushort good_length;
		public ushort max_lazy;
		public ushort nice_length;
		public ushort max_chain;
		public compress_func func;
	}
}
