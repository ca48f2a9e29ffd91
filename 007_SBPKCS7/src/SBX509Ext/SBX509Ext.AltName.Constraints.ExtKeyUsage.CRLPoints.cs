/*
 * Models several X.509 certificate extensions (alternative names, basic constraints, name
 * constraints, policy constraints, extended key usage and CRL distribution points), plus item
 * classes for name constraints, distribution points and access descriptions. Each extension class
 * overrides Clear, GetOID, SetOID and SetValue from TElCustomExtension. SetValue first hands the
 * raw bytes to the base class, then parses them into a TElASN1ConstrainedTag. It requires exactly
 * one top-level SEQUENCE, walks the optional context-tagged children with an advancing position,
 * fills typed fields, and calls RaiseInvalidExtensionError when the shape is wrong. The parse tree
 * is freed in a finally block whatever the outcome, and item classes own their nested general-name
 * objects and free them in Dispose.
 */
using System;
using SBConstants;
using SBX509;
using SBASN1;
using SBASN1Tree;
using SBUtils;
using SBAlgorithmIdentifier;

namespace SBX509Ext
{
    /// <summary>
    ///  Alternative name extension.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class TElAlternativeNameExtension : TElCustomExtension
    {
        /// <summary>
        /// The general names that SetValue loads into and that GetValue encodes when no raw value
        /// is stored. The constructor creates the object, Clear replaces it and Dispose frees it.
        /// </summary>
        protected internal TElGeneralNames FContent;
        /// <summary>
        ///  Issuer alternative name.
        /// </summary>
        protected internal bool FIssuerAltName;

        /// <summary>
        /// Assigns a fresh empty list instead of emptying the old one. A reference a caller got
        /// from Content before Clear no longer reflects this extension afterwards.
        /// </summary>
        protected internal override void Clear()
        {
            FContent = new TElGeneralNames ();
        }

        protected internal override byte[] GetOID()
        {
            // A nonempty OID stored through SetOID wins. A null or zero-length FOID falls through
            // to the constructor flag.
            if (FOID != null && FOID.Length > 0)
                return FOID;
            if (FIssuerAltName)
                return __Global.SB_CERT_OID_ISSUER_ALTERNATIVE_NAME;
            else
                return __Global.SB_CERT_OID_SUBJECT_ALTERNATIVE_NAME;
        }

        protected internal override void SetOID(byte[] Value)
        {
            // Only the subject or issuer alternative-name OID is stored. Any other value is
            // ignored without error and FOID keeps its previous content.
            if (SBUtils.__Global.CompareContent(Value, __Global.SB_CERT_OID_SUBJECT_ALTERNATIVE_NAME) || 
                SBUtils.__Global.CompareContent(Value, __Global.SB_CERT_OID_ISSUER_ALTERNATIVE_NAME))
                FOID = Value;
        }

        protected internal override void SetValue(byte[] Value)
        {
            // The base call runs before any check below, so it receives the raw bytes even when
            // parsing then raises an invalid-extension error.
            base.SetValue(Value);

            TElASN1ConstrainedTag tag = new TElASN1ConstrainedTag();
            try
            {
                // LoadFromBuffer returning false, more than one top-level element, or a first
                // element that is not a SEQUENCE (tag 0x30) all end in RaiseInvalidExtensionError.
                // A good SEQUENCE is handed to FContent.LoadFromTag as a whole.
                if (tag.LoadFromBuffer(Value))
                {
                    if ((tag.Count == 1) && tag.GetField(0).CheckType(0x30, true))
                        FContent.LoadFromTag(tag.GetField(0) as TElASN1ConstrainedTag, false);
                    else
                        RaiseInvalidExtensionError ();
                }
                else
                    RaiseInvalidExtensionError ();
            }
            finally
            {
                // FreeAndNil takes an object by ref, so the tag goes through a local variable.
                // Being in finally, the parse tree is freed whether parsing succeeded or raised.
                object tagObj = tag;
                SBUtils.__Global.FreeAndNil(ref tagObj);
            }
        }

        protected internal override byte[] GetValue()
        {
            int valSize;
            // A null FValue is treated as length 0, so null and empty both lead to encoding from
            // FContent.
            if (FValue != null)
                valSize = FValue.Length;
            else
                valSize = 0;

            // A nonempty stored value is returned as is, without encoding FContent again.
            if (valSize > 0)
                return FValue;
            else
            {
                TElASN1ConstrainedTag tag = new TElASN1ConstrainedTag();
                try
                {
                    byte[] Result = null;
                    int tempSize = 0;
                    // The general names are written into a new tag, and the tag is then serialized
                    // into a byte array.
                    FContent.SaveToTag(tag);
                    // Result starts null with tempSize 0. The tempSize left by this first call
                    // sizes the buffer, the second call writes into that buffer, and the final
                    // SetLength trims Result to the size the second call reports.
                    tag.SaveToBuffer(ref Result, ref tempSize);
                    SBUtils.__Global.SetLength(ref Result, tempSize);
                    tag.SaveToBuffer(ref Result, ref tempSize);
                    SBUtils.__Global.SetLength(ref Result, tempSize);

                    // The returned array is a new buffer built on this call; the finally block
                    // still frees the tag after the return value is computed.
                    return Result;
                }
                finally
                {
                    object tagObj = tag;
                    SBUtils.__Global.FreeAndNil(ref tagObj);
                }
            }
        }

        /// <summary>
        /// Managed cleanup runs only when Disposing is true. base.Dispose sits in finally so it
        /// still runs if freeing FContent throws.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            if (!em) 
            {
              try
              {
                  if (Disposing)
                  {
                      // The field is copied to a local for FreeAndNil and written back, so
                      // FContent ends up holding whatever the call left in the local.
                      object contentObj = FContent;
                      SBUtils.__Global.FreeAndNil(ref contentObj);
                      FContent = contentObj as TElGeneralNames;
                  }
              }
              finally
              {
                  base.Dispose(Disposing);
              }
            }
        }

