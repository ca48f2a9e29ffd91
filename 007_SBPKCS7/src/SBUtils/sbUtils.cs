// sbUtils.cs

using System;
using System.Text;
using System.Collections;
using System.Runtime.InteropServices;

namespace SBUtils {

[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class Unit: Globals {

}

[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class Component {

}

/// <summary>
/// Walks an ArrayList by position for foreach-style use; FIndex starts at -1, so the first MoveNext
/// lands on element 0, and Reset returns to that same starting point.
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class ArrayListEnumerator: System.Collections.IEnumerator {
    protected internal ArrayList FList;
    protected internal int FIndex;
    /// <summary>
    /// Returns null once the position is at or past the end instead of throwing; at position -1,
    /// before the first MoveNext, the ArrayList indexer is still called with -1, so MoveNext must
    /// come first.
    /// </summary>
    protected object GetCurrent() {
        if (FIndex < FList.Count) return FList[FIndex]; else return null;
    }
    public ArrayListEnumerator(ArrayList List) {
        FList = List;
        FIndex = -1;
    }
    public void Reset() {
        FIndex = -1;
    }
    /// <summary>
    /// Advances first and then tests, so a 3-item list gives true, true, true, false with FIndex
    /// ending at 3; Count is read on every call, so items added during the walk are reached.
    /// </summary>
    public bool MoveNext() {
        FIndex++;
        bool result = FIndex < FList.Count;
        return result;
    }
    public object Current {
        get { return GetCurrent(); }
    }
}

[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public partial class TSBBoolean {
    /// <summary>
    /// Every operator below reads FValue inside try/catch, so a null TSBBoolean operand is treated
    /// as false instead of raising NullReferenceException.
    /// </summary>
    protected bool FValue;
    public TSBBoolean() {
        FValue = false;
    }
    public TSBBoolean(bool Value) {
        FValue = Value;
    }
    public override string ToString() {
        return FValue.ToString();
    }
    public static implicit operator TSBBoolean(bool Value) {
        return new TSBBoolean(Value);
    }
    /// <summary>
    /// A null reference converts to false.
    /// </summary>
    public static implicit operator bool(TSBBoolean Value) {
        bool result;
        try {
            result = Value.FValue;
        }
        catch {
            result = false;
        }
        return result;
    }
    /// <summary>
    /// Each side is read separately and a null side becomes false, so null == null is true and new
    /// TSBBoolean(false) == null is also true; x == null binds here because null is not a bool.
    /// </summary>
    public static bool operator ==(TSBBoolean Left, TSBBoolean Right) {
        bool LeftValue = false;
        bool result = false;
        try {
            LeftValue = Left.FValue;
        }
        catch {
            LeftValue = false;
        }
        try {
            result = Right.FValue;
        }
        catch {
            result = false;
        }
        return LeftValue == result;
    }
    public static bool operator !=(TSBBoolean Left, TSBBoolean Right) {
        bool LeftValue = false;
        bool result = false;
        try {
            LeftValue = Left.FValue;
        }
        catch {
            LeftValue = false;
        }
        try {
            result = Right.FValue;
        }
        catch {
            result = false;
        }
        return LeftValue != result;
    }
    /// <summary>
    /// If Left is null the catch returns !Right, which makes null equal to false and unequal to
    /// true.
    /// </summary>
    public static bool operator ==(TSBBoolean Left, bool Right) {
        bool result;
        try {
            result = Left.FValue == Right;
        }
        catch {
            result = !Right;
        }
        return result;
    }
    public static bool operator !=(TSBBoolean Left, bool Right) {
        return !(Left == Right);
    }
    /// <summary>
    /// When Left is true, Right is ignored; when Left is false or null, the result is Right.
    /// </summary>
    public static bool operator |(TSBBoolean Left, bool Right) {
        bool result;
        try {
            result = Left.FValue == false ? Right : true;
        }
        catch {
            result = (false == false ? Right : true);
        }
        return result;
    }
    /// <summary>
    /// Returns false when Left is false or null, otherwise Right.
    /// </summary>
    public static bool operator &(TSBBoolean Left, bool Right) {
        bool result;
        try {
            result = Left.FValue == false ? false : Right;
        }
        catch {
            result = (false == false ? false : Right);
        }
        return result;
    }
    /// <summary>
    /// Both operands are read before combining and a null side counts as false, so null | true is
    /// true and null | null is false.
    /// </summary>
    public static bool operator |(TSBBoolean Left, TSBBoolean Right) {
        bool LeftValue = false;
        bool result = false;
        try {
            LeftValue = Left.FValue;
        }
        catch {
            LeftValue = false;
        }
        try {
            result = Right.FValue;
        }
        catch {
            result = false;
        }
        return LeftValue == false ? result : true;
    }
    public static bool operator &(TSBBoolean Left, TSBBoolean Right) {
        bool LeftValue = false;
        bool result = false;
        try {
            LeftValue = Left.FValue;
        }
        catch {
            LeftValue = false;
        }
        try {
            result = Right.FValue;
        }
        catch {
            result = false;
        }
        return LeftValue == false ? false : result;
    }
    /// <summary>
    /// Right is read only when Left is false, so the catch runs only in that case and a null Right
    /// then yields false.
    /// </summary>
    public static bool operator |(bool Left, TSBBoolean Right) {
        bool result;
        try {
            result = Left == false ? Right.FValue : true;
        }
        catch {
            result = ((Left == false ? 0 : 1) != 0);
        }
        return result;
    }
    /// <summary>
    /// With &amp;&amp; Right is read only when Left is true; a null Right yields false on every
    /// path.
    /// </summary>
    public static bool operator &(bool Left, TSBBoolean Right) {
        bool result;
        try {
            result = Left && Right.FValue;
        }
        catch {
            result = ((Left == false ? 0 : 0) != 0);
        }
        return result;
    }
    /// <summary>
    /// Returns a plain bool rather than a TSBBoolean; ~null is true because null counts as false.
    /// </summary>
    public static bool operator ~(TSBBoolean Value) {
        bool result;
        try {
            result = !Value.FValue;
        }
        catch {
            result = true;
        }
        return result;
    }
    /// <summary>
    /// Unlike the operators, reading or writing this through a null reference throws.
    /// </summary>
    public bool InnerValue {
        get { return FValue; }
        set { FValue = value; }
    }
}

/// <summary>
/// This class and the E... classes after it add no members and pass every argument unchanged and in
/// order to the EZalreNoError base, so only the type tells them apart.
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class EElLicenseError: EZalreNoError  {
    public EElLicenseError(string Message)
            : base(Message) {

    }
    public EElLicenseError(string Message, int Code, [DefaultParameterValue(0)] int Fake)
            : base(Message, Code, Fake) {
    }
    public EElLicenseError(string Message, int Code, bool InsertCodeToErrorMessage, [DefaultParameterValue(0)] int Fake)
            : base(Message, Code, InsertCodeToErrorMessage, Fake) {

    }    
}

[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class EElEncryptionError: EZalreNoError  {
    public EElEncryptionError(string Message)
            : base(Message) {

    }
    public EElEncryptionError(string Message, int Code, [DefaultParameterValue(0)] int Fake)
            : base(Message, Code, Fake) {
    }
    public EElEncryptionError(string Message, int Code, bool InsertCodeToErrorMessage, [DefaultParameterValue(0)] int Fake)
            : base(Message, Code, InsertCodeToErrorMessage,  Fake) {

    }    
}

[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class EElCertificateError: EZalreNoError  {
    public EElCertificateError(string Message)
            : base(Message) {

    }
    public EElCertificateError(string Message, int Code, [DefaultParameterValue(0)] int Fake)
            : base(Message, Code, Fake) {
    }
    public EElCertificateError(string Message, int Code, bool InsertCodeToErrorMessage, [DefaultParameterValue(0)] int Fake)
            : base(Message, Code, InsertCodeToErrorMessage, Fake) {

    }
}

[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class EElOIDError: EZalreNoError  {
    public EElOIDError(string Message)
            : base(Message) {

    }
    public EElOIDError(string Message, int Code, [DefaultParameterValue(0)] int Fake)
            : base(Message, Code, Fake) {
    }
    public EElOIDError(string Message, int Code, bool InsertCodeToErrorMessage, [DefaultParameterValue(0)] int Fake)
            : base(Message, Code, InsertCodeToErrorMessage, Fake) {

    }    
}

[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class EElUnicodeError: EZalreNoError  {
    public EElUnicodeError(string Message)
            : base(Message) {

    }
    public EElUnicodeError(string Message, int Code, [DefaultParameterValue(0)] int Fake)
            : base(Message, Code, Fake) {
    }
    public EElUnicodeError(string Message, int Code, bool InsertCodeToErrorMessage, [DefaultParameterValue(0)] int Fake)
            : base(Message, Code, InsertCodeToErrorMessage, Fake) {

    }
}

[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class EElOperationCancelledError: EZalreNoError  {
    public EElOperationCancelledError(string Message)
            : base(Message) {

    }
    public EElOperationCancelledError(string Message, int Code, [DefaultParameterValue(0)] int Fake)
            : base(Message, Code, Fake) {
    }
    public EElOperationCancelledError(string Message, int Code, bool InsertCodeToErrorMessage, [DefaultParameterValue(0)] int Fake)
            : base(Message, Code, InsertCodeToErrorMessage, Fake) {

    }
}

/// <summary>
/// Derives directly from System.Exception, so a catch clause for EZalreNoError does not catch it.
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class EConvertError: Exception {
    public EConvertError()
            : base() {

    }
    public EConvertError(string message)
            : base(message) {

    }
    public EConvertError(string message, Exception innerException)
            : base(message, innerException) {

    }
}

/// <summary>
/// Four 32-bit words, 4 × 32 = 128 bits; the constructor stores its arguments in field order.
/// </summary>
public struct TMessageDigest128 {
    public uint A;
    public uint B;
    public uint C;
    public uint D;
    public TMessageDigest128(uint VA, uint VB, uint VC, uint VD) {
        A = VA;
        B = VB;
        C = VC;
        D = VD;
    }
}

/// <summary>
/// Five 32-bit words, 5 × 32 = 160 bits.
/// </summary>
public struct TMessageDigest160 {
    public uint A;
    public uint B;
    public uint C;
    public uint D;
    public uint E;
    public TMessageDigest160(uint VA, uint VB, uint VC, uint VD, uint VE) {
        A = VA;
        B = VB;
        C = VC;
        D = VD;
        E = VE;
    }
}

/// <summary>
/// Seven 32-bit words, 7 × 32 = 224 bits; the second group stops at C2, with no D2.
/// </summary>
public struct TMessageDigest224 {
    public uint A1;
    public uint B1;
    public uint C1;
    public uint D1;
    public uint A2;
    public uint B2;
    public uint C2;
    public TMessageDigest224(uint VA1, uint VB1, uint VC1, uint VD1, uint VA2, uint VB2, uint VC2) {
        A1 = VA1;
        B1 = VB1;
        C1 = VC1;
        D1 = VD1;
        A2 = VA2;
        B2 = VB2;
        C2 = VC2;
    }
}

/// <summary>
/// Eight 32-bit words in two groups of four, 8 × 32 = 256 bits.
/// </summary>
public struct TMessageDigest256 {
    public uint A1;
    public uint B1;
    public uint C1;
    public uint D1;
    public uint A2;
    public uint B2;
    public uint C2;
    public uint D2;
    public TMessageDigest256(uint VA1, uint VB1, uint VC1, uint VD1, uint VA2, uint VB2, uint VC2, uint VD2) {
        A1 = VA1;
        B1 = VB1;
        C1 = VC1;
        D1 = VD1;
        A2 = VA2;
        B2 = VB2;
        C2 = VC2;
        D2 = VD2;
    }
}

/// <summary>
/// Ten 32-bit words in two groups of five, 10 × 32 = 320 bits.
/// </summary>
public struct TMessageDigest320 {
    public uint A1;
    public uint B1;
    public uint C1;
    public uint D1;
    public uint E1;
    public uint A2;
    public uint B2;
    public uint C2;
    public uint D2;
    public uint E2;
    public TMessageDigest320(uint VA1, uint VB1, uint VC1, uint VD1, uint VE1, uint VA2, uint VB2, uint VC2, uint VD2, uint VE2) {
        A1 = VA1;
        B1 = VB1;
        C1 = VC1;
        D1 = VD1;
        E1 = VE1;
        A2 = VA2;
        B2 = VB2;
        C2 = VC2;
        D2 = VD2;
        E2 = VE2;
    }
}

/// <summary>
/// Six signed 64-bit fields, 6 × 64 = 384 bits; a value with its top bit set reads as negative.
/// </summary>
public struct TMessageDigest384 {
    public long A;
    public long B;
    public long C;
    public long D;
    public long E;
    public long F;
    public TMessageDigest384(long VA, long VB, long VC, long VD, long VE, long VF) {
        A = VA;
        B = VB;
        C = VC;
        D = VD;
        E = VE;
        F = VF;
    }
}

/// <summary>
/// Eight signed 64-bit fields, 8 × 64 = 512 bits.
/// </summary>
public struct TMessageDigest512 {
    public long A1;
    public long B1;
    public long C1;
    public long D1;
    public long A2;
    public long B2;
    public long C2;
    public long D2;
    public TMessageDigest512(long VA1, long VB1, long VC1, long VD1, long VA2, long VB2, long VC2, long VD2) {
        A1 = VA1;
        B1 = VB1;
        C1 = VC1;
        D1 = VD1;
        A2 = VA2;
        B2 = VB2;
        C2 = VC2;
        D2 = VD2;
    }
}

/// <summary>
/// Has no constructor; a default instance holds zero in both fields.
/// </summary>
public struct TSBLongwordPair {
    public uint A;
    public uint B;
};

/// <summary>
/// Converts strings to and from the .NET UTF-8 and UTF-16LE encodings; null or empty input returns
/// Globals.EmptyBuffer or "" without calling the encoder.
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class TElPlatformStringConverter: TElStringConverter {
    /// <summary>
    /// Throws for any value, so the default charset of this converter cannot be changed.
    /// </summary>
    protected internal override void SetDefCharset(string Value) { 
        throw new EElUnicodeError("Unsupported charset");
    }
    public TElPlatformStringConverter() {
    }
    
    // The most frequently used data conversion functions
    
    public override byte[] StrToUtf8(string Source) {
        // Converts the supplied UTF-16 string to UTF-8 representation
        if (Source != null && Source != "") return Encoding.UTF8.GetBytes(Source); else return Globals.EmptyBuffer; 
    }
    
    /// <summary>
    /// Decodes the whole array from offset 0; with Encoding.UTF8, invalid byte sequences become
    /// replacement characters rather than raising.
    /// </summary>
    public override string Utf8ToStr(byte[] Source) {
        if (Source != null && Source.Length > 0) return Encoding.UTF8.GetString(Source, 0, Source.Length); else return ""; 
    }
    
    public override byte[] StrToWideStr(string Source) {
        // Converts the supplied string to a byte array containing UTF-16LE representation of that string
        if (Source != null && Source.Length > 0) return Encoding.Unicode.GetBytes(Source); else return Globals.EmptyBuffer;
    }
    
    public override string WideStrToStr(byte[] Source) { 
        // Converts the supplied UTF-16LE-encoded byte array into a string
        if (Source != null && Source.Length > 0) return Encoding.Unicode.GetString(Source, 0, Source.Length); else return "";
    }
}

/// <summary>
/// An ArrayList with one extra removal helper.
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class TSBObjectList: ArrayList { 
    public TSBObjectList()
            : base() {

    }
    /// <summary>
    /// IndexOf finds the first element that Equals Item, and only that one is removed; the argument
    /// itself is returned, not the stored element, and null comes back both when nothing matches
    /// and when a null Item was found.
    /// </summary>
    public object Extract(object Item) {
        int index;
        object result = null;
        index = IndexOf(Item);
        if (index >= 0) {
            result = Item;
            RemoveAt(index);
        }
        return result;
    }
}

/// <summary>
/// Membership is decided by Compare rather than by reference; the array constructor and conversions
/// keep duplicates, while Include and the - operator skip elements already present.
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class TElSet: TSBDisposableBase {
    /// <summary>
    /// Keeps insertion order; indexes from Include and this[] are positions here and shift down
    /// after ExcludeAt or Exclude.
    /// </summary>
    protected ArrayList FElements;
    protected object GetElement(int Index) {
        return FElements[Index];
    }
    
    protected int GetCount() {
        return FElements.Count;
    }
    
    /// <summary>
    /// Boxed integer and decimal values go through CompareIntegers, so 1 (int) matches 1L (long);
    /// other IComparable values use CompareTo; anything else, including a null ObjA, falls back to
    /// reference equality. Exceptions become false, as when 'c'.CompareTo(1) rejects an int or
    /// 1.0.CompareTo(1) rejects a non-double.
    /// </summary>
    protected bool Compare(object ObjA, object ObjB) {
        try {
            if (ObjA is Byte || ObjA is Decimal || ObjA is Int16 || ObjA is Int32 ||
                ObjA is Int64 || ObjA is SByte || ObjA is UInt16 || ObjA is UInt32 ||
                ObjA is UInt64)
                return CompareIntegers(ObjA, ObjB);
            else if (ObjA is IComparable) 
                return (ObjA as IComparable).CompareTo(ObjB) == 0;
            else 
                return (ObjA == ObjB);
        }
        catch  {
            return false;
        }
    }
    
    /// <summary>
    /// Decimal holds every listed integer type exactly, UInt64.MaxValue included; a char ObjB makes
    /// Convert.ToDecimal throw, which Compare turns into false, while a null ObjB converts to 0, so
    /// a stored 0 matches null.
    /// </summary>
    protected bool CompareIntegers(object ObjA, object ObjB) {
        // Integers are compared by value
        object ValueA = Convert.ToDecimal(ObjA);
        object ValueB = Convert.ToDecimal(ObjB);
        return ((IComparable) ValueA).CompareTo(ValueB) == 0;
    }
    
    // Creates empty set
    public TElSet()
            : base() {
        // Elements is an array of object values
        FElements = new ArrayList();
    }
    
    // Creates a set containing the elements specified by array
    public TElSet(object[] Elems)
            : base() {
        int i;
        // Elements is an array of object values
        FElements = new ArrayList();
        // A null array gives stop = -1, so nothing is added and the set starts empty; elements are
        // added exactly as given, duplicates included.
        int stop = ((Elems != null) ? Elems.Length : 0) - 1;
        i = 0;
        // The guard is needed because a do-while would otherwise run its body once on an empty
        // input.
        if (i <= stop)
        do {
            FElements.Add(Elems[i]);
            i++;
        } while (i != stop + 1);
    }

    // Includes the element into set, replacement occurs if an element
    // equal to the one being inserted is already in the set. Method 
    // returns the index of the element just added or replaced.
    public int Include(object Obj) { 
        int i, result;
        // Scans in insertion order for the first element that Compare reports equal; when one is
        // found, its index is returned and the stored element stays as it was, so Obj is not
        // written.
        result = -1;
        int stop = FElements.Count - 1;
        i = 0;
        if (i <= stop) 
        do {
            try {
                if (Compare(FElements[i], Obj)) {
                    result = i;
                    break;
                }
            }
            catch  {
            }
            i++;
        } while (i != stop + 1);
        // Only when nothing matched is Obj appended; ArrayList.Add returns the new position, e.g.
        // 3 for a set that held 3 elements.
        if (result == -1) result = FElements.Add(Obj);
        return result;
    }
    
    // Excludes an element from the set by specified index
    public void ExcludeAt(int Index) {
        // Index must be within 0..Count-1, otherwise ArrayList throws ArgumentOutOfRangeException;
        // later elements move down by one.
        FElements.RemoveAt(Index);
    }

    // Excludes an element from the set.
    public void Exclude(object Obj) { 
        int i;
        int stop = FElements.Count - 1;
        i = 0;
        if (i <= stop)
        do {
            try {
                // Removes only the first match; the break also keeps the loop from running on with
                // shifted indexes against the old stop bound, so of two duplicates, one survives a
                // single Exclude.
                if (Compare(FElements[i], Obj)) {
                    FElements.RemoveAt(i);
                    break;
                }
            }
            catch  {
            }
            i++;
        } while (i != stop + 1);
    }
    
    // Excludes all elements from the set
    public void Clear() {
        FElements.Clear();
    }
    
    // Checks whether an element specified is in the set
    public bool Included(object Obj) { 
        int i;
        // Returns false for an empty set because the loop never runs; a Compare failure inside the
        // loop counts as no match.
        bool result = false;
        int stop = FElements.Count - 1;
        i = 0;
        if (i <= stop)
        do {
            try {
                result = Compare(FElements[i], Obj);
                if (result) {
                    break;
                }
            }
            catch  { }
            i++;
        } while (i != stop + 1);
        return result;
    }
    
    // Checks whether the target set contains exactly the same elements as
    // the set specified
    public bool Equals(TElSet Dest) { 
        // Inclusion is checked in both directions, so counts and duplicates don't matter: [1, 1,
        // 2] equals [1, 2], while [1] against [1, 2] fails in the second pass. Dest must be
        // non-null.
        int i;
        int stop = Count - 1;
        i = 0;
        if (i <= stop)
        do {
            if (Dest.Included(this[i]) == false) return false;
            i++;
        } while (i != stop + 1);
        stop = Dest.Count - 1;
        i = 0;
        if (i <= stop) 
        do {
            if (Included(Dest[i]) == false) return false;
            i++;
        } while (i != stop + 1);
        return true;
    }
    
    // Checks whether the target set contains exactly the same elements as
    // the array specified
    public bool Equals(object[] Dest) {
        // The temporary set is released in finally, whether Equals returns or throws.
        TElSet Temp = new TElSet(Dest);
        try {
            return Equals(Temp);
        } finally {
            object o = Temp; Globals.FreeAndNil(ref o); Temp = o as TElSet;
        }
    }
    
    // Returns human-readable representation of the set
    public override string ToString() { 
        // Adds ", " after every element up to the next-to-last, then the last without a separator:
        // [1, 2, 3] gives "[1, 2, 3]", and an empty set gives "[]" because stop is -2 and Count is
        // 0.
        int i;
        string s = "[";
        int stop = Count - 2;
        i = 0;
        if (i <= stop)
        do {
            s = s + this[i].ToString() + ", ";
            i++;
        } while (i != stop + 1);
        if (Count > 0) s = s + this[Count - 1].ToString();
        return s + "]";
    }

    // Procedure for self-testing of the class
    public void Test() {
        // Testing operators
        TElSet A, B, C;
        // Initializing sets (the cast operator provided automatically is similar to constructor)
        A = new object[] { 1, 2, 3 };
        B = new object[] { 'c', 'd', 'e' }; 
        
        // Checking + operator
        C = A + B;
        // Writes results to the console only; nothing is asserted, so a wrong result does not stop
        // the method.
        Console.WriteLine("A=" + A.ToString() + "\r\n" + "B=" + B.ToString() + "\r\n" + "C=" + C.ToString());
        // Checking casting operator (from array of object to TElSet)
        C = A + new object[] { 'P', 'Q', 'R' };
        Console.WriteLine("C=" + C.ToString());
        
        // Checking In operator
        Console.WriteLine("1 in C=" + op_In(1, C).ToString()); // 1 is in C
        Console.WriteLine("2 in C=" + op_In(2, C).ToString()); // 2 is in C
        Console.WriteLine("Q in C=" + op_In('Q', C).ToString()); // Q is in C
        Console.WriteLine("X in C=" + op_In('X', C).ToString()); // X is not in C
        Console.WriteLine("0 in C=" + op_In(0, C).ToString()); // 0 is not in C
        
        // Checking equal operator
        Console.WriteLine("A = B=" + (A == B).ToString());
        Console.WriteLine("A = A=" + (A == A).ToString());
        C = new object[] { 1, 2, 3 };
        Console.WriteLine("A = C=" + (A == C).ToString());
        Console.WriteLine("A = [1,2,3]=" + (A == new object[] { 1, 2, 3 }).ToString());
        Console.WriteLine("A = []=" + (A == new object[] { }).ToString());

        // Checking - operator
        C = new object[] { 2, 3 };
        B = A - C;
        Console.WriteLine("B=" + B.ToString());
        B = A - new object[] { 3 };
        Console.WriteLine("B=" + B.ToString());

        // Checking big int constants
        A = new object[] { 1, 2, 3, 999999999999999999L };
        Console.WriteLine("A=" + A.ToString());
        Console.WriteLine("1 in A=" + op_In(1, A).ToString()); // 1 is in A
        Console.WriteLine("2 in A=" + op_In(2, A).ToString()); // 2 is in A
        // Each stored element and the long argument are converted to decimal, so 99999999999 is
        // compared by value against 1, 2, 3 and 999999999999999999 and matches none.
        Console.WriteLine("99999999999 in A=" + op_In(99999999999L, A).ToString()); // 99999999999 is not in A
        Console.WriteLine("999999999999999999 in A=" + op_In(999999999999999999L, A).ToString()); // 999999999999999999 is in A
    }
    /// <summary>
    /// Lets an object[] literal stand where a TElSet is expected; the array goes through the
    /// constructor, so duplicates are kept.
    /// </summary>
    public static implicit operator TElSet(object[] Value) {
        return new TElSet(Value);
    }
    /// <summary>
    /// Copies a one-dimensional array through GetValue into object[], boxing value types, so int[]
    /// {1, 2} yields boxed 1 and 2; a null array gives an empty set.
    /// </summary>
    public static implicit operator TElSet(System.Array Value) {
        System.Array Source = Value;
        object[] Elems = new object[(Source != null) ? ((ICollection) Source).Count : 0];
        int i;
        System.Array Source2 = Value;
        int stop = (((Source2 != null) ? ((ICollection) Source2).Count : 0)) - 1;
        i = 0;
        if (i <= stop)
        do {
            Elems[i] = Value.GetValue(i);
            i++;
        } while (i != stop + 1);
        return new TElSet(Elems);
    }
    
    // Set union
    public static TElSet operator +(TElSet Left, TElSet Right) {
        int i;
        // Sized for the case of no overlap, then trimmed: Left [1, 2, 3] plus Right [3, 4]
        // allocates 5 slots, skips 3 and resizes to 4. Right's elements are tested only against
        // Left, so two equal elements within Right are both copied.
        object[] Elems = new object[Left.Count + Right.Count];
        int ElemCount;
        int stop = Left.Count - 1;
        i = 0;
        if (i <= stop)
        do {
            Elems[i] = Left[i];
            i++;
        } while (i != stop + 1);
        ElemCount = Left.Count;
        int stop_2 = Right.Count - 1;
        i = 0;
        if (i <= stop_2)
        do {
            if (Left.Included(Right[i]) == false) {
                Elems[ElemCount] = Right[i];
                ElemCount += 1;
            }
            i++;
        } while (i != stop_2 + 1);
        Array.Resize(ref Elems, ElemCount);
        
        return new TElSet(Elems);
    }
    
    // Set union with an array of object
    public static TElSet operator +(TElSet Left, object[] Right) {
        // Works like the set union above, but a null Right counts as empty.
        int ElemCount;
        int i;
        object[] Elems = new object[Left.Count + ((Right != null) ? Right.Length : 0)];
        int stop = Left.Count - 1;
        i = 0;
        if (i <= stop)
        do {
            Elems[i] = Left[i];
            i++;
        } while (i != stop + 1);
        ElemCount = Left.Count;
        int stop_2 = ((Right != null) ? Right.Length : 0) - 1;
        i = 0;
        if (i <= stop_2)
        do {
            if ((Left.Included(Right[i]) == false)) {
                Elems[ElemCount] = Right[i];
                ElemCount += 1;
            }
            i++;
        } while (i != stop_2 + 1);

        Array.Resize(ref Elems, ElemCount);
        
        return new TElSet(Elems);
    }

    // Set union of an array of object with a set
    public static TElSet operator +(object[] Left, TElSet Right) {
        // The set's elements come first and the array's new elements follow, so [1] + set [2]
        // orders the result 2, 1.
        int ElemCount;
        int i;
        object[] Elems = new object[((Left != null) ? Left.Length : 0) + Right.Count];
        int stop = Right.Count - 1;
        i = 0;
        if (i <= stop)
        do {
            Elems[i] = Right[i];
            i++;
        } while (i != stop + 1);
        ElemCount = Right.Count;
        int stop_2 = ((Left != null) ? Left.Length : 0) - 1;
        i = 0;
        if (i <= stop_2)
        do {
            if ((Right.Included(Left[i]) == false)) {
                Elems[ElemCount] = Left[i];
                ElemCount += 1;
            }
            i++;
        } while (i != stop_2 + 1);
        Array.Resize(ref Elems, ElemCount);
        
        return new TElSet(Elems);
    }

    // Set difference
    public static TElSet operator -(TElSet Left, TElSet Right) {
        int i;
        // The result is built through Include, so an element repeated in Left appears once: [1, 1,
        // 2] - [2] gives [1].
        TElSet Result = new TElSet();
        int stop = Left.Count - 1;
        i = 0;
        if (i <= stop)
        do {
            if ((Right.Included(Left[i]) == false)) Result.Include(Left[i]);
            i++;
        } while (i != stop + 1);

        return Result;
    }

    // Set difference with an array of object
    public static TElSet operator -(TElSet Left, object[] Right) {
        // The array is wrapped in a temporary set that finally releases once the difference has
        // been computed; the returned set is a separate object.
        TElSet T_Right = new TElSet(Right);
        try {
            return Left - T_Right;
        } finally {
            object o = T_Right; Globals.FreeAndNil(ref o); T_Right = o as TElSet;
        }
    }

    // Set intersection
    public static TElSet operator *(TElSet Left, TElSet Right) {
        int i;
        // Starts empty and grows by one slot per match, so the result keeps Left's order, and an
        // element repeated in Left that is also in Right stays repeated.
        object[] Elems = new object[0];
        int ElemCount = 0;
        int stop = Left.Count - 1;
        i = 0;
        if (i <= stop)
        do {
            if (Right.Included(Left[i])) {
                if (ElemCount + 1 > Elems.Length)
                    Array.Resize(ref Elems, ElemCount + 1);
                Elems[ElemCount] = Left[i];
                ElemCount += 1;
            }
            i++;
        } while (i != stop + 1);
        
        return new TElSet(Elems);
    }
    /// <summary>
    /// Named like an operator method and marked SpecialName, but C# has no in operator, so C# code
    /// calls op_In directly, as Test does.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    public static bool op_In(object Left, TElSet Right) {
        return Right.Included(Left);
    }
    /// <summary>
    /// Compares by content through Equals(TElSet), so Left must be non-null.
    /// </summary>
    public static bool operator == (TElSet Left, TElSet Right) {
        bool result = Left.Equals(Right);
        return result;
    }
    public static bool operator != (TElSet Left, TElSet Right) {
        bool result = !Left.Equals(Right);
        return result;
    }
    /// <summary>
    /// Goes through Equals(object[]), which builds and releases a temporary set for the array.
    /// </summary>
    public static bool operator == (TElSet Left, object[] Right) {
        bool result = Left.Equals(Right);
        return result;
    }
    public static bool operator != (TElSet Left, object[] Right) {
        bool result = !Left.Equals(Right);
        return result;
    }
    /// <summary>
    /// Read-only positional access, exposed under the name Elements; Index must be within
    /// 0..Count-1.
    /// </summary>
    [global::System.Runtime.CompilerServices.IndexerName("Elements")]
    public object this[int Index] { get { return GetElement(Index); } }
    public int Count { get { return GetCount(); } }
}

/// <summary>
/// As a struct, each copy carries the same Data reference, so writing through this[] on a copy
/// changes the bytes seen by the original; a default instance has null Data.
/// </summary>
public struct TBufferTypeConst {
    private byte get_Byte(int index) {
        return Data[index];
    }
    
    private void set_Byte(int index, byte value) {
        Data[index] = value;
    }
    
    private byte get_AnsiChar(int index) {
        return Data[index];
    }
    
    private void set_AnsiChar(int index, byte value) {
        Data[index] = value;
    }
    
    /// <summary>
    /// Widens the stored byte, so every char read lies in 0..255.
    /// </summary>
    private char get_Char(int index) {
        return (char) Data[index];
    }
    
    /// <summary>
    /// Casting to byte keeps only the low 8 bits in the default unchecked context: 'Ā' (0x0100) is
    /// stored as 0.
    /// </summary>
    private void set_Char(int index, char value) {
        Data[index] = (byte) value;
    }

    public byte[] Data;

    /// <summary>
    /// Encodes with UTF-8, unlike the implicit string conversion below, which stores one byte per
    /// char: "é" gives two bytes here and one byte, 0xE9, there.
    /// </summary>
    public TBufferTypeConst(string AData) {
        Data = Encoding.UTF8.GetBytes(AData);
    }
    
    public TBufferTypeConst(byte[] AData) {
        Data = Globals.CloneBuffer(AData);
    }
    
    /// <summary>
    /// Gives a zero-filled buffer of ALength bytes; a negative length makes the array creation
    /// throw OverflowException.
    /// </summary>
    public TBufferTypeConst(int ALength) {
        Data = new byte[ALength];
    }
    
    public int Length() {
        return Data.Length;
    }
    
    public static implicit operator TBufferTypeConst(string Value) {
        int Len;
        TBufferTypeConst ATBuffer;
        // Copies from the last char down to the first, keeping the low byte of each: for "AB", Len
        // becomes 1, Data[1] = 0x42 and Data[0] = 0x41 are written, and the loop stops when Len
        // reaches idx = -1. An empty string leaves a zero-length array; null gives
        // Globals.EmptyBuffer.
        if (Value != null) {
            Len = Value.Length;
            ATBuffer.Data = new byte[Len];
            int idx = 0;
            Len--;
            if (Len >= idx) {
                idx--;
                do {
                    ATBuffer.Data[Len] = (byte) Value[Len];
                    Len--;
                }
                while (Len != idx);
            }
        }
        else
            ATBuffer.Data = Globals.EmptyBuffer;
        
        return ATBuffer;
    }
    
    /// <summary>
    /// Builds a one-byte buffer holding Value; the char overload below does the same after cutting
    /// the char to its low byte.
    /// </summary>
    public static implicit operator TBufferTypeConst(byte Value) {
        TBufferTypeConst ATBuffer;
        ATBuffer.Data = new byte[1];
        ATBuffer.Data[0] = Value;
        
        return ATBuffer;
    }
    
    public static implicit operator TBufferTypeConst(char Value) {
        TBufferTypeConst ATBuffer;
        ATBuffer.Data = new byte[1];
        ATBuffer.Data[0] = (byte) Value;
        
        return ATBuffer;
    }
    
    /// <summary>
    /// Returns the Data array itself, not a copy, so changes to the returned array show through the
    /// buffer; null Data becomes Globals.EmptyBuffer.
    /// </summary>
    public static implicit operator byte[](TBufferTypeConst Value) {
        if (Value.Data != null)
            return Value.Data;
        else
            return Globals.EmptyBuffer;
    }
    
    public static implicit operator string(TBufferTypeConst Value) {
        char[] S = Globals.ByteArrayToCharArray(Value.Data);
        return new String(S);
    }
    
    public static implicit operator TBufferTypeConst(byte[] Value) {
        TBufferTypeConst ATBuffer;
        ATBuffer.Data = Globals.CloneBuffer(Value);
        
        return ATBuffer;
    }
    
    /// <summary>
    /// Null or empty Data counts as length 0, and when both sides are empty the result keeps
    /// Globals.EmptyBuffer. Otherwise SetLength sizes the result for both parts and two block
    /// copies fill it: "ab" + "c" gives LLen 2 and RLen 1, with the left part at offset 0 and the
    /// right at offset 2.
    /// </summary>
    public static TBufferTypeConst operator +(TBufferTypeConst Left, TBufferTypeConst Right) {
        int LLen;
        int RLen;
        TBufferTypeConst ATBuffer;
        ATBuffer.Data = Globals.EmptyBuffer;
        TBufferTypeConst B1 = Left;
        byte[] LeftData = B1.Data;
        LLen = (LeftData != null) ? LeftData.Length : 0;
        B1 = Right;
        byte[] RightData = B1.Data;
        RLen = (RightData != null) ? RightData.Length : 0;
        if (((RLen > 0) || (LLen > 0))) {
            Globals.SetLength(ref ATBuffer.Data, LLen + RLen);
            if (LLen > 0) {
                B1 = Left;
                Buffer.BlockCopy((B1.Data as Array), 0, (ATBuffer.Data as Array), 0, LLen);
            }

            if (RLen > 0) {
                B1 = Right;
                Buffer.BlockCopy((B1.Data as Array), 0, (ATBuffer.Data as Array), LLen, RLen);
            }
        }
        return ATBuffer;
    }
    
    public static TBufferTypeConst operator +(TBufferTypeConst Left, string Right) {
        // The string is converted with the one-byte-per-char implicit conversion, not the UTF-8
        // constructor.
        return Left + (TBufferTypeConst) Right;
    }
    
    public static TBufferTypeConst operator +(string Left, TBufferTypeConst Right) {
        return (TBufferTypeConst) Left + Right;
    }
    
    /// <summary>
    /// Allocates Length() + 1 bytes and puts the char's low byte last: "ab" + 'c' gives 0x61 0x62
    /// 0x63. Left must have Data set, since Length() reads Data.Length.
    /// </summary>
    public static TBufferTypeConst operator +(TBufferTypeConst Left, char Right) {
        int i;
        TBufferTypeConst ATBuffer;
        TBufferTypeConst B1 = Left;
        i = B1.Length();
        ATBuffer.Data = new byte[i + 1];
        B1 = Left;
        Buffer.BlockCopy((B1.Data as Array), 0, (ATBuffer.Data as Array), 0, i);
        
        ATBuffer.Data[i] = (byte) Right;
        return ATBuffer;
    }
    
    public static TBufferTypeConst operator +(TBufferTypeConst Left, byte[] Right) {
        return Left + (TBufferTypeConst) Right;
    }
    
    public static TBufferTypeConst operator +(byte[] Left, TBufferTypeConst Right) {
        return (TBufferTypeConst) Left + Right;
    }
    /// <summary>
    /// Exposed under the name Chars; reads and writes go through get_Char and set_Char, with their
    /// 0..255 range.
    /// </summary>
    [global::System.Runtime.CompilerServices.IndexerName("Chars")]
    public char this[int index] {
        get { return get_Char(index); }
        set { set_Char(index, value); }
    }
    /// <summary>
    /// Together with set_Bytes, this gives SpecialName accessors named like an indexed Bytes
    /// property, which C# code calls as methods; both index Data directly.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    public byte get_Bytes(int index) {
        return get_Byte(index);
    }
    [global::System.Runtime.CompilerServices.SpecialName]
    public void set_Bytes(int index, byte value) {
        set_Byte(index, value);
    }
}
}
