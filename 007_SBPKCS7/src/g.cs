/*
 * Implements a set of small value-type elements as a bit array: element index i lives in bit i % 8
 * of byte i / 8. A static constructor runs once per element type and binds delegates that turn a T
 * into an int index and back. Every T-typed member converts first and then calls its int overload.
 * Include, Clear, SetRange and ClearRange never modify the receiver; apart from an empty range,
 * they return a new set that is copied, or grown to hold the highest index touched. The +, - and *
 * operators build an array as long as the longer operand, while == and >= read missing bytes as
 * zero.
 */
using global::System;
using global::System.Collections;
using global::System.Collections.Generic;
using global::System.Runtime.InteropServices;

///<summary>Generic implementation of set</summary>
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public static partial class g
{
    /// <summary>
    /// Single-argument function type used for the two conversion delegates between T and an int bit
    /// index.
    /// </summary>
    internal delegate TResult SetFunc<T1, TResult>(T1 value);

    ///<summary>Generic implementation of set</summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public sealed partial class Set<T> : IEnumerable, IEnumerable<T> where T : struct
    {
        /// <summary>
        /// Walks bit indexes upward from 0 and yields a T for each set bit. It holds a reference to
        /// the owning set, not a copy of its bytes.
        /// </summary>
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        private sealed class SetIterator : global::System.Collections.IEnumerator, global::System.Collections.Generic.IEnumerator<T>
        {
            /// <summary>
            /// Current bit index; it is -1 before the first MoveNext.
            /// </summary>
            private int fIndex;

            private g.Set<T> fOwner;

            /// <summary>
            /// Nothing to release; the method exists only to satisfy IEnumerator&lt;T&gt;.
            /// </summary>
            public void Dispose()
            {
            }

            /// <summary>
            /// Advances to the next set bit. Example: with bytes {0x05}, successive calls stop at 0
            /// and then 2. After that fIndex climbs to 8, where Get reports out of range, and the
            /// next check (8 &gt;= 8) ends the walk with false.
            /// </summary>
            public bool MoveNext()
            {
                while (true)
                {
                    byte[] data;
                    if ((object)fOwner != null)
                    {
                        data = fOwner.fValue;
                    }
                    else
                    {
                        data = null;
                    }
                    int length = data != null ? data.Length : 0;
                    // The bound is checked before the increment, so the last increment reaches
                    // length * 8, one past the final bit. Get answers that index with false rather
                    // than throwing.
                    if (fIndex >= length * 8)
                    {
                        break;
                    }
                    fIndex++;
                    if (fOwner.Get(fIndex))
                    {
                        return true;
                    }
                }
                return false;
            }

            public void Reset()
            {
                // Uses -1 so that the first MoveNext tests index 0.
                fIndex = -1;
            }

            public SetIterator(g.Set<T> aValue)
            {
                fOwner = aValue;
                // Puts the cursor before the first element.
                Reset();
            }

            object global::System.Collections.IEnumerator.Current
            {
                get
                {
                    return Current;
                }
            }

            /// <summary>
            /// Maps the current index back to T through the converter bound in the static
            /// constructor. The value is meaningful only after MoveNext has returned true.
            /// </summary>
            public T Current
            {
                get
                {
                    return g.Set<T>.fConvertTo(fIndex);
                }
            }
        }

        /// <summary>
        /// Maps an element to its bit index. The static constructor assigns it before any instance
        /// can use it.
        /// </summary>
        private static g.SetFunc<T, int> fConvertFrom;

        /// <summary>
        /// Maps a bit index back to an element; enumeration uses it through Current.
        /// </summary>
        private static g.SetFunc<int, T> fConvertTo;

        ///<summary>Array of bytes representing the set</summary>
        private byte[] fValue;

        /// <summary>
        /// Largest bit count that Set(int) accepts: 1048576 bits, or 131072 bytes. That constructor
        /// compares against its own literal, so changing this constant alone does not change the
        /// limit.
        /// </summary>
        public const int MaxSize = 1048576;

        /// <summary>
        /// This typed overload, and the other T overloads below (including Get(T)), convert each T
        /// to its index and defer to the int overload.
        /// </summary>
        public g.Set<T> ClearRange(T aStart, T aEnd)
        {
            return ClearRange(g.Set<T>.fConvertFrom(aStart), g.Set<T>.fConvertFrom(aEnd));
        }

        public g.Set<T> SetRange(T aStart, T aEnd)
        {
            return SetRange(g.Set<T>.fConvertFrom(aStart), g.Set<T>.fConvertFrom(aEnd));
        }

        public g.Set<T> Clear(T i)
        {
            return Clear(g.Set<T>.fConvertFrom(i));
        }

        public g.Set<T> Include(T i)
        {
            return Include(g.Set<T>.fConvertFrom(i));
        }

        ///<summary>Clears element.</summary>
        ///<param name="aStart">Index of element to clear</param>
        ///<param name="aEnd">Index of element</param>
        ///<returns>Returns set</returns>
        public g.Set<T> ClearRange(int aStart, int aEnd)
        {
            // An empty range returns this same instance, not a copy; every other path returns a
            // new set.
            if (aStart > aEnd)
            {
                return this;
            }
            g.Set<T> result;
            if (object.ReferenceEquals(this, null))
            {
                result = new g.Set<T>(aEnd + 1);
            }
            else
            {
                int length = fValue != null ? fValue.Length : 0;
                // Clearing past the end still grows the result to aEnd + 1 bits, and the added
                // bytes stay zero, which == ignores. Example: aEnd = 20 on a 1-byte set gives new
                // Set(21), which is 3 bytes, with byte 0 copied over.
                if (aEnd / 8 >= length)
                {
                    result = new g.Set<T>(aEnd + 1);
                    global::System.Array.Copy(fValue, result.fValue, fValue.Length);
                }
                else
                {
                    // The current size is enough here, but the constructor copies fValue, so the
                    // loop below never touches the receiver.
                    result = new g.Set<T>(fValue);
                }
            }
            // Put skips negative indexes, so a range such as -3..2 affects only bits 0 to 2.
            for (int index = aStart; index <= aEnd; index++)
            {
                result.Put(index, false);
            }
            return result;
        }

        ///<summary>Sets element.</summary>
        ///<param name="aStart">Index of element to set</param>
        ///<param name="aEnd">Index of element</param>
        ///<returns>Returns set</returns>
        public g.Set<T> SetRange(int aStart, int aEnd)
        {
            if (aStart > aEnd)
            {
                return this;
            }
            g.Set<T> result;
            if (object.ReferenceEquals(this, null))
            {
                result = new g.Set<T>(aEnd + 1);
            }
            else
            {
                int length = fValue != null ? fValue.Length : 0;
                // The array must grow to aEnd + 1 bits before setting, because Put ignores indexes
                // past the array. An aEnd of 1048576 or more makes the constructor throw.
                if (aEnd / 8 >= length)
                {
                    result = new g.Set<T>(aEnd + 1);
                    global::System.Array.Copy(fValue, result.fValue, fValue.Length);
                }
                else
                {
                    result = new g.Set<T>(fValue);
                }
            }
            // Example: SetRange(3, 10) on an empty set allocates 2 bytes and leaves them as 0xF8
            // and 0x07.
            for (int index = aStart; index <= aEnd; index++)
            {
                result.Put(index, true);
            }
            return result;
        }

        ///<summary>Clears element.</summary>
        ///<param name="i">Index of element to clear</param>
        ///<returns>Returns set</returns>
        public g.Set<T> Clear(int i)
        {
            g.Set<T> result;
            if (object.ReferenceEquals(this, null))
            {
                result = new g.Set<T>(i + 1);
            }
            else
            {
                int length = fValue != null ? fValue.Length : 0;
                // As in ClearRange, clearing an index beyond the array still returns a grown copy
                // padded with zeros.
                if (i / 8 >= length)
                {
                    result = new g.Set<T>(i + 1);
                    global::System.Array.Copy(fValue, result.fValue, fValue.Length);
                }
                else
                {
                    result = new g.Set<T>(fValue);
                }
            }
            result.Put(i, false);
            return result;
        }

        public bool Get(T i)
        {
            return Get(g.Set<T>.fConvertFrom(i));
        }

        ///<summary>Returns true if element is set.</summary>
        ///<param name="i">Index of element</param>
        ///<returns>Returns true if element is set</returns>
        public bool Get(int i)
        {
            bool outOfRange;
            // Negative indexes, and indexes past the array, read as absent instead of throwing.
            if (i < 0)
            {
                outOfRange = true;
            }
            else
            {
                int length = fValue != null ? fValue.Length : 0;
                outOfRange = i / 8 >= length;
            }
            // Example: i = 10 tests byte 1 against the mask 1 << 2 = 0x04. The && keeps fValue
            // from being indexed when the index is out of range.
            return !outOfRange && (fValue[i / 8] & (byte)(1 << i % 8)) > 0;
        }

        ///<summary>Sets element.</summary>
        ///<param name="i">Index of element to set</param>
        ///<returns>Returns set</returns>
        public g.Set<T> Include(int i)
        {
            g.Set<T> result;
            if (object.ReferenceEquals(this, null))
            {
                result = new g.Set<T>(i + 1);
            }
            else
            {
                int length = fValue != null ? fValue.Length : 0;
                // Example: Include(20) on a 1-byte set. 20 / 8 = 2 is past the array, so new
                // Set(21) gives 3 bytes, the old byte is copied, and Put sets bit 4 of byte 2
                // (0x10).
                if (i / 8 >= length)
                {
                    result = new g.Set<T>(i + 1);
                    global::System.Array.Copy(fValue, result.fValue, fValue.Length);
                }
                else
                {
                    result = new g.Set<T>(fValue);
                }
            }
            // A negative i gives i / 8 = 0 under C# truncation, so no growth happens. Put then
            // drops the index, and the result holds the same elements as the receiver.
            result.Put(i, true);
            return result;
        }

        public byte[] ToArray()
        {
            if (object.ReferenceEquals(this, null))
            {
                return new byte[0];
            }
            // Returns a copy of the raw bit bytes, not the elements, so callers cannot change the
            // set through it.
            byte[] result = new byte[fValue.Length];
            global::System.Array.Copy(fValue, result, result.Length);
            return result;
        }

        /// <summary>
        /// Elements come out in ascending index order, and the T[] conversion inherits this order
        /// through foreach.
        /// </summary>
        public global::System.Collections.Generic.IEnumerator<T> GetEnumerator()
        {
            return new g.Set<T>.SetIterator(this);
        }

        /// <summary>
        /// C# has no in operator, so from C# this is an ordinary static call that reports whether
        /// aValue's bit is set. aData must not be null, because Get is called on it directly.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        public static bool op_In(T aValue, g.Set<T> aData)
        {
            return aData.Get(g.Set<T>.fConvertFrom(aValue));
        }

        /// <summary>
        /// A null set converts to an empty array. Otherwise the elements come out in ascending
        /// order through the enumerator.
        /// </summary>
        public static implicit operator T[](g.Set<T> aData)
        {
            if (object.ReferenceEquals(aData, null))
            {
                return new T[0];
            }
            List<T> list = new List<T>();
            if ((object)aData != null)
            {
                foreach (T current in aData)
                {
                    list.Add(current);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Uses two passes: the first finds the largest index so the set is allocated once, and the
        /// second sets the bits. Example: {2, 9} gives new Set(10), which is 2 bytes, 0x04 and
        /// 0x02. A null or empty array leaves maxValue at -1 and yields an empty set. Put drops
        /// negative elements, and duplicates just set the same bit again.
        /// </summary>
        public static implicit operator g.Set<T>(T[] aData)
        {
            int maxValue = -1;
            int count = aData != null ? aData.Length : 0;
            for (int i = 0; i < count; i++)
            {
                maxValue = Math.Max(maxValue, g.Set<T>.fConvertFrom(aData[i]));
            }
            g.Set<T> result = new g.Set<T>(maxValue + 1);
            for (int i = 0; i < count; i++)
            {
                result.Put(g.Set<T>.fConvertFrom(aData[i]), true);
            }
            return result;
        }

        /// <summary>
        /// Intersection. Two null operands give null, not an empty set, and a single null operand
        /// acts as an empty set.
        /// </summary>
        public static g.Set<T> operator *(g.Set<T> a, g.Set<T> b)
        {
            if (object.ReferenceEquals(a, null) & object.ReferenceEquals(b, null))
            {
                return null;
            }
            if (object.ReferenceEquals(a, null))
            {
                a = new g.Set<T>();
            }
            if (object.ReferenceEquals(b, null))
            {
                b = new g.Set<T>();
            }
            // The result takes the longer length, and bytes beyond b's length are ANDed with 0, so
            // they come out zero. Example: {0x0F} * {0x05, 0xFF} gives {0x05, 0x00}.
            g.Set<T> set = new g.Set<T>(new byte[Math.Max(a.fValue.Length, b.fValue.Length)]);
            for (int i = 0; i < a.fValue.Length; i++)
            {
                set.fValue[i] = a.fValue[i];
            }
            for (int i = 0; i < set.fValue.Length; i++)
            {
                set.fValue[i] = (byte)(set.fValue[i] & (i < b.fValue.Length ? b.fValue[i] : 0));
            }
            return set;
        }

        /// <summary>
        /// a &lt;= b is true when every element of a is also in b; it is computed by swapping the
        /// operands of &gt;=.
        /// </summary>
        public static bool operator <=(g.Set<T> a, g.Set<T> b)
        {
            return b >= a;
        }

        public static bool operator !=(g.Set<T> a, g.Set<T> b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Two null operands compare true, and a single null operand is treated as an empty set.
        /// Only b's bytes are scanned, and missing bytes of a read as zero.
        /// </summary>
        public static bool operator >=(g.Set<T> a, g.Set<T> b)
        {
            if (object.ReferenceEquals(a, null) & object.ReferenceEquals(b, null))
            {
                return true;
            }
            if (object.ReferenceEquals(a, null))
            {
                a = new g.Set<T>();
            }
            if (object.ReferenceEquals(b, null))
            {
                b = new g.Set<T>();
            }
            for (int i = 0; i < b.fValue.Length; i++)
            {
                int left = i < a.fValue.Length ? a.fValue[i] : 0;
                int right = i < b.fValue.Length ? b.fValue[i] : 0;
                // Example: a = {0x06} and b = {0x02}: 0x06 & 0x02 equals 0x02, so the result is
                // true. With b = {0x00, 0x01} the check fails at byte 1, where a reads as 0.
                if ((left & right) != right)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Compares by content, so trailing zero bytes don't matter: {0x01} equals {0x01, 0x00},
        /// and a null operand equals any all-zero set.
        /// </summary>
        public static bool operator ==(g.Set<T> a, g.Set<T> b)
        {
            if (object.ReferenceEquals(a, null) & object.ReferenceEquals(b, null))
            {
                return true;
            }
            if (object.ReferenceEquals(a, null))
            {
                for (int i = 0; i < b.fValue.Length; i++)
                {
                    if (b.fValue[i] != 0)
                    {
                        return false;
                    }
                }
                return true;
            }
            if (object.ReferenceEquals(b, null))
            {
                for (int i = 0; i < a.fValue.Length; i++)
                {
                    if (a.fValue[i] != 0)
                    {
                        return false;
                    }
                }
                return true;
            }
            int lengthA = a.fValue != null ? a.fValue.Length : 0;
            int lengthB = b.fValue != null ? b.fValue.Length : 0;
            int maxLength = Math.Max(lengthA, lengthB);
            for (int i = 0; i < maxLength; i++)
            {
                int left = i >= a.fValue.Length ? 0 : a.fValue[i];
                int right = i >= b.fValue.Length ? 0 : b.fValue[i];
                if (left != right)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Difference: keeps the bits of a that are not in b, with the same null rules as *. Bytes
        /// of b beyond a's length only clear bits in bytes that are already zero. Example: {0x07} -
        /// {0x02, 0xFF} gives {0x05, 0x00}.
        /// </summary>
        public static g.Set<T> operator -(g.Set<T> a, g.Set<T> b)
        {
            if (object.ReferenceEquals(a, null) & object.ReferenceEquals(b, null))
            {
                return null;
            }
            if (object.ReferenceEquals(a, null))
            {
                a = new g.Set<T>();
            }
            if (object.ReferenceEquals(b, null))
            {
                b = new g.Set<T>();
            }
            g.Set<T> set = new g.Set<T>(new byte[Math.Max(a.fValue.Length, b.fValue.Length)]);
            for (int i = 0; i < a.fValue.Length; i++)
            {
                set.fValue[i] = a.fValue[i];
            }
            for (int i = 0; i < b.fValue.Length; i++)
            {
                set.fValue[i] = (byte)(set.fValue[i] & ~b.fValue[i]);
            }
            return set;
        }

        /// <summary>
        /// Union, sized to the longer operand, with the same null rules as * and -. Example: {0x01}
        /// + {0x00, 0x80} gives {0x01, 0x80}.
        /// </summary>
        public static g.Set<T> operator +(g.Set<T> a, g.Set<T> b)
        {
            if (object.ReferenceEquals(a, null) & object.ReferenceEquals(b, null))
            {
                return null;
            }
            if (object.ReferenceEquals(a, null))
            {
                a = new g.Set<T>();
            }
            if (object.ReferenceEquals(b, null))
            {
                b = new g.Set<T>();
            }
            g.Set<T> set = new g.Set<T>(new byte[Math.Max(a.fValue.Length, b.fValue.Length)]);
            for (int i = 0; i < a.fValue.Length; i++)
            {
                set.fValue[i] = a.fValue[i];
            }
            for (int i = 0; i < b.fValue.Length; i++)
            {
                set.fValue[i] = (byte)(set.fValue[i] | b.fValue[i]);
            }
            return set;
        }

        /// <summary>
        /// params lets callers list elements directly. The array goes through the implicit
        /// conversion, so a call with no arguments gives an empty set.
        /// </summary>
        public static g.Set<T> FromData(params T[] aData)
        {
            return aData;
        }

        /// <summary>
        /// Copies aData, so later changes to the caller's array do not reach the set, and null
        /// gives an empty set. Byte k holds elements 8k to 8k + 7, lowest bit first.
        /// </summary>
        public Set(byte[] aData)
        {
            fValue = new byte[aData != null ? aData.Length : 0];
            if (fValue.Length != 0)
            {
                global::System.Array.Copy(aData, fValue, aData.Length);
            }
        }

        /// <summary>
        /// aSize is a bit count, rounded up to whole bytes: 9 gives (9 + 7) / 8 = 2 bytes, and 0
        /// gives none. A size over 1048576 throws IndexOutOfRangeException before anything is
        /// allocated.
        /// </summary>
        public Set(int aSize)
        {
            if (aSize > 1048576)
            {
                throw new IndexOutOfRangeException("aSize > " + global::System.Convert.ToString(1048576));
            }
            checked
            {
                // Under C# truncation, sizes down to -14 still round to 0 bytes. A size of -15 or
                // less gives a negative length, and the allocation throws.
                aSize = (aSize + 7) / 8;
                fValue = new byte[aSize];
            }
        }

        /// <summary>
        /// Empty set with a zero-length array; the mutators return grown copies as needed.
        /// </summary>
        public Set() : this((byte[])null)
        {
        }

        /// <summary>
        /// Runs once per closed Set&lt;T&gt; type, before any member uses the converters. Enums are
        /// checked first because an enum reports the type code of its underlying type, so it would
        /// otherwise land in one of the integer cases.
        /// </summary>
        static Set()
        {
            Type typeFromHandle = typeof(T);
            if (typeFromHandle.IsEnum)
            {
                g.Set<T>.fConvertTo = new g.SetFunc<int, T>(g.Set<T>.EnumConverter);
                g.Set<T>.fConvertFrom = new g.SetFunc<T, int>(g.Set<T>.EnumConverter);
                return;
            }
            switch (Type.GetTypeCode(typeFromHandle))
            {
                case TypeCode.Byte:
                    g.Set<T>.fConvertTo = new g.SetFunc<int, T>(g.Set<T>.ByteConverter);
                    g.Set<T>.fConvertFrom = new g.SetFunc<T, int>(g.Set<T>.ByteConverter);
                    break;
                case TypeCode.Char:
                    g.Set<T>.fConvertTo = new g.SetFunc<int, T>(g.Set<T>.CharConverter);
                    g.Set<T>.fConvertFrom = new g.SetFunc<T, int>(g.Set<T>.CharConverter);
                    break;
                case TypeCode.Int16:
                    g.Set<T>.fConvertTo = new g.SetFunc<int, T>(g.Set<T>.Int16Converter);
                    g.Set<T>.fConvertFrom = new g.SetFunc<T, int>(g.Set<T>.Int16Converter);
                    break;
                case TypeCode.UInt16:
                    g.Set<T>.fConvertTo = new g.SetFunc<int, T>(g.Set<T>.UInt16Converter);
                    g.Set<T>.fConvertFrom = new g.SetFunc<T, int>(g.Set<T>.UInt16Converter);
                    break;
                case TypeCode.SByte:
                    g.Set<T>.fConvertTo = new g.SetFunc<int, T>(g.Set<T>.SByteConverter);
                    g.Set<T>.fConvertFrom = new g.SetFunc<T, int>(g.Set<T>.SByteConverter);
                    break;
                // Any other type code, such as Int32 or Boolean, gets the same converters as
                // SByte.
                default:
                    g.Set<T>.fConvertTo = new g.SetFunc<int, T>(g.Set<T>.SByteConverter);
                    g.Set<T>.fConvertFrom = new g.SetFunc<T, int>(g.Set<T>.SByteConverter);
                    break;
            }
        }

        global::System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// All six converters have the same body: Convert.ToInt32 on the boxed value. So an enum
        /// yields its underlying number and a char yields its code, and a value outside int's range
        /// throws OverflowException.
        /// </summary>
        private static int EnumConverter(T val)
        {
            return global::System.Convert.ToInt32(val);
        }

        private static int SByteConverter(T val)
        {
            return global::System.Convert.ToInt32(val);
        }

        private static int UInt16Converter(T val)
        {
            return global::System.Convert.ToInt32(val);
        }

        private static int Int16Converter(T val)
        {
            return global::System.Convert.ToInt32(val);
        }

        private static int CharConverter(T val)
        {
            return global::System.Convert.ToInt32(val);
        }

        private static int ByteConverter(T val)
        {
            return global::System.Convert.ToInt32(val);
        }

        /// <summary>
        /// Sets or clears, in place, each index from aStart to aEnd, and skips indexes outside the
        /// array instead of growing it.
        /// </summary>
        private void PutRange(int aStart, int aEnd, bool aVal)
        {
            for (int index = aStart; index <= aEnd; index++)
            {
                bool outOfRange;
                if (index < 0)
                {
                    outOfRange = true;
                }
                else
                {
                    int length = fValue != null ? fValue.Length : 0;
                    outOfRange = index / 8 >= length;
                }
                if (!outOfRange)
                {
                    int num = index / 8;
                    if (aVal)
                    {
                        fValue[num] = (byte)(fValue[num] | 1 << index % 8);
                    }
                    else
                    {
                        fValue[num] = (byte)(fValue[num] & ~(1 << index % 8));
                    }
                }
            }
        }

        /// <summary>
        /// Changes this instance in place and silently ignores indexes outside the array, which is
        /// why the public mutators size and copy the result first.
        /// </summary>
        private void Put(int i, bool aVal = true)
        {
            bool outOfRange;
            if (i < 0)
            {
                outOfRange = true;
            }
            else
            {
                int length = fValue != null ? fValue.Length : 0;
                outOfRange = i / 8 >= length;
            }
            if (outOfRange)
            {
                return;
            }
            if (aVal)
            {
                fValue[i / 8] = (byte)(fValue[i / 8] | 1 << i % 8);
                return;
            }
            // Clears bit i % 8 of byte i / 8; for example, i = 10 ANDs byte 1 with ~0x04.
            fValue[i / 8] = (byte)(fValue[i / 8] & ~(1 << i % 8));
        }
    }
}
