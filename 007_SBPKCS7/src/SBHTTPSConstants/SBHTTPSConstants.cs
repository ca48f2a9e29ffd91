/*
 * Holds fixed lookup tables and request-type codes for HTTP handling: version byte sequences,
 * method names, day and month abbreviations, and integer method codes. The method codes index
 * HTTPCommandStrings directly, so code 0 (custom) lands on the empty entry and codes 1 through 8
 * land on the named methods in the same order.
 */
namespace SBHTTPSConstants {

using SBUtils;

public class __Global {
  public static readonly byte[] HTTP10ByteArray = new byte[] {72, 84, 84, 80, 47, 49, 46, 48};
  public static readonly byte[] HTTP11ByteArray = new byte[] {72, 84, 84, 80, 47, 49, 46, 49};
  /// <summary>
  /// Entries hold the same bytes as HTTP10ByteArray and HTTP11ByteArray, in that order, so index 0
  /// or 1 selects between the two versions.
  /// </summary>
  public static readonly byte[][] HTTPVersionStrings = new byte[][] {
    new byte[] {72, 84, 84, 80, 47, 49, 46, 48},
    new byte[] {72, 84, 84, 80, 47, 49, 46, 49}
  };
  //client header group, empty element intention is to simplify code a little bit. 1 byte for the element is sacrificed
  public static readonly byte[][] HTTPCommandStrings = new byte[][] {SBUtils.__Global.EmptyByteArray, SBUtils.__Global.BytesOfString("GET"),
    SBUtils.__Global.BytesOfString("POST"), SBUtils.__Global.BytesOfString("HEAD"),
      SBUtils.__Global.BytesOfString("OPTIONS"), SBUtils.__Global.BytesOfString("DELETE"),
      SBUtils.__Global.BytesOfString("TRACE"), SBUtils.__Global.BytesOfString("PUT"),
      SBUtils.__Global.BytesOfString("CONNECT")
  };

  /// <summary>
  /// Index 0 is Monday, not Sunday, and WeekDays uses the same order.
  /// </summary>
  public static readonly string[] WkDays = new string[] {
    "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun"
  };

  public static readonly string[] WeekDays = new string[] {
    "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday"
  };

  public static readonly string[] Months = new string[] {
    "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec"
  };

//Public consts

  //http request types
  public const int SB_HTTP_REQUEST_CUSTOM = 0;
  /// <summary>
  /// FIRST and LAST bound the named codes 1 to 8, so CUSTOM (0) falls outside that range.
  /// </summary>
  public const int SB_HTTP_REQUEST_FIRST = 1;
  public const int SB_HTTP_REQUEST_GET = 1;
  public const int SB_HTTP_REQUEST_POST = 2;
  public const int SB_HTTP_REQUEST_HEAD = 3;
  public const int SB_HTTP_REQUEST_OPTIONS = 4;
  public const int SB_HTTP_REQUEST_DELETE = 5;
  public const int SB_HTTP_REQUEST_TRACE = 6;
  public const int SB_HTTP_REQUEST_PUT = 7;
  public const int SB_HTTP_REQUEST_CONNECT = 8;
  public const int SB_HTTP_REQUEST_LAST = 8;

}

public class Unit : __Global {
} //unit HTTPSConstants /* namespace SBHTTPSConstants */
}