        /// <summary>
        /// The flag picks the subject or issuer OID. FContent is created here, so Content can be
        /// filled right after construction.
        /// </summary>
        public TElAlternativeNameExtension(bool IssuerAltName)
            : base()
        {
            FContent = new TElGeneralNames ();
            FIssuerAltName = IssuerAltName;
        }

        /// <summary>
        /// Returns the live list, not a copy. Edits through it change what GetValue encodes
        /// whenever no raw value is stored.
        /// </summary>
        public TElGeneralNames Content
        {
            get {
                return FContent;
            }
        }
    }

    /// <summary>
    ///  Basic constraints extension.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class TElBasicConstraintsExtension : TElCustomExtension
    {
        /// <summary>
        ///  CA flag.
        /// </summary>
        protected internal bool FCA;
        /// <summary>
        ///  Path length constraint.
        /// </summary>
        protected internal int FPathLenConstraint;

        /// <summary>
        /// Resets both fields to zero. An absent path length therefore reads as 0 after Clear but
        /// as -1 after SetValue.
        /// </summary>
        protected internal override void Clear()
        {
            FCA = false;
            FPathLenConstraint = 0;
        }

        /// <summary>
        /// The OID is a fixed constant, whatever was passed to SetOID.
        /// </summary>
        protected internal override byte[] GetOID()
        {
            return __Global.SB_CERT_OID_BASIC_CONSTRAINTS;
        }

        /// <summary>
        /// Ignores its argument, so this extension's OID cannot be changed.
        /// </summary>
        protected internal override void SetOID(byte[] Value)
        {
        }

        protected internal override void SetValue(byte[] Value)
        {
            base.SetValue(Value);

            // Both fields are reset before parsing, so values from an earlier load do not survive
            // a decode that stops partway.
            FCA = false;
            FPathLenConstraint = 0;
            TElASN1ConstrainedTag tag = new TElASN1ConstrainedTag();
            try
            {
                if (tag.LoadFromBuffer(Value))
                {
                    if ((tag.Count == 1) && tag.GetField(0).CheckType(0x30, true))
                    {
                        // pos marks the next unread child. The BOOLEAN is optional, so pos
                        // advances only when it is present, and the INTEGER check then looks at
                        // index 0 or 1.
                        int pos = 0;
                        byte[] content;
                        // A BOOLEAN (tag 0x01) at pos is read as the CA flag. Otherwise CA stays
                        // false and pos stays 0.
                        if (((tag.GetField(0) as TElASN1ConstrainedTag).Count > pos) && (tag.GetField(0) as TElASN1ConstrainedTag).GetField(pos).CheckType(0x01, false))
                        {
                            content = ((tag.GetField(0) as TElASN1ConstrainedTag).GetField(pos) as TElASN1SimpleTag).Content;
                            int contentLength;
                            if (content != null)
                                contentLength = content.Length;
                            else
                                contentLength = 0;
                            // Only a first byte of 0xFF counts as true. For example {0xFF} gives
                            // true, while {0x00}, {0x01} and empty content give false.
                            FCA = contentLength > 0 && content[0] == 0xff;
                            pos++;
                        }
                        else
                            FCA = false;

                        // An INTEGER (tag 0x02) at pos becomes the path length. When no INTEGER is
                        // there, the value becomes -1.
                        if (((tag.GetField(0) as TElASN1ConstrainedTag).Count > pos) && (tag.GetField(0) as TElASN1ConstrainedTag).GetField(pos).CheckType(0x02, false))
                        {
                            content = ((tag.GetField(0) as TElASN1ConstrainedTag).GetField(pos) as TElASN1SimpleTag).Content;
                            FPathLenConstraint = 0;
                            int contentLen;
                            if (content != null)
                                contentLen = content.Length;
                            else
                                contentLen = 0;
                            // Bytes are read from the end, each shifted left by 8 more bits, which
                            // builds a big-endian number. For {0x01, 0x00}: content[1]=0x00
                            // shifted by 0, then content[0]=0x01 shifted by 8, giving 256.
                            int byteIdx;
                            byteIdx = contentLen;
                            int shiftIdx;
                            shiftIdx = 0;
                            // At most the last four bytes are used and any earlier bytes are
                            // ignored. For example {0x01, 0x00, 0x00, 0x00, 0x05} yields 5. Empty
                            // content skips the loop and leaves 0.
                            while ((byteIdx > 0) && (shiftIdx < 4)) {
                                FPathLenConstraint |= content[byteIdx-1] << (shiftIdx*8);
                                byteIdx--;
                                shiftIdx++;
                            }
                        }
                        else
                            FPathLenConstraint = -1;
                    }
                    else
                        this.RaiseInvalidExtensionError();
                }
                else
                    this.RaiseInvalidExtensionError();
            }
            finally
            {
                object tagObj = tag;
                SBUtils.__Global.FreeAndNil(ref tagObj);
            }
        }

        /// <summary>
        /// Fields start at false and 0 until SetValue or the property setters change them.
        /// </summary>
        public TElBasicConstraintsExtension()
            : base()
        {
        }

        /// <summary>
        /// A plain setter with no check. It changes only the in-memory field, not any stored raw
        /// value.
        /// </summary>
        public bool CA
        {
            get {
                return FCA;
            }
            set {
                FCA = value;
            }
        }

        /// <summary>
        /// Accepts any int, including -1 and other negatives, without validation.
        /// </summary>
        public int PathLenConstraint
        {
            get {
                return FPathLenConstraint;
            }
            set {
                FPathLenConstraint = value;
            }
        }
    }

    /// <summary>
    /// Holds one name-constraint subtree: a base general name and the minimum and maximum integers
    /// read by LoadList of TElNameConstraintsExtension.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class TElNameConstraint : TSBDisposableBase
    {
        /// <summary>
        /// Created by the constructor and freed in Dispose. LoadList fills it in place instead of
        /// replacing it.
        /// </summary>
        protected internal TElGeneralName FBase;
        /// <summary>
        /// LoadList writes 0 here when the [0] minimum field is absent.
        /// </summary>
        protected internal int FMinimum;
        /// <summary>
        /// LoadList writes this only when the [1] field is present. Otherwise a fresh entry keeps
        /// the default 0.
        /// </summary>
        protected internal int FMaximum;

        /// <summary>
        /// Frees the owned base name only when Disposing is true, then always calls base.Dispose.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            if (!em) 
            {
              try
              {
                  if (Disposing)
                  {
                      object baseObj = FBase;
                      SBUtils.__Global.FreeAndNil(ref baseObj);
                      FBase = baseObj as TElGeneralName;
                  }
              }
              finally
              {
                  base.Dispose(Disposing);
              }
            }
        }

        public TElNameConstraint()
        {
            FBase = new TElGeneralName();
        }

        /// <summary>
        /// Read-only reference to the owned name. The object itself can be edited, and it is freed
        /// together with this constraint.
        /// </summary>
        public TElGeneralName Base
        {
            get {
                return FBase;
            }
        }

        public int Minimum
        {
            get {
                return FMinimum;
            }
            set {
                FMinimum = value;
            }
        }

        public int Maximum
        {
            get {
                return FMaximum;
            }
            set {
                FMaximum = value;
            }
        }
    }

    /// <summary>
    /// Keeps two lists of TElNameConstraint, permitted and excluded subtrees, filled from the [0]
    /// and [1] parts of the extension value or resized through the count properties.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class TElNameConstraintsExtension : TElCustomExtension
    {
        /// <summary>
        /// Items are TElNameConstraint objects added by LoadList or by SetPermittedCount.
        /// </summary>
        protected internal ArrayList FPermittedList;
        protected internal ArrayList FExcludedList;

        /// <summary>
        /// Delegates to ClearList, which empties both lists.
        /// </summary>
        protected internal override void Clear()
        {
            this.ClearList();
        }

        protected internal void ClearList()
        {
            // ArrayList.Clear only drops the references; this method does not dispose the removed
            // TElNameConstraint objects.
            FPermittedList.Clear();
            FExcludedList.Clear();
        }

        protected internal int GetPermittedCount()
        {
            return FPermittedList.Count;
        }

        protected internal int GetExcludedCount()
        {
            return FExcludedList.Count;
        }

        /// <summary>
        /// Shrinking drops the tail and growing appends new empty constraints. For example, with 3
        /// items, a value of 1 removes 2 items starting at index 1, and a value of 5 adds 2. A
        /// negative value reaches RemoveRange with a negative index, which ArrayList rejects with
        /// ArgumentOutOfRangeException.
        /// </summary>
        protected internal void SetPermittedCount(int Value)
        {
            if (Value < FPermittedList.Count)
                FPermittedList.RemoveRange(Value, FPermittedList.Count-Value);
            else
            {
                while (FPermittedList.Count < Value)
                    FPermittedList.Add(new TElNameConstraint ());
            }
        }

        /// <summary>
        /// Same resize rule as SetPermittedCount, applied to the excluded list.
        /// </summary>
        protected internal void SetExcludedCount(int Value)
        {
            if (Value < FExcludedList.Count)
                FExcludedList.RemoveRange(Value, FExcludedList.Count-Value);
            else
            {
                while (FExcludedList.Count < Value)
                    FExcludedList.Add(new TElNameConstraint ());
            }
        }

        protected internal override byte[] GetOID()
        {
            return __Global.SB_CERT_OID_NAME_CONSTRAINTS;
        }

        protected internal override void SetOID(byte[] Value)
        {
        }

        /// <summary>
        /// Parsed subtrees are appended by LoadList, so entries already in the lists stay ahead of
        /// the new ones unless Clear ran first.
        /// </summary>
        protected internal override void SetValue(byte[] Value)
        {
            base.SetValue(Value);

            TElASN1ConstrainedTag tag = new TElASN1ConstrainedTag();
            try
            {
                if (tag.LoadFromBuffer(Value))
                {
                    if ((tag.Count == 1) && tag.GetField(0).CheckType(0x30, true))
                    {
                        TElASN1ConstrainedTag seqTag;
						int pos;
                        seqTag = (tag.GetField(0) as TElASN1ConstrainedTag);

                        pos = 0;

                        // Permitted subtrees come in a constructed [0] (0xA0). pos moves past it
                        // only when present, so the excluded check looks at index 0 or 1.
                        if ((pos < seqTag.Count) && seqTag.GetField(pos).CheckType(0xA0, true))
                        {
                            LoadList(seqTag.GetField(pos) as TElASN1ConstrainedTag, FPermittedList);
                            pos++;
                        }

                        // Excluded subtrees come in a constructed [1] (0xA1). Children of other
                        // types, or a [1] placed before [0], are skipped without error.
                        if ((pos < seqTag.Count) && seqTag.GetField(pos).CheckType(0xA1, true))
                            LoadList(seqTag.GetField(pos) as TElASN1ConstrainedTag, FExcludedList);
                    }
                    else
                        this.RaiseInvalidExtensionError();
                }
                else
                    this.RaiseInvalidExtensionError();
            }
            finally
            {
                object tagObj = tag;
                SBUtils.__Global.FreeAndNil(ref tagObj);
            }
        }

        /// <summary>
        /// Lists are emptied before being freed, so the list objects are freed with no entries left
        /// in them.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            if (!em) 
            {
              try
              {
                  if (Disposing)
                  {
                      ClearList();
                      object listObj = FPermittedList;
                      SBUtils.__Global.FreeAndNil(ref listObj);
                      FPermittedList = listObj as ArrayList;
                      listObj = FExcludedList;
                      SBUtils.__Global.FreeAndNil(ref listObj);
                      FExcludedList = listObj as ArrayList;
                  }
              }
              finally
              {
                  base.Dispose(Disposing);
              }
            }
        }

        /// <summary>
        /// Plain ArrayList indexing, so an index out of range throws ArgumentOutOfRangeException
        /// instead of the library's certificate error.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public TElNameConstraint GetPermittedSubtrees(int Index)
        {
            return (FPermittedList[Index]) as TElNameConstraint;
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public TElNameConstraint GetExcludedSubtrees(int Index)
        {
            return (FExcludedList[Index]) as TElNameConstraint;
        }

        public TElNameConstraintsExtension()
            : base()
        {
            FPermittedList = new ArrayList ();
            FExcludedList = new ArrayList ();
        }

        /// <summary>
        /// RemoveAt shifts later entries down by one. The removed constraint is not disposed here.
        /// </summary>
        public void RemovePermitted(int Index)
        {
            FPermittedList.RemoveAt(Index);
        }

        public void RemoveExcluded(int Index)
        {
            FExcludedList.RemoveAt(Index);
        }


        /// <summary>
        /// C# allows only one indexer with an int parameter, so this one serves the permitted list
        /// and excluded entries are reached through get_ExcludedSubtrees.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("PermittedSubtrees")]
        public TElNameConstraint this[int Index] {
            get {
                return GetPermittedSubtrees(Index);
            }
        }

        /// <summary>
        /// Marked SpecialName so it matches the accessor pattern of an indexed ExcludedSubtrees
        /// property. It forwards to GetExcludedSubtrees.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public TElNameConstraint get_ExcludedSubtrees(int Index)
        {
            return GetExcludedSubtrees(Index);
        }

        /// <summary>
        /// Setting the count resizes the list through SetPermittedCount, creating or dropping
        /// entries.
        /// </summary>
        public int PermittedCount
        {
            get {
                return GetPermittedCount();
            }
            set {
                SetPermittedCount(value);
            }
        }

        public int ExcludedCount
        {
            get {
                return GetExcludedCount();
            }
            set {
                SetExcludedCount(value);
            }
        }

        /// <summary>
        /// Reads every child of a [0] or [1] tag as one subtree SEQUENCE holding a base name, an
        /// optional [0] minimum and an optional [1] maximum, and appends a TElNameConstraint for
        /// each.
        /// </summary>
        private void LoadList( TElASN1ConstrainedTag Tag, ArrayList List )
        {
			int Cnt;
            int fieldIdx;
            // Cnt is the last index, so the loop runs Count times. An empty tag gives Cnt = -1 and
            // adds nothing.
            Cnt = Tag.Count - 1;
            for (fieldIdx = 0; fieldIdx <= Cnt; fieldIdx++) {
                // Every child must be a SEQUENCE. Otherwise RaiseInvalidExtensionError is called,
                // and entries added for earlier children stay in the list.
                if (Tag.GetField(fieldIdx).CheckType(0x30, true))
                {
                    // The entry is added before its contents are read, so it stays in the list
                    // even if a later step raises.
                    int index = List.Add(new TElNameConstraint());
                    
                    TElASN1ConstrainedTag constrTag = (Tag.GetField(fieldIdx) as TElASN1ConstrainedTag);
                    
                    // The first child is loaded as the base name whatever its tag. An empty
                    // subtree SEQUENCE leaves the base untouched and Minimum at 0.
                    int i = 0;
                    if ((i < constrTag.Count))
                    {
                        (List[index] as TElNameConstraint).FBase.LoadFromTag(constrTag.GetField(i));

                        i++;

                        // A primitive [0] (0x80) is read with ASN1ReadInteger as the minimum, and
                        // i advances so the maximum check looks at the next child.
                        if ((i < constrTag.Count) && constrTag.GetField(i).CheckType(0x80, false))
                        {
                            (List[index] as TElNameConstraint).FMinimum = SBASN1Tree.__Global.ASN1ReadInteger(constrTag.GetField(i) as TElASN1SimpleTag);
                            i++;
                        }
                        else
                            (List[index] as TElNameConstraint).FMinimum = 0;

                        // A primitive [1] (0x81) gives the maximum. Any other child at this
                        // position is ignored.
                        if ((i < constrTag.Count) && constrTag.GetField(i).CheckType(0x81, false))
                            (List[index] as TElNameConstraint).FMaximum = SBASN1Tree.__Global.ASN1ReadInteger(constrTag.GetField(i) as TElASN1SimpleTag);
                    }
                }
                else
                    RaiseInvalidExtensionError();
            }
        }
    }

    /// <summary>
    /// Holds the two policy-constraint integers read from the optional [0] and [1] fields of the
    /// extension value.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class TElPolicyConstraintsExtension : TElCustomExtension
    {
        /// <summary>
        /// Set from the [0] field by SetValue or through the property. Clear resets it to 0.
        /// </summary>
        protected internal int FRequireExplicitPolicy;
        protected internal int FInhibitPolicyMapping;

        /// <summary>
        /// Zeroes both fields, which is their state when neither field was present in a loaded
        /// value after a Clear.
        /// </summary>
        protected internal override void Clear()
        {
            FRequireExplicitPolicy = 0;
            FInhibitPolicyMapping = 0;
        }

        protected internal override byte[] GetOID()
        {
            return __Global.SB_CERT_OID_POLICY_CONSTRAINTS;
        }

        protected internal override void SetOID(byte[] Value)
        {
        }

        /// <summary>
        /// The fields are not reset before parsing. A field absent from the value keeps whatever it
        /// held before.
        /// </summary>
        protected internal override void SetValue(byte[] Value)
        {
            base.SetValue(Value);

            TElASN1ConstrainedTag tag = new TElASN1ConstrainedTag();
            try
            {
                if (tag.LoadFromBuffer(Value))
                {
                    if ((tag.Count == 1) && tag.GetField(0).CheckType(0x30, true))
                    {
                        TElASN1ConstrainedTag seqTag;
						int pos;
                        seqTag = (tag.GetField(0) as TElASN1ConstrainedTag);

                        pos = 0;

                        // A primitive [0] (0x80) is read as RequireExplicitPolicy. pos advances
                        // only then, so [1] is accepted as the first or second child.
                        if ((pos < seqTag.Count) && seqTag.GetField(pos).CheckType(0x80, false))
                        {
                            FRequireExplicitPolicy = SBASN1Tree.__Global.ASN1ReadInteger(seqTag.GetField(pos) as TElASN1SimpleTag);
                            pos++;
                        }

                        // A primitive [1] (0x81) is read as InhibitPolicyMapping. Children in any
                        // other position or with another tag are ignored.
                        if ((pos < seqTag.Count) && seqTag.GetField(pos).CheckType(0x81, false))
                            FInhibitPolicyMapping = SBASN1Tree.__Global.ASN1ReadInteger(seqTag.GetField(pos) as TElASN1SimpleTag);
                    }
                    else
                        this.RaiseInvalidExtensionError();
                }
                else
                    this.RaiseInvalidExtensionError();
            }
            finally
            {
                object tagObj = tag;
                SBUtils.__Global.FreeAndNil(ref tagObj);
            }
        }

        public TElPolicyConstraintsExtension()
            : base()
        {
        }

        public int RequireExplicitPolicy
        {
            get {
                return FRequireExplicitPolicy;
            }
            set {
                FRequireExplicitPolicy = value;
            }
        }

        public int InhibitPolicyMapping
        {
            get {
                return FInhibitPolicyMapping;
            }
            set {
                FInhibitPolicyMapping = value;
            }
        }
    }

    /// <summary>
    /// Records extended key usages as six flags for well-known purpose OIDs plus a list of raw OID
    /// bytes for any other purpose.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class TElExtendedKeyUsageExtension : TElCustomExtension
    {
        /// <summary>
        /// Each of these six flags is set true by SetValue when its OID appears and is cleared only
        /// by Clear or its setter.
        /// </summary>
        protected internal bool FServerAuthentication;
        protected internal bool FClientAuthentication;
        protected internal bool FCodeSigning;
        protected internal bool FEmailProtection;
        protected internal bool FTimeStamping;
        protected internal bool FOCSPSigning;
        /// <summary>
        /// Holds byte arrays of OIDs that matched none of the six known constants, in the order
        /// they were read or added.
        /// </summary>
        protected internal ArrayList FCustomUsages;

        /// <summary>
        /// Resets the six flags and empties the custom list, leaving TotalUsageCount at 0.
        /// </summary>
        protected internal override void Clear()
        {
            FServerAuthentication = false;
            FClientAuthentication = false;
            FCodeSigning = false;
            FEmailProtection = false;
            FTimeStamping = false;
            FOCSPSigning = false;
            ClearCustomUsages();
        }

        protected internal override byte[] GetOID()
        {
            return __Global.SB_CERT_OID_EXTENDED_KEY_USAGE;
        }

        protected internal override void SetOID(byte[] Value)
        {
        }

        /// <summary>
        /// Flags are only ever set true and custom OIDs only appended here, so an earlier load's
        /// results remain unless Clear was called.
        /// </summary>
        protected internal override void SetValue(byte[] Value)
        {
            base.SetValue(Value);

            TElASN1ConstrainedTag tag = new TElASN1ConstrainedTag();
            try
            {
                if (tag.LoadFromBuffer(Value))
                {
                    if ((tag.Count == 1) && tag.GetField(0).CheckType(0x30, true))
                    {
                        int iMax;
                        // iMax is the last child index. An empty SEQUENCE sets nothing and raises
                        // nothing.
                        iMax = (tag.GetField(0) as TElASN1ConstrainedTag).Count - 1;
                        for (int i = 0; i <= iMax; i++) 
                        {
                            // Each child must be an OBJECT IDENTIFIER (tag 0x06). Otherwise
                            // RaiseInvalidExtensionError is called, and usages from earlier
                            // children stay recorded.
                            if ((tag.GetField(0) as TElASN1ConstrainedTag).GetField(i).CheckType(0x06, false))
                            {
                                byte[] oid = ((tag.GetField(0) as TElASN1ConstrainedTag).GetField(i) as TElASN1SimpleTag).Content;
                                
                                // The OID is checked against the six constants in order and the
                                // first match sets one flag. A repeated known OID just sets the
                                // same flag again, while a repeated unknown OID is appended twice.
                                if (SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_SERVER_AUTH))
                                    FServerAuthentication = true;
                                else if (SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_CLIENT_AUTH))
                                    FClientAuthentication = true;
                                else if (SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_CODE_SIGNING))
                                    FCodeSigning = true;
                                else if (SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_EMAIL_PROT))
                                    FEmailProtection = true;
                                else if (SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_TIME_STAMPING))
                                    FTimeStamping = true;
                                else if (SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_OCSP_SIGNING))
                                    FOCSPSigning = true;
                                else
                                    FCustomUsages.Add(oid);
						    }
						    else
							    RaiseInvalidExtensionError ();
						}
                    }
                    else
                        RaiseInvalidExtensionError ();
                }
                else
                    RaiseInvalidExtensionError ();
            }
            finally
            {
                object tagObj = tag;
                SBUtils.__Global.FreeAndNil(ref tagObj);
            }
        }

        /// <summary>
        /// Adds the custom count to one per set flag through UsageFlagValues. For example, with
        /// ServerAuthentication and ClientAuthentication set and two custom OIDs: 2 + 1 + 1 + 0 + 0
        /// + 0 + 0 = 4.
        /// </summary>
        protected internal int GetTotalUsageCount()
        {
            return this.GetCustomUsageCount () + 
                UsageFlagValues[ServerAuthentication ? 1 : 0] + 
                UsageFlagValues[ClientAuthentication ? 1 : 0] + 
                UsageFlagValues[CodeSigning ? 1 : 0] + 
                UsageFlagValues[EmailProtection ? 1 : 0] + 
                UsageFlagValues[TimeStamping ? 1 : 0] + 
                UsageFlagValues[OCSPSigning ? 1 : 0];
        }

        protected internal int GetCustomUsageCount()
        {
            return FCustomUsages.Count;
        }

        /// <summary>
        /// Frees the custom list when Disposing is true. base.Dispose runs from finally in every
        /// case.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            if (!em) 
            {
              try
              {
                  if (Disposing)
                  {
                      object usagesObj = FCustomUsages;
                      SBUtils.__Global.FreeAndNil(ref usagesObj);
                      FCustomUsages = usagesObj as ArrayList;
                  }
              }
              finally
              {
                  base.Dispose(Disposing);
              }
            }
        }

        /// <summary>
        /// Bounds are checked here and a bad index throws EElCertificateError. For example, Index =
        /// Count fails the second test.
        /// </summary>
        protected internal byte[] GetCustomUsage(int Index)
        {
            if ((Index >= 0) && (Index < FCustomUsages.Count))
                return FCustomUsages[Index] as byte[];
            else
                throw new EElCertificateError( "List index out of bounds" );
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected internal void SetCustomUsage(int Index, byte[] Value)
        {
            if ((Index >= 0) && (Index < FCustomUsages.Count))
                FCustomUsages[Index] = SBUtils.__Global.CloneBuffer(Value);
            else
                throw new EElCertificateError( "List index out of bounds" );
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public TElExtendedKeyUsageExtension ()
            : base()
        {
            FCustomUsages = new ArrayList();
        }

        /// <summary>
        /// Stores the array reference as given and returns its index. The OID is not compared with
        /// the six known constants, so it is counted as a custom usage.
        /// </summary>
        public int AddCustomUsage(byte[] UsageOID)
        {
            return FCustomUsages.Add(UsageOID);
        }

        /// <summary>
        /// Same bounds rule as GetCustomUsage. Later entries shift down by one.
        /// </summary>
        public void RemoveCustomUsage(int Index)
        {
            if ((Index >= 0) && (Index < FCustomUsages.Count))
                FCustomUsages.RemoveAt(Index);
            else
                throw new EElCertificateError( "List index out of bounds" );
        }

        public void ClearCustomUsages()
        {
            FCustomUsages.Clear();
        }

        public int TotalUsageCount
        {
            get {
                return GetTotalUsageCount();
            }
        }

        public bool ServerAuthentication
        {
            get {
                return FServerAuthentication;
            }
            set {
                FServerAuthentication = value;
            }
        }

        public bool ClientAuthentication
        {
            get {
                return FClientAuthentication;
            }
            set {
                FClientAuthentication = value;
            }
        }

        public bool CodeSigning
        {
            get {
                return FCodeSigning;
            }
            set {
                FCodeSigning = value;
            }
        }

        public bool EmailProtection
        {
            get {
                return FEmailProtection;
            }
            set {
                FEmailProtection = value;
            }
        }

        public bool TimeStamping
        {
            get {
                return FTimeStamping;
            }
            set {
                FTimeStamping = value;
            }
        }

        public bool OCSPSigning
        {
            get {
                return FOCSPSigning;
            }
            set {
                FOCSPSigning = value;
            }
        }

        /// <summary>
        /// Reads go through GetCustomUsage and writes through SetCustomUsage, so both check bounds
        /// and writes store a copy.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("CustomUsages")]
        public byte[] this[int Index] {
            get {
                return GetCustomUsage(Index);
            }
            set {
                SetCustomUsage(Index, value);
            }
        }

        public int CustomUsageCount
        {
            get {
                return GetCustomUsageCount();
            }
        }

        /// <summary>
        /// Index 0 gives 0 and index 1 gives 1, which turns a flag chosen by ?: into a count.
        /// </summary>
        private static readonly int[] UsageFlagValues = new int[2] { 0, 1 };
    }

    /// <summary>
    ///  Distribution point descriptor.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class TElDistributionPoint : TSBDisposableBase
    {
        /// <summary>
        /// Names of the point, filled by the distribution-points SetValue from the [0] name field.
        /// Owned and freed in Dispose.
        /// </summary>
        protected internal TElGeneralNames FName;
        /// <summary>
        /// Names from the [2] CRL issuer field. Owned and freed in Dispose.
        /// </summary>
        protected internal TElGeneralNames FCRLIssuer;
        /// <summary>
        /// The bit mask built by the distribution-points SetValue from the reason BIT STRING. It is
        /// left at the constructor value when no reason field is present.
        /// </summary>
        protected internal int FReasonFlags;
        protected internal short FIncluded;

        /// <summary>
        /// Frees both owned name lists through a local variable each, writing the result back to
        /// the fields.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            if (!em) 
            {
              try
              {
                  if (Disposing)
                  {
                      object namesObj = FName;
                      SBUtils.__Global.FreeAndNil(ref namesObj);
                      FName = namesObj as TElGeneralNames;
                      namesObj = FCRLIssuer;
                      SBUtils.__Global.FreeAndNil(ref namesObj);
                      FCRLIssuer = namesObj as TElGeneralNames;
                  }
              }
              finally
              {
                  base.Dispose(Disposing);
              }
            }
        }

        /// <summary>
        /// Both name lists are created here, so Name and CRLIssuer can be used right away.
        /// FReasonFlags starts at 1919 and FIncluded at 7, and the parsing code below never changes
        /// FIncluded.
        /// </summary>
        public TElDistributionPoint()
            : base()
        {
            FName = new TElGeneralNames ();
            FCRLIssuer = new TElGeneralNames ();
            FReasonFlags = 1919;
            FIncluded = 7;
        }

        /// <summary>
        /// Read-only reference to the owned list. Its entries can be edited, but the list cannot be
        /// replaced.
        /// </summary>
        public TElGeneralNames Name
        {
            get {
                return FName;
            }
        }

        public int ReasonFlags
        {
            get {
                return FReasonFlags;
            }
            set {
                FReasonFlags = value;
            }
        }

        public TElGeneralNames CRLIssuer
        {
            get {
                return FCRLIssuer;
            }
        }

        public short Included
        {
            get {
                return FIncluded;
            }
            set {
                FIncluded = value;
            }
        }

    }

    /// <summary>
    /// Keeps an ordered list of TElDistributionPoint objects parsed from the extension value or
    /// created by resizing through Count.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class TElCRLDistributionPointsExtension : TElCustomExtension
    {
        /// <summary>
        /// Items are TElDistributionPoint objects added by SetValue or SetCount.
        /// </summary>
        protected internal ArrayList FPoints;

        protected internal void ClearList()
        {
            FPoints.Clear();
        }

        protected internal override void Clear()
        {
            ClearList();
        }

        protected internal int GetCount()
        {
            return FPoints.Count;
        }

        /// <summary>
        /// Same resize rule as the name-constraint lists: shrink drops the tail and grow appends
        /// new points with default values.
        /// </summary>
        protected internal void SetCount(int Value)
        {
            if (Value < FPoints.Count)
                FPoints.RemoveRange(Value, FPoints.Count-Value);
            else
            {
                while (FPoints.Count < Value)
                    FPoints.Add(new TElDistributionPoint ());
            }
        }

        protected internal override byte[] GetOID()
        {
            return __Global.SB_CERT_OID_CRL_DISTRIBUTION_POINTS;
        }

        protected internal override void SetOID(byte[] Value)
        {
        }

        /// <summary>
        /// Points are appended to FPoints, so earlier entries stay unless Clear was called first.
        /// </summary>
        protected internal override void SetValue(byte[] Value)
        {
            base.SetValue(Value);

            TElASN1ConstrainedTag tag = new TElASN1ConstrainedTag();
            try
            {
                if (tag.LoadFromBuffer(Value))
                {
                    if ((tag.Count == 1) && tag.GetField(0).CheckType(0x30, true))
                    {
                        TElASN1ConstrainedTag seqTag;
						int pos;
						int masks;

						int iMax;
						// One pass per child of the outer SEQUENCE. An empty SEQUENCE adds no
						// points and raises nothing.
						iMax = (tag.GetField(0) as TElASN1ConstrainedTag).Count - 1;
						for (int i = 0; i <= iMax; i++) 
                        {
                            // A point is created for every child, but only SEQUENCE children reach
                            // the Add below.
                            TElDistributionPoint point = new TElDistributionPoint ();

                            // A child that is not a SEQUENCE is skipped without
                            // RaiseInvalidExtensionError.
                            if ((tag.GetField(0) as TElASN1ConstrainedTag).GetField(i).CheckType(0x30, true))
                            {
                                seqTag = ((tag.GetField(0) as TElASN1ConstrainedTag).GetField(i) as TElASN1ConstrainedTag);

                                // The optional fields [0] name, [1] reasons and [2] issuer are
                                // read in that order. pos advances past each one found, so a
                                // missing field does not shift later ones out of reach.
                                pos = 0;

                                // point name
                                if ((pos < seqTag.Count) && seqTag.GetField(pos).CheckType(0xA0, true))
                                {
                                    // Inside [0], a single constructed [0] is loaded as a list of
                                    // general names. A single constructed [1] becomes one
                                    // directory-name entry. Any other content leaves Name empty.
                                    if (((seqTag.GetField(pos) as TElASN1ConstrainedTag).Count == 1) && ((seqTag.GetField(pos) as TElASN1ConstrainedTag).GetField(0).CheckType(0xA0, true)))
                                        point.FName.LoadFromTag((seqTag.GetField(pos) as TElASN1ConstrainedTag).GetField(0) as TElASN1ConstrainedTag, false);
                                    else if ((seqTag.GetField(pos) as TElASN1ConstrainedTag).Count == 1 && (seqTag.GetField(pos) as TElASN1ConstrainedTag).GetField(0).CheckType(0xA1, true))
                                    {
                                        // The point is new, so Name is empty and Add puts the
                                        // entry at index 0. That entry is then typed as a
                                        // directory name and loaded from the inner tag.
                                        point.FName.Add();
                                        (point.FName[0] as TElGeneralName).FNameType = TSBGeneralName.gnDirectoryName;
                                        (point.FName[0] as TElGeneralName).DirectoryName.LoadFromTag((seqTag.GetField(pos) as TElASN1ConstrainedTag).GetField(0) as TElASN1ConstrainedTag, false);
                                    }

                                    // pos advances past [0] even when its inner shape matched
                                    // neither case.
                                    pos++;
                                }

                                // reason flags
                                if ((pos < seqTag.Count) && seqTag.GetField(pos).CheckType(0x81, false))
                                {
                                    // This is BIT STRING content. Its first byte holds the count
                                    // of unused bits, so the flag bits start at content[1].
                                    byte[] content = (seqTag.GetField(pos) as TElASN1SimpleTag).Content;
                                    int contentLength;
                                    if (content != null)
                                        contentLength = content.Length;
                                    else
                                        contentLength = 0;
                                    ushort flags;
                                    // The first flag byte gives the low 8 bits and the second
                                    // gives the high 8; bytes after the third are ignored. For
                                    // example {0x05, 0x60, 0x80} gives 0x60 + (0x80 << 8) =
                                    // 0x8060. Length 2 uses only content[1], and length 0 or 1
                                    // gives 0.
                                    if (contentLength > 2)
                                        flags = (ushort)((content[1]) + (content[2] << 8));
                                    else if (contentLength == 2)
                                        flags = (ushort)content[1];
                                    else
                                        flags = 0;

                                    // The bit-string bit order is reversed relative to ReasonFlags
                                    // for bits 1 to 6 (source 64 becomes 2, 2 becomes 64), while
                                    // 128 and 256 keep their position. Source bit 1 becomes 512
                                    // and source 0x8000 becomes 1024.
                                    masks = 0;
                                    
                                    // Continuing the 0x8060 example: 0x8000 sets 1024, 64 sets 2
                                    // and 32 sets 4, so masks = 1030.
                                    if ((flags & 0x8000) == 0x8000) 
	                                    masks |= 1024;
                                    if ((flags & 1) == 1) 
	                                    masks |= 512;
                                    if ((flags & 256) == 256) 
	                                    masks |= 256;
                                    if ((flags & 128) == 128) 
	                                    masks |= 128;
                                    if ((flags & 64) == 64) 
	                                    masks |= 2;
                                    if ((flags & 32) == 32) 
	                                    masks |= 4;
                                    if ((flags & 16) == 16) 
	                                    masks |= 8;
                                    if ((flags & 8) == 8) 
	                                    masks |= 16;
                                    if ((flags & 4) == 4) 
	                                    masks |= 32;
                                    if ((flags & 2) == 2) 
	                                    masks |= 64;
                                    
                                    // The computed mask replaces the constructor value entirely. A
                                    // present field whose flag bytes are all zero yields 0.
                                    point.FReasonFlags = masks;

                                    pos++;
                                }

                                // CRL issuer
                                if ((pos < seqTag.Count) && seqTag.GetField(pos).CheckType(0xA2, true))
                                    point.FCRLIssuer.LoadFromTag(seqTag.GetField(pos) as TElASN1ConstrainedTag, false);

                                // The point is added after all three optional fields are read.
                                // Children after [2] are ignored.
                                FPoints.Add(point);
                            }
                        }
                    }
                    else
                        RaiseInvalidExtensionError ();
                }
                else
                    RaiseInvalidExtensionError ();
            }
            finally
            {
                object tagObj = tag;
                SBUtils.__Global.FreeAndNil(ref tagObj);
            }
        }

        /// <summary>
        /// Empties FPoints and then frees the list, with base.Dispose guaranteed by finally.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            if (!em) 
            {
              try
              {
                  if (Disposing)
                  {
                      ClearList();
                      object pointsObj = FPoints;
                      SBUtils.__Global.FreeAndNil(ref pointsObj);
                      FPoints = pointsObj as ArrayList;
                  }
              }
              finally
              {
                  base.Dispose(Disposing);
              }
            }
        }

        /// <summary>
        /// Plain ArrayList indexing, so an out-of-range index throws ArgumentOutOfRangeException.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public TElDistributionPoint GetDistributionPoints(int Index)
        {
            return (FPoints[Index]) as TElDistributionPoint;
        }

        public TElCRLDistributionPointsExtension()
            : base()
        {
            FPoints = new ArrayList ();
        }

        /// <summary>
        /// RemoveAt shifts later points down. The removed point is not disposed here.
        /// </summary>
        public void Remove(int Index)
        {
            FPoints.RemoveAt(Index);
        }

        [System.Runtime.CompilerServices.IndexerName("DistributionPoints")]
        public TElDistributionPoint this[int Index] {
            get {
                return GetDistributionPoints(Index);
            }
        }

        /// <summary>
        /// Setting Count grows or shrinks FPoints through SetCount.
        /// </summary>
        public int Count
        {
            get {
                return GetCount();
            }
            set {
                SetCount(value);
            }
        }
    }

    /// <summary>
    /// Pairs an access method OID, held as raw bytes, with an owned general name that serves as the
    /// access location.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class TElAccessDescription : TSBDisposableBase
    {
        /// <summary>
        /// Null until set. The setter stores the caller's array reference as given.
        /// </summary>
        protected internal byte[] FAccessMethod;
        /// <summary>
        /// Created in the constructor and freed in Dispose. It is exposed as AccessLocation.
        /// </summary>
        protected internal TElGeneralName FGeneralName;

        /// <summary>
        /// Frees the owned general name only when Disposing is true, then calls base.Dispose from
        /// finally.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            if (!em) 
            {
              try
              {
                  if (Disposing)
                  {
                      object nameObj = FGeneralName;
                      SBUtils.__Global.FreeAndNil(ref nameObj);
                      FGeneralName = nameObj as TElGeneralName;
                  }
              }
              finally
              {
                  base.Dispose(Disposing);
              }
            }
        }

        public TElAccessDescription()
            : base()
        {
            FGeneralName = new TElGeneralName();
        }

        public byte[] AccessMethod
        {
            get {
                return FAccessMethod;
            }
            set {
                FAccessMethod = value;
            }
        }

        /// <summary>
        /// Read-only reference to the owned name. Edit its contents instead of replacing it.
        /// </summary>
        public TElGeneralName AccessLocation
        {
            get {
                return FGeneralName;
            }
        }

    }

}
