/*
 * Combines several charsets into one and tries them in array order: the first part that accepts a
 * code point encodes it, and the first part that yields a real character decodes the bytes.
 * Subclasses choose the parts by overriding GetCharsetsCount, GetCharsetClass and GetCharsetShift,
 * which the default constructor reads to fill FCharsets. SetBuffer then points every part at the
 * same buffer.
 */
using System;
using System.IO;

using SBChSConvBase;

namespace SBChSConvBase
{
  public partial class TPlMixedCharset : TPlCharset
  {
    protected internal int FCount;

    /// <summary>
    /// The array has 16 fixed slots, so a GetCharsetsCount above 16 makes the constructor throw
    /// IndexOutOfRangeException.
    /// </summary>
    protected internal TPlCharset[] FCharsets = new TPlCharset[16];

    public TPlMixedCharset() : base()
    {
      // These virtual calls reach the subclass overrides before that subclass's own constructor
      // body has run, so the overrides must not depend on its instance fields.
      FCount = GetCharsetsCount();

      int i = 0;
      while (i < FCount)
      {
        FCharsets[i] = (TPlCharset)GetCharsetClass(i).@new(GetCharsetShift(i));
        i++;
      }
    }

    /// <summary>
    /// FCount stays 0, so CanConvert returns false and both conversions return their defaults.
    /// </summary>
    public TPlMixedCharset(bool NoInit) : base(NoInit)
    {
    }

    protected internal virtual TPlCharset.MetaClass GetCharsetClass(int Index)
    {
      return null;
    }

    protected internal virtual int GetCharsetsCount()
    {
      return 0;
    }

    protected internal virtual int GetCharsetShift(int Index)
    {
      return 0;
    }

    protected internal override void SetBuffer(IPlConvBuffer Value)
    {
      base.SetBuffer(Value);

      int i = 0;
      while (i < FCount)
      {
        FCharsets[i].Buffer = Value;
        i++;
      }
    }

    public override bool CanConvert(uint Char)
    {
      int i = 0;
      bool Result = false;

      while ((i < FCount) && (!(Result)))
      {
        Result = FCharsets[i].CanConvert(Char);
        i++;
      };

      return Result;
    }

    /// <summary>
    /// Returns 0 when no part can convert the code point.
    /// </summary>
    public override int ConvertFromUCS(uint Char)
    {
      int i = 0;
      int Result = 0;

      while (i < FCount)
      {
        if (FCharsets[i].CanConvert(Char))
        {
          Result = FCharsets[i].ConvertFromUCS(Char);

          break;
        }

        i++;
      };

      return Result;
    }

    /// <summary>
    /// Returns the length from the last part tried. With no parts it returns 0 and leaves Char as
    /// U+FFFD, the replacement character.
    /// </summary>
    public override int ConvertToUCS(Stream Stream, out uint Char)
    {
      int i, L = 0;

      Char = 0xFFFD;

      for (i = 0; i < FCount; i++)
      {
        L = FCharsets[i].ConvertToUCS(Stream, out Char);

        // A part that consumes bytes but still yields U+FFFD does not end the search.
        if ((L > 0) && (Char != 0xFFFD))
        {
          break;
        }
      }

      return L;
    }

    public override TPlCharset.MetaClass GetMetaClass()
    {
      return TPlMixedCharset.MetaClass.instance;
    }

    #region Serialization

    protected internal static bool AllowSerializationData()
    {
      return TPlMixedCharset.MetaClass.instance.AllowSerializationData();
    }

    #endregion
  }

  partial class TPlMixedCharset
  {
    public partial class MetaClass : TPlCharset.MetaClass
    {
      protected internal MetaClass()
      {
      }

      public static new TPlMixedCharset.MetaClass Instance
      {
        get
        {
          return instance;
        }
      }

      internal static readonly TPlMixedCharset.MetaClass instance = new TPlMixedCharset.MetaClass();

      public override Type ActualType
      {
        get
        {
          return typeof(TPlMixedCharset);
        }
      }

      public override object @new(bool NoInit)
      {
        return new TPlMixedCharset(NoInit);
      }

      public override object @new(int Shift)
      {
        return new TPlMixedCharset(Shift);
      }

      public override object @new()
      {
        return new TPlMixedCharset();
      }

      protected internal override bool AllowSerializationData()
      {
        return true;
      }
    }
  }
}
