/*
 * Holds one set of curve parameters as byte arrays and integer codes. They are filled either by
 * choosing a numbered curve, which loads a hard-coded table in SetupCurveParameters, or by
 * assigning the properties one by one. Setting Curve or CurveOID resolves the other through the
 * shared __Global lookups and then runs the table. Each table entry sets Field or FieldType first,
 * then P, then the remaining arrays, because A, B, X and Y are built against P's current length.
 * Under field type 24578, P, M and K1–K3 stay coupled: assigning P derives M and the K values, and
 * assigning M or a K rebuilds P.
 */
using global::System.Collections;
using global::System.Collections.Generic;
using global::System.ComponentModel;
using global::System.Diagnostics;
using global::System.Globalization;
using global::System.IO.IsolatedStorage;
using global::System.Net;
using global::System.Threading;
using global::System.Security.Cryptography;
using global::System.Runtime.InteropServices;
using global::System.Runtime.Serialization;


namespace SBECCommon
{
	/// <summary>
	/// LayoutKind.Auto lets the runtime choose the order of the fields in memory.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElECDomainParameters
	{
		/// <summary>
		/// Backing array of A. The property stores the caller's array as given, with no check
		/// against P's length. Check only requires it to be non-empty.
		/// </summary>
		internal byte[] FA;

		/// <summary>
		/// Backing array of B. It is handled the same way as FA: stored as given and only tested
		/// for non-emptiness by Check.
		/// </summary>
		internal byte[] FB;

		/// <summary>
		/// Backing array of P. The table passes its byte length to HexStrToFieldElement for A, B, X
		/// and Y. Under field type 24578 it is kept in step with FM and FK1–FK3 in both directions:
		/// SetP derives them from it, and UpdateP rebuilds it from them.
		/// </summary>
		internal byte[] FP;

		/// <summary>
		/// Backing array of N. GetSubgroupBits counts its bits, and Check requires it to be
		/// non-empty.
		/// </summary>
		internal byte[] FN;

		/// <summary>
		/// The table entries set this to 1, 2 or 4, and Reset sets it to 0. Check does not look at
		/// it.
		/// </summary>
		internal int FH;

		/// <summary>
		/// Backing array of X. It is sized with P's length when filled from the table, and Check
		/// requires it to be non-empty.
		/// </summary>
		internal byte[] FX;

		/// <summary>
		/// Backing array of Y. It gets the same P-length argument as X and faces the same non-empty
		/// requirement in Check.
		/// </summary>
		internal byte[] FY;

		/// <summary>
		/// Only some table entries assign this field, and Reset leaves it untouched. Choosing an
		/// entry without a Seed line therefore keeps whatever seed was stored before.
		/// </summary>
		internal byte[] FSeed;

		/// <summary>
		/// Curve code. 25088 is the value Reset writes and the one code SetupCurveParameters
		/// handles outside its switch, by clearing only Field, FieldType and P.
		/// </summary>
		internal int FCurve;

		/// <summary>
		/// Kept paired with FCurve. SetCurve derives it through GetOIDByCurve, and SetCurveOID
		/// derives FCurve from it through GetCurveByOID.
		/// </summary>
		internal byte[] FCurveOID;

		/// <summary>
		/// Check accepts only 24577 and 24578 here. 24578 is the value that switches on the
		/// coupling between P and FM/FK1–FK3. Reset's 24576 makes Check fail.
		/// </summary>
		internal int FFieldType;

		/// <summary>
		/// For 24832, SetField leaves P and FieldType alone. Each value from 24833 to 24842 selects
		/// a fixed P inside SetField.
		/// </summary>
		internal int FField;

		/// <summary>
		/// Filled either by GetBinaryFieldK from P or by the K1 setter. That setter ignores
		/// negative values.
		/// </summary>
		internal int FK1;

		/// <summary>
		/// Same handling as FK1 for the second K value.
		/// </summary>
		internal int FK2;

		/// <summary>
		/// Same handling as FK1 for the third K value.
		/// </summary>
		internal int FK3;

		/// <summary>
		/// Under field type 24578, GetFieldBits returns this value instead of counting the bits of
		/// P.
		/// </summary>
		internal int FM;

		/// <summary>
		/// Loads every parameter for a curve code through the property setters rather than the
		/// fields, so the side effects of Field, P, M and K1–K3 run in the written order. Changing
		/// the order of lines inside a case changes which P length A, B, X and Y receive. It also
		/// changes whether M and K1–K3 get derived or rebuilt.
		/// </summary>
		internal void SetupCurveParameters(int Curve)
		{
			global::SBECCommon.TElECDomainParameters self = this;
			int curveValue = Curve;
			// 25088 is handled apart and resets only Field, FieldType and P (see the else branch).
			// Every other code must match a case, or the method throws.
			if (curveValue != 25088)
			{
				switch (curveValue)
				{
				// Field 24832 comes first so that SetField changes nothing else. FieldType 24577
				// is then set so that the later SetP call skips the M/K derivation. Only after
				// that is P given explicitly.
				case 25089:
				{
					self.Field = 24832;
					self.FieldType = 24577;
					self.P = global::SBECCommon.__Global.HexStrToFieldElement("DB7C2ABF62E35E668076BEAD208B", false, 0);
					// A, B, X and Y receive P's current byte length as the third argument, which
					// is why P is assigned above them. If P were moved below, they would get the
					// previous P's length, or 0 if P was empty.
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("DB7C2ABF62E35E668076BEAD2088", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("659EF8BA043916EEDE8911702B22", false, (self.FP != null ? self.FP.Length : 0));
					// N and Seed pass 0 as the length argument, so their values do not depend on
					// P.
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("DB7C2ABF62E35E7628DFAC6561C5", false, 0);
					self.H = 1;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("09487239995A5EE76B55F9C2F098", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("A89CE5AF8724C0A23E0E0FF77500", false, (self.FP != null ? self.FP.Length : 0));
					self.Seed = global::SBECCommon.__Global.HexStrToFieldElement("00F50B028E4D696E676875615175290472783FB1", false, 0);
					break;
				}
				// Uses the same P as 25089 but different A, B, N, X, Y and Seed, with H set to 4.
				// The order of assignments matches 25089.
				case 25090:
				{
					self.Field = 24832;
					self.FieldType = 24577;
					self.P = global::SBECCommon.__Global.HexStrToFieldElement("DB7C2ABF62E35E668076BEAD208B", false, 0);
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("6127C24C05F38A0AAAF65C0EF02C", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("51DEF1815DB5ED74FCC34C85D709", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("36DF0AAFD8B8D7597CA10520D04B", false, 0);
					self.H = 4;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("4BA30AB5E892B4E1649DD0928643", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("ADCD46F5882E3747DEF36E956E97", false, (self.FP != null ? self.FP.Length : 0));
					self.Seed = global::SBECCommon.__Global.HexStrToFieldElement("002757A1114D696E6768756151755316C05E0BD4", false, 0);
					break;
				}
				// Shares its P with 25092. The two entries differ in A, B, N, H, X, Y and Seed.
				case 25091:
				{
					self.Field = 24832;
					self.FieldType = 24577;
					self.P = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFDFFFFFFFFFFFFFFFFFFFFFFFF", false, 0);
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFDFFFFFFFFFFFFFFFFFFFFFFFC", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("E87579C11079F43DD824993C2CEE5ED3", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFE0000000075A30D1B9038A115", false, 0);
					self.H = 1;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("161FF7528B899B2D0C28607CA52C5B86", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("CF5AC8395BAFEB13C02DA292DDED7A83", false, (self.FP != null ? self.FP.Length : 0));
					self.Seed = global::SBECCommon.__Global.HexStrToFieldElement("000E0D4D696E6768756151750CC03A4473D03679", false, 0);
					break;
				}
				case 25092:
				{
					self.Field = 24832;
					self.FieldType = 24577;
					self.P = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFDFFFFFFFFFFFFFFFFFFFFFFFF", false, 0);
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("D6031998D1B3BBFEBF59CC9BBFF9AEE1", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("5EEEFCA380D02919DC2C6558BB6D8A5D", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("3FFFFFFF7FFFFFFFBE0024720613B5A3", false, 0);
					self.H = 4;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("7B6AA5D85E572983E6FB32A7CDEBC140", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("27B6916A894D3AEE7106FE805FC34B44", false, (self.FP != null ? self.FP.Length : 0));
					self.Seed = global::SBECCommon.__Global.HexStrToFieldElement("004D696E67687561517512D8F03431FCE63B88F4", false, 0);
					break;
				}
				// This entry has no Seed line, so Seed keeps its previous value. Its P uses the
				// same hex as 25095.
				case 25093:
				{
					self.Field = 24832;
					self.FieldType = 24577;
					self.P = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFAC73", false, 0);
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("00", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("07", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("0100000000000000000001B8FA16DFAB9ACA16B6B3", false, 0);
					self.H = 1;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("3B4C382CE37AA192A4019E763036F4F5DD4D7EBB", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("938CF935318FDCED6BC28286531733C3F03C4FEE", false, (self.FP != null ? self.FP.Length : 0));
					break;
				}
				case 25094:
				{
					self.Field = 24832;
					self.FieldType = 24577;
					self.P = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF7FFFFFFF", false, 0);
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF7FFFFFFC", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("1C97BEFC54BD7A8B65ACF89F81D4D4ADC565FA45", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("0100000000000000000001F4C8F927AED3CA752257", false, 0);
					self.H = 1;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("4A96B5688EF573284664698968C38BB913CBFC82", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("23A628553168947D59DCC912042351377AC5FB32", false, (self.FP != null ? self.FP.Length : 0));
					self.Seed = global::SBECCommon.__Global.HexStrToFieldElement("1053CDE42C14D696E67687561517533BF3F83345", false, 0);
					break;
				}
				case 25095:
				{
					self.Field = 24832;
					self.FieldType = 24577;
					self.P = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFAC73", false, 0);
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFAC70", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("B4E134D3FB59EB8BAB57274904664D5AF50388BA", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("0100000000000000000000351EE786A818F3A1A16B", false, 0);
					self.H = 1;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("52DCB034293A117E1F4FF11B30F7199D3144CE6D", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("FEAFFEF2E331F296E071FA0DF9982CFEA7D43F2E", false, (self.FP != null ? self.FP.Length : 0));
					self.Seed = global::SBECCommon.__Global.HexStrToFieldElement("B99B99B099B323E02709A4D696E6768756151751", false, 0);
					break;
				}
				// Another entry without a Seed assignment. The seed set by an earlier curve stays
				// in place.
				case 25096:
				{
					self.Field = 24832;
					self.FieldType = 24577;
					self.P = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFEE37", false, 0);
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("00", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("03", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFE26F2FC170F69466A74DEFD8D", false, 0);
					self.H = 1;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("DB4FF10EC057E9AE26B07D0280B7F4341DA5D1B1EAE06C7D", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("9B2F2F6D9C5628A7844163D015BE86344082AA88D95E2F9D", false, (self.FP != null ? self.FP.Length : 0));
					break;
				}
				// Field 24833 makes SetField assign both FieldType and P, so this entry has no
				// explicit P or FieldType line. A, B, X and Y then use the length of the P that
				// SetField produced.
				case 25097:
				{
					self.Field = 24833;
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFFFFFFFFFFFFC", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("64210519E59C80E70FA7E9AB72243049FEB8DEECC146B9B1", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFF99DEF836146BC9B1B4D22831", false, 0);
					self.H = 1;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("188DA80EB03090F67CBF20EB43A18800F4FF0AFD82FF1012", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("07192B95FFC8DA78631011ED6B24CDD573F977A11E794811", false, (self.FP != null ? self.FP.Length : 0));
					self.Seed = global::SBECCommon.__Global.HexStrToFieldElement("3045AE6FC8422F64ED579528D38120EAE12196D5", false, 0);
					break;
				}
				case 25098:
				{
					self.Field = 24832;
					self.FieldType = 24577;
					self.P = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFE56D", false, 0);
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("00", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("05", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("010000000000000000000000000001DCE8D2EC6184CAF0A971769FB1F7", false, 0);
					self.H = 1;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("A1455B334DF099DF30FC28A169A467E9E47075A90F7E650EB6B7A45C", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("7E089FED7FBA344282CAFBD6F7E319F7C0B0BD59E2CA4BDB556D61A5", false, (self.FP != null ? self.FP.Length : 0));
					break;
				}
				// Follows the pattern of 25097, with Field 24834 supplying FieldType and P through
				// SetField.
				case 25099:
				{
					self.Field = 24834;
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFFFFFFFFFFFFFFFFFFFFE", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("B4050A850C04B3ABF54132565044B0B7D7BFD8BA270B39432355FFB4", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFF16A2E0B8F03E13DD29455C5C2A3D", false, 0);
					self.H = 1;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("B70E0CBD6BB4BF7F321390B94A03C1D356C21122343280D6115C1D21", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("BD376388B5F723FB4C22DFE6CD4375A05A07476444D5819985007E34", false, (self.FP != null ? self.FP.Length : 0));
					self.Seed = global::SBECCommon.__Global.HexStrToFieldElement("BD71344799D5C7FCDC45B59FA3B9AB8F6A948BC5", false, 0);
					break;
				}
				case 25100:
				{
					self.Field = 24832;
					self.FieldType = 24577;
					self.P = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFFC2F", false, 0);
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("00", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("07", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEBAAEDCE6AF48A03BBFD25E8CD0364141", false, 0);
					self.H = 1;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("79BE667EF9DCBBAC55A06295CE870B07029BFCDB2DCE28D959F2815B16F81798", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("483ADA7726A3C4655DA4FBFC0E1108A8FD17B448A68554199C47D08FFB10D4B8", false, (self.FP != null ? self.FP.Length : 0));
					break;
				}
				// Follows the pattern of 25097, with Field 24835 supplying P.
				case 25101:
				{
					self.Field = 24835;
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFF00000001000000000000000000000000FFFFFFFFFFFFFFFFFFFFFFFC", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("5AC635D8AA3A93E7B3EBBD55769886BC651D06B0CC53B0F63BCE3C3E27D2604B", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFF00000000FFFFFFFFFFFFFFFFBCE6FAADA7179E84F3B9CAC2FC632551", false, 0);
					self.H = 1;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("6B17D1F2E12C4247F8BCE6E563A440F277037D812DEB33A0F4A13945D898C296", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("4FE342E2FE1A7F9B8EE7EB4A7C0F9E162BCE33576B315ECECBB6406837BF51F5", false, (self.FP != null ? self.FP.Length : 0));
					self.Seed = global::SBECCommon.__Global.HexStrToFieldElement("C49D360886E704936A6678E1139D26B7819F7E90", false, 0);
					break;
				}
				// Follows the pattern of 25097, with Field 24836 supplying P.
				case 25102:
				{
					self.Field = 24836;
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFFFFF0000000000000000FFFFFFFC", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("B3312FA7E23EE7E4988E056BE3F82D19181D9C6EFE8141120314088F5013875AC656398D8A2ED19D2A85C8EDD3EC2AEF", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFC7634D81F4372DDF581A0DB248B0A77AECEC196ACCC52973", false, 0);
					self.H = 1;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("AA87CA22BE8B05378EB1C71EF320AD746E1D3B628BA79B9859F741E082542A385502F25DBF55296C3A545E3872760AB7", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("3617DE4A96262C6F5D9E98BF9292DC29F8F41DBD289A147CE9DA3113B5F0B8C00A60B1CE1D7E819D7A431D7C90EA0E5F", false, (self.FP != null ? self.FP.Length : 0));
					self.Seed = global::SBECCommon.__Global.HexStrToFieldElement("A335926AA319A27A1D00896A6773A4827ACDAC73", false, 0);
					break;
				}
				// Follows the pattern of 25097, with Field 24837 supplying P.
				case 25103:
				{
					self.Field = 24837;
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("1FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFC", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("051953EB9618E1C9A1F929A21A0B68540EEA2DA725B99B315F3B8B489918EF109E156193951EC7E937B1652C0BD3BB1BF073573DF883D2C34F1EF451FD46B503F00", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("1FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFA51868783BF2F966B7FCC0148F709A5D03BB5C9B8899C47AEBB6FB71E91386409", false, 0);
					self.H = 1;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("0C6858E06B70404E9CD9E3ECB662395B4429C648139053FB521F828AF606B4D3DBAA14B5E77EFE75928FE1DC127A2FFA8DE3348B3C1856A429BF97E7E31C2E5BD66", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("11839296A789A3BC0045C8A5FB42C7D1BD998F54449579B446817AFBD17273E662C97EE72995EF42640C550B9013FAD0761353C7086A272C24088BE94769FD16650", false, (self.FP != null ? self.FP.Length : 0));
					self.Seed = global::SBECCommon.__Global.HexStrToFieldElement("D09E8800291CB85396CC6717393284AAA0DA64BA", false, 0);
					break;
				}
				// Here P is built from M and K1–K3 rather than from a hex string. FieldType must
				// be set first, because SetM and the K setters call UpdateP only once it is 24578.
				// Each of the next four assignments rebuilds P, so P is final only after K3. The
				// first rebuild uses M 113 with whatever K values were stored; the last uses M
				// 113, K1 9, K2 0, K3 0.
				case 25104:
				{
					self.FieldType = 24578;
					self.Field = 24832;
					self.M = 113;
					self.K1 = 9;
					self.K2 = 0;
					self.K3 = 0;
					// A is read only after the K3 assignment, so it receives the length of the
					// final P.
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("003088250CA6E7C7FE649CE85820F7", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("00E8BEE4D3E2260744188BE0E9C723", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("0100000000000000D9CCEC8A39E56F", false, 0);
					self.H = 2;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("009D73616F35F4AB1407D73562C10F", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("00A52830277958EE84D1315ED31886", false, (self.FP != null ? self.FP.Length : 0));
					self.Seed = global::SBECCommon.__Global.HexStrToFieldElement("10E723AB14D696E6768756151756FEBF8FCB49A9", false, 0);
					break;
				}
				// Uses the same M and K values as 25104, so the same P is rebuilt, with different
				// A, B, N, X, Y and Seed.
				case 25105:
				{
					self.FieldType = 24578;
					self.Field = 24832;
					self.M = 113;
					self.K1 = 9;
					self.K2 = 0;
					self.K3 = 0;
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("00689918DBEC7E5A0DD6DFC0AA55C7", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("0095E9A9EC9B297BD4BF36E059184F", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("010000000000000108789B2496AF93", false, 0);
					self.H = 2;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("01A57A6A7B26CA5EF52FCDB8164797", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("00B3ADC94ED1FE674C06E695BABA1D", false, (self.FP != null ? self.FP.Length : 0));
					self.Seed = global::SBECCommon.__Global.HexStrToFieldElement("10C0FB15760860DEF1EEF4D696E676875615175D", false, 0);
					break;
				}
				// M 131 with three non-zero K values (2, 3, 8). As in 25104, P is rebuilt after
				// each of the four assignments and is final only after K3 = 8.
				case 25106:
				{
					self.FieldType = 24578;
					self.Field = 24832;
					self.M = 131;
					self.K1 = 2;
					self.K2 = 3;
					self.K3 = 8;
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("07A11B09A76B562144418FF3FF8C2570B8", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("0217C05610884B63B9C6C7291678F9D341", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("0400000000000000023123953A9464B54D", false, 0);
					self.H = 2;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("0081BAF91FDF9833C40F9C181343638399", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("078C6E7EA38C001F73C8134B1B4EF9E150", false, (self.FP != null ? self.FP.Length : 0));
					self.Seed = global::SBECCommon.__Global.HexStrToFieldElement("4D696E676875615175985BD3ADBADA21B43A97E2", false, 0);
					break;
				}
				// Uses the same M and K1–K3 as 25106, so the final P is identical. The entries
				// differ in A, B, N, X, Y and Seed.
				case 25107:
				{
					self.FieldType = 24578;
					self.Field = 24832;
					self.M = 131;
					self.K1 = 2;
					self.K2 = 3;
					self.K3 = 8;
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("03E5A88919D7CAFCBF415F07C2176573B2", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("04B8266A46C55657AC734CE38F018F2192", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("0400000000000000016954A233049BA98F", false, 0);
					self.H = 2;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("0356DCD8F2F95031AD652D23951BB366A8", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("0648F06D867940A5366D9E265DE9EB240F", false, (self.FP != null ? self.FP.Length : 0));
					self.Seed = global::SBECCommon.__Global.HexStrToFieldElement("985BD3ADBAD4D696E676875615175A21B43A97E3", false, 0);
					break;
				}
				// Field 24838 makes SetField set FieldType 24578 and a hex P, and SetP then
				// derives M and K1–K3 from that P. That is why this entry assigns no M or K
				// directly; GetFieldBits will return the derived M.
				case 25108:
				{
					self.Field = 24838;
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("01", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("01", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("04000000000000000000020108A2E0CC0D99F8A5EF", false, 0);
					self.H = 2;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("02FE13C0537BBC11ACAA07D793DE4E6D5E5C94EEE8", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("0289070FB05D38FF58321F2E800536D538CCDAA3D9", false, (self.FP != null ? self.FP.Length : 0));
					break;
				}
				// Shares Field 24838 with 25108, so P, M and K1–K3 come out the same. The
				// remaining values and the Seed differ.
				case 25109:
				{
					self.Field = 24838;
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("07B6882CAAEFA84F9554FF8428BD88E246D2782AE2", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("0713612DCDDCB40AAB946BDA29CA91F73AF958AFD9", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("03FFFFFFFFFFFFFFFFFFFF48AAB689C29CA710279B", false, 0);
					self.H = 2;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("0369979697AB43897789566789567F787A7876A654", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("00435EDB42EFAFB2989D51FEFCE3C80988F41FF883", false, (self.FP != null ? self.FP.Length : 0));
					self.Seed = global::SBECCommon.__Global.HexStrToFieldElement("24B7B137C8A14D696E6768756151756FD0DA2E5C", false, 0);
					break;
				}
				// Also uses Field 24838. Its Y hex string is shorter than the others, but it still
				// receives P's length as the third argument.
				case 25110:
				{
					self.Field = 24838;
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("01", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("020A601907B8C953CA1481EB10512F78744A3205FD", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("040000000000000000000292FE77E70C12A4234C33", false, 0);
					self.H = 2;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("03F0EBA16286A2D57EA0991168D4994637E8343E36", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("D51FBC6C71A0094FA2CDD545B11C5C0C797324F1", false, (self.FP != null ? self.FP.Length : 0));
					self.Seed = global::SBECCommon.__Global.HexStrToFieldElement("85E25BFE5C86226CDB12016F7553F9D0E693A268", false, 0);
					break;
				}
				// Builds P from M 193 and K1 15, with K2 and K3 set to 0. UpdateP runs after each
				// of the four assignments.
				case 25111:
				{
					self.FieldType = 24578;
					self.Field = 24832;
					self.M = 193;
					self.K1 = 15;
					self.K2 = 0;
					self.K3 = 0;
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("0017858FEB7A98975169E171F77B4087DE098AC8A911DF7B01", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("00FDFB49BFE6C3A89FACADAA7A1E5BBC7CC1C2E5D831478814", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("01000000000000000000000000C7F34A778F443ACC920EBA49", false, 0);
					self.H = 2;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("01F481BC5F0FF84A74AD6CDF6FDEF4BF6179625372D8C0C5E1", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("0025E399F2903712CCF3EA9E3A1AD17FB0B3201B6AF7CE1B05", false, (self.FP != null ? self.FP.Length : 0));
					self.Seed = global::SBECCommon.__Global.HexStrToFieldElement("103FAEC74D696E676875615175777FC5B191EF30", false, 0);
					break;
				}
				// Same M and K values as 25111, giving the same rebuilt P.
				case 25112:
				{
					self.FieldType = 24578;
					self.Field = 24832;
					self.M = 193;
					self.K1 = 15;
					self.K2 = 0;
					self.K3 = 0;
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("0163F35A5137C2CE3EA6ED8667190B0BC43ECD69977702709B", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("00C9BB9E8927D4D64C377E2AB2856A5B16E3EFB7F61D4316AE", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("010000000000000000000000015AAB561B005413CCD4EE99D5", false, 0);
					self.H = 2;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("00D9B67D192E0367C803F39E1A7E82CA14A651350AAE617E8F", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("01CE94335607C304AC29E7DEFBD9CA01F596F927224CDECF6C", false, (self.FP != null ? self.FP.Length : 0));
					self.Seed = global::SBECCommon.__Global.HexStrToFieldElement("10B7B4D696E676875615175137C8A16FD0DA2211", false, 0);
					break;
				}
				// Field 24839 supplies a type-24578 P through SetField, so M and K1–K3 are derived
				// from it. H is 4, and this entry sets no Seed.
				case 25113:
				{
					self.Field = 24839;
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("00", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("01", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("8000000000000000000000000000069D5BB915BCD46EFB1AD5F173ABDF", false, 0);
					self.H = 4;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("017232BA853A7E731AF129F22FF4149563A419C26BF50A4C9D6EEFAD6126", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("01DB537DECE819B7F70F555A67C427A8CD9BF18AEB9B56E0C11056FAE6A3", false, (self.FP != null ? self.FP.Length : 0));
					break;
				}
				// Shares Field 24839 with 25113 and, unlike it, assigns a Seed.
				case 25114:
				{
					self.Field = 24839;
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("01", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("66647EDE6C332C7F8C0923BB58213B333B20E9CE4281FE115F7D8F90AD", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("01000000000000000000000000000013E974E72F8A6922031D2603CFE0D7", false, 0);
					self.H = 2;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("FAC9DFCBAC8313BB2139F1BB755FEF65BC391F8B36F8F8EB7371FD558B", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("01006A08A41903350678E58528BEBF8A0BEFF867A7CA36716F7E01F81052", false, (self.FP != null ? self.FP.Length : 0));
					self.Seed = global::SBECCommon.__Global.HexStrToFieldElement("74D59FF07F6B413D0EA14B344B20A2DB049B50C3", false, 0);
					break;
				}
				// Builds P from M 239 and K1 158. FieldType is set first so that each assignment
				// triggers UpdateP. No Seed is assigned.
				case 25115:
				{
					self.FieldType = 24578;
					self.Field = 24832;
					self.M = 239;
					self.K1 = 158;
					self.K2 = 0;
					self.K3 = 0;
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("00", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("01", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("2000000000000000000000000000005A79FEC67CB6E91F1C1DA800E478A5", false, 0);
					self.H = 4;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("29A0B6A887A983E9730988A68727A8B2D126C44CC2CC7B2A6555193035DC", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("76310804F12E549BDB011C103089E73510ACB275FC312A5DC6B76553F0CA", false, (self.FP != null ? self.FP.Length : 0));
					break;
				}
				// Field 24840 supplies P through SetField, with M and K1–K3 derived from it. No
				// Seed is assigned.
				case 25116:
				{
					self.Field = 24840;
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("00", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("01", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("01FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFE9AE2ED07577265DFF7F94451E061E163C61", false, 0);
					self.H = 4;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("0503213F78CA44883F1A3B8162F188E553CD265F23C1567A16876913B0C2AC2458492836", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("01CCDA380F1C9E318D90F95D07E5426FE87E45C0E8184698E45962364E34116177DD2259", false, (self.FP != null ? self.FP.Length : 0));
					break;
				}
				// Shares Field 24840 with 25116, with H 2 and a Seed.
				case 25117:
				{
					self.Field = 24840;
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("01", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("027B680AC8B8596DA5A4AF8A19A0303FCA97FD7645309FA2A581485AF6263E313B79A2F5", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("03FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEF90399660FC938A90165B042A7CEFADB307", false, 0);
					self.H = 2;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("05F939258DB7DD90E1934F8C70B0DFEC2EED25B8557EAC9C80E2E198F8CDBECD86B12053", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("03676854FE24141CB98FE6D4B20D02B4516FF702350EDDB0826779C813F0DF45BE8112F4", false, (self.FP != null ? self.FP.Length : 0));
					self.Seed = global::SBECCommon.__Global.HexStrToFieldElement("77E2B07370EB0F832A6DD5B62DFC88CD06BB84BE", false, 0);
					break;
				}
				// Field 24841 supplies P through SetField. This entry sets no Seed.
				case 25118:
				{
					self.Field = 24841;
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("00", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("01", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("007FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFE5F83B2D4EA20400EC4557D5ED3E3E7CA5B4B5C83B8E01E5FCF", false, 0);
					self.H = 4;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("0060F05F658F49C1AD3AB1890F7184210EFD0987E307C84C27ACCFB8F9F67CC2C460189EB5AAAA62EE222EB1B35540CFE9023746", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("01E369050B7C4E42ACBA1DACBF04299C3460782F918EA427E6325165E9EA10E3DA5F6C42E9C55215AA9CA27A5863EC48D8E0286B", false, (self.FP != null ? self.FP.Length : 0));
					break;
				}
				// Shares Field 24841 with 25118 and adds a Seed.
				case 25119:
				{
					self.Field = 24841;
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("01", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("0021A5C2C8EE9FEB5C4B9A753B7B476B7FD6422EF1F3DD674761FA99D6AC27C8A9A197B272822F6CD57A55AA4F50AE317B13545F", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("010000000000000000000000000000000000000000000000000001E2AAD6A612F33307BE5FA47C3C9E052F838164CD37D9A21173", false, 0);
					self.H = 2;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("015D4860D088DDB3496B0C6064756260441CDE4AF1771D4DB01FFE5B34E59703DC255A868A1180515603AEAB60794E54BB7996A7", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("0061B1CFAB6BE5F32BBFA78324ED106A7636B9C5A7BD198D0158AA4F5488D08F38514F1FDF4B4F40D2181B3681C364BA0273C706", false, (self.FP != null ? self.FP.Length : 0));
					self.Seed = global::SBECCommon.__Global.HexStrToFieldElement("4099B5A457F9D69F79213D094C4BCD4D4262210B", false, 0);
					break;
				}
				// Field 24842 supplies the largest hard-coded P in SetField. No Seed is assigned.
				case 25120:
				{
					self.Field = 24842;
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("00", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("01", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("020000000000000000000000000000000000000000000000000000000000000000000000131850E1F19A63E4B391A8DB917F4138B630D84BE5D639381E91DEB45CFE778F637C1001", false, 0);
					self.H = 4;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("026EB7A859923FBC82189631F8103FE4AC9CA2970012D5D46024804801841CA44370958493B205E647DA304DB4CEB08CBBD1BA39494776FB988B47174DCA88C7E2945283A01C8972", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("0349DC807F4FBF374F4AEADE3BCA95314DD58CEC9F307A54FFC61EFC006D8A2C9D4979C0AC44AEA74FBEBBB9F772AEDCB620B01A7BA7AF1B320430C8591984F601CD4C143EF1C7A3", false, (self.FP != null ? self.FP.Length : 0));
					break;
				}
				// Shares Field 24842 with 25120, with H 2 and a Seed.
				case 25121:
				{
					self.Field = 24842;
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("01", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("02F40E7E2221F295DE297117B7F3D62F5C6A97FFCB8CEFF1CD6BA8CE4A9A18AD84FFABBD8EFA59332BE7AD6756A66E294AFD185A78FF12AA520E4DE739BACA0C7FFEFF7F2955727A", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("03FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFE661CE18FF55987308059B186823851EC7DD9CA1161DE93D5174D66E8382E9BB2FE84E47", false, 0);
					self.H = 2;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("0303001D34B856296C16C0D40D3CD7750A93D1D2955FA80AA5F40FC8DB7B2ABDBDE53950F4C0D293CDD711A35B67FB1499AE60038614F1394ABFA3B4C850D927E1E7769C8EEC2D19", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("037BF27342DA639B6DCCFFFEB73D69D78C6C27A6009CBBCA1980F8533921E8A684423E43BAB08A576291AF8F461BB2A8B3531D2F0485C19B16E2F1516E23DD3C1A4827AF1B8AC15B", false, (self.FP != null ? self.FP.Length : 0));
					self.Seed = global::SBECCommon.__Global.HexStrToFieldElement("2AA058F73A0E33AB486B0F610410C53A7F132310", false, 0);
					break;
				}
				// Codes 25122–25146 have no case and reach the default. FieldType is set before
				// Field here. Because Field is 24832, SetField changes nothing else, so the
				// swapped order has no effect.
				case 25147:
				{
					self.FieldType = 24577;
					self.Field = 24832;
					self.P = global::SBECCommon.__Global.HexStrToFieldElement("8000000000000000000000000000000000000000000000000000000000000431", false, 0);
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("07", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("5FBFF498AA938CE739B8E022FBAFEF40563F6E6A3472FC2A514C0CE9DAE23B7E", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("8000000000000000000000000000000150FE8A1892976154C59CFC193ACCF5B3", false, 0);
					self.H = 2;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("0000000000000000000000000000000000000000000000000000000000000002", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("08E2A8A0E65147D4BD6316030E16D19C85C97F0A9CA267122B96ABBCEA7E8FC8", false, (self.FP != null ? self.FP.Length : 0));
					break;
				}
				// Assigns exactly the same values as 25151.
				case 25148:
				{
					self.FieldType = 24577;
					self.Field = 24832;
					self.P = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFD97", false, 0);
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFD94", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("A6", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF6C611070995AD10045841B09B761B893", false, 0);
					self.H = 2;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("0000000000000000000000000000000000000000000000000000000000000001", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("8D91E471E0989CDA27DF505A453F2B7635294F2DDF23E3B122ACC99C9E9F1E14", false, (self.FP != null ? self.FP.Length : 0));
					break;
				}
				case 25149:
				{
					self.FieldType = 24577;
					self.Field = 24832;
					self.P = global::SBECCommon.__Global.HexStrToFieldElement("8000000000000000000000000000000000000000000000000000000000000C99", false, 0);
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("8000000000000000000000000000000000000000000000000000000000000C96", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("3E1AF419A269A5F866A7D3C25C3DF80AE979259373FF2B182F49D4CE7E1BBC8B", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("800000000000000000000000000000015F700CFFF1A624E5E497161BCC8A198F", false, 0);
					self.H = 2;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("0000000000000000000000000000000000000000000000000000000000000001", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("3FA8124359F96680B83D1C3EB2C070E5C545C9858D03ECFB744BF8D717717EFC", false, (self.FP != null ? self.FP.Length : 0));
					break;
				}
				// Assigns exactly the same values as 25152.
				case 25150:
				{
					self.FieldType = 24577;
					self.Field = 24832;
					self.P = global::SBECCommon.__Global.HexStrToFieldElement("9B9F605F5A858107AB1EC85E6B41C8AACF846E86789051D37998F7B9022D759B", false, 0);
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("9B9F605F5A858107AB1EC85E6B41C8AACF846E86789051D37998F7B9022D7598", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("805A", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("9B9F605F5A858107AB1EC85E6B41C8AA582CA3511EDDFB74F02F3A6598980BB9", false, 0);
					self.H = 2;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("0000000000000000000000000000000000000000000000000000000000000000", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("41ECE55743711A8C3CBF3783CD08C0EE4D4DC440D4641A8F366E550DFDB3BB67", false, (self.FP != null ? self.FP.Length : 0));
					break;
				}
				case 25151:
				{
					self.FieldType = 24577;
					self.Field = 24832;
					self.P = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFD97", false, 0);
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFD94", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("A6", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF6C611070995AD10045841B09B761B893", false, 0);
					self.H = 2;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("0000000000000000000000000000000000000000000000000000000000000001", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("8D91E471E0989CDA27DF505A453F2B7635294F2DDF23E3B122ACC99C9E9F1E14", false, (self.FP != null ? self.FP.Length : 0));
					break;
				}
				case 25152:
				{
					self.FieldType = 24577;
					self.Field = 24832;
					self.P = global::SBECCommon.__Global.HexStrToFieldElement("9B9F605F5A858107AB1EC85E6B41C8AACF846E86789051D37998F7B9022D759B", false, 0);
					self.A = global::SBECCommon.__Global.HexStrToFieldElement("9B9F605F5A858107AB1EC85E6B41C8AACF846E86789051D37998F7B9022D7598", false, (self.FP != null ? self.FP.Length : 0));
					self.B = global::SBECCommon.__Global.HexStrToFieldElement("805A", false, (self.FP != null ? self.FP.Length : 0));
					self.N = global::SBECCommon.__Global.HexStrToFieldElement("9B9F605F5A858107AB1EC85E6B41C8AA582CA3511EDDFB74F02F3A6598980BB9", false, 0);
					self.H = 2;
					self.X = global::SBECCommon.__Global.HexStrToFieldElement("0000000000000000000000000000000000000000000000000000000000000000", false, (self.FP != null ? self.FP.Length : 0));
					self.Y = global::SBECCommon.__Global.HexStrToFieldElement("41ECE55743711A8C3CBF3783CD08C0EE4D4DC440D4641A8F366E550DFDB3BB67", false, (self.FP != null ? self.FP.Length : 0));
					break;
				}
				// An unknown code throws EElECError before any parameter changes. When reached
				// through SetCurve or SetCurveOID, FCurve and FCurveOID have already been replaced
				// by then.
				default:
				{
					throw new global::SBECMath.EElECError("Unknown curve");
				}
				}
			}
			else
			{
				// Code 25088 puts Field and FieldType back to Reset's values. P is emptied with
				// SetLength directly, bypassing SetP, so M, K1–K3, A, B, N, X, Y, H and Seed keep
				// what they held.
				self.Field = 24832;
				self.FieldType = 24576;
				global::SBUtils.__Global.SetLength(ref self.FP, 0);
			}
		}

		/// <summary>
		/// Stores the value through CloneArray. If P is non-empty and the field type is 24578, it
		/// then has GetBinaryFieldK fill FM and FK1–FK3 from P's integer value. Because FieldType
		/// is read here, it must be set before P for that derivation to run.
		/// </summary>
		internal void SetP(byte[] Value)
		{
			this.FP = global::SBUtils.__Global.CloneArray(Value);
			// A null or empty P zeroes M and all three K values, whatever the field type.
			if ((this.FP != null ? this.FP.Length : 0) == 0)
			{
				this.FM = (this.FK1 = (this.FK2 = (this.FK3 = 0)));
			}
			else
			{
				global::SBMath.TLInt number;
				global::SBMath.__Global.LCreate(out number);
				// P's bytes are turned into a temporary TLInt by PointerToLInt. The TLInt is
				// created and destroyed within this call.
				global::SBUtils.__Global.PointerToLInt(ref number, this.FP, 0, (this.FP != null ? this.FP.Length : 0));
				// Under any other field type, the TLInt is built and discarded unused, and M and
				// K1–K3 keep their values.
				if (this.FFieldType == 24578)
				{
					global::SBECMath.__Global.GetBinaryFieldK(number, ref this.FM, ref this.FK1, ref this.FK2, ref this.FK3);
				}
				global::SBMath.__Global.LDestroy(ref number);
			}
		}

		/// <summary>
		/// Reverses SetP's derivation: SetBinaryFieldK builds a TLInt from FM and FK1–FK3, and its
		/// value replaces FP. FP is written directly rather than through SetP, so the new P never
		/// feeds back into M and the K values.
		/// </summary>
		internal void UpdateP()
		{
			global::SBMath.TLInt number;
			global::SBMath.__Global.LCreate(out number);
			try
			{
				global::SBECMath.__Global.SetBinaryFieldK(ref number, this.FM, this.FK1, this.FK2, this.FK3);
				// FP is first sized at the TLInt's Length times 4 bytes. LIntToPointerTrunc then
				// writes into it and hands back a byte count through size, and the last SetLength
				// cuts FP to that count. For example, a Length of 5 gives a 20-byte buffer that is
				// then cut to the returned size.
				global::SBUtils.__Global.SetLength(ref this.FP, number.Length * 4);
				int size = number.Length * 4;
				global::SBUtils.__Global.LIntToPointerTrunc(number, ref this.FP, ref size);
				global::SBUtils.__Global.SetLength(ref this.FP, size);
			}
			finally
			{
				// LDestroy sits in the finally block, so the TLInt is released even when building
				// or converting it throws.
				global::SBMath.__Global.LDestroy(ref number);
			}
		}

		/// <summary>
		/// Stores M unconditionally, including negative values, unlike the K setters. P is rebuilt
		/// only under field type 24578.
		/// </summary>
		internal void SetM(int Value)
		{
			global::SBECCommon.TElECDomainParameters self = this;
			this.FM = Value;
			if (this.FFieldType == 24578)
			{
				self.UpdateP();
			}
		}

		/// <summary>
		/// A negative value is dropped silently, leaving both the field and P unchanged. Otherwise
		/// the value is stored and, under field type 24578, P is rebuilt from M and all three K
		/// values.
		/// </summary>
		internal void SetK1(int Value)
		{
			global::SBECCommon.TElECDomainParameters self = this;
			if (Value >= 0)
			{
				this.FK1 = Value;
				if (this.FFieldType == 24578)
				{
					self.UpdateP();
				}
			}
		}

		/// <summary>
		/// Same rule as SetK1 for the second K value: negative values are ignored, and P is rebuilt
		/// only under type 24578.
		/// </summary>
		internal void SetK2(int Value)
		{
			global::SBECCommon.TElECDomainParameters self = this;
			if (Value >= 0)
			{
				this.FK2 = Value;
				if (this.FFieldType == 24578)
				{
					self.UpdateP();
				}
			}
		}

		/// <summary>
		/// Same rule as SetK1 for the third K value. In the table this is the last assignment,
		/// after which P is final.
		/// </summary>
		internal void SetK3(int Value)
		{
			global::SBECCommon.TElECDomainParameters self = this;
			if (Value >= 0)
			{
				this.FK3 = Value;
				if (this.FFieldType == 24578)
				{
					self.UpdateP();
				}
			}
		}

		/// <summary>
		/// For 24832, only FField changes. For 24833–24842, the matching case sets FieldType and
		/// then P through SetP; for 24838–24842 this also derives M and K1–K3 from the new P. Any
		/// other value throws before FField is written, leaving the object as it was.
		/// </summary>
		internal void SetField(int Value)
		{
			global::SBECCommon.TElECDomainParameters self = this;
			int fieldValue = Value;
			if (fieldValue != 24832)
			{
				switch (fieldValue)
				{
				case 24833:
				{
					// FieldType is set ahead of P so that SetP sees the new type. With 24577 no
					// M/K derivation happens.
					self.FieldType = 24577;
					self.P = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFFFFFFFFFFFFF", false, 0);
					break;
				}
				case 24834:
				{
					self.FieldType = 24577;
					self.P = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF000000000000000000000001", false, 0);
					break;
				}
				case 24835:
				{
					self.FieldType = 24577;
					self.P = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFF00000001000000000000000000000000FFFFFFFFFFFFFFFFFFFFFFFF", false, 0);
					break;
				}
				case 24836:
				{
					self.FieldType = 24577;
					self.P = global::SBECCommon.__Global.HexStrToFieldElement("FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFEFFFFFFFF0000000000000000FFFFFFFF", false, 0);
					break;
				}
				case 24837:
				{
					self.FieldType = 24577;
					self.P = global::SBECCommon.__Global.HexStrToFieldElement("1FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF", false, 0);
					break;
				}
				// From this case on the field type is 24578, so SetP's call to GetBinaryFieldK
				// fills M and K1–K3 from the hex P.
				case 24838:
				{
					self.FieldType = 24578;
					self.P = global::SBECCommon.__Global.HexStrToFieldElement("0800000000000000000000000000000000000000C9", false, 0);
					break;
				}
				case 24839:
				{
					self.FieldType = 24578;
					self.P = global::SBECCommon.__Global.HexStrToFieldElement("020000000000000000000000000000000000000004000000000000000001", false, 0);
					break;
				}
				case 24840:
				{
					self.FieldType = 24578;
					self.P = global::SBECCommon.__Global.HexStrToFieldElement("0800000000000000000000000000000000000000000000000000000000000000000010A1", false, 0);
					break;
				}
				case 24841:
				{
					self.FieldType = 24578;
					self.P = global::SBECCommon.__Global.HexStrToFieldElement("02000000000000000000000000000000000000000000000000000000000000000000000000000000008000000000000000000001", false, 0);
					break;
				}
				case 24842:
				{
					self.FieldType = 24578;
					self.P = global::SBECCommon.__Global.HexStrToFieldElement("080000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000425", false, 0);
					break;
				}
				default:
				{
					throw new global::SBECMath.EElECError("Unknown curve");
				}
				}
			}
			// Reached only when no exception was thrown. FField is written last, after FieldType
			// and P.
			this.FField = Value;
		}

		/// <summary>
		/// Stores the code, looks up its OID with GetOIDByCurve, then loads the table for it. The
		/// table load reads FCurve, so FCurve is assigned first.
		/// </summary>
		internal void SetCurve(int Value)
		{
			global::SBECCommon.TElECDomainParameters self = this;
			this.FCurve = Value;
			this.FCurveOID = global::SBECCommon.__Global.GetOIDByCurve(Value);
			self.SetupCurveParameters(this.FCurve);
		}

		/// <summary>
		/// Resolves the code from the OID with GetCurveByOID, stores the OID after passing it
		/// through CloneBuffer, and loads the table for the resolved code. If the resolved code has
		/// no table entry, SetupCurveParameters throws after both fields are set.
		/// </summary>
		internal void SetCurveOID(byte[] Value)
		{
			global::SBECCommon.TElECDomainParameters self = this;
			this.FCurve = global::SBECCommon.__Global.GetCurveByOID(Value);
			this.FCurveOID = global::SBUtils.__Global.CloneBuffer(Value);
			self.SetupCurveParameters(this.FCurve);
		}

		/// <summary>
		/// The array is stored as given rather than passed through CloneArray as P is, so later
		/// edits the caller makes to that array show up in Seed.
		/// </summary>
		internal void SetSeed(byte[] Value)
		{
			this.FSeed = Value;
		}

		/// <summary>
		/// Under field type 24578 the result is M; after code 25104 that is 113, whatever P's bytes
		/// are. Otherwise BufferBitCount runs over the whole of P.
		/// </summary>
		internal int GetFieldBits()
		{
			global::SBECCommon.TElECDomainParameters self = this;
			if (this.FFieldType == 24578)
			{
				return self.M;
			}
			return global::SBUtils.__Global.BufferBitCount(this.FP, 0, (this.FP != null ? this.FP.Length : 0));
		}

		/// <summary>
		/// Returns 0 for a null or empty N without calling BufferBitCount. Otherwise it counts over
		/// all of N's bytes.
		/// </summary>
		internal int GetSubgroupBits()
		{
			global::SBECCommon.TElECDomainParameters self = this;
			if ((self.N != null ? self.N.Length : 0) > 0)
			{
				return global::SBUtils.__Global.BufferBitCount(self.N, 0, (self.N != null ? self.N.Length : 0));
			}
			return 0;
		}

		/// <summary>
		/// Starts from Reset, so a new object is in the same state as one just reset. Check rejects
		/// that state.
		/// </summary>
		public TElECDomainParameters()
		{
			global::SBECCommon.TElECDomainParameters self = this;
			self.Reset();
		}

		/// <summary>
		/// Puts the codes back to 24832, 24576 and 25088 and empties A, B, N, P, X and Y; Seed is
		/// not cleared. The fields are written directly, so no setter side effects run, and M and
		/// K1–K3 are zeroed explicitly instead.
		/// </summary>
		public void Reset()
		{
			this.FField = 24832;
			this.FFieldType = 24576;
			this.FCurve = 25088;
			this.FCurveOID = global::SBUtils.__Global.EmptyBuffer;
			global::SBUtils.__Global.SetLength(ref this.FA, 0);
			global::SBUtils.__Global.SetLength(ref this.FB, 0);
			global::SBUtils.__Global.SetLength(ref this.FN, 0);
			global::SBUtils.__Global.SetLength(ref this.FP, 0);
			global::SBUtils.__Global.SetLength(ref this.FX, 0);
			global::SBUtils.__Global.SetLength(ref this.FY, 0);
			this.FM = 0;
			this.FK1 = 0;
			this.FK2 = 0;
			this.FK3 = 0;
			this.FH = 0;
		}

		/// <summary>
		/// Only checks structure: the codes must be in range and the arrays non-empty. It does not
		/// test the values against each other, and H and Seed are not examined. A reset object
		/// fails at the field-type test; after Curve = 25089, every test passes.
		/// </summary>
		public bool Check()
		{
			bool result = false;
			// The curve range is 25088–25152 inclusive, so the reset code 25088 passes this test.
			// It is the field-type test that rejects a reset object, since 25088 leaves FieldType
			// at 24576.
			if (this.FCurve < 25088 || this.FCurve > 25152)
			{
				return result;
			}
			if (this.FFieldType != 24577 && this.FFieldType != 24578)
			{
				return result;
			}
			// Field must be 24832–24842 inclusive, the same values SetField accepts without
			// throwing.
			if (this.FField < 24832 || this.FField > 24842)
			{
				return result;
			}
			// The six array tests treat null and zero length alike. P is among them, so code
			// 25088, which empties P, always fails here if it gets this far.
			if ((this.FA != null ? this.FA.Length : 0) == 0)
			{
				return result;
			}
			if ((this.FB != null ? this.FB.Length : 0) == 0)
			{
				return result;
			}
			if ((this.FP != null ? this.FP.Length : 0) == 0)
			{
				return result;
			}
			if ((this.FN != null ? this.FN.Length : 0) == 0)
			{
				return result;
			}
			if ((this.FX != null ? this.FX.Length : 0) == 0)
			{
				return result;
			}
			if ((this.FY != null ? this.FY.Length : 0) == 0)
			{
				return result;
			}
			return true;
		}

		/// <summary>
		/// Assigning runs the whole table load for the code, overwriting most parameters, and
		/// throws for unknown codes.
		/// </summary>
		public int Curve
		{
			get
			{
				return this.FCurve;
			}
			set
			{
				global::SBECCommon.TElECDomainParameters self = this;
				int newValue = value;
				self.SetCurve(newValue);
			}
		}

		/// <summary>
		/// The getter returns the stored array itself. Editing its contents changes FCurveOID
		/// without updating Curve or the parameters.
		/// </summary>
		public byte[] CurveOID
		{
			get
			{
				return this.FCurveOID;
			}
			set
			{
				global::SBECCommon.TElECDomainParameters self = this;
				byte[] newValue = value;
				self.SetCurveOID(newValue);
			}
		}

		/// <summary>
		/// The setter goes through SetP, so assigning P under field type 24578 also changes M and
		/// K1–K3.
		/// </summary>
		public byte[] P
		{
			get
			{
				return this.FP;
			}
			set
			{
				global::SBECCommon.TElECDomainParameters self = this;
				byte[] newValue = value;
				self.SetP(newValue);
			}
		}

		/// <summary>
		/// Plain field access: the caller's array is stored as is, and neither P's length nor any
		/// other parameter is touched.
		/// </summary>
		public byte[] A
		{
			get
			{
				return this.FA;
			}
			set
			{
				this.FA = value;
			}
		}

		/// <summary>
		/// Same plain access as A.
		/// </summary>
		public byte[] B
		{
			get
			{
				return this.FB;
			}
			set
			{
				this.FB = value;
			}
		}

		/// <summary>
		/// Plain access. The assigned array is what SubgroupBits counts.
		/// </summary>
		public byte[] N
		{
			get
			{
				return this.FN;
			}
			set
			{
				this.FN = value;
			}
		}

		/// <summary>
		/// Plain access with no side effects.
		/// </summary>
		public int H
		{
			get
			{
				return this.FH;
			}
			set
			{
				this.FH = value;
			}
		}

		/// <summary>
		/// Plain access. Values assigned here are not resized to P's length the way the table's
		/// are.
		/// </summary>
		public byte[] X
		{
			get
			{
				return this.FX;
			}
			set
			{
				this.FX = value;
			}
		}

		/// <summary>
		/// Plain access, like X.
		/// </summary>
		public byte[] Y
		{
			get
			{
				return this.FY;
			}
			set
			{
				this.FY = value;
			}
		}

		/// <summary>
		/// Routes through SetSeed, which keeps the caller's array.
		/// </summary>
		public byte[] Seed
		{
			get
			{
				return this.FSeed;
			}
			set
			{
				global::SBECCommon.TElECDomainParameters self = this;
				byte[] newValue = value;
				self.SetSeed(newValue);
			}
		}

		/// <summary>
		/// Writes FFieldType with no side effects: changing it neither rebuilds P nor derives M and
		/// K1–K3. Set it before P, M or K1–K3 when their coupling is wanted.
		/// </summary>
		public int FieldType
		{
			get
			{
				return this.FFieldType;
			}
			set
			{
				this.FFieldType = value;
			}
		}

		/// <summary>
		/// Routes through SetField, which can also change FieldType, P, M and K1–K3, or throw for
		/// an unknown value.
		/// </summary>
		public int Field
		{
			get
			{
				return this.FField;
			}
			set
			{
				global::SBECCommon.TElECDomainParameters self = this;
				int newValue = value;
				self.SetField(newValue);
			}
		}

		/// <summary>
		/// Computed on each read by GetFieldBits, which uses M or P depending on the field type.
		/// </summary>
		public int FieldBits
		{
			get
			{
				global::SBECCommon.TElECDomainParameters self = this;
				return self.GetFieldBits();
			}
		}

		/// <summary>
		/// Computed on each read from N, giving 0 when N is empty.
		/// </summary>
		public int SubgroupBits
		{
			get
			{
				global::SBECCommon.TElECDomainParameters self = this;
				return self.GetSubgroupBits();
			}
		}

		/// <summary>
		/// Under field type 24578, setting M replaces P. Reading it after assigning P returns the
		/// value GetBinaryFieldK derived.
		/// </summary>
		public int M
		{
			get
			{
				return this.FM;
			}
			set
			{
				global::SBECCommon.TElECDomainParameters self = this;
				int newValue = value;
				self.SetM(newValue);
			}
		}

		/// <summary>
		/// Negative assignments are ignored, and the previous value stays.
		/// </summary>
		public int K1
		{
			get
			{
				return this.FK1;
			}
			set
			{
				global::SBECCommon.TElECDomainParameters self = this;
				int newValue = value;
				self.SetK1(newValue);
			}
		}

		/// <summary>
		/// Negative assignments are ignored, as for K1.
		/// </summary>
		public int K2
		{
			get
			{
				return this.FK2;
			}
			set
			{
				global::SBECCommon.TElECDomainParameters self = this;
				int newValue = value;
				self.SetK2(newValue);
			}
		}

		/// <summary>
		/// Negative assignments are ignored, as for K1. Under field type 24578, a valid value
		/// rebuilds P.
		/// </summary>
		public int K3
		{
			get
			{
				return this.FK3;
			}
			set
			{
				global::SBECCommon.TElECDomainParameters self = this;
				int newValue = value;
				self.SetK3(newValue);
			}
		}
	}
}
