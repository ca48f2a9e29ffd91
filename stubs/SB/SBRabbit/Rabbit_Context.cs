// Stands in for the crypto library's Rabbit state type (SBRabbit): the master (keyed) and working state of RFC 4503.
namespace SBRabbit
{
	public class Rabbit_Context
	{
		public uint[] MasterX = new uint[8], MasterC = new uint[8];
		public uint MasterCarry;
		public uint[] X = new uint[8], C = new uint[8];
		public uint Carry;
	}
}
