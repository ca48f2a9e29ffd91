/*
 * Maps elliptic-curve OIDs to integer curve ids and back, converts curve points between coordinate
 * buffers and a one-byte-prefixed encoding, checks key material against domain parameters, and
 * turns hex strings into fixed-width field elements. BufferToPoint and PointToBuffer size each
 * coordinate the same way: from the length of DomainParams.P when FieldType is 24577, otherwise
 * from DomainParams.M rounded up to whole bytes. If the caller's size is too small, both return
 * false and report the size they need. Before the SBECMath routines run, BufferToFieldElement
 * converts A, B and the coordinates to big integers padded to P's digit count. Every big integer
 * made with LCreate is released with LDestroy in a finally block, so failures inside SBECMath do
 * not skip cleanup.
 */
namespace SBECCommon
{
    using System;

    /// <summary>
    /// Holds only static members; there is no instance state.
    /// </summary>
    public class __Global
    {
        /// <summary>
        /// Compile-time integer constants grouped by curve name. SECP names carry only an _H value,
        /// while SECT names also carry either a single _K value or three values _K1, _K2 and _K3.
        /// </summary>
        internal const int
            EC_SECP112R1_H = 1,
            EC_SECP112R2_H = 4,
            EC_SECP128R1_H = 1,
            EC_SECP128R2_H = 4,
            EC_SECP160K1_H = 1,
            EC_SECP160R1_H = 1,
            EC_SECP160R2_H = 1,
            EC_SECP192K1_H = 1,
            EC_SECP192R1_H = 1,
            EC_SECP224K1_H = 1,
            EC_SECP224R1_H = 1,
            EC_SECP256K1_H = 1,
            EC_SECP256R1_H = 1,
            EC_SECP384R1_H = 1,
            EC_SECP521R1_H = 1,
            EC_SECT113R1_K = 9,
            EC_SECT113R1_H = 2,
            EC_SECT113R2_K = 9,
            EC_SECT113R2_H = 2,
            EC_SECT131R1_K1 = 2,
            EC_SECT131R1_K2 = 3,
            EC_SECT131R1_K3 = 8,
            EC_SECT131R1_H = 2,
            EC_SECT131R2_K1 = 2,
            EC_SECT131R2_K2 = 3,
            EC_SECT131R2_K3 = 8,
            EC_SECT131R2_H = 2,
            EC_SECT163K1_K1 = 3,
            EC_SECT163K1_K2 = 6,
            EC_SECT163K1_K3 = 7,
            EC_SECT163K1_H = 2,
            EC_SECT163R1_K1 = 3,
            EC_SECT163R1_K2 = 6,
            EC_SECT163R1_K3 = 7,
            EC_SECT163R1_H = 2,
            EC_SECT163R2_K1 = 3,
            EC_SECT163R2_K2 = 6,
            EC_SECT163R2_K3 = 7,
            EC_SECT163R2_H = 2,
            EC_SECT193R1_K = 15,
            EC_SECT193R1_H = 2,
            EC_SECT193R2_K = 15,
            EC_SECT193R2_H = 2,
            EC_SECT233K1_K = 74,
            EC_SECT233K1_H = 4,
            EC_SECT233R1_K = 74,
            EC_SECT233R1_H = 2,
            EC_SECT239K1_K = 158,
            EC_SECT239K1_H = 4,
            EC_SECT283K1_K1 = 5,
            EC_SECT283K1_K2 = 7,
            EC_SECT283K1_K3 = 12,
            EC_SECT283K1_H = 4,
            EC_SECT283R1_K1 = 5,
            EC_SECT283R1_K2 = 7,
            EC_SECT283R1_K3 = 12,
            EC_SECT283R1_H = 2,
            EC_SECT409K1_K = 87,
            EC_SECT409K1_H = 4,
            EC_SECT409R1_K = 87,
            EC_SECT409R1_H = 2,
            EC_SECT571K1_K1 = 2,
            EC_SECT571K1_K2 = 5,
            EC_SECT571K1_K3 = 10,
            EC_SECT571K1_H = 4,
            EC_SECT571R1_K1 = 2,
            EC_SECT571R1_K2 = 5,
            EC_SECT571R1_K3 = 10,
            EC_SECT571R1_H = 2
        ;

