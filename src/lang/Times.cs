/*
 * Converts between date-time text, whole seconds counted from two fixed epochs in local time, and
 * a short character code for the current time. Convert parses text with _P_TIME, fills missing
 * parts with defaults through _int and hands the result to ConvertLong. TimeCode encodes each time
 * field as one character of code by index, and its overload decodes them back.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace MidaLia.lang
{
	/// <summary>
	/// 时间转换
	/// </summary>
	public class Times
	{
		/// <summary>
		/// 将时间转换成编码
		/// </summary>
		const string code = "QWERTYUIOPASDFGHJKLZXCVBNM1234567890";


		/// <summary>
		/// 时间正则表达式
		/// </summary>
		static Regex _P_TIME = new Regex(@"^((\d{2,4})([/\\-])(\d{1,2})([/\\-])(\d{1,2}))?(([ T])?(\d{1,2})(:)(\d{1,2})(:)(\d{1,2})(([.])(\d{1,}))?)?(([+-])(\d{1,2})(:\d{1,2})?)?$");

		public static long Convert(string ds)
		{
			// The pattern takes an optional date with /, \ or - separators, an optional time after
			// a space or T, optional fractional seconds and an optional zone offset that is
			// matched but not used. Groups 2, 4, 6, 9, 11, 13 and 16 feed the fields, so
			// "08:07:06" alone gets year 1970, month 1 and day 1.
			Match m = _P_TIME.Match(ds);
			string time = "";//必须包含所有信息
			if (m.Success)
			{
				int y = _int(m, 2, 1970), M = _int(m, 4, 1), d = _int(m, 6, 1),
					h = _int(m, 9, 0), mm = _int(m, 11, 0), s = _int(m, 13, 0), mi = _int(m, 16, 0);

				// Single-digit years, months above 12 and days above 31 give 0 at once; other
				// impossible values, such as day 31 of a 30-day month, fail in DateTime.Parse and
				// also give 0.
				if (y.ToString().Length < 2 || M > 12 || d > 31)
				{//跳过解析
					return 0;
				}
				time = string.Format("{0}-{1}-{2} {3}:{4}:{5}.{6}", y, M, d, h, mm, s, mi);
			}
			else return 0;
			try
			{
				var t = DateTime.Parse(time);
				return ConvertLong(t);
			}
			catch (Exception)
			{
				return 0;
			}
		}

		public static string ConvertString(long d)
		{
			return ConvertDateTime(d).ToString("yyyy-MM-dd HH:mm:ss");
		}

		public static long ConvertLong(DateTime time)
		{

			DateTime old = System.TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1900, 1, 1, 0, 0, 0, 0));
			// Dividing the tick difference by ticks per second gives whole seconds and drops any
			// fraction; ToLocalTime treats the epoch as UTC, so results depend on the machine's
			// time zone.
			return (time.Ticks - old.Ticks) / TimeSpan.TicksPerSecond;
		}

		public static DateTime ConvertDateTime(long d)
		{
			DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1900, 1, 1));
			// Inverse of ConvertLong: adds d seconds to the same local epoch, so
			// ConvertDateTime(ConvertLong(t)) gives t without its fraction of a second.
			return dtStart.Add(new TimeSpan(d * TimeSpan.TicksPerSecond));
		}

		public static long UnixTime(DateTime time)
		{
			DateTime old = System.TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0, 0));
			// Same method as ConvertLong with the 1970 epoch; the long overload below reverses it.
			return (time.Ticks - old.Ticks) / TimeSpan.TicksPerSecond;
		}

		public static DateTime UnixTime(long d)
		{
			DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
			return dtStart.Add(new TimeSpan(d * TimeSpan.TicksPerSecond));
		}

		static int _int(Match m, int index, int dft)
		{
			Group g = m.Groups[index];
			// An unmatched optional group has an empty value, so the default is used; digits that
			// are present are parsed as an int.
			if (Strings.isBlank(g.Value)) return dft;
			return int.Parse(g.Value);
		}
		/// <summary>
		/// 将时间转换成时间编码
		/// </summary>
		/// <returns>获取当前时间的编码</returns>
		public static string TimeCode()
		{
			StringBuilder sb = new StringBuilder();
			var dt = DateTime.Now;
			int year = dt.Year;
			int year1 = year / 100;
			int year2 = year % 100;
			// The year splits into century (year / 100) and year in century, and the year in
			// century is reduced modulo 36 to stay inside code.
			sb.Append(code.Substring(year1, 1));
			sb.Append(code.Substring(year2 % code.Length, 1));
			sb.Append(code.Substring(dt.Month, 1));
			sb.Append(code.Substring(dt.Day, 1));
			sb.Append(code.Substring(dt.Hour, 1));
			// Minutes and seconds take two characters each, tens then units, and the last
			// character keeps only tenths of a second from Millisecond / 100.
			sb.Append(code.Substring(dt.Minute / 10, 1));
			sb.Append(code.Substring(dt.Minute % 10, 1));
			sb.Append(code.Substring(dt.Second / 10, 1));
			sb.Append(code.Substring(dt.Second % 10, 1));
			sb.Append(code.Substring(dt.Millisecond / 100, 1));
			return sb.ToString();
		}

		/// <summary>
		/// 将时间编码格式化后
		/// </summary>
		/// <param name="str">时间编码</param>
		/// <returns>返回时间字符串</returns>
		public static string TimeCode(string str)
		{
			var v1 = code.IndexOf(str.Substring(0, 1), StringComparison.Ordinal);
			var v2 = code.IndexOf(str.Substring(1, 1), StringComparison.Ordinal);
			// The year comes back exactly only when its last two digits were below 36, since
			// encoding reduced them modulo 36; the tenths character is not read.
			var y = v1 * 100 + v2;
			var m = code.IndexOf(str.Substring(2, 1), StringComparison.Ordinal);
			var d = code.IndexOf(str.Substring(3, 1), StringComparison.Ordinal);
			var h = code.IndexOf(str.Substring(4, 1), StringComparison.Ordinal);
			var mm = code.IndexOf(str.Substring(5, 1), StringComparison.Ordinal) * 10 + code.IndexOf(str.Substring(6, 1));
			var s = code.IndexOf(str.Substring(7, 1), StringComparison.Ordinal) * 10 + code.IndexOf(str.Substring(8, 1));
			// A character outside code gives index -1 and so an empty result; other out-of-range
			// values still throw in the DateTime constructor, and text shorter than 9 characters
			// throws in Substring.
			if (y < 1000 || m < 1 || d < 1 || h < 0 || mm < 0 || s < 0) return "";
			DateTime dts = new(y, m, d, h, mm, s);
			return dts.ToString("yyyy-MM-dd HH:mm:ss");
		}
	}
}
