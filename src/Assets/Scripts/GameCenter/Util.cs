using System;
using System.Globalization;
using System.Text.RegularExpressions;

public class Util
{
	public static string DecodeEncodedNonAsciiCharacters(string value)
	{
		return Regex.Replace(value, @"\\u([0-9a-fA-F]{4})", m => ((char)int.Parse(m.Groups[1].Value, NumberStyles.HexNumber)).ToString());
	}

	public static long getUnixTimeStamp()
	{
		// The cast drops fractional seconds.
		return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
	}
}
