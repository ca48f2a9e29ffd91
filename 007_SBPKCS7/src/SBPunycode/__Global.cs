/*
 * Converts domain-name labels between Unicode and Punycode's ASCII form, using the bootstring
 * parameters declared below. ToASCII and ToUnicode split a name on dots and send each qualifying
 * label through PunycodeEncode or PunycodeDecode. Those two size a 256-char buffer and call the
 * internal encoder or decoder. Both internal routines use Adapt to retune the bias after each
 * inserted code point, and they report bad input, overflow or a full buffer by throwing
 * EElPunycodeError with one of the return codes below.
 */
namespace SBPunycode {

using SBUtils;
public partial class __Global {
  //Punycode constants

  public const int BASE = 36;
  public const int TMIN = 1; 
  public const int TMAX = 26;
  public const int SKEW = 38;
  public const int DAMP = 700;
  public const int INITIAL_BIAS = 72;
  public const int INITIAL_N = 128;
  public const int DELIMITER = 45;
  public const int MAXUINTGR = 0x7FFFFFFF;
  public const int MAXPUNYLEN = 256;

  //Return codes

  public const int SB_PUNYCODE_BAD_INPUT = 1;
  public const int SB_PUNYCODE_BIG_OUTPUT = 2;
  public const int SB_PUNYCODE_OVERFLOW = 3;

  internal static int BoolToInt(bool Value) {
    int result;
    if (Value) result = 1; else result = 0;
    return result;
  }

  /// <summary>
  /// A code point is basic when it is below INITIAL_N (128); only these are copied verbatim ahead
  /// of the delimiter.
  /// </summary>
  internal static bool Basic(int c) {
    bool result;
    result = c < INITIAL_N;
    return result;
  }

  internal static bool Delim(int c) {
    bool result;
    result = c == DELIMITER;
    return result;
  }

  /// <summary>
  /// For letters and digits, '0'..'9' map to 26..35 through c - 22 (so '5' = 53 gives 31), and
  /// 'A'..'Z' and 'a'..'z' both map to 0..25 ('C' and 'c' both give 2). BASE is returned as the
  /// out-of-range marker that the decoder rejects.
  /// </summary>
  internal static int DecodeDigit(int c) {
    int result;
    if (c - 48 < 10) result = c - 22;
else if (c - 65 < TMAX) result = c - 65;
else if (c - 97 < TMAX) result = c - 97;
else result = BASE;
    return result;
  }

  internal static bool Flagged(int c) {
    bool result;
    result = c - 65 < TMAX;
    return result;
  }

  internal static char EncodeBasic(int c, bool Flag) {
    char result;
    c -= BoolToInt((c - 97 < TMAX)) << 5;
    result = (char) (short) (c + (BoolToInt(! Flag && c - 65 < TMAX) << 5));
    return result;
  }

  /// <summary>
  /// Retunes the bias from the last delta. It divides by DAMP on the first call and halves
  /// otherwise, adds delta/NumPoints, then divides by 35 while the value is above 455, adding BASE
  /// to k each time. Example: Delta 10000, NumPoints 2, not first: 5000, then 7500, then one
  /// division to 214 with k 36, giving 36 + 36*214/252 = 66.
  /// </summary>
  internal static int Adapt(int Delta, int NumPoints, bool FirstTime) {
    int result;
    if (FirstTime) Delta /= DAMP; else Delta >>= 1;
    Delta += Delta / NumPoints;
    int k = 0;
    while (true) {
      if (Delta <= ((BASE - TMIN) * TMAX) / 2) {
        break;
      }
      Delta /= BASE - TMIN;
      k += BASE;
    }
    result = k + (BASE - TMIN + 1) * Delta / (Delta + SKEW);
    return result;
  }

  /// <summary>
  /// Returns true for null or empty strings. Otherwise it returns true only when every char is '-',
  /// ':', an ASCII letter or a digit; any other char, such as '_', makes ToASCII encode the label.
  /// </summary>
  internal static bool IsAnsiStr(string s) {
    int i;
    bool result = true;
    int i1 = (s != null ? s.Length : 0) - 1;
    i = 0;
    if (i <= i1) {
      i1++;
      do {
        if (s[i] != '-' && s[i] != ':' && !((short) s[i] >= 97 && (short) s[i] <= 122) && !((short) s[i] >= 65 && (short) s[i] <= 90) && !((short) s[i] >= 48 && (short) s[i] <= 57)) {
          result = false;
          return result;
        }
        i++;
      } while (i != i1);
    }
    return result;
  }

