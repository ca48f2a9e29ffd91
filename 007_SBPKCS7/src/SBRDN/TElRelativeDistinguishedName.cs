using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

using SBASN1Tree;
using SBUtils;

namespace SBRDN {
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElRelativeDistinguishedName : TSBDisposableBase {
		/// <summary>
		/// The four stores run in parallel, and index i in each describes one attribute. Every
		/// change must keep their lengths equal, or the indexed accessors stop lining up.
		/// </summary>
		private ArrayList FTypes;
		private ArrayList FValues;
		private byte[] FTags;
		private ArrayList FGroups;

		[System.Runtime.CompilerServices.IndexerName("Values")]
		public byte[] this[int Index] {
			get {
				return GetValues(Index);
			}
			set {
				SetValues(Index, value);
			}
		}

		public byte[] get_OIDs(int Index) {
			return GetOIDs(Index);
		}
		public void set_OIDs(int Index, byte[] value) {
			SetOIDs(Index, value);
		}

		public byte get_Tags(int Index) {
			return GetTags(Index);
		}
		public void set_Tags(int Index, byte value) {
			SetTags(Index, value);
		}

		public int get_Groups(int Index) {
			return GetGroup(Index);
		}
		public void set_Groups(int Index, int value) {
			SetGroup(Index, value);
		}

		private int GetCount() {
			return FTypes.Count;
		}

		/// <summary>
		/// Growing appends entries with a null OID and value, each in a new group one above the
		/// last entry's group. Shrinking drops entries from the end.
		/// </summary>
		private void SetCount(int Value) {
			while (FTypes.Count < Value) {
				int Group;

				if (FTypes.Count == 0)
					Group = 0;
				else
					Group = get_Groups(FTypes.Count - 1) + 1;

				FTypes.Add(null);
				FValues.Add(null);
				SBUtils.__Global.SetLength(ref FTags, ((FTags == null) ? 0 : FTags.Length) + 1);
				FGroups.Add(Group);
			}

			while (FTypes.Count > Value) {
				FTypes.RemoveAt(FTypes.Count - 1);
				FValues.RemoveAt(FValues.Count - 1);
				FGroups.RemoveAt(FGroups.Count - 1);
				SBUtils.__Global.SetLength(ref FTags, ((FTags == null) ? 0 : FTags.Length) - 1);
			}
		}

		/// <summary>
		/// Returns element at specified index
		/// </summary>
		/// <param name="Index">Index of element. Must lay in valid range.</param>
		/// <returns>Element</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public byte[] GetValues (int Index)
		{
			return FValues[Index] as byte[];
		}

		/// <summary>
		/// Sets element at specified index
		/// </summary>
		/// <param name="Index">Index of element. Must lay in valid range.</param>
		/// <param name="Value">Element to put in list.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetValues(int Index, byte[] Value) {
			FValues[Index] = Value;
		}

		/// <summary>
		/// Returns element at specified index
		/// </summary>
		/// <param name="Index">Index of element. Must lay in valid range.</param>
		/// <returns>Element</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public byte[] GetOIDs(int Index)
		{
			return FTypes[Index] as byte[];
		}

