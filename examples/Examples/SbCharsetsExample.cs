using System;
using System.IO;
using SBChSConv;
using SBComprStream;

// The crypto library's charsets, compression and HTTPS client: dotnet run --project examples/Examples -- sbcharsets
public static class SbCharsetsExample
{
	public static int Run(string[] args)
	{
		string text = args.Length > 0 ? args[0] : "Привет, 世界 ¥";
		byte[] utf8 = System.Text.Encoding.UTF8.GetBytes(text);
		foreach (string charset in new[] { "windows-1251", "koi8-r", "shift_jis", "gb18030" })
		{
			byte[] encoded, back;
			new TPlConverter(SBChSConv.__Global.CreateCharset("utf-8"), SBChSConv.__Global.CreateCharset(charset)).Convert(utf8, out encoded, 0);
			new TPlConverter(SBChSConv.__Global.CreateCharset(charset), SBChSConv.__Global.CreateCharset("utf-8")).Convert(encoded, out back, 0);
			Console.WriteLine("{0,-13} {1} -> {2}", charset, BitConverter.ToString(encoded), System.Text.Encoding.UTF8.GetString(back));
		}

		byte[] data = System.Text.Encoding.UTF8.GetBytes(string.Concat(System.Linq.Enumerable.Repeat(text + "\n", 2000)));
		MemoryStream zipped = new MemoryStream(), unzipped = new MemoryStream();
		new TElZlibCompressingStream(9, new MemoryStream(data), 0, false).CopyTo(zipped);
		TElZlibDecompressingStream inflater = new TElZlibDecompressingStream(unzipped, false);
		inflater.Write(zipped.ToArray(), 0, (int)zipped.Length);
		inflater.FinalizeOutput();
		Console.WriteLine("zlib:  {0} -> {1} -> {2} bytes, same: {3}", data.Length, zipped.Length, unzipped.Length, unzipped.ToArray().AsSpan().SequenceEqual(data));

		MemoryStream bzipped = new MemoryStream(), unbzipped = new MemoryStream();
		SBBzip2.TBzip2Context ctx = new SBBzip2.TBzip2Context();
		SBBzip2.__Global.InitializeCompression(ref ctx, 9);
		SBBzip2.__Global.Compress(ref ctx, data, 0, (uint)data.Length, (b, s, n, p) => { bzipped.Write(b, s, n); return true; }, null);
		SBBzip2.__Global.FinalizeCompression(ref ctx, (b, s, n, p) => { bzipped.Write(b, s, n); return true; }, null);
		SBBzip2.__Global.InitializeDecompression(ref ctx);
		SBBzip2.__Global.Decompress(ref ctx, bzipped.ToArray(), 0, (uint)bzipped.Length, (b, s, n, p) => { unbzipped.Write(b, s, n); return true; }, null);
		SBBzip2.__Global.FinalizeDecompression(ref ctx, null, null);
		Console.WriteLine("bzip2: {0} -> {1} -> {2} bytes, same: {3}", data.Length, bzipped.Length, unbzipped.Length, unbzipped.ToArray().AsSpan().SequenceEqual(data));

		// The wallet's HTTPS post client: the library checks the licence first, and the key the client sets is a placeholder.
		var client = new Yandex.Money.API.Net.SbbPostWebClientFactory().CreatePostWebClient();
		client.PostData["pattern_id"] = "p2p";
		var done = new System.Threading.ManualResetEventSlim();
		client.UploadDataCompleted += (s, e) => { Console.WriteLine("https upload: {0}: {1}", e.Error?.GetType().Name, e.Error?.Message); done.Set(); };
		client.UploadDataAsync(new Uri("https://money.yandex.ru/api/request-payment"));
		done.Wait(30000);
		return 0;
	}
}
