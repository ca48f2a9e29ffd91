/*
 * Converts booleans and DC operation types to and from their text forms. Parsing is
 * case-insensitive in both directions of use.
 */
using SBUtils;
using SBDC;

namespace SBDC
{
    public class __Global
    {
        /// <summary>
        /// Indexes BooleanStrings with 1 for true and 0 for false.
        /// </summary>
        internal static string BooleanToStr(bool V)
        {
            string result = null;
            result = SBUtils.__Global.BooleanStrings[V ? 1 : 0];
            return result;
        }
        /// <summary>
        /// Accepts "true" or "false" in any letter case; anything else, including an empty string,
        /// throws EElDCMessageError.
        /// </summary>
        internal static bool StrToBoolean(string S)
        {
            bool result = false;
            string s = SBUtils.__Global.LowerCase(S);
            if (s == "true")
                result = true;
            else
            {
                if (s == "false")
                    result = false;
                else
                    throw new SBDC.EElDCMessageError("Bad boolean value");
            }
            return result;
        }

        /// <summary>
        /// Only dcRawSign has a name; every other operation, dcUnknown included, becomes "Unknown".
        /// </summary>
        internal static string OperationTypeToStr(SBDC.TSBDCOperation Op)
        {
            string result = null;
            switch (Op)
            {
                case SBDC.TSBDCOperation.dcRawSign:
                    {
                        result = "Sign.Raw";
                        break;
                    }
                default:
                    {
                        result = "Unknown";
                        break;
                    }
            }
            return result;
        }
        /// <summary>
        /// Matches "Sign.Raw" in any case. Every other string, including "Unknown", maps to
        /// dcUnknown, so this never throws.
        /// </summary>
        internal static SBDC.TSBDCOperation StrToOperationType(string Op)
        {
            SBDC.TSBDCOperation result = SBDC.TSBDCOperation.dcUnknown;
            if (0 == SBUtils.__Global.CompareStr(SBUtils.__Global.LowerCase(Op), SBUtils.__Global.LowerCase("Sign.Raw")))
                result = SBDC.TSBDCOperation.dcRawSign;
            else
                result = SBDC.TSBDCOperation.dcUnknown;
            
            return result;
        }
    }
    public class Unit : __Global
    {
    }
}
