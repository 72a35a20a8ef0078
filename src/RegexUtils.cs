using System.Text.RegularExpressions;
using UnityEngine;

public static class RegexUtils
{
	/// <summary>
	/// Determines if the input string contains any half-width katakana characters (U+FF61–U+FF9F).
	/// </summary>
	/// <param name="input">The string to check for half-width katakana characters.</param>
	/// <returns>
	/// True if the string contains one or more half-width katakana characters, 
	/// false if the string is null, empty, or contains no half-width katakana characters.
	/// </returns>
	public static bool ContainsHalfWidthKana(string input)
	{
		// Null or empty input returns false before the regex runs.
		if (string.IsNullOrEmpty(input))
			return false;

		// Detect any half-width katakana characters(カタカナだけ判定したいとき)
		return Regex.IsMatch(input, @"[\uFF61-\uFF9F]");
	}
}