  /// <summary>
  /// Because of the Length &gt; 4 test, a bare "xn--" with nothing after it counts as not encoded,
  /// and ToUnicode leaves it as is.
  /// </summary>
  internal static bool IsEncoded(string s) {
    bool result;
    result = s != null && s.Length > 4 && s[0] == 'x' && s[1] == 'n' && s[2] == '-' && s[3] == '-';
    return result;
  }

  // Punycode encodes DomainName.
  public static string PunycodeEncode(string Input) {
    int InputLen;
    char[] Output = null;
    int OutputLen;
    bool[] CaseFlags = null;
    int i;
    int i1;
    string result = "";
    // A zero-length CaseFlags fails the Length > 0 checks inside the encoder, so no case
    // information is applied.
    SBUtils.__Global.SetLength(ref CaseFlags, 0);
    InputLen = Input != null ? Input.Length : 0;
    // Inputs of 0 chars or 256 and more return an empty string without encoding. Errors thrown by
    // the encoder propagate; the finally block only drops the buffer.
    if (!(InputLen >= 1 && InputLen <= MAXPUNYLEN - 1)) return result;
    try {
      OutputLen = MAXPUNYLEN;
      SBUtils.__Global.SetLength(ref Output, OutputLen);
      PunycodeEncodeInternal(Input, InputLen, CaseFlags, ref Output, ref OutputLen);
      i1 = OutputLen - 1;
      for (i = 0; i <= i1; i = i + 1) result += new string (Output[i], 1);
    }
    finally {
      Output = null;
    }
    return result;
  }

  // Punycode decodes DomainName.
  public static string PunycodeDecode(string Input) {
    int InputLen;
    char[] WorkInput = null;
    char[] Output = null;
    int OutputLen;
    bool[] CaseFlags = null;
    int i;
    int i1;
    string result = "";
    InputLen = Input != null ? Input.Length : 0;
    SBUtils.__Global.SetLength(ref CaseFlags, 0);
    try {
      SBUtils.__Global.SetLength(ref WorkInput, InputLen);
      i1 = InputLen - 1;
      for (i = 0; i <= i1; i = i + 1) WorkInput[i - 0] = Input[i];
      OutputLen = MAXPUNYLEN;
      SBUtils.__Global.SetLength(ref Output, OutputLen);
      // There is no length check here: the decoder throws when the output would exceed the
      // 256-char buffer, and a null or empty input yields an empty string.
      PunycodeDecodeInternal(WorkInput, InputLen, CaseFlags, ref Output, ref OutputLen);
      i1 = OutputLen - 1;
      for (i = 0; i <= i1; i = i + 1) result += new string (Output[i], 1);
    }
    finally {
      WorkInput = null;
      Output = null;
    }
    return result;
  }

  // Wrapper for the previous functions, for easy domain name encoding
  public static string ToASCII(string Domain) {
    var Tokens = default(string[]);
    int i;
    int i1;
    string result = "";

    try {
      Tokens = SBUtils.__Global.StringSplit(Domain, '.');
      i1 = (Tokens != null ? Tokens.Length : 0) - 1;
      for (i = 0; i <= i1; i = i + 1) {
        // Only labels that fail IsAnsiStr get the "xn--" prefix and encoding. The rest pass
        // through unchanged, including labels that are already encoded, and all labels are
        // rejoined with single dots.
        if (! IsAnsiStr(Tokens[i])) Tokens[i] = "xn--" + PunycodeEncode(Tokens[i]);
      }
      i1 = (Tokens != null ? Tokens.Length : 0) - 1;
      for (i = 0; i <= i1; i = i + 1) {
        result = result + Tokens[i];
        if (i < (Tokens != null ? Tokens.Length : 0) - 1) result = result + '.';
      }
    }
    finally {
      Tokens = null;
    }
    return result;
  }

  // Wrapper for the previous functions, for easy domain name decoding
  public static string ToUnicode(string Domain) {
    var Tokens = default(string[]);
    int i;
    int i1;
    string result = "";
    try {
      Tokens = SBUtils.__Global.StringSplit(Domain, '.');
      i1 = (Tokens != null ? Tokens.Length : 0) - 1;
      for (i = 0; i <= i1; i = i + 1) {
        // The four-char prefix is stripped before decoding; labels without it are rejoined
        // unchanged.
        if (IsEncoded(Tokens[i])) {
          Tokens[i] = Tokens[i].Remove(0, 4);
          Tokens[i] = PunycodeDecode(Tokens[i]);
        }
      }
      i1 = (Tokens != null ? Tokens.Length : 0) - 1;
      for (i = 0; i <= i1; i = i + 1) {
        result = result + Tokens[i];
        if (i < (Tokens != null ? Tokens.Length : 0) - 1) result = result + '.';
      }
    }
    finally {
      Tokens = null;
    }
    return result;
  }

