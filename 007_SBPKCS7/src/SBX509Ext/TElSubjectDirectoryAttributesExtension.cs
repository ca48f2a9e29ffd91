using System.Runtime.InteropServices;
using System.IO;
using SBASN1Tree;
using SBPKCS7Utils;
using SBUtils;
namespace SBX509Ext
{
	/// <summary>
	///  This class represents a Subject Directory Attributes extension for X.509 version 3 certificate.
	/// </summary>
	/// <remarks> 
	///  Use this class to access the information in a Subject Directory Attributes extension for
	///  X.509 version 3 certificate.
	/// </remarks>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElSubjectDirectoryAttributesExtension : TElCustomExtension
	{
		/// <summary>
	    ///  Contains the attributes of the extension.
		/// </summary>
		private TElPKCS7Attributes FAttributes;

    /// <summary>
    ///  See <see cref="SBX509Ext.TElCustomExtension.Clear"/>.
    /// </summary>
    protected internal override void Clear()
    {
			base.Clear();
      FAttributes.Count = 0;
    }

    /// <summary>
    ///  Returns the default OID for the Subject Directory Attributes extension.
    /// </summary>
    /// <returns> the OID. </returns>
    /// <remarks> 
    ///  See <c>SB_CERT_OID_SUBJECT_DIRECTORY_ATTRIBUTES</c>
    ///  for the default OID which is returned from this method.
    /// </remarks>
    protected internal override byte[] GetOID() =>
			__Global.SB_CERT_OID_SUBJECT_DIRECTORY_ATTRIBUTES;

    /// <summary>
    ///  See <see cref="SBX509Ext.TElCustomExtension.SetOID"/>.
    /// </summary>
    protected internal override void SetOID(byte[] Value)
		{
		}

		protected internal override void SetValue(byte[] Value)
		{
			TElASN1ConstrainedTag mainTag = null;
			TElASN1ConstrainedTag AttrList, AttrItem, AttrSet;
			int i, j, Pos;
			byte[] EncodedValue = default;

			try
			{
				base.SetValue(Value);
				// The attribute count is reset before parsing, so a new value replaces the
				// previous attributes instead of adding to them.
				FAttributes.Count = 0;
				mainTag = new TElASN1ConstrainedTag();

				// Malformed input is ignored here without raising an error. Attributes then stays
				// empty, or holds only the items parsed before the bad one.
				if (mainTag.LoadFromBuffer(Value))
				{
					if (mainTag.Count == 1 && mainTag.GetField(0).CheckType((byte)(SBASN1.__Global.ASN1SEQUENCE | SBASN1.__Global.ASN1CONSTRUCTED), true))
					{
						AttrList = mainTag.GetField(0) as TElASN1ConstrainedTag;
						for (int lastItem = AttrList.Count - 1, itemIndex = 0; itemIndex <= lastItem; itemIndex++)
						{
							i = itemIndex;
							if (AttrList.GetField(i).CheckType((byte)(SBASN1.__Global.ASN1SEQUENCE | SBASN1.__Global.ASN1CONSTRUCTED), true))
							{
								AttrItem = AttrList.GetField(i) as TElASN1ConstrainedTag;
								// An attribute is a type OID followed by a SET of values. Items of
								// any other shape are skipped silently.
								if ((AttrItem.Count == 2) && (AttrItem.GetField(0).CheckType((byte)SBASN1.__Global.ASN1OBJECT, false)) && (AttrItem.GetField(1).CheckType((byte)(SBASN1.__Global.ASN1SET | SBASN1.__Global.ASN1CONSTRUCTED), true)))
								{
									//got the required parameters, so we may save attribute stuff now.
									FAttributes.Count++;
									// The count is grown by one first, so the new last slot exists
									// and receives the type OID.
									FAttributes[FAttributes.Count - 1] = (AttrItem.GetField(0) as TElASN1SimpleTag).Content;
									AttrSet = AttrItem.GetField(1) as TElASN1ConstrainedTag;
									for (int lastValue = AttrSet.Count - 1, valueIndex = 0; valueIndex <= lastValue; valueIndex++)
									{
										j = valueIndex;
										Pos = 0;
										AttrSet.GetField(j).SaveToBuffer(ref EncodedValue, ref Pos);
										SBUtils.__Global.SetLength(ref EncodedValue, Pos);
										AttrSet.GetField(j).SaveToBuffer(ref EncodedValue, ref Pos);
										SBUtils.__Global.SetLength(ref EncodedValue, Pos);
										FAttributes.get_Values(i).Add(EncodedValue);
									}
								}
							}
						}
					}
				}
			}
			finally
			{
				// The parse tree is freed in the finally block, so it is released even if parsing
				// throws.
				object o = mainTag;
				SBUtils.__Global.FreeAndNil(ref o);
				mainTag = o as TElASN1ConstrainedTag;
			}
		}

		protected override void Dispose(bool Disposing)
		{
			if (!em)
			{
				try
				{
					if (Disposing)
					{
						// The attributes object is freed only on explicit disposal, never from the
						// finalizer path.
						object o = FAttributes;
						SBUtils.__Global.FreeAndNil(ref o);
						FAttributes = o as TElPKCS7Attributes;
					}
				}
				finally
				{
					// Base disposal runs even if freeing the attributes throws.
					base.Dispose(Disposing);
				}
			}
		}

    /// <summary>
    ///  Constructs an object ot the <see cref="TElSubjectDirectoryAttributesExtension"/> class.
    /// </summary>
    /// <remarks> 
    ///  Constructs an object of the <see cref="TElSubjectDirectoryAttributesExtension"/> 
    ///  with standard settings for the content of the extension.
    /// </remarks>
    public TElSubjectDirectoryAttributesExtension() =>
			FAttributes = new TElPKCS7Attributes();

    #region Properties
    /// <summary>
    ///  Returns the reference to the object of the <see cref="TElPKCS7Attributes"/> class  
    ///  for work with extension's attributes.
    /// </summary>
    /// <remarks> 
    ///  See <see cref="SBPKCS7Utils.TElPKCS7Attributes"/> for more details.
    /// </remarks>
    public TElPKCS7Attributes Attributes => FAttributes;

	#endregion
  }
}
