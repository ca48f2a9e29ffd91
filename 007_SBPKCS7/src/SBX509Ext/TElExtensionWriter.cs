/*
 * Serializes a TElCertificateExtensions object into DER bytes for an X.509 extensions block.
 * WriteExtensions reads the Included bitmask, calls one WriteExtension… method per set bit,
 * appends every entry from the object's other-extensions list, and joins the results into one
 * SEQUENCE. That SEQUENCE is optionally wrapped in an explicit [3] tag. Each per-extension method
 * builds its inner value and hands it to WriteExtension, which produces the common OID / critical
 * / OCTET STRING wrapper. Several methods encode with the SBASN1 helpers and then overwrite the
 * first byte to turn a universal tag into a context-specific one.
 */
using System;
using SBUtils;
using SBPKCS7Utils;
namespace SBX509Ext
{
	public class TElExtensionWriter
	{
		/// <summary>
		/// The extensions object whose flags and sub-objects every Write method reads; it is
		/// exposed as Extensions, and some methods reach it through that property instead.
		/// </summary>
		private TElCertificateExtensions FCertificateExtensions;
		/// <summary>
		/// Chooses whether WriteExtensions wraps its output in the [3] tag; it defaults to true
		/// from the constructor's CertExtensions argument and can be changed through UseA3Prefix.
		/// </summary>
		private bool FUseA3Prefix;
		
		public TElExtensionWriter(TElCertificateExtensions Exts, bool CertExtensions = true)
		{
			FCertificateExtensions = Exts;
			FUseA3Prefix = CertExtensions;

        }

        /// <summary>
        /// Builds the full Extensions SEQUENCE. The output order is fixed by the order of the if
        /// statements below, not by the bit values. For example, Basic Constraints (bit 256) is
        /// written third, after the two key identifiers.
        /// </summary>
        public byte[] WriteExtensions()
		{
			byte[] result = null;
			ArrayList lst = new  ArrayList();
			try
			{
				// Each test masks one bit of Included; a set bit adds that extension's complete
				// DER encoding to lst.
				if ((bool)((1 & FCertificateExtensions.Included) == 1)) lst.Add(this.WriteExtensionAuthorityKeyIdentifier());
				if ((bool)((2 & FCertificateExtensions.Included) == 2)) lst.Add(this.WriteExtensionSubjectKeyIdentifier());
				if ((bool)((256 & FCertificateExtensions.Included) == 256)) lst.Add(this.WriteExtensionBasicConstraints());
				if ((bool)((4 & FCertificateExtensions.Included) == 4)) lst.Add(this.WriteExtensionKeyUsage());
				if ((bool)((8 & FCertificateExtensions.Included) == 8)) lst.Add(this.WriteExtensionPrivateKeyUsagePeriod());
				if ((bool)((16 & FCertificateExtensions.Included) == 16)) lst.Add(this.WriteExtensionCertificatePolicies());
				if ((bool)((32 & FCertificateExtensions.Included) == 32)) lst.Add(this.WriteExtensionPolicyMappings());
				if ((bool)((64 & FCertificateExtensions.Included) == 64)) lst.Add(this.WriteExtensionSubjectAltName());
				if ((bool)((128 & FCertificateExtensions.Included) == 128)) lst.Add(this.WriteExtensionIssuerAltName());
				if ((bool)((512 & FCertificateExtensions.Included) == 512)) lst.Add(this.WriteExtensionNameConstraints());
				if ((bool)((1024 & FCertificateExtensions.Included) == 1024)) lst.Add(this.WriteExtensionPolicyConstraints());
				if ((bool)((2048 & FCertificateExtensions.Included) == 2048)) lst.Add(this.WriteExtensionExtendedKeyUsage());
				if ((bool)((4096 & FCertificateExtensions.Included) == 4096)) lst.Add(this.WriteExtensionCRLDistributionPoints());
				if ((bool)((8192 & FCertificateExtensions.Included) == 8192)) lst.Add(this.WriteExtensionAuthorityInformationAccess());
				if ((bool)((FCertificateExtensions.Included & 16384) == 16384)) lst.Add(this.WriteExtensionNetscapeCertType());
				// The Netscape URL and text extensions share one writer. Each passes its own OID
				// and the UTF-8 bytes of the stored string content.
				if ((bool)((FCertificateExtensions.Included & 32768) == 32768)) lst.Add(this.WriteExtensionNetscapeString(__Global.SB_CERT_OID_NETSCAPE_BASE_URL.Data,
					SBUtils.__Global.StrToUTF8(Extensions.NetscapeBaseURL.Content)));
				if ((bool)((FCertificateExtensions.Included & 65536) == 65536)) lst.Add(this.WriteExtensionNetscapeString(__Global.SB_CERT_OID_NETSCAPE_REVOKE_URL.Data,
					SBUtils.__Global.StrToUTF8(Extensions.NetscapeRevokeURL.Content)));
				if ((bool)((FCertificateExtensions.Included & 131072) == 131072)) lst.Add(this.WriteExtensionNetscapeString(__Global.SB_CERT_OID_NETSCAPE_CA_REVOKE_URL.Data,
					SBUtils.__Global.StrToUTF8(Extensions.NetscapeCARevokeURL.Content)));
				if ((bool)((FCertificateExtensions.Included & 262144) == 262144)) lst.Add(this.WriteExtensionNetscapeString(__Global.SB_CERT_OID_NETSCAPE_RENEWAL_URL.Data,
					SBUtils.__Global.StrToUTF8(Extensions.NetscapeRenewalURL.Content)));
				if ((bool)((FCertificateExtensions.Included & 524288) == 524288)) lst.Add(this.WriteExtensionNetscapeString(__Global.SB_CERT_OID_NETSCAPE_CA_POLICY.Data,
					SBUtils.__Global.StrToUTF8(Extensions.NetscapeCAPolicy.Content)));
				if ((bool)((FCertificateExtensions.Included & 1048576) == 1048576)) lst.Add(this.WriteExtensionNetscapeString(__Global.SB_CERT_OID_NETSCAPE_SERVER_NAME.Data,
					SBUtils.__Global.StrToUTF8(Extensions.NetscapeServerName.Content)));
				if ((bool)((FCertificateExtensions.Included & 2097152) == 2097152)) lst.Add(this.WriteExtensionNetscapeString(__Global.SB_CERT_OID_NETSCAPE_COMMENT.Data,
					SBUtils.__Global.StrToUTF8(Extensions.NetscapeComment.Content)));
				// The common name is written as a non-critical extension whose value is a
				// PrintableString. It is built directly here rather than through a dedicated
				// method.
				if ((bool)((FCertificateExtensions.Included & 4194304) == 4194304)) lst.Add(this.WriteExtension(SBUtils.__Global.SB_CERT_OID_COMMON_NAME.Data, false, 
					SBASN1.__Global.WritePrintableString(SBUtils.__Global.StrToUTF8(Extensions.CommonName.Content))));
				// Subject Directory Attributes needs its flag bit and at least one attribute; with
				// zero attributes it is left out even when the bit is set.
				if ((bool)(((FCertificateExtensions.Included & 8388608) == 8388608) && (FCertificateExtensions.SubjectDirectoryAttributes.Attributes.Count > 0)))
					lst.Add(this.WriteExtensionSubjectDirectoryAttributes());

				// Extensions not covered by the flags are appended after all flagged ones, using
				// each stored OID, critical flag and raw value unchanged.
				int i = FCertificateExtensions.OtherCount - 1;
				for (int index = 0; index <= i; index++)
					lst.Add(this.WriteExtension(FCertificateExtensions[index].OID, FCertificateExtensions[index].Critical, FCertificateExtensions[index].Value));

				result = SBASN1.__Global.WriteSequence(lst);
				// 0xA3 is the constructed context tag [3] that holds extensions inside a
				// certificate body. With a 10-byte sequence, the result becomes A3, the WriteSize
				// encoding of 10, and then the 10 bytes.
				if ((bool)(this.FUseA3Prefix))
				{
					int resultLength;
					// A null result is treated as length 0, so the prefix still gets a valid size
					// field.
					if (result != null) resultLength = result.Length; else
					{
						resultLength = 0;
					}
					result = (byte[])(((TBufferTypeConst)"\xa3") + SBASN1.__Global.WriteSize((uint)resultLength) + result);
				}
			}
			finally
			{
				// The list is released in finally, so it is freed even if one of the writers
				// throws.
				object obj = lst;
				SBUtils.__Global.FreeAndNil(ref obj);
				lst = obj as ArrayList;
			}

			return result;
		}
		
