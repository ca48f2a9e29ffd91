using System;
using System.IO;
using System.IO.Compression;
using SBComprStream;
using Xunit;

namespace Security.Tests.Crypto
{
	public class CompressionTests
	{
		private static byte[] Sample(int size)
		{
			byte[] data = new byte[size];
			for (int i = 0; i < size; i++)
				data[i] = (byte)(i % 251 < 100 ? 7 : (i * 31) % 97);
			return data;
		}

		private static byte[] ZlibCompress(byte[] data, int level = 6)
		{
			TElZlibCompressingStream z = new TElZlibCompressingStream(level, new MemoryStream(data), 0, false);
			MemoryStream packed = new MemoryStream();
			z.CopyTo(packed);
			return packed.ToArray();
		}

		private static byte[] ZlibDecompress(byte[] packed)
		{
			MemoryStream plain = new MemoryStream();
			TElZlibDecompressingStream z = new TElZlibDecompressingStream(plain, false);
			for (int i = 0; i < packed.Length; i += 1000)
				z.Write(packed, i, Math.Min(1000, packed.Length - i));
			z.FinalizeOutput();
			return plain.ToArray();
		}

		[Fact]
		public void ZlibStreamsRoundTripAndSpeakZlib()
		{
			byte[] data = Sample(300000);
			byte[] packed = ZlibCompress(data);
			Assert.True(packed.Length < data.Length / 10);
			Assert.Equal(data, ZlibDecompress(packed));
			MemoryStream viaDotNet = new MemoryStream();
			using (ZLibStream z = new ZLibStream(new MemoryStream(packed), CompressionMode.Decompress))
				z.CopyTo(viaDotNet);
			Assert.Equal(data, viaDotNet.ToArray());
		}

		[Fact]
		public void ZlibLevel1TakesRandomBytes()
		{
			byte[] data = new byte[300000];
			new Random(1).NextBytes(data);
			Assert.Equal(data, ZlibDecompress(ZlibCompress(data, 1)));
		}

		[Fact]
		public void ZlibRejectsDamagedData()
		{
			byte[] packed = ZlibCompress(Sample(5000));
			packed[packed.Length / 2] ^= 0x55;
			packed[packed.Length - 2] ^= 0x55;
			Assert.Throws<Exception>(() => ZlibDecompress(packed));
		}

		private static byte[] Bzip2(bool compress, byte[] input, int level = 9)
		{
			SBBzip2.TBzip2Context ctx = new SBBzip2.TBzip2Context();
			MemoryStream output = new MemoryStream();
			SBBzip2.TSBBzip2OutputFunc sink = (b, start, n, p) => { output.Write(b, start, n); return true; };
			if (compress)
				SBBzip2.__Global.InitializeCompression(ref ctx, level);
			else
				SBBzip2.__Global.InitializeDecompression(ref ctx);
			for (int i = 0; i < input.Length; i += 50000)
				if (compress)
					SBBzip2.__Global.Compress(ref ctx, input, i, (uint)Math.Min(50000, input.Length - i), sink, null);
				else
					SBBzip2.__Global.Decompress(ref ctx, input, i, (uint)Math.Min(50000, input.Length - i), sink, null);
			if (compress)
				SBBzip2.__Global.FinalizeCompression(ref ctx, sink, null);
			else
				SBBzip2.__Global.FinalizeDecompression(ref ctx, sink, null);
			return output.ToArray();
		}

		[Fact]
		public void Bzip2RoundTripsOverSeveralBlocks()
		{
			byte[] data = Sample(350000);
			byte[] packed = Bzip2(true, data, 1);
			Assert.Equal("BZh1", System.Text.Encoding.ASCII.GetString(packed, 0, 4));
			Assert.Equal(data, Bzip2(false, packed));
		}

		[Fact]
		public void Bzip2CompressTakesAnEmptyChunk()
		{
			byte[] data = Sample(20000);
			SBBzip2.TBzip2Context ctx = new SBBzip2.TBzip2Context();
			MemoryStream output = new MemoryStream();
			SBBzip2.TSBBzip2OutputFunc sink = (b, start, n, p) => { output.Write(b, start, n); return true; };
			SBBzip2.__Global.InitializeCompression(ref ctx, 9);
			SBBzip2.__Global.Compress(ref ctx, data, 0, 0, sink, null);
			SBBzip2.__Global.Compress(ref ctx, data, 0, (uint)data.Length, sink, null);
			SBBzip2.__Global.FinalizeCompression(ref ctx, sink, null);
			Assert.Equal(data, Bzip2(false, output.ToArray()));
		}

		[Fact]
		public void Bzip2RejectsDamagedBlock()
		{
			byte[] packed = Bzip2(true, Sample(20000));
			packed[packed.Length / 2] ^= 0x55;
			Assert.Throws<Exception>(() => Bzip2(false, packed));
		}
	}
}
