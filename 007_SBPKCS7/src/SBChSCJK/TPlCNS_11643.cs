using SBUtils;
using SBChSConvBase;
using System;
using System.IO;
namespace SBChSCJK
{
	/// <summary>
	/// Mixed charset over the seven numbered planes plus one extra plane. Each character is written
	/// with a one-byte plane prefix followed by that plane's own bytes.
	/// </summary>
	[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlCNS_11643 : SBChSConvBase.TPlMixedCharset
	{
		/// <summary>
		/// The order fixes the prefix bytes: entry a is written as 0xA1 + a, except the last entry
		/// (index 7), which must stay last to pair with prefix 0xAF on reading.
		/// </summary>
		private static readonly SBChSConvBase.TPlCharset.MetaClass[] kl = new SBChSConvBase.TPlCharset.MetaClass[] {csCNS_11643_1.TPlCNS_11643_1.MetaClass.Instance, csCNS_11643_2.TPlCNS_11643_2.MetaClass.Instance, csCNS_11643_3.TPlCNS_11643_3.MetaClass.Instance, csCNS_11643_4.TPlCNS_11643_4.MetaClass.Instance, csCNS_11643_5.TPlCNS_11643_5.MetaClass.Instance, csCNS_11643_6.TPlCNS_11643_6.MetaClass.Instance, csCNS_11643_7.TPlCNS_11643_7.MetaClass.Instance, csCNS_11643_F.TPlCNS_11643_F.MetaClass.Instance};

		#region Methods

		#region Protected
		protected internal override SBChSConvBase.TPlCharset.MetaClass GetCharsetClass(int Index)
		{
			return kl[Index];
		}

		protected internal override int GetCharsetsCount()
		{
			return 8;
		}
		/// <summary>
		/// Every plane is shifted by 128, so plane bytes sit in the high half.
		/// </summary>
		protected internal override int GetCharsetShift(int Index)
		{
			return 128;
		}
		#endregion
		#region Public
		/// <summary>
		/// Tries the planes in order and the first one that can convert wins. If none can, nothing
		/// is written and 0 is returned.
		/// </summary>
		public override int ConvertFromUCS(uint Char)
		{
			TPlCNS_11643 d = this;
			int a;

			byte[] b = new byte[1];

			a = 0;
			int c = 0;
			while (true)
			{
				if (a >= FCount)
				{
					break;
				}
				if (FCharsets[a].CanConvert(Char))
				{
					// Example: plane index 2 gives prefix 0xA3. The prefix is put before the
					// plane's bytes, and the plane's return value does not count it.
					b[0] = (byte)(a == 7 ? 0xAF : 0xA1 + a);
					d.Buffer.Put(b, 0, 1);
					c = FCharsets[a].ConvertFromUCS(Char);
					break;
				}
				a++;
			}
			return c;
		}

		/// <summary>
		/// Reads one prefix byte. It accepts only 0xA1..0xA7 and 0xAF; anything else is pushed back
		/// and yields U+FFFD with a count of 0.
		/// </summary>
		public override int ConvertToUCS(Stream Stream, out uint Char)
		{
			TPlCNS_11643 d = this;
			byte a;
			TSBBoolean b = false;

			a = d.Buffer.GetByte(Stream, ref b);
			int c;
			if (a == 0xAF || a >= 0xA1 && a <= 0xA7)
			{
				a -= 0xA1;
				// 0xAF maps to 14 after the subtraction and is clamped to index 7, the last plane.
				// Example: 0xA3 gives index 2.
				if (a > 7) a = 7;
				c = FCharsets[a].ConvertToUCS(Stream, out Char);
				// When the plane rejects the bytes, the prefix is also returned so the caller sees
				// the stream as it was.
				if (c == 0) d.Buffer.ReturnByte();
			}
			else
			{
				d.Buffer.ReturnByte();
				c = 0;
				Char = 0xFFFD;
			}
			return c;
		}

		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			return TPlCNS_11643.MetaClass.instance;
		}
		#endregion

		#endregion

		#region Class Methods and Properties
		#region Protected

		#endregion
		#region Public

		#endregion
		#endregion
		#region Constructors
		public TPlCNS_11643() : base() { }
		public TPlCNS_11643(int Shift) : base(Shift) { }
		public TPlCNS_11643(bool NoInit) : base(NoInit) { }
		#endregion
		#region Metaclass
		[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public class MetaClass : SBChSConvBase.TPlMixedCharset.MetaClass
		{
			protected internal MetaClass() : base() { }
			internal static readonly TPlCNS_11643.MetaClass instance = new TPlCNS_11643.MetaClass();

			#region MetaClass Creation Methods
			public override object @new(int Shift)
			{
				return new TPlCNS_11643(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlCNS_11643(NoInit);
			}

			public override object @new()
			{
				return new TPlCNS_11643();
			}
			#endregion

			public override Type ActualType
			{
				get { return typeof(TPlCNS_11643); }
			}
			#region MetaClass Class Methods and Properties
			public static TPlCNS_11643.MetaClass Instance
			{
				get { return instance; }
			}
			#endregion
		}
		#endregion
	}
}