		/// <summary>
		/// Common wrapper for every extension: a SEQUENCE of the OID, the critical BOOLEAN and the
		/// value as an OCTET STRING. The Value passed in must already be the complete DER encoding
		/// of the extension's content.
		/// </summary>
		public byte[] WriteExtension(byte[] OID, bool Critical, byte[] Value)
		{
			byte[][] buffers = null;

			SBUtils.__Global.SetLength(ref buffers, 3);
			buffers[0] = SBASN1.__Global.WriteOID(OID);
			// The critical BOOLEAN is always written, including when it is false.
			buffers[1] = SBASN1.__Global.WriteBoolean(Critical);
			buffers[2] = SBASN1.__Global.WriteOctetString(Value);
			return SBASN1.__Global.WriteSequence(buffers);
		}

		/// <summary>
		/// The CA BOOLEAN is always written. The path length INTEGER is added only when
		/// PathLenConstraint is zero or more, so a negative value means "no limit" and leaves the
		/// field out.
		/// </summary>
		public byte[] WriteExtensionBasicConstraints()
		{
			byte[][] buffers = null;
			SBUtils.__Global.SetLength(ref buffers, 1);
			buffers[0] = SBASN1.__Global.WriteBoolean(FCertificateExtensions.BasicConstraints.CA);
			if ((int)FCertificateExtensions.BasicConstraints.PathLenConstraint >= 0)
		    {
				int pathLenConstraint = FCertificateExtensions.BasicConstraints.PathLenConstraint;
                // The buffer array grows from one slot to two only in this branch, so the sequence
                // holds one or two elements.
                SBUtils.__Global.SetLength(ref buffers, 2);
                
				buffers[1] = SBASN1.__Global.WriteInteger(SBUtils.__Global.SwapSomeInt(pathLenConstraint), 2);
			}
			return WriteExtension(__Global.SB_CERT_OID_BASIC_CONSTRAINTS.Data, (bool)FCertificateExtensions.BasicConstraints.Critical, 
				SBASN1.__Global.WriteSequence(buffers));
		}

		/// <summary>
		/// Packs the key usage flags into a two-byte BIT STRING. digitalSignature is the top bit of
		/// the first byte, and decipherOnly is the top bit of the second. For example,
		/// DigitalSignature plus KeyCertSign gives ku1 = 128|4 = 0x84 and ku2 = 0.
		/// </summary>
		public byte[] WriteExtensionKeyUsage()
		{
			byte ku1 = 0;
			byte ku2 = 0;

			if ((bool)(FCertificateExtensions.KeyUsage.DigitalSignature)) ku1 |= (byte)128;
			if ((bool)(FCertificateExtensions.KeyUsage.NonRepudiation)) ku1 |= (byte)64;
			if ((bool)(FCertificateExtensions.KeyUsage.KeyEncipherment)) ku1 |= (byte)32;
			if ((bool)(FCertificateExtensions.KeyUsage.DataEncipherment)) ku1 |= (byte)16;
			if ((bool)(FCertificateExtensions.KeyUsage.KeyAgreement)) ku1 |= (byte)8;
			if ((bool)(FCertificateExtensions.KeyUsage.KeyCertSign)) ku1 |= (byte)4;
			if ((bool)(FCertificateExtensions.KeyUsage.CRLSign)) ku1 |= (byte)2;
			if ((bool)(FCertificateExtensions.KeyUsage.EncipherOnly)) ku1 |= (byte)1;
			if ((bool)(FCertificateExtensions.KeyUsage.DecipherOnly)) ku2 |= (byte)128;
			byte[] data = null;

			// Both bytes are always emitted, even when ku2 is zero.
			SBUtils.__Global.SetLength(ref data, 2);
			data[0] = ku1;
			data[1] = ku2;
			return WriteExtension(__Global.SB_CERT_OID_KEY_USAGE.Data, (bool)FCertificateExtensions.KeyUsage.Critical, 
				SBASN1.__Global.WriteBitString(data));
		}