  // Encodes extended ASCII string to Punycode encoded.
  // if CaseFlags array is assigned, it will be used for writing flags for case information for encoded form (at DELIMITER+1)

  internal static void PunycodeEncodeInternal(string Input, int InputLen, bool[] CaseFlags, ref char[] Output, ref int OutLen) {
    int n;
    int Delta;
    int h;
    int b;
    int k;
    int bias;
    int m;
    int q;
    int t;
    int i;
    int j;
    int i1;

    n = INITIAL_N;
    Delta = 0;
    h = 0;
    j = OutLen;
    bias = INITIAL_BIAS;
    i1 = InputLen - 1;
    // The first pass copies every basic code point, in input order, to the front of Output. The j
    // - h < 2 check keeps one slot free for the delimiter.
    for (i = 0; i <= i1; i = i + 1) {
      if (Basic(Input[i])) {
        if (j - h < 2) throw new EElPunycodeError ("Input or output is too large, recompile sources with larger limits", SB_PUNYCODE_BIG_OUTPUT, 0);
        if (CaseFlags != null && CaseFlags.Length > 0) Output[h] = EncodeBasic(Input[i], CaseFlags[i]); else Output[h] = Input[i];
        h = h + 1;
      }
    }
    // m counts the code points handled so far and b the basic count. The delimiter is written only
    // when b > 0, so input with no basic chars starts directly with digits.
    m = h;
    b = h;
    if (b > 0) {
      Output[h] = '-';
      h = h + 1;
    }

    while (true) {
      if (m >= InputLen) {
        break;
      }
      // Each outer pass picks q, the smallest code point not below n. Delta then jumps by (q - n)
      // * (m + 1), one step per skipped insertion state, and the check before that rejects a
      // product that would pass MAXUINTGR.
      q = MAXUINTGR;
      i1 = InputLen - 1;
      for (i = 0; i <= i1; i = i + 1) {
        if (Input[i] >= n && Input[i] < q) q = Input[i];
      }
      if (q - n > (MAXUINTGR - Delta) / (m + 1)) throw new EElPunycodeError("Arithmetic overflow", SB_PUNYCODE_OVERFLOW, 0);
      Delta = Delta + (q - n) * (m + 1);
      n = q;
      i1 = InputLen - 1;
      for (i = 0; i <= i1; i = i + 1) {
        if (Input[i] < n) {
          Delta = Delta + 1;
          if (Delta == 0) throw new EElPunycodeError("Arithmetic overflow", SB_PUNYCODE_OVERFLOW, 0);
        }
        // Emits Delta as a variable-length integer whose threshold t is q - bias clamped to
        // TMIN..TMAX. Example: a single code point 252 gives Delta 124. With t = 1 the first digit
        // is 1 + 123 % 35 = 19 and the next is 3; at q = 108, t = 26, so the remaining 0 ends the
        // integer. The digit values are 19, 3, 0.
        if (Input[i] == n) {
          k = Delta;
          q = BASE;
          while (true) {
            if (h >= j) throw new EElPunycodeError("Input or output is too large, recompile sources with larger limits", SB_PUNYCODE_BIG_OUTPUT, 0);
            if (q <= bias) t = TMIN; else if (q >= bias + TMAX) t = TMAX; else t = q - bias;
            if (k < t) {
              break;
            }
            Output[h] = EncodeDigit(t + (k - t) % (BASE - t), false);
            h = h + 1;
            k = (k - t) / (BASE - t);
            q = q + BASE;
          }
          if (CaseFlags != null && CaseFlags.Length > 0) Output[h] = EncodeDigit(k, CaseFlags[i]); else Output[h] = EncodeDigit(k, false);
          h = h + 1;
          // The first-time damping in Adapt is applied only to the first code point emitted after
          // the basic ones (m == b).
          bias = Adapt(Delta, m + 1, m == b);
          Delta = 0;
          m = m + 1;
        }
      }
      // After each pass, Delta and n both advance by one, so the next search starts above the code
      // point just handled.
      Delta = Delta + 1;
      n = n + 1;
    }
    OutLen = h;
  }


  // Decodes Punycode encoded ASCII string to ASCII.
  // if CaseFlags array is assigned it will be filled with case information

