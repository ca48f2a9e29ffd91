/*
 * Display-formatting helpers: InsertSpaces breaks a string into space-separated groups from either
 * end, Sum uses it to group an amount's integer part in threes, and Currency maps codes to labels.
 */
using System.Linq;
using System.Text;

namespace Yandex.Money.API.Methods
	{
	public static class Common
    {
		private static string RevertString(string src)
		{
        return !string.IsNullOrEmpty(src) ? new string(src.ToCharArray().Reverse().ToArray()) : src;
		}

      public enum Direction
      {
          LeftToRight = 0,
          RightToLeft = 1,
      } 

        public static string InsertSpaces(string source = null, int groupLen = 4, Direction direction = Direction.LeftToRight)
        {
            if (string.IsNullOrEmpty(source) || source.Length < groupLen)
                return source;

		// The last group is appended without a trailing space and so is not counted here; length 8
		// with groupLen 4 gives one full group, then 4 characters: "1234 5678".
		var groupCount = source.Length / groupLen + ((source.Length % groupLen == 0) ? -1 : 0);
		var lastGroupLen = source.Length - groupCount * groupLen;
		// RightToLeft reverses, groups and reverses back, so "1234567" with groupLen 3 becomes "1
		// 234 567", leaving the short group on the left.
		var normalizedSource = direction == Direction.RightToLeft ? RevertString(source) : source;
		
        var sb = new StringBuilder();
		for (int i = 0; i < groupCount; i++)
        {
			sb.Append(normalizedSource.Substring(i * groupLen, groupLen) + " ");
		}

		sb.Append(normalizedSource.Substring(groupCount * groupLen, lastGroupLen));
			
		return direction == Direction.RightToLeft ? RevertString(sb.ToString()) : sb.ToString();
		}

      public static string Currency(string currency = "RUB")
      {
          if (string.IsNullOrEmpty(currency))
              return @"??";
          if (currency == "RUB")
              return "руб.";
          return currency;
      }

      public static string Sum(string sum, bool isAbsolute = true)
      {
          if (string.IsNullOrEmpty(sum))
              return sum;
          var sign = sum.IndexOfAny(new[] { '-', '+' });
          var str = sign > -1 ? sum.Substring(sign + 1) : sum.Substring(0);
          var delim = str.IndexOfAny(new[] { '.', ',' });
          // The sign is kept only when isAbsolute is false, and a dot separator becomes a comma:
          // "-1234.5" gives "-1 234,5", or "1 234,5" by default.
          var sg = sign > -1 ? sum.Substring(sign, 1) : string.Empty;
          if (delim < 0)
              return (isAbsolute ? string.Empty : sg) + InsertSpaces(str, 3, Direction.RightToLeft);
          return (isAbsolute ? string.Empty : sg) + InsertSpaces(str.Substring(0, delim), 3, Direction.RightToLeft) +
                 str.Substring(delim).Replace(".", ",");
      }
        }
	}
