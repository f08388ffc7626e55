/*
 * String helpers for null/blank checks, capitalizing only the first letter, and interleaving two
 * character sequences.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace TaldeLix.Utils.Extensions;

public static class StringExtensions
{
    public static bool IsNullOrEmpty([NotNullWhen(false)] this string? str) => str == null || str.Length == 0;

    public static bool IsNullOrWhiteSpace([NotNullWhen(false)] this string? str)
    {
        if (str == null || str.Length == 0) return true;

        // A non-blank first character ends the check without entering the loop.
        if (!char.IsWhiteSpace(str[0])) return false;

        for (var i = 1; i < str.Length; i++)
            if (!char.IsWhiteSpace(str[i]))
                return false;
        
        return true;
    }

    public static string? FirstLetterToUpper(this string? str)
    {
        if (str.IsNullOrWhiteSpace()) return str;
        if (str.Length == 1) return str.ToUpper();

        // The whole string is lowercased first, so "hELLO" becomes "Hello"; both case changes use
        // the current culture.
        str = str.ToLower();
        return char.ToUpper(str[0]) + str[1..];
    }

    /// <summary>
    /// Rendezi az két char sort egymás utáni párosítással.
    /// </summary>
    public static string MixCharacters(this IEnumerable<char> firstChars, IEnumerable<char> secondChars)
    {
        // An existing char[] is reused as is; other sequences are enumerated once into an array.
        var firstArray = firstChars as char[] ?? firstChars.ToArray();
        var secondArray = secondChars as char[] ?? secondChars.ToArray();
        
        // If either side is empty, the other is returned unchanged, including its full length.
        if (firstArray is not {Length: > 0}) return new string(secondArray);
        if (secondArray is not {Length: > 0}) return new string(firstArray);
        
        // Only pairs up to the shorter length are emitted, so the longer input's tail is dropped:
        // "abc" and "12345" give "a1b2c3".
        var count = firstArray.Length < secondArray.Length ? firstArray.Length : secondArray.Length;
        var result = new StringBuilder(count * 2);

        for (var i = 0; i < count; i++)
        {
            result.Append(firstArray[i]);
            result.Append(secondArray[i]);
        }

        return result.ToString();
    }
}