		/// <summary>
		/// Writes NotBefore and NotAfter as GeneralizedTime values. The universal tag byte of each
		/// is then replaced with implicit context tags [0] (0x80) and [1] (0x81).
		/// </summary>
		public byte[] WriteExtensionPrivateKeyUsagePeriod()
		{
			byte[][] buffers = null;

			SBUtils.__Global.SetLength(ref buffers, 2);
			byte[] S = SBASN1.__Global.WriteGeneralizedTime(FCertificateExtensions.PrivateKeyUsagePeriod.NotBefore);
			// Only the tag byte changes; the length and time content written by
			// WriteGeneralizedTime stay as they are.
			S[0] = 128;
			buffers[0] = S;
			S = SBASN1.__Global.WriteGeneralizedTime(FCertificateExtensions.PrivateKeyUsagePeriod.NotAfter);
			S[0] = 129;
			buffers[1] = S;
			return WriteExtension(__Global.SB_CERT_OID_PRIVATE_KEY_USAGE_PERIOD.Data, (bool)FCertificateExtensions.PrivateKeyUsagePeriod.Critical, 
				SBASN1.__Global.WriteSequence(buffers));
		}
		
		/// <summary>
		/// Encodes the subject alternative name through an ASN.1 tag tree. Its serialized bytes
		/// become the extension value as they are, with no further wrapping.
		/// </summary>
		public byte[] WriteExtensionSubjectAltName()
		{
			SBASN1Tree.TElASN1ConstrainedTag tag = new SBASN1Tree.TElASN1ConstrainedTag();
			byte[] Buffer = null;
			int Size;

			try
			{
				FCertificateExtensions.SubjectAlternativeName.Content.SaveToTag(tag);

				// The first SaveToBuffer call starts with Size 0 and reports the required length
				// in Size. The buffer is then sized to that length and the tag is written in the
				// second call. The final SetLength trims the buffer to the size actually written.
				Size = 0;
				tag.SaveToBuffer(ref Buffer, ref Size);
				SBUtils.__Global.SetLength(ref Buffer, Size);
				tag.SaveToBuffer(ref Buffer, ref Size);
				SBUtils.__Global.SetLength(ref Buffer, Size);
			}
			finally
			{
				// The temporary tag object is freed in finally, so it is released even when
				// SaveToTag or SaveToBuffer throws.
				object obj = tag;
				SBUtils.__Global.FreeAndNil(ref obj);
				tag = obj as SBASN1Tree.TElASN1ConstrainedTag;
			}

			return WriteExtension(__Global.SB_CERT_OID_SUBJECT_ALTERNATIVE_NAME.Data, (bool)FCertificateExtensions.SubjectAlternativeName.Critical, 
				Buffer);
			
		}
		
		/// <summary>
		/// Same two-pass tag serialization as the subject alternative name, applied to the issuer
		/// alternative name content.
		/// </summary>
		public byte[] WriteExtensionIssuerAltName()
		{
			byte[] Buffer = null;
			int i;
			SBASN1Tree.TElASN1ConstrainedTag tag = new SBASN1Tree.TElASN1ConstrainedTag();

			try
			{
				FCertificateExtensions.IssuerAlternativeName.Content.SaveToTag(tag);
				
				i = 0;
				tag.SaveToBuffer(ref Buffer, ref i);
				SBUtils.__Global.SetLength(ref Buffer, i);
				tag.SaveToBuffer(ref Buffer, ref i);
				SBUtils.__Global.SetLength(ref Buffer, i);

			}
			finally
			{
				object obj = tag;
				SBUtils.__Global.FreeAndNil(ref obj);
				tag = obj as SBASN1Tree.TElASN1ConstrainedTag;
			}
			return WriteExtension(__Global.SB_CERT_OID_ISSUER_ALTERNATIVE_NAME.Data, (bool)FCertificateExtensions.IssuerAlternativeName.Critical, 
				Buffer);
		}

		/// <summary>
		/// The six standard purposes are written first, in a fixed order, as OIDs. The custom
		/// purpose OIDs follow in index order. When no usage is set, the value is an empty
		/// SEQUENCE.
		/// </summary>
		public byte[] WriteExtensionExtendedKeyUsage()
		{
			ArrayList lst = new  ArrayList();
			if ((bool)(FCertificateExtensions.ExtendedKeyUsage.ServerAuthentication)) lst.Add(SBASN1.__Global.WriteOID(((TBufferTypeConst)__Global.SB_CERT_OID_SERVER_AUTHENTICATION).Data));
			if ((bool)(FCertificateExtensions.ExtendedKeyUsage.ClientAuthentication)) lst.Add(SBASN1.__Global.WriteOID(((TBufferTypeConst)__Global.SB_CERT_OID_CLIENT_AUTHENTICATION).Data));
			if ((bool)(FCertificateExtensions.ExtendedKeyUsage.CodeSigning)) lst.Add(SBASN1.__Global.WriteOID(((TBufferTypeConst)__Global.SB_CERT_OID_CODE_SIGNING).Data));
			if ((bool)(FCertificateExtensions.ExtendedKeyUsage.EmailProtection)) lst.Add(SBASN1.__Global.WriteOID(((TBufferTypeConst)__Global.SB_CERT_OID_EMAIL_PROTECTION).Data));
			if ((bool)(FCertificateExtensions.ExtendedKeyUsage.TimeStamping)) lst.Add(SBASN1.__Global.WriteOID(((TBufferTypeConst)__Global.SB_CERT_OID_TIME_STAMPING).Data));
			if ((bool)(FCertificateExtensions.ExtendedKeyUsage.OCSPSigning)) lst.Add(SBASN1.__Global.WriteOID(((TBufferTypeConst)__Global.SB_CERT_OID_OCSP_SIGNING).Data));
			int i = FCertificateExtensions.ExtendedKeyUsage.CustomUsageCount - 1;
			for (int index = 0; index <= i; index++)
				lst.Add(SBASN1.__Global.WriteOID(FCertificateExtensions.ExtendedKeyUsage[index]));
			return WriteExtension(__Global.SB_CERT_OID_EXTENDED_KEY_USAGE.Data, (bool)FCertificateExtensions.ExtendedKeyUsage.Critical, 
				SBASN1.__Global.WriteSequence(lst));
		}

