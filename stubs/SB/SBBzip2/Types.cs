// Stands in for the callback and error types of the library's SBBzip2 unit (not shipped).
namespace SBBzip2
{
	/// <summary>Gets each piece of output; false stops the compressor feeding more.</summary>
	public delegate bool TSBBzip2OutputFunc(byte[] Buffer, int StartIndex, int Size, object Param);

	public class EElBzip2Error : SBUtils.EZalreNoError
	{
		public EElBzip2Error(string Message) : base(Message) { }
	}
}
