/*
 * Implements charsets whose conversions follow a TPlConversionTable loaded from embedded resources
 * and kept in a process-wide cache keyed by GetResID(). The parameterless constructor gets the
 * table through GetConversionTable and then builds the reverse Unicode-to-charset map with
 * GenerateBackTable. The NoInit constructor only looks the table up in the cache. ConvertToUCS
 * decodes by walking the table's pages one byte at a time, while ConvertFromUCS and CanConvert
 * read the ToSingleByte map that GenerateBackTable fills. FinalizeCharset removes the cached entry
 * and resets the instance to the empty table.
 */
using System;
using System.Collections;
using System.Resources;
using SBUtils;
namespace SBChSConvBase
{
    public partial class TPlTableCharset : TPlCharset
    {
        /// <summary>
        /// Table this instance converts with. __Global.cNilConvTable stands for no table, and the
        /// constructors and GenerateBackTable test for it with IsEqualConversionTables.
        /// </summary>
        private TPlConversionTable fTable;
        /// <summary>
        /// Returns the table for GetResID() from the process-wide cache and loads it from the
        /// embedded "MivaZo.ZalreNo.Unicode" resources on a miss. A missing resource throws;
        /// an empty resource gives the empty table, which is not cached, so every later call reads
        /// that resource again.
        /// </summary>
        protected TPlConversionTable GetConversionTableFromResource()
        {
            TPlConversionTable result = default(TPlConversionTable);
            TPlTableCharset _this = this;
            GetMetaClass().GetConversionTablesHashTable();
            System.Reflection.Assembly assm = default(System.Reflection.Assembly);
            ResourceManager man = (ResourceManager)null;
            System.IO.Stream stm = (System.IO.Stream)null;
            object tempobj = default(object);
            int idx = default(int);
            string key = "";
            key = _this.GetResID();
            // The first lookup runs without the lock, so the common cached case returns at once
            // without locking.
            idx = __Global.ConversionTablesHashTable.IndexOf((object)key);
            if (idx >= 0)
            {
                tempobj = (TPlConversionTable)__Global.ConversionTablesHashTable.get_Objects(idx);
            }
            else
            {
                tempobj = null;
            }
            if (tempobj != null)
            {
                return (TPlConversionTable)tempobj;
            }
            // The lookup is repeated under the lock because another thread may have added the same
            // key since the first check. Without this second check the table would be parsed and
            // added twice.
            lock (__Global.ConversionTablesHashTable)
            {
                {
                    idx = __Global.ConversionTablesHashTable.IndexOf((object)key);
                    if (idx >= 0)
                    {
                        tempobj = (TPlConversionTable)__Global.ConversionTablesHashTable.get_Objects(idx);
                    }
                    else
                    {
                        tempobj = null;
                    }
                    if (tempobj == null)
                    {
                        assm = System.Reflection.Assembly.GetExecutingAssembly();
                        man = new ResourceManager("MivaZo.ZalreNo.Unicode", assm);
                        try
                        {
                            // A lookup that throws and a non-stream result both end in the same
                            // "not defined" exception; the as-cast turns a non-stream result into
                            // null, which the check below catches.
                            stm = man.GetObject(key) as System.IO.Stream;
                        }
                        catch (Exception e_)
                        {

                            {
                                throw new Exception(string.Concat(new object[] { "Charset ID: \"", key, "\" not defined in resource" }), e_);
                            }
                        }

                        if (stm == null)
                        {
                            throw new Exception(string.Concat(new object[] { "Charset ID: \"", key, "\" not defined in resource" }));
                        }
                        stm.Position = 0L;
                        if (stm.Length == 0L)
                        {
                            return __Global.cNilConvTable;
                        }
                        // The parsed table is added only while the lock is held, so each key is
                        // stored at most once.
                        result = TPlTableCharset.MetaClass.Instance.MakeConversionTableFromStream(stm);
                        __Global.ConversionTablesHashTable.AddObject(key, result);
                        return result;
                    }
                    result = (TPlConversionTable)tempobj;
                }
            }

            return result;
        }
        /// <summary>
        /// Loads nothing from resources. It returns the cached table for GetResID(), or the empty
        /// table when the cache does not exist yet or has no entry for the key. A NoInit instance
        /// therefore gets a table only if a full instance of the same charset has already loaded
        /// it.
        /// </summary>
        protected TPlConversionTable GetConversionTableFromCache()
        {
            TPlTableCharset _this = this;
            int idx = default(int);
            string key = "";
            TPlConversionTable result = default(TPlConversionTable);
            if (__Global.ConversionTablesHashTable == null)
            {
                result = __Global.cNilConvTable;
                return result;
            }
            key = _this.GetResID();
            idx = __Global.ConversionTablesHashTable.IndexOf((object)key);
            if (idx >= 0)
            {
                result = (TPlConversionTable)__Global.ConversionTablesHashTable.get_Objects(idx);
            }
            else
            {
                result = __Global.cNilConvTable;
            }
            return result;
        }
        /// <summary>
        /// Removes this charset's cache entry under the same lock that loading uses, so the next
        /// full construction reads the resource again. This instance is left with the empty table,
        /// while other instances keep the table they already hold in their own field.
        /// </summary>
        protected internal override void FinalizeCharset()
        {
            TPlTableCharset _this = this;
            if (__Global.ConversionTablesHashTable == null)
            {
                return;
            }
            lock (__Global.ConversionTablesHashTable)
            {
                {
                    string key = _this.GetResID();
                    ((SBUtils.ArrayList)__Global.ConversionTablesHashTable).Remove((object)key);
                    fTable = __Global.cNilConvTable;
                }
            }

        }
        /// <summary>
        /// The default has no additional entries, and GenerateBackTable skips a zero-length array.
        /// Subclasses such as TPlASCII override this to return 3-byte records.
        /// </summary>
        protected internal virtual byte[] GetAdditionalFromUCS()
        {
            byte[] result = new byte[0];
            SBUtils.__Global.SetLength(ref result, 0);
            return result;
        }
        /// <summary>
        /// The metaclass gates resource loading. TPlTableCharset.MetaClass returns true, and any
        /// metaclass that returns false leaves the instance with the empty table.
        /// </summary>
        protected internal virtual TPlConversionTable GetConversionTable()
        {
            TPlTableCharset _this = this;
            if ((_this.GetMetaClass() as TPlTableCharset.MetaClass).AllowSerializationData())
            {
                return _this.GetConversionTableFromResource();
            }
            return __Global.cNilConvTable;
        }
        /// <summary>
        /// Builds fTable.ToSingleByte, the Unicode-to-charset map that ConvertFromUCS and
        /// CanConvert read, and sets BackItemsCount to one past the highest code point written. A
        /// single-page table gets one byte per code point, with 0 meaning unmapped. A multi-page
        /// table gets a pair per code point: the final page index and the final byte.
        /// </summary>
        protected internal unsafe void GenerateBackTable()
        {
            int j = 0;
            int k = 0;
            int i = 0;
            int l = 0;
            int n = 0;
            int m = 0;
            int c = 0;
            byte[] add = null;
            int addend = 0;
            int addi = 0;
            int addcount = 0;
            byte[] bytes = null;
            if (TPlTableCharset.MetaClass.Instance.IsEqualConversionTables(fTable, __Global.cNilConvTable))
            {
                return;
            }
            // Quick exit without the lock when the map already exists or there are no pages. The
            // same test is repeated after BackGeneratorLock is taken, so two threads cannot both
            // build the map.
            if (fTable.BackItemsCount != 0 || (fTable.Pages == null))
            {
                return;
            }
            __Global.BackGeneratorLock.Enter();
            try
            {
                if (fTable.BackItemsCount != 0 || (fTable.Pages == null))
                {
                    return;
                }
                // With fewer than two pages every character is a single byte: direct-mapped values
                // map to themselves and page 0 supplies the rest.
                if (fTable.PagesCount < 2)
                {
                    /*
				                 ________________________________________
				                |				BMP					 |
				                |_______________________________________|
				                | chars < fMaxDirectMapped|Pages[ 0]... |
				                |_________________________|______________|
				            */
                    SBUtils.__Global.SetLength(ref bytes, 1114112);
                    // Identity range: bytes[x] = x for x from 0 to MaxDirectMapped, so with
                    // MaxDirectMapped 127, bytes[65] is 65.
                    i = fTable.MaxDirectMapped;
                    l = 0;
                    if (l <= i)
                    {
                        i++;
                        do
                        {
                            bytes[l] = (byte)l;
                            l++;
                        } while (l != i);
                    }
                    // n tracks the highest code point written. It starts at MaxDirectMapped so
                    // that the identity range always fits in the copied map.
                    n = fTable.MaxDirectMapped;
                    if (fTable.PagesCount > 0)
                    {
                        {
                            TPlConversionPage pg = fTable.Pages[0];
                            m = pg.CharsHiIndex;
                            l = pg.CharsLoIndex;
                            if (l <= m)
                            {
                                m++;
                                do
                                {
                                    // A page stores each code point as a 16-bit value, ORed with
                                    // HiBytes shifted left 16 when HiBytes is present. For
                                    // example, Chars 0x0001 with HiBytes 0x02 gives 0x20001.
                                    j = pg.Chars[l - pg.CharsLoIndex];
                                    if (((pg.HiBytes != null) ? pg.HiBytes.Length : 0) > 0)
                                    {
                                        j |= pg.HiBytes[l - pg.CharsLoIndex] << 16;
                                    }
                                    // Entries equal to 65533 are left out of the reverse map. When
                                    // two bytes give the same code point, the later byte in the
                                    // loop overwrites the earlier one.
                                    if (j != 65533)
                                    {
                                        if (n < j)
                                        {
                                            n = j;
                                        }
                                        bytes[j] = (byte)l;
                                    }
                                    l++;
                                } while (l != m);
                            }
                        }
                    }
                    // Additional entries are 3-byte records: a code point in 2 bytes, low byte
                    // first, then the target byte. Example: AC 20 80 maps U+20AC to byte 0x80. Such an
                    // entry applies only above MaxDirectMapped and only where the slot is still 0.
                    add = GetAdditionalFromUCS();
                    addend = ((add != null) ? add.Length : 0);
                    if (addend > 0)
                    {
                        /* generation additional table */
                        l = 0;
                        addi = 0;
                        while (l < addend)
                        {
                            j = add[addi] + (add[addi + 1] << 8);
                            addi += 2;
                            i = add[addi];
                            addi++;
                            l += 3;
                            if (bytes[j] == 0)
                            {
                                if (j > fTable.MaxDirectMapped)
                                {
                                    if (n < j)
                                    {
                                        n = j;
                                    }
                                    bytes[j] = (byte)i;
                                }
                            }
                        }
                    }
                    // Adding one turns the highest index into a count. For example, if the highest
                    // mapped code point is 0x20AC, BackItemsCount becomes 0x20AD and ToSingleByte
                    // gets that many bytes.
                    n++;
                    fTable.BackItemsCount = (uint)n;
                    SBUtils.__Global.SetLength(ref fTable.ToSingleByte, n);
                    Array.Copy(bytes, 0, fTable.ToSingleByte, 0, n);
                }
                else
                {
                    /*
				            ________________________________________
				            |				BMP					 |
				            |_______________________________________|
				            | chars < fMaxDirectMapped| 2-Byte-Array |
				            |_________________________|______________|
				            first - page index
				            second - char
				        */
                    SBUtils.__Global.SetLength(ref bytes, 1114112);
                    // In the multi-page layout each code point owns two bytes, page index first
                    // and byte second, so direct-mapped values become page 0 and the value itself.
                    m = fTable.MaxDirectMapped;
                    l = 0;
                    if (l <= m)
                    {
                        m++;
                        do
                        {
                            k = l * 2;
                            bytes[k + 0] = (byte)0;
                            bytes[k + 1] = (byte)l;
                            l++;
                        } while (l != m);
                    }
                    n = fTable.MaxDirectMapped;
                    m = fTable.PagesCount - 1;
                    j = 0;
                    if (j <= m)
                    {
                        m++;
                        do
                        {
                            i = fTable.Pages[j].CharsHiIndex;
                            l = fTable.Pages[j].CharsLoIndex;
                            if (l <= i)
                            {
                                i++;
                                do
                                {
                                    // Bytes whose Prefixes bit is set lead to another page rather
                                    // than to a character, so they are skipped here.
                                    if ((object)fTable.Pages[j].Prefixes == (object)__Global.cNilPrefixes || (!fTable.Pages[j].Prefixes[l]))
                                    {
                                        TPlConversionPage pg = fTable.Pages[j];
                                        c = pg.Chars[l - pg.CharsLoIndex];
                                        if (((pg.HiBytes != null) ? pg.HiBytes.Length : 0) > 0)
                                        {
                                            c |= pg.HiBytes[l - pg.CharsLoIndex] << 16;
                                        }
                                        k = c * 2;
                                        // The first page and byte found for a code point are kept.
                                        // Slots in the direct range, slots already filled and the
                                        // value 65533 are never overwritten.
                                        if ((bytes[k + 0] == 0) && (bytes[k + 1] == 0) && (c > fTable.MaxDirectMapped) && (c != 65533))
                                        {
                                            if (n < c)
                                            {
                                                n = c;
                                            }
                                            // Only the last page and byte are stored.
                                            // ConvertFromUCS rebuilds the earlier bytes by
                                            // following PriorPageIndex and PriorPageChar back
                                            // through the pages.
                                            bytes[k + 0] = (byte)j;
                                            bytes[k + 1] = (byte)l;
                                        }
                                    }
                                    l++;
                                } while (l != i);
                            }
                            j++;
                        } while (j != m);
                    }
                    add = GetAdditionalFromUCS();
                    addend = ((add != null) ? add.Length : 0);
                    if (addend > 0)
                    {
                        /* generation additional table */
                        l = 0;
                        addcount = 0;
                        addi = 0;
                        while (true)
                        {
                            if (addcount >= addend)
                            {
                                break;
                            }
                            // Each record here starts with a 2-byte code point; the advance of
                            // three also skips the byte after it. The inner loop then reads bytes
                            // while walking the pages from page 0: a prefix byte moves to the page
                            // its Chars entry names, and a non-prefix byte in range ends the walk.
                            // A byte outside its page's range sets the code point to 65533, so the
                            // record is dropped.
                            j = (add[addi] + (add[addi + 1] << 8)) & 16777215;
                            addi += 3;
                            addcount += 3;
                            i = 0;
                            while (addi < ((add != null) ? add.Length : 0))
                            {
                                l = add[addi];
                                addi++;
                                addcount++;
                                TPlConversionPage pg = fTable.Pages[i];
                                if ((pg.CharsLoIndex <= l) && (l <= pg.CharsHiIndex))
                                {
                                    if ((object)pg.Prefixes == (object)__Global.cNilPrefixes || (!pg.Prefixes[l]))
                                    {
                                        break;
                                    }
                                    i = pg.Chars[l - pg.CharsLoIndex];
                                }
                                else
                                {
                                    j = 65533;
                                }
                            }
                            addi++;
                            addcount++;
                            // Unlike the page loop above, these additional entries overwrite
                            // whatever the slot already held.
                            if (j != 65533)
                            {
                                if (n < j)
                                {
                                    n = j;
                                }
                                k = j * 2;
                                bytes[k + 0] = (byte)i;
                                bytes[k + 1] = (byte)l;
                            }
                        }
                    }
                    n++;
                    fTable.BackItemsCount = (uint)n;
                    n *= 2 * sizeof(TPlUCSToMultiByteItem);
                    SBUtils.__Global.SetLength(ref fTable.ToSingleByte, n);
                    Array.Copy(bytes, 0, fTable.ToSingleByte, 0, n);
                }
                return;
            }
            finally
            {
                // The lock is released in finally, so an exception during the build does not block
                // later callers.
                __Global.BackGeneratorLock.Leave();
            }

        }
        /// <summary>
        /// Returns at once if fTable no longer equals the empty table when this body runs.
        /// Otherwise it loads the table and, where needed, builds its reverse map.
        /// </summary>
        public TPlTableCharset() : base()
        {
            TPlTableCharset _this = this;
            if (!TPlTableCharset.MetaClass.Instance.IsEqualConversionTables(fTable, __Global.cNilConvTable))
            {
                return;
            }
            fTable = _this.GetConversionTable();
            if (TPlTableCharset.MetaClass.Instance.IsEqualConversionTables(fTable, __Global.cNilConvTable))
            {
                return;
            }
            // A table without pages keeps BackItemsCount at 0. ConvertFromUCS then handles only
            // the direct range and returns -1 for everything else.
            if (fTable.BackItemsCount == 0 && (fTable.Pages != null))
            {
                _this.GenerateBackTable();
            }
        }
        /// <summary>
        /// NoInit instances skip resource loading and back-map generation. With NoInit false they
        /// take whatever the cache holds; with NoInit true fTable is not set here.
        /// </summary>
        public TPlTableCharset(bool NoInit) : base(NoInit)
        {
            TPlTableCharset _this = this;
            if (!NoInit)
            {
                fTable = _this.GetConversionTableFromCache();
            }
        }
        /// <summary>
        /// A code point up to MaxDirectMapped is convertible when adding fShift keeps the byte
        /// within 0..255. Above that, it must be below BackItemsCount and have a non-zero
        /// ToSingleByte entry, checking either byte of the pair for multi-page tables. For example,
        /// with fShift 0 and MaxDirectMapped 127, 'A' (65) is convertible.
        /// </summary>
        public override bool CanConvert(uint Char)
        {
            return (((Char < fTable.BackItemsCount) || (Char <= fTable.MaxDirectMapped)) && ((Char > fTable.MaxDirectMapped) ? ((fTable.PagesCount < 2) ? (fTable.ToSingleByte[(int)Char] != 0) : (fTable.ToSingleByte[(int)(Char * 2 + 0)] > 0) || (fTable.ToSingleByte[(int)(Char * 2 + 1)] > 0)) : fShift + (int)Char >= 0 && fShift + (int)Char <= 255));
        }
        /// <summary>
        /// Writes the encoded bytes to Buffer and returns how many were written, or -1 when Char
        /// has no mapping. Zero and values below MaxDirectMapped are written as Char plus fShift;
        /// larger values go through ToSingleByte.
        /// </summary>
        public override int ConvertFromUCS(uint Char)
        {
            TPlTableCharset _this = this;
            byte[] mbc = new byte[1];
            byte pageid = 0;
            byte[] mbcs = new byte[32];
            System.Int32 result = 0;
            if (Char == 0 || Char < fTable.MaxDirectMapped)
            {
                result = 1;
                mbc[0] = (byte)(fShift + unchecked((int)Char));
                _this.Buffer.Put(mbc, 0, 1);
            }
            else if (Char < fTable.BackItemsCount)
            {
                result = -1;
                if (fTable.PagesCount < 2)
                {
                    mbc[0] = fTable.ToSingleByte[(int)Char];
                    if (mbc[0] > 0)
                    {
                        result = 1;
                        mbc[0] = (byte)(mbc[0] + fShift);
                        _this.Buffer.Put(mbc, 0, 1);
                    }
                }
                else
                {
                    pageid = fTable.ToSingleByte[(int)(Char * 2 + 0)];
                    mbc[0] = fTable.ToSingleByte[(int)(Char * 2 + 1)];
                    result = 0;
                    // Walks back from the final page and byte through PriorPageChar and
                    // PriorPageIndex until both are 0. It fills mbcs from the end, so the lead
                    // byte comes out first. For example, if the final byte is 0x40 on a page whose
                    // prior byte is 0xA1 on page 0, and page 0's prior fields are 0, the output is
                    // A1 40.
                    while (!((pageid <= 0) && (mbc[0] <= 0)))
                    {
                        result++;
                        mbcs[32 - result] = (byte)(mbc[0] + fShift);
                        TPlConversionPage pg = fTable.Pages[pageid];
                        mbc[0] = pg.PriorPageChar;
                        pageid = pg.PriorPageIndex;
                    }
                    result = (result > 0) ? result : -1;
                    if (result > 0)
                    {
                        _this.Buffer.Put(mbcs, 32 - result, result);
                    }
                }
            }
            else
            {
                result = -1;
            }
            return result;
        }
        /// <summary>
        /// Reads bytes through Buffer until one maps to a character, then returns the number of
        /// bytes consumed and sets Char. When nothing maps, Char is 65533, the bytes are handed
        /// back with ReturnBytes and the return value is 0.
        /// </summary>
        public override int ConvertToUCS(System.IO.Stream Stream, out uint Char)
        {
            TPlTableCharset _this = this;
            int b = default(int);
            int bs = default(int);
            TSBBoolean gotbyte = default(TSBBoolean);
            int pageid = 0;
            Char = 65533;
            pageid = 0;
            bs = 0;
            gotbyte = false;
            for (; ; )
            {
                b = _this.Buffer.GetByte(Stream, ref gotbyte);
                if (!(bool)gotbyte)
                {
                    break;
                }
                bs++;
                // A byte below fShift cannot belong to this charset and ends the read unmapped.
                if (b >= fShift)
                {
                    b -= fShift;
                }
                else
                {
                    break;
                }
                // Only a first byte can be direct-mapped. Once a prefix byte has moved to another
                // page, small byte values are looked up in that page.
                if ((pageid <= 0) && (b <= fTable.MaxDirectMapped))
                {
                    {
                        Char = (uint)b;
                        break;
                    }
                }
                if (fTable.PagesCount > 0)
                {
                    TPlConversionPage pg = fTable.Pages[pageid];
                    if ((pg.CharsLoIndex <= b) && (b <= pg.CharsHiIndex))
                    {
                        if ((object)pg.Prefixes == (object)__Global.cNilPrefixes || (!pg.Prefixes[b]))
                        {
                            b -= pg.CharsLoIndex;
                            Char = pg.Chars[b];
                            if (((pg.HiBytes != null) ? pg.HiBytes.Length : 0) > 0)
                            {
                                Char |= (uint)(pg.HiBytes[b] << 16);
                            }
                            {
                                break;
                            }
                        }
                        // For a prefix byte, the Chars entry is the index of the next page, and
                        // the loop reads another byte.
                        pageid = pg.Chars[(int)(b - pg.CharsLoIndex)];
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }
            if (Char == 65533)
            {
                _this.Buffer.ReturnBytes(bs);
                bs = 0;
            }
            if (!(bool)gotbyte)
            {
                Char = 65533;
                bs = 0;
            }
            return bs;
        }
        public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
        {
            return TPlTableCharset.MetaClass.instance;
        }
        /// <summary>
        /// These static wrappers always forward to the TPlTableCharset.MetaClass singleton, not to
        /// a subclass metaclass.
        /// </summary>
        protected internal static bool IsEqualConversionTables(TPlConversionTable Tab1, TPlConversionTable Tab2)
        {
            return TPlTableCharset.MetaClass.instance.IsEqualConversionTables(Tab1, Tab2);
        }
        protected internal static TPlConversionTable MakeConversionTableFromStream(System.IO.Stream Stream)
        {
            return TPlTableCharset.MetaClass.instance.MakeConversionTableFromStream(Stream);
        }
        protected internal static bool AllowSerializationData()
        {
            return TPlTableCharset.MetaClass.instance.AllowSerializationData();
        }
    }
}
