/*
 * Encodes and orders PKCS#7 attribute collections. TElPKCS7Attributes keeps three parallel lists
 * indexed alike: the OID bytes of each attribute, a cached encoding of that attribute's whole
 * SEQUENCE, and a list of value byte arrays. SaveAttributes turns a collection into an ASN.1 tree
 * of SEQUENCE {OID, SET of values} entries under a caller-chosen tag; SaveToBuffer and the
 * authenticated-data class call it with SET (49). SortLexicographically first fills any missing
 * cached encodings using that same layout. It then quick-sorts all three lists together by
 * comparing those encodings byte by byte.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ComponentModel;

using SBUtils;
using SBASN1;
using SBASN1Tree;
using SBRDN;
using SBPublicKeyCrypto;
using SBX509;
using SBConstants;

namespace SBPKCS7Utils
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class __Global
    {
        /// <summary>
        /// Sets Tag's id to TagID and adds one constrained child per attribute. Each child is a
        /// SEQUENCE (48) holding the OID as an OBJECT IDENTIFIER (6) and a SET (49) of the
        /// attribute's values.
        /// </summary>
        public static void SaveAttributes(SBASN1Tree.TElASN1ConstrainedTag Tag, TElPKCS7Attributes Attributes, byte TagID)
        {
            int i;
            SBASN1Tree.TElASN1ConstrainedTag ctag;
            SBASN1Tree.TElASN1SimpleTag stag;
            int j;
            
            Tag.TagId = TagID;
            // The bound is raised by one so the do-while visits indices 0 through Count-1; when
            // Count is zero, no child is added.
            int stop53 = Attributes.Count - 1;
            i = 0;
            if (i <= stop53) {
                stop53++;
                do {
                    ctag = Tag.GetField(Tag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
                    ctag.TagId = 48;
                    stag = ctag.GetField(ctag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                    stag.TagId = 6;
                    stag.Content = SBUtils.__Global.CloneBuffer(Attributes.FAttributes[i] as byte[]);
                    // ctag now refers to the inner SET. The SEQUENCE is already attached to Tag,
                    // so reusing the variable loses nothing.
                    ctag = ctag.GetField(ctag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
                    ctag.TagId = 49;
                    int stop54 = Attributes.get_Values(i).Count - 1;
                    j = 0;
                    if (j <= stop54) {
                        stop54++;
                        do {
                            stag = ctag.GetField(ctag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                            // WriteHeader is turned off, so each stored value is put in as its own
                            // bytes without an added tag and length.
                            stag.WriteHeader = false;
                            stag.Content = SBUtils.__Global.CloneBuffer(Attributes.get_Values(i)[j] as byte[]);
                        j ++;
                        } while (j != stop54);
                    }
                i ++;
                } while (i != stop53);
            }
        }
    }


    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class Unit : __Global
    {
    }


    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElPKCS7Attributes : SBUtils.TSBDisposableBase
    {
        /// <summary>
        /// OID bytes of each attribute, at the same index as its raw sequence and value list.
        /// </summary>
        internal ArrayList FAttributes;
        /// <summary>
        /// Encoding of each attribute's SEQUENCE {OID, SET of values}, used as the sort key; null
        /// or empty entries are rebuilt by SortLexicographically.
        /// </summary>
        internal ArrayList FRawAttributeSequences;
        /// <summary>
        /// One ArrayList of value byte arrays per attribute.
        /// </summary>
        internal ArrayList FValues;

        public TElPKCS7Attributes()
        {
            FAttributes = new ArrayList();
            FRawAttributeSequences = new ArrayList();
            FValues = new ArrayList();
        }

        /// <summary>
        /// Keeps the three lists the same length. Shrinking drops entries from the tail of each
        /// list. Growing appends placeholder strings, which read back as null through the byte[]
        /// casts, plus new empty value lists. For example, going from 2 to 4 adds entries at
        /// indices 2 and 3 in every list.
        /// </summary>
        internal void SetCount(int Value)
        {
            if (Value < FAttributes.Count)
            {
                FValues.RemoveRange(Value, FAttributes.Count - Value);
                FAttributes.RemoveRange(Value, FAttributes.Count - Value);
                FRawAttributeSequences.RemoveRange(Value, FRawAttributeSequences.Count - Value);
            }
            else if (Value > FAttributes.Count)
            {
                while (FAttributes.Count < Value)
                    FAttributes.Add("");
                while (FRawAttributeSequences.Count < Value)
                    FRawAttributeSequences.Add("");
                while (FValues.Count < Value)
                    FValues.Add(new ArrayList());
            }
        }

        /// <summary>
        /// Compares as if the shorter buffer were padded with trailing zero bytes to the longer
        /// length, and returns the difference of the first unequal bytes, or 0. Null counts as
        /// empty. For example, {1,2} against {1,3} gives -1, while {5} against {5,0} gives 0, so
        /// such a pair counts as equal.
        /// </summary>
        private int CompareBuffers(byte[] A, byte[] B)
        {
            int Result = 0;
            int aLen, bLen;
            int maxLen;
            int i;
            byte[] c, d;

            aLen = A != null ? A.Length : 0;
            bLen = B != null ? B.Length : 0;
            maxLen = (int)Math.Max((long)aLen, (long)bLen);
            c = null;
            d = null;
            try
            {
                SBUtils.__Global.SetLength(ref c, maxLen);
                SBUtils.__Global.SetLength(ref d, maxLen);
                SBUtils.__Global.Move(A, 0, c, 0, aLen);
                SBUtils.__Global.Move(B, 0, d, 0, bLen);
                SBUtils.__Global.FillChar(c, maxLen - aLen, 0, 0);
                SBUtils.__Global.FillChar(d, maxLen - bLen, 0, 0);
                Result = 0;
                int stop23 = maxLen - 1;
                i = 0;
                if (i <= stop23) {
                    stop23++;
                    do {
                        Result = c[i] - d[i];
                        if (Result != 0)
                            break;
                    i ++;
                    } while (i != stop23);
                }
                return Result;
            }
            finally
            {
                c = null;
                d = null;
            }
        }

        /// <summary>
        /// Hoare-partition quicksort over indices L..R, keyed by the raw attribute sequences and
        /// pivoting on the middle element. Each swap exchanges the OID, raw sequence and value list
        /// at i and j, so the three lists stay aligned. The left part is sorted by recursion and
        /// the right part by looping with L set to i.
        /// </summary>
        internal void QuickSort(int L, int R)
        {
            TElPKCS7Attributes Self = this;
            int i, j;
            object P;

            do
            {
                i = L;
                j = R;
                P = Self.get_RawAttributeSequences((L + R) >> 1);
                do
                {
                    // Both scans stop at an element equal to the pivot, so the pivot itself keeps
                    // them within L..R.
                    while (Self.CompareBuffers(Self.get_RawAttributeSequences(i), (byte[])P) < 0)
                        i++;
                    while (Self.CompareBuffers(Self.get_RawAttributeSequences(j), (byte[])P) > 0)
                        j--;
                    if (i <= j)
                    {
                        // When i equals j no exchange is needed, but both indices still move past
                        // that element so the partition loop ends.
                        if (i != j)
                        {
                            object tempP;
                            tempP = Self.get_RawAttributeSequences(i);
                            Self.set_RawAttributeSequences(i, Self.get_RawAttributeSequences(j));
                            Self.set_RawAttributeSequences(j, SBUtils.__Global.CloneBuffer(tempP as byte[]));
                            tempP = Self[i];
                            Self[i] = Self[j];
                            Self[j] = SBUtils.__Global.CloneBuffer(tempP as byte[]);
                            tempP = FValues[i];
                            FValues[i] = FValues[j];
                            FValues[j] = tempP;
                        }
                        i++;
                        j--;
                    }
                }
                while (i <= j);
                if (L < j)
                    Self.QuickSort(L, j);
                L = i;
            }
            while (i < R);
        }

        internal int GetCount()
        {
            return FAttributes.Count;
        }

        /// <summary>
        /// Only the upper bound is checked. An index at or past Count gives the empty buffer, while
        /// a negative index reaches the ArrayList indexer, which throws.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public byte[] GetAttribute(int Index)
        {
            if (Index < FAttributes.Count)
                return FAttributes[Index] as byte[];
            else
                return SBUtils.__Global.EmptyBuffer;
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public void SetAttribute(int Index, byte[] Value)
        {
            if (Index < FAttributes.Count)
                FAttributes[Index] = Value;
        }

        [System.Runtime.CompilerServices.IndexerName("Attributes")]
        public byte[] this[int Index]
        {
            get
            {
                TElPKCS7Attributes Self = this;

                return Self.GetAttribute(Index);
            }
            set
            {
                TElPKCS7Attributes Self = this;

                Self.SetAttribute(Index, value);
            }
        }

        /// <summary>
        /// Returns null for an index past the end, so callers that go on to read Count need a valid
        /// index.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public ArrayList GetValues(int Index)
        {
            if (Index < FValues.Count)
                return FValues[Index] as ArrayList;
            else
                return null;
        }

        public ArrayList get_Values(int Index)
        {
            TElPKCS7Attributes Self = this;

            return Self.GetValues(Index);
        }

        public int Count
        {
            get
            {
                TElPKCS7Attributes Self = this;

                return Self.GetCount();
            }
            set
            {
                TElPKCS7Attributes Self = this;

                Self.SetCount(value);
            }
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public byte[] GetRawAttributeSequence(int Index)
        {
            if (Index < FRawAttributeSequences.Count)
                return FRawAttributeSequences[Index] as byte[];
            else
                return SBUtils.__Global.EmptyBuffer;
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public void SetRawAttributeSequence(int Index, byte[] Value)
        {
            if (Index < FRawAttributeSequences.Count)
                FRawAttributeSequences[Index] = Value;
        }

        public byte[] get_RawAttributeSequences(int Index)
        {
            TElPKCS7Attributes Self = this;

            return Self.GetRawAttributeSequence(Index);
        }

        public void set_RawAttributeSequences(int Index, byte[] value)
        {
            TElPKCS7Attributes Self = this;

            Self.SetRawAttributeSequence(Index, value);
        }

        /// <summary>
        /// The lists are freed only when Disposing is true. base.Dispose runs in finally, so it is
        /// reached even if freeing throws. FValues is cleared first, which drops the inner value
        /// lists.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            if (!em)
            {
                try
                {
                    if (Disposing)
                    {
                        object tempObject;
                        tempObject = FAttributes;
                        SBUtils.__Global.FreeAndNil(ref tempObject);
                        FAttributes = tempObject as ArrayList;

                        tempObject = FRawAttributeSequences;
                        SBUtils.__Global.FreeAndNil(ref tempObject);
                        FRawAttributeSequences = tempObject as ArrayList;
                        FValues.Clear();
                        tempObject = FValues;
                        SBUtils.__Global.FreeAndNil(ref tempObject);
                        FValues = tempObject as ArrayList;
                    }
                }
                finally
                {
                    base.Dispose(Disposing);
                }
            }
        }

        /// <summary>
        /// Removes the entry at Index from all three lists together; an index at or past Count
        /// returns false.
        /// </summary>
        public bool Remove(int Index)
        {
            if (Index < FAttributes.Count)
            {
                FAttributes.RemoveAt(Index);
                FRawAttributeSequences.RemoveAt(Index);
                FValues.RemoveAt(Index);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Appends rather than replaces: Dest grows by this collection's count, and the new slots
        /// receive clones of the OIDs, the raw sequences and each value. If Dest holds 2 entries
        /// and this collection 3, Dest ends with 5 and the copies sit at indices 2 to 4. A null
        /// Dest does nothing.
        /// </summary>
        public void Copy(TElPKCS7Attributes Dest)
        {
            TElPKCS7Attributes Self = this;
            int i, j;
            int tempCount;

            if (Dest != null)
            {
                tempCount = Dest.Count;
                // Growing through Count gives each new slot an empty value list, which the inner
                // loop then fills.
                Dest.Count = tempCount + FAttributes.Count;
                int stop34 = FAttributes.Count - 1;
                i = 0;
                if (i <= stop34) {
                    stop34++;
                    do {
                        Dest.FAttributes[tempCount + i] = SBUtils.__Global.CloneBuffer(FAttributes[i] as byte[]);
                        Dest.FRawAttributeSequences[tempCount + i] = SBUtils.__Global.CloneBuffer(FRawAttributeSequences[i] as byte[]);
                        int stop35 = Self.get_Values(i).Count - 1;
                        j = 0;
                        if (j <= stop35) {
                            stop35++;
                            do {
                                Dest.get_Values(tempCount + i).Add(SBUtils.__Global.CloneBuffer(Self.get_Values(i)[j] as byte[]));
                            j ++;
                            } while (j != stop35);
                        }
                    i ++;
                    } while (i != stop34);
                }
            }
        }

        /// <summary>
        /// Encodes the collection as a SET (49) of attribute sequences and passes Buffer and Size
        /// to the tree's SaveToBuffer, returning its result. The temporary tree is freed whether or
        /// not that call succeeds.
        /// </summary>
        public bool SaveToBuffer(ref byte[] Buffer, ref int Size)
        {
            bool result;
            SBASN1Tree.TElASN1ConstrainedTag Tag;
            Tag = new SBASN1Tree.TElASN1ConstrainedTag();
            try
            {
                SBPKCS7Utils.__Global.SaveAttributes(Tag, this, 49);
                result = Tag.SaveToBuffer(ref Buffer, ref Size);
                return result;
            }
            finally {
                object tempObject1;
                tempObject1 = Tag;
                SBUtils.__Global.FreeAndNil(ref tempObject1);
                Tag = tempObject1 as SBASN1Tree.TElASN1ConstrainedTag;
            }
        }

        /// <summary>
        /// Returns the index of the first attribute whose OID bytes equal Name, or -1 when none
        /// match or the collection is empty.
        /// </summary>
        public int FindAttribute(byte[] Name)
        {
            int i;
            int result = -1;
            int stop18 = FAttributes.Count - 1;
            i = 0;
            if (i <= stop18) {
                stop18++;
                do {
                    if (SBUtils.__Global.CompareContent(FAttributes[i] as byte[], Name))
                    {
                        result = i;
                        return result;
                    }
                i ++;
                } while (i != stop18);
            }
            return result;
        }

        /// <summary>
        /// Any entry whose cached raw sequence is null or empty is encoded first, using the
        /// SEQUENCE {OID, SET of values} layout that SaveAttributes uses, so every entry has a sort
        /// key. Entries that already have a cached sequence are sorted by it as stored, even if
        /// their OID or values have changed since it was built.
        /// </summary>
        public void SortLexicographically()
        {
            TElPKCS7Attributes Self = this;
            int i, j;
            SBASN1Tree.TElASN1ConstrainedTag ctag, ctag2;
            SBASN1Tree.TElASN1SimpleTag stag;
            byte[] Buff;
            int Idx;
            int seqLength;

            // With no entries there is nothing to sort, so QuickSort(0, -1) is never reached.
            if (Self.Count == 0)
                return;

            Buff = null;
            try
            {
                int stop31 = Self.Count - 1;
                i = 0;
                if (i <= stop31) {
                    stop31++;
                    do {
                        byte[] tempObject;

                        tempObject = Self.get_RawAttributeSequences(i);
                        if (tempObject != null)
                            seqLength = tempObject.Length;
                        else
                            seqLength = 0;

                        if (seqLength == 0)
                        {
                            ctag = new SBASN1Tree.TElASN1ConstrainedTag();
                            try
                            {
                                ctag.TagId = 48;
                                stag = ctag.GetField(ctag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                                stag.TagId = 6;
                                stag.Content = SBUtils.__Global.CloneBuffer(FAttributes[i] as byte[]);
                                ctag2 = ctag.GetField(ctag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
                                ctag2.TagId = 49;
                                int stop32 = Self.get_Values(i).Count - 1;
                                j = 0;
                                if (j <= stop32) {
                                    stop32++;
                                    do {
                                        stag = ctag2.GetField(ctag2.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                                        stag.WriteHeader = false;
                                        stag.Content = SBUtils.__Global.CloneBuffer(Self.get_Values(i)[j] as byte[]);
                                    j ++;
                                    } while (j != stop32);
                                }
                                // Two-pass save: the first call reports the needed length in Idx,
                                // the buffer is sized to it, the second call writes, and the final
                                // SetLength trims Buff to the written length.
                                Idx = 0;
                                ctag.SaveToBuffer(ref Buff, ref Idx);
                                SBUtils.__Global.SetLength(ref Buff, Idx);
                                ctag.SaveToBuffer(ref Buff, ref Idx);
                                SBUtils.__Global.SetLength(ref Buff, Idx);
                                Self.set_RawAttributeSequences(i, SBUtils.__Global.CloneBuffer(Buff));
                            }
                            finally
                            {
                                object tempObject1;

                                tempObject1 = ctag;
                                SBUtils.__Global.FreeAndNil(ref tempObject1);
                                ctag = tempObject1 as SBASN1Tree.TElASN1ConstrainedTag;
                            }
                        }
                    i ++;
                    } while (i != stop31);
                }
                Self.QuickSort(0, Self.Count - 1);
            }
            finally
            {
                Buff = null;
            }
        }
    }
}
