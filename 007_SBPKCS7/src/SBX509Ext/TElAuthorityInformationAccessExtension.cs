using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SBASN1Tree;
using SBUtils;
namespace SBX509Ext
{
	/// <summary>
	///  This class represents a Authority Information Access extension for X.509 version 3 certificate.
	/// </summary>
	/// <remarks> 
	///  Use this class to access the information in a Authority Information Access extension for
	///  X.509 version 3 certificate.
	/// </remarks>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElAuthorityInformationAccessExtension : TElCustomExtension
	{
		/// <summary>
	    ///  Contains the access descriptions of the extension.
		/// </summary>
		protected internal ArrayList FList;

		/// <summary>
	    ///  Clears access description list.
		/// </summary>
		protected internal void ClearList() =>
			this.FList.Clear();

		/// <summary>
	    ///  See <see cref="SBX509Ext.TElCustomExtension.Clear"/>.
		/// </summary>
		protected internal override void Clear()
		{
			this.ClearList();
		}

		/// <summary>
	    ///  Returns the count of access descriptions.
		/// </summary>
		protected internal int GetCount() =>
			FList.Count;

		/// <summary>
	    ///  Sets the count of access descriptions.
		/// </summary>
		protected internal void SetCount(int Value)
		{
			// Shrinking drops trailing entries and growing appends empty TElAccessDescription
			// objects. For example, with 5 entries, Value 2 removes indices 2 to 4, and Value 7
			// adds two blank entries.
			if (Value < FList.Count)
				FList.RemoveRange(Value, FList.Count - Value);
			else
				while (FList.Count < Value)
					FList.Add(new TElAccessDescription());
		}

		/// <summary>
	    ///  Returns the default OID for the Authority Information Access extension.
		/// </summary>
		/// <returns> the OID. </returns>
		/// <remarks> 
	    ///  See <c>SB_CERT_OID_AUTHORITY_INFORMATION_ACCESS</c>
		///  for the default OID which is returned from this method.
		/// </remarks>
		protected internal override byte[] GetOID() =>
			__Global.SB_CERT_OID_AUTHORITY_INFORMATION_ACCESS;

		/// <summary>
	    ///  See <see cref="SBX509Ext.TElCustomExtension.SetOID"/>.
		/// </summary>
		protected internal override void SetOID(byte[] Value)
		{
		}

		protected internal override void SetValue(byte[] Value)
		{
			TElASN1ConstrainedTag mainTag = null;

			try
			{
				// The base class stores the raw bytes before parsing starts, so the encoded value
				// is kept even when parsing later raises an invalid-extension error.
				base.SetValue(Value);
				mainTag = new TElASN1ConstrainedTag();

				// The buffer must decode to exactly one top-level SEQUENCE. Failed decoding,
				// several top-level tags or a non-sequence all raise the invalid-extension error.
				if (mainTag.LoadFromBuffer(Value))
				{
					if (mainTag.Count == 1 && mainTag.GetField(0).CheckType((byte)(SBASN1.__Global.ASN1SEQUENCE | SBASN1.__Global.ASN1CONSTRUCTED), true))
					{
						TElASN1ConstrainedTag tag = mainTag.GetField(0) as TElASN1ConstrainedTag;
						for (int i = 0, last = tag.Count - 1; i <= last; i++)
						{
							// Every child must itself be a SEQUENCE, and any other tag aborts
							// parsing with an error. A sequence of the wrong shape is skipped
							// without an error.
							if (tag.GetField(i).CheckType((byte)(SBASN1.__Global.ASN1SEQUENCE | SBASN1.__Global.ASN1CONSTRUCTED), true))
							{
								TElASN1ConstrainedTag AccessDescriptionSequence = tag.GetField(i) as TElASN1ConstrainedTag;
								// An access description is an access-method OID followed by
								// exactly one general name, which is loaded from the second
								// element.
								if ((AccessDescriptionSequence.Count == 2) && (AccessDescriptionSequence.GetField(0).CheckType((byte)(SBASN1.__Global.ASN1OBJECT), false)))
								{
									//got the required parameters, so we may save access description into the list now.
									TElAccessDescription access = new TElAccessDescription();
									access.FAccessMethod = (AccessDescriptionSequence.GetField(0) as TElASN1SimpleTag).Content;
									access.FGeneralName.LoadFromTag(AccessDescriptionSequence.GetField(1));
									// Parsed entries are appended after whatever FList already
									// holds, because this method does not clear the list first.
									FList.Add(access);
								}
							}
							else
								this.RaiseInvalidExtensionError();
						}
					}
					else
						this.RaiseInvalidExtensionError();
				}
				else
					this.RaiseInvalidExtensionError();
			}
			finally
			{
				// The parse tree is freed in the finally block, so it is released even when an
				// invalid-extension error is raised.
				object o = mainTag;
				SBUtils.__Global.FreeAndNil(ref o);
				mainTag = o as TElASN1ConstrainedTag;
			}
		}

		protected override void Dispose(bool Disposing)
		{
			if (!this.em)
			{
				try
				{
					if (Disposing)
					{
						// The entries are cleared before the list object itself is freed.
						ClearList();
						object o = FList;
						SBUtils.__Global.FreeAndNil(ref o);
						FList = o as ArrayList;
					}
				}
				finally
				{
					// Base disposal runs even if freeing the list throws.
					base.Dispose(Disposing);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public TElAccessDescription GetAccessDescriptions(int Index) =>
			FList[Index] as TElAccessDescription;

    /// <summary>
    ///  Constructs an object ot the <see cref="TElAuthorityInformationAccessExtension"/> class.
    /// </summary>
    /// <remarks> 
    ///  Constructs an object of the <see cref="TElAuthorityInformationAccessExtension"/> 
    ///  with standard settings for the content of the extension.
    /// </remarks>
    public TElAuthorityInformationAccessExtension() =>
			FList = new ArrayList();

		/// <summary>
		/// Removes an access descriptions from the extension.
		/// </summary>
		/// <param name="Index">The index of access description which is to be removed.</param>
		public void Remove(int Index)
        {
			TElAccessDescription FAccessDescription = FList[Index] as TElAccessDescription;
			FList.RemoveAt(Index);
        }

    #region Properties

    /// <summary>
    ///  Returns a reference to the access descriptions.
    /// </summary>
    /// <remarks> 
    ///  Use the <see cref="SBX509Ext.TElAuthorityInformationAccessExtension.Count"/> property 
    ///  to determine the number of the access descriptions in the Authority Information Access extension.
    /// </remarks>
    [IndexerName("AccessDescriptions")]
    public TElAccessDescription this[int Index] => GetAccessDescriptions(Index);

		/// <summary>
	    ///  Returns the count of the owned access descriptions.
		/// </summary>
		public int Count
		{
			get => GetCount();
			set => SetCount(value);
		}

    #endregion
  }
}
