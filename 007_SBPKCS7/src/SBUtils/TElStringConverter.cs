/*
 * Base string converter whose conversions and charset setter all throw EElUnicodeError, so any use
 * fails until a subclass such as SBUnicode's converter is installed in its place. The DefCharset
 * property reads the field directly but routes writes through the virtual SetDefCharset, so on
 * this base class setting a charset throws while reading returns the empty default.
 */
using SBUnicode;

namespace SBUtils {
using System.Runtime.InteropServices;
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TElStringConverter : TSBDisposableBase
	{
		protected internal virtual void SetDefCharset(string Value) 
		{
			throw new EElUnicodeError("Unicode module is not initialized. Please execute a SBUnicode.Unit.Initialize() call on the very start of your project.");
		}
	/// <summary>
	/// Empty here; subclasses assign their default charset name in their constructors.
	/// </summary>
	protected internal string FDefCharset;
		public TElStringConverter() 
		{
			FDefCharset = "";
		}
		
		public virtual byte[] StrToUtf8(string Source)
		{
			throw new EElUnicodeError("Unicode module is not initialized. Please execute a SBUnicode.Unit.Initialize() call on the very start of your project.");
		}

		public virtual string Utf8ToStr(byte[] Source) 
		{
			throw new EElUnicodeError("Unicode module is not initialized. Please execute a SBUnicode.Unit.Initialize() call on the very start of your project.");
		}

		public virtual byte[] StrToWideStr(string Source)
		{
			throw new EElUnicodeError("Unicode module is not initialized. Please execute a SBUnicode.Unit.Initialize() call on the very start of your project.");
		}

		public virtual string WideStrToStr(byte[] Source)
		{
			throw new EElUnicodeError("Unicode module is not initialized. Please execute a SBUnicode.Unit.Initialize() call on the very start of your project.");
		}
		
		public string DefCharset 
		{
			get
			{
				return FDefCharset;
			}
			// Writes go through the virtual setter, so the subclass decides how a new name is
			// validated or stored.
			set
			{
				SetDefCharset( value);
			}
		}
	}
}