		/// <summary>
		/// Each mapping becomes a SEQUENCE of the issuer-domain and subject-domain policy OIDs. The
		/// outer SEQUENCE holds one such pair per mapping, in index order.
		/// </summary>
		public byte[] WriteExtensionPolicyMappings()
		{
			byte[][] lst = null;
			SBUtils.__Global.SetLength(ref lst, FCertificateExtensions.PolicyMappings.Count);
			byte[][] pm = null;
			SBUtils.__Global.SetLength(ref pm, 2);
			int i = FCertificateExtensions.PolicyMappings.Count - 1;
			for (int index = 0; index <= i; index++)
		    {
		        // pm is reused for every mapping: both slots are refilled before WriteSequence
		        // encodes the pair into lst[index].
		        pm[0] = SBASN1.__Global.WriteOID(this.Extensions.PolicyMappings[index].IssuerDomainPolicy);
		        pm[1] = SBASN1.__Global.WriteOID(this.Extensions.PolicyMappings[index].SubjectDomainPolicy);
				lst[index] = SBASN1.__Global.WriteSequence(pm);
			}
			return WriteExtension(__Global.SB_CERT_OID_POLICY_MAPPINGS.Data, (bool)FCertificateExtensions.PolicyMappings.Critical, 
				SBASN1.__Global.WriteSequence(lst));
		}

		/// <summary>
		/// Builds the permitted subtrees as [0] (0xA0) and the excluded subtrees as [1] (0xA1)
		/// inside an outer SEQUENCE. Each subtree is a SEQUENCE of the general name, the minimum as
		/// [0], and the maximum as [1] when it is positive.
		/// </summary>
		public byte[] WriteExtensionNameConstraints()
		{
			byte[][] ms = null, nc = null;
			// nc holds the three parts of one subtree and is refilled on every pass; tmp holds the
			// optional permitted and excluded sections.
			SBUtils.__Global.SetLength(ref nc, 3);
			SBUtils.__Global.SetLength(ref ms, FCertificateExtensions.NameConstraints.PermittedCount);
			byte[][] tmp = null;
			SBUtils.__Global.SetLength(ref tmp, 2);
			byte[] e = null;

			int i = FCertificateExtensions.NameConstraints.PermittedCount - 1;
			for (int index = 0; index <= i; index++)
		
		    {
				TElGeneralName gn = FCertificateExtensions.NameConstraints[index].Base;
				SBASN1Tree.TElASN1SimpleTag tag = new SBASN1Tree.TElASN1SimpleTag();
				gn.SaveToTag(tag);
				int Size = 0;
                tag.SaveToBuffer(ref e, ref Size);
				SBUtils.__Global.SetLength(ref e, Size);
                tag.SaveToBuffer(ref e, ref Size);
				SBUtils.__Global.SetLength(ref e, Size);
				// The general name is stored as serialized by the tag, with no extra tag byte
				// change.
				nc[0] = e;
				e = SBASN1.__Global.WriteInteger(FCertificateExtensions.NameConstraints[index].Minimum, 2);
				// The INTEGER's universal tag is replaced with implicit [0] (0x80), so only the
				// tag byte differs from a plain INTEGER.
				e[0] = 128;
				nc[1] = e;
				e = SBASN1.__Global.WriteInteger(FCertificateExtensions.NameConstraints[index].Maximum, 2);
				e[0] = 129;
				// A Maximum of zero or less leaves nc[2] null, so no maximum is emitted for that
				// subtree.
				nc[2] = FCertificateExtensions.NameConstraints[index].Maximum > 0 ? e : null;

				ms[index] = SBASN1.__Global.WriteSequence(nc);
			}
			e = SBASN1.__Global.WriteSequence(ms);
			// 0xA0 retags the permitted SEQUENCE as constructed [0]. The section is stored only
			// when there is at least one permitted subtree, so tmp[0] stays null otherwise.
			e[0] =  160;
			if (FCertificateExtensions.NameConstraints.PermittedCount > 0)
				tmp[0] = e;


			// ms is resized to the excluded count and reused, so every slot up to that count is
			// rewritten by the loop below.
			SBUtils.__Global.SetLength(ref ms, FCertificateExtensions.NameConstraints.ExcludedCount);
			int j = FCertificateExtensions.NameConstraints.ExcludedCount - 1;
			for (int index = 0; index <= j; index++)
		    {
				TElGeneralName gn = FCertificateExtensions.NameConstraints.get_ExcludedSubtrees(index).Base;
				SBASN1Tree.TElASN1SimpleTag tag = new SBASN1Tree.TElASN1SimpleTag();
				gn.SaveToTag(tag);
				int Size = 0;
                tag.SaveToBuffer(ref e, ref Size);
				SBUtils.__Global.SetLength(ref e, Size);
                tag.SaveToBuffer(ref e, ref Size);
				SBUtils.__Global.SetLength(ref e, Size);
				nc[0] = e;
				e = SBASN1.__Global.WriteInteger(FCertificateExtensions.NameConstraints.get_ExcludedSubtrees(index).Minimum, 2);
				e[0] = 128;
				nc[1] = e;
				e = SBASN1.__Global.WriteInteger(FCertificateExtensions.NameConstraints.get_ExcludedSubtrees(index).Maximum, 2);
				e[0] = 129;
				nc[2] = FCertificateExtensions.NameConstraints.get_ExcludedSubtrees(index).Maximum > 0 ? e : null;

				ms[index] = SBASN1.__Global.WriteSequence(nc);
			}
		    e = SBASN1.__Global.WriteSequence(ms);
			// 0xA1 retags the excluded SEQUENCE as constructed [1]; tmp[1] stays null when there
			// are no excluded subtrees.
			e[0] = 161;
			if (FCertificateExtensions.NameConstraints.ExcludedCount > 0)
				tmp[1] = e;
			return WriteExtension(__Global.SB_CERT_OID_NAME_CONSTRAINTS.Data, (bool)FCertificateExtensions.NameConstraints.Critical, 
				SBASN1.__Global.WriteSequence(tmp));
		}