  internal static void PunycodeDecodeInternal(char[] Input, int InputLen, bool[] CaseFlags, ref char[] Output, ref int OutLen) {
    int n;
    int i;
    int b;
    int j;
    int k;
    int oldi;
    int w;
    int t;
    int bias;
    int pos;
    int q;
    int i1;
    char[] WorkChar = null;
    bool[] WorkBool = null;

    n = INITIAL_N;
    i = 0;
    b = 0;
    j = 0;
    bias = INITIAL_BIAS;
    i1 = InputLen - 1;
    // The loop keeps the last delimiter it finds, so hyphens earlier in the basic part stay
    // literal.
    for (q = 0; q <= i1; q = q + 1) {
      if (Delim((short) Input[q])) b = q;
    }
    if (b > OutLen) throw new EElPunycodeError("Input or output is too large, recompile sources with larger limits", SB_PUNYCODE_BIG_OUTPUT, 0);
    if (b > 0) {
      i1 = b - 1;
      for (q = 0; q <= i1; q = q + 1) {
        if (CaseFlags != null && CaseFlags.Length > 0) CaseFlags[j] = Flagged((short) Input[q]);
        if (! Basic((short) Input[q])) throw new EElPunycodeError("Invalid input", SB_PUNYCODE_BAD_INPUT, 0);
        Output[j] = (char) (short) Input[q];
        j = j + 1;
      }
    }
    // b now points at the first encoded digit: just past the delimiter, or at the start when there
    // is no delimiter.
    if (b > 0) b = b + 1; else b = 0;

    while (true) {
      if (b >= InputLen) {
        break;
      }
      oldi = i;
      w = 1;
      k = BASE;
      // Reads one variable-length integer into i. The weight w grows by BASE - t per digit, and
      // the integer ends at the first digit below t. Example: "tda" gives digits 19, 3, 0, so i =
      // 19 + 3*35 = 124; with no basic chars, n = 128 + 124 = 252 is inserted at position 0.
      while (true) {
        if (b >= InputLen) throw new EElPunycodeError("Invalid input", SB_PUNYCODE_BAD_INPUT, 0);
        pos = DecodeDigit((short) Input[b]);
        b = b + 1;
        if (pos >= BASE) throw new EElPunycodeError("Invalid input", SB_PUNYCODE_BAD_INPUT, 0);
        if (pos > (MAXUINTGR - i) / w) throw new EElPunycodeError("Arithmetic overflow", SB_PUNYCODE_OVERFLOW, 0);
        i = i + pos * w;
        if (k <= bias) t = TMIN; else if (k >= bias + TMAX) t = TMAX; else t = k - bias;
        if (pos < t) {
          break;
        }
        if (w > MAXUINTGR / (BASE - t)) throw new EElPunycodeError("Arithmetic overflow", SB_PUNYCODE_OVERFLOW, 0);
        w = w * (BASE - t);
        k = k + BASE;
      }
      bias = Adapt(i - oldi, j + 1, oldi == 0);
      // i carries two values: i / (j + 1) advances the code point n, and i % (j + 1) is the
      // insertion index among the j chars decoded so far.
      if (i / (j + 1) > MAXUINTGR - n) throw new EElPunycodeError("Arithmetic overflow", SB_PUNYCODE_OVERFLOW, 0);
      n = n + i / (j + 1);
      i = i % (j + 1);
      if (j >= OutLen) throw new EElPunycodeError("Input or output is too large, recompile sources with larger limits", SB_PUNYCODE_BIG_OUTPUT, 0);
      if (CaseFlags != null && CaseFlags.Length > 0) {
        try {
          pos = j - i;
          SBUtils.__Global.SetLength(ref WorkBool, pos);
          System.Array.Copy(CaseFlags as System.Array, i, WorkBool as System.Array, 0, pos);
          System.Array.Copy(WorkBool as System.Array, 0, CaseFlags as System.Array, i + 1, pos);
        }
        finally {
          WorkBool = null;
        }
        CaseFlags[i] = Flagged((short) Input[b - 1]);
      }
      // Shifts Output[i..j-1] right by one through a temporary copy to open the slot at i;
      // CaseFlags, when present, is shifted the same way just above.
      try {
        pos = j - i;
        SBUtils.__Global.SetLength(ref WorkChar, pos);
        System.Array.Copy(Output as System.Array, i, WorkChar as System.Array, 0, pos);
        System.Array.Copy(WorkChar as System.Array, 0, Output as System.Array, i + 1, pos);
      }
      finally {
        WorkChar = null;
      }
      Output[i] = (char) (short) n;
      i = i + 1;
      j = j + 1;
    }
    OutLen = j;
  }


  /* namespace SBPunycode */
}
}
