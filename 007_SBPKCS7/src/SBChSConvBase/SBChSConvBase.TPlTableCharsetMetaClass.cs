/*
 * Supplies the metaclass for table charsets: a singleton that creates TPlTableCharset instances
 * through three @new overloads, compares conversion tables and parses a conversion table from a
 * resource stream. GetConversionTableFromResource calls the parser on a cache miss. The charset
 * constructors and GenerateBackTable use the comparison to detect the empty table.
 */
using System;
using SBUtils;
namespace SBChSConvBase
{
    public partial class TPlTableCharset
    {
        public class MetaClass : TPlCharset.MetaClass
        {
            protected internal MetaClass() : base()
            {
            }
            public static TPlTableCharset.MetaClass Instance
            {
                get
                {
                    return TPlTableCharset.MetaClass.instance;
                }
            }
            internal static readonly TPlTableCharset.MetaClass instance = new TPlTableCharset.MetaClass();
            public override Type ActualType
            {
                get
                {
                    return typeof(TPlTableCharset);
                }
            }
            public override object @new(Boolean NoInit)
            {
                return new TPlTableCharset(NoInit);
            }
            public override object @new(int Shift)
            {
                return new TPlTableCharset(Shift);
            }
            public override object @new()
            {
                return new TPlTableCharset();
            }
            /// <summary>
            /// Two tables are equal when their scalar fields match and Pages and ToSingleByte are
            /// the same array objects; contents are not compared. This is how callers recognise
            /// __Global.cNilConvTable.
            /// </summary>
            protected internal bool IsEqualConversionTables(TPlConversionTable Tab1, TPlConversionTable Tab2)
            {
                System.Boolean result = default(System.Boolean);
                result = ((Tab1.MaxDirectMapped == Tab2.MaxDirectMapped) && (Tab1.PagesCount == Tab2.PagesCount) && ((object)Tab1.Pages == (object)Tab2.Pages) && (Tab1.BackItemsCount == Tab2.BackItemsCount) && ((object)Tab1.ToSingleByte == (object)Tab2.ToSingleByte));
                return result;
            }
            /// <summary>
            /// Stream layout: a flag byte, where 0 gives the empty table, then 12 header bytes
            /// whose first eight hold MaxDirectMapped and PagesCount. Each page then has a 4-byte
            /// count followed by that many 16-bit little-endian chars, and a 4-byte count followed
            /// by that many HiBytes. Next comes a flag byte, followed by 32 prefix bytes when the
            /// flag is non-zero. Each page ends with four bytes: CharsLoIndex, CharsHiIndex,
            /// PriorPageIndex and PriorPageChar.
            /// </summary>
            protected internal TPlConversionTable MakeConversionTableFromStream(System.IO.Stream Stream)
            {
                TPlConversionTable result = default(TPlConversionTable);
                TPlTableCharset.MetaClass _this = this;
                byte id = 0;
                System.Int32 chind = 0;
                System.Int32 pi = 0;
                System.Int32 chr = 0;
                System.Int32 pos = 0;
                System.UInt16 chv = 0;
                byte[] data = default(byte[]);
                Stream.Position = 0;
                id = (byte)Stream.ReadByte();
                if (id == 0)
                {
                    result = __Global.cNilConvTable;
                }
                else
                {
                    // Twelve header bytes are consumed, but only offsets 0 and 4 are read.
                    SBUtils.__Global.SetLength(ref data, 4);
                    SBUtils.__Global.SetLength(ref data, 4 + 8);
                    Stream.Read(data, 0, data.Length);
                    id = 0;
                    result.MaxDirectMapped = _this.IntegerFromBytes(data, id);
                    id += 4;
                    result.PagesCount = _this.IntegerFromBytes(data, id);
                    // BackItemsCount starts at 0, so the parameterless charset constructor calls
                    // GenerateBackTable for any parsed table that has pages.
                    result.BackItemsCount = 0;
                    result.ToSingleByte = null;
                    if (result.PagesCount > 0)
                    {
                        result.Pages = new TPlConversionPage[result.PagesCount];
                        pi = result.PagesCount - 1;
                        chind = 0;
                        if (chind <= pi)
                        {
                            pi++;
                            do
                            {
                                Stream.Read(data, 0, 4);
                                chr = _this.IntegerFromBytes(data, 0);
                                if (chr > 0)
                                {
                                    result.Pages[chind].Chars = null;
                                    SBUtils.__Global.SetLength(ref result.Pages[chind].Chars, chr);
                                    // The buffer is regrown to fit the chars but kept at least 4
                                    // bytes, because the same buffer is reused for the 4-byte
                                    // counts that follow.
                                    SBUtils.__Global.SetLength(ref data, Math.Max(chr * 2, 4));
                                    Stream.Read(data, 0, chr * 2);
                                    int L = chr; int m = L - 1; chr = 0; if (chr <= m) { m++; do
                                            {
                                                pos = chr * 2;
                                                chv = (System.UInt16)(data[pos] | (data[pos + 1] << 8));
                                                result.Pages[chind].Chars[chr] = chv;
                                                chr++;
                                            } while (chr != m); }
                                }
                                Stream.Read(data, 0, 4);
                                chr = _this.IntegerFromBytes(data, 0);
                                if (chr <= 0)
                                {
                                    // Readers check the length of HiBytes before use, so a page
                                    // without high bytes decodes as plain 16-bit values.
                                    result.Pages[chind].HiBytes = __Global.cNilHiBytes;
                                }
                                if (chr > 0)
                                {
                                    SBUtils.__Global.SetLength(ref result.Pages[chind].HiBytes, chr);
                                    Stream.Read(result.Pages[chind].HiBytes, 0, chr);
                                }
                                id = (byte)Stream.ReadByte();
                                if (id == 0)
                                {
                                    result.Pages[chind].Prefixes = __Global.cNilPrefixes;
                                }
                                else
                                {
                                    // Thirty-two bytes give one bit for each of the 256 byte
                                    // values that Prefixes is indexed by. The replacement data
                                    // array is still large enough for the 4-byte read that
                                    // follows.
                                    id = 32;
                                    data = new byte[id];
                                    Stream.Read(data, 0, id);
                                    result.Pages[chind].Prefixes = new System.Collections.BitArray(data);
                                }
                                Stream.Read(data, 0, 4);
                                // PriorPageIndex and PriorPageChar are the links ConvertFromUCS
                                // follows back through the pages to rebuild prefix bytes.
                                result.Pages[chind].CharsLoIndex = data[0];
                                result.Pages[chind].CharsHiIndex = data[1];
                                result.Pages[chind].PriorPageIndex = data[2];
                                result.Pages[chind].PriorPageChar = data[3];
                                chind++;
                            } while (chind != pi);
                        }
                        if (result.BackItemsCount > 0)
                        {
                            Stream.Read(data, 0, 4);
                            chr = _this.IntegerFromBytes(data, 0);
                            if (chr > 0)
                            {
                                SBUtils.__Global.SetLength(ref result.ToSingleByte, chr);
                                Stream.Read(result.ToSingleByte, 0, chr);
                            }
                        }
                    }
                }
                return result;
            }
            /// <summary>
            /// Returning true lets GetConversionTable read the resource for any charset whose
            /// metaclass inherits this method without overriding it.
            /// </summary>
            protected internal override bool AllowSerializationData()
            {
                return true;
            }
        }
    }
}