		/// <summary>
		/// Both values are always written: RequireExplicitPolicy as implicit [0] and
		/// InhibitPolicyMapping as implicit [1]. The retagging is done by replacing the first byte
		/// of each INTEGER encoding.
		/// </summary>
		public byte[] WriteExtensionPolicyConstraints()
		{
			byte[][] pb = null;
			SBUtils.__Global.SetLength(ref pb, 2);
			pb[0] = SBASN1.__Global.WriteInteger(FCertificateExtensions.PolicyConstraints.RequireExplicitPolicy, 2);
			pb[1] = SBASN1.__Global.WriteInteger(FCertificateExtensions.PolicyConstraints.InhibitPolicyMapping, 2);
			pb[0][0] = 128;
			pb[1][0] = 129;
			return WriteExtension(__Global.SB_CERT_OID_POLICY_CONSTRAINTS.Data, (bool)FCertificateExtensions.PolicyConstraints.Critical, 
				SBASN1.__Global.WriteSequence(pb));
		}

		/// <summary>
		/// Each policy is encoded by WritePolicyInformation, and the results are collected in index
		/// order into one SEQUENCE.
		/// </summary>
		public byte[] WriteExtensionCertificatePolicies()
		{
			byte[][] cp = null;
			SBUtils.__Global.SetLength(ref cp, FCertificateExtensions.CertificatePolicies.Count);
			int i = FCertificateExtensions.CertificatePolicies.Count - 1;
			for (int index = 0; index <= i; index++)
		    {
				byte[] B = WritePolicyInformation(FCertificateExtensions.CertificatePolicies[index]);
				cp[index] = B;
			}
			return WriteExtension(__Global.SB_CERT_OID_CERTIFICATE_POLICIES.Data, (bool)FCertificateExtensions.CertificatePolicies.Critical, 
				SBASN1.__Global.WriteSequence(cp));
		}

		/// <summary>
		/// The key identifier is always written, as implicit [0] OCTET STRING. The issuer names are
		/// added as [1] only when present, and the serial number as primitive [2] (0x82) only when
		/// it is non-empty. This keeps the fields in the order the SEQUENCE expects.
		/// </summary>
		public byte[] WriteExtensionAuthorityKeyIdentifier()
		{
			ArrayList tlst = new ArrayList();
			byte[] tmp = SBASN1.__Global.WriteOctetString(FCertificateExtensions.AuthorityKeyIdentifier.KeyIdentifier);
			tmp[0] = 128;
			tlst.Add((object)tmp);
			if ((bool)(FCertificateExtensions.AuthorityKeyIdentifier.AuthorityCertIssuer.Count > 0))
			{
				int j = 0;
				SBASN1Tree.TElASN1ConstrainedTag tag = new SBASN1Tree.TElASN1ConstrainedTag();
				try
				{
					FCertificateExtensions.AuthorityKeyIdentifier.AuthorityCertIssuer.SaveToTag(tag);
					j = 0;
					// tmp still holds the key identifier bytes here. SaveToBuffer's first pass
					// reports the size, and tmp is then resized and overwritten by the second
					// pass.
					tag.SaveToBuffer(ref tmp, ref j);
					SBUtils.__Global.SetLength(ref tmp, j);
					tag.SaveToBuffer(ref tmp, ref j);
					SBUtils.__Global.SetLength(ref tmp, j);
				}
				finally
				{
					object obj = tag;
					SBUtils.__Global.FreeAndNil(ref obj);
					tag = obj as SBASN1Tree.TElASN1ConstrainedTag;
				}
				// 0xA1 replaces the serialized tag's first byte so that the issuer general names
				// appear as constructed [1].
				tmp[0] = 161;
				tlst.Add((object)tmp);
			}
			// A null serial and an empty serial both give length 0, and in both cases the [2]
			// field is omitted.
			tmp = FCertificateExtensions.AuthorityKeyIdentifier.AuthorityCertSerial;

		    byte[] z = tmp;

		    int zL;
		    if (z != null) zL = z.Length; else
		    {
		        zL = 0;
		    }

		    if ((zL != 0))
				tlst.Add((object)SBASN1.__Global.WritePrimitive(130, tmp));
			return WriteExtension(__Global.SB_CERT_OID_AUTHORITY_KEY_IDENTIFIER.Data, (bool)FCertificateExtensions.AuthorityKeyIdentifier.Critical, 
				SBASN1.__Global.WriteSequence(tlst));
		}

