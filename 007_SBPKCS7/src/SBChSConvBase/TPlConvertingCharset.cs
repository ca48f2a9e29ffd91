/*
 * Base for charsets that reuse another charset's tables and only rearrange its two-byte codes. A
 * subclass names the base charset through GetBaseCharsetClass and supplies ConvertFrom and
 * ConvertTo. Encoding lets fBase write bytes and then rewrites a two-byte result in place.
 * Decoding maps two input bytes back and pushes them for fBase to read.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Runtime.CompilerServices;
using SBUtils;

namespace SBChSConvBase
{
	// TPLConvertingCharset

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TPlConvertingCharset : TPlCharset
	{
		protected internal TPlCharset fBase;

		/// <summary>
		/// fBase must write into the same buffer, since ConvertFromUCS revokes the bytes fBase
		/// wrote.
		/// </summary>
		protected internal override void  SetBuffer(IPlConvBuffer Value)
		{
			base.SetBuffer(Value);
			fBase.Buffer = Value;
		}

		protected internal virtual void ConvertFrom(ref int C1, ref int C2)
		{
			__Global.AbstractError(this.GetType().Name, "ConvertFrom");
		}

		protected internal virtual void ConvertTo(ref int C1, ref int C2)
		{
			__Global.AbstractError(this.GetType().Name, "ConvertTo");
		}

		protected internal virtual TPlCharset.MetaClass GetBaseCharsetClass()
		{
			__Global.AbstractError(this.GetType().Name, "GetBaseCharsetClass");
			return null;
		}

		public TPlConvertingCharset()
		{
			// The NoInit constructor leaves fBase null.
			fBase = (TPlCharset)GetBaseCharsetClass().@new();
		}
		public TPlConvertingCharset(int Shift) : base (Shift)
		{
			fBase = (TPlCharset)GetBaseCharsetClass().@new();
		}
		public TPlConvertingCharset(bool NoInit) : base (NoInit)
		{
		}

		public override bool CanConvert(uint Char)
		{
			return fBase.CanConvert(Char);
		}

		/// <summary>
		/// Only a two-byte result is rewritten: the bytes are revoked second first, mapped, and put
		/// back in order. Other counts pass through unchanged. A negative mapped byte gives -1 and
		/// leaves the bytes revoked.
		/// </summary>
		public override int ConvertFromUCS(uint Char)
		{
			int a, b;
			int c = fBase.ConvertFromUCS(Char);
			if (c == 2)
			{
				b = fBuffer.RevokeByte();
				a = fBuffer.RevokeByte();
				ConvertFrom(ref a, ref b);
				if ((a < 0) || (b < 0))
					c = -1;
				else
				{
					fBuffer.PutByte((byte)a);
					fBuffer.PutByte((byte)b);
				}
			}
			return c;
		}

		/// <summary>
		/// Needs two bytes; if the second is missing, the first is pushed back and 0 is returned.
		/// The mapped pair is pushed second byte first so that fBase reads it in order. If fBase
		/// yields 0xFFFD, the pair is read off again and the original bytes are restored, so a
		/// failure returns 0 and consumes nothing.
		/// </summary>
		public override int ConvertToUCS(Stream Stream, out uint Char)
		{
			TPlConvertingCharset i = this;
			TSBBoolean a; int b, c, d, e;
			int f = 0;
			a = (TSBBoolean) false;
			Char = 0xFFFD;
			b = i.Buffer.GetByte(Stream, ref a);
			if ((bool) a)
			{
				c = i.Buffer.GetByte(Stream, ref a);
				if ((bool) a)
				{
					d = b;
					e = c;
					ConvertTo(ref d, ref e);
					if ((d < 0) || (e < 0)) Char = 0xFFFD;
					else
					{
						i.Buffer.ReturnByte((byte)e);
						i.Buffer.ReturnByte((byte)d);
						f = fBase.ConvertToUCS(Stream, out Char);
						if (Char == 0xFFFD)
						{
							d = i.Buffer.GetByte(Stream, ref a);
							e = i.Buffer.GetByte(Stream, ref a);
						}
					}
					if (Char == 0xFFFD)
					{
					  f = 0;
					  i.Buffer.ReturnByte((byte)c);
					  i.Buffer.ReturnByte((byte)b);
				    }
				}
				else
					i.Buffer.ReturnByte();
			}
			return f;
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return TPlConvertingCharset.MetaClass.instance;
		}
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TPlCharset.MetaClass
		{
			protected internal MetaClass()
			{
			}
			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			internal static readonly MetaClass instance = new MetaClass();
			public override Type ActualType
			{
				get
				{
					return typeof(TPlConvertingCharset);
				}
			}

			public override object @new(bool NoInit)
			{
				return new TPlConvertingCharset(NoInit);
			}

			public override object @new(int Shift)
			{
				return new TPlConvertingCharset(Shift);
			}

			public override object @new()
			{
				return new TPlConvertingCharset();
			}
		}
		}

}