		/// <summary>
		/// Sets element at specified index
		/// </summary>
		/// <param name="Index">Index of element. Must lay in valid range.</param>
		/// <param name="Value">Element to put in list.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetOIDs(int Index, byte[] Value) {
			FTypes[Index] = Value;
		}

		/// <summary>
		/// Returns element at specified index
		/// </summary>
		/// <param name="Index">Index of element. Must lay in valid range.</param>
		/// <returns>Element</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public byte GetTags(int Index)
		{
			return FTags[Index];
		}

		/// <summary>
		/// Sets element at specified index
		/// </summary>
		/// <param name="Index">Index of element. Must lay in valid range.</param>
		/// <param name="Value">Element to put in list.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetTags(int Index, byte Value) {
			FTags[Index] = Value;
		}

		/// <summary>
		/// Returns element at specified index
		/// </summary>
		/// <param name="Index">Index of element. Must lay in valid range.</param>
		/// <returns>Element</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public int GetGroup (int Index)
		{
			return ((int)(FGroups[Index]));
		}

		/// <summary>
		/// Sets element at specified index
		/// </summary>
		/// <param name="Index">Index of element. Must lay in valid range.</param>
		/// <param name="Value">Element to put in list.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetGroup(int Index, int Value) {
			FGroups[Index] = Value;
		}

		protected override void Dispose(bool Disposing)
		{
			if (!em) {
			try {
				if (Disposing) {
					object Obj = FTypes;
					SBUtils.__Global.FreeAndNil(ref Obj);
					FTypes = Obj as ArrayList;
					Obj = FValues;
					SBUtils.__Global.FreeAndNil(ref Obj);
					FValues = Obj as ArrayList;
					Obj = FGroups;
					SBUtils.__Global.FreeAndNil(ref Obj);
					FGroups = Obj as ArrayList;
					FTags = null;
				}
			} finally {
				base.Dispose(Disposing);
			}
			}
		}

		public TElRelativeDistinguishedName() : base() {
			FTypes = new ArrayList();
			FValues = new ArrayList();
			FGroups = new ArrayList();
		}

		/// <summary>
		/// Assigns RDN from source.
		/// <param name="Source">Source object to assign from</param>
		/// </summary>
		public void Assign(TElRelativeDistinguishedName Source) {
			FTypes.Clear();
			FValues.Clear();
			FGroups.Clear();
			SBUtils.__Global.SetLength(ref FTags, 0);

			// ArrayList.Clone is shallow, so both objects share the same OID and value arrays.
			// Changing their bytes in place affects both.
			FTypes = Source.FTypes.Clone() as ArrayList;
			FValues = Source.FValues.Clone() as ArrayList;
			FGroups = Source.FGroups.Clone() as ArrayList;

			SBUtils.__Global.SetLength(ref FTags, (Source.FTags == null) ? 0 : Source.FTags.Length);
			for (int i = 0; i <= ((FTags == null) ? 0 : FTags.Length) - 1; i++)
				FTags[i] = Source.FTags[i];
		}

		/// <summary>
		/// Loads RDN from specified tag.
		/// <param name="Tag">Tag to load RDN from.</param>
		/// <param name="IgnoreTopSequence">True if the top SEQUENCE containing RDN is ignored.</param>
		/// </summary>
		public bool LoadFromTag(TElASN1ConstrainedTag Tag, [DefaultParameterValue(false)] bool IgnoreTopSequence) {
			if (!IgnoreTopSequence && Tag.TagId != 0x30)
				return false;

			// The old contents are cleared before parsing. A false result can leave behind the
			// attributes read before the bad element.
			SetCount(0);

			byte[] buf = null; 
			try {
				TElASN1ConstrainedTag GroupTag, TempTag;

				TElASN1ConstrainedTag CT = new TElASN1ConstrainedTag();
				try {
					// Each SET becomes one group numbered by its position, so attributes in the
					// same SET share a group number.
					for (int i = 0; i <= Tag.Count - 1; i++) {
						if (!Tag.GetField(i).IsConstrained || Tag.GetField(i).TagId != 0x31)
							return false;

						GroupTag = Tag.GetField(i) as TElASN1ConstrainedTag;
						for (int j = 0; j <= GroupTag.Count - 1; j++) {
							if (!GroupTag.GetField(j).IsConstrained || GroupTag.GetField(j).TagId != 0x30)
								return false;

							TempTag = GroupTag.GetField(j) as TElASN1ConstrainedTag;
							// Each attribute must be a SEQUENCE of exactly two fields: an OBJECT
							// IDENTIFIER, then the value.
							if (TempTag.Count != 2)
								return false;

							if (TempTag.GetField(0).IsConstrained || TempTag.GetField(0).TagId != 6)
								return false;

							byte[] OID = (TempTag.GetField(0) as TElASN1SimpleTag).Content;

							// The first save with an empty buffer yields the needed size. The
							// second writes into a buffer of that size, and the final resize trims
							// it to the bytes written.
							int Size = 0;
							SBUtils.__Global.SetLength(ref buf, Size);
							TempTag.GetField(1).SaveToBuffer(ref buf, ref Size);
							SBUtils.__Global.SetLength(ref buf, Size);
							TempTag.GetField(1).SaveToBuffer(ref buf, ref Size);
							SBUtils.__Global.SetLength(ref buf, Size);
							byte TL = TempTag.GetField(1).TagId;

							// If the encoded value parses again, the stored tag becomes the first
							// identifier byte and the stored value is the content without its
							// header. Otherwise the full encoding and the TagId are kept.
							CT.Clear();
							if (CT.LoadFromBuffer(buf) && CT.Count > 0) {
								TL = buf[0];
								Size = 0;
								SBUtils.__Global.SetLength(ref buf, Size);
								CT.GetField(0).SaveToBuffer(ref buf, ref Size);
								SBUtils.__Global.SetLength(ref buf, Size);
								CT.GetField(0).WriteHeader = false;
								CT.GetField(0).SaveToBuffer(ref buf, ref Size);
								SBUtils.__Global.SetLength(ref buf, Size);
							}

							FValues.Add(buf);

							FTypes.Add(OID);
							FGroups.Add(i);
							SBUtils.__Global.SetLength(ref FTags, ((FTags == null) ? 0 : FTags.Length) + 1);
							FTags[((FTags == null) ? 0 : FTags.Length) - 1] = TL;
						}
					}
				} finally {
					CT = null;
				}

			} finally {
				buf = null;
			}

			return true;
		}

		public bool LoadFromDNString(string S, bool LiberalMode) {

			bool result = true;
			try {
				TElRDNConverter converter = new TElRDNConverter();
				try {
					// Loading uses "/" as the separator, while SaveToDNString keeps the
					// converter's default.
					converter.FSeparator = "/";
					converter.LoadFromDNString(this, S, LiberalMode);
				} finally {
					object Obj = converter;
					SBUtils.__Global.FreeAndNil(ref Obj);
					converter = Obj as TElRDNConverter;
					}
			} catch {
				result = false;
				}

				return result;
		}

		/// <summary>
		/// Saves RDN to specified tag.
		/// <param name="Tag">Tag to save RDN to.</param>
		/// </summary>
		public bool SaveToTag(TElASN1ConstrainedTag Tag)
		{
			// Fields are appended after any that Tag already holds.
			Tag.TagId = 0x30;
			
			TElASN1ConstrainedTag GroupTag = null;
			int x = -1;
			for (int i = 0; i <= FTypes.Count - 1; i++)
			{
				// A new SET starts whenever the group differs from the previous entry's. Only
				// adjacent entries share a SET, so groups 0,0,1,0 give three SETs.
				if (get_Groups(i) != x || GroupTag == null)
				{
					GroupTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
					GroupTag.TagId = 0x31;
					x = get_Groups(i);
				}
				TElASN1ConstrainedTag GT;
				GT = GroupTag.GetField(GroupTag.AddField(true)) as TElASN1ConstrainedTag;
				GT.TagId = 0x30;
				TElASN1SimpleTag FT;
				FT = GT.GetField(GT.AddField(false)) as TElASN1SimpleTag;
				FT.TagId = 6;
				FT.Content = FTypes[i] as byte[];

				FT = GT.GetField(GT.AddField(false)) as TElASN1SimpleTag;
				// The value is written under its stored tag with headerless content, which mirrors
				// what LoadFromTag stores.
				FT.TagId = (byte)FTags[i];
				FT.Content = FValues[i] as byte[];
			}

			return true;
		}

		/// <summary>
		/// Saves RDN to RDN-string notation.
		/// </summary>
		public string SaveToDNString()
		{
			TElRDNConverter converter = new TElRDNConverter();
			try {
				return converter.SaveToDNString(this);
			} finally {
				object Obj = converter;
				SBUtils.__Global.FreeAndNil(ref Obj);
				converter = Obj as TElRDNConverter;
				}
		}
		
		/// <summary>
		/// Adds OID, value and tag pair.
		/// <param name="OID">OID to add.</param>
		/// <param name="Value">Attribute value to add.</param>
		/// <param name="Tag">Attribute tag to add.</param>
		/// </summary>
		/// <returns>index of the added component</returns>
		public int Add(byte[] OID, byte[] Value, byte Tag = 0)
		{
			int i = Count;
			Count++;
			set_OIDs(i,SBUtils.__Global.CloneBuffer(OID));
			this[i] = SBUtils.__Global.CloneBuffer(Value);
			// Each added entry gets its own group. If the existing groups are 0,0,1, the new entry
			// gets 2.
			set_Groups(i, (i == 0) ? 0 : get_Groups(i - 1) + 1);
			// A zero tag falls back to 0x04, the ASN.1 OCTET STRING tag.
			if (Tag != 0)
				set_Tags(i, Tag);
			else
				set_Tags(i, 0x04);
			return i;
		}

		/// <summary>
		/// Removes component at specified index.
		/// <param name="Index">Index of component to remove.</param>
		/// </summary>
		public void Remove(int Index)
		{
			// An out-of-range index is ignored without an error.
			if (Index < 0 || Index >= FTypes.Count)
				return;

			FTypes.RemoveAt(Index);
			FValues.RemoveAt(Index);
			FGroups.RemoveAt(Index);

			// The tags live in a plain array, so they are shifted down by hand to stay aligned
			// with the lists.
			for (int i = Index; i <= ((FTags == null) ? 0 : FTags.Length) - 2; i++)
				FTags[i] = FTags[i + 1];
			SBUtils.__Global.SetLength(ref FTags, ((FTags == null) ? 0 : FTags.Length) - 1);
		}

		/// <summary>
		/// Returns array of attribute values of the components that have specified OID.
		/// <param name="OID">OID of components to look for.</param>
		/// <param name="Values">Output buffer containing values of corresponding components. Elements of this list are array of bytes. Methods of ArrayList objects can be used to read this list.</param>
		/// </summary>
		public void GetValuesByOID(byte[] OID, ArrayList Values) {
			if (Values == null)
				return;

			// The caller's list is emptied first and then receives references to the stored
			// arrays, not copies.
			Values.Clear();
			for (int i = 0; i <= FTypes.Count - 1; i++) {
				if (SBUtils.__Global.CompareMem(FTypes[i] as byte[], OID))
					Values.Add(FValues[i]);
			}
		}

		/// <summary>
		/// Returns value of the first component that has specified OID.
		/// <param name="OID">OID of components to look for.</param>
		/// </summary>
		public byte[] GetFirstValueByOID(byte[] OID) {
			ArrayList List = new ArrayList();
			try {
				GetValuesByOID(OID, List);
				if (List.Count > 0)
					return List[0] as byte[];
				else
					return SBUtils.__Global.EmptyBuffer;
			} finally {
				object Obj = List;
				SBUtils.__Global.FreeAndNil(ref Obj);
				List = Obj as ArrayList;
			}
		}

		/// <summary>
		/// Searches for component with specified OID.
		/// <param name="OID">OID to look for.</param>
		/// </summary>
		/// <returns>index of component with specified OID, or -1 if not found</returns>
		public int IndexOf(byte[] OID)
		{
			int result = -1;
			for (int i = 0; i <= FTypes.Count - 1; i++)
			{
				if (SBUtils.__Global.CompareContent(FTypes[i] as byte[], OID))
				{
					result = i;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Clears list members.
		/// </summary>
		public void Clear()
		{
			FTypes.Clear();
			FValues.Clear();
			FGroups.Clear();
			SBUtils.__Global.SetLength(ref FTags, 0);
		}

		/// <summary>
		/// Checks if supplied RDN is contained in this one.
		/// <param name="RDN">RDN to check containance of.</param>
		/// <param name="IgnoreTags">Flag that specifies whether tags are to be checked or not.</param>
		/// </summary>
		public bool Contains(TElRelativeDistinguishedName RDN, bool IgnoreTags) {
			bool result = true;
			// Every entry of RDN must match some entry here; order and grouping are ignored. One
			// entry here may satisfy several in RDN, and an empty RDN is always contained.
			for (int i = 0; i <= RDN.Count - 1; i++) {
				byte[] RDNType = RDN.get_OIDs(i);
				byte[] RDNValue = RDN[i];
				byte RDNTag = RDN.get_Tags(i);

				bool Found = false;

				for (int j = 0; j <= this.Count - 1; j++) {
					if (SBUtils.__Global.CompareContent(this.get_OIDs(j), RDNType) &&
						SBUtils.__Global.CompareContent(this[j], RDNValue) &&
						(IgnoreTags || (this.get_Tags(j) == RDNTag))) {
						Found = true;
						break;
					}
				}

				if (!Found) {
					result = false;
					break;
				}
			}

			return result;
		}

		//
		// Properties
		//
		public int Count {
			get {
				return GetCount();
			}
			set {
				SetCount(value);
			}
		}
	}
}