		/// <summary>
		/// One DistributionPoint SEQUENCE per entry, built by WriteDistributionPoint, collected in
		/// index order.
		/// </summary>
		public byte[] WriteExtensionCRLDistributionPoints()
		{
			byte[][] cp = null;
			SBUtils.__Global.SetLength(ref cp, FCertificateExtensions.CRLDistributionPoints.Count);
			int i = FCertificateExtensions.CRLDistributionPoints.Count - 1;
			for (int index = 0; index <= i; index++)
			{
				byte[] b = WriteDistributionPoint(FCertificateExtensions.CRLDistributionPoints[index]);

				cp[index] = b;
			}
			return WriteExtension(__Global.SB_CERT_OID_CRL_DISTRIBUTION_POINTS.Data, (bool)FCertificateExtensions.CRLDistributionPoints.Critical, 
				SBASN1.__Global.WriteSequence(cp));
		}

		/// <summary>
		/// Each access description is a SEQUENCE of the access method OID and the serialized access
		/// location general name. The outer SEQUENCE lists them in index order.
		/// </summary>
		public byte[] WriteExtensionAuthorityInformationAccess()
		{
			byte[][] cp = null;
			SBUtils.__Global.SetLength(ref cp, FCertificateExtensions.AuthorityInformationAccess.Count);

			byte[][] AD = null;
			// AD is reused across iterations; both slots are reassigned before each WriteSequence
			// call.
			SBUtils.__Global.SetLength(ref AD, 2);

			int i = FCertificateExtensions.AuthorityInformationAccess.Count - 1;
			for (int index = 0; index <= i; index++)
			{
				TElAccessDescription accessDesc = FCertificateExtensions.AuthorityInformationAccess[index];
				AD[0] = SBASN1.__Global.WriteOID(accessDesc.AccessMethod);
				SBASN1Tree.TElASN1SimpleTag tag = new SBASN1Tree.TElASN1SimpleTag();

				try
				{
					// The location is serialized through a fresh simple tag that is freed in
					// finally, even when serialization fails.
					accessDesc.AccessLocation.SaveToTag(tag);

					int j = 0;
                    byte[] b = null;
					tag.SaveToBuffer(ref b, ref j);
					SBUtils.__Global.SetLength(ref b, j);
					tag.SaveToBuffer(ref b, ref j);
					SBUtils.__Global.SetLength(ref b, j);
					AD[1] = b;
                }
				finally
				{
					object obj = tag;
					SBUtils.__Global.FreeAndNil(ref obj);
					tag = obj as SBASN1Tree.TElASN1SimpleTag;
				}

				cp[index] = SBASN1.__Global.WriteSequence(AD);
			}
			return WriteExtension(__Global.SB_CERT_OID_AUTHORITY_INFORMATION_ACCESS.Data, (bool)FCertificateExtensions.AuthorityInformationAccess.Critical, 
				SBASN1.__Global.WriteSequence(cp));
		}

		/// <summary>
		/// Maps CertType bits to a one-byte BIT STRING, filling from the top bit down. Bits 1, 2, 4
		/// and 8 go to 128, 64, 32 and 16, and bits 16, 32 and 64 go to 4, 2 and 1; the 8 position
		/// of the output byte is never set. For example, CertType 1|16 gives 0x84. The extension is
		/// always written as non-critical.
		/// </summary>
		public byte[] WriteExtensionNetscapeCertType()
		{
			byte[] buf = null;
			byte b = 0;
			if ((bool)((this.Extensions.NetscapeCertType.CertType & 1) == 1)) b |= (byte)128;
			if ((bool)((this.Extensions.NetscapeCertType.CertType & 2) == 2)) b |= (byte)64;
			if ((bool)((this.Extensions.NetscapeCertType.CertType & 4) == 4)) b |= (byte)32;
			if ((bool)((this.Extensions.NetscapeCertType.CertType & 8) == 8)) b |= (byte)16;
			if ((bool)((this.Extensions.NetscapeCertType.CertType & 16) == 16)) b |= (byte)4;
			if ((bool)((this.Extensions.NetscapeCertType.CertType & 32) == 32)) b |= (byte)2;
			if ((bool)((this.Extensions.NetscapeCertType.CertType & 64) == 64)) b |= (byte)1;
			SBUtils.__Global.SetLength(ref buf, 1);
			buf[0] = b;
			return WriteExtension(__Global.SB_CERT_OID_NETSCAPE_CERT_TYPE.Data, false, SBASN1.__Global.WriteBitString(buf));
		}

		/// <summary>
		/// 22 is the universal IA5String tag, so the value is the given bytes wrapped as an
		/// IA5String. It is always non-critical.
		/// </summary>
		public byte[] WriteExtensionNetscapeString(byte[] AOID, byte[] ANetStr)
		{
			return this.WriteExtension(AOID, false, SBASN1.__Global.WritePrimitive((byte)22, ANetStr));
		}
		
		/// <summary>
		/// The key identifier is wrapped in an OCTET STRING here, and WriteExtension then wraps
		/// that encoding in the extension's own OCTET STRING.
		/// </summary>
		public byte[] WriteExtensionSubjectKeyIdentifier()
		{
			byte[] v = SBASN1.__Global.WriteOctetString(this.Extensions.SubjectKeyIdentifier.KeyIdentifier);
			return WriteExtension(__Global.SB_CERT_OID_SUBJECT_KEY_IDENTIFIER.Data, (bool)this.Extensions.SubjectKeyIdentifier.Critical, v);
		}