        /// <summary>
        /// Compares OID byte for byte with each known OID constant, in chain order, and returns the
        /// first matching id in the range 25089 to 25152. If nothing matches, it returns 25088. Two
        /// pairs share an id: PRIME192V1 and SECP192R1 both give 25097, and PRIME256V1 and
        /// SECP256R1 both give 25101.
        /// </summary>
        internal static int GetCurveByOID(byte[] OID)
        {
            int result;

            // The first match wins, so moving a branch can only change a result if two OID
            // constants hold equal bytes. A new curve needs a branch here and a matching case in
            // GetOIDByCurve.
            if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_C2PNB163V1)) result = 25127; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_C2PNB163V2)) result = 25128; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_C2PNB163V3)) result = 25129; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_C2PNB176W1)) result = 25130; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_C2TNB191V1)) result = 25131; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_C2TNB191V2)) result = 25132; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_C2TNB191V3)) result = 25133; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_C2ONB191V4)) result = 25134; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_C2ONB191V5)) result = 25135; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_C2PNB208W1)) result = 25136; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_C2TNB239V1)) result = 25137; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_C2TNB239V2)) result = 25138; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_C2TNB239V3)) result = 25139; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_C2ONB239V4)) result = 25140; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_C2ONB239V5)) result = 25141; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_C2PNB272W1)) result = 25142; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_C2PNB304W1)) result = 25143; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_C2TNB359V1)) result = 25144; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_C2PNB368W1)) result = 25145; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_C2TNB431R1)) result = 25146; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_PRIME192V1)) result = 25097; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_PRIME192V2)) result = 25122; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_PRIME192V3)) result = 25123; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_PRIME239V1)) result = 25124; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_PRIME239V2)) result = 25125; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_PRIME239V3)) result = 25126; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_PRIME256V1)) result = 25101; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECP112R1)) result = 25089; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECP112R2)) result = 25090; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECP128R1)) result = 25091; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECP128R2)) result = 25092; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECP160K1)) result = 25093; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECP160R1)) result = 25094; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECP160R2)) result = 25095; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECP192R1)) result = 25097; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECP192K1)) result = 25096; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECP224K1)) result = 25098; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECP224R1)) result = 25099; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECP256R1)) result = 25101; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECP256K1)) result = 25100; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECP384R1)) result = 25102; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECP521R1)) result = 25103; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECT113R1)) result = 25104; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECT113R2)) result = 25105; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECT131R1)) result = 25106; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECT131R2)) result = 25107; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECT163K1)) result = 25108; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECT163R1)) result = 25109; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECT163R2)) result = 25110; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECT193R1)) result = 25111; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECT193R2)) result = 25112; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECT233K1)) result = 25113; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECT233R1)) result = 25114; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECT239K1)) result = 25115; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECT283K1)) result = 25116; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECT283R1)) result = 25117; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECT409K1)) result = 25118; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECT409R1)) result = 25119; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECT571K1)) result = 25120; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_SECT571R1)) result = 25121; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_GOST_CP_TEST)) result = 25147; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_GOST_CP_A)) result = 25148; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_GOST_CP_B)) result = 25149; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_GOST_CP_C)) result = 25150; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_GOST_CP_XCHA)) result = 25151; else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_GOST_CP_XCHB)) result = 25152; else result = 25088;

            return result;
        }

        /// <summary>
        /// Reverses GetCurveByOID for ids 25089 to 25152. Ids 25097 and 25101 each have a single
        /// case, so the PRIME192V1 and PRIME256V1 OIDs come back as the SECP192R1 and SECP256R1
        /// constants. 25088 and any unknown id fall to the default.
        /// </summary>
        internal static byte[] GetOIDByCurve(int Curve)
        {
            byte[] result;

            switch (Curve) {
                case 25089: result = (byte[])SBConstants.__Global.SB_OID_EC_SECP112R1; break;
                case 25090: result = (byte[])SBConstants.__Global.SB_OID_EC_SECP112R2; break;
                case 25091: result = (byte[])SBConstants.__Global.SB_OID_EC_SECP128R1; break;
                case 25092: result = (byte[])SBConstants.__Global.SB_OID_EC_SECP128R2; break;
                case 25093: result = (byte[])SBConstants.__Global.SB_OID_EC_SECP160K1; break;
                case 25094: result = (byte[])SBConstants.__Global.SB_OID_EC_SECP160R1; break;
                case 25095: result = (byte[])SBConstants.__Global.SB_OID_EC_SECP160R2; break;
                case 25096: result = (byte[])SBConstants.__Global.SB_OID_EC_SECP192K1; break;
                // GetCurveByOID also returns 25097 for the PRIME192V1 OID, and this case maps it
                // to the SECP192R1 constant.
                case 25097: result = (byte[])SBConstants.__Global.SB_OID_EC_SECP192R1; break;
                case 25098: result = (byte[])SBConstants.__Global.SB_OID_EC_SECP224K1; break;
                case 25099: result = (byte[])SBConstants.__Global.SB_OID_EC_SECP224R1; break;
                case 25100: result = (byte[])SBConstants.__Global.SB_OID_EC_SECP256K1; break;
                // GetCurveByOID also returns 25101 for the PRIME256V1 OID, and this case maps it
                // to the SECP256R1 constant.
                case 25101: result = (byte[])SBConstants.__Global.SB_OID_EC_SECP256R1; break;
                case 25102: result = (byte[])SBConstants.__Global.SB_OID_EC_SECP384R1; break;
                case 25103: result = (byte[])SBConstants.__Global.SB_OID_EC_SECP521R1; break;
                case 25104: result = (byte[])SBConstants.__Global.SB_OID_EC_SECT113R1; break;
                case 25105: result = (byte[])SBConstants.__Global.SB_OID_EC_SECT113R2; break;
                case 25106: result = (byte[])SBConstants.__Global.SB_OID_EC_SECT131R1; break;
                case 25107: result = (byte[])SBConstants.__Global.SB_OID_EC_SECT131R2; break;
                case 25108: result = (byte[])SBConstants.__Global.SB_OID_EC_SECT163K1; break;
                case 25109: result = (byte[])SBConstants.__Global.SB_OID_EC_SECT163R1; break;
                case 25110: result = (byte[])SBConstants.__Global.SB_OID_EC_SECT163R2; break;
                case 25111: result = (byte[])SBConstants.__Global.SB_OID_EC_SECT193R1; break;
                case 25112: result = (byte[])SBConstants.__Global.SB_OID_EC_SECT193R2; break;
                case 25113: result = (byte[])SBConstants.__Global.SB_OID_EC_SECT233K1; break;
                case 25114: result = (byte[])SBConstants.__Global.SB_OID_EC_SECT233R1; break;
                case 25115: result = (byte[])SBConstants.__Global.SB_OID_EC_SECT239K1; break;
                case 25116: result = (byte[])SBConstants.__Global.SB_OID_EC_SECT283K1; break;
                case 25117: result = (byte[])SBConstants.__Global.SB_OID_EC_SECT283R1; break;
                case 25118: result = (byte[])SBConstants.__Global.SB_OID_EC_SECT409K1; break;
                case 25119: result = (byte[])SBConstants.__Global.SB_OID_EC_SECT409R1; break;
                case 25120: result = (byte[])SBConstants.__Global.SB_OID_EC_SECT571K1; break;
                case 25121: result = (byte[])SBConstants.__Global.SB_OID_EC_SECT571R1; break;
                case 25122: result = (byte[])SBConstants.__Global.SB_OID_EC_PRIME192V2; break;
                case 25123: result = (byte[])SBConstants.__Global.SB_OID_EC_PRIME192V3; break;
                case 25124: result = (byte[])SBConstants.__Global.SB_OID_EC_PRIME239V1; break;
                case 25125: result = (byte[])SBConstants.__Global.SB_OID_EC_PRIME239V2; break;
                case 25126: result = (byte[])SBConstants.__Global.SB_OID_EC_PRIME239V3; break;
                case 25127: result = (byte[])SBConstants.__Global.SB_OID_EC_C2PNB163V1; break;
                case 25128: result = (byte[])SBConstants.__Global.SB_OID_EC_C2PNB163V2; break;
                case 25129: result = (byte[])SBConstants.__Global.SB_OID_EC_C2PNB163V3; break;
                case 25130: result = (byte[])SBConstants.__Global.SB_OID_EC_C2PNB176W1; break;
                case 25131: result = (byte[])SBConstants.__Global.SB_OID_EC_C2TNB191V1; break;
                case 25132: result = (byte[])SBConstants.__Global.SB_OID_EC_C2TNB191V2; break;
                case 25133: result = (byte[])SBConstants.__Global.SB_OID_EC_C2TNB191V3; break;
                case 25134: result = (byte[])SBConstants.__Global.SB_OID_EC_C2ONB191V4; break;
                case 25135: result = (byte[])SBConstants.__Global.SB_OID_EC_C2ONB191V5; break;
                case 25136: result = (byte[])SBConstants.__Global.SB_OID_EC_C2PNB208W1; break;
                case 25137: result = (byte[])SBConstants.__Global.SB_OID_EC_C2TNB239V1; break;
                case 25138: result = (byte[])SBConstants.__Global.SB_OID_EC_C2TNB239V2; break;
                case 25139: result = (byte[])SBConstants.__Global.SB_OID_EC_C2TNB239V3; break;
                case 25140: result = (byte[])SBConstants.__Global.SB_OID_EC_C2ONB239V4; break;
                case 25141: result = (byte[])SBConstants.__Global.SB_OID_EC_C2ONB239V5; break;
                case 25142: result = (byte[])SBConstants.__Global.SB_OID_EC_C2PNB272W1; break;
                case 25143: result = (byte[])SBConstants.__Global.SB_OID_EC_C2PNB304W1; break;
                case 25144: result = (byte[])SBConstants.__Global.SB_OID_EC_C2TNB359V1; break;
                case 25145: result = (byte[])SBConstants.__Global.SB_OID_EC_C2PNB368W1; break;
                case 25146: result = (byte[])SBConstants.__Global.SB_OID_EC_C2TNB431R1; break;
                case 25147: result = (byte[])SBConstants.__Global.SB_OID_EC_GOST_CP_TEST; break;
                case 25148: result = (byte[])SBConstants.__Global.SB_OID_EC_GOST_CP_A; break;
                case 25149: result = (byte[])SBConstants.__Global.SB_OID_EC_GOST_CP_B; break;
                case 25150: result = (byte[])SBConstants.__Global.SB_OID_EC_GOST_CP_C; break;
                case 25151: result = (byte[])SBConstants.__Global.SB_OID_EC_GOST_CP_XCHA; break;
                case 25152: result = (byte[])SBConstants.__Global.SB_OID_EC_GOST_CP_XCHB; break;
                // Returns EmptyBuffer instead of null for an unknown id, so callers can test the
                // length without a null check.
                default: result = SBUtils.__Global.EmptyBuffer; break;
            }

            return result;
        }

        /// <summary>
        /// Looks only at the first byte: true when it is 2 or 3, the two prefixes that
        /// BufferToPoint decodes by recovering y from x.
        /// </summary>
        internal static bool IsPointCompressed(byte[] Buffer)
        {
            // A null buffer counts as length 0, which makes the result false.
            int length = (Buffer != null) ? Buffer.Length : 0;

            bool result;

            // The length test comes first so that Buffer[0] is never read from an empty array.
            result = (length > 0)
                && ((Buffer[0] == 2) || (Buffer[0] == 3));

            return result;
        }

        /// <summary>
        /// Decodes Buffer into the caller's X and Y arrays. On input, XSize and YSize give the room
        /// the caller has; on output, they give the bytes written. Return values: false with both
        /// sizes set to the element size means the arrays are too small; false with zero sizes
        /// means the input was bad; true with zero sizes means prefix 0, a point with no
        /// coordinates.
        /// </summary>
        internal static bool BufferToPoint(byte[] Buffer, TElECDomainParameters DomainParams, ref byte[] X, ref int XSize, ref byte[] Y, ref int YSize)
        {
            byte[] xBuffer = default(byte[]);
            int elementSize, dataSize, bufferSize;
            byte prefix;
            SBMath.TLInt x, y, coefA, coefB, p;

            bool result = false;

            bufferSize = (Buffer != null) ? Buffer.Length : 0;

            // Element size in bytes. For FieldType 24577 it is the length of P; otherwise M bits
            // are rounded up, so M = 163 gives (163 + 7) >> 3 = 21.
            if (DomainParams.FieldType == 24577) {
                byte[] prime = DomainParams.P;

                elementSize = (prime != null) ? prime.Length : 0;
            }
            else elementSize = DomainParams.M + 7 >> 3;

            // The room check runs before the buffer is looked at, so a call with zero sizes only
            // learns the needed size. Both sizes are set, even if only one was short.
            if ((XSize < elementSize) || (YSize < elementSize)) {
                XSize = elementSize;
                YSize = elementSize;
                return result;
            }

            // An empty or null buffer is rejected with zero sizes.
            if (bufferSize < 1) {
                XSize = 0;
                YSize = 0;
                return result;
            }

            prefix = Buffer[0];

            // Prefix 0 succeeds with zero sizes and leaves X and Y untouched.
            if (prefix == 0) {
                XSize = 0;
                YSize = 0;
                result = true;

                return result;
            }

            // Prefixes 4, 6 and 7 all carry both coordinates in full; the prefix value does not
            // change how they are copied.
            if ((prefix == 4) || (prefix == 6) || (prefix == 7)) {
                // A full encoding is 1 + 2 * elementSize bytes, which is always odd, so an even
                // length cannot be valid.
                if ((bufferSize & 1) != 1) {
                    XSize = 0;
                    YSize = 0;
                    return result;
                }

                // For elementSize 32, a 65-byte buffer gives (65 - 1) >> 1 = 32, which passes. A
                // 67-byte buffer gives 33 and is rejected.
                dataSize = bufferSize - 1 >> 1;

                if (dataSize != elementSize) {
                    XSize = 0;
                    YSize = 0;
                    return result;
                }

                XSize = elementSize;
                YSize = elementSize;

                // X is taken from bytes 1..elementSize and Y from the elementSize bytes after it.
                // Both are copied as they stand, without a check against the curve.
                SBUtils.__Global.Move(Buffer, 1, X, 0, elementSize);
                SBUtils.__Global.Move(Buffer, elementSize + 1, Y, 0, elementSize);

                result = true;
            }
            else if ((prefix == 2) || (prefix == 3)) {
                // A compressed encoding holds only x, so it must be exactly 1 + elementSize bytes.
                dataSize = bufferSize - 1;

                if (dataSize != elementSize) {
                    XSize = 0;
                    YSize = 0;
                    return result;
                }

                // In this branch, y is recovered with the Fp routines.
                if (DomainParams.FieldType == 24577) {
                    SBMath.__Global.LCreate(out p);
                    SBMath.__Global.LCreate(out x);
                    SBMath.__Global.LCreate(out y);
                    SBMath.__Global.LCreate(out coefA);
                    SBMath.__Global.LCreate(out coefB);

                    try {
                        // P is converted without padding (a null P argument). A, B and x are then
                        // padded to P's digit count so they match it in SBECMath.
                        BufferToFieldElement(DomainParams.P, ref p, null);

                        BufferToFieldElement(DomainParams.A, ref coefA, p);
                        BufferToFieldElement(DomainParams.B, ref coefB, p);

                        // x is copied out to its own array, which is both converted and later
                        // copied into X.
                        SBUtils.__Global.SetLength(ref xBuffer, dataSize);
                        SBUtils.__Global.Move(Buffer, 1, xBuffer, 0, elementSize);
                        
                        BufferToFieldElement(xBuffer, ref x, p);

                        // prefix - 2 turns prefix 2 or 3 into a selector of 0 or 1 for which y to
                        // recover. If decompression fails, the method returns false.
                        if (SBECMath.__Global.ECPFpDecompress(prefix - 2, x, coefA, coefB, p, ref y, DomainParams.Field)) {
                            // YSize is passed by reference, so after this call it reflects the
                            // bytes written for y, not elementSize.
                            SBUtils.__Global.LIntToPointerTrunc(y, ref Y, ref YSize);

                            // X is written only after y was recovered, so on failure the caller's
                            // X array is left as it was.
                            SBUtils.__Global.Move(xBuffer, 0, X, 0, elementSize);

                            XSize = elementSize;

                            result = true;
                        }
                        else {
                            // Failed decompression clears both sizes, matching the other bad-input
                            // returns.
                            XSize = 0;
                            YSize = 0;
                        }
                    }
                    finally {
                        // Runs even if a conversion or decompression throws, so none of the five
                        // integers is left allocated.
                        SBMath.__Global.LDestroy(ref coefB);
                        SBMath.__Global.LDestroy(ref coefA);
                        SBMath.__Global.LDestroy(ref y);
                        SBMath.__Global.LDestroy(ref x);
                        SBMath.__Global.LDestroy(ref p);
                    }
                }
                else if (DomainParams.FieldType == 24578) {
                    SBMath.__Global.LCreate(out p);
                    SBMath.__Global.LCreate(out x);
                    SBMath.__Global.LCreate(out y);
                    SBMath.__Global.LCreate(out coefA);
                    SBMath.__Global.LCreate(out coefB);

                    try {
                        BufferToFieldElement(DomainParams.P, ref p, null);

                        BufferToFieldElement(DomainParams.A, ref coefA, p);
                        BufferToFieldElement(DomainParams.B, ref coefB, p);

                        SBUtils.__Global.SetLength(ref xBuffer, elementSize);
                        SBUtils.__Global.Move(Buffer, 1, xBuffer, 0, elementSize);

                        BufferToFieldElement(xBuffer, ref x, p);

                        // Uses the same 0/1 selector from prefix - 2 as the branch above.
                        if (SBECMath.__Global.ECPF2mPDecompress(prefix - 2, x, coefA, coefB, p, ref y, DomainParams.Field)) {
                            SBUtils.__Global.LIntToPointerTrunc(y, ref Y, ref YSize);

                            SBUtils.__Global.Move(xBuffer, 0, X, 0, elementSize);

                            XSize = elementSize;

                            result = true;
                        }
                        else {
                            XSize = 0;
                            YSize = 0;
                        }
                    }
                    finally {
                        SBMath.__Global.LDestroy(ref coefB);
                        SBMath.__Global.LDestroy(ref coefA);
                        SBMath.__Global.LDestroy(ref y);
                        SBMath.__Global.LDestroy(ref x);
                        SBMath.__Global.LDestroy(ref p);
                    }
                }
                else {
                    // Compressed input cannot be decoded for any other FieldType, so the method
                    // returns false with zero sizes.
                    XSize = 0;
                    YSize = 0;
                }
            }
            else {
                // Any prefix other than 0, 2, 3, 4, 6 or 7 is rejected.
                XSize = 0;
                YSize = 0;
            }

            return result;
        }

        /// <summary>
        /// Encodes X and Y into Buffer as a prefix byte followed by the coordinates, each
        /// right-aligned and zero-padded to the element size. Size works as a size query: too small
        /// gives false and the needed size, enough room gives true and the bytes written. Bad
        /// coordinates throw instead of returning false.
        /// </summary>
        internal static bool PointToBuffer(byte[] X, byte[] Y, TElECDomainParameters DomainParams, ref byte[] Buffer, ref int Size, bool Compress, bool Hybrid)
        {
            int index, prefix, requiredSize, elementSize;
            SBMath.TLInt x, y, p;
            int xLength, yLength;

            bool result = false;

            // Same element-size rule as BufferToPoint, so the two methods agree on layout.
            if (DomainParams.FieldType == 24577) {
                byte[] prime = DomainParams.P;

                elementSize = (prime != null) ? prime.Length : 0;
            }
            else elementSize = DomainParams.M + 7 >> 3;

            xLength = (X != null) ? X.Length : 0;
            yLength = (Y != null) ? Y.Length : 0;

            // Each coordinate must be non-empty and no longer than elementSize, since longer
            // values cannot be right-aligned into the slot.
            if ((xLength <= 0) || (yLength <= 0) || (xLength > elementSize) || (yLength > elementSize)) throw new SBECMath.EElECError("Invalid point");

            if (Compress && !(DomainParams != null)) throw new SBECMath.EElECError("Invalid domain parameters");

            // Uncompressed or hybrid output holds both coordinates; compressed output holds only
            // x. For elementSize 32 that is 65 or 33 bytes.
            if (!Compress || Hybrid) requiredSize = 1 + 2 * elementSize;
            else requiredSize = 1 + elementSize;

            // Buffer is not touched when Size is too small, so the caller can pass Size 0 to learn
            // the length, then allocate and call again.
            if (Size < requiredSize) {
                Size = requiredSize;
                return result;
            }

            // For FieldType 24577, the selector bit is the low bit of Y's last byte: Y is
            // right-aligned, so that byte is its least significant. A Y ending in 0x35 gives 1.
            if (Compress)
                if (DomainParams.FieldType == 24577) prefix = Y[yLength - 1] & 1;
                else if (DomainParams.FieldType == 24578) {
                    // For FieldType 24578, the selector bit comes from ECPF2mPGetYpBit on the
                    // unpadded x, y and p.
                    SBMath.__Global.LCreate(out x);
                    SBMath.__Global.LCreate(out y);
                    SBMath.__Global.LCreate(out p);

                    try {
                        SBUtils.__Global.PointerToLInt(ref x, X, xLength);
                        SBUtils.__Global.PointerToLInt(ref y, Y, yLength);

                        byte[] prime = DomainParams.P;
                        int primeLength = (prime != null) ? prime.Length : 0;

                        SBUtils.__Global.PointerToLInt(ref p, prime, primeLength);

                        prefix = SBECMath.__Global.ECPF2mPGetYpBit(x, y, p, DomainParams.Field);
                    }
                    finally {
                        SBMath.__Global.LDestroy(ref x);
                        SBMath.__Global.LDestroy(ref y);
                        SBMath.__Global.LDestroy(ref p);
                    }
                }
                else {
                    // Compression is not supported for other field types, so the method returns
                    // false with Size 0.
                    Size = 0;
                    return result;
                }
            else prefix = 0;

            // The selector bit 0 or 1 becomes prefix 2 or 3 when compressed, or 6 or 7 when
            // hybrid. Without Compress the prefix is always 4, and Hybrid is ignored.
            if (Compress)
                if (Hybrid) prefix += 6;
                else prefix += 2;
            else prefix = 4;

            // prefix is at most 7 here, so the cast to byte loses nothing.
            Buffer[0] = unchecked((byte)prefix);

            // Zero-fills the leading bytes of the x slot. For elementSize 32 and a 30-byte X,
            // bytes 1 and 2 become zero and X goes to bytes 3..32.
            for (index = 1; index <= elementSize - xLength; index++)
                Buffer[index] = 0;

            SBUtils.__Global.Move(X, 0, Buffer, 1 + elementSize - xLength, xLength);

            // The y slot is written only for uncompressed or hybrid output, matching requiredSize.
            if (!Compress || Hybrid) {
                // Zero-fills bytes elementSize + 1 up to 2 * elementSize - yLength, ahead of where
                // Y lands.
                for (index = 1; index <= elementSize - yLength; index++)
                    Buffer[elementSize + index] = 0;

                // Right-aligns Y so it ends on the last byte, 2 * elementSize.
                SBUtils.__Global.Move(Y, 0, Buffer, 1 + 2 * elementSize - yLength, yLength);
            }

            // Reports the bytes actually written, which can be less than the buffer length the
            // caller provided.
            Size = requiredSize;

            return true;
        }

        /// <summary>
        /// Checks whatever key parts are supplied. It fails only when D is missing and Q is
        /// incomplete. A full public point (Qx, Qy) must have coordinates below p and lie on the
        /// curve. A private D must be below N, and when Q is also given, the point derived from the
        /// base point and D must equal Q. If only D is given, the only check is against N.
        /// </summary>
        public static bool ValidateKey(TElECDomainParameters DomainParams, byte[] D, byte[] Qx, byte[] Qy)
        {
            int dLength = (D != null) ? D.Length : 0;
            int qxLength = (Qx != null) ? Qx.Length : 0;
            int qyLength = (Qy != null) ? Qy.Length : 0;

            SBMath.TLInt coefA, coefB, p, gx, gy, rx, ry, order, priv, qx, qy;
            bool result;

            // With neither a private value nor both public coordinates, there is nothing to check,
            // so the key is rejected.
            if ((dLength == 0) && ((qxLength == 0) || (qyLength == 0))) {
                result = false;
                return result;
            }
            else result = true;

            SBMath.__Global.LCreate(out coefA);
            SBMath.__Global.LCreate(out coefB);
            SBMath.__Global.LCreate(out p);
            SBMath.__Global.LCreate(out gx);
            SBMath.__Global.LCreate(out gy);
            SBMath.__Global.LCreate(out rx);
            SBMath.__Global.LCreate(out ry);
            SBMath.__Global.LCreate(out order);
            SBMath.__Global.LCreate(out priv);
            SBMath.__Global.LCreate(out qx);
            SBMath.__Global.LCreate(out qy);

            try {
                // P and N are loaded unpadded, while A, B and the base point are padded to P's
                // digit count for the curve routines.
                SBUtils.__Global.PointerToLInt(ref p, DomainParams.P);
                SBUtils.__Global.PointerToLInt(ref order, DomainParams.N);

                BufferToFieldElement(DomainParams.A, ref coefA, p);
                BufferToFieldElement(DomainParams.B, ref coefB, p);
                BufferToFieldElement(DomainParams.X, ref gx, p);
                BufferToFieldElement(DomainParams.Y, ref gy, p);

                // Each coordinate is converted only if present; a missing one stays as created by
                // LCreate and is never used, because later checks need both.
                if (qxLength > 0) BufferToFieldElement(Qx, ref qx, p);

                if (qyLength > 0) BufferToFieldElement(Qy, ref qy, p);

                if (dLength > 0) SBUtils.__Global.PointerToLInt(ref priv, D, dLength);

                // The range and curve checks run only when both Qx and Qy are present. With just
                // one of them, the public part is not checked.
                if ((qxLength > 0) && (qyLength > 0)) {
                    // Each coordinate must compare below p, meaning the compare returns -1. Any
                    // FieldType other than 24577 goes to the F2mP routines here and below.
                    if (DomainParams.FieldType == 24577) result = (SBECMath.__Global.FpCmp(qx, p, p) == -1) && (SBECMath.__Global.FpCmp(qy, p, p) == -1);
                    else result = (SBECMath.__Global.F2mPCmp(qx, p, p) == -1) && (SBECMath.__Global.F2mPCmp(qy, p, p) == -1);

                    if (result) {
                        // The curve check runs only after the range check passed, so it never sees
                        // an out-of-range coordinate.
                        if (DomainParams.FieldType == 24577) result = SBECMath.__Global.ECPFpPointOnCurve(qx, qy, coefA, coefB, p, DomainParams.Field);
                        else result = SBECMath.__Global.ECPF2mPPointOnCurve(qx, qy, coefA, coefB, p, DomainParams.Field);
                    }
                }

                if (result && (dLength > 0)) {
                    // The private value must be strictly less than the order N.
                    result = SBMath.__Global.LGreater(order, priv);

                    // The derived point is compared with Q only when D is in range and both public
                    // coordinates are present.
                    if (result && (qxLength > 0) && (qyLength > 0)) if (DomainParams.FieldType == 24577)
                        {
                            // Computes rx, ry from the base point (gx, gy) and priv, then requires
                            // both to match Q under FpCmp.
                            SBECMath.__Global.ECPFpExpJA(gx, gy, p, coefA, priv, ref rx, ref ry, DomainParams.Field);
                            result = (SBECMath.__Global.FpCmp(qx, rx, p) == 0) && (SBECMath.__Global.FpCmp(qy, ry, p) == 0);
                        }
                        else
                        {
                            // F2mP counterpart: derives rx, ry from the base point and priv with
                            // coefficients A and B, then compares them with Q.
                            SBECMath.__Global.ECPF2mPExpLDA(gx, gy, coefA, coefB, p, priv, ref rx, ref ry, DomainParams.Field);
                            result = (SBECMath.__Global.F2mPCmp(qx, rx, p) == 0) && (SBECMath.__Global.F2mPCmp(qy, ry, p) == 0);
                        }
                }
            }
            finally {
                // Releases all eleven integers, whichever check ended the method or threw.
                SBMath.__Global.LDestroy(ref coefA);
                SBMath.__Global.LDestroy(ref coefB);
                SBMath.__Global.LDestroy(ref p);
                SBMath.__Global.LDestroy(ref gx);
                SBMath.__Global.LDestroy(ref gy);
                SBMath.__Global.LDestroy(ref rx);
                SBMath.__Global.LDestroy(ref ry);
                SBMath.__Global.LDestroy(ref order);
                SBMath.__Global.LDestroy(ref priv);
                SBMath.__Global.LDestroy(ref qx);
                SBMath.__Global.LDestroy(ref qy);
            }

            return result;
        }

        /// <summary>
        /// Turns a hex string into bytes, two digits per byte, then left-pads it with zero value up
        /// to PSize bytes. It never truncates when the string is longer than PSize. A null or empty
        /// Src yields PSize zero bytes.
        /// </summary>
        public static byte[] HexStrToFieldElement(string Src, bool LittleEndian, int PSize)
        {
            string hex = Src;

            int length = (hex != null) ? hex.Length : 0;

            // An odd digit count is padded with a zero digit on the most significant side: at the
            // end in little-endian mode, at the front otherwise. So "ABC" becomes "0ABC" in
            // big-endian mode.
            if ((length & 1) != 0) if (LittleEndian) hex += "0"; else hex = "0" + hex;

            int index, size;

            length = (hex != null) ? hex.Length : 0;
            // Byte count after padding, so "0ABC" gives 2.
            size = length >> 1;

            byte[] result = default(byte[]);
            SBUtils.__Global.SetLength(ref result, size);

            if (LittleEndian)
            {
                // In little-endian mode, the first character of each pair is the low nibble, so
                // the whole string reads least significant digit first. "ABC0" gives 0xBA, 0x0C,
                // the value 0xCBA.
                for (index = 0; index < size; index++)
                    result[index] = unchecked((byte)(SBMath.__Global.HexToDecDigit(hex[index << 1]) + (SBMath.__Global.HexToDecDigit(hex[(index << 1) + 1]) << 4)));
            }
            else
            {
                // In big-endian mode, the first character of each pair is the high nibble. "0ABC"
                // gives 0x0A, 0xBC.
                for (index = 0; index < size; index++)
                    result[index] = unchecked((byte)(SBMath.__Global.HexToDecDigit(hex[(index << 1) + 1]) + (SBMath.__Global.HexToDecDigit(hex[index << 1]) << 4)));
            }

            // Widening happens only when PSize exceeds the decoded size.
            if (PSize > size)
            {
                SBUtils.__Global.SetLength(ref result, PSize);
                // In little-endian mode, the zero padding goes after the data, which is the most
                // significant end.
                if (LittleEndian) SBUtils.__Global.FillChar(result, PSize - size, (byte)0, size);
                else
                {
                    // In big-endian mode, the bytes are moved up by PSize - size, top first, so no
                    // source byte is overwritten before it is read. With size 2 and PSize 4, 0x0A
                    // 0xBC end up at indexes 2 and 3.
                    for (index = PSize - 1; index >= PSize - size; index--)
                        result[index] = result[index - (PSize - size)];

                    // Then the first PSize - size bytes are zeroed, giving 00 00 0A BC for the
                    // example above.
                    SBUtils.__Global.FillChar(result, PSize - size, (byte)0, 0);
                }
            }

            return result;
        }

        /// <summary>
        /// Loads Buf into A. When P is given, A ends up with exactly P's digit count, so that field
        /// routines get operands of matching length. A null P leaves A at its natural length, which
        /// is how P itself is loaded.
        /// </summary>
        public static void BufferToFieldElement(byte[] Buf, ref SBMath.TLInt A, SBMath.TLInt P)
        {
            SBUtils.__Global.PointerToLInt(ref A, Buf);
            
            if (P != null)
            {
                int index;

                // The digits above A's own length are set to zero, so widening A does not change
                // its value.
                for (index = A.Length; index < P.Length; index++)
                    A.Digits[index] = 0;

                // Sets A's length to P's length after the fill.
                A.Length = P.Length;
            }
        }
    }
}