		/// <summary>
		/// Builds a PolicyInformation SEQUENCE: the policy OID, then a qualifiers SEQUENCE only if
		/// a CPS URI or a user notice is present. The CPS qualifier, when present, comes before the
		/// user-notice qualifier.
		/// </summary>
		public byte[] WritePolicyInformation(TElSinglePolicyInformation P)
		{
			ArrayList PolicyBuffers = new  ArrayList();
			ArrayList UserNoticeBuffers = new  ArrayList();
			ArrayList UserNoticeInternalBuffers = new  ArrayList();
			try
			{
				PolicyBuffers.Add(SBASN1.__Global.WriteOID(P.PolicyIdentifier));
				string cpsUri = P.CPSURI;
				int cpsUriLength;
				// A null URI counts as length 0 and skips the CPS qualifier.
				if (cpsUri != null) cpsUriLength = cpsUri.Length; else
				{
					cpsUriLength = 0;
				}

				if ((cpsUriLength > 0))
				{
					UserNoticeInternalBuffers.Add(SBASN1.__Global.WriteOID(((TBufferTypeConst)__Global.SB_CERT_OID_CPS_QUALIFIER).Data));
					// The CPS URI is written as an IA5String (tag 22).
					UserNoticeInternalBuffers.Add(SBASN1.__Global.WriteStringPrimitive(22, P.CPSURI));
					UserNoticeBuffers.Add(SBASN1.__Global.WriteSequence(UserNoticeInternalBuffers));
				}
				string organization = P.FUserNotice.FOrganization;
				int organizationLength;
				if (organization != null) organizationLength = organization.Length; else
				{
					organizationLength = 0;
				}

				// A user notice is emitted when any one of organization, explicit text or notice
				// numbers is non-empty. The checks stop at the first one found.
				bool hasText;
				if (organizationLength > 0) hasText = true; else
				{
					string explicitText = P.FUserNotice.FExplicitText;
					int explicitTextLength;
					if (explicitText != null) explicitTextLength = explicitText.Length; else
					{
						explicitTextLength = 0;
					}

					hasText = explicitTextLength > 0;
				}
				bool hasUserNotice;
				if (hasText) hasUserNotice = true; else
				{
					int[] noticeNumbers = P.FUserNotice.FNoticeNumbers;
					int noticeNumbersLength;
					if (noticeNumbers != null) noticeNumbersLength = noticeNumbers.Length; else
					{
						noticeNumbersLength = 0;
					}

					hasUserNotice = noticeNumbersLength > 0;
				}
				if ((bool)(hasUserNotice))
				{
					// The list is cleared because it may still hold the CPS qualifier parts, which
					// were already encoded into UserNoticeBuffers.
					UserNoticeInternalBuffers.Clear();
					ArrayList noticeBuffers = new ArrayList();
					ArrayList noticeRefBuffers = new  ArrayList();
					ArrayList noticeNumberBuffers = new  ArrayList();
					UserNoticeInternalBuffers.Add(SBASN1.__Global.WriteOID(((TBufferTypeConst)__Global.SB_CERT_OID_USER_NOTICE_QUALIFIER).Data));
					// Once a user notice is emitted, the notice reference always includes the
					// organization IA5String and the notice-number SEQUENCE, even if either is
					// empty.
					noticeRefBuffers.Add(SBASN1.__Global.WriteStringPrimitive(22, P.UserNotice.Organization));

					int i = P.UserNotice.NoticeNumbersCount - 1;

					for (int index = 0; index <= i; index++)
			    		noticeNumberBuffers.Add(SBASN1.__Global.WriteInteger(P.UserNotice[index], 2));
		    		noticeRefBuffers.Add(SBASN1.__Global.WriteSequence(noticeNumberBuffers));
		    		noticeBuffers.Add(SBASN1.__Global.WriteSequence(noticeRefBuffers));
					// The explicit text follows the notice reference as a VisibleString.
					noticeBuffers.Add(SBASN1.__Global.WriteVisibleString(P.UserNotice.ExplicitText));
					UserNoticeInternalBuffers.Add(SBASN1.__Global.WriteSequence(noticeBuffers));

					// The three helper lists are freed right after the user notice SEQUENCE has
					// been encoded from them.
					object obj = noticeBuffers;
					SBUtils.__Global.FreeAndNil(ref obj);
					noticeBuffers = obj as ArrayList;
					obj = noticeRefBuffers;
					SBUtils.__Global.FreeAndNil(ref obj);
					noticeRefBuffers = obj as ArrayList;
					obj = noticeNumberBuffers;
					SBUtils.__Global.FreeAndNil(ref obj);
					noticeNumberBuffers = obj as ArrayList;

					UserNoticeBuffers.Add(SBASN1.__Global.WriteSequence(UserNoticeInternalBuffers));
				}
				// If neither qualifier was built, the policy SEQUENCE holds only the OID.
				if (UserNoticeBuffers.Count > 0)
					PolicyBuffers.Add(SBASN1.__Global.WriteSequence(UserNoticeBuffers));
				return SBASN1.__Global.WriteSequence(PolicyBuffers);
			}
			finally
			{
			}
		}

		/// <summary>
		/// Builds a DistributionPoint SEQUENCE with up to three optional fields, kept in tag order:
		/// name [0], reasons [1] and CRL issuer [2]. tmp starts empty and grows by one slot for
		/// each field that is included, so with no fields the result is an empty SEQUENCE.
		/// </summary>
		public byte[] WriteDistributionPoint(TElDistributionPoint P)
		{
			byte[][] tmp = 	null;
			SBUtils.__Global.SetLength(ref tmp, 0);

			byte[] d = null;

			// The name is written only when it has entries and bit 1 of Included is set.
			if ((bool)(P.Name.Count > 0 && (1 & P.Included) == 1))
		    {
				SBASN1Tree.TElASN1ConstrainedTag tag = new SBASN1Tree.TElASN1ConstrainedTag();
				try
		        {
					P.Name.SaveToTag(tag);

					int size = 0;
					tag.SaveToBuffer(ref  d, ref size);
					
					SBUtils.__Global.SetLength(ref d, size);
					tag.SaveToBuffer(ref  d, ref size);

					SBUtils.__Global.SetLength(ref d, size);
					// The serialized names are retagged as [0] (0xA0) and then wrapped again in a
					// [0] (0xA0) primitive by WritePrimitive.
					d[0] = 160;
				}
				finally
				{
					object obj = tag;
					SBUtils.__Global.FreeAndNil(ref obj);
					tag = obj as SBASN1Tree.TElASN1ConstrainedTag;
				}

				SBUtils.__Global.SetLength(ref tmp, 1);
					
				tmp[0] = SBASN1.__Global.WritePrimitive(160, d);
			}

			// Bit 4 of Included adds the reason flags, which are remapped into BIT STRING
			// positions. Bit 1 maps to 1, bit 2 to 64, and bit 64 to 2. For example, ReasonFlags
			// 2|4 gives Flags 64|32 = 0x60, a one-byte bit string.
			if ((4 & P.Included) == 4)
			    {
				ushort Flags = 0;
				if ((bool)((1024 & P.ReasonFlags) == 1024)) Flags |= (ushort)0x8000;
				if ((bool)((512 & P.ReasonFlags) == 512)) Flags |= (ushort)1;
				if ((bool)((256 & P.ReasonFlags) == 256)) Flags |= (ushort)256;
				if ((bool)((128 & P.ReasonFlags) == 128)) Flags |= (ushort)128;
				if ((bool)((1 & P.ReasonFlags) == 1)) Flags |= (ushort)1;
				if ((bool)((2 & P.ReasonFlags) == 2)) Flags |= (ushort)64;
				if ((bool)((4 & P.ReasonFlags) == 4)) Flags |= (ushort)32;
				if ((bool)((8 & P.ReasonFlags) == 8)) Flags |= (ushort)16;
				if ((bool)((16 & P.ReasonFlags) == 16)) Flags |= (ushort)8;
				if ((bool)((32 & P.ReasonFlags) == 32)) Flags |= (ushort)4;
				if ((bool)((64 & P.ReasonFlags) == 64)) Flags |= (ushort)2;

				// Only values above 255, which come from the 256 and 1024 reason bits, need a
				// second byte. That byte holds the high part of Flags after the low byte.
				if ((int) Flags > 255)
					d = SBASN1.__Global.WriteBitString(new byte[] { (byte)(Flags & 0xff), (byte)(Flags >> 8) });
				else
					d = SBASN1.__Global.WriteBitString(SBUtils.__Global.GetByteArrayFromByte((byte)Flags));

				// 0x81 retags the BIT STRING as implicit [1].
				d[0] = 129;
				byte[][] current = tmp;
				int count;
				if (current != null) count = current.Length; else
				{
					count = 0;
				}
				// tmp grows by one, and the new last slot receives the reasons field. That slot is
				// index 0 if no name was written and index 1 otherwise.
				SBUtils.__Global.SetLength(ref tmp, count + 1);
				byte[][] target = tmp;
				byte[][] resized = tmp;
				int newCount;
				if (resized != null) newCount = resized.Length; else
				{
					newCount = 0;
				}

				target[newCount - 1] = d;
			}
			// The CRL issuer needs both a non-empty name list and bit 2 of Included.
			if ((bool)(P.CRLIssuer.Count > 0 && (2 & P.Included) == 2))
			    {
				SBASN1Tree.TElASN1ConstrainedTag tag = new SBASN1Tree.TElASN1ConstrainedTag();
				try
				{
					P.CRLIssuer.SaveToTag(tag);
					int size = 0;
					d = null;
					tag.SaveToBuffer(ref d, ref size);
					SBUtils.__Global.SetLength(ref d, size);
					tag.SaveToBuffer(ref d, ref size);
					SBUtils.__Global.SetLength(ref d, size);
					// 0xA2 retags the serialized issuer names as constructed [2].
					d[0] = 162;
				}
				finally
				{
					object obj = tag;
					SBUtils.__Global.FreeAndNil(ref obj);
					tag = obj as SBASN1Tree.TElASN1ConstrainedTag;
				}

				byte[][] current = tmp;
				int count;
				if (current != null) count = current.Length; else
				{
					count = 0;
				}

				SBUtils.__Global.SetLength(ref tmp, count + 1);
				byte[][] target = tmp;
				byte[][] resized = tmp;
				int newCount;
				if (resized != null) newCount = resized.Length; else
				{
					newCount = 0;
				}
				target[newCount - 1] = d;
			}
			
			return SBASN1.__Global.WriteSequence(tmp);
		}	

		/// <summary>
		/// Writes the subject directory attributes through SaveAttributes with 48, the SEQUENCE
		/// tag. The result is non-critical regardless of any critical flag on the attributes
		/// object. The tag tree is freed in finally, after the return value has been computed.
		/// </summary>
		public byte[] WriteExtensionSubjectDirectoryAttributes()
		{
			SBASN1Tree.TElASN1ConstrainedTag t = new SBASN1Tree.TElASN1ConstrainedTag();
			byte[] Buffer = null;
			int Size;
			
			try
			{
				SBPKCS7Utils.__Global.SaveAttributes(t, Extensions.SubjectDirectoryAttributes.Attributes, 48); 
				

				Size = 0;
				t.SaveToBuffer(ref Buffer, ref Size);
				SBUtils.__Global.SetLength(ref Buffer, Size);
				t.SaveToBuffer(ref Buffer, ref Size);
				SBUtils.__Global.SetLength(ref Buffer, Size);

				return WriteExtension((byte[])__Global.SB_CERT_OID_SUBJECT_DIRECTORY_ATTRIBUTES, false, Buffer);
			}
			finally
			{
				object obj = t;
				SBUtils.__Global.FreeAndNil(ref obj);
				t = obj as SBASN1Tree.TElASN1ConstrainedTag;
			}
		}

		// properties

		
		public TElCertificateExtensions Extensions { get {return FCertificateExtensions;} }

		/// <summary>
		/// Changing this after construction only affects the next WriteExtensions call.
		/// </summary>
		public bool UseA3Prefix { get { return FUseA3Prefix; } set { FUseA3Prefix = value; } }
   	}
}
